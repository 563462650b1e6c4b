using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Jet;

/// <summary>
/// The camp's counters (buildings bought, items crafted, quests completed ...) with their totals
/// and their amounts this session (since the game started or progress was reset), items crafted
/// and resources collected per resource, and the camp's well-being.
///
/// Well-being (0 to 100) = the average health of the damageable buildings x 100 x
/// setting WB_HEALTH_SHARE, plus the recent well-being events (OnWellBeingEvent: setting
/// WB_EVENT_&lt;Name&gt; points each, lasting WB_EVENT_DURATION_SECS of game time, together capped at
/// +/- WB_EVENT_MAX), plus the current weather's WellBeing.
/// </summary>
public class StatsManager : Singleton<StatsManager>
{
	/// <summary>
	/// Each event also counts as the stat named without the leading "e" (eCraftComplete counts
	/// "CraftComplete").
	/// </summary>
	public enum WellBeingEventId
	{
		eBuildingUpgradeComplete,
		eCraftComplete,
		eItemHarvest,
		eLevelUp,
		ePopulationDecrease,
		ePopulationIncrease,
		eProductionCancelled,
		eScavengeHarvest,
		eStoreFullMessageSeen,
		eSeasonComplete,
		eWeatherEventComplete,
	}

	private class WellBeingModifier
	{
		public float m_Amount;

		public int m_ExpiresAt;
	}

	private Dictionary<string, float> m_Stats = new Dictionary<string, float>();

	private Dictionary<string, float> m_SessionStats = new Dictionary<string, float>();

	private Dictionary<string, float> m_CraftedStats = new Dictionary<string, float>();

	private Dictionary<string, float> m_ResourceCollectedStats = new Dictionary<string, float>();

	private Dictionary<string, float> m_SessionResourceCollectedStats = new Dictionary<string, float>();

	private List<WellBeingModifier> m_WellBeingModifiers = new List<WellBeingModifier>();

	private StatsManager()
	{
	}

	private static void Add(Dictionary<string, float> stats, string id, float amount)
	{
		float current;
		stats.TryGetValue(id, out current);
		stats[id] = current + amount;
	}

	private static float Get(Dictionary<string, float> stats, string id)
	{
		float value;
		if (id != null && stats.TryGetValue(id, out value))
		{
			return value;
		}
		return 0f;
	}

	/// <summary>
	/// Adds to the stat's total and session amount and fires "statup" with the stat id. source is
	/// the object that caused it (unused).
	/// </summary>
	public void AddToStat(string statId, float amount, object source)
	{
		if (string.IsNullOrEmpty(statId))
		{
			return;
		}
		Add(m_Stats, statId, amount);
		Add(m_SessionStats, statId, amount);
		EventManager.Instance().TriggerEvent("statup", statId);
	}

	public void AddToCraftedStat(string productId, float amount, object source)
	{
		if (string.IsNullOrEmpty(productId))
		{
			return;
		}
		Add(m_CraftedStats, productId, amount);
	}

	public void AddToResourceCollectedStat(string resourceId, float amount, object source)
	{
		if (string.IsNullOrEmpty(resourceId))
		{
			return;
		}
		Add(m_ResourceCollectedStats, resourceId, amount);
		Add(m_SessionResourceCollectedStats, resourceId, amount);
	}

	public float GetStat(string statId)
	{
		return Get(m_Stats, statId);
	}

	public float GetThisSesssionStat(string statId)
	{
		return Get(m_SessionStats, statId);
	}

	public float GetThisSesssionResourceCollectedStat(string resourceId)
	{
		return Get(m_SessionResourceCollectedStats, resourceId);
	}

	public void OnWellBeingEvent(WellBeingEventId eventId)
	{
		string name = eventId.ToString().Substring(1);
		AddToStat(name, 1f, null);

		float amount = SettingsDatabase.Instance().GetFloatSetting("WB_EVENT_" + name);
		if (amount != 0f)
		{
			WellBeingModifier modifier = new WellBeingModifier();
			modifier.m_Amount = amount;
			modifier.m_ExpiresAt = PlayerProfile.Instance().GetGameTime() + SettingsDatabase.Instance().GetIntSetting("WB_EVENT_DURATION_SECS");
			m_WellBeingModifiers.Add(modifier);
		}
	}

