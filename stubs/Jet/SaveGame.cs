// Stand-in for the Jet framework's SaveGame: a JSON save file (through MD5TextFile) that a subclass fills and reads.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The save is loaded when the object is built (before the subclass constructor body runs): a
/// file at GetSavePath() with a valid checksum goes to DeSerialize; a missing, unreadable or
/// changed file calls Reset() instead. Save() writes Serialize's JSON to GetSavePath().
/// The file is MD5TextFile's format: the checksum line, then the JSON.
/// </summary>
public abstract class SaveGame
{
	protected static string m_VersionString = string.Empty;

	public static void SetVersionString(string version)
	{
		m_VersionString = version ?? string.Empty;
	}

	protected SaveGame()
	{
		Load();
	}

	public void Save()
	{
		JObject saveData = new JObject();
		Serialize(saveData);

		MD5TextFile file = new MD5TextFile();
		file.GenerateData(saveData.ToString(Formatting.None));
		file.WriteData(GetSavePath());
	}

	public bool Load()
	{
		MD5TextFile file = new MD5TextFile();
		file.LoadData(GetSavePath());
		if (file.IsDataLoaded() && file.IsCheckSumValid())
		{
			JObject saveData = null;
			try
			{
				saveData = JObject.Parse(file.GetData());
			}
			catch (JsonException e)
			{
				Jet.Debug.LogWarning("SaveGame: unreadable save " + GetSavePath() + ": " + e.Message);
			}

			if (saveData != null)
			{
				DeSerialize(saveData);
				return true;
			}
		}

		Reset();
		return false;
	}

	protected virtual void Reset()
	{
	}

	protected virtual void Serialize(JObject saveData)
	{
		saveData["SaveVersion"] = m_VersionString;
	}

	protected virtual void DeSerialize(JObject saveData)
	{
	}

	protected abstract string GetSavePath();
}
