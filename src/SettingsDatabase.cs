using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Jet;

/// <summary>
/// The game's tuning values, read from Resources/Data/Settings.txt: a CSV file with the header
/// "Key,Value" and one setting per row. Values are read as int, float (with '.'), bool
/// (true/false or a number) or string as the caller asks; a missing key reads as 0 / 0 / false /
/// "" (logged once).
///
/// Two settings are lists, stored as text in the same file:
/// - the starting bundle (Economy.ResetEconomy): STARTING_COINS, STARTING_PREMIUM and
///   STARTING_RESOURCES, the last a ';'-separated list of Id:Amount pairs, e.g. "Wood:20;Water:10";
/// - the tools (not counted against store capacity, shown in the tool shed): TOOLS, a
///   ';'-separated list of resource ids, e.g. "Axe;Spade;Scythe".
/// </summary>
public class SettingsDatabase : Singleton<SettingsDatabase>
{
	public const string SETTINGS_PATH = "Data/Settings";

	private Dictionary<string, string> m_Settings = new Dictionary<string, string>();

	private HashSet<string> m_ReportedMissing = new HashSet<string>();

	private ResourceBundle m_StartingBundle = new ResourceBundle();

	private List<string> m_Tools = new List<string>();

	private SettingsDatabase()
	{
		CSVDatabase csv = new CSVDatabase(SETTINGS_PATH);
		foreach (CSVDatabase.CSVRow row in csv.GetRows())
		{
			string key = row.GetString("Key");
			if (key.Length > 0)
			{
				m_Settings[key] = row.GetString("Value");
			}
		}

		m_StartingBundle.m_Coins = GetIntSetting("STARTING_COINS");
		m_StartingBundle.m_Premium = GetIntSetting("STARTING_PREMIUM");
		foreach (string pair in SplitList(GetStringSetting("STARTING_RESOURCES")))
		{
			int colon = pair.IndexOf(':');
			if (colon > 0)
			{
				int amount;
				int.TryParse(pair.Substring(colon + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out amount);
				m_StartingBundle.SetResource(pair.Substring(0, colon).Trim(), amount);
			}
		}

		m_Tools.AddRange(SplitList(GetStringSetting("TOOLS")));
	}

	private static List<string> SplitList(string text)
	{
		List<string> items = new List<string>();
		foreach (string item in text.Split(';'))
		{
			string trimmed = item.Trim();
			if (trimmed.Length > 0)
			{
				items.Add(trimmed);
			}
		}
		return items;
	}

	private string GetRaw(string key)
	{
		string value;
		if (key != null && m_Settings.TryGetValue(key, out value))
		{
			return value;
		}
		if (key != null && m_ReportedMissing.Add(key))
		{
			Jet.Debug.LogWarning("SettingsDatabase: no setting " + key);
		}
		return null;
	}

	public int GetIntSetting(string key)
	{
		string value = GetRaw(key);
		int integer;
		if (value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
		{
			return integer;
		}
		return (int)GetFloatSetting(key);
	}

	public float GetFloatSetting(string key)
	{
		string value = GetRaw(key);
		float number;
		if (value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
		{
			return number;
		}
		return 0f;
	}

	public bool GetBoolSetting(string key)
	{
		string value = GetRaw(key);
		if (string.IsNullOrEmpty(value))
		{
			return false;
		}
		bool boolValue;
		if (bool.TryParse(value, out boolValue))
		{
			return boolValue;
		}
		float number;
		if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
		{
			return number != 0f;
		}
		return false;
	}

	public string GetStringSetting(string key)
	{
		string value = GetRaw(key);
		return value ?? string.Empty;
	}

	/// <summary>
	/// A copy, so a caller may change it without changing the settings.
	/// </summary>
	public ResourceBundle GetStartingBundle()
	{
		ResourceBundle bundle = new ResourceBundle();
		bundle.m_Coins = m_StartingBundle.m_Coins;
		bundle.m_Premium = m_StartingBundle.m_Premium;
		bundle.m_People = m_StartingBundle.m_People;
		foreach (KeyValuePair<string, int> resource in m_StartingBundle.m_Resources)
		{
			bundle.m_Resources[resource.Key] = resource.Value;
		}
		return bundle;
	}

	public ReadOnlyCollection<string> GetToolsList()
	{
		return m_Tools.AsReadOnly();
	}

	public bool IsItemATool(string itemId)
	{
		return m_Tools.Contains(itemId);
	}
}
