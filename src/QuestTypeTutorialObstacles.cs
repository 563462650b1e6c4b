/*
 * Init reveals the remove context action. Process, once the selected building is an Obstacle,
 * queues the obstacles tutorial message and claims the quest.
 */
using UnityEngine;

public class QuestTypeTutorialObstacles : QuestType
{
	public QuestTypeTutorialObstacles()
	{
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		// Deadd trees break too!
		QuestManager.Instance().SetElementVisibility(UIElement.eContext_Remove, true);
	}

	public override void Process()
	{
		base.Process();

		// Returning early after claiming keeps the message from being queued a second time.
		if(m_State == QuestState.Claimed)
		{
			return;
		}

		Obstacle obstacle = GameWorld.GetInstance().GetSelectedBuilding() as Obstacle;
		if(obstacle != null)
		{
			MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialObstacles"), MenuLayerMessage.Location.eTutorialBottom, -1);
			m_State = QuestState.Claimed;
		}
	}
}
