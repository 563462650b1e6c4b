// Stand-in for the Jet framework's MD5TextFile: a text file carrying an MD5 checksum of its contents.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// File format: the first line is the MD5 of the data (32 lower-case hex digits, over the UTF-8
/// bytes of the data), then "\n", then the data exactly as given. A file whose data was changed on
/// disk no longer matches its first line, so IsCheckSumValid() is false after loading it.
/// A buffer whose first line is not a 32-digit hex checksum (e.g. a hand-written
/// Resources/Levels/defaultWorld.txt holding plain JSON) loads whole as the data, with
/// IsCheckSumValid() false.
/// Relative paths without a folder are taken under Application.persistentDataPath.
/// </summary>
public class MD5TextFile
{
	private string m_Data = null;
	private string m_CheckSum = null;
	private bool m_DataLoaded = false;
	private bool m_CheckSumValid = false;

	public static string ComputeCheckSum(string data)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(data ?? string.Empty));
			return Convert.ToHexString(hash).ToLowerInvariant();
		}
	}

	public void GenerateData(string data)
	{
		m_Data = data ?? string.Empty;
		m_CheckSum = ComputeCheckSum(m_Data);
		m_DataLoaded = true;
		m_CheckSumValid = true;
	}

	public bool WriteData(string path)
	{
		if (!m_DataLoaded)
		{
			Jet.Debug.LogError("MD5TextFile: nothing to write to " + path);
			return false;
		}

		try
		{
			string fullPath = GetFullPath(path);
			string folder = Path.GetDirectoryName(fullPath);
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}
			File.WriteAllText(fullPath, m_CheckSum + "\n" + m_Data, new UTF8Encoding(false));
			return true;
		}
		catch (Exception e)
		{
			Jet.Debug.LogError("MD5TextFile: could not write " + path + ": " + e.Message);
			return false;
		}
	}

	public bool LoadData(string path)
	{
		m_Data = null;
		m_CheckSum = null;
		m_DataLoaded = false;
		m_CheckSumValid = false;

		string fullPath = GetFullPath(path);
		if (!File.Exists(fullPath))
		{
			return false;
		}

		try
		{
			LoadDataFromBuffer(File.ReadAllText(fullPath, Encoding.UTF8));
		}
		catch (Exception e)
		{
			Jet.Debug.LogError("MD5TextFile: could not read " + path + ": " + e.Message);
			return false;
		}
		return m_DataLoaded;
	}

	public void LoadDataFromBuffer(string buffer)
	{
		m_Data = null;
		m_CheckSum = null;
		m_DataLoaded = false;
		m_CheckSumValid = false;

		if (buffer == null)
		{
			return;
		}

		int lineEnd = buffer.IndexOf('\n');
		string firstLine = (lineEnd >= 0 ? buffer.Substring(0, lineEnd) : buffer).TrimEnd('\r');
		if (lineEnd >= 0 && IsCheckSumText(firstLine))
		{
			m_CheckSum = firstLine.ToLowerInvariant();
			m_Data = buffer.Substring(lineEnd + 1);
			m_CheckSumValid = ComputeCheckSum(m_Data) == m_CheckSum;
		}
		else
		{
			m_Data = buffer;
		}
		m_DataLoaded = true;
	}

	public string GetData()
	{
		return m_Data;
	}

	public bool IsDataLoaded()
	{
		return m_DataLoaded;
	}

	public bool IsCheckSumValid()
	{
		return m_CheckSumValid;
	}

	private static bool IsCheckSumText(string text)
	{
		if (text.Length != 32)
		{
			return false;
		}
		foreach (char c in text)
		{
			if (!Uri.IsHexDigit(c))
			{
				return false;
			}
		}
		return true;
	}

	private static string GetFullPath(string path)
	{
		if (path.IndexOf('/') < 0 && path.IndexOf('\\') < 0)
		{
			return Path.Combine(Application.persistentDataPath, path);
		}
		return path;
	}
}
