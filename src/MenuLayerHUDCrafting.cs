/*
 * Runs the crafting page for the selected crafting building. It lists that building's recipes in a
 * scroll panel and shows the chosen recipe's ingredients, and the player drags a recipe card onto
 * the queue area to spend resources and start crafting. Instance binds numbered SVG nodes to card
 * wrappers, EnterPage picks the building and builds the lists, and Process runs every frame to
 * handle menu events, drag gestures and queue refresh. The static recipe list and item offsets are
 * shared through GetRecipes and GetItemHideRatio, and the offsets drive a staggered slide-in of
 * the cards. Whitelists can narrow the recipes shown and the menu events acted on, and queue
 * popups act on the slot stored in m_QueueIndex.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jet;
using Debug = Jet.Debug;
using Jet.IO;
using Jet.Actions;
using Jet.Menus;
using Jet.Utils;
using Jet.SVG;

/// <summary>
/// Builds on the slide-out menu base, which supplies the animation players, SVG lookups, focus
/// state and touch positions used throughout.
/// </summary>
public class MenuLayerHUDCrafting : MenuLayerSlideOutMenu
{
    /// <summary>
    /// Values are compared against the integer MenuEvent in the menu vars. Each group is
    /// contiguous, so a slot index is the event minus the group's first value: eQueue3 (823) minus
    /// eQueue0 (820) gives slot 3.
    /// </summary>
    public enum MenuAction
    {
        eExit = 801,
        eIngredient0 = 810,
        eIngredient1 = 811,
        eIngredient2 = 812,
        eIngredient3 = 813,
        eTool = 815,
        eQueue0 = 820,
        eQueue1 = 821,
        eQueue2 = 822,
        eQueue3 = 823,
        eQueue4 = 824,
        eRecipe0 = 830,
        eRecipe1 = 831,
        eRecipe2 = 832,
        eRecipe3 = 833,
        eRecipe4 = 834,
    };

    /// <summary>
    /// Used as the index of the sub animation player that plays the details and tray sequences.
    /// </summary>
    private enum AnimPlayer
    {
        eDetails,
    };

    /// <summary>
    /// Set when a release over the queue target is accepted, cleared on exit, and reported by
    /// CraftingWasRequestedThisVisit.
    /// </summary>
    private bool m_CraftRequestedThisVisit = false;
    /// <summary>
    /// True while the drag card follows the first touch. It decides which half of the touch
    /// handling in Process runs.
    /// </summary>
    private bool m_Dragging = false;
    /// <summary>
    /// Drop region: a drag only tries to queue a craft when it is released over this node.
    /// </summary>
    private SVGEntity m_QueueTarget = null;
    private MenuScrollPanel m_ScrollPanel = null;
    private SVGText m_WarningText = null;
    private SVGText m_RecipeName = null;
    private SVGImage m_DragCard = null;
    private SVGText m_Title = null;
    private CraftingBuilding m_SelectedBuilding = null;
    private CraftingData m_SelectedRecipe = null;
    /// <summary>
    /// Slot chosen by the last queue tap. The popup callbacks read it later, so it must still point
    /// at the same slot when the player answers.
    /// </summary>
    private int m_QueueIndex = 0;
    /// <summary>
    /// Offset from the touch point to the picked card's root, so the drag card keeps the same grip
    /// while it moves.
    /// </summary>
    private Vector2 m_TouchOffset = new Vector2();
    /// <summary>
    /// Premium price worked out from the tapped task's remaining time when the speed-up popup
    /// opens.
    /// </summary>
    private int m_PremiumCost = 0;
    private List<RecipeCard> m_RecipeCards = new List<RecipeCard>();
    private List<QueueCard> m_QueueCards = new List<QueueCard>();
    private List<IngredientCard> m_IngredientCards = new List<IngredientCard>();
    /// <summary>
    /// Static and returned by GetRecipes. Holds unlocked recipes, then greyed ones, then owned
    /// tools, in that order.
    /// </summary>
    private static List<CraftingData> m_FilteredRecipes = new List<CraftingData>();
    /// <summary>
    /// Static flag, true from EnterPage until a successful ExitPage.
    /// </summary>
    private static bool m_IsShowing = false;
    private bool m_TrayShown = false;
    private bool m_LockScroller = false;
    /// <summary>
    /// Touch position at pickup. The drag distance and bearing are measured from here to choose
    /// between dragging and scrolling.
    /// </summary>
    private Vector2 m_SelectedFromPosition = new Vector2();
    /// <summary>
    /// Static per-item hide ratio, where 1 is fully hidden and 0 is fully shown. It is cleared on
    /// each entry so the cards slide in again.
    /// </summary>
    private static List<float> m_ItemOffsets = new List<float>();
    /// <summary>
    /// When empty, every recipe that passes the other filters is listed.
    /// </summary>
    private List<string> m_RecipeWhitelist = new List<string>();
    /// <summary>
    /// When empty, every event is handled. Otherwise any event not listed is consumed without
    /// effect.
    /// </summary>
    private List<MenuAction> m_MenuActionWhitelist = new List<MenuAction>();
    /// <summary>
    /// Raised on each unfocused frame so the lists are rebuilt once when focus comes back.
    /// </summary>
    private bool m_RefreshRequired = false;

    /// <summary>
    /// Each numbered search starts at 0 and stops at the first missing name. The number of cards
    /// therefore equals the count of consecutive nodes: Recipe0 to Recipe4 gives five recipe cards.
    /// </summary>
    public override bool Instance()
    {
        bool result = base.Instance();

        // Holds the recipe options. Its virtual index maps a visible card to a position in the
        // filtered list.
        m_ScrollPanel = FindScrollPanel("Recipes");

        // misc tooltips
        m_WarningText = GetSVGResource().FindText("WarningText");

        // recipes
        int idx = 0;
        while (true)
        {
            // Because the loop stops at the first gap, a missing Recipe2 means Recipe3 and later
            // are never bound.
            SVGEntity node = GetSVGResource().Find("Recipe" + idx);
            if (node == null)
            {
                break;
            }
            RecipeCard recipeCard = new RecipeCard();
            recipeCard.SetMenuData(node);
            ++idx;
            m_RecipeCards.Add(recipeCard);
        }

        // queue items
        idx = 0;
        while (true)
        {
            SVGEntity node = GetSVGResource().Find("Queue" + idx);
            if (node == null)
            {
                break;
            }
            QueueCard queueCard = new QueueCard();
            // Child names inside each queue node carry no number, so every QueueN node is expected
            // to hold the same set of names.
            queueCard.m_Root = node;
            queueCard.m_Instruction = node.Find<SVGText>("CraftInstruction");
            queueCard.m_Image = node.Find(node, "QueueIcon", typeof(SVGImage)) as SVGImage;
            queueCard.m_Qty = node.Find(node, "QueueQty", typeof(SVGText)) as SVGText;
            queueCard.m_Time = node.Find(node, "QueueTime", typeof(SVGText)) as SVGText;
            queueCard.m_PremiumIcon = node.Find(node, "PC_Icon", typeof(SVGImage)) as SVGImage;
            queueCard.m_PremiumCost = node.Find(node, "VAR:CraftSlotCost", typeof(SVGText)) as SVGText;
            ++idx;
            m_QueueCards.Add(queueCard);
        }
        // The unnumbered "Queue" node is the drop area, separate from the Queue0, Queue1 and later
        // slot nodes.
        m_QueueTarget = GetSVGResource().Find("Queue");

        // selected recipe
        idx = 0;
        while (true)
        {
            SVGEntity node = GetSVGResource().Find("Ingredient" + idx);
            if (node == null)
            {
                break;
            }
            IngredientCard ingredientCard = new IngredientCard();
            ingredientCard.m_Root = node;
            // Ingredient children carry their parent's index, for example Ingredient2 holds
            // IngredientIcon2, IngredientQty2 and IngredientTitle2.
            ingredientCard.m_Image = (node.Find(node, "IngredientIcon" + idx, typeof(SVGImage))) as SVGImage;
            ingredientCard.m_Qty = (node.Find(node, "IngredientQty" + idx, typeof(SVGText))) as SVGText;
            ingredientCard.m_Title = (node.Find(node, "IngredientTitle" + idx, typeof(SVGText))) as SVGText;
            ++idx;
            m_IngredientCards.Add(ingredientCard);
        }
        m_DragCard = GetSVGResource().FindImage("DragCard");
        m_Title = GetSVGResource().FindText("BuildingName");
        m_RecipeName = GetSVGResource().FindText("VAR:ItemName");
        GetSVGResource().Find("HUD_BuildMenu_BG").SetShouldFlushText(true);
        GetSVGResource().Find("DialogTitle_BG1").SetShouldFlushText(true);

        return result;
    }

    /// <summary>
    /// Order matters here. The offsets are cleared before UpdateItems so that it refills them with
    /// 1.0 for every recipe, and each card then starts hidden and slides in.
    /// </summary>
    public override void EnterPage()
    {
        base.EnterPage();

        m_ItemOffsets.Clear();
        m_IsShowing = true;
        // Process, UpdateItems and UpdateQueue all read this building, hence the assertion that a
        // crafting building is selected.
        m_SelectedBuilding = GameWorld.GetInstance().GetSelectedBuilding() as CraftingBuilding;
        Jet.Debug.Assert(m_SelectedBuilding != null, "Selected building must not be null!");
        UpdateItems();
        // The BuildingLevel phrase is formatted with the building's localised name and its current
        // level.
        m_Title.SetText(string.Format(DictionaryManager.GetPhraseFromDefultDictionary("BuildingLevel"),
            DictionaryManager.Instance().GetDictionary().GetPhrase(m_SelectedBuilding.GetDatabaseID()),
            m_SelectedBuilding.GetLevel()));
        m_Dragging = false;

        // On iPad-shaped screens, both right-hand panels and the drag card are shrunk to 80%.
        if (MenuRoot.Instance().IsIPadAspect())
        {
            GetSVGResource().Find("Right:TopAlign").SetScale(0.8f);
            GetSVGResource().Find("Right:BottomAlign").SetScale(0.8f);
            GetSVGResource().Find("DragCard").SetScale(0.8f);
        }
        // The tray starts closed, using the closed-tray out animation. OpenTray later switches the
        // page to "CraftMenu_Out".
        m_TrayShown = false;
        SetOutAnimation("CraftMenu_Out2");
        GetSubAnimationPlayer((int)AnimPlayer.eDetails).PlaySequence("CraftMenu_In", 0, 1.0f, false, 0.0f);
        // Opens the tray at once when the building has a running or finished task, so the queue is
        // visible before any recipe is picked.
        if (m_SelectedBuilding.GetNextTaskToComplete() != null || m_SelectedBuilding.GetFirstCompleteTask() != null)
        {
            OpenTray();
        }
    }

    /// <summary>
    /// The page's state is reset only when the base class accepts the exit. A refused exit keeps
    /// the selection and the flags.
    /// </summary>
    public override bool ExitPage(Jet.Menus.eMenuAction action = Jet.Menus.eMenuAction.eAction_Select)
    {
        bool exited = base.ExitPage(action);
        if (!exited)
        {
            return false;
        }
        m_SelectedRecipe = null;
        m_IsShowing = false;
        m_CraftRequestedThisVisit = false;
        return exited;
    }

    public override bool Animate()
    {
        return base.Animate();
    }

    /// <summary>
    /// Runs every frame. While another layer has focus it only marks a refresh and returns, so no
    /// input or animation is processed underneath.
    /// </summary>
    public override void Process()
    {
        base.Process();
        if (!HasFocus())
        {
            m_RefreshRequired = true;
            return;
        }
        else
        {
            // delay refreshing the items until the menu gets focus
            if (m_RefreshRequired)
            {
                UpdateItems();
                m_RefreshRequired = false;
            }
        }

        // Staggered slide-in: item i shrinks only once item i-1 is below 0.8, at 5 units a second.
        // At a 0.016 s frame each step is 0.08, so item 0 reaches 0.76 after three frames and item
        // 1 then starts.
        if (GetAnimationPlayer().IsComplete())
        {
            for (int i = 0; i < m_ItemOffsets.Count; ++i)
            {
                if (i == 0 || m_ItemOffsets[i - 1] < 0.8f)
                {
                    if (m_ItemOffsets[i] > 0.0f)
                    {
                        m_ItemOffsets[i] -= Time.deltaTime * 5.0f;
                        if (m_ItemOffsets[i] < 0.0f)
                        {
                            m_ItemOffsets[i] = 0.0f;
                        }
                    }
                }
            }
        }

        // Shows the warning while the store is full.
        m_WarningText.SetVisible(Economy.Instance().IsStoreFull());

        // Each handled case writes 0 back to MenuEvent so the event is acted on once. Values that
        // match no case are left in place.
        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (menuEvent != 0)
        {
            MenuAction menuAction = (MenuAction)menuEvent;
            if (m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains(menuAction))
            {
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
            }
            else
            {
                switch (menuAction)
                {
                    case MenuAction.eIngredient0:
                    case MenuAction.eIngredient1:
                    case MenuAction.eIngredient2:
                    case MenuAction.eIngredient3:
                        {
                            // The index 0 to 3 selects resource A, B, C or D of the selected
                            // recipe, and that resource's source popup is shown.
                            int idx = (MenuRoot.Instance().GetMenuVars().MenuEvent - (int)MenuAction.eIngredient0);
                            switch (idx)
                            {
                                case 0:
                                    {
                                        if (m_SelectedRecipe != null && !String.IsNullOrEmpty(m_SelectedRecipe.m_ResourceA))
                                            TechTree.Instance().ShowResourceSourcePopup(m_SelectedRecipe.m_ResourceA);
                                    }
                                    break;
                                case 1:
                                    {
                                        if (m_SelectedRecipe != null && !String.IsNullOrEmpty(m_SelectedRecipe.m_ResourceB))
                                            TechTree.Instance().ShowResourceSourcePopup(m_SelectedRecipe.m_ResourceB);
                                    }
                                    break;
                                case 2:
                                    {
                                        if (m_SelectedRecipe != null && !String.IsNullOrEmpty(m_SelectedRecipe.m_ResourceC))
                                            TechTree.Instance().ShowResourceSourcePopup(m_SelectedRecipe.m_ResourceC);
                                    }
                                    break;
                                case 3:
                                    {
                                        if (m_SelectedRecipe != null && !String.IsNullOrEmpty(m_SelectedRecipe.m_ResourceD))
                                            TechTree.Instance().ShowResourceSourcePopup(m_SelectedRecipe.m_ResourceD);
                                    }
                                    break;
                            }
                            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                            break;
                        }

                    // The tool slot opens the source popup for the recipe's tool, if the recipe
                    // has one.
                    case MenuAction.eTool:
                        {
                            if (m_SelectedRecipe != null && !String.IsNullOrEmpty(m_SelectedRecipe.m_ToolId))
                                TechTree.Instance().ShowResourceSourcePopup(m_SelectedRecipe.m_ToolId);
                            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                            break;
                        }

                    case MenuAction.eExit:
                        {
                            CloseMenu("HUD");
                            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                            break;
                        }

                    // A slot with a task offers harvest or discard when the task is finished, and
                    // speed-up or discard when it is not. An empty locked slot starts a slot
                    // purchase, and an empty unlocked slot does nothing.
                    case MenuAction.eQueue0:
                    case MenuAction.eQueue1:
                    case MenuAction.eQueue2:
                    case MenuAction.eQueue3:
                    case MenuAction.eQueue4:
                        {
                            // Stored for the popup callbacks, which run after this frame.
                            m_QueueIndex = MenuRoot.Instance().GetMenuVars().MenuEvent - (int)MenuAction.eQueue0;
                            if (m_QueueCards[m_QueueIndex].HasRecipe())
                            {
                                if (m_QueueCards[m_QueueIndex].IsRecipeComplete())
                                {
                                    // Strict comparison: with capacity 100 and 100 used, the
                                    // player is offered a discard instead of a harvest.
                                    if (Economy.Instance().GetStoreCapacity() > Economy.Instance().GetStoreUsed())
                                    {
                                        OnHarvest();
                                        AudioManager.Instance().PlaySFX("SFX_PositiveSmall", 1.0f, false);
                                    }
                                    else
                                    {
                                        MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
                                        data.m_Title = string.Empty;
                                        data.m_Message = "StoreFull";
                                        data.AddOption("Discard", OnCancel);
                                        data.AddOption("Cancel");
                                        MenuLayerGenericPopup.QueuePopup(data);
                                    }
                                }
                                else
                                {

                                    // Priced from the time left at the moment the popup opens.
                                    m_PremiumCost = Economy.Instance().ConvertTimeToPremium(m_QueueCards[m_QueueIndex].GetRecipe().GetTimeRemaining());
                                    MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
                                    data.m_Title = "Crafting";
                                    data.m_Message = "SpeedUpOrCancel";
                                    // Called while the popup is up, so it can close itself when
                                    // the task finishes.
                                    data.m_UpdateCallback = OnUpdatePremiumPopup;
                                    data.AddOption("SpeedUp", OnRequestSpeedUp);
                                    data.AddOption("Discard", OnCancel);
                                    data.AddOption("Cancel");
                                    MenuLayerGenericPopup.QueuePopup(data);
                                }
                            }
                            else if (m_QueueCards[m_QueueIndex].IsLocked())
                            {
                                m_SelectedBuilding.PurchaseCraftingSlot();
                            }
                            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                            break;
                        }

                    // Recipe events only hide the drag card. Selection and dragging come from the
                    // hit test on touches below.
                    case MenuAction.eRecipe0:
                    case MenuAction.eRecipe1:
                    case MenuAction.eRecipe2:
                    case MenuAction.eRecipe3:
                    case MenuAction.eRecipe4:
                        {
                            m_DragCard.SetVisible(false);
                            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                            break;
                        }
                }
            }
        }

        // On a new touch, each recipe card image is hit-tested. Cards whose slot index is not
        // below the filtered count are skipped.
        if (!m_Dragging)
        {
            if (MenuControllers.GetTouchData(0).touchThisFrame)
            {
                Vector2 position = GetSVGPos(0);
                for (int i = 0; i < m_RecipeCards.Count; ++i)
                {
                    if (m_RecipeCards[i].m_Image != null &&
                        m_RecipeCards[i].m_Image.HitTest(position) && i < m_FilteredRecipes.Count)
                    {
                        OpenTray();
                        // Converts the on-screen slot into a list position. Once the panel has
                        // scrolled, slot 1 may show a later recipe.
                        int idx = m_ScrollPanel.GetVirtualIndex(i);
                        m_SelectedRecipe = m_FilteredRecipes[idx];
                        UpdateSelectedRecipe();
                        m_SelectedFromPosition = GetSVGPos(0);
                        // Card root minus touch point, added back on every move so the card does
                        // not jump to the finger.
                        m_TouchOffset = m_RecipeCards[i].m_Root.GetWorldPosition() - new Vector2(position.x, position.y);
                        MenuOptionRecipeCard card = m_ScrollPanel.GetMenuOptions<MenuOptionRecipeCard>()[i];
                        // A locked card is still selected and its ingredients are shown, but it
                        // cannot be dragged.
                        if (!card.m_RecipeCard.m_IsLocked)
                        {
                            m_Dragging = true;
                            m_DragCard.SetVisible(true);
                            m_DragCard.SetPosition(position + m_TouchOffset);
                            m_DragCard.SetColour(Color.white);
                            PlayTouchAudio();
                        }
                    }
                }
            }
        }
        else
        {
            // While dragging, the card follows the touch as long as it is held down.
            Vector2 position = GetSVGPos(0);
            if (MenuControllers.GetTouchData(0).touchDown)
            {
                m_DragCard.SetPosition(position + m_TouchOffset);
                if (m_QueueTarget.HitTest(position))
                {
                    // Over the drop area the card turns to the warning colour if the recipe is
                    // locked, hidden by XP level or not affordable, and to the OK colour
                    // otherwise. Away from the drop area it stays white.
                    m_DragCard.SetColour(!RecipeIsUnlocked(m_SelectedRecipe) || !RecipeShouldBeShown(m_SelectedRecipe) || !RecipeIsAffordable(m_SelectedRecipe) ? GameConfig.COLOR_WARNING : GameConfig.COLOR_OK);
                }
                else
                {
                    m_DragCard.SetColour(Color.white);
                }

                // The gesture is judged once, when the squared distance first reaches 5000 (about
                // 70.7 units). A bearing between 190 and 360 degrees keeps the drag and locks the
                // scroller. Any other bearing drops the drag so the panel can scroll.
                if (!m_LockScroller)
                {
                    Vector2 delta = GetSVGPos(0) - m_SelectedFromPosition;
                    float distance = delta.sqrMagnitude;
                    if (distance >= 5000.0f)
                    {
                        float bearing = MathUtils.GetBearing(delta) * Mathf.Rad2Deg;
                        if (bearing < 360.0f && bearing > 190.0f)
                            m_LockScroller = true;
                        else
                        {
                            m_Dragging = false;
                            m_DragCard.SetVisible(false);
                            m_LockScroller = false;
                        }
                    }
                }
            }
            else
            {
                // On release all drag state is reset. A craft is attempted only if the tray is
                // shown, the details animation has finished and the release point is over the drop
                // area.
                m_Dragging = false;
                m_DragCard.SetVisible(false);
                m_LockScroller = false;
                if (IsShowingTray() && GetSubAnimationPlayer((int)AnimPlayer.eDetails).Finished() && m_QueueTarget.HitTest(position))
                {
                    // Set before the slot search, so it is raised even when no slot is free or the
                    // tool is missing.
                    m_CraftRequestedThisVisit = true;
                    // check to see if there is a free queue slot to use
                    for (int i = 0; i < m_QueueCards.Count; ++i)
                    {
                        if (!m_QueueCards[i].IsLocked() && !m_QueueCards[i].HasRecipe())
                        {
                            // record the interaction
                            AnalyticsEvent ev = new AnalyticsEvent("uiInteraction");
                            ev.SetParameter("UIAction", "DragNDrop");
                            ev.SetParameter("UILocation", "Crafting:" + m_SelectedBuilding.GetDatabaseID());
                            // If reading the recipe id throws, the event is still recorded with
                            // "UnknownItem".
                            try
                            {
                                ev.SetParameter("UIName", m_SelectedRecipe.m_Id);
                            }
                            catch
                            {
                                ev.SetParameter("UIName", "UnknownItem");
                            }
                            ev.SetParameter("UIType", "Crafting");
                            Singleton<Analytics>.Instance().RecordEvent(ev);

                            // queue it up
                            if (PlayerHasTool(m_SelectedRecipe))
                            {
                                ResourceBundle costs = new ResourceBundle();
                                // With the free-crafting cheat the bundle stays empty, so spending
                                // takes nothing.
                                if (!GameCheats.CRAFTING_IS_FREE)
                                {
                                    costs.PopulateFromCraftData(m_SelectedRecipe);
                                }
                                // Crafting is not started here. It starts in OnSpendResources,
                                // which is passed to the spend request as its callback.
                                Economy.Instance().SpendResources(costs, OnSpendResources, null);
                                AudioManager.Instance().PlaySFX("SFX_ButtonPress", 1.0f, false);
                            }
                            else
                            {
                                MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
                                data.m_Title = "ToolMissing_Title";
                                data.m_Message = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("ToolMissing_Msg"), m_SelectedRecipe.m_ToolId);
                                data.AddOption("OK");
                                MenuLayerGenericPopup.QueuePopup(data);
                            }
                            m_DragCard.SetVisible(false);
                            break;
                        }
                    }
                }
            }
        }

        // Refreshing the queue every frame keeps the countdowns and the ready states current.
        // Scrolling is disabled while a drag has locked the scroller.
        UpdateQueue();
        m_ScrollPanel.SetProcessEnabled(!m_LockScroller);
    }

    /// <summary>
    /// Starts one craft of the recipe selected when the callback runs, then rebuilds the lists and
    /// asks for an autosave.
    /// </summary>
    public void OnSpendResources()
    {
        m_SelectedBuilding.StartCrafting(m_SelectedRecipe, 1);
        UpdateItems();
        GameWorld.GetInstance().RequestAutoSave();
    }

    /// <summary>
    /// Needs at least one of the recipe's tool in stock. The free-crafting cheat always passes.
    /// </summary>
    private bool PlayerHasTool(CraftingData recipe)
    {
        if (!GameCheats.CRAFTING_IS_FREE && !Economy.Instance().HasResources(new ResourceBundle(recipe.m_ToolId, 1)))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks stock against a bundle built from the recipe. The free-crafting cheat always passes.
    /// </summary>
    private bool RecipeIsAffordable(CraftingData recipe)
    {
        if (!GameCheats.CRAFTING_IS_FREE && !Economy.Instance().HasResources(new ResourceBundle(recipe)))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Visible once the truncated XP level reaches the recipe's show level: a show level of 5 hides
    /// the recipe at level 4.
    /// </summary>
    private bool RecipeShouldBeShown(CraftingData recipe)
    {
        if (recipe.m_ShowAtXpLevel > Economy.Instance().XpLevelTruncated)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Locked if any check fails. The named prerequisite building must exist with a peak level at
    /// least the required one, the selected building's level must reach the recipe's, and the XP
    /// level must reach its unlock level. A recipe needing building level 3 is locked in a level 2
    /// building.
    /// </summary>
    private bool RecipeIsUnlocked(CraftingData recipe)
    {
        if (!String.IsNullOrEmpty(recipe.m_PreReqBuilding) && (TechTree.Instance().GetBuildingCount(recipe.m_PreReqBuilding) < 1 || (TechTree.Instance().GetBuildingPeakLevel(recipe.m_PreReqBuilding) < recipe.m_PreReqBuildingLevel)))
        {
            return false;
        }

        if (recipe.m_BuildingLevel > m_SelectedBuilding.GetLevel())
        {
            return false;
        }

        if (recipe.m_UnlocksAtXpLevel > Economy.Instance().XpLevelTruncated)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Hides every recipe card, then rebuilds the filtered list from the building's recipes. If the
    /// database returns no recipes, the cards stay hidden and neither the panel nor the queue is
    /// refreshed here.
    /// </summary>
    private void UpdateItems()
    {
        int i;
        for (i = 0; i < m_RecipeCards.Count; ++i)
        {
            m_RecipeCards[i].SetVisible(false);
        }
        ReadOnlyCollection<string> toolsList = SettingsDatabase.Instance().GetToolsList();
        m_FilteredRecipes.Clear();
        if (m_SelectedBuilding != null)
        {
            ReadOnlyCollection<CraftingData> recipes = CraftingDatabase.Instance().GetBuildingRecipes(m_SelectedBuilding.GetDatabaseID());
            List<CraftingData> recipesInReqOrder = new List<CraftingData>();
            List<CraftingData> recipesHeldOrder = new List<CraftingData>();
            List<CraftingData> recipesGrayedOrder = new List<CraftingData>();
            if (recipes != null)
            {
                for (i = 0; i < recipes.Count; ++i)
                {
                    if (!RecipeShouldBeShown(recipes[i]))
                    {
                        continue;
                    }
                    if (m_RecipeWhitelist.Count > 0 && !m_RecipeWhitelist.Contains(recipes[i].m_Id))
                    {
                        continue;
                    }
                    // Owned tools are checked before the soft cap, so a tool already held is
                    // listed last even when its tech is soft-capped. Other soft-capped recipes are
                    // left out entirely.
                    if (toolsList.Contains(recipes[i].m_ProductId) && Economy.Instance().GetResourceAmount(recipes[i].m_ProductId) > 0)
                    {
                        recipesHeldOrder.Add(recipes[i]);
                    }
                    else if (TechTree.Instance().IsTechSoftCapped(recipes[i].m_UnlocksAtXpLevel))
                    {
                        continue;
                    }
                    else if (RecipeIsUnlocked(recipes[i]))
                    {
                        recipesInReqOrder.Add(recipes[i]);
                    }
                    else
                    {
                        recipesGrayedOrder.Add(recipes[i]);
                    }
                }
                m_FilteredRecipes.AddRange(recipesInReqOrder);
                m_FilteredRecipes.AddRange(recipesGrayedOrder);
                m_FilteredRecipes.AddRange(recipesHeldOrder);

                // The offset list only grows, and new entries start at 1.0. Existing entries keep
                // their values, so a rebuild during a visit does not replay the slide-in: entering
                // with six recipes adds six hidden entries.
                while (m_FilteredRecipes.Count > m_ItemOffsets.Count)
                {
                    m_ItemOffsets.Add(1.0f);
                }

                // Sizes the panel to the filtered list before refreshing its options.
                m_ScrollPanel.SetVirtualSize(m_FilteredRecipes.Count);
                m_ScrollPanel.RefreshItems();
                UpdateQueue();
                UpdateSelectedRecipe();
            }
        }
    }

    /// <summary>
    /// Indexes with no entry count as fully shown (0).
    /// </summary>
    public static float GetItemHideRatio(int index)
    {
        if (m_ItemOffsets.Count > index)
        {
            return m_ItemOffsets[index];
        }

        return 0.0f;
    }

    /// <summary>
    /// The page is open once the details animation has finished and the last item has reached 0.
    /// Items shrink at the same rate and each starts after the one before, so the earlier ones are
    /// at 0 too. An empty list counts as open.
    /// </summary>
    public bool IsFullyOpen()
    {
        if (!GetSubAnimationPlayer((int)AnimPlayer.eDetails).Finished())
        {
            return false;
        }

        if (m_ItemOffsets.Count <= 0)
        {
            return true;
        }

        if (m_ItemOffsets[m_ItemOffsets.Count - 1] <= 0.0f)
        {
            return true;
        }

        return false;
    }

    public bool CraftingWasRequestedThisVisit()
    {
        return m_CraftRequestedThisVisit;
    }

    /// <summary>
    /// Tasks are mapped to cards by position. Cards at or beyond the unlocked count are locked and
    /// show the CRAFTING_SLOT_PREMIUM_COST_ setting with a 1-based suffix: with 2 unlocked, card 2
    /// shows ..._3. SetLocked clears the task each time, so only SetRecipe can give a card a task.
    /// </summary>
    private void UpdateQueue()
    {
        int unlockedSlots = m_SelectedBuilding.CraftingSlotsUnlocked;
        int purchasedSlots = m_SelectedBuilding.CraftingSlotsPurcahsed;
        ReadOnlyCollection<CraftingTask> recipes = m_SelectedBuilding.GetCraftingTasks();
        int cost = 0;
        for (int i = 0; i < m_QueueCards.Count; ++i)
        {
            if (i >= unlockedSlots)
            {
                cost += 1;
            }
            m_QueueCards[i].SetLocked(i >= unlockedSlots, SettingsDatabase.Instance().GetIntSetting("CRAFTING_SLOT_PREMIUM_COST_" + (i + 1)));
            if (i < recipes.Count)
            {
                m_QueueCards[i].SetRecipe(recipes[i]);
            }
            else
            {
                m_QueueCards[i].SetAvailable();
            }
        }
    }

    /// <summary>
    /// Uses six fixed ingredient slots: 0 to 3 for resources A to D, 4 for people and 5 for the
    /// tool. With no recipe selected, all six are hidden along with the drag card and the name.
    /// </summary>
    private void UpdateSelectedRecipe()
    {
        if (m_SelectedRecipe == null)
        {
            m_IngredientCards[0].DisableItem();
            m_IngredientCards[1].DisableItem();
            m_IngredientCards[2].DisableItem();
            m_IngredientCards[3].DisableItem();
            m_IngredientCards[4].DisableItem();
            m_IngredientCards[5].DisableItem();
            m_DragCard.SetVisible(false);
            m_RecipeName.SetVisible(false);
        }
        else
        {
            // card icon
            Economy.Instance().SetResourceIcon(m_DragCard, m_SelectedRecipe.m_ProductId);
            m_RecipeName.SetTextTag(m_SelectedRecipe.m_ProductId);
            m_RecipeName.SetVisible(true);

            // ingredients
            if (String.IsNullOrEmpty(m_SelectedRecipe.m_ResourceA))
            {
                m_IngredientCards[0].DisableItem();
            }
            else
            {
                m_IngredientCards[0].SetItem(m_SelectedRecipe.m_ResourceA, m_SelectedRecipe.m_QtyA);
            }
            if (String.IsNullOrEmpty(m_SelectedRecipe.m_ResourceB))
            {
                m_IngredientCards[1].DisableItem();
            }
            else
            {
                m_IngredientCards[1].SetItem(m_SelectedRecipe.m_ResourceB, m_SelectedRecipe.m_QtyB);
            }
            if (String.IsNullOrEmpty(m_SelectedRecipe.m_ResourceC))
            {
                m_IngredientCards[2].DisableItem();
            }
            else
            {
                m_IngredientCards[2].SetItem(m_SelectedRecipe.m_ResourceC, m_SelectedRecipe.m_QtyC);
            }
            if (String.IsNullOrEmpty(m_SelectedRecipe.m_ResourceD))
            {
                m_IngredientCards[3].DisableItem();
            }
            else
            {
                m_IngredientCards[3].SetItem(m_SelectedRecipe.m_ResourceD, m_SelectedRecipe.m_QtyD);
            }
            // Every recipe shows a people slot that needs one available person.
            m_IngredientCards[4].SetItem("People", 1);

            // tool
            if (String.IsNullOrEmpty(m_SelectedRecipe.m_ToolId))
            {
                m_IngredientCards[5].DisableItem();
            }
            else
            {
                m_IngredientCards[5].SetItem(m_SelectedRecipe.m_ToolId, 1);
                // The tool's quantity text is replaced by the tool's name tag instead of a stock
                // count.
                m_IngredientCards[5].m_Qty.SetTextTag(m_SelectedRecipe.m_ToolId);
            }
        }
    }

    /// <summary>
    /// Passes the completion callback and a live time getter, so Economy can price the speed-up
    /// from the current remaining time.
    /// </summary>
    private void OnRequestSpeedUp(MenuLayerGenericPopup.PopupData data = null)
    {
        Economy.Instance().SpeedUpTask(OnSpeedUp, GetSelectedTimeRemaining, "SpeedUpCrafting");
    }

    /// <summary>
    /// Pushes elapsed time one unit past the total so none remains, then lets the building complete
    /// it: a task of 60 gets 61 elapsed.
    /// </summary>
    private void OnSpeedUp()
    {
        CraftingTask task = m_QueueCards[m_QueueIndex].GetRecipe();
        task.m_TimeElapsed = task.m_TimeToComplete + 1;
        m_SelectedBuilding.CompleteCrafting();
    }

    /// <summary>
    /// Discards the tapped slot's task and redraws the queue at once. Both the store-full popup and
    /// the speed-up popup use it.
    /// </summary>
    private void OnCancel(MenuLayerGenericPopup.PopupData data = null)
    {
        m_SelectedBuilding.FinishCrafting(m_QueueCards[m_QueueIndex].GetRecipe());
        UpdateQueue();
    }

    /// <summary>
    /// Moves the finished task's output into the economy and redraws the queue.
    /// </summary>
    private void OnHarvest(MenuLayerGenericPopup.PopupData data = null)
    {
        Economy.Instance().HarvestCraftingTask(m_SelectedBuilding, m_QueueCards[m_QueueIndex].GetRecipe());
        UpdateQueue();
    }

    /// <summary>
    /// Closes the speed-up popup when the task runs out of time while the popup is open.
    /// </summary>
    private void OnUpdatePremiumPopup(MenuLayerGenericPopup.PopupData data)
    {
        if (m_QueueCards[m_QueueIndex].GetRecipe().GetTimeRemaining() <= 0)
        {
            data.m_ForceClosed = true;
        }
    }

    private int GetSelectedTimeRemaining()
    {
        return m_QueueCards[m_QueueIndex].GetRecipe().GetTimeRemaining();
    }

    public static bool IsShowing()
    {
        return m_IsShowing;
    }

    /// <summary>
    /// Returns the shared list itself, so its contents change on the next UpdateItems.
    /// </summary>
    public static List<CraftingData> GetRecipes()
    {
        return m_FilteredRecipes;
    }

    /// <summary>
    /// Takes effect on the next UpdateItems. Duplicate entries are allowed and harmless.
    /// </summary>
    public void WhitelistRecipe(string whitelistedRecipe)
    {
        m_RecipeWhitelist.Add(whitelistedRecipe);
    }

    public void ClearRecipeWhitelist()
    {
        m_RecipeWhitelist.Clear();
    }

    /// <summary>
    /// Once any action is listed, other events are consumed and ignored.
    /// </summary>
    public void WhitelistMenuAction(MenuAction action)
    {
        m_MenuActionWhitelist.Add(action);
    }

    public void ClearMenuActionWhitelist()
    {
        m_MenuActionWhitelist.Clear();
    }

    /// <summary>
    /// True only after OpenTray has run and the details animation has finished.
    /// </summary>
    public bool IsShowingTray()
    {
        return m_TrayShown && GetSubAnimationPlayer((int)AnimPlayer.eDetails).Finished();
    }

    /// <summary>
    /// Runs its effects only once per visit. It switches the out animation and queues the tray
    /// sequence after the current one.
    /// </summary>
    public void OpenTray()
    {
        if (!m_TrayShown)
        {
            m_TrayShown = true;
            SetOutAnimation("CraftMenu_Out");
            GetSubAnimationPlayer((int)AnimPlayer.eDetails).QueueSequence("CraftSlotsMenu_In", 0, 1.0f, false, 0.0f);
            AudioManager.Instance().PlaySFX("SFX_MenuSwipe", 1.0f, false);
        }
    }

    private class IngredientCard
    {
        public SVGEntity m_Root = null;               // (Ingredient0)
        public SVGImage m_Image = null;               // (Ingredient0)->(IngredientIcon0)
        public SVGText m_Title = null;                // (Ingredient0)->(IngredientTitle0)
        public SVGText m_Qty = null;                  // (Ingredient0)->(IngredientQty0)

        /// <summary>
        /// The icon colour is reset to white while hiding, so a reused slot does not keep an old
        /// tint.
        /// </summary>
        public void DisableItem()
        {
            m_Title.SetVisible(false);
            m_Qty.SetVisible(false);
            m_Image.SetColour(Color.white);
            m_Image.SetVisible(false);
        }

        /// <summary>
        /// Stock comes from available people for "People" and from the economy for anything else,
        /// and is shown as "stock / required". For example, "3 / 5" is drawn in the warning colour
        /// unless crafting is free.
        /// </summary>
        public void SetItem(string item, int requiredQty)
        {
            m_Title.SetVisible(true);
            m_Qty.SetVisible(true);
            Economy.Instance().SetResourceIcon(m_Image, item);
            m_Image.SetVisible(true);
            m_Title.SetTextTag(item);
            int stock = 0;
            if (item == "People")
            {
                stock = GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount();
            }
            else
            {
                stock = Economy.Instance().GetResourceAmount(item);
            }
            m_Qty.SetText(string.Format("{0} / {1}", stock, requiredQty));
            if (stock < requiredQty && !GameCheats.CRAFTING_IS_FREE)
            {
                m_Qty.SetFillColour(GameConfig.COLOR_WARNING);
            }
            else
            {
                m_Qty.SetFillColour(GameConfig.COLOR_OK);
            }
        }

        public void HideQuantity()
        {
            m_Qty.SetVisible(false);
        }
    };
    /// <summary>
    /// Wraps one queue slot. A null m_Task means the slot is empty, and m_Locked means it must be
    /// bought.
    /// </summary>
    private class QueueCard
    {
        public SVGEntity m_Root = null;               // (Queue0)
        public SVGImage m_Image = null;               // (Queue0)->(QueueIcon)
        public SVGText m_Time = null;                 // (Queue0)->(QueueTime)
        public SVGText m_Qty = null;                  // (Queue0)->(QueueQty)
        public SVGText m_Instruction = null;          // (Queue0)->(CraftInstruction)
        public SVGImage m_PremiumIcon = null;         // (Queue0)->(PC_Icon)
        public SVGText m_PremiumCost = null;          // (Queue0)->(VAR:CraftSlotCost)
        public CraftingTask m_Task = null;
        public bool m_Locked = false;

        /// <summary>
        /// The cost is shown via float formatting, so 50 shows as "50". Clearing the task makes
        /// HasRecipe false until SetRecipe runs.
        /// </summary>
        public void SetLocked(bool isLocked, float cost = 0.0f)
        {
            m_Time.SetVisible(false);
            m_Qty.SetVisible(false);
            m_Image.SetVisible(!isLocked);
            m_Instruction.SetVisible(!isLocked);
            m_PremiumIcon.SetVisible(isLocked);
            m_PremiumCost.SetVisible(isLocked);
            m_PremiumCost.SetText(cost.ToString());
            m_Locked = isLocked;
            m_Task = null;
        }

        public void SetHidden()
        {
            m_Time.SetVisible(false);
            m_Qty.SetVisible(false);
            m_Image.SetVisible(false);
            m_Instruction.SetVisible(false);
            m_PremiumIcon.SetVisible(false);
            m_PremiumCost.SetVisible(false);
            m_Task = null;
        }

        /// <summary>
        /// Shows the amount still to claim, for example reward 5 with 2 claimed gives "x3". The
        /// time left is shown while positive, and "Ready" once it is zero or less.
        /// </summary>
        public void SetRecipe(CraftingTask task)
        {
            m_Instruction.SetVisible(false);
            m_Image.SetVisible(true);
            Economy.Instance().SetResourceIcon(m_Image, task.m_CraftingData.m_ProductId);
            m_Time.SetVisible(true);
            m_Qty.SetVisible(true);
            m_Qty.SetText("x" + (task.m_CraftingData.m_RewardAmount - task.m_AlreadyClaimed));
            if (task.GetTimeRemaining() > 0)
            {
                m_Time.SetNumber(task.GetTimeRemaining(), SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
            }
            else
            {
                m_Time.SetTextTag("Ready");
            }
            m_Image.SetOpacity(1.0f);
            m_Task = task;
        }

        /// <summary>
        /// Hides the task visuals. The instruction text keeps whatever SetLocked set.
        /// </summary>
        public void SetAvailable()
        {
            m_Image.SetVisible(false);
            m_Time.SetVisible(false);
            m_Qty.SetVisible(false);
        }

        public CraftingTask GetRecipe()
        {
            return m_Task;
        }

        public bool HasRecipe()
        {
            return !(m_Task == null);
        }

        public bool IsLocked()
        {
            return m_Locked;
        }

        /// <summary>
        /// Needs a task: the tap handler calls HasRecipe first.
        /// </summary>
        public bool IsRecipeComplete()
        {
            return m_Task.IsWaitingToBeHarvested();
        }
    };
};
