/*
 * Drives the store house slide-out. It lists owned resources, or every tool in tools mode, in a
 * scroll panel and staggers each row's reveal. It also runs a recycle pop-out where the player
 * picks an amount with held plus/minus buttons and confirms to remove it from the economy.
 * Instance caches the SVG elements, EnterPage resets per-visit state and rebuilds, and each
 * focused Process handles a menu event or raw touches, advances the reveal and runs any rebuild
 * requested through the static ForceRefresh. Display mode, the listed ids, reveal ratios and the
 * sort-to-top id are static and are read at the next RefreshItems. A non-empty action whitelist
 * limits which events, item taps and amount steps are acted on.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jet.Menus;
using Jet.SVG;

/*
 * This class encapsulates the functionality of the Store House menu and slideout
 */
public class MenuLayerHUDStoreHouse : MenuLayerSlideOutMenu
{
    // Initial delay of 0.5s for our plus or minus buttons
    const float m_InitalButtonDelay = 0.5f;
    // We have to hold them down for 0.125s to adjust by one
    const float m_ButtonDelay = 0.125f;

    /// <summary>
    /// Indices of the sub-animation players; eRecycle selects the one that plays the RemoveItem_In
    /// and RemoveItem_Out sequences.
    /// </summary>
    enum AnimPlayer {eTabs, eRecycle};
    public enum StorageDisplay {eInventory = 1, eTools = 2}
    /// <summary>
    /// One hide ratio per scroll row: 1 when the row is added, counted down to 0 by Process, and
    /// read through GetItemHideRatio and IsFullyOpen.
    /// </summary>
    private static List<float> m_ItemOffsets = new List<float>();

    private static StorageDisplay m_CurrentDisplay = StorageDisplay.eInventory;

    /// <summary>
    /// Ids shown in the panel, in display order; tools mode replaces the list object instead of
    /// clearing it.
    /// </summary>
    private static List<string> m_StoredResources = new List<string>();
    /// <summary>
    /// Set by the static ForceRefresh so callers without an instance can request a rebuild;
    /// consumed at the end of the next focused Process.
    /// </summary>
    private static bool m_ForceRefresh = false;
    private static bool m_ShowIntroducedAtText;
    /// <summary>
    /// Id moved to the front of the inventory list; cleared on a successful ExitPage, so it lasts
    /// one visit.
    /// </summary>
    private static string m_SortToTop = string.Empty;

    /// <summary>
    /// Values 401 to 407 are compared with the integer MenuEvent; eItems never arrives as an event
    /// and only serves as a whitelist entry that allows item taps.
    /// </summary>
    public enum MenuAction {
        eItems = -1, //To support, Items on Store Menu
        eExit = 401,
        eTab1 = 402,
        eTab2 = 403,
        eRecycleMinus = 404,
        eRecyclePlus = 405,
        eRecycleConfirm = 406,
        eRecycleClose = 407
    };

    private Jet.SVG.SVGText m_InventorySpace;
    private Jet.SVG.SVGText m_Title;
    private Jet.SVG.SVGEntity m_Tabs;
    private Jet.Menus.MenuScrollPanel m_ScrollPanel;
    private bool m_HadFocus;
    private bool m_Recycling;
    /// <summary>
    /// Set when a press lands on a visible card; a later release is only treated as an item tap
    /// while this is true.
    /// </summary>
    private bool m_ItemWasSelected;
    /// <summary>
    /// Screen position of the press, compared on release to tell a tap from a scroll drag.
    /// </summary>
    private Vector2 m_TouchDownPosition = new Vector2();

    private string m_SelectedItem = string.Empty;
    private Jet.SVG.SVGText m_RecycleTitle;

    private int m_AmountToRecycle = 1;
    private Jet.SVG.SVGText m_RecycleCount;
    private SVGEntity m_PlusButton;
    private SVGEntity m_MinusButton;
    private SVGEntity m_ButtonHeld;
    /// <summary>
    /// Direction of the held amount button: 1, -1, or 0 when none is held.
    /// </summary>
    private int m_RecycleAdjust = 0;
    /// <summary>
    /// Empty means every action is allowed; once filled, only listed actions are handled.
    /// </summary>
    private List<MenuAction> m_MenuActionWhitelist = new List<MenuAction>();

    private float m_ButtonTimer = m_InitalButtonDelay; // For our plus and minus buttons

