/*
 * On the first Process call, queues each non-empty ';'-separated entry of the quest data string
 * through ParseAndQueueMessage and then marks the quest claimed.
 */
using UnityEngine;

public class QuestTypeTutorialMessage : QuestType
{
	enum Phase
	{
		eParseData
	};

	Phase m_Phase = Phase.eParseData;

	public QuestTypeTutorialMessage()
	{
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
	}

	public override void Process()
	{
		base.Process();

		switch(m_Phase)
		{
		case Phase.eParseData:
				// Example: "a;;b" gives two entries, "a" and "b".
				string[] messages = m_Data.m_Data.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
				for(int i = 0; i < messages.Length; i++)
				{
					MenuLayerMessage.ParseAndQueueMessage(messages[i]);
				}
		
				m_State = QuestState.Claimed;
			break;
		}
	}
}
