using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// One row of the season rewards list: the tier's name and an icon for each of its rewards.
/// Tapping an icon reports its item.
/// </summary>
public class RewardTier : MonoBehaviour
{
	public TextMeshProUGUI tierText;
	public Transform content;

	private List<GameObject> icons = new List<GameObject>();

	public void InitContent(RewardTierData data, GameObject itemPrefab, ItemsManager itemsManager, Action<Item> onClicked)
	{
		Clear();

		tierText.text = Localisation.LocString("LEADERBOARD_TIER") + " " + data.number.ToString();

		foreach (Item item in itemsManager.LoadItemsFromStubs(data.rewards))
		{
			GameObject icon = Pooler.Instantiate(itemPrefab);
			icon.transform.SetParent(content, false);
			icons.Add(icon);

			FramedIcon framedIcon = icon.GetComponent<FramedIcon>();
			Inventory.SetIconFromItem(framedIcon, item);

			Item clickedItem = item;
			ButtonEvents.AddClickEvent(icon.GetComponent<UnityEngine.UI.Button>(), () => { onClicked(clickedItem); });
		}
	}

	public void Clear()
	{
		foreach (GameObject icon in icons)
		{
			ButtonEvents.RemoveClickEvent(icon.GetComponent<UnityEngine.UI.Button>());
			Pooler.Destroy(icon);
		}
		icons.Clear();
	}
}
