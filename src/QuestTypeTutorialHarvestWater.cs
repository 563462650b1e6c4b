using UnityEngine;


/// <summary>
/// Water harvest tutorial; runs after the base Process each frame, so both switches act on the same
/// phase.
/// </summary>
public class QuestTypeTutorialHarvestWater : QuestTypeTutorialHarvest
{
	//-----------------------------------------------------------------------------
	// Process()
	//-----------------------------------------------------------------------------
	public override void Process(){
		base.Process();	
		
		switch( m_Phase ){
			case Phase.eWaitForMenu:
				//wait for the harvest to open
			break; 		
			
			//spotlight people now that the menu layer is open		
			case Phase.eHighlightPeople:
				if( MenuLayer2DSpotlight.GetInstance().IsInPosition() ){
	                m_HarvestLayer.ClearMenuActionWhitelist();
	                // Only the five-people option is allowed during this step.
	                m_HarvestLayer.WhitelistMenuAction(MenuLayerHUDHarvest.MenuAction.eFive);       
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
					// From here only the harvest button works, so other options cannot be changed.
					m_HarvestLayer.WhitelistMenuAction(MenuLayerHUDHarvest.MenuAction.eHarvest);   					
	
					MenuLayer2DSpotlight.GetInstance().HideSpot( false );	
					
					//get them away from the spotlight.
					MenuLayerMessage.QueueMessage( MenuLayerMessage.GetPhrase("TutorialHarvestWater3"), MenuLayerMessage.Location.eTutorialBottom, 3.0f );
					m_Phase = Phase.eWaitForSend;
				}					
			break;	
			
			//wait until the harvest menu closes
			case Phase.eWaitForSend:
				// Leaving the harvest menu, by sending or closing, ends the tutorial.
				if( MenuRoot.Instance().GetCurrentMenuName() != "Harvest" ){
					m_HarvestLayer.ClearMenuActionWhitelist();
					m_Phase = Phase.eDone;
				}
			break; 
				
			case Phase.eDone:
				//show the clocks and menu
				QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Alert, true);	
				QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Settings, true);	
				QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Inbox, true);	
        		QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Achievements, true);		
        		QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Notifications, true);	
	
				m_State = QuestState.Claimed;
			break; 						
		}
		
	}
}
