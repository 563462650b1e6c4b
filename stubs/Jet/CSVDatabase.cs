// Stand-in for the Jet framework's CSVDatabase: rows of a CSV text asset in Resources, read by column name through CSVRow.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// File format (Resources/Data/&lt;Name&gt;.txt, loaded with Resources.Load as a TextAsset):
/// - the first non-empty line holds the column names;
/// - fields are separated by commas; a field in double quotes may hold commas, line breaks and
///   doubled quotes ("" = one "); spaces around an unquoted field are trimmed;
/// - empty lines, and lines whose fields are all empty, are skipped.
/// Reading a cell: a missing column or an empty cell gives the default passed by the caller
/// ("" / 0 / false when none is passed). Numbers use '.' as the decimal point. GetBool reads
/// true/yes/y/t (any case) or a non-zero number as true, false/no/n/f or 0 as false.
/// </summary>
public class CSVDatabase
{
	public class CSVValue
	{
		public string m_StringValue = string.Empty;
		public bool m_NumberValueValid = false;
		public float m_NumberValue = 0.0f;

		public CSVValue(string text)
		{
			m_StringValue = text ?? string.Empty;
			double number;
			if (m_StringValue.Length > 0 && double.TryParse(m_StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				m_NumberValueValid = true;
				m_NumberValue = (float)number;
			}
		}
	}

	public class CSVRow
	{
		private CSVDatabase m_Database;
		private string[] m_Fields;

		public CSVRow(CSVDatabase database, string[] fields)
		{
			m_Database = database;
			m_Fields = fields;
		}

		/// <summary>The raw cell text, or null when the column is missing.</summary>
		private string GetCell(string column)
		{
			int col = m_Database.GetColumnIndex(column);
			if (col < 0)
			{
				return null;
			}
			return col < m_Fields.Length ? m_Fields[col] : string.Empty;
		}

		public CSVValue GetValue(string column)
		{
			return new CSVValue(GetCell(column));
		}

		public string GetString(string column, string defaultValue = "")
		{
			string cell = GetCell(column);
			return string.IsNullOrEmpty(cell) ? defaultValue : cell;
		}

		public int GetInteger(string column, int defaultValue = 0)
		{
			string cell = GetCell(column);
			if (string.IsNullOrEmpty(cell))
			{
				return defaultValue;
			}
			int integer;
			if (int.TryParse(cell, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
			{
				return integer;
			}
			double number;
			if (double.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return (int)number;
			}
			return defaultValue;
		}

		public float GetNumber(string column, float defaultValue = 0.0f)
		{
			string cell = GetCell(column);
			double number;
			if (!string.IsNullOrEmpty(cell) && double.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return (float)number;
			}
			return defaultValue;
		}

		public bool GetBool(string column, bool defaultValue = false)
		{
			string cell = GetCell(column);
			if (string.IsNullOrEmpty(cell))
			{
				return defaultValue;
			}
			switch (cell.ToLowerInvariant())
			{
				case "true":
				case "yes":
				case "y":
				case "t":
					return true;
				case "false":
				case "no":
				case "n":
				case "f":
					return false;
			}
			double number;
			if (double.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return number != 0.0;
			}
			return defaultValue;
		}
	}

	private string[] m_ColumnNames = new string[0];
	private Dictionary<string, int> m_ColumnIndex = new Dictionary<string, int>();
	private List<CSVRow> m_Rows = new List<CSVRow>();
	private bool m_Loaded = false;

	public CSVDatabase()
	{
	}

	/// <summary>
	/// Loads the text asset at resourcePath ("Data/Economy"; a ".txt" or ".csv" ending is dropped,
	/// as Resources.Load takes paths without one).
	/// </summary>
	public CSVDatabase(string resourcePath)
	{
		Load(resourcePath);
	}

	public bool Load(string resourcePath)
	{
		string path = resourcePath;
		if (path.EndsWith(".txt") || path.EndsWith(".csv"))
		{
			path = path.Substring(0, path.Length - 4);
		}

		TextAsset asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
		if (asset == null || string.IsNullOrEmpty(asset.text))
		{
			Jet.Debug.LogWarning("CSVDatabase: no data at " + resourcePath);
			LoadFromText(string.Empty);
			m_Loaded = false;
			return false;
		}

		LoadFromText(asset.text);
		return true;
	}

	public void LoadFromText(string text)
	{
		m_ColumnNames = new string[0];
		m_ColumnIndex.Clear();
		m_Rows.Clear();

		bool haveHeader = false;
		foreach (string[] fields in ParseRecords(text ?? string.Empty))
		{
			if (!haveHeader)
			{
				m_ColumnNames = fields;
				for (int i = 0; i < fields.Length; i++)
				{
					if (fields[i].Length > 0 && !m_ColumnIndex.ContainsKey(fields[i]))
					{
						m_ColumnIndex.Add(fields[i], i);
					}
				}
				haveHeader = true;
			}
			else
			{
				m_Rows.Add(new CSVRow(this, fields));
			}
		}

		m_Loaded = true;
	}

	public bool IsLoaded()
	{
		return m_Loaded;
	}

	public int GetColumnIndex(string column)
	{
		int index;
		if (column != null && m_ColumnIndex.TryGetValue(column, out index))
		{
			return index;
		}
		return -1;
	}

	public CSVRow GetRow(int index)
	{
		if (index < 0 || index >= m_Rows.Count)
		{
			return null;
		}
		return m_Rows[index];
	}

	public List<CSVRow> GetRows()
	{
		return m_Rows;
	}

	/// <summary>
	/// Splits the text into records of fields, skipping records whose fields are all empty.
	/// </summary>
	private static List<string[]> ParseRecords(string text)
	{
		List<string[]> records = new List<string[]>();
		List<string> fields = new List<string>();
		StringBuilder field = new StringBuilder();
		bool inQuotes = false;
		bool wasQuoted = false;

		for (int i = 0; i <= text.Length; i++)
		{
			char c = i < text.Length ? text[i] : '\n';
			if (inQuotes)
			{
				if (c == '"')
				{
					if (i + 1 < text.Length && text[i + 1] == '"')
					{
						field.Append('"');
						i++;
					}
					else
					{
						inQuotes = false;
					}
				}
				else if (i < text.Length)
				{
					field.Append(c);
				}
				else
				{
					inQuotes = false;
					i--;
				}
				continue;
			}

			if (c == '"' && field.ToString().Trim().Length == 0 && !wasQuoted)
			{
				field.Clear();
				inQuotes = true;
				wasQuoted = true;
			}
			else if (c == ',' || c == '\n')
			{
				fields.Add(wasQuoted ? field.ToString() : field.ToString().Trim());
				field.Clear();
				wasQuoted = false;
				if (c == '\n')
				{
					bool allEmpty = true;
					foreach (string f in fields)
					{
						if (f.Length > 0)
						{
							allEmpty = false;
							break;
						}
					}
					if (!allEmpty)
					{
						records.Add(fields.ToArray());
					}
					fields.Clear();
				}
			}
			else if (c != '\r')
			{
				if (!wasQuoted)
				{
					field.Append(c);
				}
			}
		}
		return records;
	}
}
