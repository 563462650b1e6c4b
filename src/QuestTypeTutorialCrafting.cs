/*
 * Walks the player through crafting one recipe at one building, as a state machine that moves
 * forward at most one phase per Process call. Init splits the quest data into a building id and a
 * recipe id. Process does nothing unless that building is selected. It looks up the crafting menu,
 * the tutorial layer and the building on first need. Through the phases it limits the menu to one
 * recipe and one action, tops up resources, queues messages, moves a spotlight and plays a drag
 * animation. The final phase clears both whitelists and marks the quest claimed.
 */
using UnityEngine;


public class QuestTypeTutorialCrafting : QuestType
{
	/// <summary>
	/// Phases are listed in flow order, and Process compares them with &gt;, so a new phase must be
	/// inserted where it occurs in the flow.
	/// </summary>
	private enum Phase{
		eStartUp,
		eWaitForMenu,
		eHighlightRecipe,
		eHighlightMaterials,
		eHighlightDragItem,
		eWaitForCrafting,
		eDone,
	}	
	
	//
	// VARIABLES
	//
	
	private Phase m_Phase = Phase.eStartUp;
	/// <summary>
	/// These three references start null and are filled in by Process on the first frame the
	/// building is selected.
	/// </summary>
	private MenuLayerHUDCrafting m_CraftingMenu=null;
	private CraftingBuilding m_Workshop=null;
	private MenuLayerTutorial m_TutorialLayer=null;
	
	/// <summary>
	/// Set in Init, and decides whether the Workshop or the Kitchen phrases are queued.
	/// </summary>
	private bool m_IsWorkshop = false;
	private string m_BuildingId = string.Empty;
	private string m_RecipeId = string.Empty;	
	
