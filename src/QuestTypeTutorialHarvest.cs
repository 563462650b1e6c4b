/*
 * Base class for the harvest tutorials. Init stores the target building id from the quest data and
 * subscribes to the harvest-menu-opened event. When that menu opens for the target building,
 * OnHarvestMenuOpened grants consumables, allows only the five-people action, spotlights people
 * and enters eHighlightPeople. The base Process only keeps the harvest context element visible
 * while waiting and claims the quest in eDone. Subclasses override Process, call this one first,
 * drive the middle phases and use the protected spotlight helpers.
 */
using UnityEngine;

public class QuestTypeTutorialHarvest : QuestType
{
	/// <summary>
	/// Protected so that subclasses can switch on it; Process compares phases with &gt;, so the
	/// order matters.
	/// </summary>
	protected enum Phase{
		eWaitForMenu,
		eHighlightPeople,
		eWaitForPeople,
		eHighlightResources,
		eHighlightTool,
		eHighlightConsumable,
		eHighlightSend,
		eWaitForSend,
		eDone,
	}	
	
	//
	// VARIABLES 
	//	
	protected Phase m_Phase = Phase.eWaitForMenu;
	/// <summary>
	/// Filled in by Process and used by the handler and the spotlight helpers.
	/// </summary>
	protected MenuLayerHUDHarvest m_HarvestLayer;
	
	//building we need to use.
	protected string m_BuildingId = string.Empty;
	
	//
	// METHODS
	//
	
	
	

	//-----------------------------------------------------------------------------
	// Init()
	//-----------------------------------------------------------------------------
	public override void Init( QuestData data, int createdAtLevel ){
		base.Init(data, createdAtLevel);
		// Removed again in Release.
		EventManager.Instance().RegisterForEvent( OnHarvestMenuOpened, "opnhvst" );	

		//for this type of quest, we need to find the building in question.
		if( !string.IsNullOrEmpty( m_Data.m_Data ) ){
			// With empty data, m_BuildingId keeps its default and only an error is logged.
			m_BuildingId = m_Data.m_Data;
		}else{
			Jet.Debug.LogError("QuestTypeTutorialHarvest: No data set!");
		}
	}

	//-----------------------------------------------------------------------------
	// Release()
	//-----------------------------------------------------------------------------
	public override void Release(){
		base.Release();
		EventManager.Instance().DeRegisterForEvent( OnHarvestMenuOpened, "opnhvst" );
	}

	//-----------------------------------------------------------------------------
	// Process()
	//-----------------------------------------------------------------------------
	public override void Process(){
		base.Process();	
		
		if( m_HarvestLayer == null ){
			// Retried every frame until the layer is found.
			m_HarvestLayer = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDHarvest") as MenuLayerHUDHarvest;
		}
		
		//take the ability for the user to interact with the game
		if( m_Phase > Phase.eWaitForMenu ){
			// After the menu has opened, menus keep touch on every frame.
			CameraController.GetInstance().SetMenusHasTouch();
		}
		
		
		switch( m_Phase ){
			case Phase.eWaitForMenu:
			
				// Applied again on every frame while waiting, so the harvest context element stays
				// visible.
				QuestManager.Instance().SetElementVisibility( UIElement.eContext_Harvest, true );
				
				//wait for the harvest to open				
			break;
		
			//subclasses take over from here				
			case Phase.eHighlightPeople:
				
			break;
			case Phase.eWaitForPeople:

			break;
			case Phase.eHighlightTool:

			break;
			case Phase.eHighlightConsumable:

			break;
			case Phase.eHighlightResources:

			break;
			case Phase.eHighlightSend:

			break;
			case Phase.eWaitForSend:

			break;
			
			// Nothing in this class moves the phase past eHighlightPeople, so this case runs only
			// after a subclass sets eDone.
			case Phase.eDone:
				MenuLayerMessage.ClearAllMessages();
				m_State = QuestState.Claimed;
			break; 						
		}
		
	}
	
	//-----------------------------------------------------------------------------
	// OnHarvestMenuOpened()
	//-----------------------------------------------------------------------------
	private void OnHarvestMenuOpened( object data ){
		//only respond if we're in the harvest state
		if( data != null && GameConfig.TUTORIAL_ENABLED ){
			string buildingId = (string)data;
			// The payload must exactly equal the configured building id, and the phase must still
			// be eWaitForMenu, so reopening the menu later does nothing.
			if( buildingId == m_BuildingId && m_Phase == Phase.eWaitForMenu ){

				//give plenty of consumable for the tutorial
				HarvestAction action = m_HarvestLayer.GetHarvestAction();
				// Grants exactly the amount the current harvest action consumes, and only when it
				// needs some.
				if( action.ConsumableAmount > 0 ){
					Jet.Singleton<Economy>.Instance().TopUpResource(action.ConsumableId,action.ConsumableAmount);
				}	
				
				//whitelist a certain number of people
                m_HarvestLayer.WhitelistMenuAction(MenuLayerHUDHarvest.MenuAction.eFive);  
				
				//spotlight people
				SpotlightPeople();
				// The phase changes after the spotlight is requested, so the subclass's
				// eHighlightPeople case can wait on IsInPosition.
				m_Phase = Phase.eHighlightPeople;
			}
		}
	}
	
	//-----------------------------------------------------------------------------
	// People
	//-----------------------------------------------------------------------------
	protected void SpotlightPeople(){
        // Each helper finds one named entity in the harvest layer's SVG and moves the spotlight
        // behind messages onto its world position, using the same 300 and 475 size arguments.
        Jet.SVG.SVGEntity people = m_HarvestLayer.GetSVGResource().Find("People5");
		MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
        MenuLayer2DSpotlight.GetInstance().ShowSpot2D( people.GetWorldPosition(), 300.0f, 475.0f, false ); 		
	}

	//-----------------------------------------------------------------------------
	// Equipment
	//-----------------------------------------------------------------------------
	protected void SpotlightTool(){
        Jet.SVG.SVGEntity equipment = m_HarvestLayer.GetSVGResource().Find("Equip_Icon");
		MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
        MenuLayer2DSpotlight.GetInstance().ShowSpot2D( equipment.GetWorldPosition(), 300.0f, 475.0f, false ); 		
	}
							
	//-----------------------------------------------------------------------------
	// consumable
	//-----------------------------------------------------------------------------
	protected void SpotlightConsumable( ){
	
	    Jet.SVG.SVGEntity consumable = m_HarvestLayer.GetSVGResource().Find("Consumable_Icon");
		MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
        MenuLayer2DSpotlight.GetInstance().ShowSpot2D( consumable.GetWorldPosition(), 300.0f, 475.0f, false ); 		
	}

	//-----------------------------------------------------------------------------
	// SpotlightResource
	//-----------------------------------------------------------------------------
	protected void SpotlightResource(){
        Jet.SVG.SVGEntity reward = m_HarvestLayer.GetSVGResource().Find("Reward");
		MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
        // Unlike the other helpers, this one passes the entity itself with no size arguments.
        MenuLayer2DSpotlight.GetInstance().ShowSpot2D( reward, false ); 			
	}
}
