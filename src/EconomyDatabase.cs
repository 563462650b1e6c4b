using System.Collections.Generic;
using Jet;

/// <summary>
/// Building levels from Resources/Data/Economy.txt (columns in EconomyLevelData.ParseRow): one
/// row per building level, plus rows with Tier above 0 for the cost of further copies. Rows are
/// kept per building id in an EconomyItem.
/// </summary>
public class EconomyDatabase : Singleton<EconomyDatabase>
{
	public const string ECONOMY_PATH = "Data/Economy";

	private Dictionary<string, EconomyItem> m_Items = new Dictionary<string, EconomyItem>();

	private List<EconomyLevelData> m_AllRows = new List<EconomyLevelData>();

	private EconomyDatabase()
	{
		CSVDatabase csv = new CSVDatabase(ECONOMY_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			EconomyLevelData data = new EconomyLevelData();
			data.ParseRow(row);
			if (data.m_Id.Length == 0)
			{
				continue;
			}

			EconomyItem item;
			if (!m_Items.TryGetValue(data.m_Id, out item))
			{
				item = new EconomyItem();
				m_Items.Add(data.m_Id, item);
			}
			item.AddLevelData(data);
			m_AllRows.Add(data);
		}
	}

	/// <summary>
	/// The data of one level of a building, or null when the building or the level is absent. A
	/// level below 1 reads as level 1 (a building not yet built, peak level 0, is offered at its
	/// first level).
	/// </summary>
	public EconomyLevelData GetEntry(string id, int level)
	{
		EconomyItem item;
		if (id == null || !m_Items.TryGetValue(id, out item))
		{
			return null;
		}
		if (level < 1)
		{
			level = 1;
		}
		return item.GetLevelData(level);
	}

	/// <summary>
	/// The id of the first building that offers the harvest action, or "" when none does.
	/// </summary>
	public string FindBuildingWithCraftData(string actionId)
	{
		for (int i = 0; i < m_AllRows.Count; i++)
		{
			List<HarvestAction> actions = m_AllRows[i].m_HarvestActions;
			for (int j = 0; j < actions.Count; j++)
			{
				if (actions[j] != null && actions[j].ActionId == actionId)
				{
					return m_AllRows[i].m_Id;
				}
			}
		}
		return string.Empty;
	}
}
