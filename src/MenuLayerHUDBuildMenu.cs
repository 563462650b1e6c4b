/*
 * Drives a slide-out build menu on the HUD: on page entry it reads build-menu JSON, and per tab it
 * filters the category's building IDs by player level, placement, whitelist and tech cap, then
 * orders them by upgrade availability into a static array that the scroll panel's item slots read.
 * Each frame Process attaches or detaches the menu content around the open/close animation and
 * cascades per-item slide-in offsets. It also consumes MenuRoot menu events and runs a touch
 * gesture: grab an item, drag far enough in an accepted direction to lock the scroller, then leave
 * the menu area to spawn that building under the touch. Static fields (open flag, category data,
 * item offsets, open-on-enter request) let other classes query or trigger the menu through the
 * static methods.
 */
using System.Collections.Generic;
using Jet;
using Jet.Menus;
using Jet.SVG;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Linq;

public class MenuLayerHUDBuildMenu : MenuLayerHUDBase
{
    /// <summary>
    /// Compared with a strict greater-than, so the hint is queued on the fourth item grab that
    /// never turned into a locked drag (count 4 &gt; 3).
    /// </summary>
    private const int m_ItemTouchedBeforeHint = 3;

    /// <summary>
    /// Values arrive as the integer in MenuRoot's MenuEvent; eClose is 202 and eUpdateItem0..7 are
    /// 220..227, which lets HandleMenuEvents subtract eUpdateItem0 to get a panel slot index.
    /// </summary>
    public enum MenuAction
    {
        eOpen = 201,
        eClose,
        eTabBG1 = 210,
        eTabBG2 = 213,
        eUpdateItem0 = 220,
        eUpdateItem1,
        eUpdateItem2,
        eUpdateItem3,
        eUpdateItem4,
        eUpdateItem5,
        eUpdateItem6,
        eUpdateItem7,
    }

    /// <summary>
    /// Indices passed to GetSubAnimationPlayer.
    /// </summary>
    private enum AnimPlayer
    {
        eOpenClose = 0,
        eTabs = 1,
        eExternal = 2,
    }

    private Jet.Menus.MenuScrollPanel m_ScrollPanel;
    private List<MenuOptionBuildMenuItem> m_Items = new List<MenuOptionBuildMenuItem>();

    private JToken m_JData;

    /// <summary>
    /// Set by ShowOnEnter and consumed once by the next focused Process call.
    /// </summary>
    private static bool m_OpenOnEnter = false;

    private SVGEntity m_RootParent;
    /// <summary>
    /// Detached from m_RootParent once the close animation finishes and re-added on open; the
    /// parent is captured in Initialize so it can be restored.
    /// </summary>
    private SVGEntity m_Root; // everything but the open/close button.
    /// <summary>
    /// Its screen x position bounds the area the camera treats as covered by the open menu.
    /// </summary>
    private SVGEntity m_BuildMenuInputMarker;
    private SVGEntity m_OpenCloseButton;

    private List<SVGEntity> m_Tabs = new List<SVGEntity>();
    /// <summary>
    /// One category ID per tab, in tab order, capped at the number of tabs.
    /// </summary>
    private List<string> m_CategoryIDs = new List<string>();

    /// <summary>
    /// Starts at -1 so the first SelectTab always counts as a change; SelectTab clamps it to a
    /// valid tab or 0.
    /// </summary>
    private int m_SelectedTabIndex = -1;
    /// <summary>
    /// A scroll panel slot, not a data index; -1 means nothing is held. GetVirtualIndex maps it to
    /// m_CurrentCategoryData.
    /// </summary>
    private int m_SelectedItem = -1; // index into MenuOptionBuildMenuItems
    /// <summary>
    /// True once the drag qualifies; it disables scroll panel processing and arms spawning.
    /// </summary>
    private bool m_LockScroller = false;

    /// <summary>
    /// Held until the close animation finishes, then handed to the Upgrade menu in Process.
    /// </summary>
    private Building m_SelectedForUpgrade = null;

    private int m_TouchedItemCount = 0;

    /// <summary>
    /// Floating preview of the held item's render and material costs; it follows the touch and
    /// fades in at 4 per second and out at 3 per second.
    /// </summary>
    private class ItemDetails
    {
        public SVGEntity m_Root;
        public SVGEntity m_Details;
        public SVGImage m_Thumbnail;

