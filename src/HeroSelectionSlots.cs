/*
 * Resolves PlayerData's online hero ids through HeroesManager, dropping ids it cannot resolve, and
 * lays the heroes into the slot icons in order, hiding unused slots; the resolved list is
 * returned.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The row of hero icons on the PvP screen showing the player's online heroes.
/// </summary>
public class HeroSelectionSlots : MonoBehaviour
{
	public PlayerData playerData;
	public HeroesManager heroesManager;
	public ItemsManager itemsManager;
	public List<HeroIcon> slots = new List<HeroIcon>();

	public List<HeroData> PopulateWithOnlineHeroes()
	{
		List<HeroData> heroes = new List<HeroData>();
		foreach (string heroId in playerData.GetOnlineHeroes())
		{
			HeroData hero = heroesManager.HeroFromId(heroId);
			if (hero != null)
				heroes.Add(hero);
		}

		Clear();
		for (int i = 0; i < slots.Count; ++i)
		{
			// With more heroes than slots, the extra heroes get no icon but stay in the returned
			// list.
			slots[i].gameObject.SetActive(i < heroes.Count);
			if (i < heroes.Count)
				slots[i].Init(heroes[i], false, playerData, itemsManager, false);
		}
		return heroes;
	}

	public void Clear()
	{
		foreach (HeroIcon slot in slots)
			slot.Clear();
	}
}
