using System;
using System.Collections.Generic;

/// <summary>
/// A player's heroes as posted with a leaderboard score or a battle: either the plain array of
/// "id;level;evolution;rarity" entries, or the object {name, timestamp, heroes} that holds it
/// (HeroesManager.HeroesJSONFromSaveData), whose timestamp tells when it was posted. The lists are parallel; an unknown hero id leaves
/// null in data.
/// </summary>
public class HeroesListData
{
	public List<HeroData> data = new List<HeroData>();
	public List<int> levels = new List<int>();
	public List<int> evolution = new List<int>();
	public List<ItemsManager.Rarity> rarity = new List<ItemsManager.Rarity>();
	public DateTime timestamp;

	public void FromJSON(JSONObject json, HeroesManager heroesManager)
	{
		Clear();
		if (json == null)
			return;

		if (json.keys != null && json.keys.Contains("timestamp"))
			timestamp = TimeManager.ParseDateTime(JsonIdleHelper.StringFromObject(json["timestamp"]));
		if (json.keys != null && json.keys.Contains("heroes"))
			json = json["heroes"];

		if (json == null || json.list == null)
			return;

		foreach (JSONObject entry in json.list)
		{
			string[] parts = JsonIdleHelper.StringFromObject(entry).Split(';');
			if (parts.Length < 4)
				continue;

			int level = 0;
			int evo = 0;
			int.TryParse(parts[1], out level);
			int.TryParse(parts[2], out evo);
			ItemsManager.Rarity heroRarity = ItemsManager.Rarity.Common;
			Enum.TryParse(parts[3], true, out heroRarity);

			data.Add(heroesManager.HeroFromId(parts[0]));
			levels.Add(level);
			evolution.Add(evo);
			rarity.Add(heroRarity);
		}
	}

	public void Clear()
	{
		data.Clear();
		levels.Clear();
		evolution.Clear();
		rarity.Clear();
		timestamp = new DateTime();
	}
}
