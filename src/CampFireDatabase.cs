using System.Collections.Generic;
using Jet;

/// <summary>
/// The campfire's look by well-being, from Resources/Data/CampFire.txt. Columns: MinWellBeing
/// (the row applies from this well-being up to the next row's), FlamesHeight, FlamesVariance,
/// FlamesSideBySide, ParticlePrefab (a Resources path), UIImage (the camp status picture).
/// </summary>
public class CampFireDatabase : Singleton<CampFireDatabase>
{
	public const string CAMPFIRE_PATH = "Data/CampFire";

	public class CampFireLevel
	{
		public float m_MinWellBeing;

		public float m_FlamesHeight;

		public float m_FlamesVariance;

		public float m_FlamesSideBySide;

		public string m_ParticlePrefab = string.Empty;

		public string m_UIImage = string.Empty;

		public CampFireLevel(CSVDatabase.CSVRow row)
		{
			m_MinWellBeing = row.GetNumber("MinWellBeing", 0f);
			m_FlamesHeight = row.GetNumber("FlamesHeight", 0f);
			m_FlamesVariance = row.GetNumber("FlamesVariance", 0f);
			m_FlamesSideBySide = row.GetNumber("FlamesSideBySide", 0f);
			m_ParticlePrefab = row.GetString("ParticlePrefab");
			m_UIImage = row.GetString("UIImage");
		}
	}

	private List<CampFireLevel> m_Levels = new List<CampFireLevel>();

	private CampFireDatabase()
	{
		CSVDatabase csv = new CSVDatabase(CAMPFIRE_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			m_Levels.Add(new CampFireLevel(row));
		}
		m_Levels.Sort((a, b) => a.m_MinWellBeing.CompareTo(b.m_MinWellBeing));
	}

	/// <summary>
	/// The row with the highest MinWellBeing not above the well-being; below every row, the lowest
	/// row. Null only when the file has no rows.
	/// </summary>
	public CampFireLevel GetLevelData(float wellBeing)
	{
		if (m_Levels.Count == 0)
		{
			return null;
		}
		CampFireLevel level = m_Levels[0];
		for (int i = 1; i < m_Levels.Count; i++)
		{
			if (m_Levels[i].m_MinWellBeing <= wellBeing)
			{
				level = m_Levels[i];
			}
		}
		return level;
	}
}
