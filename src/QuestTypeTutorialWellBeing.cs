/*
 * Runs a tutorial that starts once camp well-being drops below a threshold while the letterbox
 * ratio is zero. It then starts a storm, selects the camp fire so its context menu opens, and
 * spotlights the info button and then the well-being rating in the camp status screen. Each
 * Process call lazily finds the camp status and context menu layers and advances m_Phase by at
 * most one step.
 */
using UnityEngine;
using Jet;
using Jet.SVG;

public class QuestTypeTutorialWellBeing : QuestType
{
	private enum Phase
	{
		eWaitForTrigger,
		eStartWeather,
		eHighlightInfo,
		eHighlightRating,
		HighlightPeople,
		eHighlightPerson,
		eDone
	}

	private Phase m_Phase = Phase.eWaitForTrigger;

	private MenuLayerHUDCampStatus m_CampStatus = null;
	private MenuLayerHUDContext m_ContextMenu = null;
	private SVGEntity m_InfoButton = null;
	/// <summary>
	/// Threshold in well-being points. Init replaces the default of 50 with the
	/// WB_REPAIR_PERCENT_BAND_1 setting times 100, so a setting of 0.3 gives 30.
	/// </summary>
	private float m_MinWellbeing = 50;

	public QuestTypeTutorialWellBeing() : base()
	{
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);

		m_MinWellbeing = SettingsDatabase.Instance().GetFloatSetting("WB_REPAIR_PERCENT_BAND_1") * 100;
	}

	public override void Process()
	{
		base.Process();

		if (m_CampStatus == null)
		{
			m_CampStatus = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDCampStatus") as MenuLayerHUDCampStatus;
		}

		if (m_ContextMenu == null)
		{
			m_ContextMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDContext") as MenuLayerHUDContext;
		}

		// past the early shit - touching the menus now produces scene rotation
		if (m_Phase > Phase.eWaitForTrigger && m_Phase != Phase.eDone)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}

		switch(m_Phase)
		{
		case Phase.eWaitForTrigger:
			if (Singleton<StatsManager>.Instance().GetWellBeing() < m_MinWellbeing &&
				MenuLayer2DSpotlight.GetInstance().GetLetterboxInterpRatio() == 0.0f)
			{
				QuestManager.Instance().SetElementVisibility(UIElement.eContext_CampFireInfo, true);

				Singleton<WeatherManager>.Instance().SetWeather("Storm1");

				MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();

				MenuLayerMessage.QueueMessage(
						MenuLayerMessage.GetPhrase("TutorialWellBeing1"),
						MenuLayerMessage.Location.eTutorialRight);

				m_Phase = Phase.eStartWeather;
			}
			break;
		case Phase.eStartWeather:
			if (MenuLayerMessage.GetMessageQueueCount() < 1 )
			{
				// The selection and the button lookup repeat each call until the context menu is
				// fully open and has a CampStatus button.
				GameWorld.GetInstance().SelectBuilding(CampFire.GetInstance(), true);
				MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);

				m_InfoButton = m_ContextMenu.FindContextButton("CampStatus");
				if (m_InfoButton != null && m_ContextMenu.IsFullyOpen())
				{
					MenuLayer2DSpotlight.GetInstance().ShowSpot2D(m_InfoButton);
					m_Phase = Phase.eHighlightInfo;
				}
			}
			break;
		case Phase.eHighlightInfo:
			MenuLayer2DSpotlight.GetInstance().SetDesiredPosition(m_InfoButton.GetWorldPosition());
			if (MenuLayerMessage.GetMessageQueueCount() < 1 && MenuRoot.Instance().GetCurrentMenuName() == "CampStatus")
			{
				SVGEntity rating = m_CampStatus.GetSVGResource().Find("VAR_Wellbeing");
				MenuLayer2DSpotlight.GetInstance().ShowSpot2D(rating.GetWorldPosition(), 500);
				MenuLayerMessage.QueueMessage(
						MenuLayerMessage.GetPhrase("TutorialWellBeing2"),
						MenuLayerMessage.Location.eTutorialLeft);
				m_Phase = Phase.eHighlightRating;
			}
			else if (MenuRoot.Instance().GetCurrentMenuName() == "HUD")
			{
				m_Phase = Phase.eStartWeather;
			}
			break;
		case Phase.eHighlightRating:
			if (MenuLayer2DSpotlight.GetInstance().IsInPosition() && MenuLayerMessage.GetMessageQueueCount() < 1)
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
}
