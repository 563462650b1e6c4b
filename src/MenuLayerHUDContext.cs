/*
 * Shows a floating context menu of up to five option buttons over the building selected in the
 * game world, placed at that building's screen position each frame. Process runs an open and close
 * cycle on sub-animation player 0: it opens when a building is selected and the previous sequence
 * has finished, closes when the selection clears or a button is used, and may instead fire a
 * building's single auto-open button at once. While open it rewrites the building name when the
 * building, its level or its build state changes, refills the buttons every frame, reads clicks as
 * menu events 301 to 305, and fades the root by popup state.
 */
using UnityEngine;
using System;
using Jet;
using Jet.SVG;
using Jet.Menus;
using Jet.Tutorials;
using Jet.Shops;
using System.Collections.Generic;

public class MenuLayerHUDContext : MenuLayerHUDBase
{
    /// <summary>
    /// Wraps the SVG nodes Option{index}, Option{index}Image and Option{index}Label for one slot;
    /// the root is shown or hidden, the icon carries the texture and the enabled dimming.
    /// </summary>
    public class SVGContextButton
    {
        public SVGImage m_Root;
        private SVGImage m_Icon;
        public SVGText m_Label;

        private bool m_Enabled = true;

        public SVGContextButton(int index, SVGResource svgResource)
        {
            m_Root = svgResource.FindImage(string.Format("Option{0}", index));
            m_Icon = svgResource.FindImage(string.Format("Option{0}Image", index));
            m_Label = svgResource.FindText(string.Format("Option{0}Label", index));
        }

        public void SetIcon(string icon)
        {
            // An empty icon hides the whole slot, which is how unused slots are cleared.
            if (string.IsNullOrEmpty(icon))
            {
                m_Root.SetVisible(false);
            }
            else
            {
                m_Icon.SetTexture(icon);
                m_Root.SetVisible(true);
            }
        }

        public void SetEnabled(bool enabled)
        {
            m_Enabled = enabled;
            // Disabled shows as half opacity on the icon only; root and label keep theirs.
            m_Icon.SetOpacity(m_Enabled ? 1.0f : 0.5f);
        }

        public bool IsEnabled()
        {
            return m_Enabled;
        }

        public void SetLabel(string text)
        {
            m_Label.SetTextTag(text);
        }
    }

    /// <summary>
    /// Set when the open cycle starts and cleared by a close, an auto-trigger or a menu change;
    /// Process reads it with the sequence's Finished state to decide what to queue next.
    /// </summary>
    private bool m_Open = false;    
    private SVGEntity m_Root;

    /// <summary>
    /// Selection seen at the end of the previous Process call, used to notice a change of building
    /// while the menu is open.
    /// </summary>
    private Building m_SelectedBuilding = null;
    /// <summary>
    /// With m_LastRefreshedAtLevel and m_LastBuildState, records the building, level and build
    /// state the name label was last built from; a difference in any one rebuilds it. Clearing it,
    /// as OnLanguageSelect does, forces a rebuild on the next open frame.
    /// </summary>
    private Building m_LastRefreshedBuilding = null;
    private int m_LastRefreshedAtLevel = -1;
    private bool m_ShowBuildingName = true;
    private SVGText m_BuildingName;
    private SVGPanel m_BuildingNameBG;

    /// <summary>
    /// Building whose single auto-open button was already checked, so it is not fired again each
    /// time the cycle refreshes; cleared when the selection changes or becomes empty.
    /// </summary>
    private Building m_LastAutoContextBuilding = null;

    /// <summary>
    /// Last computed screen position; reused while no building has been refreshed, so the root
    /// stays where it was.
    /// </summary>
    private Vector2 m_SVGPostion = new Vector2();

    private SVGEntity m_OptionsOffsetNull;

    /// <summary>
    /// m_ContextButtons holds the selected building's current list; m_SvgContextButtons holds the
    /// five slots built in Instance.
    /// </summary>
    private List<ContextButton> m_ContextButtons = new List<ContextButton>();
    private List<SVGContextButton> m_SvgContextButtons = new List<SVGContextButton>();

    private Building.BuildState m_LastBuildState = Building.BuildState.eBuildState_Count;

    public MenuLayerHUDContext() 
    {
    }

