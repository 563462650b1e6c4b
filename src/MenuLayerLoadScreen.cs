/*
 * Shows a loading screen whose root fades toward a target opacity each frame. Once that fade
 * settles and the logo is enabled, it steps through a numbered sequence of logo textures.
 * SetLoadScreen sets the target and reports whether it is already reached, and Process moves the
 * current value at separate in and out speeds, clamping at the target. While fully opaque it polls
 * the cloud database state for a status line that is held for two seconds. The spinner appears
 * only once IsFullyVisible holds, which also needs the logo on its last frame, and while the
 * target is above zero Process consumes input.
 */
using System;
using UnityEngine;
using Jet.SVG;
using Jet.Menus;

public class MenuLayerLoadScreen : MenuLayer
{
    /// <summary>
    /// Assigned in Initialize, so GetInstance returns null until that has run.
    /// </summary>
    private static MenuLayerLoadScreen s_Instance;

    SVGEntity m_LoadingRoot;
    SVGEntity m_LoadingSpinner;
    SVGImage m_EdenLogo;
    SVGText m_StatusText;

    /// <summary>
    /// Target opacity for the loading root, 1 when shown and 0 when hidden; changed only through
    /// SetLoadScreen.
    /// </summary>
    float m_DesiredAlpha = 1.0f;
    /// <summary>
    /// Opacity actually applied, stepped toward m_DesiredAlpha in Process; starting at 1 means the
    /// screen begins fully shown with no fade-in.
    /// </summary>
    float m_CurrentState = 1.0f;
    /// <summary>
    /// Units per second, so a full fade in from 0 to 1 takes 0.5 s and a full fade out takes 1 s.
    /// </summary>
    float m_FadeInSpeed = 2.0f;
    float m_FadeOutSpeed = 1.0f;

    bool m_LogoEnabled = false;
    /// <summary>
    /// Frames run from 1 to m_MaxLogoFrame; frame 1 is loaded in Initialize.
    /// </summary>
    int m_LogoFrame = 1;
    int m_MaxLogoFrame = 92;
    /// <summary>
    /// Grows by 0.5 per frame while fully visible, so the spinner reaches full opacity after two
    /// such frames.
    /// </summary>
    float m_SpinnerAlpha = 0.0f;
    /// <summary>
    /// Seconds per logo frame: 30 / 900 is about 0.033 s, roughly 30 frames a second.
    /// </summary>
    float m_LogoFrameRate = 30.0f / 900.0f;
    float m_LogoTimer = 0.0f;
    /// <summary>
    /// Seconds left before the status text may be replaced again; at or below zero the next Process
    /// polls the database state.
    /// </summary>
    float m_StatusTextTimer = 0.0f;

    public static MenuLayerLoadScreen GetInstance()
    {
        return s_Instance;
    }

    override public bool Instance()
    {
        return base.Instance();
    }

    override public bool Initialize()
    {
        s_Instance = this;

        m_LoadingRoot = GetSVGResource().Find("Loading_NULL");
        m_StatusText = GetSVGResource().FindText("StatusText");
        m_LoadingSpinner = GetSVGResource().Find("LoadingSpinner");
        m_LoadingSpinner.SetVisible(false);

        m_EdenLogo = GetSVGResource().FindImage("EdenLogo");
        m_EdenLogo.SetVisible(false);
        // Loads the first frame up front so the image already has a texture when the animation
        // starts replacing it.
        m_EdenLogo.SetTextureFromPath("SVG/PNG/AnimatedLogo/EdenLogo_01", false, Vector2.zero);

        // Applies the starting opacity before the first Process runs.
        m_LoadingRoot.SetOpacity(m_CurrentState);
        return (base.Initialize());
    }

    public override void EnterPage()
    {
        // Resetting the timer to zero makes the first focused Process poll the status right away.
        m_StatusText.SetText(string.Empty);
        m_StatusTextTimer = 0.0f;
        base.EnterPage();
    }

    override public bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (base.ExitPage(action) == false)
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

        if (HasFocus() == false)
            return;

