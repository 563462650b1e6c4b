using System.Collections.Generic;
using Jet;

/// <summary>
/// Scavenge prizes from Resources/Data/Scavenge.txt (columns in ScavengeRewardData), keyed by
/// PrizeID. Each prize belongs to one scavengable building id and an XP level range.
/// </summary>
public class ScavengeDatabase : Singleton<ScavengeDatabase>
{
	public const string SCAVENGE_PATH = "Data/Scavenge";

	private Dictionary<string, ScavengeRewardData> m_Rewards = new Dictionary<string, ScavengeRewardData>();

	private List<ScavengeRewardData> m_RewardList = new List<ScavengeRewardData>();

	private ScavengeDatabase()
	{
		CSVDatabase csv = new CSVDatabase(SCAVENGE_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			ScavengeRewardData reward = new ScavengeRewardData(row);
			if (reward.m_PrizeId.Length > 0 && !m_Rewards.ContainsKey(reward.m_PrizeId))
			{
				m_Rewards.Add(reward.m_PrizeId, reward);
				m_RewardList.Add(reward);
			}
		}
	}

	/// <summary>
	/// A prize for the building at this XP level, picked at random by weight: Weighting, plus
	/// NotOwnedBias while the player holds none of the prize's resource. Null when the building has
	/// no prize for the level.
	/// </summary>
	public ScavengeRewardData GetRandomRewardForLevel(string buildingId, int xpLevel)
	{
		List<ScavengeRewardData> candidates = new List<ScavengeRewardData>();
		List<float> weights = new List<float>();
		float total = 0f;
		for (int i = 0; i < m_RewardList.Count; i++)
		{
			ScavengeRewardData reward = m_RewardList[i];
			if (reward.m_BuildingId != buildingId || xpLevel < reward.m_MinXp || xpLevel > reward.m_MaxXp)
			{
				continue;
			}
			float weight = reward.m_Weighting;
			if (Singleton<Economy>.Instance().GetResourceAmount(reward.m_Reward) <= 0)
			{
				weight += reward.m_BiasWeighting;
			}
			if (weight < 0f)
			{
				weight = 0f;
			}
			candidates.Add(reward);
			weights.Add(weight);
			total += weight;
		}

		if (candidates.Count == 0)
		{
			return null;
		}
		if (total <= 0f)
		{
			return candidates[UnityEngine.Random.Range(0, candidates.Count)];
		}

		float pick = UnityEngine.Random.Range(0f, total);
		for (int i = 0; i < candidates.Count; i++)
		{
			if (pick < weights[i])
			{
				return candidates[i];
			}
			pick -= weights[i];
		}
		return candidates[candidates.Count - 1];
	}

	/// <summary>
	/// The prize with this PrizeID, or null.
	/// </summary>
	public ScavengeRewardData GetRewardData(string prizeId)
	{
		ScavengeRewardData reward;
		if (prizeId != null && m_Rewards.TryGetValue(prizeId, out reward))
		{
			return reward;
		}
		return null;
	}

	public Dictionary<string, ScavengeRewardData> GetAllRewards()
	{
		return m_Rewards;
	}
}
