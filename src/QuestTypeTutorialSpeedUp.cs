/*
 * Process unhides the speed-up context button and the premium HUD element once, then idles until
 * the "openspd" event moves it to eShowMessage. There it waits for the message queue to empty and
 * queues the tutorial message. It claims the quest once the queue empties again, with no spotlight
 * involved.
 */
using UnityEngine;
using Jet.SVG;

public class QuestTypeTutorialSpeedUp : QuestTypeTutorial
{
	enum Phase
	{
		eStartup,
		eWaitForMenu,  
		eShowMessage,
		eDone,
	};

	Phase m_Phase = Phase.eStartup;
	MenuLayerSpeedUpPopup m_Popup = null;

	public QuestTypeTutorialSpeedUp()
	{
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		EventManager.Instance().RegisterForEvent(OnMenu, "openspd");
	}

	public override void Process()
	{
		base.Process();

		if(m_Popup == null)
		{
			m_Popup = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerSpeedUpPopup") as MenuLayerSpeedUpPopup;
		}

		switch(m_Phase)
		{
		case Phase.eStartup:
			QuestManager.Instance().SetElementVisibility(UIElement.eContext_SpeedUp, true); 
			QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Premium, true); 
			m_Phase = Phase.eWaitForMenu;
				break;
		case Phase.eWaitForMenu:
			break;
		case Phase.eShowMessage:
				{
					// Waiting for an empty queue stops this message from stacking behind earlier
					// ones.
					if(MenuLayerMessage.GetMessageQueueCount() < 1)
					{
						MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialIAPSpeedUp"), MenuLayerMessage.Location.eTutorialBottom, -1);
						m_Phase = Phase.eDone;
					}
				}
				break;
		case Phase.eDone:
				if(MenuLayerMessage.GetMessageQueueCount() < 1)
				{
					m_State = QuestState.Claimed;
				}
			break;
		}
	}

	void OnMenu(object data)
	{
		// The phase only moves forward, so repeats of the event are ignored once the message step
		// is reached.
		if(m_Phase < Phase.eShowMessage)
		{
			m_Phase = Phase.eShowMessage;
		}
	}
}
