/*
 * Drives the tool shed slide-out, which lists every tool from the settings in a scroll panel,
 * staggers each entry's reveal and closes back to the HUD on exit. Instance caches the title and
 * panel, and EnterPage clears the reveal ratios and rebuilds. Each focused Process advances the
 * reveal, handles the exit event, and runs any rebuild requested through the static ForceRefresh.
 * A non-empty whitelist drops unlisted menu events.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jet.Menus;
using Jet.SVG;

/*
 * This class encapsulates the functionality of the Tool Shed menu and slideout
 */
public class MenuLayerHUDToolShed : MenuLayerSlideOutMenu
{
    /// <summary>
    /// Live list of tool ids; each RefreshItems replaces it with a new copy of the settings list.
    /// </summary>
    private static List<string> m_StoredResources = new List<string>();
    private static bool m_ForceRefresh = false;
    private static bool m_ShowIntroducedAtText = false;
    /// <summary>
    /// Per-entry reveal ratio, 1 when added and counted down to 0 by Process.
    /// </summary>
    private static List<float> m_ItemOffsets = new List<float>();

    /// <summary>
    /// Values are compared with the integer MenuEvent.
    /// </summary>
    public enum MenuAction {
        eExit = 401,
        eDummy = 402//Tools on Tool Shed no longer have an animation, this option is kept for compatibility
    };

    private Jet.SVG.SVGText m_Title;
    private Jet.Menus.MenuScrollPanel m_ScrollPanel;
    private bool m_HadFocus;
    private bool m_ItemWasSelected;
    private Vector2 m_TouchDownPosition = new Vector2();
    private string m_SelectedItem = string.Empty;
    private List<MenuAction> m_MenuActionWhitelist = new List<MenuAction>();
    
    public override bool Instance()
    {
        bool ret = base.Instance();
        
        m_Title = GetSVGResource().FindText("ToolShed");
        m_ScrollPanel = FindScrollPanel("Tools_Null");

        GetSVGResource().Find("DialogTitle_BG1").SetShouldFlushText(true);
        GetSVGResource().Find("HUD_BuildMenu_BG").SetShouldFlushText(true);
        
        return ret;
    }

    public override void EnterPage()
    {
        base.EnterPage();
        m_ItemOffsets.Clear();

        RefreshItems();

        if(MenuRoot.Instance().IsIPadAspect())
        {
            ((GeNode)GetSVGResource().Find("Right:BottomRight")).SetScale(0.8f);
            ((GeNode)GetSVGResource().Find("Right:TopRight")).SetScale(0.8f);
        }

        EventManager.Instance().TriggerEvent("opnstore", null);
    }

    /// <summary>
    /// Indices beyond the list report 0, meaning fully shown.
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
    
    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if(!base.ExitPage(action))
        {
            return false;
        }

        return true;
    }

    public override void Process()
    {
        base.Process();
        if(!HasFocus())
        {
            return;
        }

        // An entry starts once the previous one is below 0.8 and falls at 5 per second, so each
        // takes 0.2s and the next follows about 0.04s later.
        if(GetAnimationPlayer().IsComplete())
        {
            for (int i = 0;i < m_ItemOffsets.Count;i++)
            {
                // There isn't a cleaner way to do this in Unity yet. This simulates an animation_in delay
                if (i == 0 || m_ItemOffsets[i-1] < 0.8f)
                {
                    if (m_ItemOffsets[i] > 0)
                    {
                        m_ItemOffsets[i] -= Time.deltaTime * 5f;
                        if (m_ItemOffsets[i] < 0) m_ItemOffsets[i] = 0;
                    }
                }
            }
        }

       
        
        // Runs after the reveal step, yet a ForceRefresh raised here is still rebuilt this frame.
        HandleMenuActions();

        if(m_ForceRefresh)
        {
            RefreshItems();
            m_ForceRefresh = false;
        }
    }

    private void HandleMenuActions() {
        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if(menuEvent != 0)
        {
            MenuAction action = (MenuAction)menuEvent;

            // A blocked event is consumed so it isn't seen again.
            if(m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains(action))
            {
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                return;
            }

            switch(action)
            {
                case MenuAction.eExit:
                CloseMenu("HUD");
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds title and list, and sets the panel's virtual size to the tool count itself rather
    /// than dividing it by a row width.
    /// </summary>
    private void RefreshItems()
    {
        m_StoredResources.Clear();

        m_Title.SetText(string.Format(DictionaryManager.GetPhraseFromDefultDictionary("BuildingLevel"), DictionaryManager.Instance().GetDictionary().GetPhrase("ToolShed"), TechTree.Instance().GetBuildingPeakLevel("ToolShed")));

        ReadOnlyCollection<string> tools = SettingsDatabase.Instance().GetToolsList();
        m_StoredResources = new List<string>(tools);

        m_ShowIntroducedAtText = true;

        m_ScrollPanel.SetVirtualSize(m_StoredResources.Count);
        m_ScrollPanel.Reset();
        m_ScrollPanel.RefreshItems();

        // Pads with 1 for new entries and keeps existing ratios, so only additions animate after a
        // refresh.
        while(m_StoredResources.Count > m_ItemOffsets.Count)
        {
            m_ItemOffsets.Add(1);
        }
    }
    
    public static List<string> GetReourcesStored()
    {
        return m_StoredResources;
    }

    
    public static bool ShowIntroducedAtText() {
        return m_ShowIntroducedAtText;
    }

    public static void ForceRefresh()
    {
        m_ForceRefresh = true;
    }

    /// <summary>
    /// Linear search over built rows; returns null when no card has the id.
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

    /// <summary>
    /// Any entry limits handling to listed actions until ClearMenuActionWhitelist.
    /// </summary>
    public void WhitelistMenuAction(MenuAction action)
    {
        m_MenuActionWhitelist.Add(action);
    }

    public void ClearMenuActionWhitelist()
    {
        m_MenuActionWhitelist.Clear();
    }
    
}
