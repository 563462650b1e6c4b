/*
 * Shows a store page of product slots and either sends purchases to the store manager or simulates
 * them locally, depending on GameConfig.IAP_ENABLED. Instance binds slot groups named "IAP0",
 * "IAP1" and so on until a name is missing. EnterPage takes one of three paths. With the store
 * disabled, it runs a timed "connecting" popup whose per-frame callback fills the slots. With the
 * store initialised, it attaches store products to the database entries and fills the slots.
 * Otherwise it shows an unavailable popup and skips the "In" sequence. Process turns slot button
 * events into purchases and clears each handled event.
 */
using System.Collections.Generic;
using Jet;
using Jet.SVG;
using UnityEngine;
using UnityEngine.Purchasing;


public class MenuLayerIAP : MenuLayerYZMenu
{
    #region Inner Classes

    /// <summary>
    /// The six slot codes are consecutive from eIap0, and Process takes the slot index as the event
    /// minus eIap0.
    /// </summary>
    private enum MenuAction
    {
        eExit = 1101,
        eIap0 = 1110,
        eIap1 = 1111,
        eIap2 = 1112,
        eIap3 = 1113,
        eIap4 = 1114,
        eIap5 = 1115
    }

    /// <summary>
    /// One slot's SVG elements plus the product it shows. A null product hides the slot, and
    /// HasValidProduct decides whether a click on it does anything.
    /// </summary>
    private class IAPItem
    {
        public SVGEntity m_Root;
        public SVGImage m_Icon;
        public SVGText m_Title;
        public SVGText m_Price;
        public SVGText m_Qty;
        public SVGEntity m_Badge;
        public SVGText m_BadgeText;
        public SVGEntity m_Sunshine;
        public SVGText m_SunshineTime;
        private IAPProductData m_Product = null;

        public void SetProductData(IAPProductData product)
        {
            m_Product = product;

            if(product != null)
            {
                m_Root.SetVisible(true);
                m_Title.SetText(product.GetTitle());
                m_Price.SetText(product.GetPrice());
                m_Qty.SetText(product.m_PremiumReward.ToString());

                if (!string.IsNullOrEmpty(product.m_BadgePhrase))
                {
                    m_Badge.SetVisible(true);
                    m_BadgeText.SetTextTag(product.m_BadgePhrase);
                }
                else
                {
                    m_Badge.SetVisible(false);
                }

                if (product.m_SunshineSecs > 0)
                {
                    m_Sunshine.SetVisible(true);
                    // Seconds are converted through a TimeSpan to total hours, so 7200 shows
                    // "2hrs" and 5400 shows "1.5hrs".
                    m_SunshineTime.SetText(string.Format("{0}hrs", new System.TimeSpan(0, 0, product.m_SunshineSecs).TotalHours));
                }
                else
                {
                    m_Sunshine.SetVisible(false);
                }
            }
            else
            {
                m_Root.SetVisible(false);
            }
        }

        public bool HasValidProduct()
        {
            return m_Product != null;
        }

        public IAPProductData Product
        {
            get { return m_Product; }
        }
    }

    #endregion // Inner Classes
    
    /// <summary>
    /// Slots in the order their groups were found. Slot i shows the i-th product id from the
    /// database.
    /// </summary>
    private List<IAPItem> m_Items = new List<IAPItem>();

    /// <summary>
    /// Seconds left on the simulated connecting popup. FetchDataUpdate counts it down.
    /// </summary>
    private float m_FakeIAPTimer = 0;

    /// <summary>
    /// The product picked in the simulated flow, kept so that ConfirmPurchase can award it after
    /// the popup closes.
    /// </summary>
    private IAPProductData m_Product = null;
    /// <summary>
    /// Static, so its value is shared by every instance of this layer.
    /// </summary>
    private static bool m_HaveCachedData = false;

