/// <summary>
/// Holds one scavenge prize row from CSV. It has an XP-level window, a weighting, a not-owned bias,
/// the prize and resource ids and a building id, all read once in the constructor.
/// </summary>
public class ScavengeRewardData
{
	public int m_MinXp;

	public int m_MaxXp;

	public float m_BiasWeighting;

	public string m_PrizeId = string.Empty;

	public string m_Reward = string.Empty; 

	public string m_BuildingId = string.Empty;

	public float m_Weighting = 0.01f;


	public ScavengeRewardData(CSVDatabase.CSVRow entry)
	{
		this.m_PrizeId = entry.GetString("PrizeID");
		this.m_BuildingId = entry.GetString("BuildingID");
		this.m_MinXp = entry.GetInteger("XPLevelMin", 0);
		this.m_MaxXp = entry.GetInteger("XPLevelMax", 0);
		this.m_Weighting = entry.GetNumber("Weighting", 0f);
		this.m_BiasWeighting = entry.GetNumber("NotOwnedBias", 0f);
		this.m_Reward = entry.GetString("Resource");
	}
}
