/*
 * Lets the player pick a language from a grid of icons and confirm the choice. Instance pairs each
 * language value with its SVG icon in a fixed order that must match the enum's event codes.
 * EnterPage places the selection ring on the profile's current language. Process stores a tapped
 * language in the profile at once, moves the ring, and shows the confirm button only once a
 * language is set. Confirm opens the menu recorded by SetPreviousMenu, and a successful exit
 * raises the "langSel" event.
 */
using System.Collections.Generic;
using Jet.SVG;
using UnityEngine;


public class MenuLayerLanguageSelect : Jet.Menus.MenuLayer
{
    #region Inner Classes

    /// <summary>
    /// The ten language codes are consecutive from eEnglish and follow the same order as
    /// m_LanguageIcons. For example, eGerman (1813) minus 1810 gives index 3, the German_Null icon.
    /// </summary>
    private enum MenuAction
    {
        eConfirm = 1801,
        eEnglish = 1810,
        eFrench = 1811,
        eItalian = 1812,
        eGerman = 1813,
        eSpanish = 1814,
        ePortugueuse = 1815,
        eBrazilian = 1816,
        eTurkish = 1817,
        eRussian = 1818,
        eArabic = 1819
    }

    private class LanguageIcon
    {
        public SVGEntity m_Icon;
        public PlayerProfile.Language m_Language = PlayerProfile.Language.eNotSet;

        public LanguageIcon(PlayerProfile.Language lang, SVGEntity icon)
        {
            this.m_Language = lang;
            this.m_Icon = icon;
        }
    }

    #endregion // Inner Classes
    
    private SVGEntity m_SelectionHighlight;
    private SVGEntity m_ConfirmButton;

    private List<LanguageIcon> m_LanguageIcons = new List<LanguageIcon>();
    /// <summary>
    /// Static, so the value set by SetPreviousMenu is shared by every instance and kept between
    /// visits. It defaults to "HUD".
    /// </summary>
    private static string m_PreviousMenu = "HUD";

    public override bool Instance()
    {
        bool resourceLoaded = base.Instance();

        m_SelectionHighlight = GetSVGResource().Find("SelectionRing");
        m_ConfirmButton = GetSVGResource().Find("Confirm_Null");
        m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eEnglish, GetSVGResource().Find("English_Null")));
        m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eFrench, GetSVGResource().Find("French_Null")));
        m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eItalian, GetSVGResource().Find("Italian_Null")));
        m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eGerman, GetSVGResource().Find("German_Null")));
        m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eSpanish, GetSVGResource().Find("Spanish_Null")));
        m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.ePortuguese, GetSVGResource().Find("Portuguese_Null")));
        m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eBrazilianPortuguese, GetSVGResource().Find("BrazilianPortuguese_Null")));
        m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eTurkish, GetSVGResource().Find("Turkish_Null")));
        m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eRussian, GetSVGResource().Find("Russian_Null")));
        m_LanguageIcons.Add(new LanguageIcon(PlayerProfile.Language.eArabic, GetSVGResource().Find("Arabic_Null")));

        return resourceLoaded;
    }

    public override void EnterPage()
    {
        base.EnterPage();

        // Show the highlight
        if(PlayerProfile.Instance().GetLanguage() == PlayerProfile.Language.eNotSet)
        {
            m_SelectionHighlight.SetVisible(false);
        }
        else
        {
            for(int langLoop = 0; langLoop < m_LanguageIcons.Count; ++langLoop)
            {
                if(m_LanguageIcons[langLoop].m_Language == PlayerProfile.Instance().GetLanguage())
                {
                    m_SelectionHighlight.SetVisible(true);
                    m_SelectionHighlight.SetPosition(m_LanguageIcons[langLoop].m_Icon.GetWorldPosition());
                    break;
                }
            }
        }
    }

    public override bool ExitPage(Jet.Menus.eMenuAction action = Jet.Menus.eMenuAction.eAction_Select)
    {
        bool exited = base.ExitPage(action);
        if (!exited)
        {
            return false;
        }

        // Raised only after the base class accepts the exit, so listeners hear of it once the page
        // is actually leaving.
        EventManager.Instance().TriggerEvent("langSel", null);
        return true;
    }

    public override void Process()
    {
        base.Process();

        if (!HasFocus())
        {
            return;
        }

        CameraController.GetInstance().SetMenusHasTouch();

        // Recomputed every focused frame, so the confirm button appears as soon as the first
        // language is tapped.
        m_ConfirmButton.SetVisible(PlayerProfile.Instance().GetLanguage() != PlayerProfile.Language.eNotSet);

        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (menuEvent != (int)MenuLayerGlobalNav.MenuAction.eAction_None)
        {
            MenuAction menuAction = (MenuAction)menuEvent;

            switch (menuAction)
            {
                case MenuAction.eEnglish:
                case MenuAction.eFrench:
                case MenuAction.eItalian:
                case MenuAction.eGerman:
                case MenuAction.eSpanish:
                case MenuAction.ePortugueuse:
                case MenuAction.eBrazilian:
                case MenuAction.eTurkish:
                case MenuAction.eRussian:
                case MenuAction.eArabic:
                    int index = menuEvent - (int)MenuAction.eEnglish;
                    // The profile language changes at tap time, before Confirm is pressed; Confirm
                    // itself only navigates.
                    PlayerProfile.Instance().SetLangauge(m_LanguageIcons[index].m_Language);
                    m_SelectionHighlight.SetPosition(m_LanguageIcons[index].m_Icon.GetWorldPosition());
                    m_SelectionHighlight.SetVisible(true);

                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuLayerGlobalNav.MenuAction.eAction_None;
                    break;

                case MenuAction.eConfirm:
                    MenuRoot.Instance().StartMenu(m_PreviousMenu, false);
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuLayerGlobalNav.MenuAction.eAction_None;
                    break;
            }
        }
    }

    /// <summary>
    /// Callers set this before opening the page so that Confirm returns to their menu.
    /// </summary>
    public static void SetPreviousMenu(string name)
    {
        m_PreviousMenu = name;
    }
}
