/*
 * Walks the player through upgrading the building whose database ID is given in the quest data,
 * spotlighting parts of the upgrade menu one at a time. Each Process call lazily resolves the
 * build menu, the upgrade menu and the target building, then advances m_Phase by at most one step.
 * Highlight phases wait until the spotlight has arrived and the message queue is empty before they
 * queue the next message and move the spotlight. eDone claims the quest once the upgrade menu is
 * closed and an upgrade is under way; otherwise it restarts from the first phase.
 */
using UnityEngine;
using Jet;
using Jet.SVG;
using System.Collections.Generic;

public class QuestTypeTutorialUpgrade : QuestType
{
	private enum Phase
	{
		eWaitForUpgradeMenu,
		eHighlightBenifit,
		eHighlightItems,
		eHighlightCost,
		eWaitForConfirm,	
		eDone
	}

	private Phase m_Phase = Phase.eWaitForUpgradeMenu;

	private MenuLayerHUDUpgrade m_UpgradeMenu = null;
	private MenuLayerHUDBuildMenu m_BuildMenu = null;
	private bool m_IsStore = false;
	private Building m_Building = null;

	public QuestTypeTutorialUpgrade() : base()
	{
	}

	/// <summary>
	/// Besides the base setup, Init turns on the main HUD elements. It also records whether the
	/// target is the store, which only changes the first message shown.
	/// </summary>
	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);

		string buildingID = m_Data.m_Data;
		m_IsStore = (buildingID == "Store");

		QuestManager.Instance().SetElementVisibility(UIElement.eHUD_XP, true);
		QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Premium, true);
		QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Coins, true);
		QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Alert, true);
		QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Settings, true);
		QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Inbox, true);
		QuestManager.Instance().SetElementVisibility(UIElement.eHUD_SeasonPips, true);
		QuestManager.Instance().SetElementVisibility(UIElement.eHUD_People, true);
		QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Achievements, true);
		QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Notifications, true);
	}

	public override void Process()
	{
		base.Process();

		if (m_BuildMenu == null)
		{
			m_BuildMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDBuildMenu") as MenuLayerHUDBuildMenu;
		}

		if (m_UpgradeMenu == null)
		{
			m_UpgradeMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDUpgrade") as MenuLayerHUDUpgrade;
		}

		// Repeats each call until a building with the matching database ID is found. The first
		// match in GetAllBuildings order is used.
		if (m_Building == null)
		{
			List<Building> buildings = GameWorld.GetInstance().GetAllBuildings();
			for (int i = 0; i < buildings.Count; i++)
			{
				if (buildings[i].GetDatabaseID() == m_Data.m_Data)
				{
					m_Building = buildings[i];
					break;
				}
			}
		}

		// past the early shit - touching the menus now produces scene rotation
		if (m_Phase > Phase.eWaitForUpgradeMenu)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}

		switch(m_Phase)
		{
		case Phase.eWaitForUpgradeMenu:
			// make sure the pulsey pulse is playing
			SVGAnimation<SVGAnimationFrame> currentAnim = m_BuildMenu.GetSubAnimationPlayer().GetCurrentSequence();

			// Restarts the pulse when a different sequence is current, or when the pulse has
			// finished. When no sequence is current, nothing is started.
			if ((currentAnim != null && currentAnim.GetName() != "BuildButton_TutPulse") ||
				(currentAnim != null && currentAnim.GetName() == "BuildButton_TutPulse" && m_BuildMenu.GetSubAnimationPlayer().Finished()))
			{
				m_BuildMenu.GetSubAnimationPlayer().PlaySequence("BuildButton_TutPulse", -1, 1.0f, false);
			}

			// check to see if the player has upgraded to a level 2
			if (m_Building.IsInBuildOrUpgradeState() || m_Building.GetLevel() > 1)
			{
				m_Phase = Phase.eDone;
			}
			else
			{		

				if (MenuRoot.Instance().GetCurrentMenuName() == "Upgrade" && m_UpgradeMenu.IsOpen())
				{
					Building selected = GameWorld.GetInstance().GetSelectedBuilding();
					// Opening the upgrade menu for a different building does not advance the
					// tutorial. The phase waits until the target itself is selected.
					if (selected == m_Building)
					{
						MenuLayer2DSpotlight.GetInstance().HideSpot(false);

						if (m_IsStore)
						{
							MenuLayerMessage.QueueMessage(
								MenuLayerMessage.GetPhrase("TutorialUpgradeStore1"),
								MenuLayerMessage.Location.eTutorialRight);
						}
						else
						{
							MenuLayerMessage.QueueMessage(
								MenuLayerMessage.GetPhrase("TutorialUpgradeToolShed1"),
								MenuLayerMessage.Location.eTutorialRight);
						}

						SVGEntity breakLine = m_UpgradeMenu.GetSVGResource().Find("HUD_BreakLine");
						MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
						MenuLayer2DSpotlight.GetInstance().ShowSpot2D(breakLine.GetWorldPosition(), 550);

						m_Phase = Phase.eHighlightBenifit;
					}
				}
			}
			break;
		case Phase.eHighlightBenifit:
			// Re-applied on each call in this phase, so the upgrade menu's whitelist holds only
			// the dummy action while the benefit is shown.
			m_UpgradeMenu.ClearMenuActionWhitelist();
			m_UpgradeMenu.WhitelistMenuAction(MenuLayerHUDUpgrade.MenuAction.eDummy);
			if (MenuLayer2DSpotlight.GetInstance().IsInPosition() &&
				MenuLayerMessage.GetMessageQueueCount() < 1)
			{
				SVGEntity dialog = m_UpgradeMenu.GetSVGResource().Find("Dialog_BG2");
				MenuLayer2DSpotlight.GetInstance().ShowSpot2D(dialog.GetWorldPosition(), 650, 550);

				MenuLayerMessage.QueueMessage(
					MenuLayerMessage.GetPhrase("TutorialUpgrade1"),
					MenuLayerMessage.Location.eTutorialRight);

				m_Phase = Phase.eHighlightItems;
			}
			break;
		case Phase.eHighlightItems:
			if (MenuLayer2DSpotlight.GetInstance().IsInPosition() &&
				MenuLayerMessage.GetMessageQueueCount() < 1)
			{
				MenuLayerMessage.QueueMessage(
					MenuLayerMessage.GetPhrase("TutorialUpgrade2"),
					MenuLayerMessage.Location.eTutorialRight);

				SVGEntity time = m_UpgradeMenu.GetSVGResource().Find("Time");
				MenuLayer2DSpotlight.GetInstance().ShowSpot2D(time.GetWorldPosition(), 600, 250);

				m_Phase = Phase.eHighlightCost;
			}
			break;
		case Phase.eHighlightCost:
			if (MenuLayer2DSpotlight.GetInstance().IsInPosition() &&
				MenuLayerMessage.GetMessageQueueCount() < 1)
			{
				m_UpgradeMenu.ClearMenuActionWhitelist();
				// The upgrade action is whitelisted only here, after the cost has been
				// highlighted.
				m_UpgradeMenu.WhitelistMenuAction(MenuLayerHUDUpgrade.MenuAction.eUpgrade);
				MenuLayerMessage.QueueMessage(
					MenuLayerMessage.GetPhrase("TutorialUpgrade3"),
					MenuLayerMessage.Location.eTutorialRight, 5);
				m_Phase = Phase.eWaitForConfirm;
			}
			break;
		case Phase.eWaitForConfirm:
			// This phase does not wait for the message queue. It ends as soon as the spotlight
			// settles, whether or not the upgrade was confirmed, and eDone then checks the
			// building.
			if (MenuLayer2DSpotlight.GetInstance().IsInPosition())
			{
				MenuLayer2DSpotlight.GetInstance().HideSpot(false);
				m_Phase = Phase.eDone;
			}
			break;
		case Phase.eDone:
			// Waits for the upgrade menu to close. Closing it without starting the upgrade sends
			// the tutorial back to eWaitForUpgradeMenu, where the pulse restarts.
			if (MenuRoot.Instance().GetCurrentMenuName() != "Upgrade")
			{
				MenuLayerMessage.ClearAllMessages();
				if (m_Building.IsInBuildOrUpgradeState() || m_Building.GetLevel() > 1)
				{
					m_BuildMenu.GetSubAnimationPlayer().StopLooping();
					m_UpgradeMenu.ClearMenuActionWhitelist();
					QuestManager.Instance().SetElementVisibility(UIElement.eMenu_StoreHouse, true);
					m_State = QuestState.Claimed;
				}
				else
				{
					m_Phase = Phase.eWaitForUpgradeMenu;
				}
			}
			break;
		}
	}
}
