/*
 * Guides a repair. The "SelectBuilding" event moves things forward only when the selected building
 * offers a repair option, and it then opens the HUD. Process letterboxes the screen and shows a
 * first message. Once that message clears and the context menu is fully open, it spotlights the
 * Repair button and queues a message that formats the damage threshold setting. It finishes when
 * the building is being repaired or the Repair menu is current.
 */
using UnityEngine;

public class QuestTypeTutorialRepairBuilding : QuestType
{
	enum Phase
	{
		eWaitForMenu,
		eFocusOnBuilding,
        eHighlightRepair,
        eWaitForReapir,  
        eDone,
	};

	Phase m_Phase = Phase.eWaitForMenu;

	MenuLayerHUDContext m_ContextMenu = null;
	Building m_SelectedBuilding = null;

	public QuestTypeTutorialRepairBuilding()
	{
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		EventManager.Instance().RegisterForEvent(OnSelectedBuilding, "SelectBuilding");
	}

	public override void Process()
	{
		base.Process();

		if(m_ContextMenu == null)
		{
			m_ContextMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDContext") as MenuLayerHUDContext;
		}
		// Touch on menus is asserted for every phase after the selection and before completion.
		if(m_Phase > Phase.eWaitForMenu && m_Phase < Phase.eDone)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}

		switch(m_Phase)
		{
		case Phase.eWaitForMenu:
			break;

		case Phase.eFocusOnBuilding:
			MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages ();
			MenuLayer2DSpotlight.GetInstance().SetLetterBox(true);
			MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialRepairBuilding1"), MenuLayerMessage.Location.eTutorialRight, -1);
			m_Phase = Phase.eHighlightRepair;
			break;

		case Phase.eHighlightRepair:
			if(MenuLayerMessage.GetMessageQueueCount() < 1)
			{
				MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);

				Jet.SVG.SVGEntity repairButton = m_ContextMenu.FindContextButton("Repair");
				// Retried on each frame until the button exists and the menu has finished opening;
				// the letterbox is already off by then.
				if(repairButton != null && m_ContextMenu.IsFullyOpen())
				{
					MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages ();
					MenuLayer2DSpotlight.GetInstance().ShowSpot2D(repairButton, false);
					float thresholdPercent = SettingsDatabase.Instance().GetFloatSetting("DamageBrokenBuildingThreshPercent");
					// The phrase's format placeholder receives the float threshold setting.
					string message = string.Format(MenuLayerMessage.GetPhrase("TutorialRepairBuilding2"), thresholdPercent);

					MenuLayerMessage.QueueMessage(message, MenuLayerMessage.Location.eTutorialRight, -1);
					m_Phase = Phase.eWaitForReapir;
				}
			}
			break;

		case Phase.eWaitForReapir:
			// m_SelectedBuilding was set in OnSelectedBuilding, which is the only way to leave
			// eWaitForMenu.
			if(m_SelectedBuilding.IsBeingRepaired() || MenuRoot.Instance().GetCurrentMenuName() == "Repair")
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

	void OnSelectedBuilding(object data)
	{
		// Selections after the first qualifying one are ignored.
		if(m_Phase == Phase.eWaitForMenu)
		{
			m_SelectedBuilding = GameWorld.GetInstance().GetSelectedBuilding();
			if(m_SelectedBuilding != null && m_SelectedBuilding.ShouldShowRepairOption())
			{
				m_Phase = Phase.eFocusOnBuilding;
				MenuRoot.Instance().StartMenu("HUD", false);
			}
		}
	}
}
