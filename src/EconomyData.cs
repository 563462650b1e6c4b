/*
 * Holds building economy rows from CSV. EconomyItem groups EconomyLevelData by level: the first
 * row seen for a level becomes its base entry, and every row with a tier above zero is also filed
 * in that base entry's tier table. GetTierData then picks the tier data to use from how many of
 * the structure the player already owns, and falls back to the base entry.
 * EconomyLevelData.ParseRow fills one row, converts minute columns to seconds and resolves harvest
 * action ids through HarvestDatabase.
 */
using UnityEngine;
using System.Collections.Generic;

public class EconomyItem
{
	
	/// <summary>
	/// Keyed by m_Level, with one base entry per level.
	/// </summary>
	private Dictionary<int, EconomyLevelData> m_Rows = new Dictionary<int, EconomyLevelData>();

	public EconomyItem()
    { 
    }
    
	public bool HasLevelData(int level)
	{
		return this.m_Rows.ContainsKey(level);
	}

	public EconomyLevelData GetLevelData(int level)
	{
		if (this.HasLevelData(level))
		{
			return this.m_Rows[level];
		}
		return null;
	}

	public void AddLevelData(EconomyLevelData data)
	{
		// Later rows with the same level never replace the base entry.
		if (!this.m_Rows.ContainsKey(data.m_Level))
		{
			this.m_Rows.Add(data.m_Level, data);
		}
		// Tiered rows join the base entry's tier table, even when the row is the base entry
		// itself; rows with a tier of 0 or below are kept only as a base. A second row with the
		// same level and tier makes Dictionary.Add throw.
		if (data.m_Tier > 0)
		{
			this.m_Rows[data.m_Level].AddTierData(data);
		}
	}
}
	
public class EconomyLevelData 
{

	private const int MAX_FIRE_LEVEL = 5;

	public string m_Id = string.Empty;

	public string m_Name = string.Empty;

	public int m_Level = 1;

	public int m_Tier = -1;

	public int m_StorageSpace;

	public float m_XP;

	public int m_CraftingSlots;

	public int m_BuildTimeSeconds;

	public int m_BuildCostCoins;

	public int m_BuildCostPeople;

	public int m_BuildCostPremium;

	public int m_ShowAtLevel;

	public int m_PreReqLevel;

	public int m_PreReqBuildingLevel;

	public bool m_CanBePlacedByPlayer;

	/// <summary>
	/// Six caps, indexed 0 to MAX_FIRE_LEVEL and read from the columns BuildCapFire0 to
	/// BuildCapFire5.
	/// </summary>
	public int[] m_FireLevelCap = new int[6];

	/// <summary>
	/// -1 is also the default passed when BuildCapHard is read.
	/// </summary>
	public int m_HardCap = -1;

	public float m_HP;

	public float m_DailyDamageHP;

	public float m_RepairTimeSeconds;

	public string m_PreReqTool = string.Empty;

	public string m_PreReqBuilding = string.Empty;

	public int m_RemovableAt = -1;

	public string m_RemovalTool = string.Empty;

	public string m_RemovalToolReplacement = string.Empty;

	public int m_RemovalTimeSecs;

	public int m_PopCap;

	public Dictionary<string,int> m_ResourceCosts = new Dictionary<string, int>();

	private Dictionary<int,EconomyLevelData> m_Tiers = new Dictionary<int, EconomyLevelData>();

	public List<HarvestAction> m_HarvestActions = new List<HarvestAction>();

	public int m_UpgradeBonusAmount;

	public string m_UpgradeBounsImage = string.Empty;
	
	public int m_RemovalRewardPremium;

	public int m_RemovalRewardCoins;

	public EconomyLevelData()
    { 
    }

