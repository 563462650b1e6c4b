/*
 * Shows a one-off tutorial message about the exchange once a menu event arrives. Init subscribes
 * OnMenu to "opnmissm" and Release unsubscribes it. The first Process call reveals the speed-up
 * and premium UI elements and then waits. When the event arrives, OnMenu jumps to eShowMessage.
 * Process then queues the message once the queue is empty, and claims the quest after that queue
 * empties again.
 */
using UnityEngine;


public class QuestTypeTutorialExchange : QuestTypeTutorial
{
	
	/// <summary>
	/// OnMenu relies on this order, using &lt; to move only forward.
	/// </summary>
	private enum Phase{
		eStartup,
		eWaitForMenu,
		eShowMessage,
		eDone,
	}	
	
	
	//
	// VARIABLES
	//
	
	private Phase m_Phase = Phase.eStartup;
	private MenuLayerSpeedUpPopup m_Popup=null;
		
	//-----------------------------------------------------------------------------
	// Init()
	//-----------------------------------------------------------------------------
	public override void Init( QuestData data, int createdAtLevel ){	
		base.Init(data, createdAtLevel);
		// Paired with the DeRegisterForEvent call in Release, which must use the same handler and
		// event name.
		EventManager.Instance().RegisterForEvent( OnMenu, "opnmissm" );	
	}	

	//-----------------------------------------------------------------------------
	// Release()
	//-----------------------------------------------------------------------------
	public override void Release(){
		base.Release();
		EventManager.Instance().DeRegisterForEvent( OnMenu, "opnmissm" );
	}

	//-----------------------------------------------------------------------------
	// Process()
	//-----------------------------------------------------------------------------
	public override void Process(){
		base.Process();	
		
		if( m_Popup == null ){
			m_Popup = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerExchangePopup") as MenuLayerSpeedUpPopup;
		}
		
		//choose action
		switch( m_Phase ){
			case Phase.eStartup:
				QuestManager.Instance().SetElementVisibility( UIElement.eContext_SpeedUp, true );
				QuestManager.Instance().SetElementVisibility( UIElement.eHUD_Premium, true );
				m_Phase = Phase.eWaitForMenu;
			break; 
			case Phase.eWaitForMenu:
				//nothing, just waiting for the right menu to open.
			break; 
			case Phase.eShowMessage:
				//wait for message to come up
				
				if( MenuLayerMessage.GetMessageQueueCount() < 1 ){
					MenuLayerMessage.QueueMessage( MenuLayerMessage.GetPhrase("TutorialIAPMaterials"), MenuLayerMessage.Location.eTutorialBottom, -1.0f );
	
					m_Phase = Phase.eDone;
				}				
			break; 
			case Phase.eDone:
				// The quest is claimed only after the queued message has left the queue.
				if( MenuLayerMessage.GetMessageQueueCount() < 1 ){
					m_State = QuestState.Claimed;
				}
			break; 						
		}
	}
	
	//-----------------------------------------------------------------------------
	// OnMenu()
	//-----------------------------------------------------------------------------
	private void OnMenu( object data ){
		// Never moves the phase backward once it is in eShowMessage or eDone. An event during
		// eStartup jumps straight past the visibility step in Process.
		if( m_Phase < Phase.eShowMessage ){
			m_Phase = Phase.eShowMessage;
		}
	}
}
