using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Jet;

/// <summary>
/// Seasons and weather, in game time (PlayerProfile.GetGameTime / GetGameDay, so
/// PlayerProfile.FastForwardTime moves them on).
///
/// Seasons: spring, summer, autumn, winter in turn, DAYS_PER_SEASON game days each. A change
/// counts the "SeasonComplete" well-being event, fires "season" (payload: the new Season), and
/// queues the season popup (MenuLayerSeasonChangedPopup), shown once the HUD is up with no other
/// popup.
///
/// Weather: calm (WeatherDatabase's "Calm" row) for a time from that row, then an event picked at
/// random among those enabled in the season, for a time from its row, then calm again. While an
/// event runs, every damageable building takes its DamagePerSecond (Building.DamageAllBuildings),
/// the camp's well-being takes its WellBeing, lightning flashes if it has Lightning, and the sea
/// follows its SeaPower (WaterPlane waves). Sunshine bought with IAP (SetSunshine) ends the event
/// at once, holds the next one off and stops weather and daily damage while it lasts.
///
/// Every game day the buildings take their daily damage (Building.ApplyDailyDamage), and every
/// minute of game time the population is reviewed (PeopleManager.ProcessPopulationAdjustment,
/// which grows or shrinks the camp at most once a day).
///
/// Nothing runs until the world is fully loaded and SetUpdatesEnabled(true); Update must be
/// called once a frame by the game's start.
/// </summary>
public class WeatherManager : Singleton<WeatherManager>
{
	public enum Season
	{
		eSpring = 0,
		eSummer,
		eAutumn,
		eWinter,
		eUnknown
	}

	/// <summary>
	/// The HUD shows the days of a season as seven pips.
	/// </summary>
	public const int DAYS_PER_SEASON = 7;

	private const int POPULATION_CHECK_INTERVAL_SECS = 60;

	private const float LIGHTNING_MIN_INTERVAL_SECS = 4f;

	private const float LIGHTNING_MAX_INTERVAL_SECS = 12f;

	/// <summary>
	/// How fast the sea follows the weather's SeaPower, in power per second.
	/// </summary>
	private const float SEA_CHANGE_PER_SEC = 0.5f;

	// The calm sea: WaterPlane's own default waves.
	private const float CALM_WAVE_HEIGHT = 0.07f;

	private const float CALM_WAVE_SPEED_X = -2.0f;

	private const float CALM_WAVE_SPEED_Z = -1.0f;

	private bool m_UpdatesEnabled = false;

	/// <summary>
	/// False until a save is loaded or the first update starts a new calendar.
	/// </summary>
	private bool m_Initialised = false;

	private Season m_CurrentSeason = Season.eSpring;

	private int m_SeasonStartDay;

	private int m_NumSeasonChanges;

	private bool m_SeasonChangePopupPending;

	private int m_LastDailyDamageDay;

	private WeatherDatabase.WeatherEvent m_CurrentWeather;

	private int m_WeatherEventEndTime;

	private int m_NextWeatherEventTime;

	private int m_LastWeatherUpdateTime;

	private int m_SunshineEndTime;

	private int m_NextPopulationCheckTime;

	private float m_SeaPower;

	private float m_TimeToNextLightning;

	private WeatherManager()
	{
		m_CurrentWeather = WeatherDatabase.Instance().GetCalmWeather();
	}

	private static int GetNow()
	{
		return PlayerProfile.Instance().GetGameTime();
	}

	private static int GetToday()
	{
		return PlayerProfile.Instance().GetGameDay();
	}

	//================================================================================
	// Per frame
	//================================================================================

