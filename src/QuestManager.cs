using System;
using System.Collections.Generic;
using Jet;
using Newtonsoft.Json.Linq;

/// <summary>
/// Runs the quests of the loaded world: the tutorial chain (rows whose TRIGGER is "Tutorial" or
/// whose type is a Tutorial type, each started once its PRE_REQUISITE is done) and the quest board
/// (up to GameConfig.MAX_ACTIVE_QUESTS quests chosen by XP level, prerequisite and single use).
/// Rows with TRIGGER "Inject" reach the board only through InjectQuest. Each quest's class is
/// "QuestType" + QUEST_TYPE. Update must be called once per frame; it does nothing until a world
/// load enables updates.
/// </summary>
public class QuestManager : Singleton<QuestManager>
{
	private const string TRIGGER_TUTORIAL = "Tutorial";
	private const string TRIGGER_INJECT = "Inject";

	private List<QuestType> m_ActiveQuests = new List<QuestType>();
	private List<QuestType> m_TutorialQuests = new List<QuestType>();
	/// <summary>
	/// Ids of claimed board quests, for prerequisites and single use.
	/// </summary>
	private List<string> m_CompletedQuests = new List<string>();
	private List<string> m_CompletedTutorials = new List<string>();
	private Dictionary<UIElement, bool> m_ElementVisibility = new Dictionary<UIElement, bool>();

	private int m_GameDayLastQuestCompleted = -1;
	private bool m_UpdatesEnabled = false;
	private bool m_ShouldShowLoading = false;

	private QuestManager()
	{
	}

	//-----------------------------------------------------------------------------
	// Per frame
	//-----------------------------------------------------------------------------

	/// <summary>
	/// The per-frame tick, pumped by the start: processes the tutorial steps and the board quests.
	/// </summary>
	public void Update()
	{
		if (!m_UpdatesEnabled)
		{
			return;
		}

		ProcessTutorial();
		ProcessBoard();
	}

	private void ProcessTutorial()
	{
		QuestType[] quests = m_TutorialQuests.ToArray();
		for (int i = 0; i < quests.Length; i++)
		{
			QuestType quest = quests[i];
			if (!m_TutorialQuests.Contains(quest))
			{
				continue;
			}
			// A step is done once it reaches Complete or Claimed (also one loaded so); tutorial
			// steps pay nothing.
			if (!quest.IsComplete())
			{
				quest.Process();
			}
			if (quest.IsComplete())
			{
				quest.Release();
				m_TutorialQuests.Remove(quest);
				AddUnique(m_CompletedTutorials, quest.Data.m_Id);
				// Each finished step is saved, so a game left mid-tutorial resumes at the next one.
				GameWorld.GetInstance().RequestAutoSave();
			}
		}
		StartTutorialQuests();
	}

	private void ProcessBoard()
	{
		bool changed = false;
		QuestType[] quests = m_ActiveQuests.ToArray();
		for (int i = 0; i < quests.Length; i++)
		{
			QuestType quest = quests[i];
			if (!m_ActiveQuests.Contains(quest))
			{
				continue;
			}
			// A quest claimed from the board is not processed again.
			bool wasComplete = quest.IsComplete();
			if (quest.State != QuestType.QuestState.Claimed)
			{
				quest.Process();
			}
			if (quest.State == QuestType.QuestState.Claimed)
			{
				quest.Release();
				m_ActiveQuests.Remove(quest);
				// A cooldown running out is no completed quest.
				if (!(quest is QuestTypeWait))
				{
					AddUnique(m_CompletedQuests, quest.Data.m_Id);
					m_GameDayLastQuestCompleted = PlayerProfile.Instance().GetGameDay();
				}
				changed = true;
			}
			else if (quest.Expired)
			{
				// A timed quest that ran out gives way to a cooldown, as a discarded one does.
				ReplaceWithCooldown(quest);
				changed = true;
			}
			else if (!wasComplete && quest.IsComplete())
			{
				EventManager.Instance().TriggerEvent("qstComp", quest);
			}
		}

		if (FillBoard() || changed)
		{
			EventManager.Instance().TriggerEvent("qstref");
		}
	}

	//-----------------------------------------------------------------------------
	// Creating quests
	//-----------------------------------------------------------------------------