    /// <summary>
    /// Caches the SVG elements that EnterPage and Process dereference without checks, so it has to
    /// run first.
    /// </summary>
    public override bool Instance()
    {
        bool ret = base.Instance();

        m_Tabs = GetSVGResource().Find("Tabs");

        m_InventorySpace = GetSVGResource().FindText("InventorySpace");

        m_Title = GetSVGResource().FindText("StoreHouse");
        m_ScrollPanel = FindScrollPanel("Items");

        GetSVGResource().Find("DialogTitle_BG1").SetShouldFlushText(true);

        m_RecycleTitle = GetSVGResource().FindText("RecycleItem");
        m_RecycleCount = GetSVGResource().FindText("ItemCount");

        GetSVGResource().Find("HUD_BuildMenu_BG").SetShouldFlushText(true);

        m_PlusButton = GetSVGResource().Find("ButtonPlus_NULL");
        m_MinusButton = GetSVGResource().Find("ButtonMinus_NULL");

        return ret;
    }

    /// <summary>
    /// Rows beyond the list report 0, meaning fully shown; e.g. index 5 with 3 ratios gives 0.
    /// </summary>
    public static float GetItemHideRatio(int index)
    {
        if(m_ItemOffsets.Count > index)
        {
            return m_ItemOffsets[index];
        }
        else
        {
            return 0;
        }
    }

