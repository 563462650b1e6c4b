/*
 * Base layer for HUD pages that sets the SVG root's opacity every frame and, optionally, tells the
 * camera when a menu option is touched. Instance finds the root that Process later fades, and
 * EnterPage primes the fade-in timer. While the spotlight letterbox shows, opacity follows it.
 * Otherwise the HUD fades out over a quarter second while a popup is open and fades back in once
 * it closes.
 */
using Jet;
using Jet.Menus;
using Jet.Math2D;
using Jet.SVG;
using UnityEngine;

public class MenuLayerHUDBase : MenuLayer
{
    /// <summary>
    /// Used for both the popup fade-out and the fade-in: at 0.125 s into a fade-out, opacity is
    /// 0.5.
    /// </summary>
    private const float HUD_FADE_SECONDS = 0.25f;

    private SVGEntity m_Root;
    protected float m_AutoFadeProcessorTimer;
    protected float m_AutoFadeRendererTimer;
    protected bool m_AutoConsumeTouch = true;
    protected bool m_AutoFade = true;

    #region Menu Logic Methods

    public MenuLayerHUDBase() { }

    public override bool Instance()
    {
        bool returnValue = base.Instance();
        
        m_Root = this.GetSVGResource().Find("Root");

        return returnValue;
    }

    public override void EnterPage()
    {
        base.EnterPage();

        // Starting at the full fade length makes the next Process compute a ratio above 1, which
        // is clamped to full opacity, so the HUD shows at once on entry.
        m_AutoFadeRendererTimer = HUD_FADE_SECONDS;
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if(!base.ExitPage(action))
        {
            return false;
        }
        
        return true;
    }
    
    public override void Process()
    {
        base.Process();
        
        // When m_AutoConsumeTouch is cleared, focused options no longer tell the camera that the
        // menus hold the touch.
        if( m_AutoConsumeTouch && HasAMenuOptionGotFocus() )
        {
            //Pressed current option interupts the camera transitioner
            CameraController.GetInstance().SetMenusHasTouch();
        }
        
        if( MenuLayer2DSpotlight.GetInstance().IsLetterboxVisible() )
        {
            // The letterbox takes priority over the auto fade: opacity is the inverse of its
            // interpolation ratio, so the HUD is hidden when the letterbox is fully in.
            m_Root.SetOpacity(1.0f - MenuLayer2DSpotlight.GetInstance().GetLetterboxInterpRatio());
        }
        else if( m_AutoFade )
        {
            if( MenuRoot.Instance().IsPopupShown() )
            {
                m_AutoFadeProcessorTimer += UnityEngine.Time.deltaTime;
                // This fade-out is not clamped. Zeroing the fade-in timer makes a closed popup
                // bring the HUD back in from zero opacity.
                m_Root.SetOpacity(1.0f-(m_AutoFadeProcessorTimer/HUD_FADE_SECONDS));
                m_AutoFadeRendererTimer = 0;
            }
            else
            {
                m_AutoFadeRendererTimer += UnityEngine.Time.deltaTime;
                float value = m_AutoFadeRendererTimer / HUD_FADE_SECONDS;
                if (value > 1.0f)
                    value = 1.0f;
                
                m_Root.SetOpacity(value);
                m_AutoFadeProcessorTimer = 0;
            }
        }
    }

    #endregion

    protected void PlayTouchAudio()
    {
        AudioManager.Instance().PlaySFX("SFX_ButtonTouchDown");
        // The press sound is delayed 0.055 s so it follows the touch-down sound.
        AudioManager.Instance().PlayDelayedSX("SFX_ButtonPress", 0.055f);
    }
}