	private QuestType CreateQuest(QuestData data, int level)
	{
		Type type = typeof(QuestType).Assembly.GetType("QuestType" + data.m_QuestType);
		if (type == null || !typeof(QuestType).IsAssignableFrom(type))
		{
			Jet.Debug.LogError("QuestManager: no quest class for type '" + data.m_QuestType + "' of " + data.m_Id);
			return null;
		}
		QuestType quest = (QuestType)Activator.CreateInstance(type, true);
		quest.Init(data, level);
		return quest;
	}

	private static bool IsTutorialRow(QuestData data)
	{
		return data.m_Trigger == TRIGGER_TUTORIAL || data.m_QuestType.StartsWith("Tutorial");
	}

	private static bool IsLevelInRange(QuestData data, int level)
	{
		return level >= data.m_MinLevel && (data.m_MaxLevel <= 0 || level <= data.m_MaxLevel);
	}

	private bool IsPreReqMet(string id)
	{
		if (string.IsNullOrEmpty(id) || m_CompletedQuests.Contains(id))
		{
			return true;
		}
		QuestData data = QuestDatabase.Instance().GetQuestById(id);
		return data != null && IsTutorialRow(data) && IsTutorialQuestComplete(id);
	}

	private static bool ContainsId(List<QuestType> quests, string id)
	{
		for (int i = 0; i < quests.Count; i++)
		{
			if (quests[i].Data.m_Id == id)
			{
				return true;
			}
		}
		return false;
	}

	private static void AddUnique(List<string> list, string id)
	{
		if (!list.Contains(id))
		{
			list.Add(id);
		}
	}

	/// <summary>
	/// Starts every tutorial step whose prerequisite is done and whose level range holds.
	/// </summary>
	private void StartTutorialQuests()
	{
		if (!GameConfig.TUTORIAL_ENABLED)
		{
			return;
		}
		int level = Economy.Instance().XpLevelTruncated;
		foreach (QuestData data in QuestDatabase.Instance().GetQuests())
		{
			if (!IsTutorialRow(data) ||
				m_CompletedTutorials.Contains(data.m_Id) ||
				ContainsId(m_TutorialQuests, data.m_Id) ||
				!IsLevelInRange(data, level) ||
				!IsPreReqMet(data.m_PreReq))
			{
				continue;
			}
			QuestType quest = CreateQuest(data, level);
			if (quest != null)
			{
				m_TutorialQuests.Add(quest);
			}
		}
	}

	/// <summary>
	/// Adds board quests in data order until the board is full. Nothing new comes while a cooldown
	/// (a Wait quest) is on the board. Returns whether any quest was added.
	/// </summary>
	private bool FillBoard()
	{
		if (m_ActiveQuests.Count >= GameConfig.MAX_ACTIVE_QUESTS || m_ActiveQuests.Exists(q => q is QuestTypeWait))
		{
			return false;
		}
		bool added = false;
		int level = Economy.Instance().XpLevelTruncated;
		foreach (QuestData data in QuestDatabase.Instance().GetQuests())
		{
			if (m_ActiveQuests.Count >= GameConfig.MAX_ACTIVE_QUESTS)
			{
				break;
			}
			if (IsTutorialRow(data) ||
				data.m_Trigger == TRIGGER_INJECT ||
				ContainsId(m_ActiveQuests, data.m_Id) ||
				(data.m_IsSingleUse && m_CompletedQuests.Contains(data.m_Id)) ||
				!IsLevelInRange(data, level) ||
				!IsPreReqMet(data.m_PreReq))
			{
				continue;
			}
			QuestType quest = CreateQuest(data, level);
			if (quest != null)
			{
				m_ActiveQuests.Add(quest);
				added = true;
			}
		}
		return added;
	}

	/// <summary>
	/// Puts the named quest on the board unless it is there already or was claimed before.
	/// </summary>
	public void InjectQuest(string id)
	{
		if (ContainsId(m_ActiveQuests, id) || m_CompletedQuests.Contains(id))
		{
			return;
		}
		QuestData data = QuestDatabase.Instance().GetQuestById(id);
		if (data == null)
		{
			Jet.Debug.LogError("QuestManager: no quest " + id + " to inject");
			return;
		}
		QuestType quest = CreateQuest(data, Economy.Instance().XpLevelTruncated);
		if (quest != null)
		{
			m_ActiveQuests.Add(quest);
			EventManager.Instance().TriggerEvent("qstref");
		}
	}

