/*
 * Runs the settings screen: login controls, sound, music and analytics toggles, notification
 * switches, language, credits, terms and C4 mail entry. Instance caches the SVG elements once.
 * EnterPage fills in the version, user name, notification labels, flag and mail visibility, and
 * enables the debug menu's secret taps. ExitPage requests an autosave and disables those taps.
 * Each frame, Process syncs the login controls, handles and clears one posted menu event, then
 * redraws the sound, music and analytics toggles from their current state.
 */
using Jet.Menus;
using Jet.SVG;
using UnityEngine;

public class MenuLayerHUDSettings : MenuLayerYZMenu
{
    /// <summary>
    /// Codes posted by the screen's buttons. The notification buttons start a second block at 1310,
    /// and eIdle sits apart at 1399.
    /// </summary>
    private enum MenuAction
    {
        eExit = 1301,
        eFBlogin,
        eFBlogout,
        eSFX,
        eMusic,
        eCredits,
        eTermsAndConditions,
        eAnalytics,
        eBuild = 1310,
        eUpgrade,
        eCraft,
        eHarvest,
        eC4Login,
        eC4Register,
        eLanguageSelect,
        eIdle = 1399,
    }

    /// <summary>
    /// Login state seen on the last frame; Process compares it with FacebookManager each frame to
    /// spot a login or logout.
    /// </summary>
    private bool m_IsLoggedIn = false;

    private SVGEntity m_FBLogin = null;
    private SVGEntity m_FBLogout = null;
    private SVGText m_FBUsername = null;
    private SVGText m_VersionText = null;
    private SVGEntity m_MusicOn = null;
    private SVGEntity m_MusicOff = null;
    private SVGEntity m_SFXOn = null;
    private SVGEntity m_SFXOff = null;
    private SVGEntity m_AnalyticsOn = null;
    private SVGEntity m_AnalyticsOff = null;
    private SVGText m_BuildButton = null;
    private SVGText m_UpgradeButton = null;
    private SVGText m_CraftButton = null;
    private SVGText m_HarvestButton = null;
    private SVGText m_IdleButton = null;
    private SVGEntity m_C4Mail = null;
    private SVGImage m_Flag = null;
    /// <summary>
    /// While true and logged in, the name label is re-read every frame until FacebookManager
    /// reports a non-empty name.
    /// </summary>
    private bool m_RefreshUserName = true;

    public override bool Instance()
    {
        bool bOK = base.Instance();

        m_FBLogin = GetSVGResource().Find("FB_Login");
        m_FBLogout = GetSVGResource().Find("FB_Logout");
        m_FBUsername = GetSVGResource().FindText("Faceboook_UserName");
        m_VersionText = GetSVGResource().FindText("VAR:VersionNumber");
        m_MusicOn = GetSVGResource().Find("Music_On");
        m_MusicOff = GetSVGResource().Find("Music_Off");
        m_SFXOn = GetSVGResource().Find("SFX_On");
        m_SFXOff = GetSVGResource().Find("SFX_Off");
        m_BuildButton = GetSVGResource().FindText("Build_Text");
        m_UpgradeButton = GetSVGResource().FindText("Upgrade_Text");
        m_CraftButton = GetSVGResource().FindText("Craft_Text");
        m_HarvestButton = GetSVGResource().FindText("Harvest_Text");
        m_IdleButton = GetSVGResource().FindText("Idle_Text");
        m_AnalyticsOn = GetSVGResource().FindText("AnalyticsOn");
        m_AnalyticsOff = GetSVGResource().FindText("AnalyticsOff");
        m_C4Mail = GetSVGResource().Find("C4Mail");
        m_Flag = GetSVGResource().FindImage("Flag");
        return bOK;
    }


