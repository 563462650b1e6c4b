/*
 * A base layer for HUD menus that slide out for the selected building. EnterPage records that
 * building and plays a swipe sound. Each Process fades the root out over 0.25 s while a popup is
 * shown and back in over 0.25 s afterwards, unless m_PopupsModifyOpacity is false. While focused
 * it switches to "HUD" when a popup is shown, no building was selected on entry, the selection has
 * changed, or the selected building is being dragged. CloseMenu cancels the selection only if it
 * is still the building the menu opened for.
 */
using UnityEngine;
using Jet;
using Jet.SVG;
using Jet.Menus;
public class MenuLayerSlideOutMenu : MenuLayerHUDBase
{
    protected Building m_InstigatingBuilding = null;
    protected SVGEntity m_Root;
    /// <summary>
    /// Seconds since a popup appeared or went away; each one is reset while the other counts, and
    /// together they drive the root opacity.
    /// </summary>
    protected float m_PopupShownTime = 0f;
    protected float m_PopupHiddenTime = 0f;
    /// <summary>
    /// Keeps the swipe sound to one play when ExitPage is called repeatedly before the base allows
    /// the exit.
    /// </summary>
    private bool m_ExitSFX = false;

    /// <summary>
    /// Subclasses can set this to false to keep the root opacity unchanged while popups show.
    /// </summary>
    protected bool m_PopupsModifyOpacity = true;


    public override bool Instance()
    {
        bool bReturnValue = base.Instance();

        m_Root = GetSVGResource().Find("Root");


        return (bReturnValue);
    }

    public override void EnterPage()
    {
        base.EnterPage();
        AudioManager.Instance().PlaySFX("SFX_MenuSwipe", 1.0f);
        m_ExitSFX = false;
        // Starting at 0.25 makes the computed opacity 1 on the first frame, so the menu appears
        // without a fade-in.
        m_PopupHiddenTime = 0.25f;
        m_InstigatingBuilding = GameWorld.GetInstance().GetSelectedBuilding();
    }

    override public bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!m_ExitSFX)
        {
            AudioManager.Instance().PlaySFX("SFX_MenuSwipe", 1.0f);
        }

        m_ExitSFX = true;

        if (base.ExitPage(action) == false)
            return (false);


        return (true);
    }

    override public void Process()
    {
        base.Process();

        if (m_PopupsModifyOpacity)
        {
            if (MenuRoot.Instance().IsPopupShown(null))
            {
                m_PopupShownTime += Time.deltaTime;
                // Example: 0.1 s after a popup appears the opacity is 1 - 0.1 / 0.25 = 0.6.
                m_Root.SetOpacity(1f - (m_PopupShownTime / 0.25f));
                m_PopupHiddenTime = 0;
            }
            else
            {
                m_PopupHiddenTime += Time.deltaTime;
                // Example: 0.1 s after popups close the opacity is 0.4, and it is capped at 1 from
                // 0.25 s on.
                float opacity = m_PopupHiddenTime / 0.25f;
                if (opacity > 1)
                    opacity = 1f;

                m_Root.SetOpacity(opacity);
                m_PopupShownTime = 0;
            }
        }

        // NOTE: without this, our input will get processed many times based on the layers in position in the stack
        if (HasFocus() == false)
            return;

        Building currentBuilding = GameWorld.GetInstance().GetSelectedBuilding();
        // The menu closes if a popup is shown, no building was selected on entry, or a different
        // building is now selected.
        if (MenuRoot.Instance().IsPopupShown(null) || m_InstigatingBuilding == null ||
            m_InstigatingBuilding != currentBuilding)
        {
            CloseMenu("HUD");
        }

        if (currentBuilding != null)
        {
            if (currentBuilding.IsBeingDragged())
            {
                CloseMenu("HUD");
            }
        }
    }

    protected void CloseMenu(string nextMenu = "HUD")
    {
        // Only the building this menu opened for is deselected, so a newer selection is left
        // intact.
        if(m_InstigatingBuilding == GameWorld.GetInstance().GetSelectedBuilding())
        {
            GameWorld.GetInstance().CancelCurrentSelection();
        }
        MenuRoot.Instance().StartMenu(nextMenu, false);
    }
}
