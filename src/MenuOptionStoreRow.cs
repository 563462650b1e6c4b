/*
 * Lays out store-house resources in rows of ITEMS_PER_ROW slots. SetMenuData wraps each "ItemN"
 * child in a StoreHouseItem. Refresh maps the row index onto a slice of MenuLayerHUDStoreHouse's
 * resource list and fills or hides each slot. HitTestItems tells which slot's icon was touched,
 * and Process slides and fades the whole row by the layer's hide ratio.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;
using Jet;
using System.Xml;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class MenuOptionStoreRow : MenuOption
{

    public const int ITEMS_PER_ROW = 3;

    SVGEntity m_Root;
    public StoreHouseItem[] m_Items = new StoreHouseItem[ITEMS_PER_ROW];

    int m_Index = -1;

    public MenuOptionStoreRow()
    {
    }

    public override void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element)
    {
        base.SetMenuData(layer, svg, element);
        string name = element.GetAttribute("name");

        SVGEntity root = m_SVGEntity.Find(m_SVGEntity, name, typeof(SVGEntity));

        m_Root = root;
        
        for(int i = 0 ; i < ITEMS_PER_ROW ; i++)
        {
            // Each slot's elements are found inside its own "ItemN" root, which is why
            // StoreHouseItem can use the same "Item0_" child names for every slot.
            SVGEntity item = root.Find(root, "Item" + i, typeof(SVGEntity));
            StoreHouseItem storeHouseItem = new StoreHouseItem(item);

            m_Items[i] = storeHouseItem ;
        }

    }
 

    public override void Refresh(int index)
    {
        base.Refresh(index);
        m_Index = index;

        List<string> items = MenuLayerHUDStoreHouse.GetReourcesStored();

        // With an empty list the slots are not touched, so they keep whatever they showed before.
        if (items.Count > 0)
        {
            // Row 2 covers items 6, 7 and 8. If only 7 items exist, slot 0 shows item 6 and slots
            // 1 and 2 are hidden.
            int from = index * ITEMS_PER_ROW;

            for(int i = 0 ; i < ITEMS_PER_ROW ; i++)
            {
                if(from + i < items.Count)
                {
                    string resource = items[from + i];
                    int count = Singleton<Economy>.Instance().GetResourceAmount( resource);
                    m_Items[i].SetItem(resource,count);
                    // The recycle marker is hidden on every refresh.
                    m_Items[i].ShowRecycle(false);
                    if (MenuLayerHUDStoreHouse.ShowIntroducedAtText())
                    {
                        // SetItem hides the unlock text first, so the text can appear only when
                        // the layer asks for it here.
                        m_Items[i].SetIntroducedAt(resource);
                    }
                    
                }
                else
                {
                    m_Items[i].HideItem();
                }
                    
            }


            
        }
      
    }

    public int HitTestItems(Vector2 touchPos)
    {
        // Returns the first slot whose icon contains the point, or -1 when none does.
        for(int i = 0 ; i < ITEMS_PER_ROW ; i++)
        {
            if ( m_Items[i].m_Icon.HitTest(touchPos) )
            {
                return i;
            }
        }

        return -1;
    }
    public override void Process()
    {
        base.Process();
        if (m_Index >= 0 && m_Root!=null)
        {
            m_Root.SetOpacity(1.0f - MenuLayerHUDStoreHouse.GetItemHideRatio(m_Index));
            // A ratio of 0 keeps the row at -616 and fully opaque; a ratio of 1 moves it to 678 at
            // opacity 0.
            m_Root.SetPositionX(Mathf.Lerp(-616.0f, 678.0f, MenuLayerHUDStoreHouse.GetItemHideRatio(m_Index)));
         
        }


    }

    /// <summary>
    /// Wraps the title, count, icon, recycle mark and unlock text of one slot, and remembers which
    /// resource the slot shows.
    /// </summary>
    public class StoreHouseItem
    {
        public SVGEntity m_Root;
        SVGText m_Title;
        SVGText m_Quantity;
        SVGImage m_Recycle;
        public SVGImage m_Icon;
        public SVGText m_UnlocksAt;
        /// <summary>
        /// Empty whenever the slot is hidden, so ResourceId reads empty for unused slots.
        /// </summary>
        string m_ResourceId = string.Empty;

        public bool m_CanBeRecycled = true;

        public StoreHouseItem(SVGEntity root)
        {
            m_Root = root;
            m_Title = root.Find(root, "Item0_Title", typeof(SVGText)) as SVGText;
            m_Quantity = root.Find(root, "Item0_Count", typeof(SVGText)) as SVGText;
            m_Icon = root.Find(root, "Item0_Icon", typeof(SVGImage)) as SVGImage;
            m_Recycle = root.Find(root, "Item0_Recycle", typeof(SVGImage)) as SVGImage;

            m_UnlocksAt = root.Find(root, "Item0_UnlockLvl", typeof(SVGText)) as SVGText;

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

            m_UnlocksAt.SetVisible(false);

            // Resources in the settings tools list cannot be recycled, and their slot is drawn at
            // half opacity.
            m_CanBeRecycled = SettingsDatabase.Instance().GetToolsList().Contains(resourceType) == false;

            m_Root.SetOpacity(m_CanBeRecycled == false ? 0.5f : 1.0f);

        }

        

        public void SetIntroducedAt(string resourceID)
        {
            int playerLvl = Singleton<Economy>.Instance().XpLevelTruncated;
         

            int introducedAtLvl = Singleton<Economy>.Instance().GetResourceIntroducedAtLevel(resourceID);
            string introLevel = introducedAtLvl.ToString();
            // A level below 1 is shown as "?".
            if (introducedAtLvl < 1)
            {
                introLevel = "?";
            }

            // The text appears when the resource's level is above the player's, or unknown. For
            // example, an intro level of 5 with a player at level 3 shows "5"; an intro level of 2
            // keeps it hidden.
            m_UnlocksAt.SetVisible(introducedAtLvl > playerLvl || introducedAtLvl < 1 );

            m_UnlocksAt.SetText(string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("IntroducedAt"), introLevel));
            m_UnlocksAt.SetFillColour(GameConfig.COLOR_WARNING);

        }

        public void ShowRecycle(bool showRecycle)
        {
            m_Recycle.SetVisible(showRecycle);
        }

        public string ResourceId { get { return m_ResourceId; } }
    }

}