        public List<SVGImage> m_Icons = new List<SVGImage>();
        public List<SVGText> m_Counts = new List<SVGText>();
        public List<SVGText> m_Titles = new List<SVGText>();
        public List<SVGEntity> m_Frames = new List<SVGEntity>();

        /// <summary>
        /// Seconds the item has been held; reset on deselect and by SetItem.
        /// </summary>
        private float m_SelectedFor;

        private bool m_ShouldHide = true;
        private float m_Fade;

        /// <summary>
        /// Called once per frame. From zero, a full fade in takes 0.25 s and a full fade out about
        /// 0.33 s. Deselecting only lowers opacity; visibility flags stay as set.
        /// </summary>
        public void Update(bool isSelected)
        {
            if (isSelected)
            {
                m_SelectedFor += Time.deltaTime;
                m_Root.SetVisible(true);
                m_Thumbnail.SetVisible(true);
                m_Details.SetVisible(true);

                m_ShouldHide = false;
            }
            else
            {
                m_SelectedFor = 0;
                m_ShouldHide = true;
            }

            if (m_ShouldHide)
            {
                SetFade(m_Fade - Time.deltaTime * 3);
            }
            else
            {
                SetFade(m_Fade + Time.deltaTime * 4);
            }
        }

        /// <summary>
        /// Only marks for fade out; the next Update with isSelected true clears the mark again.
        /// </summary>
        public void Hide()
        {
            m_ShouldHide = true;
        }

        public void SetFade(float fade)
        {
            // Clamped to 0..1, so Update can push past either end without overshooting.
            m_Fade = Mathf.Clamp(fade, 0, 1);
            m_Root.SetOpacity(m_Fade);
            m_Thumbnail.SetOpacity(m_Fade);
            m_Details.SetOpacity(m_Fade);
        }

        /// <summary>
        /// Looks up the entry at the building's peak level, then swaps in the tier for the current
        /// building count. Up to four material rows are filled from the cost keys in dictionary
        /// order; rows beyond the cost count are hidden and costs beyond the row count are not
        /// shown. Counts read owned/required, e.g. 3/5 in the warning colour and 5/5 in the confirm
        /// colour. With no entry, the rows keep their previous contents.
        /// </summary>
        public void SetItem(string databaseID)
        {
            int peakLevel = TechTree.Instance().GetBuildingPeakLevel(databaseID);
            EconomyLevelData data = EconomyDatabase.Instance().GetEntry(databaseID, peakLevel);

            if (data != null)
            {
                int buildingCount = TechTree.Instance().GetBuildingCount(data.m_Id);
                data = data.GetTierData(buildingCount);

                data.LoadBuildingRender(m_Thumbnail);

                List<string> materials = new List<string>(data.m_ResourceCosts.Keys);
                for (int i = 0; i < m_Icons.Count; i++)
                {
                    if (i < materials.Count)
                    {
                        string materialID = materials[i];
                        int materialCount = data.m_ResourceCosts[materialID];
                        int materialOwned = Singleton<Economy>.Instance().GetResourceAmount(materialID);

                        Singleton<Economy>.Instance().SetResourceIcon(m_Icons[i], materialID);
                        m_Counts[i].SetText(string.Format("{0}/{1}", materialOwned, materialCount));
                        m_Counts[i].SetFillColour(materialOwned < materialCount ? GameConfig.COLOR_WARNING : GameConfig.COLOR_CONFIRM);
                        m_Titles[i].SetTextTag(materialID);

                        m_Icons[i].SetVisible(true);
                        m_Counts[i].SetVisible(true);
                        m_Titles[i].SetVisible(true);
                        m_Frames[i].SetVisible(true);
                    }
                    else
                    {
                        m_Icons[i].SetVisible(false);
                        m_Counts[i].SetVisible(false);
                        m_Titles[i].SetVisible(false);
                        m_Frames[i].SetVisible(false);
                    }

                }

            }

            m_SelectedFor = 0;
            // Process calls Update right after selection, which re-shows the details in the same
            // frame.
            m_Details.SetVisible(false);
        }

        public float GetSelectedForTime() { return m_SelectedFor; }
    }
    private ItemDetails m_SelectItemDetails = new ItemDetails();

    /// <summary>
    /// SVG-space touch position where the item was grabbed; the drag delta is measured from here.
    /// </summary>
    private Vector2 m_SelectedFromPosition = new Vector3();

