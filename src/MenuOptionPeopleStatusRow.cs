/*
 * Shows one row of a people list: a single status text and icon for the person at the row's index.
 * All rows read from one static list that SetData installs. SetMenuData must run before Refresh,
 * because it collects the slot-0 text and icon that Refresh toggles.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet.Menus;
using Jet.SVG;
using Jet;
using System.Xml;


public class MenuOptionPeopleStatusRow : MenuOption
{
    public class RowData
    {
        public PeopleManager.Person m_Person;
    }

    SVGEntity m_Root;
    List<SVGText> m_Status = new List<SVGText>();
    List<SVGImage> m_Icons = new List<SVGImage>();
    /// <summary>
    /// Shared by every row instance, so one SetData call updates all rows on their next Refresh.
    /// </summary>
    static List<RowData> s_Data;


    public static void SetData(List<RowData> data)
    {
        s_Data = data;
    }
    public override void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element)
    {
        base.SetMenuData(layer, svg, element);
        string name = element.GetAttribute("name");

        SVGEntity root = m_SVGEntity.Find(m_SVGEntity, name, typeof(SVGEntity));

        m_Root = root;

        m_Icons.Add(root.Find(root, "Icon0", typeof(SVGImage)) as SVGImage);

        m_Status.Add(root.Find(root, "Status0", typeof(SVGText)) as SVGText);
    }

    public override void Refresh(int index)
    {
        base.Refresh(index);
        // An index beyond the data, or data that was never set, hides every collected slot.
        if (s_Data != null && s_Data.Count > index)
        {
            RowData data = s_Data[index];

            int workerIndex = 0;

            // The slot is hidden first and shown again only when the row has a person, so an empty
            // row stays blank.
            m_Status[workerIndex].SetVisible(false);
            m_Icons[workerIndex].SetVisible(false);
            if (data.m_Person != null)
            {
                m_Status[workerIndex].SetVisible(true);
                m_Icons[workerIndex].SetVisible(true);
                m_Status[workerIndex].SetTextTag( data.m_Person.GetStatusText());
            }
        }
        else
        {
            for (int i = 0; i < m_Status.Count; i++)
            {
                m_Status[i].SetVisible(false);
                m_Icons[i].SetVisible(false);
            }
        }
        
    }
}
