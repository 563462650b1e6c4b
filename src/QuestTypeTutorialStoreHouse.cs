/*
 * Runs a recycling walkthrough in the store house. It starts on the "strful" event, which selects
 * the building with ID "Store", tops up Grass by three and sorts Grass to the top. Each Process
 * step limits the store menu to a whitelist of actions and spotlights one control: the capacity
 * readout, the Grass card, the plus button, then the confirm button. It advances when the player
 * has done the expected thing. At the end it hides the spot, clears the whitelist, returns to the
 * HUD and claims; Release deregisters the handler.
 */
using UnityEngine;
using Jet.SVG;

public class QuestTypeTutorialStoreHouse : QuestType
{
	enum Phase
	{
		eWaitForTrigger,
		eStart,
		eHighlightCapacity,
		eHighlightItem,
		eHighlightIncrease,
		eHighlightOk,
		eDone,
	};

	const string RESOURCE_ID = "Grass";
	/// <summary>
	/// Amount OnStoreFull adds to the Grass stock before the walkthrough starts.
	/// </summary>
	const int RESOURCE_AMOUNT = 3;
	Phase m_Phase = Phase.eWaitForTrigger;

	MenuLayerHUDStoreHouse m_StoreMenu = null;
	MenuLayerMessage m_MessageLayer = null;
	/// <summary>
	/// The Grass card entity, found and spotlit in eHighlightCapacity.
	/// </summary>
	SVGEntity m_ResourceCard = null;

	public QuestTypeTutorialStoreHouse()
	{
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		EventManager.Instance().RegisterForEvent(OnStoreFull, "strful");
	}

	public override void Release()
	{
		base.Release();
		EventManager.Instance().DeRegisterForEvent(OnStoreFull, "strful");
	}

	public override void Process()
	{
		base.Process();

		if(m_StoreMenu == null)
		{
			m_StoreMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDStoreHouse") as MenuLayerHUDStoreHouse;
		}

		// From eHighlightCapacity onward, including eDone, touch on menus is asserted on each
		// frame.
		if(m_Phase > Phase.eStart)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}

		switch(m_Phase)
		{
		case Phase.eWaitForTrigger:
			break;
		case Phase.eStart:
			MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
			// Checked on each frame until the StoreHouse menu is current and fully open; nothing
			// is whitelisted before then.
			if(MenuRoot.Instance().GetCurrentMenuName() == "StoreHouse" && m_StoreMenu.IsFullyOpen())
			{
				// Clearing before adding means each phase allows exactly the actions listed after
				// it.
				m_StoreMenu.ClearMenuActionWhitelist();
				m_StoreMenu.WhitelistMenuAction(MenuLayerHUDStoreHouse.MenuAction.eRecycleClose);
				MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialStoreHouse1"), MenuLayerMessage.Location.eTutorialLeft, -1);
				SVGEntity inventorySpace = m_StoreMenu.GetSVGResource().Find("InventorySpace");
				MenuLayer2DSpotlight.GetInstance().ShowSpot2D(inventorySpace.GetWorldPosition(), 400, false);
				m_Phase = Phase.eHighlightCapacity;
			}
			break;
		case Phase.eHighlightCapacity:
			if(MenuLayer2DSpotlight.GetInstance().IsInPosition() && MenuLayerMessage.GetMessageQueueCount() < 1)
			{
				m_StoreMenu.ClearMenuActionWhitelist();
				m_StoreMenu.WhitelistMenuAction(MenuLayerHUDStoreHouse.MenuAction.eRecycleClose);
				m_StoreMenu.WhitelistMenuAction(MenuLayerHUDStoreHouse.MenuAction.eItems);
				MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialStoreHouse2"), MenuLayerMessage.Location.eTutorialLeft, -1);
				m_ResourceCard = m_StoreMenu.GetResourceCard(RESOURCE_ID);
				MenuLayer2DSpotlight.GetInstance().ShowSpot2D(m_ResourceCard, false);
				m_Phase = Phase.eHighlightItem;
			}
			break;
		case Phase.eHighlightItem:
			// Advances only when the recycle popout is open with Grass selected.
			if(MenuLayer2DSpotlight.GetInstance().IsInPosition() && m_StoreMenu.IsShowingRecyclePopout() && m_StoreMenu.GetSelectedItem() == RESOURCE_ID)
			{
				m_StoreMenu.ClearMenuActionWhitelist();
				m_StoreMenu.WhitelistMenuAction(MenuLayerHUDStoreHouse.MenuAction.eRecyclePlus);
				SVGEntity button = m_StoreMenu.GetSVGResource().Find("ButtonPlus_NULL");
				MenuLayer2DSpotlight.GetInstance().ShowSpot2D(button, false);
				m_Phase = Phase.eHighlightIncrease;
			}
			break;
		case Phase.eHighlightIncrease:
			// Example: at an amount of 1 it keeps waiting; one press of plus raises it to 2 and
			// the step advances.
			if(MenuLayer2DSpotlight.GetInstance().IsInPosition() && m_StoreMenu.GetAmountToRecycle() > 1)
			{
				m_StoreMenu.ClearMenuActionWhitelist();
				m_StoreMenu.WhitelistMenuAction(MenuLayerHUDStoreHouse.MenuAction.eRecycleConfirm);
				MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialStoreHouse3"), MenuLayerMessage.Location.eTutorialRight, -1);
				SVGEntity button = m_StoreMenu.GetSVGResource().Find("Lozenge_Button");
				MenuLayer2DSpotlight.GetInstance().ShowSpot2D(button, false);
				m_Phase = Phase.eHighlightOk;
			}
			break;
		case Phase.eHighlightOk:
			// The walkthrough ends once the popout has closed after confirming and the message has
			// cleared.
			if(MenuLayer2DSpotlight.GetInstance().IsInPosition() && MenuLayerMessage.GetMessageQueueCount() < 1 && m_StoreMenu.IsShowingRecyclePopout() == false)
			{
				MenuLayer2DSpotlight.GetInstance().HideSpot(false);
				m_StoreMenu.ClearMenuActionWhitelist();
				MenuRoot.Instance().StartMenu("HUD", false);
				m_Phase = Phase.eDone;
			}
			break;
		case Phase.eDone:
			m_State = QuestState.Claimed;
			break;
		}
	}

	public void OnStoreFull(object data)
	{
		if(m_Phase == Phase.eWaitForTrigger)
		{
			//The store is full so set up a scene

			//Select the store
			Building store = GameWorld.GetInstance().FindBuildingByID("Store");
			// If the lookup yields no building, the phase stays at eWaitForTrigger and a later
			// "strful" event can try again.
			if(store)
			{
				GameWorld.GetInstance().SelectBuilding(store, true);

				Jet.Singleton<Economy>.Instance().TopUpResource(RESOURCE_ID, RESOURCE_AMOUNT);
				MenuLayerHUDStoreHouse.SetSortToTop(RESOURCE_ID);

				m_Phase = Phase.eStart;
			}
		}
	}
}
