// Stand-in for the outside JSONObject class (a Unity JSON asset the game builds on): a small
// replacement that parses and prints through System.Text.Json.
using System.Collections.Generic;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
	static readonly JsonSerializerOptions Printing = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	// An object keeps its keys beside its values; an array keeps only the values.
	public List<JSONObject> list = new List<JSONObject>();
	public List<string> keys = new List<string>();

	bool isObject;
	bool isArray;
	// The JSON text of a string, number, bool or null.
	string value = "null";

	JSONObject()
	{
	}

	// Text that isn't JSON gives a null value. The depth and the two flags are accepted as the
	// callers pass them; System.Text.Json's own limits apply.
	public JSONObject(string json, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		if (string.IsNullOrEmpty(json))
		{
			return;
		}
		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				Read(document.RootElement);
			}
		}
		catch (JsonException)
		{
		}
	}

	void Read(JsonElement element)
	{
		switch (element.ValueKind)
		{
		case JsonValueKind.Object:
			isObject = true;
			foreach (JsonProperty property in element.EnumerateObject())
			{
				keys.Add(property.Name);
				list.Add(FromElement(property.Value));
			}
			break;
		case JsonValueKind.Array:
			isArray = true;
			foreach (JsonElement item in element.EnumerateArray())
			{
				list.Add(FromElement(item));
			}
			break;
		default:
			value = element.GetRawText();
			break;
		}
	}

	static JSONObject FromElement(JsonElement element)
	{
		JSONObject result = new JSONObject();
		result.Read(element);
		return result;
	}

	// Null where the key is missing.
	public JSONObject this[string key]
	{
		get
		{
			int index = keys.IndexOf(key);
			return index < 0 ? null : list[index];
		}
	}

	// A value that was not an object becomes one.
	public void AddField(string name, string text)
	{
		if (!isObject)
		{
			isObject = true;
			isArray = false;
			keys.Clear();
			list.Clear();
		}
		JSONObject field = new JSONObject();
		field.value = JsonSerializer.Serialize(text, Printing);
		keys.Add(name);
		list.Add(field);
	}

	public override string ToString()
	{
		StringBuilder builder = new StringBuilder();
		Print(builder);
		return builder.ToString();
	}

	void Print(StringBuilder builder)
	{
		if (!isObject && !isArray)
		{
			builder.Append(value);
			return;
		}
		builder.Append(isObject ? '{' : '[');
		for (int i = 0; i < list.Count; i++)
		{
			if (i > 0)
			{
				builder.Append(',');
			}
			if (isObject)
			{
				builder.Append(JsonSerializer.Serialize(keys[i], Printing)).Append(':');
			}
			list[i].Print(builder);
		}
		builder.Append(isObject ? '}' : ']');
	}
}
