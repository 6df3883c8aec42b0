using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;

/// <summary>
/// The end-of-mission panel. Begin takes the mission's loot, one chest each; after a victory the
/// player opens up to the number of chests they may open, and the buttons repeat the mission, go
/// on to the next one or return to the frontend. While the offline-return screen is up, the panel
/// waits behind it. ShowQuick shows a single item, the battle chest's, and claims it.
/// </summary>
public class MissionRewards : MonoBehaviour
{
	public Battle battle;
	public ItemsManager itemsManager;
	public PlayerData playerData;
	public GameObject panel;
	public List<Button> chestButtons = new List<Button>();
	public Button repeatButton;
	public Button nextButton;
	public Button exitButton;
	public GameObject quickPanel;
	public Image quickIcon;
	public TextMeshProUGUI quickName;
	public Button quickButton;

	public bool showing;
	public bool waiting;

	MissionData mission;
	List<Item> loot = new List<Item>();
	List<ChestButtonStubData> chests = new List<ChestButtonStubData>();
	string target = string.Empty;
	bool canOpenChests;
	int numLoot;
	int numSold;
	Action onQuickClosed;

	void Start()
	{
		for (int i = 0; i < chestButtons.Count; i++) {
			int index = i;
			ButtonEvents.AddClickEvent(chestButtons[i], delegate { OpenChest(index); });
		}
		ButtonEvents.AddClickEvent(repeatButton, ClickedRepeat);
		ButtonEvents.AddClickEvent(nextButton, ClickedNext);
		ButtonEvents.AddClickEvent(exitButton, ClickedExit);
		ButtonEvents.AddClickEvent(quickButton, HideQuick);
	}

	/// <summary>
	/// Chests opened before a suspend come back opened from the snapshot.
	/// </summary>
	public void Begin(MissionData newMission, Snapshot snapshot = null)
	{
		Clear();
		mission = newMission;
		if (mission == null) {
			return;
		}

		loot = mission.GetLootForMission();
		for (int i = 0; i < loot.Count; i++) {
			ChestButtonStubData chest = new ChestButtonStubData();
			chest.index = i;
			chests.Add(chest);
		}

		if (snapshot != null && snapshot.valid && snapshot.missionChests != null) {
			foreach (ChestButtonStubData saved in snapshot.missionChests) {
				if (saved.index >= 0 && saved.index < chests.Count) {
					chests[saved.index].opened = saved.opened;
				}
			}
		}
	}

	public void Show(string newTarget, bool newCanOpenChests, bool overReturned)
	{
		target = newTarget;
		canOpenChests = newCanOpenChests;
		if (overReturned) {
			waiting = true;
			return;
		}
		ForceShow();
	}

	public void ForceShow()
	{
		waiting = false;
		showing = true;
		panel.SetActive(true);
		nextButton.gameObject.SetActive(canOpenChests);
		RefreshChests();
	}

	public void Hide()
	{
		showing = false;
		panel.SetActive(false);
	}

	public void Clear()
	{
		Hide();
		waiting = false;
		foreach (Item item in loot) {
			if (item != null) {
				Pooler.Destroy(item.gameObject);
			}
		}
		loot = new List<Item>();
		chests = new List<ChestButtonStubData>();
		mission = null;
		numLoot = 0;
		numSold = 0;
	}

	int NumOpened()
	{
		int opened = 0;
		foreach (ChestButtonStubData chest in chests) {
			if (chest.opened) {
				opened++;
			}
		}
		return opened;
	}

	void RefreshChests()
	{
		bool canOpenMore = canOpenChests && NumOpened() < playerData.NumChestsOpenable();
		for (int i = 0; i < chestButtons.Count; i++) {
			chestButtons[i].gameObject.SetActive(i < chests.Count);
			if (i < chests.Count) {
				chestButtons[i].interactable = canOpenMore && !chests[i].opened;
			}
		}
	}

	/// <summary>
	/// The chest's item goes to the inventory, or is sold when there is no room.
	/// </summary>
	void OpenChest(int index)
	{
		if (!canOpenChests || index >= chests.Count || chests[index].opened || NumOpened() >= playerData.NumChestsOpenable()) {
			return;
		}
		chests[index].opened = true;
		Item item = loot[index];
		loot[index] = null;
		if (itemsManager.AddUnusedItem(item)) {
			numLoot++;
		} else {
			numSold++;
		}
		RefreshChests();
	}

	void Finish()
	{
		Hide();
		if (canOpenChests) {
			battle.FlagMissionAsCompletedIfShould();
			battle.IncrementMissionEvent();
		}
	}

	void ClickedRepeat()
	{
		Finish();
		battle.RepeatMission(numLoot, numSold);
	}

	void ClickedNext()
	{
		Finish();
		battle.NextMission(numLoot, numSold);
	}

	void ClickedExit()
	{
		Finish();
		battle.ReturnToFrontend(target, true);
	}

	public void ShowQuick(Item item, GameObject prefab, Action onClosed)
	{
		onQuickClosed = onClosed;
		itemsManager.AddUnusedItem(item);
		AssetsManager.SetSprite(quickIcon, item.LoadIcon());
		quickName.text = item.Name();
		showing = true;
		quickPanel.SetActive(true);
	}

	void HideQuick()
	{
		quickPanel.SetActive(false);
		showing = false;
		Action closed = onQuickClosed;
		onQuickClosed = null;
		if (closed != null) {
			closed();
		}
	}

	/// <summary>
	/// One repeat of a looped mission: a copy of one of its equipment rewards is claimed. Returns
	/// the loot found; sold counts the items sold for want of room. With checkCanClaim nothing is
	/// claimed into a full inventory.
	/// </summary>
	public int ClaimOfflineReward(ref int sold, bool checkCanClaim)
	{
		List<Item> equipment = new List<Item>();
		foreach (Item item in loot) {
			if (item != null && item.data.itemType == ItemsManager.ItemType.Equipment) {
				equipment.Add(item);
			}
		}
		if (equipment.Count <= 0 || (checkCanClaim && itemsManager.InventoryFull())) {
			return 0;
		}

		Item reward = equipment[RandomHelper.Range(0, equipment.Count)].Clone();
		if (!itemsManager.AddUnusedItem(reward)) {
			sold++;
		}
		return 1;
	}

	public bool LootHasItemType(ItemsManager.ItemType type)
	{
		foreach (Item item in loot) {
			if (item != null && item.data.itemType == type) {
				return true;
			}
		}
		return false;
	}

	public bool LootHasItemType(ItemsManager.ItemType type, ItemsManager.CurrencyType currency)
	{
		foreach (Item item in loot) {
			if (item != null && item.data.itemType == type && item.data.currencyType == currency) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The loot stacks a first completion of the mission brings.
	/// </summary>
	public int MaxNumSuspendedEquipmentRewardsForMission()
	{
		return loot.Count;
	}

	public List<ChestButtonStubData> ChestsStatus()
	{
		List<ChestButtonStubData> status = new List<ChestButtonStubData>();
		foreach (ChestButtonStubData chest in chests) {
			ChestButtonStubData copy = new ChestButtonStubData();
			copy.index = chest.index;
			copy.opened = chest.opened;
			status.Add(copy);
		}
		return status;
	}
}
