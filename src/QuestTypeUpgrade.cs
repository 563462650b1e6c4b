/*
 * Completes when the peak level reached by a building type meets the target parsed from the
 * quest's item field. For example, "Store_2" gives building Store and level 2. The check runs only
 * while the quest is Locked.
 */
using System;
using Jet;

public class QuestTypeUpgrade : QuestType
{
	public string 	m_TargetBuilding	= string.Empty;
	public int 		m_TargtLevel		= 0;
	public int 		m_TargetQuantity	= 0;		// Populate on Init

	public QuestTypeUpgrade() : base()
	{
	}

	public override void Process()
	{
		base.Process();

		if (m_State == QuestState.Locked)
		{
			int currentLevel = TechTree.Instance().GetBuildingPeakLevel(m_TargetBuilding);

			if (currentLevel >= m_TargtLevel)
			{
				m_State = QuestState.Complete;
			}
			
			
		}
	}
	
	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		// On a malformed field the error is logged and Init goes on with whatever was parsed
		// before the failure.
		try
		{
			string[] parts		= data.m_ItemNeeded.Split('_');
			m_TargetBuilding	= parts[0];
			m_TargtLevel		= Int32.Parse(parts[1]);
		}
		catch
		{
			Debug.LogError("Error parsing ITEM_NEEDED for " + data.m_Id);
		}
		m_TargetQuantity = data.CalculateQuantityNeeded(m_CreatedAtLevel);
	}

	public override string GetIconPath()
	{
		return "SVG/PNG/BuildingRenders/" + m_TargetBuilding;
	}
}
