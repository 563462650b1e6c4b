using System.Collections.Generic;
using Jet;

/// <summary>
/// Icon file names of resources, from Resources/Data/ResourceIcons.txt (columns ID, Icon; the icon
/// is a file name under SVG/PNG/, e.g. "ResourceIcon_Wood.png").
/// </summary>
public class ResourceIconsDatabase : Singleton<ResourceIconsDatabase>
{
	public const string RESOURCE_ICONS_PATH = "Data/ResourceIcons";

	private Dictionary<string, string> m_Icons = new Dictionary<string, string>();

	private ResourceIconsDatabase()
	{
		CSVDatabase csv = new CSVDatabase(RESOURCE_ICONS_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			string id = row.GetString("ID");
			if (id.Length > 0)
			{
				m_Icons[id] = row.GetString("Icon");
			}
		}
	}

	/// <summary>
	/// The icon file name of the resource, or null when it has none (callers then use a default
	/// name).
	/// </summary>
	public string GetMapping(string resourceId)
	{
		string icon;
		if (resourceId != null && m_Icons.TryGetValue(resourceId, out icon))
		{
			return icon;
		}
		return null;
	}
}
