/*
 * Init reveals the remove context action. The first time Process finds the selected building is a
 * ScavengableBuilding, it queues the scavenging tutorial message and claims the quest; later calls
 * return early.
 */
using UnityEngine;

public class QuestTypeTutorialScavenging : QuestType
{
	public QuestTypeTutorialScavenging()
	{
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		QuestManager.Instance().SetElementVisibility( UIElement.eContext_Remove, true ); // Deadd trees break too!
	}

	public override void Process()
	{
		base.Process();

		if(m_State == QuestState.Claimed)
		{
			return;
		}

		ScavengableBuilding scavengable = GameWorld.GetInstance().GetSelectedBuilding() as ScavengableBuilding;
		if(scavengable != null)
		{
			MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialScavenging"), MenuLayerMessage.Location.eTutorialBottom, -1);
			m_State = QuestState.Claimed;
		}
	}
}
