/*
 * Walks the player through the speed-up popup as a phase machine that Process steps every frame
 * and the "openspd" event moves forward. Process unhides the speed-up context button and the
 * premium HUD element once, then idles until OnMenu moves it on. It then spotlights the popup and
 * queues a tutorial message once the spotlight has settled. When the message queue empties it
 * hides the spot, and the next call marks the quest claimed.
 */
using UnityEngine;

public class QuestTypeTutorialIAPSpeedUp : QuestType
{
	enum Phase
	{
		eStartup,
		eWaitForMenu,  
		eHighlightTime,
		eShowMessage,
		eDone,
	};

	/// <summary>
	/// Phases only move forward; OnMenu relies on this declaration order when it compares phases.
	/// </summary>
	Phase m_Phase = Phase.eStartup;
	MenuLayerSpeedUpPopup m_Popup = null;

	public QuestTypeTutorialIAPSpeedUp()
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

		// The popup layer is looked up again on each call until the menu hierarchy returns it.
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
		case Phase.eHighlightTime:	
				{
					Jet.SVG.SVGEntity popup = m_Popup.GetSVGResource().Find("Popup_Null"); //Name/subname whatever
					MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages(); //set so that this message queue is right above it
					MenuLayer2DSpotlight.GetInstance().ShowSpot2D(popup.GetWorldPosition(), 600, false);// move the spotlight - with scalar
					if(MenuLayer2DSpotlight.GetInstance().IsInPosition())
					{
						MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialIAPSpeedUp"), MenuLayerMessage.Location.eTutorialBottom, -1);
						m_Phase = Phase.eShowMessage;
					}
				}
				break;
		case Phase.eShowMessage:
				if(MenuLayerMessage.GetMessageQueueCount() < 1)
				{
					MenuLayer2DSpotlight.GetInstance().HideSpot(false);
					m_Phase = Phase.eDone;
				}
				break;
		case Phase.eDone:
			m_State = QuestState.Claimed;
			break;
		}
	}

	void OnMenu(object data)
	{
		// The phase only moves forward, so a repeated event after the highlight has begun does not
		// restart it.
		if(m_Phase < Phase.eHighlightTime)
		{
			m_Phase = Phase.eHighlightTime;
		}
	}
}
