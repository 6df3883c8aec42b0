/*
 * Drives the health-potion button. An item stack stands for the player's potions, and its level is
 * the count. Init takes the first unused stack or creates a starting stack. A click revives and
 * fully heals the party and consumes a potion through itemsManager.UsePotion. With no potions,
 * holding the button shows a tooltip instead. The button is disabled in mission modes that
 * disallow healing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BattlePotions : MonoBehaviour {
	public PlayerData playerData;
	public ItemsManager itemsManager;
	
	public UIParty party;
	public Battle battle;
	
	public HoldButton button;
	public Image icon;
	public TextMeshProUGUI countText;
	
	public GameObject tooltip;
	
	public Sprite potionsSprite;
	public Sprite noPotionsSprite;
	
	public string potionId = "Potion_Health";

	/// <summary>
	/// A null value means no usable stack, and level holds the number of potions.
	/// </summary>
	private Item potions;
	
	/// <summary>
	/// A stack that is missing, or whose level is 0 or less, is dropped and the button shows zero.
	/// </summary>
	public void Init() {
		potions = itemsManager.FirstUnusedItemWithDataId(potionId);
		if (potions == null) {
			potions = CreateEmptyPotionStack();
		}
		
		if (potions == null || potions.level <= 0) {
			potions = null;
			SetPotions(0);
			return;
		}
		
		SetPotions(potions.level);
	}
	
	/// <summary>
	/// Saves the stack before dropping it, then hides the tooltip and unwires the button.
	/// </summary>
	public void ClearAndSave() {
		if (potions != null) {
			SavePotions();
		}
		potions = null;
		HideEmpty();
		RemoveButtonClickEvents();
	}
	
	private void RemoveButtonClickEvents() {
		ButtonEvents.RemoveHoldEvents(button);
		ButtonEvents.RemoveClickEvent(button);
	}
	
	/// <summary>
	/// Returns null when no item data exists for potionId. Otherwise it creates a stack sized by
	/// C_NumInitialHealthPotions and registers it as an unused item.
	/// </summary>
	private Item CreateEmptyPotionStack() {
		ItemData itemData = itemsManager.GetItemDataFromId(potionId);
		if (itemData == null) {
			return null;
		}
		
		Item potionStack = itemsManager.GenerateChestItem(DataManager.IntConstants["C_NumInitialHealthPotions"], false, false, itemData);
		itemsManager.AddUnusedItem(potionStack);
		
		return potionStack;
	}
	
	private void SetPotions(int numPotions) {
		// Old handlers are removed first so repeated calls never stack click or hold handlers.
		RemoveButtonClickEvents();
		
		countText.text = numPotions.ToString();
		Button btn = button.GetButton();
		
		if (battle.Mission != null && MissionsManager.CanHealInMode(battle.Mission.mode) == false) {
			btn.interactable = false;
		} else {
			btn.interactable = true;
		}
		
		// An empty state swaps to the empty icon and wires hold events for the tooltip instead of
		// the click.
		if (potions == null || numPotions <= 0) {
			AssetsManager.SetSprite(icon, noPotionsSprite);
			ButtonEvents.AddHoldEvents(button, ShowEmpty, HideEmpty);
			return;
		}
		
		AssetsManager.SetSprite(icon, potionsSprite);
		ButtonEvents.AddClickEvent(btn, Clicked);
	}
	
	private void Clicked() {
		if (potions == null) {
			return;
		}
		
		// Clicks outside a battle in progress consume nothing.
		if (battle.InProgress == false) {
			return;
		}

		party.ReviveAndHealHeroes(true);
		party.FullyHealHeroes();
		
		// A null result is treated as no potions left.
		potions = itemsManager.UsePotion(potions);
		if (potions == null) {
			SetPotions(0);
			return;
		}
		
		SetPotions(potions.level);
	}
	
	private void ShowEmpty() {
		tooltip.SetActive(true);
	}
	
	private void HideEmpty() {
		tooltip.SetActive(false);
	}
	
	public void Disable() {
		Button btn = button.GetButton();
		btn.interactable = false;
	}
	
	/// <summary>
	/// Stays disabled in mission modes where healing is not allowed.
	/// </summary>
	public void Enable() {
		if (battle.Mission != null) {
			if (MissionsManager.CanHealInMode(battle.Mission.mode) == false) {
				return;
			}
		}
		
		Button btn = button.GetButton();
		btn.interactable = true;
	}
	
	private void SavePotions() {
		itemsManager.SavePotions(potions);
	}
}
