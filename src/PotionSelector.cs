/*
 * Shows a popup of potion slots for one potion type. Slot i pairs the icon, button, label and size
 * at index i of the public lists, and an owned consumable of that type and size fills it. Show
 * rebuilds the slots from a fresh itemsManager.GetConsumables list, and Clear returns those items
 * to Pooler. Clicking a filled slot uses the potion on the hero's battle character, saves, hides
 * and makes heroProfile reload its potions. Clicking an empty slot opens the shop screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class PotionSelector : MonoBehaviour
{
	public HeroProfile 			heroProfile;
	public PlayerData 			playerData;
	public DataManager 			dataManager;
	public ItemsManager			itemsManager;
	public FrontendNavigation 	navigation;

	public GameObject container;
	public TextMeshProUGUI headingText;
	public Button closeButton;

	/// <summary>
	/// All four lists are read with the same index. Show sizes potionItems from potions.Count and
	/// then indexes the other three with it, so they need at least that many entries.
	/// </summary>
	public List<FramedIcon> 				potions			= new List<FramedIcon>();
	public List<Button> 					potionButtons	= new List<Button>();
	public List<TextMeshProUGUI> 			potionLabels	= new List<TextMeshProUGUI>();
	public List<ItemsManager.PotionSize> 	potionSizes		= new List<ItemsManager.PotionSize>();

	/// <summary>
	/// One entry per slot, null where no consumable matched that slot's size.
	/// </summary>
	private List<Item> 						potionItems = new List<Item>();

	/// <summary>
	/// Keeps every item from the last GetConsumables call, including other potion types, so Clear
	/// can return them all to the pool.
	/// </summary>
	private List<Item> 						allPotions 	= new List<Item>();


	public void Show(ItemsManager.PotionType type, string heading)
	{
		Clear();

		headingText.text = heading;

		// Populate an empty list
		for (int i=0; i<potions.Count; i++)
		{
			potionItems.Add(null);
		}

		allPotions = itemsManager.GetConsumables();
		foreach (Item item in allPotions)
		{
			if (item.data.potionType != type)
			{
				continue;
			}
			
			// If two consumables share a size, the later one in the list takes the slot.
			for (int i=0; i<potionSizes.Count; i++)
			{
				ItemsManager.PotionSize size	= potionSizes[i];
				if (item.data.potionSize == size)
				{
					potionItems[i]				= item;
				}
			}
		}

		for (int i=0; i<potionItems.Count; i++)
		{
			Item item 						= potionItems[i];
			FramedIcon icon 				= potions[i];
			Button button 					= potionButtons[i];
			TextMeshProUGUI label 			= potionLabels[i];

			ItemsManager.PotionSize size    = potionSizes[i];
			int lifetime    				= itemsManager.PotionLifetimeHours(type, size);

			string hoursLocString 			= Localisation.LocString("HOUR");
			// Example: a lifetime of 1 shows the HOUR string, and 2 or more shows HOURS. A
			// lifetime of 0 also uses HOUR.
			if (lifetime > 1)
			{
				hoursLocString              = Localisation.LocString("HOURS");
			}
			label.text 						= lifetime + " " + hoursLocString;

			// A matched item with level 0 or below is drawn as empty, the same as no match.
			if (item == null || item.level <= 0)
			{
				SetEmpty(icon, size, button);
			}
			else
			{
				SetPotion(icon, item, button);
			}
		}

		container.SetActive(true);
		ButtonEvents.AddClickEvent(closeButton, Hide);
	}

	public void Clear()
	{
		foreach (Item item in allPotions)
		{
			Pooler.Destroy(item.gameObject);		
		}
		allPotions.Clear();

		potionItems.Clear();
	}

	public void Hide()
	{
		container.SetActive(false);

		Clear();

		ButtonEvents.RemoveClickEvent(closeButton);
	}

	private void SetEmpty(FramedIcon icon, ItemsManager.PotionSize size, Button button)
	{
		AssetsManager.SetSprite(icon.icon, itemsManager.EmptyPotionIcon(ItemsManager.PotionType.Invalid, size));
        if (icon.equipmentFrame != null)
        {
		    AssetsManager.SetSprite(icon.equipmentFrame, itemsManager.consumableFrame);
        }

		ButtonEvents.AddClickEvent(button,ClickedEmpty);
	}

	private void SetPotion(FramedIcon icon, Item item, Button button)
	{
		Inventory.SetIconFromItem(icon, item);

		Item potionItem = item;
		ButtonEvents.AddClickEvent(button, () => {ClickedPotion(potionItem);});
	}

	private void ClickedPotion(Item potion)
	{
		BattleCharacter battleCharacter = heroProfile.battleCharacter;

		itemsManager.UsePotion((string)battleCharacter.data.id, potion);
		dataManager.Save();
		Hide();

		heroProfile.InitPotions();
	}

	private void ClickedEmpty()
	{
		navigation.ShowScreen("shop");
	}
}
