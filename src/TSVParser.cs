using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads a data sheet (tab separated, first row the headers) into one dictionary per row. The
/// built-in sheet comes from Resources; a downloaded copy in the data folder is used instead when
/// its Version is newer.
/// </summary>
public class TSVParser : MonoBehaviour
{
	public string tsvName;

	// where AssetsManager.SaveDataFile stores a downloaded sheet, encrypted
	static string DownloadedFilePath(string fileName)
	{
		return OurStorage.persistentDataPath + "/data/" + fileName + ".havocdata";
	}

	public List<Dictionary<string, string>> Parse()
	{
		TextAsset builtIn = Resources.Load<TextAsset>(tsvName);
		List<Dictionary<string, string>> rows = builtIn != null ? Parse(builtIn.text) : new List<Dictionary<string, string>>();

		string path = DownloadedFilePath(tsvName);
		if (File.Exists(path))
		{
			List<Dictionary<string, string>> downloaded = Parse(Encryption.DecryptString(File.ReadAllText(path)));
			if (GetVersionWithDictionary(downloaded) > GetVersionWithDictionary(rows))
			{
				rows = downloaded;
			}
		}
		return rows;
	}

	/// <summary>
	/// A cell that starts with a quote runs to the closing quote and may hold tabs and line breaks;
	/// "" inside it is one quote. Empty lines are skipped.
	/// </summary>
	public static List<Dictionary<string, string>> Parse(string text)
	{
		List<List<string>> lines = new List<List<string>>();
		List<string> cells = new List<string>();
		StringBuilder cell = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c != '"')
				{
					cell.Append(c);
				}
				else if (i + 1 < text.Length && text[i + 1] == '"')
				{
					cell.Append('"');
					i++;
				}
				else
				{
					quoted = false;
				}
			}
			else if (c == '"' && cell.Length == 0)
			{
				quoted = true;
			}
			else if (c == '\t')
			{
				cells.Add(cell.ToString());
				cell.Clear();
			}
			else if (c == '\n')
			{
				cells.Add(cell.ToString());
				cell.Clear();
				lines.Add(cells);
				cells = new List<string>();
			}
			else if (c != '\r')
			{
				cell.Append(c);
			}
		}
		cells.Add(cell.ToString());
		lines.Add(cells);

		List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
		if (lines.Count == 0)
		{
			return rows;
		}
		List<string> headers = lines[0];
		for (int l = 1; l < lines.Count; l++)
		{
			List<string> line = lines[l];
			if (line.TrueForAll(string.IsNullOrEmpty))
			{
				continue;
			}
			Dictionary<string, string> row = new Dictionary<string, string>();
			for (int h = 0; h < headers.Count; h++)
			{
				string header = headers[h].Trim();
				if (!row.ContainsKey(header))
				{
					row[header] = h < line.Count ? line[h] : string.Empty;
				}
			}
			rows.Add(row);
		}
		return rows;
	}

	/// <summary>The cell, or defaultValue where the column is missing or the cell empty; never null.</summary>
	public static string SafelyGetDataString(Dictionary<string, string> row, string key, string defaultValue = "")
	{
		string value;
		if (row != null && row.TryGetValue(key, out value) && !string.IsNullOrEmpty(value))
		{
			return value;
		}
		return defaultValue;
	}

	/// <summary>The version of the downloaded copy of a sheet, or -1 if there is none.</summary>
	public static int GetVersionWithFilename(string fileName)
	{
		string path = DownloadedFilePath(fileName);
		if (!File.Exists(path))
		{
			return -1;
		}
		return GetVersionWithDictionary(Parse(Encryption.DecryptString(File.ReadAllText(path))));
	}

	/// <summary>The first Version cell of the sheet, or -1 if it has none.</summary>
	public static int GetVersionWithDictionary(List<Dictionary<string, string>> rows)
	{
		foreach (Dictionary<string, string> row in rows)
		{
			int version;
			if (int.TryParse(SafelyGetDataString(row, "Version"), out version))
			{
				return version;
			}
		}
		return -1;
	}
}