        // Fades first; the logo only advances on frames where the fade has settled. Example:
        // target 1, current 0.9, deltaTime 0.1 gives 0.9 + 0.2 = 1.1, clamped to 1.
        if (m_CurrentState != m_DesiredAlpha)
        {
            if (m_CurrentState < m_DesiredAlpha)
            {
                m_CurrentState += Time.deltaTime * m_FadeInSpeed;
                if (m_CurrentState > m_DesiredAlpha)
                    m_CurrentState = m_DesiredAlpha;
            }
            else
            {
                m_CurrentState -= Time.deltaTime * m_FadeOutSpeed;
                if (m_CurrentState < m_DesiredAlpha)
                    m_CurrentState = m_DesiredAlpha;
            }
        }
        else
        {
            if (m_LogoEnabled && (m_DesiredAlpha > 0.0f) && (m_LogoFrame < m_MaxLogoFrame))
            {
                m_EdenLogo.SetVisible(true);

                m_LogoTimer += Time.deltaTime;
                // The timer is reset to zero rather than reduced by the interval, so leftover time
                // is dropped and at most one frame advances per Process.
                if (m_LogoTimer >= m_LogoFrameRate)
                {
                    m_LogoFrame += 1;
                    m_LogoTimer = 0.0f;

                    if (m_LogoFrame > m_MaxLogoFrame)
                        m_LogoFrame = m_MaxLogoFrame;

                    // Destroy previous texture to save ram
                    Texture prevTexture = m_EdenLogo.GetTextureMapping().m_TexturePageRef.m_Texture;
                    // The current frame's texture is destroyed before the next is loaded, so only
                    // one frame texture is held at a time.
                    UnityEngine.Object.Destroy(prevTexture);

                    // The "00" format pads to two digits: frame 5 loads "EdenLogo_05", frame 92
                    // loads "EdenLogo_92".
                    m_EdenLogo.SetTextureFromPath("SVG/PNG/AnimatedLogo/EdenLogo_" + m_LogoFrame.ToString("00"), false, Vector2.zero);
                }
            }
        }

        if (m_DesiredAlpha >= 1.0f)
        {
            // eIdle sets no timer, so idle is polled again every frame; states not listed leave
            // the text unchanged.
            if (m_StatusTextTimer <= 0.0f)
            {
                switch (Jet.Singleton<CloudDatabaseManager>.Instance().GetCurrentState())
                {
                    case CloudDatabaseManager.State.eIdle:
                        m_StatusText.SetText(string.Empty);
                        break;

                    case CloudDatabaseManager.State.eFetchConfig:
                        m_StatusText.SetTextTag("CheckingForUpdates");
                        m_StatusTextTimer = 2.0f;
                        break;

                    case CloudDatabaseManager.State.eFetchingDatbases:
                        m_StatusText.SetTextTag("DownloadingUpdates");
                        m_StatusTextTimer = 2.0f;
                        break;
                }
            }
        }

        if (m_StatusTextTimer > 0.0f) {
            m_StatusTextTimer -= Time.deltaTime;
        }

        // IsFullyVisible needs the logo on its last frame, so without EnableLogo the frame stays
        // at 1 and this block is never entered.
        if ((m_SpinnerAlpha < 1.0f) && IsFullyVisible())
        {
            m_SpinnerAlpha += 0.5f;
            m_LoadingSpinner.SetOpacity(m_SpinnerAlpha);
            m_LoadingSpinner.SetVisible(true);
        }

        if (m_LoadingRoot != null)
        {
            m_LoadingRoot.SetOpacity(m_CurrentState);
        }

        // Any nonzero target, including while fading in or out, swallows input for this frame.
        if (m_DesiredAlpha > 0.0f)
        {
            if (CameraController.GetInstance() != null)
        	CameraController.GetInstance().SetMenusHasTouch();
            
            if (InputManager.Instance() != null)
                InputManager.Instance().ConsumeInput();
        }
    }

    /// <summary>
    /// Returns true only if the current opacity already equals the new target. For example,
    /// SetLoadScreen(false) while at 1 returns false until Process has faded down to 0, so callers
    /// can poll it.
    /// </summary>
    public bool SetLoadScreen( bool visible )
    {
        if ( visible )
        {
            m_DesiredAlpha = 1.0f;
        }
        else
        {
            m_DesiredAlpha = 0.0f;
        }

        return ( m_DesiredAlpha == m_CurrentState );
    }

    public void EnableLogo(  )
    {
        m_LogoEnabled = true;
    }

    public bool IsFullyVisible()
    {
        return ( ( m_DesiredAlpha == 1.0f ) && ( m_DesiredAlpha == m_CurrentState ) && m_LogoFrame == m_MaxLogoFrame);
    }
    
    public bool IsFullyHidden()
    {
        // Unlike IsFullyVisible, this ignores the logo frame.
        return ( ( m_DesiredAlpha == 0.0f ) && ( m_DesiredAlpha == m_CurrentState ) );
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
}