    public override void EnterPage()
    {
        base.EnterPage();
        AudioManager.Instance().PlaySFX("SFX_MenuSwipe");
        m_VersionText.SetText("Version:" + BuildVersionMarker.BUILD_VERSION + " - " + BuildVersionMarker.BUILD_TIME);
        // Seeding the last-seen state here means Process reacts only to logins or logouts after
        // entry.
        m_IsLoggedIn = FacebookManager.Instance().IsLoggedIn();
        if(m_IsLoggedIn)
        {
            m_FBUsername.SetText(FacebookManager.Instance().GetUsername());
        }
        UpdateNotificationButtons();
        // The mail element is visible only while PlayerProfile reports the C4 login as available.
        m_C4Mail.SetVisible (PlayerProfile.Instance ().IsC4LoginAvailable ());

        m_Flag.SetTexture(PlayerProfile.Instance().GetLanguageFlag(), false, new Vector2(0, 0));
        // Secret taps are allowed only while this screen is open; ExitPage switches them off
        // again.
        Jet.DebugMenu.Instance().AllowSecretTaps(true);
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }
        // An autosave is requested on every successful exit from the screen.
        GameWorld.GetInstance().RequestAutoSave();
        Jet.DebugMenu.Instance().AllowSecretTaps(false);
        return true;
    }

    public override void Process()
    {
        base.Process();

        if (!HasFocus())
        {
            return;
        }

        // With FB_ENABLED off, the login, logout and name elements are hidden.
        if(GameConfig.FB_ENABLED)
        {
            m_FBLogin.SetVisible(!FacebookManager.Instance().IsLoggedIn());
            m_FBLogout.SetVisible(FacebookManager.Instance().IsLoggedIn());
            m_FBUsername.SetVisible(FacebookManager.Instance().IsLoggedIn());
        }
        else
        {
            m_FBLogin.SetVisible(false);
            m_FBLogout.SetVisible(false);
            m_FBUsername.SetVisible(false);
        }


        bool bLoggedIn = FacebookManager.Instance().IsLoggedIn();
        // On a login or logout the name label is reset and m_RefreshUserName is set, so the block
        // below keeps retrying until a name arrives.
        if(m_IsLoggedIn != bLoggedIn)
        {
            m_IsLoggedIn = bLoggedIn;
            m_FBUsername.SetText(FacebookManager.Instance().GetUsername());
            m_FBUsername.SetVisible(m_IsLoggedIn);
            m_RefreshUserName = true;
        }

        if (m_IsLoggedIn && m_RefreshUserName)
        {
            m_FBUsername.SetText(FacebookManager.Instance().GetUsername());
            m_FBUsername.SetVisible( m_IsLoggedIn );
            // The retry stops only once GetUsername returns a non-empty name.
            if(FacebookManager.Instance().GetUsername() != string.Empty)
            {
                m_RefreshUserName = false;
            }

        }

        // Handle Menu interactions
        // ------------------------
        int nAction = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (nAction != 0)
        {
            var action = (MenuAction)nAction;
            switch (action)
            {
                case MenuAction.eExit:
                {
                    Close();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                }
                break;

                case MenuAction.eFBlogin:
                {
                    FacebookManager.Instance().Login();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;

                    // The analytics event is recorded right after Login is called, whatever the
                    // login's outcome.
                    AnalyticsEvent evt = new AnalyticsEvent("options");
                    evt.SetParameter("action", "FaceBook");
                    evt.SetParameter("option", "LogIn");
                    Analytics.Instance().RecordEvent(evt);
                }
                break;

                case MenuAction.eFBlogout:
                {
                    FacebookManager.Instance().Logout();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    
                    AnalyticsEvent evt = new AnalyticsEvent("options");
                    evt.SetParameter("action", "FaceBook");
                    evt.SetParameter("option", "LogOut");
                    Analytics.Instance().RecordEvent(evt);
                }
                break;

                case MenuAction.eSFX:
                {
                    // The recorded option is the state after the toggle, so unmuting sound effects
                    // logs "ON" and muting logs "OFF".
                    AudioManager.Instance().MuteSFX(!AudioManager.Instance().IsSFXMuted());
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    
                    AnalyticsEvent evt = new AnalyticsEvent("options");
                    evt.SetParameter("action", "SFX");
                    evt.SetParameter("option", !AudioManager.Instance().IsSFXMuted() ? "ON" : "OFF");
                    Analytics.Instance().RecordEvent(evt);
                }
                break;

                case MenuAction.eMusic:
                {
                    AudioManager.Instance().MuteMusic(!AudioManager.Instance().IsMusicMuted());
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    
                    AnalyticsEvent evt = new AnalyticsEvent("options");
                    evt.SetParameter("action", "MUSIC");
                    // As with sound effects, the logged value reflects the music state after
                    // toggling.
                    evt.SetParameter("option", !AudioManager.Instance().IsMusicMuted() ? "ON" : "OFF");
                    Analytics.Instance().RecordEvent(evt);
                }
                break;

                case MenuAction.eCredits:
                {
                    MenuRoot.Instance().StartMenu("Credits", false);
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                }
                break;

                case MenuAction.eTermsAndConditions:
                {
                    // The terms address comes from the settings database and is handed to
                    // Application.OpenURL.
                    Application.OpenURL(SettingsDatabase.Instance().GetStringSetting("EXTERNAL_TERMS_AND_CONDITIONS"));
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                }
                break;

                case MenuAction.eAnalytics:
                {
                    // Only the profile flag is flipped here; the on and off icons are redrawn at
                    // the end of Process.
                    PlayerProfile.Instance().SetAnalyticsEnabled(!PlayerProfile.Instance().GetAnalyticsEnabled());
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                }
                break;

                case MenuAction.eIdle:
                case MenuAction.eBuild:
                case MenuAction.eUpgrade:
                case MenuAction.eCraft:
                case MenuAction.eHarvest:
                {
                    // Every notification button toggles all five categories together, using the
                    // inverse of the build category as the new state. Example: with build
                    // notifications on, tapping the idle button turns build, upgrade, craft,
                    // harvest and reminder all off.
                    bool bNewState = !PlayerProfile.Instance().GameNotifications.IsCategoryEnabled(GameNotifications.Category.eBuild);

                    PlayerProfile.Instance().GameNotifications.SetCategoryEnabled(GameNotifications.Category.eBuild, bNewState);
                    PlayerProfile.Instance().GameNotifications.SetCategoryEnabled(GameNotifications.Category.eUpgrade, bNewState);
                    PlayerProfile.Instance().GameNotifications.SetCategoryEnabled(GameNotifications.Category.eCraft, bNewState);
                    PlayerProfile.Instance().GameNotifications.SetCategoryEnabled(GameNotifications.Category.eHarvest, bNewState);
                    PlayerProfile.Instance().GameNotifications.SetCategoryEnabled(GameNotifications.Category.eReminder, bNewState);

                    UpdateNotificationButtons();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                }
                break;

                case MenuAction.eC4Login:
                {
                    // Logon and registration are handed to Game; this screen only clears the
                    // event.
                    Game.Instance().C4MailLogon();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                }
                break;

                case MenuAction.eC4Register:
                {
                    Game.Instance().C4MailRegister();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                }
                break;

                case MenuAction.eLanguageSelect:
                {
                    // Records this menu so the language screen knows where to return.
                    MenuLayerLanguageSelect.SetPreviousMenu(MenuRoot.Instance().GetCurrentMenuName());
                    MenuRoot.Instance().StartMenu("LanguageSelect", false);
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                }
                break;

            }
        }

        // Refresh music and sfx states.
        m_MusicOn.SetVisible(!AudioManager.Instance().IsMusicMuted());
        // Redrawn after event handling so a toggle made this frame already shows; each on and off
        // pair is kept opposite.
        m_MusicOff.SetVisible(AudioManager.Instance().IsMusicMuted());
        m_SFXOn.SetVisible(!AudioManager.Instance().IsSFXMuted() );
        m_SFXOff.SetVisible(AudioManager.Instance().IsSFXMuted() );
        m_AnalyticsOn.SetVisible(PlayerProfile.Instance().GetAnalyticsEnabled());
        m_AnalyticsOff.SetVisible(!PlayerProfile.Instance().GetAnalyticsEnabled());
    }

    /// <summary>
    /// Sets each label to "On" or "Off" from its category; the idle label follows the reminder
    /// category.
    /// </summary>
    public void UpdateNotificationButtons()
    {
        m_BuildButton.SetTextTag(!PlayerProfile.Instance().GameNotifications.IsCategoryEnabled(GameNotifications.Category.eBuild) ? "Off" : "On");
        m_UpgradeButton.SetTextTag(!PlayerProfile.Instance().GameNotifications.IsCategoryEnabled(GameNotifications.Category.eUpgrade) ? "Off" : "On");
        m_CraftButton.SetTextTag(!PlayerProfile.Instance().GameNotifications.IsCategoryEnabled(GameNotifications.Category.eCraft) ? "Off" : "On");
        m_HarvestButton.SetTextTag(!PlayerProfile.Instance().GameNotifications.IsCategoryEnabled(GameNotifications.Category.eHarvest) ? "Off" : "On");
        m_IdleButton.SetTextTag(!PlayerProfile.Instance().GameNotifications.IsCategoryEnabled(GameNotifications.Category.eReminder) ? "Off" : "On");
    }

    /// <summary>
    /// Always returns to the HUD, whichever menu opened the settings.
    /// </summary>
    public void Close()
    {
        MenuRoot.Instance().StartMenu("HUD", false);
    }
}
