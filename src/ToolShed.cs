/*
 * On selection, opens the ToolShed menu with the shared storehouse display switched to tools mode.
 */
using UnityEngine;
using Jet.SVG;

using Newtonsoft.Json.Linq;

public class ToolShed : Building
{
    protected override void ShowWhenSelected()
    {
        base.ShowWhenSelected();

        MenuLayerHUDStoreHouse.SetMode(MenuLayerHUDStoreHouse.StorageDisplay.eTools);
        MenuRoot.Instance().StartMenu("ToolShed", true);
    }
}