    public override bool Instance()
    {
        bool resourceLoaded = base.Instance();
        int i = 0;

        // The search stops at the first missing index. With IAP0, IAP1 and IAP3 present, only two
        // slots are bound. Each slot starts hidden through SetProductData(null).
        for (;;)
        {
            SVGEntity entity = GetSVGResource().Find("IAP" + i);
            if (entity != null)
            {
                IAPItem item = new IAPItem();
                item.m_Root = entity;
                item.m_Icon = entity.Find(entity, "IAP_Icon", typeof(SVGImage)) as SVGImage;
                item.m_Title = entity.Find(entity, "IAP_Title", typeof(SVGText)) as SVGText;
                item.m_Price = entity.Find(entity, "IAP_Price", typeof(SVGText)) as SVGText;
                item.m_Qty = entity.Find(entity, "IAP_Qty", typeof(SVGText)) as SVGText;
                item.m_Badge = entity.Find(entity, "IAP_Badge", typeof(SVGEntity));
                item.m_BadgeText = entity.Find(entity, "IAP_BadgeText", typeof(SVGText)) as SVGText;
                item.m_Sunshine = entity.Find(entity, "IAP_Sunshine", typeof(SVGEntity));
                item.m_SunshineTime = entity.Find(entity, "IAP_SunshineTime", typeof(SVGText)) as SVGText;
                item.SetProductData(null);

                m_Items.Add(item);
                ++i;
            }
            else
            {
                break;
            }
        }

        // Icons are assigned by slot position. Slots beyond the sixth keep their existing icon,
        // and paths without a matching slot are skipped.
        string[] paths = new string[]
        {
            "50.png",
            "100.png",
            "200.png",
            "400.png",
            "1000.png",
            "2000.png"
        };

        for(int mapIconLoop = 0; mapIconLoop < paths.Length; ++mapIconLoop)
        {
            if(m_Items.Count > mapIconLoop)
            {
                m_Items[mapIconLoop].m_Icon.SetTexture(paths[mapIconLoop]);
            }

        }

        return resourceLoaded;
    }

    public override void EnterPage()
    {
        base.EnterPage();
        bool open = true;

        if (!GameConfig.IAP_ENABLED)
        {
            // The simulated popup runs only while slot 0 has no product. Once RefreshItems has
            // filled the slots, re-entering skips it. The page is made fully transparent behind
            // the popup, and RefreshItems later sets m_PopupsModifyOpacity back to true.
            if(!m_Items[0].HasValidProduct())
            {
                m_PopupHiddenTime = 0f;
                m_PopupShownTime = 0.25f;
                m_PopupsModifyOpacity = false;
                m_Root.SetOpacity(0f);
                m_FakeIAPTimer = 1.25f;
                
                MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
                popupData.m_Message = string.Format("Connecting to store... {0:0.00}", m_FakeIAPTimer);
                popupData.m_UpdateCallback = FetchDataUpdate;
                popupData.AddOption("Cancel", FetchDataCancel);
                MenuLayerGenericPopup.QueuePopup(popupData);
            }
        }
        else if (IAPManager.Instance().IsInitialized())
        {
            if (!m_HaveCachedData)
            {
                // Unless m_HaveCachedData is set, each database entry gets the store's product
                // object for its id before the slots are filled.
                var productIds = IAPDatabase.Instance().GetProductIds();
                for (int i = 0; i < productIds.Count; ++i)
                {
                    IAPProductData data = IAPDatabase.Instance().GetProductData(productIds[i]);
                    Product storeProduct =
                        IAPManager.Instance().GetProductById(productIds[i]);

                    data.m_Product = storeProduct;
                }
            }
           
            RefreshItems();
        }
        else
        {
            // Popup window to show that the store is unavailable.
            MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
            popupData.m_Title = "ServiceUnavailable_Title";
            popupData.m_Message = "StoreUnavailable";
            popupData.AddOption("OK", OnStoreUnavailable);
            MenuLayerGenericPopup.QueuePopup(popupData);
            // Leaving open false skips the "In" sequence. The popup's OK option returns to the
            // HUD.
            open = false;     
        }

        if(open)
        {
            PlaySequence("In");
        }
    }

    public override bool ExitPage(Jet.Menus.eMenuAction action = Jet.Menus.eMenuAction.eAction_Select)
    {
        bool exited = base.ExitPage(action);
        if (!exited)
        {
            return false;
        }
        return true;
    }

