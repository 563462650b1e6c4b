using System.Collections.Generic;
using Jet;

/// <summary>
/// XP value of resources when claimed, from Resources/Data/ResourceXP.txt (columns ID, XP). XP is a
/// percentage, per unit, of the XP span of the level where the resource is introduced (see
/// Economy.GetXPForResource).
/// </summary>
public class ResourceXPDatabase : Singleton<ResourceXPDatabase>
{
	public const string RESOURCE_XP_PATH = "Data/ResourceXP";

	private Dictionary<string, float> m_XP = new Dictionary<string, float>();

	private ResourceXPDatabase()
	{
		CSVDatabase csv = new CSVDatabase(RESOURCE_XP_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			string id = row.GetString("ID");
			if (id.Length > 0)
			{
				m_XP[id] = row.GetNumber("XP", 0f);
			}
		}
	}

	/// <summary>
	/// The resource's XP percentage, 0 when it has none.
	/// </summary>
	public float GetMapping(string resourceId)
	{
		float xp;
		if (resourceId != null && m_XP.TryGetValue(resourceId, out xp))
		{
			return xp;
		}
		return 0f;
	}
}