    public override void EnterPage()
    {
        base.EnterPage();

        // Clearing makes RefreshItems re-add every row at 1, so all rows animate in again on each
        // visit.
        m_ItemOffsets.Clear();
        m_Recycling = false;
        m_AmountToRecycle = 1;
        m_RecycleCount.SetText(m_AmountToRecycle.ToString());
        RefreshItems();

        // On iPad-shaped screens the right-hand groups are scaled to 0.8.
        if(MenuRoot.Instance().IsIPadAspect())
        {
            ((GeNode)GetSVGResource().Find("Right:BottomAlign")).SetScale(0.8f);
            ((GeNode)GetSVGResource().Find("Right:TopAlign")).SetScale(0.8f);
        }

        EventManager.Instance().TriggerEvent("opnstore", null);
    }
    
    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if(!base.ExitPage(action))
        {
            return false;
        }
        // Only reached when the base class allowed leaving, so a refused exit keeps the
        // sort-to-top request.
        m_SortToTop = string.Empty;
        return true;
    }

    public override void Process()
    {
        base.Process();
        if(!HasFocus())
        {
            return;
        }

        // Actions run before the forced refresh check, so a confirm that calls ForceRefresh is
        // rebuilt in the same frame.
        HandleMenuActions();
        
        if(GetAnimationPlayer().IsComplete())
        {
            // Row i starts moving only once row i-1 drops below 0.8; at 5 per second a row takes
            // 0.2s to reach 0, and each following row starts about 0.04s after the one before.
            for (int i = 0;i < m_ItemOffsets.Count;i++)
            {
                // There isn't a cleaner way to do this in Unity yet. This simulates an animation_in delay
                if (i == 0 || m_ItemOffsets[i-1] < 0.8f)
                {
                    if (m_ItemOffsets[i] > 0)
                    {
                        m_ItemOffsets[i] -= Time.deltaTime * 5f;
                        // The clamp makes the ratio rest at exactly 0 after an overshooting frame.
                        if (m_ItemOffsets[i] < 0) m_ItemOffsets[i] = 0;
                    }
                }
            }
        }

        if(m_ForceRefresh)
        {
            RefreshItems();
            m_ForceRefresh = false;
        }
    }

    /// <summary>
    /// A pending menu event is handled on its own; only frames without one process raw touches for
    /// the amount buttons and item cards.
    /// </summary>
    private void HandleMenuActions() {
        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if(menuEvent != 0)
        {
            MenuAction action = (MenuAction)menuEvent;

            // A blocked action is still consumed by zeroing MenuEvent.
            if(m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains(action))
            {
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                return;
            }

            switch(action)
            {
                case MenuAction.eExit:
                //exit recycling
                if(m_Recycling)
                {
                    // Plays the pop-out's out sequence without clearing m_Recycling; EnterPage
                    // resets that flag on the next visit.
                    GetSubAnimationPlayer((int)AnimPlayer.eRecycle).PlaySequence("RemoveItem_Out");
                }
                CloseMenu("HUD");
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                break;

                // Plus and minus events are only consumed; the amount changes through the
                // touch-hold logic below.
                case MenuAction.eRecyclePlus:
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                break;

                case MenuAction.eRecycleMinus:
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                break;

                case MenuAction.eRecycleConfirm:
                if(m_Recycling)
                {
                    // Removes the chosen amount, saves the profile, then flags a rebuild so the
                    // list reflects the new count.
                    Economy.Instance().ModifyResourceAmount(m_SelectedItem, -m_AmountToRecycle, false);
                    PlayerProfile.Instance().Save();
                    ForceRefresh();
                    CloseRecycling();
                }
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                break;

                case MenuAction.eRecycleClose:
                CloseRecycling();
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                break;
            }
        }
        // this is the holding logic: if we are currently adjusting, and we aren't selecting...
        else
        {
            // A fresh press on plus or minus steps the amount once at once and starts the 0.5s
            // delay before repeating.
            if(m_RecycleAdjust == 0 && MenuControllers.GetTouchData(0).touchThisFrame)
            {
                if(m_PlusButton.HitTest(GetSVGPos(0)))
                {
                    m_RecycleAdjust = 1;
                    m_ButtonTimer = m_InitalButtonDelay;
                    m_ButtonHeld = m_PlusButton;
                    AdjustRecycleAmount(m_RecycleAdjust);
                }
                else if(m_MinusButton.HitTest(GetSVGPos(0)))
                {
                    m_RecycleAdjust = -1;
                    m_ButtonTimer = m_InitalButtonDelay;
                    m_ButtonHeld = m_MinusButton;
                    AdjustRecycleAmount(m_RecycleAdjust);
                }
            }
            else if(m_RecycleAdjust != 0 && MenuControllers.GetTouchData(0).touchDown && m_ButtonHeld != null && m_ButtonHeld.HitTest(GetSVGPos(0)))
            {
                // While the press stays on the same button the timer runs down; holding plus gives
                // +1 at the press, another at 0.5s, then one every 0.125s (0.625s, 0.75s, ...).
                m_ButtonTimer -= Time.deltaTime;
                if(m_ButtonTimer <= 0)
                {
                    // Adding rather than assigning keeps the overshoot so the repeat rate stays
                    // steady; at most one step is taken per frame.
                    m_ButtonTimer += m_ButtonDelay;
                    AdjustRecycleAmount(m_RecycleAdjust);
                }
            }
            else
            {
                // Releasing or sliding off the button stops the repeat.
                m_RecycleAdjust = 0;
            }


            //scroll through the resource cards to check if they are being clicked. this function only checks if the resource card is pressed, recycling is handled in a separate function
            #region Scrolling

            TouchData[] touches = CameraController.GetInstance().GetTouchData();
            int numTouches = CameraController.GetInstance().GetNumTouches();
            //touching check
            if (numTouches > 0) {
                TouchData touch0 = touches[0];
                if (touch0.touchThisFrame) {
                    // A new press outside the tabs records its position and searches rows for the
                    // card under it, stopping at the first row whose item hit test succeeds.
                    if(!m_Tabs.HitTest(GetSVGPos(0)))
                    {
                        m_TouchDownPosition = touch0.position;
                        for (int i = 0; i < m_ScrollPanel.GetNumMenuOptions(); i++)
                        {
                            MenuOptionStoreRow row = m_ScrollPanel.GetMenuOption(i) as MenuOptionStoreRow;
                           
                            int hit = row.HitTestItems(GetSVGPos(0));
                            if (hit > -1)
                            {
                                // Hidden cards are ignored, but the break below still ends the
                                // search.
                                if (row.m_Items[hit].m_Root.IsVisible())
                                {
                                    if (m_MenuActionWhitelist.Count == 0 || m_MenuActionWhitelist.Contains(MenuAction.eItems))
                                    {
                                        m_ItemWasSelected = true;
                                        m_SelectedItem = row.m_Items[hit].ResourceId;
                                        // A card that can't be recycled closes any open pop-out; a
                                        // recyclable one retitles the pop-out with its localized
                                        // name and resets the amount to 1 without opening it.
                                        if (!row.m_Items[hit].m_CanBeRecycled)
                                        {
                                            CloseRecycling();
                                        }
                                        else
                                        {
                                            m_RecycleTitle.SetText(string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("RecycleItem"), DictionaryManager.Instance().GetDictionary().GetPhrase(m_SelectedItem)));
                                            m_AmountToRecycle = 1;
                                            m_RecycleCount.SetText(m_AmountToRecycle.ToString());
                                        }
                                        if (m_CurrentDisplay != StorageDisplay.eTools)
                                        {
                                            PlayTouchAudio();
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            else if (touches[0].releaseThisFrame && m_ItemWasSelected)
            {
                // On release with no touches left, a movement under 5000 squared units (about
                // 70.7) counts as a tap rather than a drag.
                Vector2 diff = new Vector2(touches[0].position.x, touches[0].position.y) - m_TouchDownPosition;
                if (diff.sqrMagnitude < 5000)
                {
                    for (int i = 0; i < m_ScrollPanel.GetNumMenuOptions(); i++)
                    {
                        MenuOptionStoreRow row = m_ScrollPanel.GetMenuOption(i) as MenuOptionStoreRow;

                        int hit = row.HitTestItems(GetSVGPos(0));
                        // Opens only in inventory mode, for a visible, recyclable card whose id
                        // matches the one pressed, so pressing one card and releasing over another
                        // does nothing.
                        if (hit > -1 && m_CurrentDisplay == StorageDisplay.eInventory)
                        {
                            if (row.m_Items[hit].m_Icon.IsVisible() && m_SelectedItem == row.m_Items[hit].ResourceId && row.m_Items[hit].m_CanBeRecycled)
                            {
                                
                                OpenRecycling();
                              
                            }
                        }                        
                    }
                }
            }
            #endregion
        }        
    }
    
    /// <summary>
    /// Steps the amount, refusing a direction the whitelist omits, then clamps it between 1 and the
    /// owned count.
    /// </summary>
    private void AdjustRecycleAmount(int adjustBy)
    {
        if(m_MenuActionWhitelist.Count > 0)
        {
            if(adjustBy > 0)
            {
                if(!m_MenuActionWhitelist.Contains(MenuAction.eRecyclePlus))
                {
                    return;
                }
            }
            else if(adjustBy < 0)
            {
                if(!m_MenuActionWhitelist.Contains(MenuAction.eRecycleMinus))
                {
                    return;
                }
            }
        }
        // Owning 3 with amount 3, +1 gives min(4, 3) = 3; -1 from 1 gives 0, which is raised to 1
        // below, as is any result when none is owned.
        m_AmountToRecycle = Mathf.Min(m_AmountToRecycle + adjustBy, Economy.Instance().GetResourceAmount(m_SelectedItem));
        if(m_AmountToRecycle < 1)
        {
            m_AmountToRecycle = 1;
        }
        m_RecycleCount.SetText(m_AmountToRecycle.ToString());
    }

    /// <summary>
    /// Rebuilds the title, capacity text and id list for the current mode, then sizes and resets
    /// the scroll panel.
    /// </summary>
    private void RefreshItems()
    {
       
        if (m_CurrentDisplay == StorageDisplay.eInventory)
        {
            m_Title.SetText(string.Format(DictionaryManager.GetPhraseFromDefultDictionary("BuildingLevel"), DictionaryManager.Instance().GetDictionary().GetPhrase("Store"), TechTree.Instance().GetBuildingPeakLevel("Store")));
        }
        else
        {
            m_Title.SetText(string.Format(DictionaryManager.GetPhraseFromDefultDictionary("BuildingLevel"), DictionaryManager.Instance().GetDictionary().GetPhrase("ToolShed"), TechTree.Instance().GetBuildingPeakLevel("ToolShed")));
        }

        m_InventorySpace.SetText(string.Format("{0} / {1}", Economy.Instance().GetStoreUsed(), Economy.Instance().GetStoreCapacity()));
        m_InventorySpace.SetVisible(m_CurrentDisplay == StorageDisplay.eInventory);

        m_StoredResources.Clear();

        if (m_CurrentDisplay == StorageDisplay.eInventory)
        {
            ReadOnlyCollection<string> tools = SettingsDatabase.Instance().GetToolsList();

            Dictionary<string, int> storedResources = Economy.Instance().GetAllResources();

            foreach (KeyValuePair<string, int> pair in storedResources)
            {
                int amount = pair.Value;
                if (amount > 0 && !tools.Contains(pair.Key)) // we don't want to show tools here (their counts can never go above 1 anyway)
                {
                    m_StoredResources.Add(pair.Key);
                }
            }

            // Sorted with the default string comparer; then the sort-to-top id, if listed, moves
            // to index 0.
            m_StoredResources.Sort();

            if(!string.IsNullOrEmpty(m_SortToTop))
            {
                int targetIndex = m_StoredResources.IndexOf(m_SortToTop);
                if(targetIndex > -1)
                {
                    m_StoredResources.RemoveAt(targetIndex);
                    m_StoredResources.Insert(0, m_SortToTop);
                }
            }

            m_ShowIntroducedAtText = false;
        }
        else // this is tools display
        {
            ReadOnlyCollection<string> tools = SettingsDatabase.Instance().GetToolsList();
            // Lists every tool from the settings, owned or not, in settings order.
            m_StoredResources = new List<string>(tools);

            m_ShowIntroducedAtText = true;
        }

        // resources are laid out three to a row, so the virtual size counts rows
        int virtualSize = Mathf.CeilToInt((float)m_StoredResources.Count/MenuOptionStoreRow.ITEMS_PER_ROW);
        
        // Ratios already present are kept, so after a refresh only newly added rows animate in;
        // e.g. going from 2 to 3 rows appends one entry at 1.
        m_ScrollPanel.SetVirtualSize(virtualSize);
        while(virtualSize>m_ItemOffsets.Count) m_ItemOffsets.Add(1f);
        m_ScrollPanel.Reset();
        m_ScrollPanel.RefreshItems();
        
    }

    /// <summary>
    /// The in sequence plays only on the change from closed to open, so repeated taps don't restart
    /// it.
    /// </summary>
    private void OpenRecycling()
    {
        if (m_Recycling == false)
        {
            GetSubAnimationPlayer((int)AnimPlayer.eRecycle).PlaySequence("RemoveItem_In");
            m_Recycling = true;
        }
    }

    /// <summary>
    /// The out sequence plays only if the pop-out was open.
    /// </summary>
    private void CloseRecycling()
    {
        if (m_Recycling)
        {
            m_Recycling = false;
            GetSubAnimationPlayer((int)AnimPlayer.eRecycle).PlaySequence("RemoveItem_Out");
        }
    }

    // used for ensuring that the intro tutorial steps that are dependent on whether the UI is visible aren't served
    // up before the UI is.
    public bool IsFullyOpen() {
        if(!GetAnimationPlayer().IsComplete()) return false;
     
        // we only have to check to see if is fully open if the (virtual) values haven't reached their rest positions.
        // we confirm this by checking that the last element in the list (this has the longest delay) is 0.
        if(m_ItemOffsets.Count>0 && m_ItemOffsets[m_ItemOffsets.Count-1]>0f) return false;
        
        // if we've reached this point, then it isn't animating.
        return true;
    }

    /// <summary>
    /// Returns the live static list, not a copy.
    /// </summary>
    public static List<string> GetReourcesStored()
    {
        return m_StoredResources;
    }


    public static bool ShowIntroducedAtText()
    {
        return m_ShowIntroducedAtText;
    }

    public static void ForceRefresh()
    {
        m_ForceRefresh = true;
    }

    /// <summary>
    /// Takes effect at the next RefreshItems, from EnterPage or a forced refresh.
    /// </summary>
    public static void SetMode(StorageDisplay display)
    {
        m_CurrentDisplay = display;
    }

    /// <summary>
    /// Linear search over the panel's built rows for the first card with this id; null when none
    /// matches.
    /// </summary>
    public SVGEntity GetResourceCard(string resourceId)
    {
        List<MenuOptionStoreRow> rows = m_ScrollPanel.GetMenuOptions<MenuOptionStoreRow>();
        for(int i=0; i<rows.Count; i++)
        {
            MenuOptionStoreRow row = rows[i];
            for(int j=0; j<row.m_Items.Length; j++)
            {
                MenuOptionStoreRow.StoreHouseItem item = row.m_Items[j];
                if(item.ResourceId == resourceId)
                {
                    return item.m_Root;
                }
            }
        }

        // Fail!!
        return null;
    }

    public string GetSelectedItem()
    {
        return m_SelectedItem;
    }

    public int GetAmountToRecycle()
    {
        return m_AmountToRecycle;
    }

    /// <summary>
    /// True only once the pop-out is open and its in sequence has finished.
    /// </summary>
    public bool IsShowingRecyclePopout()
    {
        return m_Recycling && GetSubAnimationPlayer((int)AnimPlayer.eRecycle).Finished();
    }

    public static void SetSortToTop(string resourceId)
    {
        m_SortToTop = resourceId;
    }

    /// <summary>
    /// Duplicates are harmless since lookups use Contains; any entry blocks every unlisted action,
    /// item taps and amount steps included.
    /// </summary>
    public void WhitelistMenuAction(MenuAction action)
    {
        m_MenuActionWhitelist.Add(action);
    }

    /// <summary>
    /// Restores the default of allowing every action.
    /// </summary>
    public void ClearMenuActionWhitelist()
    {
        m_MenuActionWhitelist.Clear();
    }
}
