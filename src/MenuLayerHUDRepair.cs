/*
 * Shows a repair prompt for one building, with the time a full repair takes, available against
 * needed workers, and a start button. ShowMenu stores the building and the menu to return to in
 * static fields before opening "Repair". EnterPage falls back to the selected building and
 * ExitPage clears it. Process recomputes the values every frame, closes to the HUD once the
 * building is gone or fully healthy, and starts the repair only when enough workers are free.
 */
using Jet.Menus;
using Jet.SVG;
using UnityEngine;

public class MenuLayerHUDRepair : MenuLayerYZMenu
{
    private enum MenuAction
    {
        eExit = 901,
        eStartRepair
    }

    /// <summary>
    /// Name of the menu that was open when ShowMenu ran; both exit and a started repair return
    /// there.
    /// </summary>
    private static string m_PreviousMenu = string.Empty;
    /// <summary>
    /// Static so ShowMenu can set it before the layer is entered; ExitPage resets it to null.
    /// </summary>
    private static Building s_Building = null;

    private int m_TimeNeeded = 0;
    private int m_PeopleNeeded = 1;
    private bool m_EnoughPeople = false;

    private SVGText m_TimeCost = null;
    private SVGText m_PeopleCount = null;
    private SVGEntity m_RepairButton = null;
    private SVGText m_Label = null;

    public override bool Instance()
    {
        bool bOK = base.Instance();

        m_TimeCost = GetSVGResource().FindText("Time");
        m_PeopleCount = GetSVGResource().FindText("PeopleCount");
        m_RepairButton = GetSVGResource().Find("RepairButton");
        m_Label = GetSVGResource().FindText("Label");

        return bOK;
    }

    public static void ShowMenu(Building building)
    {
        m_PreviousMenu = MenuRoot.Instance().GetCurrentMenuName();
        s_Building = building;
        MenuRoot.Instance().StartMenu("Repair", false);
    }

    public override void EnterPage()
    {
        base.EnterPage();
        if(s_Building == null)
        {
            // If no building was set through ShowMenu, the building currently selected in the
            // world is used.
            s_Building = GameWorld.GetInstance().GetSelectedBuilding();
        }
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }
        s_Building = null;
        return true;
    }

    public override bool Animate()
    {
        return base.Animate();
    }

    private void Refresh()
    {
        m_TimeNeeded = s_Building.GetSecondsRequiredForFullRepair();
        m_PeopleNeeded = s_Building.GetNumPeopleRequiredForRepair();
        m_TimeCost.SetNumber(m_TimeNeeded, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
        int iPeopleCount = GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount();
        // Example: 2 needed with 3 available shows "3/2" and a full-opacity button. 3 needed with
        // 2 available shows "2/3", dims the button to 0.4 and switches the label.
        m_EnoughPeople = m_PeopleNeeded <= iPeopleCount;
        m_RepairButton.SetOpacity(m_EnoughPeople ? 1.0f : 0.4f);

        m_PeopleCount.SetText(iPeopleCount + "/" + m_PeopleNeeded);

        if(m_EnoughPeople)
        {
            m_Label.SetTextTag("StartRepair");
        }
        else
        {
            m_Label.SetTextTag("NoPeopleAvailable");
        }
    }

    public override void Process()
    {
        base.Process();
        if (!HasFocus())
        {
            return;
        }

        // A cleared building or one back at full health closes the screen to the HUD, not to the
        // previous menu.
        if(s_Building == null || s_Building.GetHealthPercent() >= 1.0f)
        {
            Close();
            return;
        }

        // Refresh the needed values.
        Refresh();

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
                    MenuRoot.Instance().StartMenu(m_PreviousMenu, false);
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                }
                break;

                case MenuAction.eStartRepair:
                {
                    // The event is cleared either way, so a tap without enough workers does not
                    // start the repair later on its own.
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    if(m_EnoughPeople)
                    {
                        MenuRoot.Instance().StartMenu(m_PreviousMenu, false); // Close this screen.
                        s_Building.StartRepair();
                    }



                }
                break;

            }
        }
    }

    /// <summary>
    /// Always goes to the HUD, whereas eExit returns to the menu saved by ShowMenu.
    /// </summary>
    public void Close()
    {
        MenuRoot.Instance().StartMenu("HUD", false);
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
}
