using UnityEngine;
using Jet;
using Newtonsoft.Json.Linq;

/// <summary>
/// Base of every quest: the row it was made from, the level it was made at, its state and, for
/// timed quests, the game time at which it runs out. QuestManager creates, processes and saves it.
/// </summary>
public class QuestType
{
	public enum QuestState
	{
		Locked,
		Incomplete,
		Complete,
		Claimed,
	}

	protected QuestData m_Data = null;
	protected int m_CreatedAtLevel = 0;
	/// <summary>
	/// Game time in seconds; 0 or less means the quest has no timer.
	/// </summary>
	protected int m_ExpiresAt = 0;
	protected QuestState m_State = QuestState.Locked;
	/// <summary>
	/// Set by Process when a timed quest runs out before it is complete; the manager then drops it.
	/// </summary>
	protected bool m_Expired = false;

	public QuestData Data
	{
		get { return m_Data; }
	}

	public int CreatedAtLevel
	{
		get { return m_CreatedAtLevel; }
	}

	public int ExpiresAt
	{
		get { return m_ExpiresAt; }
	}

	public QuestState State
	{
		get { return m_State; }
	}

	public bool Expired
	{
		get { return m_Expired; }
	}

	public QuestType()
	{
	}

	public virtual void Init(QuestData data, int createdAtLevel)
	{
		m_Data = data;
		m_CreatedAtLevel = createdAtLevel;
		m_State = QuestState.Locked;
		m_Expired = false;
		m_ExpiresAt = data.m_TimerInSecs > 0 ? PlayerProfile.Instance().GetGameTime() + data.m_TimerInSecs : 0;
	}

	/// <summary>
	/// Subclasses call this first; it marks a timed quest that ran out before completion as expired.
	/// </summary>
	public virtual void Process()
	{
		if (m_ExpiresAt > 0 && !IsComplete() && PlayerProfile.Instance().GetGameTime() >= m_ExpiresAt)
		{
			m_Expired = true;
		}
	}

	public virtual void Serialize(ref JObject data)
	{
		data[SaveGameFormat.GetOptimisedID("ID")] = m_Data.m_Id;
		data[SaveGameFormat.GetOptimisedID("State")] = (int)m_State;
		data[SaveGameFormat.GetOptimisedID("Expire")] = m_ExpiresAt;
		data[SaveGameFormat.GetOptimisedID("cLvl")] = m_CreatedAtLevel;
	}

	/// <summary>
	/// Called after Init with the saved level, so only the state and the expiry are read here.
	/// </summary>
	public virtual void DeSerialize(JToken data)
	{
		JToken state = SaveGameFormat.GetProperty(data, "State");
		if (state != null)
		{
			m_State = (QuestState)(int)state;
		}
		JToken expire = SaveGameFormat.GetProperty(data, "Expire");
		if (expire != null)
		{
			m_ExpiresAt = (int)expire;
		}
	}

	/// <summary>
	/// Claimed counts as complete too: a quest that was claimed stays done.
	/// </summary>
	public bool IsComplete()
	{
		return m_State == QuestState.Complete || m_State == QuestState.Claimed;
	}

	/// <summary>
	/// Only a Complete quest can be claimed: pays the rewards and reports the claim.
	/// </summary>
	public virtual bool Claim()
	{
		if (m_State != QuestState.Complete)
		{
			return false;
		}
		m_State = QuestState.Claimed;
		Economy.Instance().GiveQuestRewards(this);
		StatsManager.Instance().AddToStat("QuestComplete", 1f, null);
		EventManager.Instance().TriggerEvent("qstClaim", this);
		return true;
	}

	/// <summary>
	/// Discards the quest; the manager puts a cooldown quest in its place.
	/// </summary>
	public void Cancel()
	{
		StatsManager.Instance().AddToStat("QuestCanceled", 1f, null);
		QuestManager.Instance().OnQuestCanceled(this);
	}

	/// <summary>
	/// Called when the quest leaves the manager; subclasses drop their event handlers here.
	/// </summary>
	public virtual void Release()
	{
	}

	/// <summary>
	/// A render path under the asset root; empty means the card uses GetIconTexure.
	/// </summary>
	public virtual string GetIconPath()
	{
		return string.Empty;
	}

	/// <summary>
	/// An icon file name under SVG/PNG; empty means the icon of the resource needed.
	/// </summary>
	public virtual string GetIcon()
	{
		return string.Empty;
	}

	public Texture2D GetIconTexure()
	{
		string icon = GetIcon();
		if (string.IsNullOrEmpty(icon))
		{
			return Economy.Instance().GetResourceIcon(m_Data.m_ItemNeeded);
		}
		string path = "SVG/PNG/" + System.IO.Path.ChangeExtension(icon, null);
		return PlatformUtils.LoadResource(EngineConfig.ASSET_MANAGER_ROOT + path, typeof(Texture2D)) as Texture2D;
	}
}