    /// <summary>
    /// Touches over these backgrounds never select an item.
    /// </summary>
    public List<SVGEntity> m_TabBGs = new List<SVGEntity>();

    /// <summary>
    /// Empty means no filtering. The list is stored by reference, see SetItemWhitelist.
    /// </summary>
    private List<string> m_BuildingWhiteList = new List<string>();

    /// <summary>
    /// Empty means every menu action passes.
    /// </summary>
    private List<MenuAction> m_MenuActionWhitelist = new List<MenuAction>();

    /// <summary>
    /// Ordered building IDs for the current tab; shared with item slots through
    /// GetCurrentCategoryData.
    /// </summary>
    private static JArray m_CurrentCategoryData = null;

    private static bool m_IsOpen = false;
    /// <summary>
    /// One value per entry: 1 is fully hidden, 0 in place. Process lowers them to slide items in.
    /// </summary>
    static List<float> m_ItemOffsets = new List<float>();

    public override bool Instance()
    {
        return base.Instance();
    }

    /// <summary>
    /// Caches named SVG nodes. The four material rows are added in matching order, so index i of
    /// icons, counts, titles and frames forms one row. Only two tab backgrounds are collected for
    /// the three tabs.
    /// </summary>
    public override bool Initialize()
    {
        m_Root = GetSVGResource().Find("BuildMenuContent");
        m_RootParent = m_Root.Parent();

        m_Tabs.Add(GetSVGResource().Find("Tab0"));
        m_Tabs.Add(GetSVGResource().Find("Tab1"));
        m_Tabs.Add(GetSVGResource().Find("Tab2"));

        m_BuildMenuInputMarker = GetSVGResource().Find("BuildMenuInputMarker");

        m_ScrollPanel = FindScrollPanel("Objects_Scroll_NULL");
        m_Items = m_ScrollPanel.GetMenuOptions<MenuOptionBuildMenuItem>();

        GetSVGResource().Find("Tabs").SetShouldFlushText(true);

        m_SelectItemDetails.m_Root = GetSVGResource().Find("ItemSelect_NULL");
        m_SelectItemDetails.m_Details = GetSVGResource().Find("Details_NULL");

        m_SelectItemDetails.m_Thumbnail = GetSVGResource().FindImage("ItemThumbnail");

        m_SelectItemDetails.m_Icons.Add(GetSVGResource().FindImage("MatsReqIcon01"));
        m_SelectItemDetails.m_Icons.Add(GetSVGResource().FindImage("MatsReqIcon02"));
        m_SelectItemDetails.m_Icons.Add(GetSVGResource().FindImage("MatsReqIcon03"));
        m_SelectItemDetails.m_Icons.Add(GetSVGResource().FindImage("MatsReqIcon04"));

        m_SelectItemDetails.m_Counts.Add(GetSVGResource().FindText("VAR:MatsReq01"));
        m_SelectItemDetails.m_Counts.Add(GetSVGResource().FindText("VAR:MatsReq02"));
        m_SelectItemDetails.m_Counts.Add(GetSVGResource().FindText("VAR:MatsReq03"));
        m_SelectItemDetails.m_Counts.Add(GetSVGResource().FindText("VAR:MatsReq04"));

        m_SelectItemDetails.m_Titles.Add(GetSVGResource().FindText("Item01_Title"));
        m_SelectItemDetails.m_Titles.Add(GetSVGResource().FindText("Item02_Title"));
        m_SelectItemDetails.m_Titles.Add(GetSVGResource().FindText("Item03_Title"));
        m_SelectItemDetails.m_Titles.Add(GetSVGResource().FindText("Item04_Title"));

        m_SelectItemDetails.m_Frames.Add(GetSVGResource().Find("HUD_MedMeterFrame_001"));
        m_SelectItemDetails.m_Frames.Add(GetSVGResource().Find("HUD_MedMeterFrame_001_Copy"));
        m_SelectItemDetails.m_Frames.Add(GetSVGResource().Find("HUD_MedMeterFrame_001_Copy_Copy"));
        m_SelectItemDetails.m_Frames.Add(GetSVGResource().Find("HUD_MedMeterFrame_001_Copy_Copy_Copy"));

        m_TabBGs.Add(GetSVGResource().Find("CategoryBG01"));
        m_TabBGs.Add(GetSVGResource().Find("CategoryBG04"));

        m_OpenCloseButton = GetSVGResource().Find("OpenCloseButton");
        return base.Initialize();
    }

