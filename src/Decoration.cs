using UnityEngine;

public class Decoration : Building
{
    public override bool UseOffsetCameraWhenSelected()
    {
        return false;
    }
    #region Behaviour methods
    // Add the sell command to the context menu
    protected override void AddContextButtons(ref System.Collections.Generic.List<ContextButton> buttons)
    {
        base.AddContextButtons(ref buttons);

        // Sell button
        if (IsInBuildOrUpgradeState() == false)
        {
            buttons.Add(new ContextButton("SellDecor", ContextButton.Icon.Sell));
        }
    }

	// Handle the sell context menu click
	public override void OnContextButton(ContextButton button)
	{
		// Sell is handled here and not passed to the base class.
		if (button.m_ID == "SellDecor")
		{
			ConfirmSale();
		}
		else
		{
			base.OnContextButton(button);
		}
	}

	public override Vector3 GetPlotMarkerLocalOffset()
	{
		// Lifts the plot marker slightly above the ground.
		return new Vector3(0, 0.002f, 0);
	}
	#endregion

	// Ask the user if they really want to sell this
	private void ConfirmSale()
	{
		MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
		data.m_Title = "SellDecorPopupTitle";
		data.m_Message = "SellDecorPopupMsg";
		data.AddOption("Yes", OnConfirmSale);
		data.AddOption("No", null);

		MenuLayerGenericPopup.QueuePopup(data);
	}

	// If they meant it, sell
	private void OnConfirmSale(MenuLayerGenericPopup.PopupData data)
	{
		SellBuilding();
	}
}
