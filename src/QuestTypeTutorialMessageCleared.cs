/*
 * Claims the quest as soon as Process finds the message queue empty, which can happen on its very
 * first call.
 */
using UnityEngine;

public class QuestTypeTutorialMessageCleared : QuestType
{
	public QuestTypeTutorialMessageCleared()
	{
	}

	public override void Process()
	{
		base.Process();

		if(MenuLayerMessage.GetMessageQueueCount() < 1)
		{
			m_State = QuestState.Claimed;
		}
	}
}