    /// <summary>
    /// Starts closed with the preview faded out, takes at most one category per tab from the JSON,
    /// and reselects the previous tab (or 0 on first entry) with the scroll position reset. The
    /// SelectBuilding registration is undone in ExitPage.
    /// </summary>
    public override void EnterPage()
    {
        m_IsOpen = false;
        m_SelectItemDetails.SetFade(0);

        SetShouldFlushText(false);

        m_JData = Singleton<ObjectDatabase>.Instance().BuildMenuData();

        m_CategoryIDs.Clear();

        JArray categories = m_JData["Categories"] as JArray;
        for (int i = 0; i < m_Tabs.Count; i++)
        {
            if (categories.Count > i)
                m_CategoryIDs.Add(categories[i].ToString());
        }

        SelectTab(m_SelectedTabIndex, true);

        EventManager.Instance().RegisterForEvent(OnBuildingSelected, "SelectBuilding");

        base.EnterPage();

        // On iPad aspect the left-aligned groups are scaled to 80%.
        if (MenuRoot.Instance().IsIPadAspect())
        {
            ((GeNode)GetSVGResource().Find("Left:Align")).SetScale(0.8f);
            ((GeNode)GetSVGResource().Find("Left:AlignBottom")).SetScale(0.8f);
        }

        m_SelectItemDetails.m_Root.SetVisible(false);
    }

    /// <summary>
    /// Selecting a building in the world closes the menu and drops any held item.
    /// </summary>
    public void OnBuildingSelected(object data)
    {
        Hide();
        ReleaseSelectedItem();
    }

    public void SelectTab(int tabIndex, bool resetPosition)
    {
        // Any index below 0 or with no category in the data falls back to the first tab.
        if (tabIndex < 0 || tabIndex >= m_CategoryIDs.Count)
            tabIndex = 0;

        // The tab animation plays only on an actual change: moving to index 0 plays one sequence,
        // moving to any other index the other.
        if (m_SelectedTabIndex != tabIndex)
        {
            if (tabIndex == 0) // From 1 to 0
                GetSubAnimationPlayer((int)AnimPlayer.eTabs).PlaySequence("Tab3-1", 0, 1, false);
            else // From 0 to 1
                GetSubAnimationPlayer((int)AnimPlayer.eTabs).PlaySequence("Tab1-3", 0, 1, false);

            m_SelectedTabIndex = tabIndex;
        }

        // After the clamp above this fails only when no categories were loaded, and then an empty
        // ID is passed.
        if (m_CategoryIDs.Count > m_SelectedTabIndex && m_SelectedTabIndex >= 0)
            RefreshItems(m_CategoryIDs[m_SelectedTabIndex], resetPosition);
        else
            RefreshItems(string.Empty, resetPosition);
    }