    public void ParseRow(CSVDatabase.CSVRow  entry)
    {
        this.m_Id = entry.GetString("ID");
        this.m_Tier = entry.GetInteger("Tier", 0);
        this.m_Level = entry.GetInteger("Level", 0);
        // Minute columns become seconds: BuildTimeMins is read as a float and RemovalTimeMins as
        // an integer, e.g. 1.5 minutes gives 90.
        this.m_BuildTimeSeconds = (int)(entry.GetNumber("BuildTimeMins", 0f) * 60f);
        this.m_Name = entry.GetString("Name");
        this.m_CraftingSlots = entry.GetInteger("CraftingSlots", 0);
        this.m_BuildCostCoins = entry.GetInteger("BuildCostCoins", 0);
        this.m_BuildCostPremium = entry.GetInteger("BuildCostPremium", 0);
        this.m_BuildCostPeople = entry.GetInteger("BuildCostPeople", 0);
        this.m_HP = (float)entry.GetInteger("HP", 0);
        this.m_DailyDamageHP = (float)entry.GetInteger("DailyDamageHP", 0);
        this.m_RepairTimeSeconds = (float)entry.GetInteger("RepairTimeSeconds", 0);
        this.m_RemovableAt = entry.GetInteger("RemovableAt", -1);
        this.m_RemovalTool = entry.GetString("RemovalTool");
        this.m_RemovalToolReplacement = entry.GetString("RemovalToolDegradesTo");
        this.m_RemovalTimeSecs = entry.GetInteger("RemovalTimeMins", 0) * 60;
        this.m_HardCap = entry.GetInteger("BuildCapHard", -1);
        this.m_FireLevelCap[0] = entry.GetInteger("BuildCapFire0", 0);
        this.m_FireLevelCap[1] = entry.GetInteger("BuildCapFire1", 0);
        this.m_FireLevelCap[2] = entry.GetInteger("BuildCapFire2", 0);
        this.m_FireLevelCap[3] = entry.GetInteger("BuildCapFire3", 0);
        this.m_FireLevelCap[4] = entry.GetInteger("BuildCapFire4", 0);
        this.m_FireLevelCap[5] = entry.GetInteger("BuildCapFire5", 0);
        this.m_ShowAtLevel = entry.GetInteger("ShowAtXPLevel", 0);
        this.m_PreReqLevel = entry.GetInteger("UnlocksAtXPLevel", 0);
        this.m_PreReqTool = entry.GetString("PreReqTool");
        this.m_PreReqBuilding = entry.GetString("PreReqBuilding");
        this.m_PreReqBuildingLevel = entry.GetInteger("PreReqBuildingLevel", 1);
        this.m_CanBePlacedByPlayer = entry.GetBool("CanBePlacedByPlayer");
        this.m_StorageSpace = entry.GetInteger("StorageSpace", 0);
        this.m_XP = entry.GetNumber("XP", 0f);
        this.m_PopCap = entry.GetInteger("PopCap", 0);
        this.m_UpgradeBonusAmount = entry.GetInteger("UpgradeBonusAmount", 0);
        this.m_UpgradeBounsImage = entry.GetString("UpgradeBonusIcon");
        this.m_RemovalRewardPremium = entry.GetInteger("RemovalRewardPremium", 0);
        this.m_RemovalRewardCoins = entry.GetInteger("RemovalRewardCoins", 0);

        // Each non-empty BuildResource column adds a cost using its matching Qty column. Two
        // columns naming the same resource make Dictionary.Add throw.
        if (!string.IsNullOrEmpty(entry.GetString("BuildResourceA")))
        {
            this.m_ResourceCosts.Add(entry.GetString("BuildResourceA"), (int)entry.GetNumber("QtyA", 0f));
        }
        if (!string.IsNullOrEmpty(entry.GetString("BuildResourceB")))
        {
            this.m_ResourceCosts.Add(entry.GetString("BuildResourceB"), (int)entry.GetNumber("QtyB", 0f));
        }
        if (!string.IsNullOrEmpty(entry.GetString("BuildResourceC")))
        {
            this.m_ResourceCosts.Add(entry.GetString("BuildResourceC"), (int)entry.GetNumber("QtyC", 0f));
        }
        if (!string.IsNullOrEmpty(entry.GetString("BuildResourceD")))
        {
            this.m_ResourceCosts.Add(entry.GetString("BuildResourceD"), (int)entry.GetNumber("QtyD", 0f));
        }
        // Reads up to four columns, HarvestAction1 to HarvestAction4, and skips empty ones, so
        // list positions need not match column numbers.
        for (var i = 0; i < 4; i++)
        {
            var value = entry.GetString("HarvestAction" + (i + 1));
            if (!string.IsNullOrEmpty(value))
            {
                this.m_HarvestActions.Add(HarvestDatabase.Instance().GetAction(value));
            }
        }
    }

	public int GetBuildTime()
	{
		return this.m_BuildTimeSeconds;
	}
	
	public string GetLocalisedDescription()
	{
		var description = Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary(this.m_Id + "_Description");

		// Only a null result takes the placeholder path.
		if (description == null)
		{
			description = Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary("PlaceholderBuildingDescription");
			var buildingName = Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary(this.m_Id);
			if (buildingName == null) buildingName = this.m_Id;
			// The placeholder phrase is a format string. Its {0} receives the localised building
			// name, or the raw id when no name phrase exists.
			return string.Format(description, buildingName);
		}

		return description;
	}

	public void AddTierData(EconomyLevelData data)
	{
		this.m_Tiers.Add(data.m_Tier, data);
	}

	/// <summary>
	/// Get the upgraded level corrisponding to the amount of that structure that have already been placed.
	/// </summary>
	/// <returns>The tier data.</returns>
	/// <param name="numAlreadyOwned">The amount that have already been placed.</param>
	public EconomyLevelData GetTierData(int numAlreadyOwned)
	{
		// Walks down from owned+1 to the highest tier that exists. E.g. tiers {1, 3} with 4 owned
		// start at 5, skip 4 and return tier 3; with 1 owned they return tier 1.
		int tier = numAlreadyOwned + 1;

		// With no tiers registered, the base entry serves every count.
		if (this.m_Tiers.Count <= 0)
		{
			return this;
		}

		while (tier > 0)
		{
			if (this.m_Tiers.ContainsKey(tier) == true)
			{
				return this.m_Tiers[tier];
			}

			tier--;
		}
		return this;
	}

	public void LoadBuildingRender(Jet.SVG.SVGImage image)
	{
		// The render texture is found by building id under the BuildingRenders folder; if it
		// cannot be loaded, the configured fallback icon is used instead.
		Texture2D resource = PlatformUtils.LoadResource(Jet.EngineConfig.ASSET_MANAGER_ROOT + "SVG/PNG/BuildingRenders/" + this.m_Id, typeof(Texture2D)) as Texture2D;
		if (resource != null)
		{
			image.SetTexture(resource, "Custom/SpriteShader", false, default(Vector2));
		}
		else
		{
			image.SetTextureFromPath(GameConfig.BUILDING_FALLBACK_ICON_PATH, false, default(Vector2));
		}
	}
}
