using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jet;

/// <summary>
/// The quest rows (Resources/Data/Quests.txt), in file order, and the quest text lines
/// (Resources/Data/QuestText.txt) grouped by their Group column.
/// </summary>
public class QuestDatabase : Singleton<QuestDatabase>
{
	private List<QuestData> m_Quests = new List<QuestData>();
	private Dictionary<string, QuestData> m_QuestsById = new Dictionary<string, QuestData>();
	private Dictionary<string, List<QuestText>> m_TextByGroup = new Dictionary<string, List<QuestText>>();

	private QuestDatabase()
	{
		CSVDatabase quests = new CSVDatabase("Data/Quests");
		foreach (CSVDatabase.CSVRow row in quests.GetRows())
		{
			QuestData data = new QuestData(row);
			m_Quests.Add(data);
			m_QuestsById[data.m_Id] = data;
		}

		CSVDatabase texts = new CSVDatabase("Data/QuestText");
		foreach (CSVDatabase.CSVRow row in texts.GetRows())
		{
			QuestText text = new QuestText(row);
			List<QuestText> group;
			if (!m_TextByGroup.TryGetValue(text.m_Group, out group))
			{
				group = new List<QuestText>();
				m_TextByGroup[text.m_Group] = group;
			}
			group.Add(text);
		}
	}

	public ReadOnlyCollection<QuestData> GetQuests()
	{
		return m_Quests.AsReadOnly();
	}

	/// <summary>
	/// The row with that QUEST_ID, or null.
	/// </summary>
	public QuestData GetQuestById(string id)
	{
		QuestData data;
		if (id != null && m_QuestsById.TryGetValue(id, out data))
		{
			return data;
		}
		return null;
	}

	/// <summary>
	/// The lines of a group; an unknown group gives an empty collection.
	/// </summary>
	public ReadOnlyCollection<QuestText> GetQuestTextByGroup(string group)
	{
		List<QuestText> texts;
		if (group != null && m_TextByGroup.TryGetValue(group, out texts))
		{
			return texts.AsReadOnly();
		}
		return new List<QuestText>().AsReadOnly();
	}
}