	/// <summary>
	/// Called by QuestType.Cancel: the quest's place on the board goes to a cooldown quest.
	/// </summary>
	public void OnQuestCanceled(QuestType quest)
	{
		if (ReplaceWithCooldown(quest))
		{
			EventManager.Instance().TriggerEvent("qstref");
		}
	}

	private bool ReplaceWithCooldown(QuestType quest)
	{
		int index = m_ActiveQuests.IndexOf(quest);
		if (index < 0)
		{
			return false;
		}
		quest.Release();
		m_ActiveQuests[index] = CreateQuest(QuestData.CooldownQuest, Economy.Instance().XpLevelTruncated);
		return true;
	}

	public void RefreshQuests()
	{
		FillBoard();
		EventManager.Instance().TriggerEvent("qstref");
	}

	public List<QuestType> GetActiveQuests()
	{
		return m_ActiveQuests;
	}

	/// <summary>
	/// A fresh instance of every board quest at the current level (the show-all cheat).
	/// </summary>
	public List<QuestType> DBGGetAllQuests()
	{
		List<QuestType> quests = new List<QuestType>();
		int level = Economy.Instance().XpLevelTruncated;
		foreach (QuestData data in QuestDatabase.Instance().GetQuests())
		{
			if (!IsTutorialRow(data))
			{
				QuestType quest = CreateQuest(data, level);
				if (quest != null)
				{
					quests.Add(quest);
				}
			}
		}
		return quests;
	}

	//-----------------------------------------------------------------------------
	// Tutorial state
	//-----------------------------------------------------------------------------

	public bool IsTutorialQuestComplete(string id)
	{
		return !GameConfig.TUTORIAL_ENABLED || m_CompletedTutorials.Contains(id);
	}

	public bool IsTutorialHarvestQuestActive()
	{
		return m_TutorialQuests.Exists(q => q is QuestTypeTutorialHarvest);
	}

	public bool IsTutorialQuestBoardQuestActive()
	{
		return m_TutorialQuests.Exists(q => q is QuestTypeTutorialCompleteQuest);
	}

	/// <summary>
	/// World input is blocked while the opening story plays.
	/// </summary>
	public bool IsNonInteractiveMode()
	{
		return m_TutorialQuests.Exists(q => q is QuestTypeTutorialIntro);
	}

	public bool GetElementVisibility(UIElement element)
	{
		bool visible;
		return !GameConfig.TUTORIAL_ENABLED || (m_ElementVisibility.TryGetValue(element, out visible) && visible);
	}

	public void SetElementVisibility(UIElement element, bool visible)
	{
		m_ElementVisibility[element] = visible;
	}

	public bool ShouldShowLoading()
	{
		return m_ShouldShowLoading;
	}

	public void SetShouldShowLoading(bool show)
	{
		m_ShouldShowLoading = show;
	}

	public void SetUpdatesEnabled(bool enabled)
	{
		m_UpdatesEnabled = enabled;
	}

	public int GetDaysSinceLastQuestCompleted()
	{
		if (m_GameDayLastQuestCompleted < 0)
		{
			return 0;
		}
		return PlayerProfile.Instance().GetGameDay() - m_GameDayLastQuestCompleted;
	}

	//-----------------------------------------------------------------------------
	// Reset and unload
	//-----------------------------------------------------------------------------

	/// <summary>
	/// Wipes the board: no quests, none claimed, and the day count starts today.
	/// </summary>
	public void Reset()
	{
		ReleaseAll(m_ActiveQuests);
		m_CompletedQuests.Clear();
		m_GameDayLastQuestCompleted = PlayerProfile.Instance().GetGameDay();
	}

	/// <summary>
	/// Starts the tutorial again from its first step with every UI element hidden.
	/// </summary>
	public void ResetTutorial()
	{
		ReleaseAll(m_TutorialQuests);
		m_CompletedTutorials.Clear();
		m_ElementVisibility.Clear();
		m_ShouldShowLoading = false;
		StartTutorialQuests();
	}