    /// <summary>
    /// Copies the category's array so filtering never alters m_JData. Every surviving ID lands in
    /// exactly one group (the default case included), so the count given to SetVirtualSize equals
    /// the combined category data length.
    /// </summary>
    public void RefreshItems(string categoryID, bool resetPosition)
    {
        JArray data = new JArray(m_JData[categoryID] as JArray);

        if (!GameCheats.CAN_BUILD_ANYTHING)
        {
            // Reverse the list to fix the jankyness which is removal while enumerating.
            for (int i = data.Count - 1; i >= 0; i--)
            {
                // Visibility is judged on the entry at the building's peak level: it is dropped
                // when missing, when its show level is above the player's truncated XP level, or
                // when players cannot place it.
                int level = TechTree.Instance().GetBuildingPeakLevel(data[i].ToString());
                EconomyLevelData entry = EconomyDatabase.Instance().GetEntry(data[i].ToString(), level);

                if (entry == null || Singleton<Economy>.Instance().XpLevelTruncated < entry.m_ShowAtLevel || !entry.m_CanBePlacedByPlayer)
                {
                    data.RemoveAt(i);
                    continue;
                }

                // With a non-empty whitelist, only IDs that appear in it are kept.
                if (m_BuildingWhiteList.Count > 0)
                {
                    bool shouldShow = false;

                    for (int j = 0; j < m_BuildingWhiteList.Count; j++)
                    {
                        if (m_BuildingWhiteList[j] == data[i].ToString())
                        {
                            shouldShow = true;
                        }
                    }

                    if(!shouldShow)
                    {
                        data.RemoveAt(i);
                        continue;
                    }
                }

                // Buildings whose prerequisite level is tech soft capped, and the "ToolShed" ID,
                // are always dropped.
                if (TechTree.Instance().IsTechSoftCapped(entry.m_PreReqLevel))
                {
                    data.RemoveAt(i);
                }
                else if (entry.m_Id == "ToolShed")
                {
                    data.RemoveAt(i);
                }
            }
        }

        List<JToken> availableItems = new List<JToken>();
        List<JToken> inProgressItems = new List<JToken>();

        List<JToken> upgradeItems = new List<JToken>();
        List<JToken> upgradeBuildingLockedItems = new List<JToken>();
        List<JToken> upgradeLevelLockedItems = new List<JToken>();
        List<JToken> needsBuildingItems = new List<JToken>();
        List<JToken> fullyUpgradedItems = new List<JToken>();

        for (int i = 0; i < data.Count; i++)
        {
            TechTree.UpgradePotential upgradePotential = TechTree.Instance().GetUpgradePotential(data[i].ToString());

            switch(upgradePotential.GetAvailability())
            {
                case TechTree.UpgradePotential.Availability.eAvailableToBuild:
                    availableItems.Add(data[i]);
                    break;
                case TechTree.UpgradePotential.Availability.eInProgress:
                    inProgressItems.Add(data[i]);
                    break;
                case TechTree.UpgradePotential.Availability.eBuiltAndCanUpgrade:
                    upgradeItems.Add(data[i]);
                    break;
                case TechTree.UpgradePotential.Availability.eBuildAndUpgradeBuildingLocked:
                    upgradeBuildingLockedItems.Add(data[i]);
                    break;
                case TechTree.UpgradePotential.Availability.eBuiltAndUpgradeLevelLocked:
                    upgradeLevelLockedItems.Add(data[i]);
                    break;
                case TechTree.UpgradePotential.Availability.eCannotBuildYet:
                    needsBuildingItems.Add(data[i]);
                    break;
                case TechTree.UpgradePotential.Availability.eFullyUpgraded:
                    fullyUpgradedItems.Add(data[i]);
                    break;
                default:
                    needsBuildingItems.Add(data[i]);
                    break;

            }
        }

        // Concatenates the groups in order: buildable, in progress, upgradable, upgrade blocked by
        // a building, upgrade blocked by level, cannot build yet (with unknown states), then fully
        // upgraded.
        m_CurrentCategoryData = new JArray(availableItems.Union(inProgressItems).Union(upgradeItems).Union(upgradeBuildingLockedItems).Union(upgradeLevelLockedItems).Union(needsBuildingItems).Union(fullyUpgradedItems));

        m_ScrollPanel.SetVirtualSize(data.Count);

        // Every entry restarts at 1, so items slide in again after each refresh.
        m_ItemOffsets.Clear();

        for (int i = 0; i < data.Count; i++ )
        {
            m_ItemOffsets.Add(1.0f);
        }

        if (resetPosition)
        {
            m_ScrollPanel.Reset();
        }

        m_ScrollPanel.RefreshItems();

    }

