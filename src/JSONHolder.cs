using System;

/// <summary>Keeps a JSONObject as its text, so the classes holding it stay serializable.</summary>
[Serializable]
public class JSONHolder
{
	string json;

	public JSONHolder()
	{
	}

	public JSONHolder(JSONObject data)
	{
		SetData(data);
	}

	public void SetData(JSONObject data)
	{
		json = data == null ? null : data.ToString();
	}

	public JSONObject GetData()
	{
		return json == null ? null : new JSONObject(json);
	}
}
