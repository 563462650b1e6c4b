using System.Collections.Generic;
using Jet;

/// <summary>
/// XP levels from Resources/Data/Experience.txt, one row per level in order from level 1:
/// Level, XP (total XP needed to reach the level; level 1 needs 0), the level-up reward
/// (RewardCoins, RewardPremium, RewardItem1/RewardItem1Amount, RewardItem2/RewardItem2Amount),
/// and one column per building id holding how many of that building may be built at the level
/// (read by TechTree.GetXPBuildLimit; an empty cell means no XP cap).
/// </summary>
public class ExperienceDatabase : Singleton<ExperienceDatabase>
{
	public const string EXPERIENCE_PATH = "Data/Experience";

	private const int MAX_REWARD_ITEMS = 2;

	private List<CSVDatabase.CSVRow> m_Rows = new List<CSVDatabase.CSVRow>();

	private List<int> m_Thresholds = new List<int>();

	private List<ResourceBundle> m_Rewards = new List<ResourceBundle>();

	private ExperienceDatabase()
	{
		CSVDatabase csv = new CSVDatabase(EXPERIENCE_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			// Rows are stored by level, so index = level - 1.
			int level = row.GetInteger("Level", m_Rows.Count + 1);
			if (level != m_Rows.Count + 1)
			{
				Jet.Debug.LogError("ExperienceDatabase: level " + level + " out of order, expected " + (m_Rows.Count + 1));
				continue;
			}

			m_Rows.Add(row);
			m_Thresholds.Add(row.GetInteger("XP", 0));

			ResourceBundle reward = new ResourceBundle();
			reward.m_Coins = row.GetInteger("RewardCoins", 0);
			reward.m_Premium = row.GetInteger("RewardPremium", 0);
			for (int i = 1; i <= MAX_REWARD_ITEMS; i++)
			{
				int amount = row.GetInteger("RewardItem" + i + "Amount", 0);
				if (amount > 0)
				{
					reward.SetResource(row.GetString("RewardItem" + i), amount);
				}
			}
			m_Rewards.Add(reward);
		}
	}

	/// <summary>
	/// Total XP needed to reach the level: 0 for level 1 and below, int.MaxValue above the last
	/// level in the data (so the level stops rising there).
	/// </summary>
	public int GetXpThreshold(int level)
	{
		if (level <= 1)
		{
			return 0;
		}
		if (level > m_Thresholds.Count)
		{
			return int.MaxValue;
		}
		return m_Thresholds[level - 1];
	}

	/// <summary>
	/// The reward for reaching the level (empty when the level has none).
	/// </summary>
	public ResourceBundle GetReward(int level)
	{
		if (level < 1 || level > m_Rewards.Count)
		{
			return new ResourceBundle();
		}
		return m_Rewards[level - 1];
	}

	/// <summary>
	/// Every level's reward; index = level - 1.
	/// </summary>
	public List<ResourceBundle> GetRewards()
	{
		return m_Rewards;
	}

	/// <summary>
	/// The raw row of the level (clamped to the levels in the data), for its per-building caps.
	/// </summary>
	public CSVDatabase.CSVRow GetRawXPData(int level)
	{
		if (m_Rows.Count == 0)
		{
			return null;
		}
		if (level < 1)
		{
			level = 1;
		}
		if (level > m_Rows.Count)
		{
			level = m_Rows.Count;
		}
		return m_Rows[level - 1];
	}

	public int GetMaxLevelWithData()
	{
		return m_Rows.Count;
	}
}
