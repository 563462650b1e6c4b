/*
 * Drives a slide-out panel that shows what upgrading one building to its next level costs and
 * gains, and lets the player pay for it. SetBuilding must be called before the page is entered.
 * EnterPage then reads the economy entries for the building's current, next and highest levels and
 * fills the SVG texts, renders, health bars and up to four ingredient slots bound once in
 * Instance. While focused, Process reads the shared menu event each frame and filters it through
 * an optional whitelist. It then exits to the HUD, spends the next level's resources with
 * OnPurchase as the callback, or opens a source popup for a clicked ingredient, clearing each
 * handled event. ExitPage clears the building.
 */
using Jet;
using Debug = Jet.Debug;
using Jet.SVG;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;


public class MenuLayerHUDUpgrade : MenuLayerSlideOutMenu
{
    #region Inner Classes

    /// <summary>
    /// Codes posted by the SVG buttons; Process casts the shared event int straight to this enum.
    /// The four ingredient codes must stay consecutive, because the slot index is computed as the
    /// event minus eIngredient0.
    /// </summary>
    public enum MenuAction
    {
        eExit = 501,
        eUpgrade = 502,
        eDummy = 503,
        eIngredient0 = 510,
        eIngredient1 = 511,
        eIngredient2 = 512,
        eIngredient3 = 513
    };

    /// <summary>
    /// Binds one cost row of the SVG: a root entity plus child icon, title and count, found by
    /// appending "_Icon", "_Title" and "_Count" to the root name, so root "Item2" uses
    /// "Item2_Icon", "Item2_Title" and "Item2_Count".
    /// </summary>
    public class UpgradeResource
    {
        public SVGEntity m_Root;
        public SVGText m_Title;
        public SVGText m_Quantity;
        public SVGImage m_Icon;
        public string m_ItemId;

        public UpgradeResource(SVGResource svgResource, string rootName)
        {
            m_Root = svgResource.Find(rootName);
            m_Icon = svgResource.FindImage(string.Format("{0}_Icon", rootName));
            m_Title = svgResource.FindText(string.Format("{0}_Title", rootName));
            m_Quantity = svgResource.FindText(string.Format("{0}_Count", rootName));
        }

        public void SetVisible(bool visible)
        {
            m_Root.SetVisible(visible);
        }

        /// <summary>
        /// Writes "have / required", so 3 owned of 5 needed shows "3 / 5" in the warning colour;
        /// owning as many or more uses the OK colour. It also sets the row visible.
        /// </summary>
        public void SetQuanitiy(int required, int have)
        {
            m_Quantity.SetText(string.Format("{0} / {1}", have, required));
            SetVisible(true);

            // Set text color
            if (required > have)
            {
                m_Quantity.SetFillColour(GameConfig.COLOR_WARNING);
            }
            else
            {
                m_Quantity.SetFillColour(GameConfig.COLOR_OK);
            }
        }

        /// <summary>
        /// The title shows the item's phrase; the ingredient click handler reads m_ItemId to open
        /// the resource source popup.
        /// </summary>
        public void SetItem(string itemId)
        {
            m_ItemId = itemId;
            m_Title.SetTextTag(itemId);
            Singleton<Economy>.Instance().SetResourceIcon(m_Icon, itemId);
        }
    }

    #endregion

    /// <summary>
    /// The building on show: set by SetBuilding before entering and cleared on a successful exit.
    /// The refresh and purchase paths dereference it without checks while the page is open.
    /// </summary>
    private Building m_Building = null;

    private SVGImage m_CurrentRender;
    private SVGImage m_FutureRender;
    private SVGText m_UpgradeToLevel;
    private SVGText m_Title;
    private SVGText m_TimeCost;
    private SVGText m_CoinCost;
    private SVGImage m_BankNote;
    private UpgradeResource m_ResourcePeople;
    private UpgradeResource m_ResourceUpgrade;
    private SVGEntity m_Upgrade;
    private SVGEntity m_PreReq;
    private SVGText m_PreReqExplanation;

    private SVGText m_HealthIncreaseText;
    private SVGPanel m_HealthCurrent;
    private SVGPanel m_HealthNext;
    private SVGEntity m_HealthNull;

    /// <summary>
    /// Four fixed ingredient slots bound in Instance. CreateItemIfRequired fills them in order, and
    /// the ingredient cases in Process index into this list.
    /// </summary>
    private List<UpgradeResource> m_Items = new List<UpgradeResource>();
    private SVGEntity m_ItemsNull;

    /// <summary>
    /// While empty, every action is accepted. Once any action is added, Process swallows all events
    /// not in the list.
    /// </summary>
    private List<MenuAction> m_MenuActionWhitelist = new List<MenuAction>();

