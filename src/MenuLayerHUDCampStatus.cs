/*
 * Shows a slide-out camp status page with two tabs. The camp tab shows the clamped well-being
 * percentage, a campfire image chosen by well-being level and a scrolling list of camp statistics.
 * The people tab lists every person and lets the player pick one for the camera to follow.
 * OpenMenu stores the wanted tab in a static before starting the menu; EnterPage empties both
 * scroll panels and arms a short timer, and Process applies the stored tab once that timer runs
 * out. Each frame Process also steers the camera and consumes tab, exit and row-click menu events.
 */
using UnityEngine;
using Jet.SVG;
using Jet.Menus;
using System.Collections.Generic;


public class MenuLayerHUDCampStatus : MenuLayerSlideOutMenu
{
    public enum Tab
    {
        eCamp       = 0,
        ePeople     = 1,
    }

    /// <summary>
    /// Values start at 1601, so eExit is 1601, ePeopleTab 1602 and eCampTab 1603; Process matches
    /// them against the shared menu event, and row clicks use a separate range starting at eExit +
    /// 9.
    /// </summary>
    private enum MenuAction
    {
        eExit = 1601,
        ePeopleTab,
        eCampTab,
    }

    /// <summary>
    /// Tab last shown; it is not reset on exit, so SetTab plays a switch animation only when the
    /// requested tab differs from the one shown at the previous opening.
    /// </summary>
    private Tab m_Tab = Tab.eCamp;

    private SVGText m_WellBeingNumber;
    private SVGImage m_WellBeingImage;

    private SVGEntity m_CampTabButton;
    private SVGEntity m_PeopleTabButton;

    // Camp Tab
    private SVGEntity m_CampStatsRoot;

    // People Tab
    private SVGEntity m_PeopleStatusRoot;
    private SVGEntity m_PeopleScrollRoot;
    private List<MenuOptionPeopleStatusRow.RowData> m_PeopleScrollData = new List<MenuOptionPeopleStatusRow.RowData>();
    private MenuScrollPanel m_PeopleScrollPanel;

    private SVGEntity m_StatsScrollRoot;
    private List<MenuOptionCampStatRow.RowData> m_StatsScrollData = new List<MenuOptionCampStatRow.RowData>(); 
    /// <summary>
    /// Stat keys in display order; each gives one row, titled from the phrase "StatName_" plus the
    /// key and valued from StatsManager.
    /// </summary>
    private List<string> m_StatsToDisplay = new List<string>();
    private MenuScrollPanel m_StatsScrollPanel;

    /// <summary>
    /// Static so OpenMenu can set it before the page enters; read by the delayed refresh in Process
    /// and set back to camp on exit.
    /// </summary>
    private static Tab s_DefaultTab = Tab.eCamp;

    // Follow character property
    private AICharacter m_FollowPerson = null;
    /// <summary>
    /// Seconds left before the first tab refresh after entering; zero or less means no refresh is
    /// pending.
    /// </summary>
    private float m_ForceRefresh = 0f;

    public override bool Instance()
    {
        bool result = base.Instance();
        // The order of these keys is the row order in the stats scroller.
        m_StatsToDisplay.Add("SeasonComplete");
        m_StatsToDisplay.Add("ItemHarvest");
        m_StatsToDisplay.Add("ScavengeHarvest");
        m_StatsToDisplay.Add("CraftComplete");
        m_StatsToDisplay.Add("ProductionCancelled");
        m_StatsToDisplay.Add("BuildingPurchased");
        m_StatsToDisplay.Add("UpgradeComplete");
        m_StatsToDisplay.Add("StartRepair");
        m_StatsToDisplay.Add("RepairComplete");
        m_StatsToDisplay.Add("QuestComplete");
        m_StatsToDisplay.Add("QuestCanceled");
        m_StatsToDisplay.Add("AchivementClaimed");
        m_StatsToDisplay.Add("PopulationIncrease");
        m_StatsToDisplay.Add("PopulationDecrease");
        m_StatsToDisplay.Add("ObstacleRemoved");
        m_StatsToDisplay.Add("SpaceCleared");
        m_StatsToDisplay.Add("WeatherEventComplete");


        m_CampTabButton = GetSVGResource().Find("CampTab");
        m_PeopleTabButton = GetSVGResource().Find("PeopleTab");

        m_CampStatsRoot = GetSVGResource().Find("CampStats_Root");
        m_PeopleStatusRoot = GetSVGResource().Find("People_Root");

        m_PeopleScrollPanel = FindScrollPanel("People_Scroll_NULL");        
        m_StatsScrollPanel = FindScrollPanel("Stats_Scroll_NULL");

        m_PeopleScrollRoot = GetSVGResource().Find("People_ScrollArea");
        m_StatsScrollRoot = GetSVGResource().Find("Stats_ScrollArea");
        m_WellBeingNumber = GetSVGResource().FindText("VAR_Wellbeing");
        m_WellBeingImage = GetSVGResource().FindImage("Fire_WellbeingImage");

        // On iPad-shaped screens the scroll areas are made taller by dividing their heights: a
        // 770-unit people area and a 690-unit stats area both become 1000 units. The right-hand
        // groups are scaled to 80 percent.
        if( MenuRoot.Instance().IsIPadAspect() )
        {
            Vector2 size = m_PeopleScrollRoot.GetSize();
            size.y = size.y/0.77f;
            m_PeopleScrollRoot.SetSize(size);

            size = m_StatsScrollRoot.GetSize();
            size.y = size.y/0.69f;
            m_StatsScrollRoot.SetSize(size);

            GetSVGResource().Find("Right:aligntop").SetScale(0.8f);
            GetSVGResource().Find("Right:alignbottom").SetScale(0.8f);
        }


        // Both scroll areas clip, so rows scrolled past their edges are not drawn.
        m_PeopleScrollRoot.SetClipBox(true, true); 
        m_StatsScrollRoot.SetClipBox(true, true); 
    
        return result;
    }


