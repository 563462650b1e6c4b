/*
 * Claims the quest once the truncated XP level reaches the integer parsed from the quest data. For
 * example, data "5" claims at level 5.
 */
using UnityEngine;
using Jet;
using System;

public class QuestTypeXPLevel : QuestType 
{
    private int m_Level;

    public QuestTypeXPLevel() : base() 
    {
    }

    public override void Init(QuestData data, int createdAtLevel) 
    {
        base.Init(data, createdAtLevel);
		m_Level = Int32.Parse(m_Data.m_Data);
	}

    public override void Process() 
    {
        base.Process();

		if(Singleton<Economy>.Instance().XpLevelTruncated >= m_Level)
		{
			m_State = QuestType.QuestState.Claimed;
		}
    }  
}