	//-----------------------------------------------------------------------------
	// Init()
	//-----------------------------------------------------------------------------
	public override void Init( QuestData data, int createdAtLevel ){
		base.Init(data, createdAtLevel);

		//for this type of quest, we need to find the building in question 
		//and the recipe that we need to use.
		string[] tokens = m_Data.m_Data.Split( new char[]{ ':' }, System.StringSplitOptions.RemoveEmptyEntries );
		
		//we expect 2 sections
		Jet.Debug.Assert( tokens.Length == 2, "Incorrect data for TutorialCrafting quest" );
		// For data "Workshop:Recipe1" the tokens are "Workshop" and "Recipe1", so m_IsWorkshop
		// becomes true. Empty entries are dropped, so "Workshop::Recipe1" splits the same way.
		m_BuildingId = tokens[0];
		m_RecipeId = tokens[1];
		// This is an exact, case-sensitive match, and any other building id gets the Kitchen
		// phrases.
		m_IsWorkshop = (m_BuildingId == "Workshop");
	}	
	
	
	//-----------------------------------------------------------------------------
	// Process()
	//-----------------------------------------------------------------------------
	public override void Process(){
		base.Process();
		
		Building selBuilding = GameWorld.GetInstance().GetSelectedBuilding();
		// The tutorial only advances while the configured building is the current selection, so
		// deselecting it pauses every phase.
		if( selBuilding == null || selBuilding.GetDatabaseID() != m_BuildingId )
			return;
		
		if( m_CraftingMenu == null ){
			m_CraftingMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDCrafting") as MenuLayerHUDCrafting;
		}
		
		if( m_TutorialLayer == null ){
			m_TutorialLayer = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerTutorial") as MenuLayerTutorial;
		}

		//locate the building
		if( m_Workshop == null ){
			//get a reference to it
			System.Collections.Generic.List<Building> buildings = GameWorld.GetInstance().GetAllBuildings();
			// Takes the first building whose database id matches; the as cast leaves m_Workshop
			// null if that building is not a CraftingBuilding.
			for( int i = 0; i < buildings.Count; ++i ){
				if( buildings[i].GetDatabaseID() == m_BuildingId ){
					m_Workshop = buildings[i] as CraftingBuilding;
					break;
				}
			}
		}
		
		//take the ability for the user to interact with the game
		if( m_Phase > Phase.eWaitForMenu ){
			CameraController.GetInstance().SetMenusHasTouch();
		}
		
											
		
		//what stage?
		switch( m_Phase ){
			case Phase.eStartUp:
				// Holds in eStartUp while the building is being built or upgraded.
				if( !m_Workshop.IsInBuildOrUpgradeState() ){
					
					//only allow certain recipes
					m_CraftingMenu.ClearRecipeWhitelist();
					m_CraftingMenu.WhitelistRecipe(m_RecipeId);
					m_Phase = Phase.eWaitForMenu;
			} break; 
			case Phase.eWaitForMenu:
				//wait for the menu to be fully open
				if( MenuRoot.Instance().GetCurrentMenuName() == "Crafting" && m_CraftingMenu.IsFullyOpen() ){
					
					//top up any resources required
					CraftingData recipeData = CraftingDatabase.Instance().GetRecipeById(m_RecipeId);
					// Topping up ensures the player can afford the tutorial recipe whatever their
					// stock.
					Jet.Singleton<Economy>.Instance().TopUpResources(recipeData);
					
	                m_CraftingMenu.ClearMenuActionWhitelist();
					// Only the first recipe slot stays usable, and it is the slot the spotlight
					// points at.
					m_CraftingMenu.WhitelistMenuAction(MenuLayerHUDCrafting.MenuAction.eRecipe0);
					
					//show terry, help him say something
					string message;
					if( m_IsWorkshop ){
				        message = MenuLayerMessage.GetPhrase("TutorialCraftingWorkshop1");
					}else{
				        message = MenuLayerMessage.GetPhrase("TutorialCraftingKitchen1");
					}
					
					MenuLayerMessage.QueueMessage( message, MenuLayerMessage.Location.eTutorialLeft, -1.0f );
   					
					//spotlight the first option
					MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
					Jet.SVG.SVGEntity recipe0 = m_CraftingMenu.GetSVGResource().Find("RecipeIcon");
		            MenuLayer2DSpotlight.GetInstance().ShowSpot2D( recipe0.GetWorldPosition(), 600.0f, false ); 
					
					m_Phase = Phase.eHighlightRecipe;
				}
			break; 
			case Phase.eHighlightRecipe:
				//wait for the spotlight to finish
				if( MenuLayer2DSpotlight.GetInstance().IsInPosition() && MenuLayerMessage.GetMessageQueueCount() < 1 && m_CraftingMenu.IsShowingTray() ){
					string message;
					if( m_IsWorkshop ){
				        message = MenuLayerMessage.GetPhrase("TutorialCraftingWorkshop2");
					}else{
				        message = MenuLayerMessage.GetPhrase("TutorialCraftingKitchen2");
					}
					MenuLayerMessage.QueueMessage( message, MenuLayerMessage.Location.eTutorialLeft, -1.0f );
					
					Jet.SVG.SVGEntity itemTrayBg = m_CraftingMenu.GetSVGResource().Find("Dialog_BG2");
					MenuLayer2DSpotlight.GetInstance().ShowSpot2D( itemTrayBg.GetWorldPosition(), 1100.0f, false ); 				
					m_Phase = Phase.eHighlightMaterials;
				}
			break; 
			case Phase.eHighlightMaterials:
				if( MenuLayer2DSpotlight.GetInstance().IsInPosition() && MenuLayerMessage.GetMessageQueueCount() < 1 ){
					//dont highlight anything 
					MenuLayer2DSpotlight.GetInstance().HideSpot( false );				
					// The next phase waits for the spotlight's IsInPosition after this hide, plus
					// an empty message queue.
					m_Phase = Phase.eHighlightDragItem;
				}
			break; 		
			case Phase.eHighlightDragItem:
				if( MenuLayer2DSpotlight.GetInstance().IsInPosition() && MenuLayerMessage.GetMessageQueueCount() < 1 ){
	                // The action whitelist is applied again before the drag hint is shown.
	                m_CraftingMenu.ClearMenuActionWhitelist();
    	            m_CraftingMenu.WhitelistMenuAction(MenuLayerHUDCrafting.MenuAction.eRecipe0);
					
					//shwo the drag animation
					m_TutorialLayer.GetSubAnimationPlayer().PlaySequence("CraftRecipe_In", 0, 1.0f, false, 0.0f);
					m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("CraftRecipe_Idle", -1, 1.0f, false, 0.0f);
					
					m_Phase = Phase.eWaitForCrafting;//highlight the drag offer.
				}
			break; 
			case Phase.eWaitForCrafting:
				// && binds tighter than ||, so this reads as (message queue empty and the building
				// has an in-progress action) or crafting was requested on this visit.
				if( MenuLayerMessage.GetMessageQueueCount() < 1 && m_Workshop.HasInProgressAction() || m_CraftingMenu.CraftingWasRequestedThisVisit() ){

						
					//fade down the animation
					m_TutorialLayer.GetSubAnimationPlayer().StopLooping();
					m_TutorialLayer.GetSubAnimationPlayer().QueueSequence("CraftRecipe_Out", 0, 1.0f, false, 0.0f);
					
					//workshop crafting done message
					MenuRoot.Instance().StartMenu( "HUD", false );
					MenuLayerMessage.ClearAllMessages();
					MenuLayerMessage.QueueMessage( MenuLayerMessage.GetPhrase("TutorialCraftingWorkshop3"), MenuLayerMessage.Location.eTutorialRight, 6.0f );
					m_Phase = Phase.eDone;	
				}			
			break;
			
			case Phase.eDone:
				// Both whitelists are cleared before claiming, so the crafting menu is left
				// unrestricted.
				m_CraftingMenu.ClearMenuActionWhitelist();
				m_CraftingMenu.ClearRecipeWhitelist();
				m_State = QuestState.Claimed;
			break; 						
		}	
	}
}
