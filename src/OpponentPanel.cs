/*
 * Fills one challenge row from an opponent's hero lists and sets the row's highlight and busy
 * cover. Init must come before SetHeroSlotsWithDataLists, because the slots look up heroes and set
 * their icons through the two managers that Init stores.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One row of the PvP challenges list: the opponent's rank, name and heroes. Selecting it
/// highlights the row; busy covers it while its data loads.
/// </summary>
public class OpponentPanel : MonoBehaviour
{
	public OnlineOpponent data;
	public Button button;
	public Image background;
	public TextMeshProUGUI playerRankText;
	public TextMeshProUGUI playerNameText;
	public List<HeroIcon> heroSlots = new List<HeroIcon>();
	public GameObject busyPanel;
	public Color selectedColor = Color.yellow;

	/// <summary>
	/// The row stays black until SetDefaultColor sets the colour that Deselected goes back to.
	/// </summary>
	private Color defaultColor = Color.black;
	private ItemsManager itemsManager;
	private HeroesManager heroesManager;

	public void Init(ItemsManager newItemsManager, HeroesManager newHeroesManager)
	{
		itemsManager = newItemsManager;
		heroesManager = newHeroesManager;
		// busyPanel may be left unassigned. ShowBusy shows it, and only Init hides it.
		if (busyPanel != null)
			busyPanel.SetActive(false);
	}

	public void SetHeroSlotsWithDataLists(List<string> ids, List<int> levels, List<int> evolutions, List<ItemsManager.Rarity> rarities)
	{
		// Every slot is cleared, and it is shown only when an id at its index resolves to a hero.
		// With three ids and five slots, slots 3 and 4 are hidden.
		for (int i = 0; i < heroSlots.Count; ++i)
		{
			HeroIcon slot = heroSlots[i];
			slot.Clear();

			HeroData hero = i < ids.Count ? heroesManager.HeroFromId(ids[i]) : null;
			slot.gameObject.SetActive(hero != null);
			// levels, evolutions and rarities are read at the same index as ids, so each must be
			// long enough wherever a hero is found.
			if (hero != null)
				slot.Init(hero, false, levels[i], evolutions[i], rarities[i], itemsManager, false);
		}
	}

	public void SetDefaultColor(Color color)
	{
		defaultColor = color;
		background.color = defaultColor;
	}

	public void Selected()
	{
		background.color = selectedColor;
	}

	public void Deselected()
	{
		background.color = defaultColor;
	}

	public void ShowBusy()
	{
		if (busyPanel != null)
			busyPanel.SetActive(true);
	}
}
