/*
 * Quest-board lesson that teaches claiming a quest, moving one step per Process call. It
 * spotlights the campfire and, if m_Data.m_Data is set, injects that quest. It then waits for the
 * Quests menu, spotlights the first entry and watches the QuestComplete stat for a rise above the
 * value read in Init. Leaving the menu early restarts from the camp highlight. A closing message
 * follows, and once the message queue is empty the quest is claimed.
 */
using UnityEngine;
using Jet;
using Newtonsoft.Json.Linq;
using Jet.SVG;

public class QuestTypeTutorialCompleteQuest : QuestType
{
	private enum Phase
	{
		eHighlightCamp,
		eClaimQuest,
		eShowMessage,
		eWaitForMessage,
		eDone,
	};

	private enum ClaimPhase
	{
		eWaitForMenu,
		eShowXp,
		eWaitForClaim,
	};
		
	private Phase m_Phase = Phase.eHighlightCamp;
	private ClaimPhase m_ClaimPhase = ClaimPhase.eWaitForMenu;

	private MenuLayerHUDQuestBoard m_QuestMenu = null;
	private SVGEntity m_QuestEntry = null;
	private int m_QuestsCompleted = 0;

	public QuestTypeTutorialCompleteQuest() : base()
	{
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);

		// Baseline for eWaitForClaim. A stat of 2 read here means the claim counts once the stat
		// reaches 3.
		m_QuestsCompleted = (int)Jet.Singleton<StatsManager>.Instance().GetStat("QuestComplete");
	}

	public override void Process()
	{
		base.Process();

		if (m_QuestMenu == null)
		{
			m_QuestMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDQuestBoard") as MenuLayerHUDQuestBoard;
            // Looked up together with the layer on the first call. The blurb of the "Quest0" entry
            // gives the position for the claim spotlight.
            SVGEntity questParent = m_QuestMenu.GetSVGResource().Find("Quest0");
            m_QuestEntry = questParent.Find<SVGEntity>("VAR:QuestBlurb");
        }

		switch (m_Phase)
		{
			case Phase.eHighlightCamp:
			{
				QuestManager.Instance().SetElementVisibility(UIElement.eHUD_QuestBoard, true);
				// These two calls repeat on every call until a campfire exists and no messages are
				// queued.
				MenuRoot.Instance().StartMenu( "HUD" );

				if( CampFire.GetInstance() != null && MenuLayerMessage.GetMessageQueueCount() < 1 )
				{
					// Only the first entry's claim action is allowed, until eShowMessage clears
					// the whitelist.
					m_QuestMenu.WhitelistMenuAction(MenuLayerHUDQuestBoard.MenuAction.eClaim0);

					// Highlight the camp
					MenuLayer2DSpotlight.GetInstance().SetLayerBehindMenus();
					MenuLayer2DSpotlight.GetInstance().ShowSpot3D(CampFire.GetInstance().transform.position, 10.0f);

					// Focus the camera
					CameraController.GetInstance().SetFocusOnLocation(true, CampFire.GetInstance().transform.position);

					// Make sure the notification on the camp is on during tutorial
					QuestManager.Instance().SetElementVisibility(UIElement.eHUDCampFire_Notification, true);

					// Inject the message quest
					if( !string.IsNullOrEmpty(m_Data.m_Data) )
					{
						QuestManager.Instance().InjectQuest( m_Data.m_Data );
					}

					m_Phase = Phase.eClaimQuest;
				}
			}
			break;

			case Phase.eClaimQuest:
			{
				switch (m_ClaimPhase)
				{
					case ClaimPhase.eWaitForMenu:
					{
						// Waits until Quests is the current menu and the board is fully open, then
						// releases the camera and spotlights the entry blurb with a 1750 by 500
						// area.
						if (MenuRoot.Instance().GetCurrentMenuName() == "Quests" && m_QuestMenu.IsFullyOpen())
						{
							CameraController.GetInstance().SetFocusOnLocation(false);

							MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();

							// Show spot on claim button only
							MenuLayer2DSpotlight.GetInstance().ShowSpot2D(m_QuestEntry.GetWorldPosition(), 1750.0f, 500.0f);

							m_ClaimPhase = ClaimPhase.eShowXp;
						}
					}
					break;

					case ClaimPhase.eShowXp:
					{
						// The XP HUD element is shown in either case. The extra message appears
						// only when a quest to inject was given.
						if (string.IsNullOrEmpty(m_Data.m_Data) == false)
						{
							MenuLayerMessage.QueueMessage(DictionaryManager.GetPhraseFromDefultDictionary("TutorialQuestsMessage2"), MenuLayerMessage.Location.eTutorialLeft);
						}

						QuestManager.Instance().SetElementVisibility(UIElement.eHUD_XP, true);

						m_ClaimPhase = ClaimPhase.eWaitForClaim;
					}
					break;

					case ClaimPhase.eWaitForClaim:
					{
						// Leaving the Quests menu before claiming resets both machines, so the
						// camp highlight, the whitelist and the injection run again.
						if( MenuRoot.Instance().GetCurrentMenuName() != "Quests" )
						{
							m_Phase = Phase.eHighlightCamp;
							m_ClaimPhase = ClaimPhase.eWaitForMenu;
						}
						else if ((int)Jet.Singleton<StatsManager>.Instance().GetStat("QuestComplete") > m_QuestsCompleted)
						{
							MenuLayer2DSpotlight.GetInstance().HideSpot(false);

							m_Phase = Phase.eShowMessage;

							GameWorld.GetInstance().RequestAutoSave();
						}
					}
					break;
				}
			}
			break;

			case Phase.eShowMessage:
			{
				m_QuestMenu.ClearMenuActionWhitelist();

				QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Notifications, true);
				QuestManager.Instance().SetElementVisibility(UIElement.eIndicators_CharacterMessages, true);

				if( string.IsNullOrEmpty(m_Data.m_Data) == false )
				{
					MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialCompleteQuest"), MenuLayerMessage.Location.eTutorialLeft);
				}

				m_Phase = Phase.eWaitForMessage;
			}
			break;

			case Phase.eWaitForMessage:
			{
				// Waits until every queued message has been dismissed. The HUD menu is restarted
				// only if the board is still open and m_Data.m_Data is set.
				if( MenuLayerMessage.GetMessageQueueCount() < 1 )
				{
					if( m_QuestMenu.IsOpen() && !string.IsNullOrEmpty(m_Data.m_Data) )
					{
						MenuRoot.Instance().StartMenu( "HUD" );
					}

					m_Phase = Phase.eDone;
				}
			}
			break;

			case Phase.eDone:
			{
				// Leftover messages are cleared before the quest marks itself Claimed.
				MenuLayerMessage.ClearAllMessages();
				m_State = QuestState.Claimed;
			}
			break;
		}
	}

	public override void Serialize(ref JObject data)
	{
		base.Serialize(ref data);

		data["Phase"] = (int)m_Phase;
	}

	public override void DeSerialize(JToken data)
	{
		base.DeSerialize(data);

		JToken subToken = data["Phase"];
		if (subToken != null)
		{
			m_Phase = (Phase) (int)subToken;

			// Only m_Phase is stored, and m_ClaimPhase starts at eWaitForMenu. A saved phase
			// before eShowMessage restarts at eHighlightCamp, and later phases resume as saved.
			if( (int)m_Phase < (int)Phase.eShowMessage )
			{
				m_Phase = Phase.eHighlightCamp;
			}
		}
	}
}
