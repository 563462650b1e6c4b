using System.Collections.Generic;
using UnityEngine;
using Jet;

/// <summary>
/// Ground decals scattered per season by DecalManager, from Resources/Data/Decals.txt. Columns:
/// Image (texture page entry), SizeX, SizeY, SlopeThresh (100 or more: no slope test),
/// AlignWithTerrain, Vertical, LocationID (an optional child of the DecalManager to scatter
/// around), SpringCount, SummerCount, AutumnCount, WinterCount.
/// </summary>
public class DecalDatabase : Singleton<DecalDatabase>
{
	public const string DECALS_PATH = "Data/Decals";

	public class DecalData
	{
		public string m_Image = string.Empty;

		public Vector2 m_Size;

		public float m_SlopeThresh;

		public bool m_AllignWithTerrain;

		public bool m_Vertival;

		public string m_LocationID = string.Empty;

		public int m_SpringCount;

		public int m_SummerCount;

		public int m_AutumnCount;

		public int m_WinterCount;

		public DecalData(CSVDatabase.CSVRow row)
		{
			m_Image = row.GetString("Image");
			m_Size = new Vector2(row.GetNumber("SizeX", 1f), row.GetNumber("SizeY", 1f));
			m_SlopeThresh = row.GetNumber("SlopeThresh", 100f);
			m_AllignWithTerrain = row.GetBool("AlignWithTerrain");
			m_Vertival = row.GetBool("Vertical");
			m_LocationID = row.GetString("LocationID");
			m_SpringCount = row.GetInteger("SpringCount", 0);
			m_SummerCount = row.GetInteger("SummerCount", 0);
			m_AutumnCount = row.GetInteger("AutumnCount", 0);
			m_WinterCount = row.GetInteger("WinterCount", 0);
		}
	}

	private List<DecalData> m_Decals = new List<DecalData>();

	private DecalDatabase()
	{
		CSVDatabase csv = new CSVDatabase(DECALS_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			m_Decals.Add(new DecalData(row));
		}
	}

	public List<DecalData> GetDecalData()
	{
		return m_Decals;
	}
}
