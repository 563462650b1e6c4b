/*
 * Scripts the opening scene. It waits for a language to be chosen, splits every person into two
 * groups placed at two spots, and walks them all to one point while narrator lines queue. After a
 * five-second celebration it walks them to the quest's focal point. It ends once the followed
 * character has stopped and all messages have cleared. The camera is re-aimed at one character on
 * every frame, and autosave stays off until the final phase.
 */
using UnityEngine;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;
using Jet.SVG;

class QuestTypeTutorialIntro : QuestTypeTutorial
{
	enum Phase
	{
		eCheckLangauge,
		eStartUp,
		eMoveAIToRocks,
		eTrackAIToRocks,
		eWaitForAI,
		eMoveAIToCamp,
		eTrackAIToCamp,
		eFinish
	};

	Phase m_Phase = Phase.eCheckLangauge;

	/// <summary>
	/// Display times in seconds passed to QueueMessage; the fourth narrator line uses the short
	/// one.
	/// </summary>
	const float m_MsgTimeLong = 6.0f;
	const float m_MsgTimeShort = 3.0f;

	/// <summary>
	/// Celebration countdown, set to 5 seconds on entering eWaitForAI and reduced by the frame time
	/// there.
	/// </summary>
	float m_PhaseTimer = 0.0f;

	AICharacter m_CharacterToFollow = null;
	/// <summary>
	/// Filled once in eStartUp with every person's character; the two move phases send each entry.
	/// </summary>
	List<AICharacter> m_AllAI = new List<AICharacter> ();