    /// <summary>
    /// Binds the SVG elements once. Later code uses these results without null checks, so the named
    /// elements must exist in the layer's SVG resource.
    /// </summary>
    public override bool Instance()
    {
        bool resourceLoaded = base.Instance();

        // Current and future images
        m_CurrentRender = GetSVGResource().FindImage("Current_Image");
        m_FutureRender = GetSVGResource().FindImage("Future_Image");

        m_TimeCost = GetSVGResource().FindText("Time");
        m_CoinCost = GetSVGResource().FindText("Price");

        SVGEntity currentHp = GetSVGResource().Find("HealthCurrent");
        SVGEntity newHp = GetSVGResource().Find("HealthNew");

        // The 'as' cast gives null if the entity is not an SVGPanel, and RefreshItems calls
        // SetHorizontalFillCrop on both of these.
        m_HealthCurrent = GetSVGResource().Find("HealthCurrent") as SVGPanel;
        m_HealthNext = GetSVGResource().Find("HealthNew") as SVGPanel;

        m_ItemsNull = GetSVGResource().Find("Items_Null");
        m_Items.Add(new UpgradeResource(GetSVGResource(), "Item0"));
        m_Items.Add(new UpgradeResource(GetSVGResource(), "Item1"));
        m_Items.Add(new UpgradeResource(GetSVGResource(), "Item2"));
        m_Items.Add(new UpgradeResource(GetSVGResource(), "Item3"));

        // People cost
        m_ResourcePeople = new UpgradeResource(GetSVGResource(), "People");
        m_ResourceUpgrade = new UpgradeResource(GetSVGResource(), "Benefit");
        m_BankNote = GetSVGResource().FindImage("BankNote");
        m_Upgrade = GetSVGResource().Find("Upgrade_Null");
        m_PreReq = GetSVGResource().Find("PreReq_Null");
        m_PreReqExplanation = GetSVGResource().FindText("PreReqExplanation");

        m_HealthIncreaseText = GetSVGResource().FindText("Health_Increase");
        m_HealthNull = GetSVGResource().Find("Health_NULL");

        // Title
        m_Title = GetSVGResource().FindText("Upgrade_001");
        m_UpgradeToLevel = GetSVGResource().FindText("UpgradeToLevel");

        return resourceLoaded;
    }

    public override void EnterPage()
    {
        base.EnterPage();

        Jet.Debug.Assert(m_Building != null, "Cannot upgrade a null building. Did you call SetBuilding?");

        // RefreshItems runs on every entry, so costs, owned amounts and prerequisites reflect the
        // state when the page opens rather than when it was first built.
        RefreshItems();

        // On iPad-shaped screens the two left-hand groups are shrunk to 80% to fit.
        if (MenuRoot.Instance().IsIPadAspect())
        {
            GetSVGResource().Find("Left:AlignTop").SetScale(0.8f);
            GetSVGResource().Find("Left:AlignBottom").SetScale(0.8f);
        }
    }

    public override bool ExitPage(Jet.Menus.eMenuAction action = Jet.Menus.eMenuAction.eAction_Select)
    {
        // The building is cleared only when the base class accepts the exit; a refused exit keeps
        // the page and its building intact.
        bool exited = base.ExitPage(action);
        if (!exited)
        {
            return false;
        }
        m_Building = null;
        return true;
    }

    public override bool Animate()
    {
        return base.Animate();
    }

    public override void Process()
    {
        base.Process();

        // When unfocused, the shared event is left untouched so the focused layer can consume it.
        if (!HasFocus())
        {
            return;
        }

        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (menuEvent != (int)MenuLayerGlobalNav.MenuAction.eAction_None)
        {
            MenuAction menuAction = (MenuAction)menuEvent;

            // Prohibited events return
            if (m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains(menuAction))
            {
                MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuLayerGlobalNav.MenuAction.eAction_None;
                return;
            }

            switch (menuAction)
            {
                case MenuAction.eExit:
                    GameWorld.GetInstance().CancelCurrentSelection();
                    MenuRoot.Instance().StartMenu("HUD", false);
                    MenuLayerHUDBuildMenu.ShowOnEnter();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuLayerGlobalNav.MenuAction.eAction_None;
                    break;

                case MenuAction.eUpgrade:
                    ResourceBundle ingredients = new ResourceBundle();

                    // With the cheat flag set, the bundle stays empty and the upgrade costs
                    // nothing. Otherwise it is filled from the next level's economy entry.
                    // OnPurchase is passed as the callback that starts the upgrade, and the world
                    // selection is cancelled straight away.
                    if (!GameCheats.BUILD_MENU_IS_FREE)
                    {
                        ingredients.PopulateFromEconomy(EconomyDatabase.Instance().GetEntry(m_Building.GetDatabaseID(), m_Building.GetLevel() + 1), false);
                    }
                    Singleton<Economy>.Instance().SpendResources(ingredients, OnPurchase, null);
                    GameWorld.GetInstance().CancelCurrentSelection();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuLayerGlobalNav.MenuAction.eAction_None;
                    break;

                case MenuAction.eIngredient0:
                case MenuAction.eIngredient1:
                case MenuAction.eIngredient2:
                case MenuAction.eIngredient3:
                    // For example, eIngredient2 (512) minus eIngredient0 (510) gives slot 2. The
                    // popup uses the item id that SetItem stored for that slot, and it opens only
                    // when a next-level entry exists.
                    int index = menuEvent - (int)MenuAction.eIngredient0;
                    EconomyLevelData data = EconomyDatabase.Instance().GetEntry(m_Building.GetDatabaseID(), m_Building.GetLevel() + 1);
                    if (data != null)
                    {
                        TechTree.Instance().ShowResourceSourcePopup(m_Items[index].m_ItemId);
                    }

                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuLayerGlobalNav.MenuAction.eAction_None;
                    break;
            }
        }
    }

