/*
 * Shows the current user's Facebook messages in a virtual scroll panel whose five cards claim or
 * answer gifts. Instance registers for the "fbfetch" and "fbreciv" events, which show the loading
 * spinner and then reload the static message list, resize the scroll panel and stop the spinner.
 * EnterPage starts a fetch when logged in and otherwise loads the list at once; Process updates
 * the buttons each frame, fetches once after a login made while the page is open, and handles the
 * shared MenuEvent slot. The message list is static, so GetMessages returns the last loaded list
 * even while the page is closed.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;
using Jet.SVG;
using Jet.Menus;
using Jet.Easings;
using Jet.Animation;
using Jet.Managers;

//---------------------------------------------------------------------------------------------------------
// MenuLayerHUDInbox
//---------------------------------------------------------------------------------------------------------
public class MenuLayerHUDInbox : MenuLayerYZMenu
{

    /// <summary>
    /// The index of the sub-animation player that plays the spinner loop.
    /// </summary>
    enum AnimPlayer : int
    {
        eSpinner,
    }

    /// <summary>
    /// eClaim1 to eClaim5 (1220 to 1224) map to the five visible card slots, not to message
    /// indices.
    /// </summary>
    enum MenuAction : int
    {
        eExit = 1201,
        eFBLogin = 1210,
        eFBGift,
        eFBRequest,
        eFBInvite,
        eClaim1 = 1220,
        eClaim2,
        eClaim3,
        eClaim4,
        eClaim5

    };
    SVGEntity m_FBLogin;
    SVGEntity m_FBGift;
    SVGEntity m_FBRequest;
    SVGEntity m_FBInvite;
    SVGEntity m_NoMessages;
    SVGEntity m_NotLoggedIn;

    MenuScrollPanel m_ScrollPanel;

    /// <summary>
    /// Static and replaced, not filled in place, whenever OnRetrievedMessages runs.
    /// </summary>
    static List<FacebookMessage> m_Messages = new List<FacebookMessage>();
    List<MenuOptionInboxCard> m_InboxCards = new List<MenuOptionInboxCard>();

    SVGEntity m_LoadingSpinner;

    bool m_LoggedIn;

    // Create any items that are needed for this object before we a are fully instanced.
    public override bool Instance()
    {
        bool ret = base.Instance();

        GetSVGResource().Find("ScrollArea").SetClipBox(true, true);

        m_FBLogin = GetSVGResource().Find("FB_Login");
        m_FBGift = GetSVGResource().Find("FB_Gift");
        m_FBRequest = GetSVGResource().Find("FB_Request");
        m_FBInvite = GetSVGResource().Find("FB_Invite");

        m_ScrollPanel = FindScrollPanel("Scroll_Null");
        // The cards come from the scroll panel, which draws the messages once its virtual size is
        // set.
        m_InboxCards = m_ScrollPanel.GetMenuOptions<MenuOptionInboxCard>();

        m_LoadingSpinner = GetSVGResource().Find("Loading_Spinner");

        m_NoMessages = GetSVGResource().Find("FBNoMessages");
        m_NotLoggedIn = GetSVGResource().Find("FBNotLoggedIn");

        // The handlers are registered once in Instance, and the spinner and list follow these
        // events.
        EventManager.Instance().RegisterForEvent(OnFetchingMessages, "fbfetch");
        EventManager.Instance().RegisterForEvent(OnRetrievedMessages, "fbreciv");

        return ret;
    }

    //---------------------------------------------------------------------------------------------------------
    public override void EnterPage()
    {
        base.EnterPage();

        AudioManager.Instance().PlaySFX("SFX_MenuSwipe", 1f, false);

        //Reset
        m_ScrollPanel.SetVirtualSize(0);

        m_LoadingSpinner.SetVisible(false);

        // Remembers the login state at entry so Process can detect a login made while the page is
        // open.
        m_LoggedIn = FacebookManager.Instance().IsLoggedIn();
        if (m_LoggedIn == true)
        {
            FacebookManager.Instance().FetchMessages(true);
        }
        else
        {
            // The argument is not read, so null only triggers a reload from FacebookManager.
            OnRetrievedMessages(null);
        }
    }

    //---------------------------------------------------------------------------------------------------------
    public override bool ExitPage(Jet.Menus.eMenuAction action = Jet.Menus.eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }

        return true;
    }

    //---------------------------------------------------------------------------------------------------------
    public override void Process()
    {
        base.Process();

        if (HasFocus() == false)
            return;

        // Disable options
        m_FBLogin.SetVisible(!FacebookManager.Instance().IsLoggedIn());
        // When logged out the three action buttons are dimmed, and their handlers below also check
        // the login before acting.
        m_FBGift.SetOpacity(FacebookManager.Instance().IsLoggedIn() ? 1 : 0.5f);
        m_FBRequest.SetOpacity(FacebookManager.Instance().IsLoggedIn() ? 1 : 0.5f);
        m_FBInvite.SetOpacity(FacebookManager.Instance().IsLoggedIn() ? 1 : 0.5f);

        // Fetches once after a login; updating m_LoggedIn stops the fetch from repeating.
        if (m_LoggedIn == false && FacebookManager.Instance().IsLoggedIn() == true)
        {
            FacebookManager.Instance().FetchMessages(false);
            m_LoggedIn = FacebookManager.Instance().IsLoggedIn();
        }

        // Disable features
        if (GameConfig.FB_ENABLED == false)
        {
            m_FBLogin.SetVisible(false);
            m_FBGift.SetVisible(false);
            m_FBRequest.SetVisible(false);
            m_FBInvite.SetVisible(false);
        }

        // Empty messages
        if (m_Messages.Count > 0)
        {
            m_NoMessages.SetVisible(false);
            m_NotLoggedIn.SetVisible(false);
        }
        else
        {
            // With no messages, the not-logged-in notice is also shown when there is no login.
            m_NoMessages.SetVisible(true);
            m_NotLoggedIn.SetVisible(!FacebookManager.Instance().IsLoggedIn());
        }

        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        
        if (menuEvent != 0)
        {
            MenuAction mainMenuAction = (MenuAction)menuEvent;

            switch (mainMenuAction)
            {
                case MenuAction.eFBLogin:
                {
                    FacebookManager.Instance().Login();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
                }
                case MenuAction.eFBGift:
                {
                    if (FacebookManager.Instance().IsLoggedIn())
                        FacebookManager.Instance().Gift();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
                }
                case MenuAction.eFBRequest:
                {
                    if (FacebookManager.Instance().IsLoggedIn())
                        FacebookManager.Instance().Request();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
                }
                case MenuAction.eFBInvite:
                {
                    if (FacebookManager.Instance().IsLoggedIn())
                        FacebookManager.Instance().Invite();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
                }
                case MenuAction.eClaim1:
                case MenuAction.eClaim2:
                case MenuAction.eClaim3:
                case MenuAction.eClaim4:
                case MenuAction.eClaim5:
                {
                    // Update data
                    int selectedIndex = menuEvent - (int)MenuAction.eClaim1;
                    int virtualSelectedIndex = m_ScrollPanel.GetVirtualIndex(selectedIndex);

                    FacebookMessage message = m_Messages[virtualSelectedIndex];

                    bool hasMessage = message.HasMessageData();
                    bool claimedGift = message.ClaimGift();
                    bool sentGift = message.SendGift();

                    if (claimedGift || sentGift || !hasMessage)
                    {
                        m_Messages.RemoveAt(virtualSelectedIndex);
                    }

                    OnRetrievedMessages(null);
                    EventManager.Instance().TriggerEvent("fbremv", null);

                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
                }
                case MenuAction.eExit:
                {
                    Close();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
                }
            }
        }
    }

    //---------------------------------------------------------------------------------------------------------
    public void Close()
    {
        MenuRoot.Instance().StartMenu("HUD", false);
    }

    //---------------------------------------------------------------------------------------------------------
    public void OnFetchingMessages(object data)
    {
        // A loop count of -1 is passed so the spinner keeps playing until OnRetrievedMessages
        // stops it.
        m_LoadingSpinner.SetVisible(true);
        GetSubAnimationPlayer( (int)AnimPlayer.eSpinner ).PlaySequence("Loading_Loop", -1);
    }

    //---------------------------------------------------------------------------------------------------------
    public void OnRetrievedMessages(object data)
    {
        // Replaces the static list with the manager's current list, then sizes and refreshes the
        // scroll panel to match its count.
        m_Messages = FacebookManager.Instance().GetMessagesForCurrentUser();
        m_ScrollPanel.SetVirtualSize(m_Messages.Count);
        m_ScrollPanel.RefreshItems();

        m_LoadingSpinner.SetVisible(false);
        GetSubAnimationPlayer((int)AnimPlayer.eSpinner).StopLooping();
    }

    //---------------------------------------------------------------------------------------------------------
    public static List<FacebookMessage> GetMessages()
    {
        return m_Messages;
    }
}
