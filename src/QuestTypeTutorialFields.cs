/*
 * Runs a short tutorial after a field building finishes. Init subscribes to two events: harvest
 * menu opened and building complete. OnBuildingComplete moves the quest out of eWaitForBuild and
 * stores the matching building. Process then letterboxes the screen, focuses the camera on the
 * field and queues a message. Once that message is gone it removes the letterbox, and eDone
 * releases camera focus and claims the quest.
 */
using UnityEngine;


public class QuestTypeTutorialFields : QuestType
{
	/// <summary>
	/// Process compares phases with &gt;, so this declaration order is the flow order.
	/// </summary>
	private enum Phase{
		eWaitForBuild,
		eMoveToBuilding,
		eHighlightBuilding,
		eWaitForMenu,
		eHighlightPeople,
		eWaitForPeople,
		eHighlightWater,
		eHighlightReward,
		eHighlightSend,
		eWaitForSend,
		eDone,
	}	
	
	//
	// VARIABLES 
	//	
	private Phase m_Phase = Phase.eWaitForBuild;
	private MenuLayerHUDHarvest m_HarvestLayer;
	/// <summary>
	/// Set by OnBuildingComplete and read by eMoveToBuilding for the camera target.
	/// </summary>
	private Building m_Field=null; //field building we shoudl use.




	//-----------------------------------------------------------------------------
	// Init()
	//-----------------------------------------------------------------------------
	public override void Init( QuestData data, int createdAtLevel ){
		base.Init(data, createdAtLevel);
		// Both subscriptions are removed in Release with the same handlers and names.
		EventManager.Instance().RegisterForEvent( OnHarvestMenuOpened, "opnhvst" );	
		EventManager.Instance().RegisterForEvent( OnBuildingComplete, "bldcmplt" );	
	}
	
	//-----------------------------------------------------------------------------
	// Release()
	//-----------------------------------------------------------------------------
	public override void Release(){
		base.Release();
		EventManager.Instance().DeRegisterForEvent( OnHarvestMenuOpened, "opnhvst" );	
		EventManager.Instance().DeRegisterForEvent( OnBuildingComplete, "bldcmplt" );	
	}

	//-----------------------------------------------------------------------------
	// Process()
	//-----------------------------------------------------------------------------
	public override void Process(){
		base.Process();	
		
		if( m_HarvestLayer == null ){
			// Retried every frame until the layer is found; OnHarvestMenuOpened depends on it.
			m_HarvestLayer = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDHarvest") as MenuLayerHUDHarvest;
		}
		
		//take the ability for the user to interact with the game
		if( m_Phase > Phase.eWaitForBuild ){
			CameraController.GetInstance().SetMenusHasTouch();
		}					

		//go!
		switch( m_Phase ){
			case Phase.eWaitForBuild:
				//wait
			break;
		
			// Runs for a single frame: it sets up the letterbox, camera focus and message, then
			// moves on right away.
			case Phase.eMoveToBuilding:
				MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
				MenuLayer2DSpotlight.GetInstance().SetLetterBox( true );
				
				//move the camera to the building
				CameraController.GetInstance().SetFocusOnLocation( true, m_Field.transform.position, false );
				
				MenuLayerMessage.QueueMessage( MenuLayerMessage.GetPhrase("TutorialFields1"), MenuLayerMessage.Location.eTutorialBottom, -1.0f );
				m_Phase = Phase.eHighlightBuilding;
			break; 
			case Phase.eHighlightBuilding:
				// Holds the letterbox until the player has dismissed the field message.
				if( MenuLayerMessage.GetMessageQueueCount() < 1 ){
					MenuLayer2DSpotlight.GetInstance().SetLetterBox( false );
					m_Phase = Phase.eDone;
				}
			break; 
			case Phase.eDone:
				// Releases the camera focus set in eMoveToBuilding before claiming.
				CameraController.GetInstance().SetFocusOnLocation( false );
				m_State = QuestState.Claimed;
			break; 						
		}
		
	}
	
	//-----------------------------------------------------------------------------
	// OnHarvestMenuOpened()
	//-----------------------------------------------------------------------------
	private void OnHarvestMenuOpened( object data ){
	
		// Acts only in eWaitForMenu and with a non-null payload: it grants 15 Water and spotlights
		// the People4 entry.
		if( data != null && m_Phase == Phase.eWaitForMenu ){

			//give plenty of water, since thats all this building needs.
			Jet.Singleton<Economy>.Instance().TopUpResource("Water",15);
			
			//spotlight people 4
            Jet.SVG.SVGEntity people = m_HarvestLayer.GetSVGResource().Find("People4");
			MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
            MenuLayer2DSpotlight.GetInstance().ShowSpot2D( people, false ); 	
			
			m_Phase = Phase.eHighlightPeople;
		}
	}
	
	//-----------------------------------------------------------------------------
	// OnBuildingComplete()
	//-----------------------------------------------------------------------------
	private void OnBuildingComplete( object data ){
		if( data != null ){
			// The payload is cast to string, so this handler assumes building-complete events send
			// a building id.
			string buildingId = (string)data;
			// A substring test, so any building id containing "Field" starts the tutorial, but
			// only the first one while in eWaitForBuild.
			if( buildingId.Contains("Field") && m_Phase == Phase.eWaitForBuild ){
				//store the building for future use
				m_Phase = Phase.eMoveToBuilding;
			
				// Finds the first building whose id exactly matches the completed one.
				System.Collections.Generic.List<Building> buildings = GameWorld.GetInstance().GetAllBuildings();
				for( int i = 0; i < buildings.Count; ++i ){
					if( buildings[i].GetDatabaseID() == buildingId ){
						m_Field = buildings[i];
						break;
					}
				}
			}			 
		}
	}

}
