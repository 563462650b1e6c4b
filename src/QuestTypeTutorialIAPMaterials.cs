/*
 * Guides the player through the premium materials exchange popup. Init subscribes OnMenu to
 * "opnmissm". The first Process call reveals the premium HUD element and waits. Once the event
 * arrives, Process spotlights the popup, queues a message when the spotlight arrives, hides the
 * spotlight after the message is dismissed and then claims the quest.
 */
using UnityEngine;


public class QuestTypeTutorialIAPMaterials : QuestType
{
	
	/// <summary>
	/// OnMenu uses &lt; on this order to move only forward.
	/// </summary>
	private enum Phase{
		eStartup,
		eWaitForMenu,
		eHighlightTime,
		eShowMessage,
		eDone,
	}	
	
	
	//
	// VARIABLES
	//
	
	private Phase m_Phase = Phase.eStartup;
	private MenuLayerExchangePopup m_Popup=null;
		
	//-----------------------------------------------------------------------------
	// Init()
	//-----------------------------------------------------------------------------
	public override void Init( QuestData data, int createdAtLevel ){	
		base.Init(data, createdAtLevel);
		EventManager.Instance().RegisterForEvent( OnMenu, "opnmissm" );	
	}	

	//-----------------------------------------------------------------------------
	// Process()
	//-----------------------------------------------------------------------------
	public override void Process(){
		base.Process();	
		
		if( m_Popup == null ){
			// Retried every frame until the layer is found; eHighlightTime reads from it.
			m_Popup = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerExchangePopup") as MenuLayerExchangePopup;
		}
		
		//choose action
		switch( m_Phase ){
			case Phase.eStartup:
				QuestManager.Instance().SetElementVisibility( UIElement.eHUD_Premium, true );
				m_Phase = Phase.eWaitForMenu;
			break; 
			case Phase.eWaitForMenu:
				//nothing, just waiting for the right menu to open.
			break; 
	
			//highlight the popup, and help them understand what they are doing
			case Phase.eHighlightTime:

		        // ShowSpot2D is called again on every frame of this phase until the spotlight
		        // reports it is in position.
		        Jet.SVG.SVGEntity popup = m_Popup.GetSVGResource().Find("Popup_Null");
				MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
	            MenuLayer2DSpotlight.GetInstance().ShowSpot2D( popup.GetWorldPosition(), 1000.0f, false ); 	
				
				// The message is queued only once the spotlight has arrived, and that also ends
				// the repeated ShowSpot2D calls.
				if( MenuLayer2DSpotlight.GetInstance().IsInPosition() ){
					MenuLayerMessage.QueueMessage( MenuLayerMessage.GetPhrase("TutorialIAPMaterials"), MenuLayerMessage.Location.eTutorialBottom, -1.0f );
					m_Phase = Phase.eShowMessage;	
				}						
			break; 					
			case Phase.eShowMessage:
				if( MenuLayerMessage.GetMessageQueueCount() < 1 ){
					// The spotlight is hidden only after the message has left the queue.
					MenuLayer2DSpotlight.GetInstance().HideSpot( false );
					m_Phase = Phase.eDone;
				}
			break; 
			case Phase.eDone:
				m_State = QuestState.Claimed;
			break; 						
		}
	}
	
	//-----------------------------------------------------------------------------
	// OnMenu()
	//-----------------------------------------------------------------------------
	private void OnMenu( object data ){
		// Once the quest is in eHighlightTime or later, further events are ignored. An event
		// during eStartup skips the premium visibility step.
		if( m_Phase < Phase.eHighlightTime ){
			m_Phase = Phase.eHighlightTime;
		}
	}
}
