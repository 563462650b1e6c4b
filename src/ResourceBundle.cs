using System.Collections.Generic;

/// <summary>
/// An amount of coins, premium, people and resources: a cost to pay (Economy.HasResources /
/// SpendResources, where people are only checked as available, never taken) or a reward to give
/// (Economy.AwardResources).
/// </summary>
public class ResourceBundle
{
	public delegate void SpendResourcesDelegate();

	public int m_Coins;

	public int m_Premium;

	public int m_People;

	public Dictionary<string, int> m_Resources = new Dictionary<string, int>();

	public ResourceBundle()
	{
	}

	public ResourceBundle(string resourceId, int amount)
	{
		SetResource(resourceId, amount);
	}

	/// <summary>
	/// The cost of a building level; see PopulateFromEconomy.
	/// </summary>
	public ResourceBundle(EconomyLevelData levelData, bool includeOverbuildCost)
	{
		PopulateFromEconomy(levelData, includeOverbuildCost);
	}

	/// <summary>
	/// The ingredients of a recipe; see PopulateFromCraftData.
	/// </summary>
	public ResourceBundle(CraftingData recipe)
	{
		PopulateFromCraftData(recipe);
	}

	/// <summary>
	/// Sets (not adds) the amount of one resource. An empty id is ignored, so a harvest action
	/// with no tool or a crate with no item adds nothing.
	/// </summary>
	public void SetResource(string resourceId, int amount)
	{
		if (string.IsNullOrEmpty(resourceId))
		{
			return;
		}
		m_Resources[resourceId] = amount;
	}

	/// <summary>
	/// Coins, premium, people and resources of a building level. With includeOverbuildCost the
	/// cost is that of the tier for the next copy (EconomyLevelData.GetTierData with the number
	/// already built), as buying another one of a building costs; an upgrade passes false and pays
	/// the level's own cost. A null level leaves the bundle as it is.
	/// </summary>
	public void PopulateFromEconomy(EconomyLevelData levelData, bool includeOverbuildCost)
	{
		if (levelData == null)
		{
			return;
		}

		EconomyLevelData data = levelData;
		if (includeOverbuildCost)
		{
			data = levelData.GetTierData(TechTree.Instance().GetBuildingCount(levelData.m_Id));
		}

		m_Coins = data.m_BuildCostCoins;
		m_Premium = data.m_BuildCostPremium;
		m_People = data.m_BuildCostPeople;
		foreach (KeyValuePair<string, int> cost in data.m_ResourceCosts)
		{
			SetResource(cost.Key, cost.Value);
		}
	}

	/// <summary>
	/// The four ingredient slots of a recipe (empty slots skipped). The recipe's tool is a
	/// requirement, not a cost, so it is not added.
	/// </summary>
	public void PopulateFromCraftData(CraftingData recipe)
	{
		if (recipe == null)
		{
			return;
		}

		AddIngredient(recipe.m_ResourceA, recipe.m_QtyA);
		AddIngredient(recipe.m_ResourceB, recipe.m_QtyB);
		AddIngredient(recipe.m_ResourceC, recipe.m_QtyC);
		AddIngredient(recipe.m_ResourceD, recipe.m_QtyD);
	}

	private void AddIngredient(string resourceId, int amount)
	{
		if (string.IsNullOrEmpty(resourceId) || amount <= 0)
		{
			return;
		}
		int current;
		m_Resources.TryGetValue(resourceId, out current);
		m_Resources[resourceId] = current + amount;
	}
}
