/*
 * A popup announcing the current season. On entry it reads the season from WeatherManager and sets
 * that season's icon, intro text and perk text; a season outside the four cases leaves whatever
 * was set before. Process acts only while focused and closes the popup through Dismiss when menu
 * event 10000 arrives.
 */
using UnityEngine;
using Jet;
using Jet.SVG;
using Jet.Menus;

public class MenuLayerSeasonChangedPopup : MenuLayerMessageBox
{
    SVGText m_Message;
    SVGText m_Perk;
    SVGImage m_Icon;

    public override bool Instance()
    {
        bool bReturnValue = base.Instance(); 
        // Elements are looked up by their names in the SVG resource.
        m_Message = GetSVGResource().FindText("Var:Message");
        m_Perk = GetSVGResource().FindText("Var:Perk");
        m_Icon = GetSVGResource().FindImage("Icon");

        return (bReturnValue);
    }

    public override void EnterPage()
    {
        base.EnterPage();

        // The season is read on each entry, so the popup shows the season current at the moment it
        // opens.
        switch (Singleton<WeatherManager>.Instance().GetCurrentSeason())
        {
            case WeatherManager.Season.eSpring:
                m_Icon.SetTexture("SVG/PNG/SeasonIcon_Spring", false, Vector2.zero);
                m_Message.SetTextTag("NewSeasonSpringIntro");
                m_Perk.SetTextTag("NewSeasonSpringPerk");
                break;
            case WeatherManager.Season.eSummer:
                m_Icon.SetTexture("SVG/PNG/SeasonIcon_Summer", false, Vector2.zero);
                m_Message.SetTextTag("NewSeasonSummerIntro");
                m_Perk.SetTextTag("NewSeasonSummerPerk");
                break;
            case WeatherManager.Season.eAutumn:
                m_Icon.SetTexture("SVG/PNG/SeasonIcon_Autumn", false, Vector2.zero);
                m_Message.SetTextTag("NewSeasonAutumnIntro");
                m_Perk.SetTextTag("NewSeasonAutumnPerk");
                break;
            case WeatherManager.Season.eWinter:
                m_Icon.SetTexture("SVG/PNG/SeasonIcon_Winter", false, Vector2.zero);
                m_Message.SetTextTag("NewSeasonWinterIntro");
                m_Perk.SetTextTag("NewSeasonWinterPerk");
                break;
        }
    }

    override public bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if(base.ExitPage(action) == false)
            return (false);

        return (true);
    }

    override public bool Animate()
    {
        return base.Animate();
    }

    override public void Process()
    {
        base.Process();

        // NOTE: without this, our input will get processed many times based on the layers in position in the stack
        if(HasFocus() == false)
            return;

        // Called on every focused frame, before the menu event is checked.
        CameraController.GetInstance().SetMenusHasTouch();

        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if(menuEvent > 0)
        {
            switch(menuEvent)
            {
                // The raw value 10000 is the same value the other popups use for their exit event.
                case 10000:
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    Dismiss();
                    break;
            }
        }
    }

    /// <summary>
    /// Public so it can also be called directly; it clears MenuEvent as well, so a direct call also
    /// drops any pending event.
    /// </summary>
    public void Dismiss()
    {
        MenuRoot.Instance().RemovePopup("MenuLayerSeasonChangedPopup");
        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
}
