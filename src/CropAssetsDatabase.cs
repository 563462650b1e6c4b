using System.Collections.Generic;
using Jet;

/// <summary>
/// The growing-crop models of harvestable buildings, from Resources/Data/CropAssets.txt. Columns:
/// BuildingType (the building's prefab name, e.g. "Field"), Level (the row applies from this
/// building level up), Resource (the crop being grown), Stage1, Stage2, Stage3 (prefab names
/// under Prefabs/BuildingAssets/ for the three growth stages).
/// </summary>
public class CropAssetsDatabase : Singleton<CropAssetsDatabase>
{
	public const string CROP_ASSETS_PATH = "Data/CropAssets";

	public class CropAssetData
	{
		public string m_BuildingType = string.Empty;

		public int m_Level;

		public string m_Resource = string.Empty;

		public string m_CropAssetStage1 = string.Empty;

		public string m_CropAssetStage2 = string.Empty;

		public string m_CropAssetStage3 = string.Empty;

		public CropAssetData(CSVDatabase.CSVRow row)
		{
			m_BuildingType = row.GetString("BuildingType");
			m_Level = row.GetInteger("Level", 1);
			m_Resource = row.GetString("Resource");
			m_CropAssetStage1 = row.GetString("Stage1");
			m_CropAssetStage2 = row.GetString("Stage2");
			m_CropAssetStage3 = row.GetString("Stage3");
		}
	}

	private List<CropAssetData> m_Data = new List<CropAssetData>();

	private CropAssetsDatabase()
	{
		CSVDatabase csv = new CSVDatabase(CROP_ASSETS_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			m_Data.Add(new CropAssetData(row));
		}
	}

	/// <summary>
	/// The row for the building type and crop with the highest Level not above the building's
	/// level, or null.
	/// </summary>
	public CropAssetData GetData(string buildingType, int level, string resourceId)
	{
		CropAssetData best = null;
		for (int i = 0; i < m_Data.Count; i++)
		{
			CropAssetData data = m_Data[i];
			if (data.m_BuildingType != buildingType || data.m_Resource != resourceId || data.m_Level > level)
			{
				continue;
			}
			if (best == null || data.m_Level > best.m_Level)
			{
				best = data;
			}
		}
		return best;
	}
}