    /// <summary>
    /// Starting the menu by name leads to EnterPage, whose delayed refresh in Process then picks up
    /// defaultTab.
    /// </summary>
    public static void OpenMenu(Tab defaultTab)
    {
        s_DefaultTab = defaultTab;
        MenuRoot.Instance().StartMenu("CampStatus");
    }

    public override void EnterPage()
    {
        // The campfire becomes the instigating building and the world selection while the page is
        // open.
        m_InstigatingBuilding = CampFire.GetInstance();
        GameWorld.GetInstance().SelectBuilding(m_InstigatingBuilding);

        // Emptying and resetting both panels keeps rows from a previous opening out of view until
        // the delayed refresh refills the active tab.
        m_PeopleScrollPanel.SetVirtualSize(0);
        m_StatsScrollPanel.SetVirtualSize(0);
        m_PeopleScrollPanel.Reset();
        m_StatsScrollPanel.Reset();

        // Process counts this down with Time.deltaTime and calls SetTab with forceRefresh once it
        // reaches zero, about a tenth of a second after entering.
        m_ForceRefresh = 0.1f;

        base.EnterPage();
    }
       

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
            return false;  

        // Process turns auto-scroll off while following a person, so leaving the page turns it
        // back on; the default tab returns to camp so the next plain opening starts there.
        CameraController.GetInstance().SuppressAutoScroll(false);
        s_DefaultTab = Tab.eCamp;
        return true;
    }


    public override bool Animate()
    {
        return base.Animate();
    }

    public override void Process()
    {
        base.Process();

        // Without focus the refresh timer does not count down and no menu events are read or
        // cleared.
        if (!HasFocus())
        {
            return;
        }

        if( m_ForceRefresh > 0f )
        {
            m_ForceRefresh -= Time.deltaTime;
            if( m_ForceRefresh <= 0f )
            {
                SetTab(s_DefaultTab, true );
            }
        }

        // On the camp tab any followed person is dropped and the camera scrolls toward the
        // campfire with an x offset of minus a quarter of the camera's pixel width, -480 on a
        // 1920-pixel camera.
        if (m_Tab == Tab.eCamp)
        {
            m_FollowPerson = null;

            CameraController.GetInstance().SuppressAutoScroll(false);

            if (CampFire.GetInstance() != null)
            {
                CameraController.GetInstance().ScrollTowardsWorldPoint( CampFire.GetInstance().transform.position, new Vector3(CameraController.GetInstance().GetCamera().pixelWidth * -0.25f, 0f, 0f) );
            }
        }
        else
        {
            // Once a person row has been clicked, auto-scroll is suppressed and the camera scrolls
            // toward that person each frame with the same offset; before a click nothing is
            // scrolled.
            if (m_FollowPerson != null)
            {
                CameraController.GetInstance().SuppressAutoScroll(true);

                CameraController.GetInstance().ScrollTowardsWorldPoint(m_FollowPerson.transform.position, new Vector3(CameraController.GetInstance().GetCamera().pixelWidth * -0.25f, 0f, 0f));
            }
        }


        // Each handled event is reset to 0 after use; values outside the handled ones are left in
        // place.
        int action = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (action != 0)
        {
            MenuAction eAction = (MenuAction)action;

            switch (eAction)
            {
                case MenuAction.eExit:
                    {
                        CloseMenu("HUD");
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                        break;
                    }

                case MenuAction.eCampTab:
                    {

                        SetTab(Tab.eCamp);
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                        break;
                    }

                case MenuAction.ePeopleTab:
                    {
                        SetTab(Tab.ePeople);
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                        break;
                    }
             }

            // Row clicks arrive as 1610 to 1615, one per visible row; 1612 gives panel slot 2,
            // which GetVirtualIndex turns into the index of the data row shown there. The event is
            // consumed even on the camp tab.
            if (action >= (int)MenuAction.eExit + 9 && action <= (int)MenuAction.eExit + 9 + 5)
            {                  
                // Vikings profiles
                int peopleIndex = action - ((int)MenuAction.eExit + 9);


                if (m_Tab == Tab.ePeople)
                {
                    peopleIndex = m_PeopleScrollPanel.GetVirtualIndex(peopleIndex);

                    // Slots with no data row behind them are skipped.
                    if (peopleIndex >= 0 && peopleIndex < m_PeopleScrollData.Count)
                    {
                        m_FollowPerson = m_PeopleScrollData[peopleIndex].m_Person.m_AICharacter;
                    }
                }
              
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
            }
        }
    }

    
    public override void Render(float Delta)
    {
        base.Render(Delta);
    }


    /// <summary>
    /// Returns early when the tab is unchanged unless forceRefresh is set; otherwise plays the
    /// switch animation if the tab changed, shows the matching roots and rebuilds that tab's
    /// scroller from current game data.
    /// </summary>
    public void SetTab(Tab tab, bool forceRefresh = false)
    {
        if (tab == m_Tab && !forceRefresh)
        {
            return;
        }

        if (m_Tab != tab )
        {
            if (tab == Tab.eCamp)
            {
                GetSubAnimationPlayer(0).PlaySequence("Tab2-1");
            }
            else if (tab == Tab.ePeople)
            {
                GetSubAnimationPlayer(0).PlaySequence("Tab1-2");
            }
        }

        m_Tab = tab;

        switch (m_Tab)
        {
            case Tab.eCamp:
                {
                    m_CampStatsRoot.SetVisible(true);
                    m_PeopleStatusRoot.SetVisible(false);
                    m_PeopleScrollRoot.SetVisible(false);
                    m_StatsScrollRoot.SetVisible(true);

                    float wellBeing     = StatsManager.Instance().GetWellBeing();
                    // The level data is looked up with the raw well-being before clamping; only
                    // the shown number is limited to 0 to 100.
                    CampFireDatabase.CampFireLevel campFireLevel = CampFireDatabase.Instance().GetLevelData( wellBeing );

                    if( wellBeing < 0 )
                    {
                        wellBeing = 0;
                    }

                    if( wellBeing > 100f )
                    {
                        wellBeing = 100f;
                    }

                    // System.Math.Round rounds halves to even, so 42.5 shows as "42%" and 43.5 as
                    // "44%"; 104.6 is first clamped and shows as "100%".
                    m_WellBeingNumber.SetText( ((int)System.Math.Round(wellBeing)).ToString() + "%" );
                    m_WellBeingImage.SetTextureFromPath( campFireLevel.m_UIImage );

                    PopulateStatsScroller();
                    
                    break;
                }

            case Tab.ePeople:
                {
                    m_CampStatsRoot.SetVisible(false);
                    m_PeopleStatusRoot.SetVisible(true);
                    m_PeopleScrollRoot.SetVisible(true);
                    m_StatsScrollRoot.SetVisible(false);
                    PopulatePeopleScroller(); 
                    break;
                }
        }
    }

    /// <summary>
    /// One row per person from PeopleManager, in its order; the panel is sized to the row count,
    /// scrolled back to the start and redrawn.
    /// </summary>
    private void PopulatePeopleScroller()
    {
        m_PeopleScrollData.Clear();
        List<PeopleManager.Person> people = GameWorld.GetInstance().GetPeopleManager().GetAllPeople();

        MenuOptionPeopleStatusRow.RowData row = new MenuOptionPeopleStatusRow.RowData();
        for (int i = 0; i < people.Count; i++)
        {
            row = new MenuOptionPeopleStatusRow.RowData();
            row.m_Person = people[i];
            m_PeopleScrollData.Add(row);
        }

        // SetData is static on the row type, so the list is handed over before the panel refreshes
        // its rows.
        MenuOptionPeopleStatusRow.SetData(m_PeopleScrollData);
        m_PeopleScrollPanel.SetVirtualSize(m_PeopleScrollData.Count);
        m_PeopleScrollPanel.Reset();
        m_PeopleScrollPanel.RefreshItems();
    }

    /// <summary>
    /// Builds one title and value row per key in m_StatsToDisplay, then sizes, resets and redraws
    /// the stats panel the same way as the people scroller.
    /// </summary>
    private void PopulateStatsScroller()
    {
        m_StatsScrollData.Clear();

        
        for (int i = 0, c = m_StatsToDisplay.Count; i < c; ++i)
        {
            MenuOptionCampStatRow.RowData row = new MenuOptionCampStatRow.RowData();
            row.m_Title0 = DictionaryManager.Instance().GetDictionary().GetPhrase("StatName_" + m_StatsToDisplay[i]);
            row.m_Value0 = StatsManager.Instance().GetStat(m_StatsToDisplay[i]).ToString();
            m_StatsScrollData.Add(row);
        }

        MenuOptionCampStatRow.SetData(m_StatsScrollData);
        m_StatsScrollPanel.SetVirtualSize(m_StatsScrollData.Count);
        m_StatsScrollPanel.Reset();
        m_StatsScrollPanel.RefreshItems();


    }


    public Tab GetCurrentTab()
    {
        return m_Tab;
    }


    /// <summary>
    /// Null on the camp tab and until a person row has been clicked on the people tab.
    /// </summary>
    public AICharacter GetCurrentFollowCharacter()
    {
        return m_FollowPerson;
    }
}
