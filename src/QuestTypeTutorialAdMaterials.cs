/*
 * Tutorial that points out the advert button on the exchange popup once the XP level reaches the
 * INCENTIVISED_ADVERT_MIN_XP_LEVEL setting. Process advances a phase machine on each call, but the
 * move out of eWaitForMenu happens only in OnMenu, the callback registered in Init. After the
 * spotlight is shown, the tutorial waits for every popup to close, hides the spot and then idles
 * in eDone.
 */
using UnityEngine;
using Jet;
using Newtonsoft.Json.Linq;
using Jet.SVG;

public class QuestTypeTutorialAdMaterials : QuestType
{
	private enum Phase
	{
		eSetup,
		eWaitForMenu,
		eHighlightButton,  // Highlight the Ad button when the resource exchange full appears
		eWaitForLaunch,
		eDone,
	};

	private Phase m_Phase = Phase.eSetup;

	private MenuLayerExchangePopup m_Popup = null;

	public QuestTypeTutorialAdMaterials() : base()
	{
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);

		// Until the XP check in Process has moved the phase to eWaitForMenu, events on "opnmissm"
		// are ignored by OnMenu's phase test.
		EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnMenu), "opnmissm");
	}		


	public override void Process()
	{
		base.Process();

		if (m_Popup == null)
		{
			m_Popup = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerExchangePopup") as MenuLayerExchangePopup;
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
			MenuLayerExchangePopup popup = MenuRoot.Instance().GetMenuLayer("MenuLayerExchangePopup") as MenuLayerExchangePopup;
			// The popup is read from the menu root and the data argument is not used. If the popup
			// has no costs, or an advert cannot cover the premium cost, the phase stays the same
			// and the next event is checked again.
			if (popup != null && popup.GetCosts() != null && AdvertisingManager.Instance().CanAdvertBeUsedToSpeedUp(popup.GetCosts().m_Premium))
			{
				m_Phase = Phase.eHighlightButton;

				MenuLayerMessage.QueueMessage("You can watch a short video to earn the missing items!", MenuLayerMessage.Location.eTutorialBottom);
			}
		}
	}
}