    /// <summary>
    /// When the base layer refuses to exit, nothing is cleaned up and false is returned.
    /// </summary>
    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }

        CameraController.GetInstance().SetOpenMenuArea(0, 0, false);

        EventManager.Instance().DeRegisterForEvent(OnBuildingSelected, "SelectBuilding");

        return true;
    }

    public override bool Animate()
    {
        return base.Animate();
    }

    public override void Process()
    {
        // Touches are consumed by this layer only while the menu is open.
        m_AutoConsumeTouch = m_IsOpen;
        base.Process();

        TouchData[] touchData = CameraController.GetInstance().GetTouchData();
        int numTouches = CameraController.GetInstance().GetNumTouches();

        // Content stays visible while open and while the open/close animation is still running, so
        // closing can animate out.
        m_Root.SetVisible(m_IsOpen || !GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished());

        SetShouldFlushText(m_IsOpen);

        if (!m_IsOpen && GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished())
        {
            if (m_Root.Parent() != null)
                ((GeNode)m_Root.Parent()).RemoveChild(m_Root);
        }
        else if (m_IsOpen && m_Root.Parent() == null)
        {
            m_RootParent.AddChild(m_Root);
        }

        // Without focus only the visibility and attachment work above runs.
        if (!HasFocus())
        {
            return;
        }

        // Once the open animation is past 70%, each offset falls at 5 per second (0.2 s from 1 to
        // 0). Item i starts only after item i-1 drops below 0.8, i.e. about 0.04 s later, which
        // gives a cascade.
        if (m_IsOpen)
        {
            // Wait for the animation to finish or near finish
            if (GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished()
                || GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).GetNormalizedAnimFrame() > 0.7f)
            {
                for (int i = 0; i < m_ItemOffsets.Count; i++)
                {
                    if (i == 0 || m_ItemOffsets[i - 1] < 0.8f)
                    {
                        if (m_ItemOffsets[i] > 0)
                        {
                            m_ItemOffsets[i] -= Time.deltaTime * 5.0f;

                            if (m_ItemOffsets[i] < 0)
                            {
                                m_ItemOffsets[i] = 0;
                            }
                        }
                    }
                }
            }
        }


        // Relies on SelectTab having left a valid index, which needs at least one category.
        if (m_OpenOnEnter)
        {
            Show();
            RefreshItems(m_CategoryIDs[m_SelectedTabIndex], true);
            m_OpenOnEnter = false;
        }

        // Waits for the close animation, then opens the Upgrade menu on the building. It returns
        // every frame until then, so no events or touches are handled meanwhile.
        if (m_SelectedForUpgrade != null)
        {
            if (GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished())
            {
                MenuRoot.Instance().StartMenu("Upgrade", true);
                GameWorld.GetInstance().SelectBuilding(m_SelectedForUpgrade, false);

                m_SelectedForUpgrade = null;
            }
            return;
        }

        if (m_IsOpen)
        {
            MenuLayerHUDProgressIndicators.SuppressCharacterMessageBubbles(20);

            // The marker's x is multiplied by Screen.width, so it is treated as a fraction of the
            // screen width; the camera's menu area runs from 0 to that pixel.
            Vector2 tutorialOffset = SVGSpaceToScreenSpace(m_BuildMenuInputMarker.GetWorldPosition());
            float start = 0;
            float end = tutorialOffset.x * Screen.width;
            CameraController.GetInstance().SetOpenMenuArea(start, end, true);

            for (int i = 0; i < m_MenuOptions.Count; i++)
            {
                m_MenuOptions[i].SetActive(true);
            }
        }
        else if (GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished())
        {
            for (int i = 0; i < m_MenuOptions.Count; i++)
            {
                if (m_MenuOptions[i].GetName() == "OpenCloseButton")
                {   
                    m_MenuOptions[i].SetActive(true);
                    if (m_MenuOptions[i].m_HasFocus)
                    {
                        CameraController.GetInstance().SetMenusHasTouch();
			        }
                }
                else
                {
                    m_MenuOptions[i].SetActive(false);
                }
            }

            CameraController.GetInstance().SetOpenMenuArea(0, 0, false);
        }


        HandleMenuEvents();

        // The gesture runs only once the open animation has finished.
        bool shouldProcess = m_IsOpen && GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished();
        if (shouldProcess)
        {
            // A new single touch with nothing held may grab an item. The loop does not break, so
            // if several slots hit, the last one wins.
            if (!IsItemSelected() && numTouches == 1 && touchData[0].touchThisFrame)
            {
                bool touchingTabs = false;

                for (int i = 0; i < m_TabBGs.Count(); i++)
                {
                    if (m_TabBGs[i].HitTest(GetSVGPos(0, false)))
                    {
                        touchingTabs = true;
                    }
                }

                // Find if we should select
                for (int i = 0; i < m_Items.Count; i++)
                {
                    if (m_Items[i].m_Root.IsVisible() && !m_Items[i].m_IsLocked && m_Items[i].m_Image.HitTest(GetSVGPos(0, false)) && !touchingTabs )
                    {
                        m_SelectedItem = i;
                        m_TouchedItemCount++;

                        // Slot to data index, so the preview shows the building actually displayed
                        // in that slot.
                        int actualIndex = m_ScrollPanel.GetVirtualIndex(m_SelectedItem);
                        m_SelectItemDetails.SetItem(m_CurrentCategoryData[actualIndex].ToString());
                        m_SelectedFromPosition = GetSVGPos(0, false);

                        PlayTouchAudio();
                    }
                }
            }
            else if (IsItemSelected() && numTouches == 1)
            {
                Vector2 touchPos = GetSVGPos(0, false);
                // Spawning happens while the same touch is still down, as soon as a locked drag
                // leaves the menu content.
                if (!m_Root.HitTest(touchPos) && m_LockScroller)
                {
                    int actualIndex = m_ScrollPanel.GetVirtualIndex(m_SelectedItem);
                    GameWorld.GetInstance().SpawnBuilding(m_CurrentCategoryData[actualIndex].ToString(), GameWorld.GetInstance().GetTerrainPosUnderTouch(touchData[0].position));
                
                    m_SelectItemDetails.Hide();
                    Hide();
                    ReleaseSelectedItem();
                }
            }
            else if(IsItemSelected())
            {
                ReleaseSelectedItem();
                m_SelectItemDetails.Hide();
            }
        }

        if(IsItemSelected())
        {
            // The preview follows the touch, and scroll momentum is cancelled while an item is
            // held.
            m_SelectItemDetails.m_Root.SetPosition(GetSVGPos());

            m_ScrollPanel.SetVelocity(Vector3.zero);

            if(!m_LockScroller)
            {
                Vector2 releasePos = GetSVGPos(0, false);

                Vector2 delta = releasePos - m_SelectedFromPosition;

               float lengthSqr = delta.sqrMagnitude;
                // Threshold on squared distance: 5000 is about 70.7 SVG units, so a delta of (0,
                // 80) gives 6400 and qualifies while (50, 40) gives 4100 and waits.
                if(lengthSqr >= 5000)
                {
                    float bearing = MathUtils.GetBearing(delta) * Mathf.Rad2Deg;

                    // A bearing strictly between 40 and 150 degrees locks the drag and resets the
                    // hint counter; any other direction releases the item so the panel can scroll
                    // instead.
                    if(bearing < 150 && bearing > 40)
                    {
                        m_LockScroller = true;
                        m_TouchedItemCount = 0;
                    }
                    else
                    {
                        ReleaseSelectedItem();
                    }
                }
            }
        }
        // Called every frame, after the selection logic, so a fresh grab fades in on the same
        // frame.
        m_SelectItemDetails.Update(IsItemSelected());

        m_ScrollPanel.SetProcessEnabled(!m_LockScroller);

        m_OpenCloseButton.SetVisible(QuestManager.Instance().GetElementVisibility(UIElement.eBuild_OpenClose));

        // The hint is queued only when no other message is waiting; the counter resets either way.
        if (m_TouchedItemCount > m_ItemTouchedBeforeHint)
        {
            m_TouchedItemCount = 0;

            if (MenuLayerMessage.GetMessageQueueCount() < 1)
            {
                MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("BuildMenuHint"),
                    MenuLayerMessage.Location.eTutorialBottom, 3);
            }
        }
    }

    public bool IsItemSelected()
    {
        return m_SelectedItem >= 0;
    }

    /// <summary>
    /// Also clears the scroller lock, so the next Process re-enables panel scrolling.
    /// </summary>
    private void ReleaseSelectedItem()
    {
        m_SelectedItem = -1;
        m_LockScroller = false;
    }

    /// <summary>
    /// Acts only when open, so repeated calls neither replay the sound nor restart the animation.
    /// </summary>
    public void Hide()
    {
        if(m_IsOpen)
        {
            m_IsOpen = false;
            AudioManager.Instance().PlaySFX("SFX_MenuSwipe");
            GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).PlaySequence("HideBuildMenu", 0, 1, false);
        }
    }

    public void Show()
    {
        if (!m_IsOpen)
        {
            AudioManager.Instance().PlaySFX("SFX_MenuSwipe");
            m_IsOpen = true;
            GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).PlaySequence("ShowBuildMenu", 0, 1, false);
        }
    }

    /// <summary>
    /// Takes effect on the next focused Process, which opens the menu and refreshes the current tab
    /// with its position reset.
    /// </summary>
    public static void ShowOnEnter()
    {
        m_OpenOnEnter = true;
    }

    /// <summary>
    /// Every handled case and every whitelist rejection resets MenuEvent to 0; values matching no
    /// case are left in place.
    /// </summary>
    private void HandleMenuEvents()
    {
        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (menuEvent != 0)
        {
            MenuAction action = (MenuAction)menuEvent;

            if (m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains(action))
            {
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                return;
            }

            switch (action)
            {
                case MenuAction.eOpen:
                    {
                        // Ignored while the open/close animation runs. It refreshes the current
                        // tab without resetting the scroll position.
                        if (GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished() && !m_IsOpen)
                        {
                            Show();
                            SelectTab(m_SelectedTabIndex, false);
                            m_ScrollPanel.SetVelocity(Vector3.zero);
                            GameWorld.GetInstance().CancelCurrentSelection();
                        }
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    }
                    break;
                case MenuAction.eClose:
                    {
                        if (GetSubAnimationPlayer((int)AnimPlayer.eOpenClose).Finished() && m_IsOpen)
                        {
                            Hide();
                        }
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    }
                    break;
                case MenuAction.eTabBG1:
                case MenuAction.eTabBG2:
                    {
                        // eTabBG1 moves to tab 0 from tab 1 or 2; eTabBG2 moves to tab 1 from tab
                        // 0 or 1, where 1 to 1 just refreshes with the position reset. Neither
                        // event leads to index 2.
                        int newIndex = -1;
                        switch (action)
                        {
                            case MenuAction.eTabBG1:
                                if (m_SelectedTabIndex == 1 || m_SelectedTabIndex == 2)
                                    newIndex = 0;
                                break;
                            case MenuAction.eTabBG2:
                                if (m_SelectedTabIndex == 0 || m_SelectedTabIndex == 1)
                                    newIndex = 1;
                                break;
                        }

                        if(newIndex > -1)
                            SelectTab(newIndex, true);

                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    }
                    break;
                case MenuAction.eUpdateItem0:
                case MenuAction.eUpdateItem1:
                case MenuAction.eUpdateItem2:
                case MenuAction.eUpdateItem3:
                case MenuAction.eUpdateItem4:
                case MenuAction.eUpdateItem5:
                case MenuAction.eUpdateItem6:
                case MenuAction.eUpdateItem7:
                    {
                        // For example, event 223 gives slot 3. The first world building whose
                        // database ID matches that slot's object is used.
                        int index = menuEvent - (int)MenuAction.eUpdateItem0;
                        MenuOptionBuildMenuItem buildMenuItem = m_ScrollPanel.GetMenuOptions<MenuOptionBuildMenuItem>()[index];

                        MenuLayerHUDUpgrade upgradeScreen = MenuRoot.Instance().GetMenuLayer("MenuLayerHUDUpgrade") as MenuLayerHUDUpgrade;
                        if (upgradeScreen != null)
                        {
                            Building building = null;
                            List<Building> allBuildings = GameWorld.GetInstance().GetAllBuildings();
                            for (int i = 0; i < allBuildings.Count; i++)
                            {
                                if (allBuildings[i].GetDatabaseID() == buildMenuItem.m_CurrentObjectID)
                                {
                                    building = allBuildings[i];
                                    break;
                                }
                            }

                            // The handoff happens in Process after the close animation, through
                            // m_SelectedForUpgrade.
                            if (building != null)
                            {
                                upgradeScreen.SetBuilding(building);
                                Hide();
                                m_SelectedForUpgrade = building;
                            }
                        }
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The player reserved for callers outside this layer.
    /// </summary>
    public SVGSubAnimationPlayer GetSubAnimationPlayer()
    {
        return GetSubAnimationPlayer((int)AnimPlayer.eExternal);
    }

    /// <summary>
    /// Keeps the caller's list by reference, so ClearItemWhitelist also empties the caller's list.
    /// The filter applies on the next RefreshItems.
    /// </summary>
    public void SetItemWhitelist(List<string> whitelistedBuildings)
    {
        m_BuildingWhiteList = whitelistedBuildings;
    }

    public void ClearItemWhitelist()
    {
        m_BuildingWhiteList.Clear();
    }

    /// <summary>
    /// Adds without checking for duplicates; any non-empty list blocks all other actions.
    /// </summary>
    public void WhitelistMenuAction(MenuAction action)
    {
        m_MenuActionWhitelist.Add(action);
    }

    public void ClearMenuActionWhitelist()
    {
        m_MenuActionWhitelist.Clear();
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }

    /// <summary>
    /// Null until the first RefreshItems.
    /// </summary>
    public static JArray GetCurrentCategoryData()
    {
        return m_CurrentCategoryData;
    }

    /// <summary>
    /// An index past the end returns 0, i.e. fully in place.
    /// </summary>
    public static float GetItemHideRatio(int index)
    {
        if (m_ItemOffsets.Count > index)
        {
            return m_ItemOffsets[index];
        }

        return 0;
    }

    public static bool IsOpen()
    {
        return m_IsOpen;
    }
}