	public float GetWellBeing()
	{
		float health = 1f;
		GameWorld world = GameWorld.GetInstance();
		if (world != null)
		{
			List<Building> buildings = world.GetDamageableBuildings();
			float total = 0f;
			int count = 0;
			for (int i = 0; i < buildings.Count; i++)
			{
				if (buildings[i] != null && buildings[i].HasBeenPlaced() && buildings[i].GetMaxHP() > 0f)
				{
					total += buildings[i].GetHealthPercent();
					count++;
				}
			}
			if (count > 0)
			{
				health = total / count;
			}
		}

		float wellBeing = health * 100f * SettingsDatabase.Instance().GetFloatSetting("WB_HEALTH_SHARE");

		int now = PlayerProfile.Instance().GetGameTime();
		float events = 0f;
		for (int i = m_WellBeingModifiers.Count - 1; i >= 0; i--)
		{
			if (m_WellBeingModifiers[i].m_ExpiresAt <= now)
			{
				m_WellBeingModifiers.RemoveAt(i);
			}
			else
			{
				events += m_WellBeingModifiers[i].m_Amount;
			}
		}
		float maxEvents = SettingsDatabase.Instance().GetFloatSetting("WB_EVENT_MAX");
		wellBeing += UnityEngine.Mathf.Clamp(events, -maxEvents, maxEvents);

		if (Singleton<WeatherManager>.IsInstanced())
		{
			WeatherDatabase.WeatherEvent weather = Singleton<WeatherManager>.Instance().GetCurrentWeather();
			if (weather != null)
			{
				wellBeing += weather.m_WellBeing;
			}
		}

		return UnityEngine.Mathf.Clamp(wellBeing, 0f, 100f);
	}

	/// <summary>
	/// Clears every counter, the session ones included, and the well-being events.
	/// </summary>
	public void Reset()
	{
		m_Stats.Clear();
		m_SessionStats.Clear();
		m_CraftedStats.Clear();
		m_ResourceCollectedStats.Clear();
		m_SessionResourceCollectedStats.Clear();
		m_WellBeingModifiers.Clear();
	}

	private static JObject ToJson(Dictionary<string, float> stats)
	{
		JObject data = new JObject();
		foreach (KeyValuePair<string, float> stat in stats)
		{
			data[stat.Key] = stat.Value;
		}
		return data;
	}

	private static void FromJson(JToken data, Dictionary<string, float> stats)
	{
		JObject savedStats = data as JObject;
		if (savedStats == null)
		{
			return;
		}
		foreach (KeyValuePair<string, JToken> stat in savedStats)
		{
			stats[stat.Key] = (float)stat.Value;
		}
	}

	public void Serialize(ref JObject saveData)
	{
		saveData["Stats"] = ToJson(m_Stats);
		saveData["Crafted"] = ToJson(m_CraftedStats);
		saveData["Collected"] = ToJson(m_ResourceCollectedStats);

		JArray modifiers = new JArray();
		for (int i = 0; i < m_WellBeingModifiers.Count; i++)
		{
			JObject modifier = new JObject();
			modifier["Amt"] = m_WellBeingModifiers[i].m_Amount;
			modifier["Exp"] = m_WellBeingModifiers[i].m_ExpiresAt;
			modifiers.Add(modifier);
		}
		saveData["WB"] = modifiers;
	}

	/// <summary>
	/// Loads the totals; the session amounts are left as they are. A null save loads nothing.
	/// </summary>
	public void DeSerialize(JToken saveData)
	{
		if (saveData == null)
		{
			return;
		}

		FromJson(saveData["Stats"], m_Stats);
		FromJson(saveData["Crafted"], m_CraftedStats);
		FromJson(saveData["Collected"], m_ResourceCollectedStats);

		JArray modifiers = saveData["WB"] as JArray;
		if (modifiers != null)
		{
			m_WellBeingModifiers.Clear();
			for (int i = 0; i < modifiers.Count; i++)
			{
				WellBeingModifier modifier = new WellBeingModifier();
				modifier.m_Amount = (float)modifiers[i]["Amt"];
				modifier.m_ExpiresAt = (int)modifiers[i]["Exp"];
				m_WellBeingModifiers.Add(modifier);
			}
		}
	}
}