	public override void Process()
	{
		base.Process();

		// Autosave is kept off in every phase before eFinish, and eFinish also sets it true
		// itself.
		GameWorld.GetInstance().AutoSave = (m_Phase == Phase.eFinish);

		// Waits until the world is loaded and no scene load is running.
		if(GameWorld.GetInstance().IsFullyLoaded() == false || Game.Instance().IsLoadingScene())
		{
			return;
		}
		// Until eStartUp picks a character, the first person's character gives the camera a target
		// during language selection.
		if(m_CharacterToFollow == null)
		{
			m_CharacterToFollow = GameWorld.GetInstance().GetPeopleManager().GetAllPeople()[0].GetAICharacter();
		}
		if(m_CharacterToFollow == null)
		{
			return;
		}
			
		CameraController.GetInstance().SetFocusOnCharacter(m_CharacterToFollow);
		bool focusReached = CameraController.GetInstance().FocusOnCharacterReached();

		switch(m_Phase)
		{
		case Phase.eCheckLangauge:
			// The camera is pinned to a fixed position on every frame of this phase.
			CameraController.GetInstance().GetCamera().transform.position = new Vector3(13.2f, 30.0f, 52.9f);
			// With no language set, the LanguageSelect menu is opened. The phase only advances
			// once a language is set and that menu is no longer current.
			if(PlayerProfile.Instance().GetLanguage() == PlayerProfile.Language.eNotSet)
			{
				if(MenuRoot.Instance().GetCurrentMenuName() != "LanguageSelect")
				{
					MenuRoot.Instance().StartMenu("LanguageSelect", false);
				}
			}
			else if(MenuRoot.Instance().GetCurrentMenuName() != "LanguageSelect")
			{
				m_Phase = Phase.eStartUp;
			}

			break;
		case Phase.eStartUp:
			MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages ();
			MenuLayer2DSpotlight.GetInstance().SetLetterBox(true);

			List<PeopleManager.Person> allPeople = GameWorld.GetInstance().GetPeopleManager().GetAllPeople();
			for(int i = 0; i < allPeople.Count; i++)
			{
				m_AllAI.Add(allPeople[i].GetAICharacter());
			}

			// Example: with 5 people, half is FloorToInt(2.5) = 2, so indices 0 to 2 go to the
			// first spot and 3 and 4 to the second. Index 0 is always in the first group and
			// becomes the followed character.
			int half = Mathf.FloorToInt(m_AllAI.Count * 0.5f);
			for(int i = 0; i < m_AllAI.Count; i++)
			{
				if(i == 0)
				{
					m_CharacterToFollow = m_AllAI[i];
				}
				if(i <= half)
				{
					m_AllAI[i].TeleportToLocation(new Vector3(GetFuzzyFloat(14.4f, 0.15f), 4.2f, GetFuzzyFloat(31.7f, 0.15f)));
				}
				else
				{
					m_AllAI[i].TeleportToLocation(new Vector3(GetFuzzyFloat(-12.1f, 0.15f), 3.7f, GetFuzzyFloat(-23.4f, 0.15f)));
				}
			}
			// Switches off the loading display that Init turned on, now that everyone is placed.
			QuestManager.Instance().SetShouldShowLoading(false);
			CameraController.GetInstance().SetFocusOnCharacter(m_CharacterToFollow);
			m_Phase = Phase.eMoveAIToRocks;
			break;
		
		case Phase.eMoveAIToRocks:
			for(int i = 0; i < m_AllAI.Count; i++)
			{
				m_AllAI[i].MoveToLocation(new Vector3(GetFuzzyFloat(16.78f, 0.15f), 3.25f, GetFuzzyFloat(-6.64f, 0.15f)));
			}

            // All four narrator lines are queued in one frame and play one after another.
            MenuLayerMessage.QueueMessage (DictionaryManager.GetPhraseFromDefultDictionary("Story1_1"), MenuLayerMessage.Location.eNarrator, m_MsgTimeLong);
			MenuLayerMessage.QueueMessage (DictionaryManager.GetPhraseFromDefultDictionary("Story1_2"), MenuLayerMessage.Location.eNarrator, m_MsgTimeLong);
			MenuLayerMessage.QueueMessage (DictionaryManager.GetPhraseFromDefultDictionary("Story1_3"), MenuLayerMessage.Location.eNarrator, m_MsgTimeLong);
			MenuLayerMessage.QueueMessage (DictionaryManager.GetPhraseFromDefultDictionary("Story1_4"), MenuLayerMessage.Location.eNarrator, m_MsgTimeShort);
			m_Phase = Phase.eTrackAIToRocks;
			break;

		case Phase.eTrackAIToRocks:
			CameraController.GetInstance().SetFocusOnCharacter(m_CharacterToFollow);
			// Progress depends only on the followed character; the others may still be walking.
			if(m_CharacterToFollow.IsTravelling() == false)
			{
				AICharacter.SetGlobalCelebration(true);
				m_Phase = Phase.eWaitForAI;
				m_PhaseTimer = 5.0f;
			}

			break;

		case Phase.eWaitForAI:
			m_PhaseTimer -= Time.deltaTime;
			if(m_PhaseTimer <= 0.0f)
			{
				AICharacter.SetGlobalCelebration(false);
				m_Phase = Phase.eMoveAIToCamp;
			}
			break;

		case Phase.eMoveAIToCamp:
			for(int i = 0; i < m_AllAI.Count; i++)
			{
				// m_FocalPoint comes from the base class; every target uses its height unchanged.
				m_AllAI[i].MoveToLocation(new Vector3(GetFuzzyFloat(m_FocalPoint.x, 0.2f), m_FocalPoint.y, GetFuzzyFloat(m_FocalPoint.z, 0.2f)));
			}
			MenuLayerMessage.QueueMessage (DictionaryManager.GetPhraseFromDefultDictionary("Story1_5"), MenuLayerMessage.Location.eObjective, m_MsgTimeLong);
			m_Phase = Phase.eTrackAIToCamp;
			break;

		case Phase.eTrackAIToCamp:
			CameraController.GetInstance().SetFocusOnCharacter(m_CharacterToFollow);
			// Both conditions are needed: the walk has ended and the Story1_5 objective message
			// has cleared.
			if(m_CharacterToFollow.IsTravelling() == false && MenuLayerMessage.GetMessageQueueCount() < 1)
			{
				m_Phase = Phase.eFinish;
			}
			break;

		case Phase.eFinish:
			CameraController.GetInstance().SetFocusOnCharacter(null);
			MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);
            GameWorld.GetInstance().AutoSave = true;
			m_State = QuestState.Claimed;
            break;
		}
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		// The loading display shown here stays up until eStartUp turns it off.
		QuestManager.Instance().SetShouldShowLoading(true);
	}

	public override void DeSerialize(JToken data)
	{
		base.DeSerialize(data);
		// A restored quest that is already complete never reaches eStartUp, so the loading display
		// is switched off here instead.
		if(IsComplete())
		{
			QuestManager.Instance().SetShouldShowLoading(false);
		}
	}
}