    /// <summary>
    /// Must be called before the page is entered; EnterPage asserts that a building is set.
    /// </summary>
    public void SetBuilding(Building toUpgrade)
    {
        m_Building = toUpgrade;
    }

    /// <summary>
    /// True once the layer's animation player reports its current sequence as complete.
    /// </summary>
    public bool IsOpen()
    {
        return GetAnimationPlayer().IsComplete();
    }

    private void RefreshItems()
    {
        // If either the current or the next entry is missing, for example because the building is
        // already at its top level, nothing below the title is updated.
        EconomyLevelData current = EconomyDatabase.Instance().GetEntry(m_Building.GetDatabaseID(), m_Building.GetLevel());
        EconomyLevelData next = EconomyDatabase.Instance().GetEntry(m_Building.GetDatabaseID(), m_Building.GetLevel() + 1);

        m_Title.SetText(string.Format(DictionaryManager.GetPhraseFromDefultDictionary("BuildingLevel"),
            DictionaryManager.Instance().GetDictionary().GetPhrase(m_Building.GetDatabaseID()), m_Building.GetLevel()));

        // Walks up from the next level until the database returns null, leaving nextMax as the
        // highest defined level. For example, a building at level 2 with entries up to level 5
        // ends with nextMax at level 5. If next is null, nextMax stays null.
        EconomyLevelData nextMax = next;
        for(int level = m_Building.GetLevel() + 1; ; ++level)
        {
            EconomyLevelData maxLevelData = EconomyDatabase.Instance().GetEntry(m_Building.GetDatabaseID(), level);
            if(maxLevelData == null)
            {
                break;
            }
            nextMax = maxLevelData;
        }

        if (next != null && current != null && nextMax != null)
        {
            m_TimeCost.SetNumber(next.GetBuildTime(), SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
            // "N0" with the invariant culture groups thousands the same on every device locale, so
            // 12500 becomes "12,500".
            m_CoinCost.SetText(next.m_BuildCostCoins.ToString("N0", CultureInfo.InvariantCulture));

            if (next.m_BuildCostCoins > Singleton<Economy>.Instance().Coins)
            {
                m_CoinCost.SetFillColour(GameConfig.COLOR_WARNING);
            }
            else
            {
                m_CoinCost.SetFillColour(GameConfig.COLOR_OK);
            }

            current.LoadBuildingRender(m_CurrentRender);
            next.LoadBuildingRender(m_FutureRender);

            // The "+N" text is hidden when N is 0 or less, and the whole row is hidden when no
            // bonus image is set.
            int bonus = next.m_UpgradeBonusAmount;

            m_ResourceUpgrade.m_Quantity.SetText("+" + bonus.ToString());
            m_ResourceUpgrade.m_Icon.SetTexture(next.m_UpgradeBounsImage);
            m_ResourceUpgrade.m_Quantity.SetVisible(bonus > 0);
            m_ResourceUpgrade.m_Icon.SetVisible(!string.IsNullOrEmpty(next.m_UpgradeBounsImage));
            m_ResourceUpgrade.m_Root.SetVisible(!string.IsNullOrEmpty(next.m_UpgradeBounsImage));

            m_UpgradeToLevel.SetText(string.Format(DictionaryManager.GetPhraseFromDefultDictionary("UpgradeToLevel"),
                m_Building.GetLevel() + 1));

            // The HP gain is floored to a whole number, and the health row is shown only when the
            // gain is positive.
            int healthIncrease = Mathf.FloorToInt(next.m_HP - current.m_HP);
            m_HealthNull.SetVisible(healthIncrease > 0);
            m_HealthIncreaseText.SetText("+" + healthIncrease.ToString());
            
            // Both bars are fractions of the highest level's HP. For example, current 200, next
            // 300 and max 500 give crops of 0.4 and 0.6. If the max HP is zero or less, the
            // current bar fills completely and the next bar is empty.
            float hpCurrent = 1.0f;
            if (nextMax.m_HP > 0)
            {
                hpCurrent = current.m_HP / nextMax.m_HP;
            }
            float hpNext = 0f;
            if (nextMax.m_HP > 0)
            {
                hpNext = next.m_HP / nextMax.m_HP;
            }
            
            m_HealthCurrent.SetHorizontalFillCrop(hpCurrent);
            m_HealthNext.SetHorizontalFillCrop(hpNext);
         
            m_ResourcePeople.SetVisible(next.m_BuildCostPeople > 0);
            // The people requirement is compared against the people currently available, using the
            // same colour rule as the ingredients.
            m_ResourcePeople.SetQuanitiy(next.m_BuildCostPeople, GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount());

            // All slots are hidden first, so slots filled for a previously shown building do not
            // linger.
            for (int ingredient = 0; ingredient < m_Items.Count; ingredient++)
            {
                m_Items[ingredient].SetVisible(false);
            }

            // itemIndex counts the filled slots. Only costs above zero take a slot, in the
            // dictionary's enumeration order.
            int itemIndex = 0;
            foreach (KeyValuePair<string, int> resource in next.m_ResourceCosts)
            {
                CreateItemIfRequired(resource.Value, Singleton<Economy>.Instance().GetResourceAmount(resource.Key), resource.Key, ref itemIndex);
            }

            // The items group is shifted and scaled to suit the number of filled slots. With zero
            // filled slots, the group keeps whatever position and scale it already had.
            if(itemIndex == 1)
            {
                m_ItemsNull.SetPositionX(-3f);
                m_ItemsNull.SetScale(1.25f);
            }
            else if(itemIndex == 2)
            {
                m_ItemsNull.SetPositionX(-111f);
                m_ItemsNull.SetScale(1.25f);
            }
            else if (itemIndex == 3)
            {
                m_ItemsNull.SetPositionX(-213f);
                m_ItemsNull.SetScale(1.25f);
            }
            else if (itemIndex == 4)
            {
                m_ItemsNull.SetPositionX(-314f);
                m_ItemsNull.SetScale(1.0f);
            }

            // When the prerequisites are not met, the upgrade button is hidden and failReason's
            // explanation is shown in its place.
            TechTree.PreReqFailure failReason = new TechTree.PreReqFailure();
            if (!TechTree.Instance().HasBuildingMetPrerequisites(EconomyDatabase.Instance().GetEntry(next.m_Id, m_Building.GetLevel() + 1), ref failReason))
            {
                m_Upgrade.SetVisible(false);
                m_PreReq.SetVisible(true);
                m_PreReqExplanation.SetText(failReason.GetExplanation());
            }
            else
            {
                m_Upgrade.SetVisible(true);
                m_PreReq.SetVisible(false);
            }
        }
    }

    /// <summary>
    /// A cost of zero or less is skipped. Once all four slots are used, further ingredients are
    /// logged and left undisplayed, and itemIndex is not advanced.
    /// </summary>
    private void CreateItemIfRequired(int cost, int owned, string titleTag, ref int itemIndex)
    {
        if (cost > 0)
        {
            if (itemIndex >= m_Items.Count)
            {
                Jet.Debug.LogError("Not enough items to display " + titleTag + ". Player may not be charged");
                return;
            }
            m_Items[itemIndex].SetQuanitiy(cost, owned);
            m_Items[itemIndex].SetItem(titleTag);
            ++itemIndex;
        }
    }

    /// <summary>
    /// Handed to SpendResources as its callback. It reads m_Building, so the building must still be
    /// set when the callback fires, and then it returns to the HUD.
    /// </summary>
    public void OnPurchase()
    {
        m_Building.StartUpgrade(m_Building.GetLevel() + 1);
        MenuRoot.Instance().StartMenu("HUD", false);
    }

    /// <summary>
    /// Entries accumulate and duplicates are kept. ClearMenuActionWhitelist restores the accept-all
    /// state.
    /// </summary>
    public void WhitelistMenuAction(MenuAction action)
    {
        m_MenuActionWhitelist.Add(action);
    }

    public void ClearMenuActionWhitelist()
    {
        m_MenuActionWhitelist.Clear();
    }

    #region Overriden functions from MenuLayer

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }

    #endregion // Overriden functions from MenuLayer
}
