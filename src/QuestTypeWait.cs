/*
 * Claims itself once game time reaches a positive expiry time, skipping base processing.
 */
using UnityEngine;
using Jet;

public class QuestTypeWait : QuestType
{
	public QuestTypeWait() : base()
	{
	}

	public override void Process()
	{
		if (m_ExpiresAt > 0 && PlayerProfile.Instance().GetGameTime() >= m_ExpiresAt)
		{
			m_State = QuestType.QuestState.Claimed;
		}
	}

	public override string GetIcon()
	{
		return "Clock.png";
	}
}
