/*
 * Shows one tool-shed resource per row: its name, the amount owned, its icon, and a warning about
 * when it unlocks. Refresh takes the resource at the row index from MenuLayerHUDToolShed.
 * SetIntroducedAt prefers the tool's shed-level requirement and falls back to the player's XP
 * level. Process slides and fades the row by the layer's hide ratio.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;
using Jet;
using System.Xml;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class MenuOptionToolShedRow : MenuOption
{


    public SVGEntity m_Root;
    SVGText m_Title;
    SVGText m_Quantity;
    public SVGImage m_Icon;
    public SVGText m_UnlocksAt;
    int m_Index = -1;
    string m_ResourceId = string.Empty;


    public MenuOptionToolShedRow()
    {
    }

    public override void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element)
    {
        base.SetMenuData(layer, svg, element);
        string name = element.GetAttribute("name");

        SVGEntity root = m_SVGEntity.Find(m_SVGEntity, name, typeof(SVGEntity));

        m_Root = root;

        

        m_Title = root.Find(root, "VAR:ToolTitle", typeof(SVGText)) as SVGText;
        m_Quantity = root.Find(root, "VAR:Qty", typeof(SVGText)) as SVGText;
        m_Icon = root.Find(root, "VAR:ResourceIcon", typeof(SVGImage)) as SVGImage;
        m_UnlocksAt = root.Find(root, "VAR:ToolBlurb", typeof(SVGText)) as SVGText;

    }


    public override void Refresh(int index)
    {
        base.Refresh(index);

       
        List<string> items = MenuLayerHUDToolShed.GetReourcesStored();

        m_Index = index;

        // With an empty list nothing changes, and the row keeps its previous contents.
        if (items.Count > 0)
        {
            if (index < items.Count)
            {
                string resource = items[index];
                int count = Singleton<Economy>.Instance().GetResourceAmount(resource);
                SetItem(resource, count);
                SetIntroducedAt(resource);
            }
            else
            {
                HideItem();
            }

        }

    }


    public void HideItem()
    {
        m_Root.SetVisible(false);
        m_ResourceId = string.Empty;
    }
    public void SetItem(string resourceType, int quanitiy)
    {
        m_Root.SetVisible(true);
        m_Title.SetTextTag(resourceType);
        m_Quantity.SetText(quanitiy.ToString());
        m_ResourceId = resourceType;
        Singleton<Economy>.Instance().SetResourceIcon(m_Icon, resourceType);

        // SetItem hides the warning, and SetIntroducedAt then decides whether it shows.
        m_UnlocksAt.SetVisible(false);

      
    }

    public void SetIntroducedAt(string resourceID)
    {
        int playerLvl = Singleton<Economy>.Instance().XpLevelTruncated;


        int introducedAtLvl = Singleton<Economy>.Instance().GetResourceIntroducedAtLevel(resourceID);

        int shedLvl = Singleton<Economy>.Instance().GetToolIntroducedAtShedLevel(resourceID);

        string introLevel = introducedAtLvl.ToString();
        // A shed level above -1 means the tool unlocks through the ToolShed building. The warning
        // shows when that level is above the shed's peak level; for example, 2 against a peak of 1
        // shows "2".
        if (shedLvl >  -1)
        {
            introLevel = shedLvl.ToString();
            m_UnlocksAt.SetVisible(shedLvl > TechTree.Instance().GetBuildingPeakLevel("ToolShed"));
            m_UnlocksAt.SetText(string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("ToolIntroducedAt"), introLevel));
            m_UnlocksAt.SetFillColour(GameConfig.COLOR_WARNING);
        }
        else
        {

            if (introducedAtLvl < 1)
            {
                // With no shed level, an XP level below 1 is shown as "?", and the warning shows
                // when that level is above the player's or unknown.
                introLevel = "?";
            }

            m_UnlocksAt.SetVisible(introducedAtLvl > playerLvl || introducedAtLvl < 1);
            m_UnlocksAt.SetText(string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("IntroducedAt"), introLevel));
            m_UnlocksAt.SetFillColour(GameConfig.COLOR_WARNING);
        }

    }


    public string ResourceId { get { return m_ResourceId; } }


    public override void Process()
    {
        base.Process();
        if (m_Index >= 0 && m_Root != null)
        {
            m_Root.SetOpacity(1.0f - MenuLayerHUDToolShed.GetItemHideRatio(m_Index));
            // A ratio of 0 keeps the row at 684.6 and fully opaque; a ratio of 1 moves it to 2062
            // at opacity 0.
            m_Root.SetPositionX(Mathf.Lerp(684.6f, 2062.0f, MenuLayerHUDToolShed.GetItemHideRatio(m_Index)));

        }


    }
}
