/*
 * Serves as a base menu layer that fades its Root node out while a popup is shown and back in once
 * none is, taking 0.25 seconds each way. Two timers, each reset while the other runs, measure how
 * long the current popup state has lasted and drive the opacity.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerYZMenu : MenuLayer
{
    protected SVGEntity m_Root = null;
    protected float m_PopupShownTime = 0.0f;
    protected float m_PopupHiddenTime = 0.0f;
    protected const float m_FadeOutAndInTime = 0.25f;

    protected bool m_PopupsModifyOpacity = true;

    public MenuLayerYZMenu()
    {
    }

    public override bool Instance()
    {
        bool status = base.Instance();
        m_Root = GetSVGResource().Find("Root");
        return status;
    }

    public override void EnterPage()
    {
        base.EnterPage();
        // Starting the hidden timer at the full fade time makes the menu fully opaque on the first
        // frame instead of fading in.
        m_PopupHiddenTime = m_FadeOutAndInTime;
    }

    public override bool ExitPage( eMenuAction action = eMenuAction.eAction_Select )
    {
        if( !base.ExitPage( action ) ) 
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

        // Fade our menu out, and back it if a popup is visible
        if (m_PopupsModifyOpacity)
        {
            // This runs before the focus check, so the fade also advances while this layer has no
            // focus.
            if (MenuRoot.Instance().IsPopupShown())
            {
                m_PopupShownTime += Time.deltaTime;
                m_Root.SetOpacity(1.0f - (m_PopupShownTime / m_FadeOutAndInTime));
                m_PopupHiddenTime = 0.0f;
            }
            else
            {
                m_PopupHiddenTime += Time.deltaTime;
                // Example: after a popup closes, frames of 0.1 s give opacities of 0.4, then 0.8,
                // then 1.2 clamped to 1.
                float opacity = (m_PopupHiddenTime / m_FadeOutAndInTime);
                if (opacity > 1.0f)
                {
                    opacity = 1.0f;
                }

                m_Root.SetOpacity(opacity);
                m_PopupShownTime = 0.0f;
            }
        }
        if (!HasFocus())
        {
            return;
        }

        CameraController.GetInstance().SetMenusHasTouch();
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
}
