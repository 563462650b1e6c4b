/*
 * Tutorial that spotlights the advert button on the speed-up popup once the XP level reaches the
 * INCENTIVISED_ADVERT_MIN_XP_LEVEL setting. eSetup and the highlight steps run in Process, while
 * leaving eWaitForMenu depends on OnMenu receiving the "openspd" event. After the spot is drawn,
 * the tutorial waits until no popup is shown, hides it and idles in eDone.
 */
using UnityEngine;
using Jet;
using Newtonsoft.Json.Linq;
using Jet.SVG;

public class QuestTypeTutorialAdSpeedUp : QuestType
{
	private enum Phase
	{
		eSetup,
		eWaitForMenu,
		eHighlightButton,
		eWaitForLaunch,
		eDone,
	};

	private Phase m_Phase = Phase.eSetup;

	private MenuLayerSpeedUpPopup m_Popup = null;

	public QuestTypeTutorialAdSpeedUp() : base()
	{
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);

		// OnMenu acts only while the phase is eWaitForMenu, so events that arrive before the XP
		// level is reached have no effect.
		EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnMenu), "openspd");
	}		


	public override void Process()
	{
		base.Process();

		if (m_Popup == null)
		{
			m_Popup = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerSpeedUpPopup") as MenuLayerSpeedUpPopup;
		}

		switch (m_Phase)
		{
			case Phase.eSetup:
				{
					if (Economy.Instance().XpLevelTruncated >= SettingsDatabase.Instance().GetIntSetting("INCENTIVISED_ADVERT_MIN_XP_LEVEL"))
					{
						m_Phase = Phase.eWaitForMenu;
					}
				}
				break;

			case Phase.eWaitForMenu:
				break;

			case Phase.eHighlightButton:
				{
					SVGEntity advertButton = m_Popup.GetSVGResource().Find("AdvertButton");

					MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
					MenuLayer2DSpotlight.GetInstance().ShowSpot2D(advertButton, false);

					m_Phase = Phase.eWaitForLaunch;
				}
				break;

			case Phase.eWaitForLaunch:
				{
					if (MenuRoot.Instance().IsPopupShown(null) == false)
					{
						MenuLayer2DSpotlight.GetInstance().HideSpot(false);
						m_Phase = Phase.eDone;
					}
				}
				break;

			case Phase.eDone:
				{
				}
				break;
		}
	}

	private void OnMenu(object data)
	{
		if (m_Phase == Phase.eWaitForMenu)
		{
			MenuLayerSpeedUpPopup popup = MenuRoot.Instance().GetMenuLayer("MenuLayerSpeedUpPopup") as MenuLayerSpeedUpPopup;
			// A cost of -1 or below is rejected before the advertising manager is asked. A valid
			// cost moves the phase to eHighlightButton, and the next Process call draws the spot.
			if (popup != null && popup.GetCost() > -1 && AdvertisingManager.Instance().CanAdvertBeUsedToSpeedUp(popup.GetCost()))
			{
				m_Phase = Phase.eHighlightButton;

				MenuLayerMessage.QueueMessage("You can watch a short advert to instantly Accelerate your building!", MenuLayerMessage.Location.eTutorialBottom);

            }
        }
	}
}
