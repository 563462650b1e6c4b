/*
 * Fills the rows of a two-column stat list from a static list shared by every row. SetData must be
 * given the list before the rows are refreshed, and each row then shows the entry at its own
 * index.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using Jet.Menus;
using Jet.SVG;

public class MenuOptionCampStatRow : MenuOption
{
    public class RowData
    {
        public string m_Title0 = string.Empty;
        public string m_Value0 = string.Empty;
    }

    private SVGEntity m_Root;
    private SVGText   m_Title0;
    private SVGText   m_Value0;

    /// <summary>
    /// Static, so replacing it through SetData changes what all rows show on their next Refresh.
    /// </summary>
    private static List<RowData> s_Data=null;

    public MenuOptionCampStatRow()
    {

    }

    public static void SetData(List<RowData> data)
    {
        s_Data=data;
    }

    public override void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element)
    {
        base.SetMenuData(layer, svg, element);

        string name = element.GetAttribute("name");
        SVGEntity root = m_SVGEntity.Find(m_SVGEntity, name, typeof(SVGEntity));

        m_Root = root;

        m_Title0 = root.Find(root, "Key0", typeof(SVGText)) as SVGText;
        m_Value0 = root.Find(root, "Value0", typeof(SVGText)) as SVGText;
    }

    /// <summary>
    /// A null list, or an index past its end, hides both texts; with four entries, for example, the
    /// row at index 4 stays blank.
    /// </summary>
    public override void Refresh( int index )
    {
        base.Refresh(index);

        // Get data from   static list
        if (s_Data != null && s_Data.Count>index)
        {
            RowData row=s_Data[index];
            
            m_Title0.SetVisible(true);
            m_Value0.SetVisible(true);

            m_Title0.SetText(row.m_Title0);
            m_Value0.SetText(row.m_Value0);
        }
        else
        {
            m_Title0.SetVisible(false);
            m_Value0.SetVisible(false);
        }
    }
}
