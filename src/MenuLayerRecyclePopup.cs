/*
 * A popup for choosing how many units of one resource to remove from the economy.
 * SetInventoryResource must be called before the page enters; EnterPage asserts it, resets the
 * amount to 1 and draws the text, and ExitPage clears the id again. Process acts only while
 * focused: plus and minus keep the amount between 1 and the amount held, exit closes the popup,
 * and recycle subtracts the amount, saves the profile, refreshes the storehouse HUD and closes the
 * popup.
 */
using System;
using Jet;
using Jet.SVG;
using Jet.Menus;

public class MenuLayerRecyclePopup : MenuLayerMessageBox
{
    /// <summary>
    /// Values arrive through MenuVars.MenuEvent, and each handled case resets MenuEvent to 0.
    /// </summary>
    private enum MenuAction
    {
        eExit = 10000,
        ePlus = 10001,
        eMinus = 10002,
        eRecycle = 10003
    }

    SVGText m_Title;
    SVGText m_Quantity;

    /// <summary>
    /// Kept from 1 up to the amount held, and reset to 1 on each EnterPage.
    /// </summary>
    int m_AmountToRecycle = 1;
    private string m_ResourceId = string.Empty;

    public override bool Instance()
    {
        bool bReturnValue = base.Instance();

        m_Title = GetSVGResource().FindText("RecycleItem"); 
        m_Quantity = GetSVGResource().FindText("ItemCount");

        return (bReturnValue);
    }

    public override void EnterPage()
    {
        base.EnterPage();

        Jet.Debug.Assert(!string.IsNullOrEmpty(m_ResourceId), "MenuLayerRecyclePopup Inventory.Resource not set!");
        m_AmountToRecycle = 1;
        UpdateText();
    }

    override public bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (base.ExitPage(action) == false)
            return (false);

        // Clearing the id after a successful exit makes the assert in EnterPage catch a later open
        // without SetInventoryResource.
        m_ResourceId = string.Empty;
        return (true);
    }

    override public bool Animate()
    {
        return base.Animate();
    }

    override public void Process()
    {
        base.Process();

        // NOTE: without this, our input will get processed many times based on the layers in position in the stack
        if (HasFocus() == false)
            return;

        CameraController.GetInstance().SetMenusHasTouch();

        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (menuEvent > 0)
        {
            MenuAction action = (MenuAction)menuEvent;
            switch(action)
            {
                case MenuAction.eExit:
                    MenuRoot.Instance().RemovePopup("MenuLayerRecyclePopup");
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;

                case MenuAction.ePlus:
                    // Capped at the amount held, e.g. holding 3 with 3 selected stays at 3; if the
                    // amount held is 0, Min yields 0.
                    m_AmountToRecycle = Math.Min(m_AmountToRecycle + 1, Singleton<Economy>.Instance().GetResourceAmount(m_ResourceId));
                    UpdateText();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;

                case MenuAction.eMinus:
                    // Never goes below 1.
                    m_AmountToRecycle = Math.Max(m_AmountToRecycle - 1, 1);
                    UpdateText();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;

                case MenuAction.eRecycle:
                    // A negative delta removes the chosen units, and the profile is saved
                    // immediately afterwards.
                    Singleton<Economy>.Instance().ModifyResourceAmount(m_ResourceId, -m_AmountToRecycle, false);
                    PlayerProfile.Instance().Save();
                    MenuLayerHUDStoreHouse.ForceRefresh();
                    MenuRoot.Instance().RemovePopup("MenuLayerRecyclePopup");
                    MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    break;
            }
        }
    }

    public void SetInventoryResource(string resourceId)
    {
        m_ResourceId = resourceId;
    }

    private void UpdateText()
    {
        // Renders as "selected / held", e.g. "2 / 5".
        string valueAmount = string.Format("{0} / {1}", m_AmountToRecycle, Singleton<Economy>.Instance().GetResourceAmount(m_ResourceId));
        m_Quantity.SetText(valueAmount);

        // The dictionary phrase is used as a format string with the resource id in place of {0}.
        valueAmount = string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("RecycleItem"), m_ResourceId);
        m_Title.SetText(valueAmount);
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
}
