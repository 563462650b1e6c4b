/*
 * Runs a tutorial step that waits for the tool shed to pass level 1 and spotlights it until its
 * menu is opened. It then spotlights the first row's item frame until the message queue is empty.
 * Process is polled repeatedly. Each call lazily finds the shed building and the shed menu layer,
 * then advances m_Phase by at most one step, and the quest ends by setting its state to Claimed.
 */
using UnityEngine;
using Jet;
using Jet.SVG;
using System.Collections.Generic;

public class QuestTypeTutorialToolShed : QuestType
{
	private enum Phase
	{
		eWaitForBuilding,
		eHighlightAxe,
		eDone
	}

	private Phase m_Phase = Phase.eWaitForBuilding;

	private ToolShed m_ToolShed = null;
	private MenuLayerHUDToolShed m_ToolsMenu = null;

	public QuestTypeTutorialToolShed() : base()
	{
	}

	public override void Process()
	{
		base.Process();

		// The search repeats on every call until a building with the "ToolShed" database ID
		// exists. If that building's type isn't ToolShed, the as-cast leaves the field null and
		// the search runs again.
		if (m_ToolShed == null)
		{
			List<Building> buildings = GameWorld.GetInstance().GetAllBuildings();
			for (int i = 0; i < buildings.Count; i++)
			{
				if (buildings[i].GetDatabaseID() == "ToolShed")
				{
					m_ToolShed = buildings[i] as ToolShed;
					break;
				}
			}
		}

		if (m_ToolsMenu == null)
		{
			m_ToolsMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDToolShed") as MenuLayerHUDToolShed;
		}

		// past the early shit - touching the menus now produces scene rotation
		if (m_Phase > Phase.eWaitForBuilding)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}

		switch(m_Phase)
		{
		case Phase.eWaitForBuilding:
			QuestManager.Instance().SetElementVisibility(UIElement.eMenu_ToolShed, true);

			// open the tool shed menu
			if (m_ToolShed != null && m_ToolShed.GetLevel() > 1)
			{
				// While the shed is spotlighted, the menu's whitelist holds only the dummy action.
				// The axe phase clears it again.
				m_ToolsMenu.ClearMenuActionWhitelist();
				m_ToolsMenu.WhitelistMenuAction(MenuLayerHUDToolShed.MenuAction.eDummy);

				CameraController.GetInstance().SetFocusOnLocation(true, m_ToolShed.transform.position);
				MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
				MenuLayer2DSpotlight.GetInstance().ShowSpot3D(m_ToolShed.transform.position, m_ToolShed.GetGridSize().x);

				if (MenuRoot.Instance().GetCurrentMenuName() == "ToolShed")
				{
					CameraController.GetInstance().SetFocusOnLocation(false);

					MenuLayerMessage.QueueMessage(
						MenuLayerMessage.GetPhrase("TutorialToolShed"),
						MenuLayerMessage.Location.eTutorialBottom);

					m_Phase = Phase.eHighlightAxe;
				}
			}
			break;
		case Phase.eHighlightAxe:
			SVGEntity axeButton = m_ToolsMenu.GetSVGResource().Find("Row0").Find<SVGEntity>("HUD_BuildItem_ThumbFrame");
			MenuLayer2DSpotlight.GetInstance().ShowSpot2D(axeButton);		

			if (MenuLayer2DSpotlight.GetInstance().IsInPosition() &&
				MenuLayerMessage.GetMessageQueueCount() < 1)
			{
				m_ToolsMenu.ClearMenuActionWhitelist();
				MenuLayer2DSpotlight.GetInstance().HideSpot(false);
				m_Phase = Phase.eDone;
			}
			break;
		case Phase.eDone:
			m_State = QuestState.Claimed;
			break;
		}
	}
}
