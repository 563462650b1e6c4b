using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jet;

/// <summary>
/// Harvest actions from Resources/Data/Harvests.txt (columns in HarvestAction.Parse), keyed by
/// their Action id. Buildings name them in the HarvestAction1-4 economy columns.
/// </summary>
public class HarvestDatabase : Singleton<HarvestDatabase>
{
	public const string HARVESTS_PATH = "Data/Harvests";

	private Dictionary<string, HarvestAction> m_Actions = new Dictionary<string, HarvestAction>();

	private HarvestDatabase()
	{
		CSVDatabase csv = new CSVDatabase(HARVESTS_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			HarvestAction action = new HarvestAction(row);
			if (action.ActionId.Length > 0)
			{
				m_Actions[action.ActionId] = action;
			}
		}
	}

	/// <summary>
	/// The action with this id, or null.
	/// </summary>
	public HarvestAction GetAction(string actionId)
	{
		HarvestAction action;
		if (actionId != null && m_Actions.TryGetValue(actionId, out action))
		{
			return action;
		}
		return null;
	}

	public Dictionary<string, HarvestAction> GetAllActions()
	{
		return m_Actions;
	}

	/// <summary>
	/// The actions that yield the resource in any season.
	/// </summary>
	public ReadOnlyCollection<HarvestAction> GetActionsByResource(string resourceId)
	{
		List<HarvestAction> actions = new List<HarvestAction>();
		foreach (HarvestAction action in m_Actions.Values)
		{
			for (int i = 0; i < action.SeasonalResources.Length; i++)
			{
				if (action.SeasonalResources[i] == resourceId)
				{
					actions.Add(action);
					break;
				}
			}
		}
		return actions.AsReadOnly();
	}
}
