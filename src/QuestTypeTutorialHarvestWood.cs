using UnityEngine;


/// <summary>
/// Wood harvest tutorial; reuses the water phrases and steps but reveals no HUD elements when done.
/// </summary>
public class QuestTypeTutorialHarvestWood : QuestTypeTutorialHarvest
{
	//
	// METHODS
	//

	//-----------------------------------------------------------------------------
	// Process()
	//-----------------------------------------------------------------------------
	public override void Process(){
		// The base Process has already run its own checks and eDone step this frame.
		base.Process();	
		
		if( m_HarvestLayer == null ){
			m_HarvestLayer = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDHarvest") as MenuLayerHUDHarvest;
		}
		
		//take the ability for the user to interact with the game
		if( m_Phase > Phase.eWaitForMenu ){
			CameraController.GetInstance().SetMenusHasTouch();
		}
		
		
		switch( m_Phase ){
			case Phase.eWaitForMenu:
			
				QuestManager.Instance().SetElementVisibility( UIElement.eContext_Harvest, true );

			break;
			
			case Phase.eHighlightPeople:
				if( MenuLayer2DSpotlight.GetInstance().IsInPosition() ){
	                m_HarvestLayer.ClearMenuActionWhitelist();
	                m_HarvestLayer.WhitelistMenuAction(MenuLayerHUDHarvest.MenuAction.eFive);       
					// Uses the water tutorial's phrase.
					MenuLayerMessage.QueueMessage( MenuLayerMessage.GetPhrase("TutorialHarvestWater1"), MenuLayerMessage.Location.eTutorialBottom, -1.0f );
					m_Phase = Phase.eWaitForPeople;
				}	
			break;
			
			//wait for next instruction to come in until we let them progress.
			case Phase.eWaitForPeople:
				//wait for them to select people
				if( m_HarvestLayer.GetPeopleSelected() > 0 ){
					
					//clear messages, they might not have read it all
					MenuLayerMessage.ClearAllMessages();
					m_Phase = Phase.eHighlightSend;
				}					
			break;
						
			case Phase.eHighlightSend:
				if( MenuLayerMessage.GetMessageQueueCount() < 1 ){

					//stop equipment and resource options from being modifier	
					m_HarvestLayer.ClearMenuActionWhitelist();
					m_HarvestLayer.WhitelistMenuAction(MenuLayerHUDHarvest.MenuAction.eHarvest);   					
	
					MenuLayer2DSpotlight.GetInstance().HideSpot( false );	
					
					//get them away from the spotlight.
					MenuLayerMessage.QueueMessage( MenuLayerMessage.GetPhrase("TutorialHarvestWater3"), MenuLayerMessage.Location.eTutorialBottom, 3.0f );
					m_Phase = Phase.eWaitForSend;
				}					
			break;	
			
			//wait until the harvest menu closes
			case Phase.eWaitForSend:
				if( MenuRoot.Instance().GetCurrentMenuName() != "Harvest" ){
					m_HarvestLayer.ClearMenuActionWhitelist();
					m_Phase = Phase.eDone;
				}
			break; 
				
			case Phase.eDone:
				m_State = QuestState.Claimed;
			break; 						
		}		
	}
}
