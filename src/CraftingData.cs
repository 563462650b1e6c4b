/*
 * Holds one crafting recipe read from a CSV row: the product and amount, up to four input
 * resources with quantities, the required building, tool and XP levels, and a base time. It also
 * stores a time reduction for each season. TimeInSeconds applies the current season's reduction
 * each time it is read, so its value follows WeatherManager's state.
 */
using UnityEngine;

public class CraftingData
{
	public int m_RewardAmount;

	public int m_QtyA;

	public int m_QtyB;

	public int m_QtyC;

	public int m_QtyD;

	public int m_PreReqBuildingLevel;

	public int m_BuildingLevel;

	public int m_ShowAtXpLevel;

	public int m_UnlocksAtXpLevel;

	private int m_TimeInSec;

	private float m_SpringTimeBonusPercent;

	private float m_SummerTimeBonusPercent;

	private float m_AutumnTimeBonusPercent;

	private float m_WinterTimeBonusPercent;

	public string m_Id = string.Empty;

	public string m_ProductId = string.Empty;

	public string m_ResourceA = string.Empty;

	public string m_ResourceB = string.Empty;

	public string m_ResourceC = string.Empty;

	public string m_ResourceD = string.Empty;

	public string m_PreReqBuilding = string.Empty;

	public string m_BuildingId = string.Empty;

	public string m_ToolId = string.Empty;

	public int TimeInSeconds
	{
		get
		{
			float seasonBonus = 0f;
			// No reduction applies until at least one season change has happened, and a season
			// outside the four cases also leaves it at zero.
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
			float seconds = (float)this.m_TimeInSec;
			// E.g. 1800 seconds with a summer value of 0.25 gives 1800 - 450 = 1350, and the int
			// cast truncates any fraction.
			seconds -= seconds * seasonBonus;
			return (int)seconds;
		}
	}

	public CraftingData(CSVDatabase.CSVRow entry)
	{
		this.m_Id = entry.GetString("ID");
		this.m_ProductId = entry.GetString("ProductID");
		this.m_RewardAmount = (int)entry.GetNumber("Amount", 0f);
		// The CSV gives minutes and the recipe stores seconds, e.g. 2.5 becomes 150.
		this.m_TimeInSec = (int)(entry.GetNumber("TimeInMins", 0f) * 60f);
		this.m_ResourceA = entry.GetString("ResourceA");
		this.m_QtyA = (int)entry.GetNumber("QtyA", 0f);
		this.m_ResourceB = entry.GetString("ResourceB");
		this.m_QtyB = (int)entry.GetNumber("QtyB", 0f);
		this.m_ResourceC = entry.GetString("ResourceC");
		this.m_QtyC = (int)entry.GetNumber("QtyC", 0f);
		this.m_ResourceD = entry.GetString("ResourceD");
		this.m_QtyD = (int)entry.GetNumber("QtyD", 0f);
		this.m_BuildingId = entry.GetString("ReqBuilding");
		this.m_BuildingLevel = (int)entry.GetNumber("ReqBuildingLevel", 0f);
		this.m_ToolId = entry.GetString("Tool");
		this.m_ShowAtXpLevel = entry.GetInteger("ShowAtXPLevel", 0);
		this.m_UnlocksAtXpLevel = entry.GetInteger("UnlocksAtXPLevel", 0);
		this.m_PreReqBuilding = entry.GetString("PreReqBuilding");
		this.m_PreReqBuildingLevel = entry.GetInteger("PreReqBuildingLevel", 0);
		// Percent columns are stored as fractions, e.g. 20 becomes 0.2, which the subtraction in
		// TimeInSeconds expects.
		this.m_SpringTimeBonusPercent = entry.GetNumber("SpringTimeBonusPercent", 0f) / 100f;
		this.m_SummerTimeBonusPercent = entry.GetNumber("SummerTimeBonusPercent", 0f) / 100f;
		this.m_AutumnTimeBonusPercent = entry.GetNumber("AutumnTimeBonusPercent", 0f) / 100f;
		this.m_WinterTimeBonusPercent = entry.GetNumber("WinterTimeBonusPercent", 0f) / 100f;
	}
}
