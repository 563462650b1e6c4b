using UnityEngine;


/// <summary>
/// Fishing tutorial: after the jetty or a spot is picked, the camera goes to the jetty, then to the
/// nearest enabled spot, and the quest claims once the harvest menu opens.
/// </summary>
public class QuestTypeTutorialFishing : QuestType
{
    //PSEUDO CODE
    //
    //1) Camera goes to the centre of fishing jetty
    //2) Jetty is spotlights, with the jetty around it
    //3) Player taps on an available spot - PUZZLE CANDIDATE.
    //4) Idle
	
	private enum Phase{
		eWaitForTrigger,
		eHighlightJetty,
		eHighlightSpot,
		eDone,
	}	
	
	//
	// VARIABLES 
	//	
	private Phase m_Phase = Phase.eWaitForTrigger;
	private GameObject m_Pier=null;
	private FishingSpot m_FishingSpot=null;
	

	//-----------------------------------------------------------------------------
	// Init()
	//-----------------------------------------------------------------------------
	public override void Init( QuestData data, int createdAtLevel ){
		base.Init(data, createdAtLevel);
		EventManager.Instance().RegisterForEvent( OnSelectedBuilding, "bsel" );	
		EventManager.Instance().RegisterForEvent( OnSelectedSpot, "jtyclik" );	
	}
	
	//-----------------------------------------------------------------------------
	// Release()
	//-----------------------------------------------------------------------------
	public override void Release(){
		base.Release();
		EventManager.Instance().DeRegisterForEvent( OnSelectedBuilding, "bsel" );	
		EventManager.Instance().DeRegisterForEvent( OnSelectedSpot, "jtyclik" );	
	}

	//-----------------------------------------------------------------------------
	// Process()
	//-----------------------------------------------------------------------------
	public override void Process(){
		base.Process();	
		
		if( m_Pier == null ){
			// Looked up by scene object name; it stays null if no such object exists.
			m_Pier = GameObject.Find("FishingJetty");
		}
		
		//find the closest fishing spot to the jetty, this logic just allows us to test new 
		//fihsing spot locations only.
		if( m_FishingSpot == null ){
			var spots = FishingSpot.GetAllFishingSpots();
			// spots[0] is the starting candidate; later spots replace it if enabled and closer, and
			// any enabled one replaces it when it is disabled.
			m_FishingSpot = spots[0];
			
			//decide which jetty is nearest the end of the pier at this stage
			float shortestDistSq = m_FishingSpot.IsSpotEnabled() ? ( m_Pier.transform.position - m_FishingSpot.transform.position ).sqrMagnitude : float.MaxValue;
			for( int i = 1; i < spots.Count; ++i ){
				if( spots[i].IsSpotEnabled() ){
					float testDistSq = ( m_Pier.transform.position - spots[i].transform.position ).sqrMagnitude;
					if( testDistSq < shortestDistSq ){
						shortestDistSq = testDistSq;
						m_FishingSpot = spots[i];
					}						
				}
			}		
		}
		
		//take the ability for the user to interact with the game
		if( m_Phase > Phase.eWaitForTrigger && m_Phase != Phase.eDone ){
			// Touch is released once eDone is reached so the player can tap the highlighted spot.
			CameraController.GetInstance().SetMenusHasTouch();
		}		
				
		
		switch( m_Phase ){
			case Phase.eWaitForTrigger:
				//try not to intercept the user
			break;
			
			case Phase.eHighlightJetty:
				MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
				MenuLayer2DSpotlight.GetInstance().SetLetterBox( true );
				
				//move the camera to the jetty
				CameraController.GetInstance().SetFocusOnLocation( true, m_Pier.transform.position, false );

				//tell the user		
				MenuLayerMessage.QueueMessage( MenuLayerMessage.GetPhrase("TutorialFishing"), MenuLayerMessage.Location.eTutorialBottom, -1.0f );
				m_Phase = Phase.eHighlightSpot;
			break; 
			case Phase.eHighlightSpot:
				if( MenuLayerMessage.GetMessageQueueCount() < 1 ){
					
					//focus on the fishing spot
					CameraController.GetInstance().SetFocusOnLocation( true, m_FishingSpot.transform.position, false );
					
					//show the fishing spot
					MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
					// The phase advances only when SetLetterBox reports true, so this step repeats
					// each frame until it does.
					if( MenuLayer2DSpotlight.GetInstance().SetLetterBox( false ) ){
						
						m_Phase = Phase.eDone;
						// 12 is the spotlight size in world units around the chosen spot.
						MenuLayer2DSpotlight.GetInstance().ShowSpot3D( m_FishingSpot.transform.position, 12.0f, false );
					}
				}
			break; 
			case Phase.eDone:
				//remove any overlay ( hopefully will be used but unknown atm )
				if( MenuRoot.Instance().GetCurrentMenuName() == "Harvest" ){
					MenuLayer2DSpotlight.GetInstance().HideSpot( false );
					CameraController.GetInstance().SetFocusOnLocation( false );
					m_State = QuestState.Claimed;
				}
			break; 						
		}
	}

	//-----------------------------------------------------------------------------
	// OnSelectedBuilding()
	//-----------------------------------------------------------------------------
	private void OnSelectedBuilding( object data ){
	
		//wait until they select the fishing jetty
		string buildingId = (string)data;
		if( buildingId.Contains("FishingSpot") && m_Phase == Phase.eWaitForTrigger ){
			m_Phase = Phase.eHighlightJetty;
			
			//clear the selection, it selects the fishing hut rather than the jetty
			GameWorld.GetInstance().CancelCurrentSelection();
		}
	}
	
	//-----------------------------------------------------------------------------
	// OnSelectedSpot()
	//-----------------------------------------------------------------------------
	private void OnSelectedSpot( object data ){
        // Tapping a jetty spot directly starts the tutorial the same way as selecting the
        // building.
        if( m_Phase == Phase.eWaitForTrigger ){
			m_Phase = Phase.eHighlightJetty;
		}
	}
}
