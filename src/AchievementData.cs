/*
 * Describes one achievement loaded from a CSV row. It has up to three stars, and each star has a
 * target value for a tracked stat and a premium reward. Progress is read live from StatsManager
 * each time it is asked for. Claim marks the lowest unclaimed star, so claimed flags fill from
 * star 1 upward. The claimed flags are the only state Serialize and DeSerialize save and load. The
 * constructor also subscribes to the "statup" event so the achievement is marked for reporting
 * when its own stat changes.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
 
public class AchievementData
{
	private const int m_MaxStars = 3;

	public string m_ID = string.Empty;

	public string m_StatID = string.Empty;

	private string m_AppleID = string.Empty;

	private string m_GoogleID = string.Empty;

	private string m_AmazonID = string.Empty;

	public bool m_NeedsReporting = true;

	/// <summary>
	/// Index i holds the values for star i+1, and m_Counts, m_Rewards and m_Claimed are kept
	/// parallel.
	/// </summary>
	public int[] m_Counts = new int[m_MaxStars];

	public int[] m_Rewards = new int[m_MaxStars];

	public bool[] m_Claimed = new bool[m_MaxStars];

	public AchievementData(CSVDatabase.CSVRow entry)
	{
		this.m_ID = entry.GetString("INTERNAL_ID");
		this.m_StatID = entry.GetString("STAT_ID");
		this.m_AppleID = entry.GetString("APPLE_ID");
		this.m_GoogleID = entry.GetString("GOOGLE_ID");
		this.m_AmazonID = entry.GetString("AMAZON_ID");
		for (int i = 0; i < m_MaxStars; i++)
		{
			int star = i + 1;
			this.m_Counts[i] = entry.GetInteger(star + "_STAR_TARGET", 0);
			this.m_Rewards[i] = entry.GetInteger(star + "_STAR_PREMIUM", 0);
			this.m_Claimed[i] = false;
		}
		// Each instance subscribes for itself, and the handler only compares the event payload
		// with m_StatID.
		EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(this.OnStatUpdated), "statup");
	}

	private void OnStatUpdated(object data)
	{
		string statId = data as string;
		// The payload is expected to be a stat id string; a payload of any other type becomes null
		// and is ignored.
		if (statId != null && statId == this.m_StatID)
		{
			this.m_NeedsReporting = true;
		}
	}

	public virtual void Serialize(ref JObject saveData)
	{
		for (int i = 0; i < m_MaxStars; i++)
		{
			int star = i + 1;
			// Keys are "1Claimed", "2Claimed" and "3Claimed", the same names DeSerialize reads
			// back.
			saveData[star + "Claimed"] = this.m_Claimed[i];
		}
	}

	public virtual void DeSerialize(JToken saveData)
	{
		for (int i = 0; i < m_MaxStars; i++)
		{
			int star = i + 1;
			JToken claimed = saveData[star + "Claimed"];
			// A missing key leaves the flag as it was, so a fresh instance keeps that star
			// unclaimed.
			if (claimed != null)
			{
				this.m_Claimed[i] = (bool)claimed;
			}
		}
	}

	public bool HasClaimedAllStars()
	{
		// Only the third star is checked, which is enough because Claim marks stars from the first
		// upward.
		return this.m_Claimed[2];
	}

	public bool IsWaitingToClaimStar()
	{
		return !this.HasClaimedAllStars() && this.GetCount() >= this.GetTarget();
	}

	public string GetTitleTag()
	{
		return this.m_ID + "_Title";
	}

	public string GetDescriptionTag()
	{
		return this.m_ID + "_Description";
	}

	public int GetCount()
	{
		return (int)Jet.Singleton<StatsManager>.Instance().GetStat(this.m_StatID);
	}

	public int GetTarget()
	{
		// Returns the target of the first unclaimed star, or 0 once all three are claimed.
		for (int i = 0; i < m_MaxStars; i++)
		{
			if (!this.m_Claimed[i])
			{
				return this.m_Counts[i];
			}
		}
		return 0;
	}

	public int GetNextReward()
	{
		for (int i = 0; i < m_MaxStars; i++)
		{
			if (!this.m_Claimed[i])
			{
				return this.m_Rewards[i];
			}
		}
		return 0;
	}

	public float GetCompletionRatio()
	{
		int count = this.GetCount();
		int previousTarget = 0;
		int nextTarget = 0;
		// Finds the band between the last claimed target and the next one. E.g. targets 10, 50 and
		// 100 with star 1 claimed and a count of 30 give (30-10)/(50-10) = 0.5.
		for (int i = 0; i < m_MaxStars; i++)
		{
			if (!this.m_Claimed[i])
			{
				nextTarget = this.m_Counts[i];
				break;
			}
			previousTarget = this.m_Counts[i];
		}
		float progress = (float)(count - previousTarget);
		float bandSize = (float)(nextTarget - previousTarget);
		return Mathf.Clamp01(progress / bandSize);
	}

	public float GetAchievementCompitionPercentage()
	{
		if (this.m_Claimed[0])
		{
			return 100f;
		}
		return this.GetCompletionRatio() * 100f;
	}

	public int Claim()
	{
		// Returns the 1-based number of the star just claimed, or -1 when no star is ready.
		if (this.IsWaitingToClaimStar())
		{
			for (int i = 0; i < m_MaxStars; i++)
			{
				if (!this.m_Claimed[i])
				{
					Jet.Singleton<Economy>.Instance().Premium += this.m_Rewards[i];
					this.m_Claimed[i] = true;
					Jet.Singleton<StatsManager>.Instance().AddToStat("AchivementClaimed", 1f, null);
					// The premium is already added and the flag already set before the save is
					// requested, so the save includes this claim.
					GameWorld.GetInstance().RequestAutoSave();
					AudioManager.Instance().PlaySFX("SFX_PositiveLarge", 1f, false);
					EventManager.Instance().TriggerEvent("achClaim", null);
					return i + 1;
				}
			}
		}
		return -1;
	}

	public string GetPlatformID()
	{
		MobilePlatform.Vendor currentVendor = MobilePlatform.GetCurrentVendor();
		// The editor and unknown vendors use the Apple id, as does any vendor outside these cases.
		switch (currentVendor)
		{
		case MobilePlatform.Vendor.eUnknown:
		case MobilePlatform.Vendor.eUnityEditor:
		case MobilePlatform.Vendor.eApple:
			return this.m_AppleID;
		case MobilePlatform.Vendor.eGoogle:
			return this.m_GoogleID;
		case MobilePlatform.Vendor.eAmazon:
			return this.m_AmazonID;
		default:
			return this.m_AppleID;
		}
	}
}
