/*
 * Defines four quest kinds, each of whose Process runs the base logic first and then adjusts
 * m_State. Build and gather quests take their target from data.m_ItemNeeded and a quantity from
 * CalculateQuantityNeeded at the creation level, then compare it with tech-tree building counts or
 * economy resource amounts. Marker and message quests need no condition and move straight to
 * Claimed or Complete.
 */
using UnityEngine;
using Jet;
using Newtonsoft.Json.Linq;
using Jet.SVG;

public class QuestTypeBuild : QuestType
{
	public int m_TargetQuantity = 0;
	public string m_TargetBuilding = string.Empty;

	public QuestTypeBuild() : base()
	{
	}

	public override void Process()
	{
		base.Process();

		if (m_State == QuestState.Locked)
		{
			int count = TechTree.Instance().GetBuildingCount(m_TargetBuilding);
			// Completion is checked only from Locked. For example, with a target of 2 and 2 built,
			// the building found by that ID must also be out of its build or upgrade state.
			if (count >= m_TargetQuantity)
			{
				Building building = GameWorld.GetInstance().FindBuildingByID( m_TargetBuilding );
				if (building != null && !building.IsInBuildOrUpgradeState() )
				{
					m_State = QuestState.Complete;
				}
			}
		}
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);

		m_TargetBuilding = data.m_ItemNeeded;
		m_TargetQuantity = m_Data.CalculateQuantityNeeded(m_CreatedAtLevel);
	}

	public override string GetIconPath()
	{
		return "SVG/PNG/BuildingRenders/"+m_Data.m_ItemNeeded;
	}
}

public class QuestTypeGather : QuestType
{
	protected int m_TargetQuantity = 0;
	protected string m_TargetResource = string.Empty;

	public QuestTypeGather() : base()
	{
	}

	public override void Process()
	{
		base.Process();

		// A Complete gather quest is checked again on each call. With a target of 50, holding 60
		// gives Complete, but spending down to 40 drops it back to Locked.
		if (m_State == QuestState.Locked || m_State == QuestState.Complete)
		{
			int count = Economy.Instance().GetResourceAmount(m_TargetResource);
			m_State = count >= m_TargetQuantity ? QuestState.Complete : QuestState.Locked;
		}
	}

	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);

		m_TargetResource = data.m_ItemNeeded;
		m_TargetQuantity = m_Data.CalculateQuantityNeeded(m_CreatedAtLevel);
	}

	public override bool Claim()
	{
		if (base.Claim())
		{
			CampFire fire = CampFire.GetInstance();
			// The gathered amount is spent only after base.Claim succeeds, so a 50-resource quest
			// removes 50.
			Economy.Instance().ModifyResourceAmount(m_TargetResource, -m_TargetQuantity, fire != null);

			return true;
		}

		return false;
	}
}

public class QuestTypeMarker : QuestTypeTutorial
{
	public QuestTypeMarker() : base()
	{
	}

	public override void Process()
	{
		base.Process();

		if (m_State != QuestState.Claimed)
		{
			m_State = QuestState.Claimed;
		}
	}

}

public class QuestTypeMessage : QuestType
{
	public QuestTypeMessage() : base()
	{
	}

	public override void Process()
	{
		base.Process();

		if (m_State == QuestState.Locked)
		{
			m_State = QuestState.Complete;
		}
	}

	public override string GetIcon()
	{
		return "HUD_Icon_Messages.png";
	}
}
