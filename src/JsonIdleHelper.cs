using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

/// <summary>Null-tolerant readers over JSONObject: a missing object or JSON null gives the default.</summary>
public static class JsonIdleHelper
{
	/// <summary>Drops every double quote: "\"abc\"" gives "abc".</summary>
	public static string SanitiseString(string text)
	{
		return text == null ? null : text.Replace("\"", string.Empty);
	}

	/// <summary>Drops the quotes around a JSON string and keeps the rest as written.</summary>
	public static string SanitiseStringExtents(string text)
	{
		if (text != null && text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
		{
			return text.Substring(1, text.Length - 2);
		}
		return text;
	}

	/// <summary>Walks a path of keys such as "response/data/fileDetails"; null where a key is missing.</summary>
	public static JSONObject ObjectAtPath(JSONObject json, string path)
	{
		foreach (string key in path.Split('/'))
		{
			if (json == null)
			{
				return null;
			}
			json = json[key];
		}
		return json;
	}

	/// <summary>The "data" element of a server answer.</summary>
	public static JSONObject GetDataFromJSONResponse(string jsonResponse)
	{
		return GetElementFromJSONResponse(jsonResponse, "data");
	}

	public static JSONObject GetElementFromJSONResponse(string jsonResponse, string element)
	{
		return ObjectAtPath(new JSONObject(jsonResponse), element);
	}

	public static List<JSONObject> GetEntityListFromJSONResponse(JSONObject data, string listKey)
	{
		JSONObject list = ObjectAtPath(data, listKey);
		return list == null ? null : list.list;
	}

	public static bool IsNull(JSONObject json)
	{
		return json == null || json.ToString() == "null";
	}

	public static string StringFromObject(JSONObject json, string defaultValue = "")
	{
		if (IsNull(json))
		{
			return defaultValue;
		}
		string text = json.ToString();
		return text.StartsWith("\"") ? JsonSerializer.Deserialize<string>(text) : text;
	}

	public static double DoubleFromObject(JSONObject json, double defaultValue = 0)
	{
		double value;
		if (double.TryParse(StringFromObject(json), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			return value;
		}
		return defaultValue;
	}

	public static int IntFromObject(JSONObject json, int defaultValue = 0)
	{
		return (int)DoubleFromObject(json, defaultValue);
	}

	public static float FloatFromObject(JSONObject json, float defaultValue = 0)
	{
		return (float)DoubleFromObject(json, defaultValue);
	}

	/// <summary>Each key of an object with its value's JSON text, or with sanitise its plain text.</summary>
	public static Dictionary<string, string> DictionaryFromJSON(JSONObject json, bool sanitise = false)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		if (json == null)
		{
			return dictionary;
		}
		for (int i = 0; i < json.keys.Count; i++)
		{
			dictionary[json.keys[i]] = sanitise ? StringFromObject(json.list[i]) : json.list[i].ToString();
		}
		return dictionary;
	}
}