	/// <summary>
	/// Call once a frame.
	/// </summary>
	public void Update()
	{
		if (!m_UpdatesEnabled)
		{
			return;
		}
		GameWorld world = GameWorld.GetInstance();
		if (world == null || !world.IsFullyLoaded())
		{
			return;
		}
		if (!m_Initialised)
		{
			Reset();
		}

		int now = GetNow();
		int today = GetToday();

		UpdateSeason(today);
		UpdateDailyDamage(today);
		UpdateWeather(now);
		UpdatePopulation(world, now);
		UpdateSea(Time.deltaTime);
		UpdateLightning(Time.deltaTime);
		UpdateSeasonPopup(world);
	}

	private void UpdateSeason(int today)
	{
		if (today < m_SeasonStartDay)
		{
			// The clock went backwards: the season restarts today.
			m_SeasonStartDay = today;
			return;
		}

		bool changed = false;
		while (today >= m_SeasonStartDay + DAYS_PER_SEASON)
		{
			m_SeasonStartDay += DAYS_PER_SEASON;
			m_CurrentSeason = (Season)(((int)m_CurrentSeason + 1) % 4);
			m_NumSeasonChanges++;
			Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eSeasonComplete);
			changed = true;
		}

		if (changed)
		{
			m_SeasonChangePopupPending = true;
			EventManager.Instance().TriggerEvent("season", m_CurrentSeason);
			GameWorld.GetInstance().RequestAutoSave();
		}
	}

	private void UpdateDailyDamage(int today)
	{
		if (today < m_LastDailyDamageDay)
		{
			m_LastDailyDamageDay = today;
		}
		else if (today > m_LastDailyDamageDay)
		{
			// Days spent away are each counted, up to a season's worth.
			int days = Mathf.Min(today - m_LastDailyDamageDay, DAYS_PER_SEASON);
			m_LastDailyDamageDay = today;
			for (int i = 0; i < days; i++)
			{
				Building.ApplyDailyDamage();
			}
			GameWorld.GetInstance().RequestAutoSave();
		}
	}

	private void UpdateWeather(int now)
	{
		if (m_LastWeatherUpdateTime > now)
		{
			m_LastWeatherUpdateTime = now;
		}

		if (IsIAPSunshine())
		{
			if (IsWeatherEventActive())
			{
				EndWeatherEvent(now);
			}
			if (m_NextWeatherEventTime < m_SunshineEndTime)
			{
				m_NextWeatherEventTime = m_SunshineEndTime;
			}
		}
		else if (IsWeatherEventActive())
		{
			// Damage for the part of the event since the last update (offline time included).
			int to = Mathf.Min(now, m_WeatherEventEndTime);
			int seconds = to - m_LastWeatherUpdateTime;
			if (seconds > 0 && m_CurrentWeather.m_DamagePerSecond > 0f)
			{
				Building.DamageAllBuildings(m_CurrentWeather.m_DamagePerSecond * seconds);
			}
			if (now >= m_WeatherEventEndTime)
			{
				EndWeatherEvent(m_WeatherEventEndTime);
			}
		}
		else if (now >= m_NextWeatherEventTime)
		{
			List<WeatherDatabase.WeatherEvent> events = WeatherDatabase.Instance().GetEventsForSeason(m_CurrentSeason);
			if (events.Count > 0)
			{
				StartWeatherEvent(events[Random.Range(0, events.Count)], now);
			}
			else
			{
				m_NextWeatherEventTime = now + WeatherDatabase.Instance().GetCalmWeather().PickDurationSeconds();
			}
		}

		m_LastWeatherUpdateTime = now;
	}

	private void StartWeatherEvent(WeatherDatabase.WeatherEvent weather, int now)
	{
		m_CurrentWeather = weather;
		m_WeatherEventEndTime = now + weather.PickDurationSeconds();
		m_LastWeatherUpdateTime = now;
		m_TimeToNextLightning = 0f;

		if (!string.IsNullOrEmpty(weather.m_HUDAlert))
		{
			Singleton<GameAlertManager>.Instance().AddPriorityAlert(weather.m_ID, weather.m_HUDAlert, null);
		}
		if (!string.IsNullOrEmpty(weather.m_Audio))
		{
			AudioManager.Instance().PlaySFX(weather.m_Audio, 1f, false);
		}
		if (GameWorld.GetInstance() != null)
		{
			GameWorld.GetInstance().RequestAutoSave();
		}
	}

	/// <summary>
	/// Back to calm at endTime; the next event comes after the calm row's time.
	/// </summary>
	private void EndWeatherEvent(int endTime)
	{
		bool wasEvent = IsWeatherEventActive();
		WeatherDatabase.WeatherEvent calm = WeatherDatabase.Instance().GetCalmWeather();
		m_CurrentWeather = calm;
		m_NextWeatherEventTime = endTime + calm.PickDurationSeconds();
		if (wasEvent)
		{
			Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eWeatherEventComplete);
		}
		if (GameWorld.GetInstance() != null)
		{
			GameWorld.GetInstance().RequestAutoSave();
		}
	}

	private void UpdatePopulation(GameWorld world, int now)
	{
		if (now >= m_NextPopulationCheckTime || m_NextPopulationCheckTime - now > POPULATION_CHECK_INTERVAL_SECS)
		{
			m_NextPopulationCheckTime = now + POPULATION_CHECK_INTERVAL_SECS;
			world.GetPeopleManager().ProcessPopulationAdjustment(false);
		}
	}

	private void UpdateSea(float deltaTime)
	{
		float target = GetCurrentWeather().m_SeaPower;
		m_SeaPower = Mathf.MoveTowards(m_SeaPower, target, SEA_CHANGE_PER_SEC * deltaTime);
		ApplySea();
	}

	private void ApplySea()
	{
		WaterPlane water = WaterPlane.GetInstance();
		if (water != null)
		{
			float scale = 1f + m_SeaPower;
			water.m_DesiredWaveHeight = CALM_WAVE_HEIGHT * scale;
			water.m_DesiredWaveSpeedX = CALM_WAVE_SPEED_X * scale;
			water.m_DesiredWaveSpeedZ = CALM_WAVE_SPEED_Z * scale;
		}
	}

	private void UpdateLightning(float deltaTime)
	{
		if (!GetCurrentWeather().m_Lightning)
		{
			return;
		}
		m_TimeToNextLightning -= deltaTime;
		if (m_TimeToNextLightning <= 0f)
		{
			m_TimeToNextLightning = Random.Range(LIGHTNING_MIN_INTERVAL_SECS, LIGHTNING_MAX_INTERVAL_SECS);
			SkyLight sky = SkyLight.GetInstance();
			if (sky != null)
			{
				sky.TriggerLightning();
			}
		}
	}

	private void UpdateSeasonPopup(GameWorld world)
	{
		if (m_SeasonChangePopupPending &&
			!world.ShouldShowLoading() &&
			MenuLayerLoadScreen.GetInstance() != null &&
			MenuLayerLoadScreen.GetInstance().IsFullyHidden() &&
			!MenuRoot.Instance().IsPopupShown(null) &&
			MenuRoot.Instance().GetCurrentMenuName() == "HUD")
		{
			m_SeasonChangePopupPending = false;
			MenuRoot.Instance().ShowPopup("MenuLayerSeasonChangedPopup");
		}
	}

	//================================================================================
	// Queries
	//================================================================================

	public Season GetCurrentSeason()
	{
		return m_CurrentSeason;
	}

	/// <summary>
	/// The season's name as used in dictionary tags, e.g. "Spring" (QuestData reads "ID_Spring").
	/// </summary>
	public string GetCurrentSeasonTextTag()
	{
		switch (m_CurrentSeason)
		{
		case Season.eSpring:
			return "Spring";
		case Season.eSummer:
			return "Summer";
		case Season.eAutumn:
			return "Autumn";
		case Season.eWinter:
			return "Winter";
		}
		return string.Empty;
	}

	public int GetNumSeasonChanges()
	{
		return m_NumSeasonChanges;
	}

	/// <summary>
	/// Whole game days since the season began, 0 to DAYS_PER_SEASON - 1.
	/// </summary>
	public int GetDaysElapedInCurrentSeason()
	{
		if (!m_Initialised)
		{
			return 0;
		}
		return Mathf.Clamp(GetToday() - m_SeasonStartDay, 0, DAYS_PER_SEASON - 1);
	}

	public bool HasSeasonChangePopupPending()
	{
		return m_SeasonChangePopupPending;
	}

	/// <summary>
	/// The weather now: the running event, or the calm row between events. Never null.
	/// </summary>
	public WeatherDatabase.WeatherEvent GetCurrentWeather()
	{
		if (m_CurrentWeather == null)
		{
			m_CurrentWeather = WeatherDatabase.Instance().GetCalmWeather();
		}
		return m_CurrentWeather;
	}

	public bool IsWeatherEventActive()
	{
		return GetCurrentWeather() != WeatherDatabase.Instance().GetCalmWeather();
	}

	public float GetTimeLeftOfCurrentWeatherEvent()
	{
		if (!IsWeatherEventActive())
		{
			return 0f;
		}
		return Mathf.Max(0, m_WeatherEventEndTime - GetNow());
	}

	public float GetTimeUntilNextWeatherEvent()
	{
		if (IsWeatherEventActive())
		{
			return 0f;
		}
		return Mathf.Max(0, m_NextWeatherEventTime - GetNow());
	}

	public bool IsIAPSunshine()
	{
		return m_SunshineEndTime > GetNow();
	}

	//================================================================================
	// Changes
	//================================================================================

	/// <summary>
	/// Starts the weather with this id from WeatherDatabase for its time; "Calm" ends the current
	/// event.
	/// </summary>
	public void SetWeather(string weatherId)
	{
		WeatherDatabase.WeatherEvent weather = WeatherDatabase.Instance().GetWeather(weatherId);
		if (weather == null)
		{
			Jet.Debug.LogWarning("WeatherManager: no weather " + weatherId);
			return;
		}
		SetWeather(weather);
	}

	/// <summary>
	/// Starts the given weather for a time between its Min and MaxTimeSeconds; the calm row (or
	/// null) ends the current event.
	/// </summary>
	public void SetWeather(WeatherDatabase.WeatherEvent weather)
	{
		int now = GetNow();
		if (weather == null || weather == WeatherDatabase.Instance().GetCalmWeather() || weather.m_ID == WeatherDatabase.CALM_WEATHER_ID)
		{
			if (IsWeatherEventActive())
			{
				EndWeatherEvent(now);
			}
			return;
		}
		StartWeatherEvent(weather, now);
	}

	/// <summary>
	/// Bought sunshine for this many seconds (added to any left): clears the sky at once and
	/// keeps weather events and building damage away until it ends.
	/// </summary>
	public void SetSunshine(int seconds)
	{
		int now = GetNow();
		m_SunshineEndTime = Mathf.Max(now, m_SunshineEndTime) + seconds;
		if (IsWeatherEventActive())
		{
			EndWeatherEvent(now);
		}
		if (m_NextWeatherEventTime < m_SunshineEndTime)
		{
			m_NextWeatherEventTime = m_SunshineEndTime;
		}
	}

	/// <summary>
	/// Puts the sea at once to its calm state (the water plane calls this when it starts); it then
	/// follows the weather again.
	/// </summary>
	public void SetSeaLow()
	{
		m_SeaPower = 0f;
		ApplySea();
	}

	public void SetUpdatesEnabled(bool enabled)
	{
		m_UpdatesEnabled = enabled;
	}

	/// <summary>
	/// A new calendar from today: spring, day 0, calm, no sunshine.
	/// </summary>
	public void Reset()
	{
		int now = GetNow();
		int today = GetToday();

		m_Initialised = true;
		m_CurrentSeason = Season.eSpring;
		m_SeasonStartDay = today;
		m_NumSeasonChanges = 0;
		m_SeasonChangePopupPending = false;
		m_LastDailyDamageDay = today;
		m_CurrentWeather = WeatherDatabase.Instance().GetCalmWeather();
		m_WeatherEventEndTime = 0;
		m_NextWeatherEventTime = now + m_CurrentWeather.PickDurationSeconds();
		m_LastWeatherUpdateTime = now;
		m_SunshineEndTime = 0;
		m_NextPopulationCheckTime = now + POPULATION_CHECK_INTERVAL_SECS;
		m_SeaPower = 0f;
	}

	/// <summary>
	/// Stops updates while the world is unloaded; what loads next (a save, or a new calendar on the
	/// first update) sets the state again.
	/// </summary>
	public void Unload()
	{
		m_UpdatesEnabled = false;
		m_Initialised = false;
		m_CurrentSeason = Season.eSpring;
		m_NumSeasonChanges = 0;
		m_SeasonChangePopupPending = false;
		m_CurrentWeather = WeatherDatabase.Instance().GetCalmWeather();
		m_SunshineEndTime = 0;
	}

	//================================================================================
	// Save
	//================================================================================

	public void Serialize(ref JObject saveData)
	{
		if (!m_Initialised)
		{
			Reset();
		}
		saveData["Season"] = (int)m_CurrentSeason;
		saveData["SeasonStart"] = m_SeasonStartDay;
		saveData["SeasonChanges"] = m_NumSeasonChanges;
		saveData["SeasonPopup"] = m_SeasonChangePopupPending;
		saveData["DamageDay"] = m_LastDailyDamageDay;
		saveData["Weather"] = GetCurrentWeather().m_ID;
		saveData["WeatherEnd"] = m_WeatherEventEndTime;
		saveData["NextWeather"] = m_NextWeatherEventTime;
		saveData["WeatherUpdated"] = m_LastWeatherUpdateTime;
		saveData["Sunshine"] = m_SunshineEndTime;
	}

	/// <summary>
	/// Keys missing from the save keep the values of a new calendar. A running event that is not
	/// in WeatherDatabase (one a tutorial made) loads as calm.
	/// </summary>
	public void DeSerialize(JToken saveData)
	{
		Reset();
		if (saveData == null)
		{
			return;
		}

		if (saveData["Season"] != null)
		{
			int season = (int)saveData["Season"];
			if (season >= (int)Season.eSpring && season <= (int)Season.eWinter)
			{
				m_CurrentSeason = (Season)season;
			}
		}
		if (saveData["SeasonStart"] != null)
		{
			m_SeasonStartDay = (int)saveData["SeasonStart"];
		}
		if (saveData["SeasonChanges"] != null)
		{
			m_NumSeasonChanges = (int)saveData["SeasonChanges"];
		}
		if (saveData["SeasonPopup"] != null)
		{
			m_SeasonChangePopupPending = (bool)saveData["SeasonPopup"];
		}
		if (saveData["DamageDay"] != null)
		{
			m_LastDailyDamageDay = (int)saveData["DamageDay"];
		}
		if (saveData["NextWeather"] != null)
		{
			m_NextWeatherEventTime = (int)saveData["NextWeather"];
		}
		if (saveData["WeatherUpdated"] != null)
		{
			m_LastWeatherUpdateTime = (int)saveData["WeatherUpdated"];
		}
		if (saveData["Sunshine"] != null)
		{
			m_SunshineEndTime = (int)saveData["Sunshine"];
		}
		if (saveData["Weather"] != null)
		{
			WeatherDatabase.WeatherEvent weather = WeatherDatabase.Instance().GetWeather(saveData["Weather"].ToString());
			if (weather != null && weather != WeatherDatabase.Instance().GetCalmWeather() && saveData["WeatherEnd"] != null)
			{
				m_CurrentWeather = weather;
				m_WeatherEventEndTime = (int)saveData["WeatherEnd"];
			}
		}
	}
}
