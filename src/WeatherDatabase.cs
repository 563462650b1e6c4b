using System.Collections.Generic;
using Jet;

/// <summary>
/// Weather from Resources/Data/Weather.txt, one row per WeatherEvent (columns named after its
/// fields without "m_"; the season columns are Spring, Summer, Autumn, Winter). The row "Calm" is
/// the weather between events: its Min/MaxTimeSeconds give the time from one event to the next.
/// Every other row is an event that can start in the seasons it is enabled in.
/// </summary>
public class WeatherDatabase : Singleton<WeatherDatabase>
{
	public const string WEATHER_PATH = "Data/Weather";

	public const string CALM_WEATHER_ID = "Calm";

	public class WeatherEvent
	{
		public string m_ID = string.Empty;

		public string m_VFX = string.Empty;

		public float m_VFXCameraOffset;

		public float m_RainImpactRate;

		public float m_SkyLightIntensity;

		public bool m_IsSpecialEvent;

		public string m_2DVFX = string.Empty;

		public string m_Audio = string.Empty;

		public string m_CloudShadow = string.Empty;

		public float m_CloudShadowSpeed;

		public float m_DamagePerSecond;

		public bool m_EnabledInSpring;

		public bool m_EnabledInSummer;

		public bool m_EnabledInAutumn;

		public bool m_EnabledInWinter;

		public bool m_Fog;

		public float m_FogSpeed;

		public string m_HUDAlert = string.Empty;

		public bool m_Lightning;

		public bool m_LightShafts;

		public float m_MinTimeSeconds;

		public float m_MaxTimeSeconds;

		public float m_SeaPower;

		public float m_WellBeing;

		public float m_WindPower;

		public WeatherEvent()
		{
		}

		public WeatherEvent(CSVDatabase.CSVRow row)
		{
			m_ID = row.GetString("ID");
			m_VFX = row.GetString("VFX");
			m_VFXCameraOffset = row.GetNumber("VFXCameraOffset", 0f);
			m_RainImpactRate = row.GetNumber("RainImpactRate", 0f);
			m_SkyLightIntensity = row.GetNumber("SkyLightIntensity", 0f);
			m_IsSpecialEvent = row.GetBool("IsSpecialEvent");
			m_2DVFX = row.GetString("2DVFX");
			m_Audio = row.GetString("Audio");
			m_CloudShadow = row.GetString("CloudShadow");
			m_CloudShadowSpeed = row.GetNumber("CloudShadowSpeed", 0f);
			m_DamagePerSecond = row.GetNumber("DamagePerSecond", 0f);
			m_EnabledInSpring = row.GetBool("Spring");
			m_EnabledInSummer = row.GetBool("Summer");
			m_EnabledInAutumn = row.GetBool("Autumn");
			m_EnabledInWinter = row.GetBool("Winter");
			m_Fog = row.GetBool("Fog");
			m_FogSpeed = row.GetNumber("FogSpeed", 0f);
			m_HUDAlert = row.GetString("HUDAlert");
			m_Lightning = row.GetBool("Lightning");
			m_LightShafts = row.GetBool("LightShafts");
			m_MinTimeSeconds = row.GetNumber("MinTimeSeconds", 0f);
			m_MaxTimeSeconds = row.GetNumber("MaxTimeSeconds", 0f);
			m_SeaPower = row.GetNumber("SeaPower", 0f);
			m_WellBeing = row.GetNumber("WellBeing", 0f);
			m_WindPower = row.GetNumber("WindPower", 0f);
		}

		public bool IsEnabledIn(WeatherManager.Season season)
		{
			switch (season)
			{
			case WeatherManager.Season.eSpring:
				return m_EnabledInSpring;
			case WeatherManager.Season.eSummer:
				return m_EnabledInSummer;
			case WeatherManager.Season.eAutumn:
				return m_EnabledInAutumn;
			case WeatherManager.Season.eWinter:
				return m_EnabledInWinter;
			}
			return false;
		}

		/// <summary>
		/// A duration between MinTimeSeconds and MaxTimeSeconds, in whole seconds, at least 1.
		/// </summary>
		public int PickDurationSeconds()
		{
			float max = m_MaxTimeSeconds > m_MinTimeSeconds ? m_MaxTimeSeconds : m_MinTimeSeconds;
			return System.Math.Max(1, (int)UnityEngine.Random.Range(m_MinTimeSeconds, max));
		}
	}

	private List<WeatherEvent> m_Events = new List<WeatherEvent>();

	private WeatherEvent m_Calm;

	private WeatherDatabase()
	{
		CSVDatabase csv = new CSVDatabase(WEATHER_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			WeatherEvent weather = new WeatherEvent(row);
			if (weather.m_ID.Length == 0)
			{
				continue;
			}
			if (weather.m_ID == CALM_WEATHER_ID)
			{
				m_Calm = weather;
			}
			else
			{
				m_Events.Add(weather);
			}
		}

		if (m_Calm == null)
		{
			Jet.Debug.LogError("WeatherDatabase: no " + CALM_WEATHER_ID + " row");
			m_Calm = new WeatherEvent();
			m_Calm.m_ID = CALM_WEATHER_ID;
			m_Calm.m_MinTimeSeconds = 600f;
			m_Calm.m_MaxTimeSeconds = 600f;
		}
	}

	/// <summary>
	/// The weather between events.
	/// </summary>
	public WeatherEvent GetCalmWeather()
	{
		return m_Calm;
	}

	/// <summary>
	/// The row with this id (the calm row included), or null.
	/// </summary>
	public WeatherEvent GetWeather(string id)
	{
		if (id == CALM_WEATHER_ID)
		{
			return m_Calm;
		}
		for (int i = 0; i < m_Events.Count; i++)
		{
			if (m_Events[i].m_ID == id)
			{
				return m_Events[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The events (not the calm row) that can start in the season.
	/// </summary>
	public List<WeatherEvent> GetEventsForSeason(WeatherManager.Season season)
	{
		List<WeatherEvent> events = new List<WeatherEvent>();
		for (int i = 0; i < m_Events.Count; i++)
		{
			if (m_Events[i].IsEnabledIn(season))
			{
				events.Add(m_Events[i]);
			}
		}
		return events;
	}
}
