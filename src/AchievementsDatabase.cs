using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using Jet;

/// <summary>
/// Achievements from Resources/Data/Achievements.txt (columns in AchievementData), each counting
/// one StatsManager stat towards three star targets. The claimed stars are saved per achievement
/// id under "aData".
/// </summary>
public class AchievementsDatabase : Singleton<AchievementsDatabase>
{
	public const string ACHIEVEMENTS_PATH = "Data/Achievements";

	private List<AchievementData> m_Achievements = new List<AchievementData>();

	private AchievementsDatabase()
	{
		CSVDatabase csv = new CSVDatabase(ACHIEVEMENTS_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			AchievementData achievement = new AchievementData(row);
			if (achievement.m_ID.Length > 0)
			{
				m_Achievements.Add(achievement);
			}
		}
	}

	public ReadOnlyCollection<AchievementData> GetAchievements()
	{
		return m_Achievements.AsReadOnly();
	}

	public void Serialize(ref JObject saveData)
	{
		JObject achievements = new JObject();
		for (int i = 0; i < m_Achievements.Count; i++)
		{
			JObject data = new JObject();
			m_Achievements[i].Serialize(ref data);
			achievements[m_Achievements[i].m_ID] = data;
		}
		saveData[SaveGameFormat.GetOptimisedID("aData")] = achievements;
	}

	/// <summary>
	/// Achievements missing from the save keep their current claims. Fires "achvload" so the HUD
	/// recounts the stars waiting to be claimed.
	/// </summary>
	public void DeSerialize(JToken saveData)
	{
		JToken achievements = saveData != null ? SaveGameFormat.GetProperty(saveData, "aData") : null;
		if (achievements != null)
		{
			for (int i = 0; i < m_Achievements.Count; i++)
			{
				JToken data = achievements[m_Achievements[i].m_ID];
				if (data != null)
				{
					m_Achievements[i].DeSerialize(data);
				}
			}
		}
		EventManager.Instance().TriggerEvent("achvload", null);
	}
}
