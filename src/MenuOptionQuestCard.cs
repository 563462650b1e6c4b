/*
 * Drives one quest card on the quest board. Refresh picks the quest at this option's index from
 * MenuLayerHUDQuestBoard's sorted list. Process then animates the card's visibility, position and
 * opacity every frame from that entry's offsets and removal ratio.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;
using Jet;
using System.Xml;
using System.Collections.Generic;

public class MenuOptionQuestCard : MenuOption
{
    public class Data
    {
        public QuestType m_QuestData;
        public bool m_ToBeRemoved = false;
        public float m_YOffsetRatio = 0;
        public float m_YOffset = 0;
        public float m_RemovalRatio = 1.0f;
    }


    public MenuOptionQuestCard()
    {

    }

    const float c_DefultPosX = 684.6f;
    const float c_OffScreenPoxX = 2082.0f;

    public override void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element)
    {
        base.SetMenuData(layer, svg, element);
        string name = element.GetAttribute("name");

        SVGEntity root = m_SVGEntity.Find(m_SVGEntity, name, typeof(SVGEntity));
        // The layout's Y position is captured once, so m_YOffset in Process is applied relative to
        // it.
        m_DefaultYPos = root.GetPosition().y;
        m_Card.SetMenuData(root);
    }

    float m_DefaultYPos;
    Data m_Data;

    QuestCard m_Card = new QuestCard();

    public override void Refresh(int index)
    {
        base.Refresh(index);
        // Cleared first, so an index past the sorted list leaves the card hidden in Process.
        m_Data = null;

        List<Data> sorted = MenuLayerHUDQuestBoard.GetSortedQuests();

        if (index < sorted.Count)
        {
            m_Data = sorted[index];
            m_Card.SetQuest(m_Data.m_QuestData);
        }
        

    }

    public override void Process()
    {
        base.Process();
        m_Card.m_Root.SetVisible( m_Data!= null);
        if (!GameCheats.SHOW_ALL_QUESTS_AT_BOARD && m_Data != null)
        {
            // As the ratio goes from 0 to 1 the card slides between the two X constants and fades
            // out; at 0.5 it sits at 1383.3 with opacity 0.5.
            m_Card.m_Root.SetPositionX(Mathf.Lerp(c_DefultPosX, c_OffScreenPoxX, m_Data.m_RemovalRatio));
            m_Card.m_Root.SetOpacity(1.0f - m_Data.m_RemovalRatio);

            // Skipped together with the slide when the cheat is on, so the card keeps its layout
            // position.
            m_Card.m_Root.SetPositionY( m_Data.m_YOffset + m_DefaultYPos); 
        }

        m_Card.UpdateTimer();

       
    }
}