    //
    // Public Methods
    //
    public override bool Instance()
    {
        bool result = base.Instance();

        m_Root = GetSVGResource().Find("ContextMenu_Root_NULL");
        m_BuildingName = GetSVGResource().FindText ("BuildingName");
        m_BuildingNameBG = GetSVGResource().Find("BuildingNameBG") as SVGPanel;

        m_BuildingName.SetVisible(m_ShowBuildingName);
        m_OptionsOffsetNull = GetSVGResource().Find("OptionsOffsetNull");

        // Five slots, Option0 to Option4, matching menu events 301 to 305 and the cases in
        // SetOptionsXOffset.
        int[] indexes = { 0, 1, 2, 3, 4 };
        for (int i = 0; i < indexes.Length; ++i)
        {
            m_SvgContextButtons.Add(new SVGContextButton(indexes[i], GetSVGResource()));
        }

        // A language change clears the refresh cache so the building name is looked up again.
        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnLanguageSelect), "langSel");

        return result;
    }

    public override void EnterPage()
    {
        // Do not show option buttons before open sequence is done   
        m_Root.SetOpacity(0f);

        base.EnterPage();
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {           
        if (!base.ExitPage(action))
            return false;

        // Returns false while a sequence on player 0 is still playing, so the page cannot leave
        // mid-animation.
        if (!GetSubAnimationPlayer(0).Finished())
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
        
        Building selectedBuilding = GameWorld.GetInstance().GetSelectedBuilding();

        if (selectedBuilding != null)
        {         
            bool updatedBuilding = false;
            bool refreshContextText = false;

            // Opens only once the previous sequence has finished; the Open sequence itself is
            // queued further down unless something cancels it.
            if (!m_Open && GetSubAnimationPlayer(0).Finished())
            {
                // closed -> open
                m_Root.SetVisible(true);
                refreshContextText = true;

                m_Open = true;
                updatedBuilding = true;                
            }
            else if (GetSubAnimationPlayer(0).Finished())
            {
                // Super fudgey big way to ensure we update the context buttons and options. Slow but we shouldn't be doing much
                // other than reacting to changes so its O.K but we could do better.
                if( m_SelectedBuilding != selectedBuilding )
                {
                    // A new selection while open clears the auto-trigger memory so the new
                    // building's sole button can fire.
                    m_SelectedBuilding = selectedBuilding;
                    m_LastAutoContextBuilding = null;
                    refreshContextText = true;
                    updatedBuilding = true;
                }

                // Clicks are read only while the menu is open and no sequence is playing.
                HandleMenuActions();
            }


            if (updatedBuilding)
            {
                List<ContextButton> contextButtons = selectedBuilding.GetContextButtons();

                // Auto-trigger needs the menu open, a building not already handled, exactly one
                // button flagged m_AutoOpenIfOnlyOption, and no menu change or Upgrade menu. The
                // button then runs as if clicked and logs the same analytics event as
                // HandleMenuActions.
                if (m_Open && selectedBuilding != m_LastAutoContextBuilding && 
                    contextButtons.Count == 1 && contextButtons[0].m_AutoOpenIfOnlyOption && 
                    !MenuRoot.Instance().IsChangingMenu() && MenuRoot.Instance().GetCurrentMenuName() != "Upgrade")
                {
                    m_LastAutoContextBuilding = selectedBuilding;
                    selectedBuilding.OnContextButton(contextButtons[0]);

                    AnalyticsEvent analyticsEvent = new AnalyticsEvent("uiInteraction");
                    analyticsEvent.SetParameter("UIAction"  , "ContextButton");
                    analyticsEvent.SetParameter("UILocation", selectedBuilding.GetDatabaseID());
                    analyticsEvent.SetParameter("UIType"    , "ContextButton");            
                    analyticsEvent.SetParameter("UIName"    , contextButtons[0].m_ID);
                    Analytics.Instance().RecordEvent(analyticsEvent);

                    // If the sequence is still under 1 percent of its length it is stopped and the
                    // root hidden; either way the Open sequence is not queued.
                    if (GetSubAnimationPlayer(0).GetNormalizedAnimFrame() < 0.01f)
                    {
                        GetSubAnimationPlayer(0).Stop();
                        m_Root.SetVisible(false);
                    }
                    m_Open = false;
                    refreshContextText = false;                  
                }
                else
                {
                    // Marking the building even without an auto-trigger stops a later refresh for
                    // it from firing one.
                    m_LastAutoContextBuilding = selectedBuilding;
                }
            }
            

            if (refreshContextText)
            {
                // While menus are changing or Upgrade is current, the open is abandoned and m_Open
                // returns to false, so a later finished frame tries to open again.
                if (MenuRoot.Instance().IsChangingMenu() || MenuRoot.Instance().GetCurrentMenuName() == "Upgrade")
                {
                    m_Open = false;
                    refreshContextText = false;
                }
            }


            if (refreshContextText)
            {                
                // The Y offset comes from the building; X is set per button count in
                // SetOptionsXOffset.
                GetSubAnimationPlayer(0).QueueSequence("Open", 0, 1, false);         
                m_OptionsOffsetNull.SetPositionY(selectedBuilding.GetContextMenuYOffset());
            }
            
     
        }
        else if (m_Open && GetSubAnimationPlayer(0).Finished())
        {
            m_LastAutoContextBuilding = null;
            m_Open = false;
            GetSubAnimationPlayer(0).QueueSequence("Close", 0, 1, false);
        }
        else if (!m_Open && GetSubAnimationPlayer(0).Finished())
        {
            m_Root.SetVisible(false);
            m_LastAutoContextBuilding = null;
        }

        // Stored every frame, so the change check above compares against the previous frame's
        // selection.
        m_SelectedBuilding = selectedBuilding;

        if (m_Open && m_SelectedBuilding != null)
        {

            if (m_LastRefreshedBuilding != m_SelectedBuilding 
                || (m_LastRefreshedBuilding != null && m_LastRefreshedAtLevel !=  m_SelectedBuilding.GetLevel()) 
                || m_LastBuildState != m_SelectedBuilding.GetBuildState() )
            {
                string buildingName = DictionaryManager.Instance().GetDictionary().GetPhrase(selectedBuilding.GetNameTag());
                // Falls back to the raw name tag when the dictionary gives no phrase for it.
                if (buildingName == null || buildingName == string.Empty)
                {
                    buildingName = selectedBuilding.GetNameTag();
                }

                if(m_ShowBuildingName)
                {
                    m_BuildingName.SetText(buildingName);
                }                
                
                // The background is resized even when the name label is hidden.
                RefreshBG(m_BuildingName, m_BuildingNameBG);

                m_LastBuildState = m_SelectedBuilding.GetBuildState();
                m_LastRefreshedBuilding = m_SelectedBuilding;
                m_LastRefreshedAtLevel = m_SelectedBuilding.GetLevel();
            }

            // Buttons are re-read and applied every open frame, so enabled state, icons and labels
            // follow the building without a separate change check.
            List<ContextButton> contextButtons = selectedBuilding.GetContextButtons();
            SetContextButtons(contextButtons);
        }

        float currentOpacity = m_Root.GetOpacity();

        // A popup fades the root out at 3.5 per second; when open with no popup it fades in at 3
        // per second, from 0 to 1 in about a third of a second. Closed with no popup, the opacity
        // stays where it is.
        if (MenuRoot.Instance().IsPopupShown())
        {            
            currentOpacity -= Time.deltaTime * 3.5f;
        }
        else if (m_Open)
        {            
            currentOpacity += Time.deltaTime * 3f;
        }

        currentOpacity = Mathf.Clamp(currentOpacity, 0f, 1f);
        
        m_Root.SetOpacity(currentOpacity);
    }

    // Calculate the background size for the hub and harvest item labels. 
    private static void RefreshBG(SVGText label, SVGPanel bg)
    {
        MenuLayerHUDProgressIndicators.HarvestItem.RefreshBG(label, bg);
    }


    /// <summary>
    /// Centres the row in 92.5-unit steps by button count: zero or one at 185, three at 0, five at
    /// -185. Other counts leave the position unchanged.
    /// </summary>
    private void SetOptionsXOffset()
    {
        switch (m_ContextButtons.Count)
        {

            case 0: { m_OptionsOffsetNull.SetPositionX(185.0f); break; }
            case 1: { m_OptionsOffsetNull.SetPositionX(185.0f); break; }
            case 2: { m_OptionsOffsetNull.SetPositionX(92.5f); break; }
            case 3: { m_OptionsOffsetNull.SetPositionX(0); break; }
            case 4: { m_OptionsOffsetNull.SetPositionX(-92.5f); break; }
            case 5: { m_OptionsOffsetNull.SetPositionX(-185.0f); break; }

        }

    }

    /// <summary>
    /// Runs after Process, projecting the last refreshed building's position with the current
    /// camera; while that cache is cleared the previous position is reused.
    /// </summary>
    public override void LateProcess()
    {
        base.LateProcess();

        if (m_LastRefreshedBuilding != null)
        {
            Camera camera = CameraController.GetInstance().GetCamera();
            m_SVGPostion = WorldSpaceToSVGSpace(m_LastRefreshedBuilding.transform.position, camera);
        }

        m_Root.SetPosition(m_SVGPostion);
    }

    private void HandleMenuActions()
    {
        int action = MenuRoot.Instance().GetMenuVars().MenuEvent;

        if (action != 0)
        {         
            // Slot clicks arrive as 301 to 305, so 303 is slot 2. Events in that range are cleared
            // even when the slot has no button; others are left untouched.
            int index = action - 301;

            if (index >= 0 && index < m_SvgContextButtons.Count)
            {
                if (index < m_ContextButtons.Count)
                {
                    // A button that can't run on a damaged building asks the destroyed building
                    // for a repair instead, and the menu stays open.
                    if (!m_ContextButtons[index].m_CanPerformOnDamagedBuilding && m_SelectedBuilding.IsDestroyed())
                    {
                        m_SelectedBuilding.AttemptRepair();                        
                    }
                    else
                    {
                        m_SelectedBuilding.OnContextButton(m_ContextButtons[index]);

                        AnalyticsEvent analyticsEvent = new AnalyticsEvent("uiInteraction");
                        analyticsEvent.SetParameter("UIAction"  , "ContextButton");
                        analyticsEvent.SetParameter("UILocation", m_SelectedBuilding.GetDatabaseID());
                        analyticsEvent.SetParameter("UIType"    , "ContextButton");            
                        analyticsEvent.SetParameter("UIName"    , m_ContextButtons[index].m_ID);
                        Analytics.Instance().RecordEvent(analyticsEvent);

                        // Any other button runs, is logged and closes the menu, which then waits
                        // for the Close sequence before reading clicks again.
                        m_Open = false;
                        GetSubAnimationPlayer(0).QueueSequence("Close", 0, 1, false);
                    }
                }

                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
            }            
        }
    }

    /// <summary>
    /// Takes the building's list as given; slots past its count are cleared with an empty icon and
    /// label.
    /// </summary>
    private void SetContextButtons(List<ContextButton> contextButtons)
    {
        m_ContextButtons = contextButtons;
        SetOptionsXOffset();
        for (int i = 0; i < m_SvgContextButtons.Count; ++i)
        {
            if (i >= contextButtons.Count)
            {
                m_SvgContextButtons[i].SetIcon(string.Empty);
                m_SvgContextButtons[i].SetLabel(string.Empty);
            }
            else
            {
                // A slot is enabled when the button may run on a damaged building or the building
                // is not destroyed, and it isn't forced grey.
                m_SvgContextButtons[i].SetEnabled((contextButtons[i].m_CanPerformOnDamagedBuilding || !m_SelectedBuilding.IsDestroyed()) && !contextButtons[i].m_ForceShowGreyedOut);
                m_SvgContextButtons[i].SetIcon(contextButtons[i].m_Icon);
                // Without a title, the button ID is shown as the label.
                if (string.IsNullOrEmpty(contextButtons[i].m_Title))
                {
                    m_SvgContextButtons[i].SetLabel(contextButtons[i].m_ID);
                }
                else
                {
                    m_SvgContextButtons[i].SetLabel(contextButtons[i].m_Title);
                }
            }
        }
    }

    /// <summary>
    /// Matches on the button ID (the label shows its localised phrase) and returns the first
    /// matching button root, or null if none match.
    /// </summary>
    public SVGEntity FindContextButton(string title)
    {
        for (int i = 0; i < m_SvgContextButtons.Count; ++i)
        {
            if (i < m_ContextButtons.Count && m_ContextButtons[i].m_ID == title)
            {
                return m_SvgContextButtons[i].m_Root;
            }
        }
        return null;
    }

    public bool IsFullyOpen()
    {
        // True only while the menu is open and its sequence has finished playing.
        return (m_Open && GetSubAnimationPlayer(0).Finished());
    }

    private void OnLanguageSelect(object data)
    {
        m_LastRefreshedBuilding = null;
    }
}
