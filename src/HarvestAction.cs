/*
 * Describes one harvest action read from a CSV row. For each worker count it stores a yield, a
 * duration and a water cost; it also stores per-season resources and tools, a consumable, XP gates
 * and per-season time reductions. Callers pass a number of people, which maps to list index
 * people-1. They also pass a season, which is cast to an array index, and eUnknown means the
 * current season from WeatherManager.
 */
using System.Collections.Generic;
using Jet;

public class HarvestAction
{
	private int m_ConsumableAmount;

	private float m_SpringTimeBonusPercent;

	private float m_SummerTimeBonusPercent;

	private float m_AutumnTimeBonusPercent;

	private float m_WinterTimeBonusPercent;

	private int m_ShowAtXpLevel;

	private int m_UnlocksAtXpLevel;

	private string m_ActionId = string.Empty;

	private string m_StatGroup = string.Empty;

	private string m_ConsumableId = string.Empty;

	/// <summary>
	/// m_Amounts, m_Time and m_WaterCost are parallel: index i holds the values for i+1 people.
	/// </summary>
	private List<float> m_Amounts = new List<float>();

	private List<float> m_Time = new List<float>();

	private List<int> m_WaterCost = new List<int>();

	/// <summary>
	/// Parse fills these in the order spring, summer, autumn, winter, and lookups cast the season
	/// enum straight to this index.
	/// </summary>
	private string[] m_SeasonalTools = new string[4];

	private string[] m_SeasonalResources = new string[4];

	public string ActionId
	{
		get
		{
			return this.m_ActionId;
		}
		set
		{
			this.m_ActionId = value;
		}
	}

	public string ConsumableId
	{
		get
		{
			return this.m_ConsumableId;
		}
		set
		{
			this.m_ConsumableId = value;
		}
	}

	public int ConsumableAmount
	{
		get
		{
			return this.m_ConsumableAmount;
		}
		set
		{
			this.m_ConsumableAmount = value;
		}
	}

	public int ShowAtXpLevel
	{
		get
		{
			return this.m_ShowAtXpLevel;
		}
		set
		{
			this.m_ShowAtXpLevel = value;
		}
	}

	public int UnlocksAtXpLevel
	{
		get
		{
			return this.m_UnlocksAtXpLevel;
		}
		set
		{
			this.m_UnlocksAtXpLevel = value;
		}
	}

	public string[] SeasonalResources
	{
		get
		{
			return this.m_SeasonalResources;
		}
		set
		{
			this.m_SeasonalResources = value;
		}
	}

	public string StatGroup
	{
		get
		{
			return this.m_StatGroup;
		}
		set
		{
			this.m_StatGroup = value;
		}
	}

	public HarvestAction(CSVDatabase.CSVRow entry)
	{
		this.Parse(entry);
	}

	public void Parse(CSVDatabase.CSVRow entry)
	{
		int people = 1;
		// Reads Q1/Mins1/WaterQ1, then Q2/Mins2/WaterQ2 and so on, stopping at the first number
		// whose amount or time is zero; the water cost alone never stops the loop. E.g. values for
		// 1 to 3 people give three entries, and 4 people is then out of range.
		for (;;)
		{
			float amount = entry.GetNumber("Q" + people, 0f);
			float seconds = entry.GetNumber("Mins" + people, 0f) * 60f;
			int waterCost = entry.GetInteger("WaterQ" + people, 0);
			if (seconds == 0f || amount == 0f)
			{
				break;
			}
			this.m_Amounts.Add(amount);
			this.m_Time.Add(seconds);
			this.m_WaterCost.Add(waterCost);
			people++;
		}
		this.m_SeasonalResources[0] = entry.GetString("SpringResource");
		this.m_SeasonalResources[1] = entry.GetString("SummerResource");
		this.m_SeasonalResources[2] = entry.GetString("AutumnResource");
		this.m_SeasonalResources[3] = entry.GetString("WinterResource");
		this.m_SeasonalTools[0] = entry.GetString("SpringTool");
		this.m_SeasonalTools[1] = entry.GetString("SummerTool");
		this.m_SeasonalTools[2] = entry.GetString("AutumnTool");
		this.m_SeasonalTools[3] = entry.GetString("WinterTool");
		this.ActionId = entry.GetString("Action");
		this.StatGroup = entry.GetString("StatGroup");
		this.ConsumableId = entry.GetString("Consumable");
		this.ConsumableAmount = entry.GetInteger("ConsumableAmount", 0);
		this.ShowAtXpLevel = entry.GetInteger("ShowAtXPLevel", 0);
		this.UnlocksAtXpLevel = entry.GetInteger("UnlocksAtXPLevel", 0);
		this.m_SpringTimeBonusPercent = entry.GetNumber("SpringTimeBonusPercent", 0f) / 100f;
		this.m_SummerTimeBonusPercent = entry.GetNumber("SummerTimeBonusPercent", 0f) / 100f;
		this.m_AutumnTimeBonusPercent = entry.GetNumber("AutumnTimeBonusPercent", 0f) / 100f;
		this.m_WinterTimeBonusPercent = entry.GetNumber("WinterTimeBonusPercent", 0f) / 100f;
	}

	public float GetSecondsToComplete(int numberOfPeople)
	{
		// During the tutorial harvest quest, five people get the fixed tutorial time, skipping
		// both the season reduction and the list lookup.
		if (QuestManager.Instance().IsTutorialHarvestQuestActive() && numberOfPeople == 5)
		{
			return GameConfig.TUTORIAL_OVERRIDE_HARVEST_TIME;
		}
		float seasonBonus = 0f;
		// The reduction applies only after at least one season change has happened.
		if (Jet.Singleton<WeatherManager>.Instance().GetNumSeasonChanges() > 0)
		{
			switch (Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason())
			{
			case WeatherManager.Season.eSpring:
				seasonBonus = this.m_SpringTimeBonusPercent;
				break;
			case WeatherManager.Season.eSummer:
				seasonBonus = this.m_SummerTimeBonusPercent;
				break;
			case WeatherManager.Season.eAutumn:
				seasonBonus = this.m_AutumnTimeBonusPercent;
				break;
			case WeatherManager.Season.eWinter:
				seasonBonus = this.m_WinterTimeBonusPercent;
				break;
			}
		}
		// numberOfPeople must be between 1 and the count Parse read. E.g. 120 seconds with a 0.25
		// reduction returns 90.
		float seconds = this.m_Time[numberOfPeople - 1];
		seconds -= seconds * seasonBonus;
		return seconds;
	}

	public float GetAmountOnComplete(int numberOfPeople)
	{
		return this.m_Amounts[numberOfPeople - 1];
	}

	public int GetWaterRequired(int numberOfPeople)
	{
		return this.m_WaterCost[numberOfPeople - 1];
	}

	public bool IsAvailableInSeason(WeatherManager.Season season = WeatherManager.Season.eUnknown)
	{
		if (season == WeatherManager.Season.eUnknown)
		{
			season = Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason();
		}
		// An action counts as available in a season when it has a non-empty resource for that
		// season.
		return !string.IsNullOrEmpty(this.m_SeasonalResources[(int)season]);
	}

	public string GetResourceId(WeatherManager.Season season)
	{
		if (season == WeatherManager.Season.eUnknown)
		{
			season = Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason();
		}
		return this.m_SeasonalResources[(int)season];
	}

	public string GetToolId(WeatherManager.Season season)
	{
		if (season == WeatherManager.Season.eUnknown)
		{
			season = Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason();
		}
		return this.m_SeasonalTools[(int)season];
	}
}
