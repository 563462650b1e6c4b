using System.Collections.Generic;
using Jet;

/// <summary>
/// What villagers say in their message bubbles, from Resources/Data/CharacterMessages.txt.
/// Columns: Tag (dictionary tag of the line), Status (who may say it: "any", "idle", "carrying",
/// or a building id the person is working at), MinXPLevel.
/// </summary>
public class CharacterMessageDatabase : Singleton<CharacterMessageDatabase>
{
	public const string CHARACTER_MESSAGES_PATH = "Data/CharacterMessages";

	private class CharacterMessage
	{
		public string m_Tag;

		public string m_Status;

		public int m_MinXPLevel;
	}

	private List<CharacterMessage> m_Messages = new List<CharacterMessage>();

	private CharacterMessageDatabase()
	{
		CSVDatabase csv = new CSVDatabase(CHARACTER_MESSAGES_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			CharacterMessage message = new CharacterMessage();
			message.m_Tag = row.GetString("Tag");
			message.m_Status = row.GetString("Status", "any");
			message.m_MinXPLevel = row.GetInteger("MinXPLevel", 0);
			if (message.m_Tag.Length > 0)
			{
				m_Messages.Add(message);
			}
		}
	}

	/// <summary>
	/// A line, in the current language, picked at random from those that fit what the person is
	/// doing and the player's XP level; "" when none fits.
	/// </summary>
	public string GetMessage(PeopleManager.Person person)
	{
		string status = person != null ? person.GetStatusText() : "idle";
		bool carrying = person != null && person.IsCaryingResource();
		int xpLevel = Singleton<Economy>.Instance().XpLevelTruncated;

		List<CharacterMessage> candidates = new List<CharacterMessage>();
		for (int i = 0; i < m_Messages.Count; i++)
		{
			CharacterMessage message = m_Messages[i];
			if (message.m_MinXPLevel > xpLevel)
			{
				continue;
			}
			if (message.m_Status == "any" || message.m_Status == status || (carrying && message.m_Status == "carrying"))
			{
				candidates.Add(message);
			}
		}

		if (candidates.Count == 0)
		{
			return string.Empty;
		}

		string tag = candidates[UnityEngine.Random.Range(0, candidates.Count)].m_Tag;
		string phrase = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase(tag);
		return phrase ?? tag;
	}
}