	/// <summary>
	/// Drops every quest and all state of the unloaded world; updates wait for the next load.
	/// </summary>
	public void Unload()
	{
		ReleaseAll(m_ActiveQuests);
		ReleaseAll(m_TutorialQuests);
		m_CompletedQuests.Clear();
		m_CompletedTutorials.Clear();
		m_ElementVisibility.Clear();
		m_GameDayLastQuestCompleted = -1;
		m_ShouldShowLoading = false;
		m_UpdatesEnabled = false;
	}

	private static void ReleaseAll(List<QuestType> quests)
	{
		for (int i = 0; i < quests.Count; i++)
		{
			quests[i].Release();
		}
		quests.Clear();
	}

	//-----------------------------------------------------------------------------
	// Save
	//-----------------------------------------------------------------------------

	public void Serialize(ref JObject data)
	{
		data[SaveGameFormat.GetOptimisedID("Active")] = SerializeQuests(m_ActiveQuests);
		data[SaveGameFormat.GetOptimisedID("Completed")] = new JArray(m_CompletedQuests.ToArray());
		data[SaveGameFormat.GetOptimisedID("GameDayLastQuestCompleted")] = m_GameDayLastQuestCompleted;

		JArray visible = new JArray();
		foreach (KeyValuePair<UIElement, bool> pair in m_ElementVisibility)
		{
			if (pair.Value)
			{
				visible.Add(pair.Key.ToString());
			}
		}
		JObject tutorial = new JObject();
		tutorial[SaveGameFormat.GetOptimisedID("Active")] = SerializeQuests(m_TutorialQuests);
		tutorial[SaveGameFormat.GetOptimisedID("Completed")] = new JArray(m_CompletedTutorials.ToArray());
		tutorial["Visible"] = visible;
		data[SaveGameFormat.GetOptimisedID("Tutorial")] = tutorial;
	}

	public void DeSerialize(JToken data)
	{
		bool updatesEnabled = m_UpdatesEnabled;
		Unload();
		m_UpdatesEnabled = updatesEnabled;

		DeSerializeQuests(SaveGameFormat.GetProperty(data, "Active"), m_ActiveQuests);
		DeSerializeIds(SaveGameFormat.GetProperty(data, "Completed"), m_CompletedQuests);
		JToken day = SaveGameFormat.GetProperty(data, "GameDayLastQuestCompleted");
		m_GameDayLastQuestCompleted = day != null ? (int)day : PlayerProfile.Instance().GetGameDay();

		JToken tutorial = SaveGameFormat.GetProperty(data, "Tutorial");
		if (tutorial != null)
		{
			DeSerializeIds(SaveGameFormat.GetProperty(tutorial, "Completed"), m_CompletedTutorials);
			JArray visible = tutorial["Visible"] as JArray;
			if (visible != null)
			{
				foreach (JToken element in visible)
				{
					UIElement value;
					if (Enum.TryParse<UIElement>((string)element, out value))
					{
						m_ElementVisibility[value] = true;
					}
				}
			}
			DeSerializeQuests(SaveGameFormat.GetProperty(tutorial, "Active"), m_TutorialQuests);
		}
	}

	private static JArray SerializeQuests(List<QuestType> quests)
	{
		JArray array = new JArray();
		for (int i = 0; i < quests.Count; i++)
		{
			JObject quest = new JObject();
			quests[i].Serialize(ref quest);
			array.Add(quest);
		}
		return array;
	}

	private void DeSerializeQuests(JToken array, List<QuestType> quests)
	{
		if (array == null)
		{
			return;
		}
		foreach (JToken token in array)
		{
			string id = (string)SaveGameFormat.GetProperty(token, "ID");
			JToken level = SaveGameFormat.GetProperty(token, "cLvl");
			QuestData data = QuestDatabase.Instance().GetQuestById(id);
			if (data == null && id == QuestData.CooldownQuest.m_Id)
			{
				data = QuestData.CooldownQuest;
			}
			if (data == null)
			{
				Jet.Debug.LogWarning("QuestManager: saved quest " + id + " is no longer in the data");
				continue;
			}
			QuestType quest = CreateQuest(data, level != null ? (int)level : Economy.Instance().XpLevelTruncated);
			if (quest != null)
			{
				quest.DeSerialize(token);
				quests.Add(quest);
			}
		}
	}

	private static void DeSerializeIds(JToken array, List<string> ids)
	{
		if (array == null)
		{
			return;
		}
		foreach (JToken id in array)
		{
			AddUnique(ids, (string)id);
		}
	}
}
