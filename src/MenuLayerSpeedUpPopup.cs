/*
 * Runs a popup that offers to finish a timed action early, either by spending premium currency or
 * by watching a rewarded advert. The owner calls SetData before the page is entered, and EnterPage
 * clears old advert rewards and the cached cost. Each focused Process call polls the time left and
 * recomputes the premium cost. When that cost changes it refreshes the label and the advert
 * option, and it also handles the menu event raised by the buttons. Every exit goes through
 * Dismiss, which removes the popup and clears the shared menu event.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerSpeedUpPopup : MenuLayerMessageBox
{
    /// <summary>
    /// Values compared with the shared MenuEvent integer that the popup's buttons set; Process
    /// treats 0 as no event.
    /// </summary>
    private enum MenuAction
    {
        eExit = 10000,
        eConfirm = 10001,
        eAdvert = 10002,
    };

    public delegate void SpeedUpConfirmDelegate();
    public delegate int SpeedUpActionTimeLeftDelegate();

    private SVGText m_Body;
    private SVGText m_ButtonText;
    private SVGText m_timeLeftText;
    private SVGText m_PremiumCostText;
    private SVGEntity m_SpeedUpButton;
    private SVGEntity m_AdvertButton;

    private SpeedUpConfirmDelegate m_SpeedUpConfirmDelegate = null;
    private SpeedUpActionTimeLeftDelegate m_SpeedUpActionTimeLeftDelegate = null;
    private string m_MessageLocTag = string.Empty;

    private bool m_AdvertOptionEnabled = true;
    private int m_Cost = -1; // -1 = invalid

    public MenuLayerSpeedUpPopup()
    {
    }

    /// <summary>
    /// Must be called before EnterPage, which copies the message tag into the body text. Process
    /// polls the time-left delegate on each focused frame and calls the confirm delegate once the
    /// speed-up is paid for or an advert reward arrives.
    /// </summary>
    public void SetData(SpeedUpConfirmDelegate callback, SpeedUpActionTimeLeftDelegate timeLeftUpdate, string messageLocTag)
    {
        m_SpeedUpConfirmDelegate = callback;
        m_SpeedUpActionTimeLeftDelegate = timeLeftUpdate;
        m_MessageLocTag = messageLocTag;
    }

    public override bool Instance()
    {
        bool status = base.Instance();

        m_Body = GetSVGResource().FindText("Body");
        m_ButtonText = GetSVGResource().FindText("SpeedUpLabel");
        m_timeLeftText = GetSVGResource().FindText("timeLeftText");
        m_PremiumCostText = GetSVGResource().FindText("PremiumCost");
        m_SpeedUpButton = GetSVGResource().Find("SpeedUpButton");
        m_AdvertButton = GetSVGResource().Find("AdvertButton");

        return status;
    }

    public override void EnterPage()
    {
        base.EnterPage();
        // Clears rewards earned before the popup opened, so Process does not count them as payment
        // for this speed-up.
        Jet.Singleton<AdvertisingManager>.Instance().ResetUnclaimedRewards();

        EventManager.Instance().TriggerEvent("openspd", null);
        // Forces the next Process to rebuild the label, cost text and advert option, unless the
        // converted cost also comes out as -1.
        m_Cost = -1;
        m_Body.SetTextTag(m_MessageLocTag);
    }

    /// <summary>
    /// The advert option needs adverts to be available, a daily count below the limit, a high
    /// enough XP level, and a cost inside the min/max premium range. It depends on m_Cost, so it
    /// must run after the cost is set.
    /// </summary>
    private void InitAdvertOption()
    {
        m_AdvertOptionEnabled = Jet.Singleton<AdvertisingManager>.Instance().AreRewardedAdvertsAvailable();

        int numSeen = Jet.Singleton<AdvertisingManager>.Instance().GetNumAdvertsSeenToday();
        if (m_AdvertOptionEnabled && numSeen >= SettingsDatabase.Instance().GetIntSetting("MAX_INCENTIVISED_ADVERT_PER_DAY"))
        {
            m_AdvertOptionEnabled = false;
        }

        if (m_AdvertOptionEnabled && Jet.Singleton<Economy>.Instance().XpLevelTruncated < SettingsDatabase.Instance().GetIntSetting("INCENTIVISED_ADVERT_MIN_XP_LEVEL"))
        {
            m_AdvertOptionEnabled = false;
        }

        if (m_AdvertOptionEnabled && m_Cost < SettingsDatabase.Instance().GetIntSetting("INCENTIVISED_ADVERT_MIN_PREMIUM_COST"))
        {
            m_AdvertOptionEnabled = false;
        }

        if (m_AdvertOptionEnabled && m_Cost > SettingsDatabase.Instance().GetIntSetting("INCENTIVISED_ADVERT_MAX_PREMIUM_COST"))
        {
            m_AdvertOptionEnabled = false;
        }

        m_AdvertButton.SetVisible(m_AdvertOptionEnabled);

        // With the advert button at x = 120, the speed-up button is mirrored to x = -120; without
        // the advert button it is centred at 0.
        if (m_AdvertOptionEnabled)
        {
            m_SpeedUpButton.SetPositionX(-m_AdvertButton.GetPosition().x);
        }
        else
        {
            m_SpeedUpButton.SetPositionX(0.0f);
        }
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }

        return true;
    }

    public override bool Animate()
    {
        return base.Animate();
    }

    public override void Process()
    {
        base.Process();

        if (!HasFocus())
        {
            return; // we are a popup
        }

        // While an advert is playing nothing else is handled, including the time-out and button
        // events.
        if (Jet.Singleton<AdvertisingManager>.Instance().IsShowingAdvert())
        {
            return;
        }

        // While the advert option is enabled, a reward counts as payment. Rewards are cleared
        // first so the same reward cannot trigger a second speed-up, then the confirm callback
        // runs and the popup closes without spending premium.
        if (m_AdvertOptionEnabled && Jet.Singleton<AdvertisingManager>.Instance().GetNumUnclaimedRewards() > 0)
        {
            Jet.Singleton<AdvertisingManager>.Instance().ResetUnclaimedRewards();
            m_SpeedUpConfirmDelegate();
            
            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
            Dismiss();
            return;
        }

        int timeLeft = 0;

        if (m_SpeedUpActionTimeLeftDelegate != null)
        {
            timeLeft = m_SpeedUpActionTimeLeftDelegate();
        }

        // A null time-left delegate leaves timeLeft at 0, so it also closes the popup here.
        if (timeLeft <= 0)
        {
            // Something odd has happened; bail out.
            Dismiss();

            return;
        }

        if (m_SpeedUpConfirmDelegate == null)
        {
            Dismiss();
            return;
        }

        m_timeLeftText.SetNumber(timeLeft, Jet.SVG.SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);

        int cost = Jet.Singleton<Economy>.Instance().ConvertTimeToPremium(timeLeft);

        // The label, cost text and advert option are rebuilt only when this cost differs from the
        // cached one, so advert availability is reassessed only then.
        if (cost != m_Cost)
        {
            m_Cost = cost;

            // For example, a cost of 5 with 8 premium shows the ExchangeForPremium phrase with 5
            // in its placeholder, while with 3 premium the button reads GoToStore instead.
            if (m_Cost <= Jet.Singleton<Economy>.Instance().Premium)
            {
                m_ButtonText.SetText(string.Format(Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("ExchangeForPremium"), m_Cost));
            }
            else
            {
                m_ButtonText.SetTextTag("GoToStore");
            }

            m_PremiumCostText.SetText(m_Cost.ToString());

            InitAdvertOption();
        }

        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;

        if (menuEvent != 0)
        {
            switch ((MenuAction)menuEvent)
            {
                case MenuAction.eExit:
                {
                    Dismiss();
                    break;
                }

                case MenuAction.eConfirm:
                {
                    // Premium is checked again at press time, because the label was chosen when
                    // the cost last changed. Without enough premium the IAP menu starts and the
                    // popup stays open.
                    if (m_Cost <= Jet.Singleton<Economy>.Instance().Premium)
                    {
                        Jet.Singleton<Economy>.Instance().Premium -= m_Cost;

                        m_SpeedUpConfirmDelegate();
                        Dismiss();
                    }
                    else
                    {
                        MenuRoot.Instance().StartMenu("IAP");
                    }

                    // Clears the event so the same press is not handled again on the next frame.
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
                }

                case MenuAction.eAdvert:
                {
                    // Only starts the advert; the reward is picked up by the unclaimed-rewards
                    // check on a later Process call.
                    if (m_AdvertOptionEnabled)
                    {
                        Jet.Singleton<AdvertisingManager>.Instance().AttemptToShowAdvert();
                    }

                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Closes the popup by its layer name and clears the shared menu event so a pending press is
    /// not handled again.
    /// </summary>
    public void Dismiss()
    {
        MenuRoot.Instance().RemovePopup ("MenuLayerSpeedUpPopup");
        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
    }

    /// <summary>
    /// Returns -1 after EnterPage until a focused Process call gets past its early exits and
    /// computes a cost.
    /// </summary>
    public int GetCost()
    {
        return m_Cost;
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
}
