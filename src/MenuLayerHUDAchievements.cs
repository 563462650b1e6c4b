/*
 * Shows the achievements list in a virtual scroll panel and lets the player claim each one's
 * reward. Instance and Initialize set up the clipped scroll area and a particle system attached to
 * the SVG root. EnterPage sizes the panel from the achievement database and refreshes its rows.
 * While this layer has focus, Process reads the shared menu event and either returns to the HUD or
 * claims the achievement behind a visible row. A successful claim plays a star-tier effect and a
 * sound, then the rows are refreshed and an autosave is requested.
 */
using System.Collections.ObjectModel;
using Jet;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerHUDAchievements : MenuLayerYZMenu
{
    /// <summary>
    /// Turns visible row offsets into achievement indices in Process; its virtual size is reset
    /// from the achievement count on every EnterPage.
    /// </summary>
    private MenuScrollPanel m_ScrollPanel;

    /// <summary>
    /// Created in Initialize, placed under the SVG hierarchy root and registered with the live
    /// editor; each successful claim loads the bronze, silver or gold system into it.
    /// </summary>
    private SVGParticleSystem m_ParticleSystem;

    #region Menu Logic Methods

    public MenuLayerHUDAchievements() { }

    public override bool Instance()
    {
        var returnValue = base.Instance();
        // Enables clipping on the scroll area image so scrolled rows are cut to its box.
        GetSVGResource().FindImage("ScrollArea").SetClipBox(true, true);

        m_ScrollPanel = this.FindScrollPanel("Scroll_Null");

        return returnValue;
    }

    public override bool Initialize()
    {
        m_ParticleSystem = new SVGParticleSystem();
        GetSVGResource().GetHierarchy().GetRoot().AddChild(m_ParticleSystem);
        Singleton<LiveEditor>.Instance().RegisterObject(m_ParticleSystem, "Achievement 2D Particles", m_ParticleSystem.LiveEditorCallback);

        return base.Initialize();
    }

    public override void EnterPage()
    {
        base.EnterPage();

        AudioManager.Instance().PlaySFX("SFX_MenuSwipe");
        
        // The count is read again on every entry so the panel always has one virtual row per
        // current achievement before RefreshItems fills the visible options.
        m_ScrollPanel.SetVirtualSize(AchievementsDatabase.Instance().GetAchievements().Count);
        m_ScrollPanel.RefreshItems();
    }
    
    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if(!base.ExitPage(action))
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
        
        // Dont process if is not top of the layer stack
        if(!this.HasFocus())
        {
            return;
        }
        
        // Menu events are passed through MenuRoot's shared vars, and zero means no event is
        // pending.
        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if(menuEvent != 0)
        {
            var eOption = (MenuAction) menuEvent;
            switch(eOption)
            {
                case MenuAction.eExit:
                    Close();
                    break;
                    
                case MenuAction.eClaim0:
                case MenuAction.eClaim1:
                case MenuAction.eClaim2:
                case MenuAction.eClaim3:
                case MenuAction.eClaim4:
                    // Each claim event stands for a visible row, not an achievement: event 1512
                    // gives offset 2, which GetVirtualIndex turns into the index of the
                    // achievement shown in that row.
                    int optionOffset = menuEvent - (int) MenuAction.eClaim0;
                    int realIndex = m_ScrollPanel.GetVirtualIndex(optionOffset);
                    
                    ReadOnlyCollection<AchievementData> achievements = AchievementsDatabase.Instance().GetAchievements();
                    // An offset whose virtual index is past the end of the list is ignored, but
                    // the event is still reset below.
                    if(realIndex < achievements.Count)
                    {
                        MenuOptionAchievementItem achievement = m_ScrollPanel.GetMenuOptions<MenuOptionAchievementItem>()[optionOffset];
                        
                        // Claim returns the star tier earned, 1 for bronze up to 3 for gold. Zero
                        // or less skips the effect and sound, but the rows are still refreshed and
                        // a save is still requested.
                        int starType = achievements[realIndex].Claim();
                        if(starType > 0)
                        {
                            switch(starType)
                            {
                                case 1:
                                    m_ParticleSystem.LoadSystem("2DVFX/Achieve_Bronze");
                                    break;

                                case 2:
                                    m_ParticleSystem.LoadSystem("2DVFX/Achieve_Silver");
                                    break;

                                case 3:
                                    m_ParticleSystem.LoadSystem("2DVFX/Achieve_Gold");
                                    break;
                            }
                            
                            // Stars are stored zero-based, so tier 2 places the effect on that
                            // row's m_Stars[1].
                            m_ParticleSystem.SetPosition(achievement.m_Stars[starType - 1].GetWorldPosition());
                            m_ParticleSystem.Trigger();
                            
                            AudioManager.Instance().PlaySFX("SFX_PositiveSmall");
                        }
                        
                        m_ScrollPanel.RefreshItems();
                        // The refresh redraws the rows' claim state, and the autosave stores the
                        // claim.
                        GameWorld.GetInstance().RequestAutoSave();
                    }
                    break;

                default:
                    // Unhandled events return before the reset, so MenuEvent is left set.
                    return;
             }
            
            // Reset menu events
            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
        }
    }

    /// <summary>
    /// Button event codes. eClaim0 to eClaim4 must stay consecutive because Process subtracts
    /// eClaim0 to get the row offset.
    /// </summary>
    private enum MenuAction
    {
        eExit   = 1501,
        
        eClaim0 = 1510,
        eClaim1 = 1511,
        eClaim2 = 1512,
        eClaim3 = 1513,
        eClaim4 = 1514,
    }

    #endregion
    
    public void Close()
    {
        // Returns to the HUD by starting that menu through MenuRoot.
        MenuRoot.Instance().StartMenu("HUD", false);
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
}
