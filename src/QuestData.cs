/*
 * Holds one quest definition from a CSV row: level range, type, prerequisites, the item and amount
 * needed, rewards, a timer and text settings. Each quantity and reward comes either from a fixed
 * value or from a per-level rate. Blurb text is picked at random from a QuestDatabase text group,
 * or else taken from the quest id with a season suffix if that phrase exists. CooldownQuest builds
 * a separate "Wait" quest whose timer comes from SettingsDatabase.
 */
using System.Collections.ObjectModel;
using UnityEngine;

public class QuestData
{
	public int m_MinLevel;

	public int m_MaxLevel;

	public bool m_IsSingleUse;

	public string m_Id = string.Empty;

	public string m_TitleTag = string.Empty;

	public string m_QuestType = string.Empty;

	public string m_PreReq = string.Empty;

	public string m_ItemNeeded = string.Empty;

	public int m_TimerInSecs = -1;

	private int m_QtyNeeded = -1;

	private float m_QtyNeededPerLevel = -1f;

	private int m_RewardXp = -1;

	private float m_RewardXpPerLevel = -1f;

	private int m_RewardCoins = -1;

	private float m_RewardCoinsPerLevel = -1f;

	private int m_RewardPremium = -1;

	private float m_RewardPremiumPerLevel = -1f;

	public string m_Trigger = string.Empty;

	public string m_Data = string.Empty;

	public string m_Chatter = string.Empty;

	public string m_BuildingFocus = string.Empty;

	public string m_TextGroup = string.Empty;

	public static QuestData CooldownQuest
	{
		get
		{
			// Builds a new instance on each access.
			return new QuestData();
		}
	}

	public QuestData(CSVDatabase.CSVRow entry)
	{
		this.m_Id = entry.GetString("QUEST_ID");
		this.m_TitleTag = entry.GetString("QUEST_TITLE");
		this.m_MinLevel = entry.GetInteger("XP_LEVEL_MIN", 0);
		this.m_MaxLevel = entry.GetInteger("XP_LEVEL_MAX", 0);
		this.m_QuestType = entry.GetString("QUEST_TYPE");
		this.m_PreReq = entry.GetString("PRE_REQUISITE");
		this.m_IsSingleUse = entry.GetBool("SINGLE_USE");
		this.m_ItemNeeded = entry.GetString("ITEM_NEEDED");
		this.m_QtyNeeded = entry.GetInteger("QTY_NEEDED", 0);
		this.m_QtyNeededPerLevel = entry.GetNumber("QTY_NEEDED_PER_LEVEL", 0f);
		this.m_RewardXp = entry.GetInteger("XP_REWARD", 0);
		this.m_RewardXpPerLevel = entry.GetNumber("XP_REWARD_PER_LEVEL", 0f);
		this.m_RewardCoins = entry.GetInteger("COIN_REWARD", 0);
		this.m_RewardCoinsPerLevel = entry.GetNumber("COIN_REWARD_PER_LEVEL", 0f);
		this.m_RewardPremium = entry.GetInteger("PREMIUM_REWARD", 0);
		this.m_RewardPremiumPerLevel = entry.GetNumber("PREMIUM_REWARD_PER_LEVEL", 0f);
		// Minutes become whole seconds rounded down, e.g. 2.25 gives 135.
		this.m_TimerInSecs = Mathf.FloorToInt(entry.GetNumber("TIMER_MINS", 0f) * 60f);
		this.m_TextGroup = entry.GetString("TextGroup");
		this.m_Trigger = entry.GetString("TRIGGER");
		this.m_Data = entry.GetString("DATA");
		this.m_Chatter = entry.GetString("CHATTER");
		this.m_BuildingFocus = entry.GetString("BUILDING_FOCUS");
	}

	private QuestData()
	{
		this.m_QuestType = "Wait";
		this.m_Id = "QuestUnavailableBlurb";
		this.m_TitleTag = "QuestUnavailableTitle";
		this.m_TimerInSecs = SettingsDatabase.Instance().GetIntSetting("QUEST_COOLDOWN_TIME_SEC");
	}

	public int CalculateQuantityNeeded(int level)
	{
		return this.CalculateAmount(this.m_QtyNeeded, this.m_QtyNeededPerLevel, level);
	}

	public int CalculateRewardXp(int level)
	{
		return this.CalculateAmount(this.m_RewardXp, this.m_RewardXpPerLevel, level);
	}

	public int CalculateRewardCoins(int level)
	{
		return this.CalculateAmount(this.m_RewardCoins, this.m_RewardCoinsPerLevel, level);
	}

	public int CalculateRewardPremium(int level)
	{
		return this.CalculateAmount(this.m_RewardPremium, this.m_RewardPremiumPerLevel, level);
	}

	private int CalculateAmount(int fixedReward, float perLevelReward, int level)
	{
		// A fixed amount above zero wins. Otherwise the per-level rate is scaled by level and
		// rounded up, e.g. level 7 at 1.5 gives 10.5, returned as 11.
		if(fixedReward > 0)
		{
			return fixedReward;
		}
		return Mathf.CeilToInt(level * perLevelReward);
	}

	public string GetBlurbForQuantity(int qty)
	{
		if (string.IsNullOrEmpty(this.m_TextGroup))
		{
			return Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase(this.GetBlurbTag());
		}
		ReadOnlyCollection<QuestText> questTextByGroup = QuestDatabase.Instance().GetQuestTextByGroup(this.m_TextGroup);
		// Random.Range with integer bounds excludes the upper bound, so the index is always inside
		// a non-empty group.
		int index = Random.Range(0, questTextByGroup.Count);
		QuestText questText = questTextByGroup[index];
		string phrase = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase(questText.m_RawTag);
		if (string.IsNullOrEmpty(phrase))
		{
			// Returns a visible marker naming the tag when the phrase is missing or empty.
			return "MissingLOCTAG:'" + questText.m_RawTag + "'";
		}
		return phrase;
	}

	private string GetBlurbTag()
	{
		// Tries "<id>_<season tag>" first and falls back to the plain id when that phrase is
		// absent or empty.
		string seasonTag = string.Format("{0}_{1}", this.m_Id, Jet.Singleton<WeatherManager>.Instance().GetCurrentSeasonTextTag());
		if (string.IsNullOrEmpty(Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase(seasonTag)))
		{
			return this.m_Id;
		}
		return seasonTag;
	}

	public string GetResourceNameTag()
	{
		// Returns the text before the first underscore, e.g. "Wood_Plank" gives "Wood"; an id
		// without one is returned whole.
		if (this.m_ItemNeeded.Contains("_"))
		{
			string[] parts = this.m_ItemNeeded.Split(new char[]
			{
				'_'
			});
			return parts[0];
		}
		return this.m_ItemNeeded;
	}
}
