using Newtonsoft.Json.Linq;
using UnityEngine;
using Jet;

/// <summary>
/// The game's building definitions, from Resources/Data/Buildings.json:
/// {
///   "BuildMenu": { "Categories": ["Camp", ...], "Camp": ["CampFire", ...], ... },
///   "Buildings": { "Store": { "BuildingType": "Prefabs/Buildings/Store", "SizeX": 3, ... }, ... }
/// }
/// "BuildMenu" holds the build menu tabs: "Categories" lists the tab ids in order, and each tab
/// id names the array of building ids shown on it. "Buildings" maps each building id to its
/// definition: BuildingType (the prefab path, loaded through PlatformUtils.LoadResource), SizeX,
/// SizeZ, AssetPrefab, UnderConstructionAsset and the optional keys Building.SetDatabaseObject
/// and its subclasses read, with per-level overrides in "LevelN" objects.
/// </summary>
public class ObjectDatabase : Singleton<ObjectDatabase>
{
	public const string BUILDINGS_PATH = "Data/Buildings";

	private JObject m_Buildings = new JObject();

	private JObject m_BuildMenu = new JObject();

	private ObjectDatabase()
	{
		TextAsset asset = Resources.Load(BUILDINGS_PATH, typeof(TextAsset)) as TextAsset;
		if (asset == null || string.IsNullOrEmpty(asset.text))
		{
			Jet.Debug.LogError("ObjectDatabase: no building definitions at " + BUILDINGS_PATH);
			m_BuildMenu["Categories"] = new JArray();
			return;
		}

		JObject root = JObject.Parse(asset.text);
		JObject buildings = root["Buildings"] as JObject;
		if (buildings != null)
		{
			m_Buildings = buildings;
		}
		JObject buildMenu = root["BuildMenu"] as JObject;
		if (buildMenu != null)
		{
			m_BuildMenu = buildMenu;
		}
		if (m_BuildMenu["Categories"] == null)
		{
			m_BuildMenu["Categories"] = new JArray();
		}
	}

	/// <summary>
	/// The definition of the building id, or null when there is none.
	/// </summary>
	public JToken GetBuildingData(string buildingId)
	{
		if (string.IsNullOrEmpty(buildingId))
		{
			return null;
		}
		return m_Buildings[buildingId];
	}

	/// <summary>
	/// The build menu: "Categories" (tab ids in order) and, per tab id, the array of building ids.
	/// </summary>
	public JToken BuildMenuData()
	{
		return m_BuildMenu;
	}
}
