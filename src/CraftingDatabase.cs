using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jet;

/// <summary>
/// Recipes from Resources/Data/Recipes.txt (columns in CraftingData), keyed by their ID, in file
/// order.
/// </summary>
public class CraftingDatabase : Singleton<CraftingDatabase>
{
	public const string RECIPES_PATH = "Data/Recipes";

	private Dictionary<string, CraftingData> m_Recipes = new Dictionary<string, CraftingData>();

	private List<CraftingData> m_RecipeList = new List<CraftingData>();

	private CraftingDatabase()
	{
		CSVDatabase csv = new CSVDatabase(RECIPES_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			CraftingData recipe = new CraftingData(row);
			if (recipe.m_Id.Length > 0 && !m_Recipes.ContainsKey(recipe.m_Id))
			{
				m_Recipes.Add(recipe.m_Id, recipe);
				m_RecipeList.Add(recipe);
			}
		}
	}

	/// <summary>
	/// The recipe with this id, or null.
	/// </summary>
	public CraftingData GetRecipeById(string recipeId)
	{
		CraftingData recipe;
		if (recipeId != null && m_Recipes.TryGetValue(recipeId, out recipe))
		{
			return recipe;
		}
		return null;
	}

	/// <summary>
	/// The first recipe (in file order) that makes the product, or null.
	/// </summary>
	public CraftingData GetRecipeByProduct(string productId)
	{
		for (int i = 0; i < m_RecipeList.Count; i++)
		{
			if (m_RecipeList[i].m_ProductId == productId)
			{
				return m_RecipeList[i];
			}
		}
		return null;
	}

	public Dictionary<string, CraftingData> GetAllRecipes()
	{
		return m_Recipes;
	}

	/// <summary>
	/// Every recipe that makes the product, in file order.
	/// </summary>
	public ReadOnlyCollection<CraftingData> GetProductRecipes(string productId)
	{
		List<CraftingData> recipes = new List<CraftingData>();
		for (int i = 0; i < m_RecipeList.Count; i++)
		{
			if (m_RecipeList[i].m_ProductId == productId)
			{
				recipes.Add(m_RecipeList[i]);
			}
		}
		return recipes.AsReadOnly();
	}

	/// <summary>
	/// Every recipe made at the building (ReqBuilding), in file order.
	/// </summary>
	public ReadOnlyCollection<CraftingData> GetBuildingRecipes(string buildingId)
	{
		List<CraftingData> recipes = new List<CraftingData>();
		for (int i = 0; i < m_RecipeList.Count; i++)
		{
			if (m_RecipeList[i].m_BuildingId == buildingId)
			{
				recipes.Add(m_RecipeList[i]);
			}
		}
		return recipes.AsReadOnly();
	}
}