    public override void Process()
    {
        base.Process();

        if (!HasFocus())
        {
            return;
        }

        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (menuEvent != (int)MenuLayerGlobalNav.MenuAction.eAction_None)
        {
            MenuAction menuAction = (MenuAction)menuEvent;

            switch (menuAction)
            {
                case MenuAction.eIap0:
                case MenuAction.eIap1:
                case MenuAction.eIap2:
                case MenuAction.eIap3:
                case MenuAction.eIap4:
                case MenuAction.eIap5:
                    int index = menuEvent - (int)MenuAction.eIap0;

                    // A click on a slot without a product does nothing, but the event is still
                    // cleared.
                    if (m_Items[index].HasValidProduct())
                    {
                        // With the store enabled, the purchase goes to the store manager by
                        // product id. Otherwise a confirm popup is queued, and its Cancel option
                        // has no callback.
                        if (GameConfig.IAP_ENABLED)
                        {
                            IAPManager.Instance().PurchaseById(m_Items[index].Product.m_ProductId);
                        }
                        else
                        {
                            m_Product = m_Items[index].Product;
                            string product = m_Product.GetTitle();

                            MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
                            popupData.m_Title = "Confirm Purchase";
                            popupData.m_Message = string.Format("Buy {0} for {1}?", product, m_Product.GetPrice());
                            popupData.AddOption("Confirm", ConfirmPurchase);
                            popupData.AddOption("Cancel");
                            MenuLayerGenericPopup.QueuePopup(popupData);
                        }
                    }

                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuLayerGlobalNav.MenuAction.eAction_None;
                    break;

                case MenuAction.eExit:
                    MenuRoot.Instance().StartMenu("HUD", false);
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuLayerGlobalNav.MenuAction.eAction_None;
                    break;
            }
        }
    }

    /// <summary>
    /// Called repeatedly while the popup is open, subtracting each frame's time. Starting from 1.25
    /// seconds at 60 fps, it reaches zero after about 75 frames, then fills the slots and
    /// force-closes the popup. The message shows the remaining time to two decimals.
    /// </summary>
    private void FetchDataUpdate(MenuLayerGenericPopup.PopupData data)
    {
        m_FakeIAPTimer -= Time.deltaTime;

        if(m_FakeIAPTimer <= 0)
        {
            RefreshItems();
            data.m_ForceClosed = true;
        }

        data.m_Message = string.Format("Connecting to store... {0:0.00}", m_FakeIAPTimer);
    }

    /// <summary>
    /// Cancelling the simulated connection abandons the store and returns to the HUD.
    /// </summary>
    private void FetchDataCancel(MenuLayerGenericPopup.PopupData data)
    {
        MenuRoot.Instance().StartMenu("HUD", false);
    }

    /// <summary>
    /// Awards the product stored when the slot was clicked, without going through a store, then
    /// queues a success popup.
    /// </summary>
    private void ConfirmPurchase(MenuLayerGenericPopup.PopupData data)
    {
        Singleton<Economy>.Instance().AwardPurchase(m_Product);
        MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
        popupData.m_Message = "Congratulations, Purchase Confirmed!";
        popupData.AddOption("OK", null);
        MenuLayerGenericPopup.QueuePopup(popupData);
    }

    private void OnStoreUnavailable(MenuLayerGenericPopup.PopupData data)
    {
        MenuRoot.Instance().StartMenu("HUD", false);
    }

    /// <summary>
    /// Slots beyond the number of product ids are hidden, and product ids beyond the number of
    /// slots are not shown.
    /// </summary>
    private void RefreshItems()
    {
        // Fill in the menu listing
        var productIds = IAPDatabase.Instance().GetProductIds();
        for (int i = 0; i < m_Items.Count; ++i)
        {
            if (i < productIds.Count)
            {
                m_Items[i].SetProductData(IAPDatabase.Instance().GetProductData(productIds[i]));
            }
            else
            {
                m_Items[i].SetProductData(null);
            }
        }

        // If popup overrides Opacity - unset that
        m_PopupsModifyOpacity = true;
    }
}
