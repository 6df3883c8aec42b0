/*
 * Runs the chest-opening screen. When its FrontendScreen is shown, Init resets the reward grid,
 * picks a chest level and progress bar from the player's kill count, and spawns a closed chest
 * model. The buy buttons call BuyChests, which checks gems and inventory space, rolls loot through
 * GenerateItems and the static weighted-roll helpers, charges gems and plays the chest's open
 * animation once. Rolled items sit in items, matched by index with framedIcons and fancyFrames,
 * and clicking a frame shows that item's details. Hiding the screen calls Clear, which removes the
 * chest and the rewards again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Chests : MonoBehaviour {

	public ItemsManager itemsManager;
	public PlayerData playerData;
	public HeroesManager heroesManager;
	public DataManager dataManager;
	public FrontendNavigation navigation;
	public FrontendScreen shopScreen;
	public GameObject chestScene;
	public Transform chestTransform;
	public GameObject chestPrefab;
	/// <summary>
	/// True while the single chest is free; BuyChests then charges nothing for a one-chest purchase
	/// and clears the flag afterwards.
	/// </summary>
	public bool freeIsActive;
	public ChestTimer chestTimer;

	public Button buyOneButton;
	public Button buyTenButton;
	public TextMeshProUGUI buttonOneText;  // "Free" text or cost shown when chest is not free
	public TextMeshProUGUI buttonTenText;

	public int costTextDefaultSize;
	public int buy1GemIconSize;
	public int buy10GemIconSize;

	public GameObject xpBarContainer;
	public UIBar chestXpBar;
	public TextMeshProUGUI chestLevelText;
	public TextMeshProUGUI levelProgressText;

	public Sprite selectedItemSprite;
	public Sprite deselectedItemSprite;
	public GameObject info;
	public GameObject rewards;
	public TextMeshProUGUI infoText;
	public GameObject selectedItemContainer;
	public FramedIcon selectedFramedIcon;
	public TextMeshProUGUI itemNameText;
	public TextMeshProUGUI itemStatsText;

	public BattleMenu menuCanvas;
	public InventoryFullWarning fullWarning;

	//frames for items received
	public List<FramedIcon> framedIcons;
	public List<Image> fancyFrames;
	public Image selectedItemFancyFrame;

	/// <summary>
	/// Items shown in the reward grid; entry i is drawn in framedIcons[i] and fancyFrames[i], and
	/// the list is emptied before it would outgrow framedIcons.
	/// </summary>
	List<Item> items = new List<Item>();
	GameObject chestObject;
	Animation chestAnimation;
	/// <summary>
	/// Init sets this to false on each show through ActivateChestScene, so the open animation plays
	/// only on the first purchase after the chest is spawned.
	/// </summary>
	bool chestIsOpen = true;
	int selectedItemIndex = 0;
	int enemiesKilled = 0;
	/// <summary>
	/// Also written by ChestLevel as a side effect, and used as the level for every generated item.
	/// </summary>
	int chestLevel = 0;

	void Awake() {
		AddShowingCallback();
	}

	/// <summary>
	/// Init and Clear run as the screen's show and hide callbacks; without a FrontendScreen on this
	/// object neither is registered.
	/// </summary>
	void AddShowingCallback() {
		var fs = GetComponent<FrontendScreen>();		
		if(fs != null) {
			fs.AddShowingCallback(Init);
			fs.AddHidingCallback(Clear);
		}
	}

	void Init() {
		ClearAllItems();
		AddButtonClickEvents();
		SetChestCostText(1);
		SetChestCostText(10);
		
		chestXpBar.textPrefix = Localisation.LocString("CHESTS_ENEMIES_KILLED") + ": ";

		// The kill count for the current data mode decides both the chest level and the progress
		// bar.
		enemiesKilled = playerData.NumEnemiesKilled(playerData.GetDataMode());			
		chestLevel = ChestLevel(enemiesKilled);
		int nextChestLevel = NextChestLevel(chestLevel);
		// NextChestLevel returns the same level at the top tier or for an unknown level, so the
		// progress bar is hidden there.
		if(nextChestLevel > chestLevel) {
			xpBarContainer.SetActive(true);
			levelProgressText.text = Localisation.LocString("CHEST_PROGRESS").Replace("%VAL", nextChestLevel.ToString());
			SetUiBarSize(enemiesKilled);
		}
		else {
			xpBarContainer.SetActive(false);
		}
		chestLevelText.text = Localisation.LocString("CHESTS_CHEST_LEVEL") + " " + chestLevel.ToString();
		
		info.gameObject.SetActive(true);
		rewards.gameObject.SetActive(false);
		selectedItemContainer.gameObject.SetActive(false);
		infoText.text =	Localisation.LocString("CHESTS_INFO").Replace("%numHours%", DataManager.IntConstants["C_HoursBetweenFreeChests"].ToString());
		selectedFramedIcon.gameObject.SetActive(false);
		itemStatsText.gameObject.SetActive(false);
		itemNameText.gameObject.SetActive(false);

		ActivateChestScene();
		chestTimer.Init();
	}

	void AddButtonClickEvents() {
		ButtonEvents.AddClickEvent( buyOneButton, () => { BuyChests(1); } );
		ButtonEvents.AddClickEvent( buyTenButton, () => { BuyChests(10); } );

		for(int i = 0; i < framedIcons.Count; ++i) {
			Button button = framedIcons[i].gameObject.GetComponent<Button>();
			// Copy of the loop index so each lambda captures its own value and not the shared loop
			// variable.
			int j = i;						
			ButtonEvents.AddClickEvent(button, () => {ItemButtonClick(j);});
		}
	}

	void ActivateChestScene() {
		chestScene.gameObject.SetActive(true);
		chestIsOpen = false;
		InsertChest();
	}

	void DeactivateChestScene() {
		chestScene.gameObject.SetActive(false);
		DestroyChest();
	}

	/// <summary>
	/// Only counts of 1 and 10 are handled; any other count returns without doing anything.
	/// </summary>
	void BuyChests(int numberOfChests) {
		// Despite its name this holds the player's gem balance, which is compared against cost
		// below.
		var costOfChests = playerData.GetGems();
		int cost;

		switch(numberOfChests) {
		case 1:
			cost = DataManager.IntConstants["G_ChestOpen1"];
			break;
		case 10:
			cost = DataManager.IntConstants["G_ChestOpen10"];
			break;
		default:
			return;
		}

		bool isFreeChest = false;
		// Only a single chest can be free; ten chests always pay the full price.
		if(numberOfChests == 1 && freeIsActive) {
			cost = 0;
			isFreeChest = true;
		}
		
		// With too few gems the branch below resets the panel to its info view and opens the shop
		// screen.
		if(costOfChests >= cost) {

			// One free slot is needed per chest, since each chest yields one item.
			if( !CanFitChestItemsIntoInventory(numberOfChests) ) {
				FullInventoryWarning(cost, numberOfChests);				
			}
			else {	

				// Gems are removed only after every chest produced an item. The free flag is still
				// cleared and data is still saved when generation fell short.
				if( GenerateItems(numberOfChests, isFreeChest) ) {			
					playerData.RemoveGems(cost, "Chests - " + numberOfChests.ToString());
					SwitchFromInfoToRewards();
					// The open animation plays once per spawned chest; later purchases leave it
					// open.
					if(!chestIsOpen) {
						chestIsOpen = true;
						chestAnimation.Play("open");
					}
				}
			
				if(isFreeChest) {
					MakeChestNotFree();
				}

				dataManager.Save();
			}
		}
		else {
			rewards.gameObject.SetActive(false);
			info.gameObject.SetActive(true);
			selectedItemContainer.SetActive(false);
			navigation.ShowScreen(shopScreen);
		}
	}

	bool CanFitChestItemsIntoInventory(int numberOfChests) {

		// Example: 48 of 50 slots used with 10 chests gives 58 > 50, so false; a single chest
		// gives 49 and fits.
		if( itemsManager.InventorySpaceUsed() + numberOfChests > itemsManager.TotalInventorySpace() ) {
			return false;
		}

		return true;
	}

	void ItemButtonClick(int i) {
		// Clicks on frames past the rolled items are ignored.
		if(items.Count <= i || items[i] == null) {
			return;
		}

		// The previous frame's background is restored only if that index still holds an item.
		if(items.Count > selectedItemIndex) {
			Inventory.SetFramedIconBackground(framedIcons[selectedItemIndex], deselectedItemSprite);
		}
		
		selectedItemIndex = i;	
		FramedIcon ff = framedIcons[i];
		if(ff != null && selectedItemSprite != null) {
			Inventory.SetFramedIconBackground(ff, selectedItemSprite);
		}
		ShowItemDetails(items[i]);
	}

	void FullInventoryWarning(int cost, int numberOfChests) {
		ShowFullPopup(cost, numberOfChests);		
	}

	/// <summary>
	/// Hide callback: returns the panel to its info view, drops the rolled items and chest model,
	/// and closes any full-inventory popup.
	/// </summary>
	void Clear() {
		info.SetActive(true);
		rewards.SetActive(false);
		items.Clear();
		selectedFramedIcon.gameObject.SetActive(false);
		itemStatsText.gameObject.SetActive(false);
		itemNameText.gameObject.SetActive(false);
		
		DeactivateChestScene();
		HideFullPopup();

		itemsManager.ClearIcons();
		heroesManager.ClearPortraits();
	}

	/// <summary>
	/// Any chest already present is destroyed first, so only one model sits under chestTransform.
	/// The local chestObject shadows the field until it is stored at the end.
	/// </summary>
	void InsertChest() {
		DestroyChest();

		var prefab = chestPrefab;
		var chestObject = Pooler.Instantiate(prefab,  Vector3.zero, Quaternion.identity);
		chestObject.name = "Chests Screen Chest";
		chestObject.transform.SetParent(chestTransform);
		chestObject.transform.localScale = prefab.transform.localScale;
		chestObject.transform.localPosition = Vector3.zero;
		chestObject.transform.localRotation = Quaternion.identity;

		this.chestAnimation = chestObject.GetComponent<Animation>();
		this.chestObject = chestObject;
	}

	void DestroyChest() {
		Pooler.Destroy(chestObject);
		chestObject = null;
		chestAnimation = null;
	}

    // Returns a chest item selected by roll.
    public static ChestItem RollRandomChestItem(List<ChestItem> chestItems)
    {
        var chestChances = chestItems.Select(x => x.rollChance).ToList();
        int itemIndex = RollRandomChestItemIndex(chestChances);
        // An index outside the list yields null instead of throwing.
        return (itemIndex > -1) && (itemIndex < chestItems.Count) ? chestItems[itemIndex] : null;
    }

    /// <summary>
    /// Same weighted roll as the ChestItem overload, for battle chest entries.
    /// </summary>
    public static BattleChestItem RollRandomChestItem(List<BattleChestItem> chestItems) {
        var chestChances = chestItems.Select(x => x.rollChance).ToList();
        int itemIndex = RollRandomChestItemIndex(chestChances);
        return (itemIndex > -1) && (itemIndex < chestItems.Count) ? chestItems[itemIndex] : null;
    }

    /// <summary>
    /// Picks an index with probability proportional to its weight. Example: weights [1, 3] sum to
    /// 4. A roll of 2.5 passes index 0 (1 ≤ 2.5, running total 1), then stops at index 1 because 1
    /// + 3 = 4 &gt; 2.5. So index 1 wins every roll from 1 up to 4, three times as often as index
    /// 0.
    /// </summary>
    public static int RollRandomChestItemIndex(List<float> chestChances) {

        float sumOfChances = chestChances.Sum();

        float roll = RandomHelper.Range(0f, sumOfChances);
        // A roll equal to the total is drawn again, because the cumulative walk below would then
        // step past the last entry.
        while (roll == sumOfChances) {
            roll = RandomHelper.Range(0f, sumOfChances);
        }
        
        int itemIndex = 0;
        float rollValue = 0;

        while (chestChances[itemIndex] + rollValue <= roll) {
            rollValue += chestChances[itemIndex];
            itemIndex++;
        }

        return itemIndex;
    }

    // Generate a random item from this chest.
    Item RollRandomItem(List<ChestItem> chestItems)
	{
		var item = RollRandomChestItem(chestItems);
		// The chestLevel field set in Init is passed on, so item strength follows the player's
		// chest level.
		var generatedItem = itemsManager.GenerateChestItem(item.itemType, ItemsManager.CurrencyType.Invalid, item.itemId, item.quantityMin, item.quantityMax, chestLevel, false);
        
        // Retry recursively if generation failed.
		if(generatedItem == null) {
            generatedItem = RollRandomItem(chestItems);
		}

        return generatedItem;
    }

    Item RollLegacyItem()
	{
		// Use only legacy items, if there are any available.
		var legacyItems = itemsManager.chestsLoot.Where(x => x.itemId.StartsWith("L_")).ToList();
		if(legacyItems.Count > 0) {
            return RollRandomItem(legacyItems);
		}

        // Falls back to the whole loot table when no entry id starts with "L_".
        return RollRandomItem(itemsManager.chestsLoot);
	}

    // Get item level from chest level. Introduced randomness to per-item levels.
    public static int RollChestItemLevel(int chestLevel) {
        return RandomHelper.Range(chestLevel, chestLevel + 5);
    }

    bool GenerateItems(int numberOfItems, bool isFreeChest) {

        // Example: with 10 frames and 3 items shown, buying 10 clears the grid first, while buying
        // 1 appends into the fourth frame.
        if( items.Count + numberOfItems > framedIcons.Count ) {
            ClearAllItems();
        }

        var availableChestItems = new List<ChestItem>();

        //free chest only has xp and damage potions
        if( isFreeChest && playerData.GetTimeOfLastFreeChest() == DateTime.MinValue)
        {
            foreach(var item in itemsManager.chestsLoot) {
                if( item.itemId.Contains("Potion_XP") || item.itemId.Contains("Potion_Damage") ) {
                    availableChestItems.Add(item);
                }
            }
        }
        else
        {
            availableChestItems.AddRange(itemsManager.chestsLoot);
        }

        // If the filter matched nothing, the full loot table is used so the roll still has
        // entries.
        if( availableChestItems.Count == 0 ) {
            availableChestItems.AddRange(itemsManager.chestsLoot);
        }

        var itemsToAdd = new List<Item>();
        bool generatedLegacyItem = false;

        for(int i = 0; i < numberOfItems; ++i)
        {
            Item item = RollRandomItem(availableChestItems);
            if( item != null ) {
                itemsToAdd.Add(item);

                if(!generatedLegacyItem && item.data.IsLegacy()) {
                    generatedLegacyItem = true;
                }
            }
        }
        
        // Max chest (10 items) gets a legacy item if none was rolled.
        if (numberOfItems == 10 && !generatedLegacyItem && itemsToAdd.Count > 0) {
            // The overwritten slot is picked at random among the rolled items.
            int justifyIndex = RandomHelper.Range(0, itemsToAdd.Count);
            var justifiedLegacyItem = RollLegacyItem();
            if (justifiedLegacyItem != null) {
                itemsToAdd[justifyIndex] = justifiedLegacyItem;
            }
        }
        
        // Add and draw.
        for(int i = 0; i < itemsToAdd.Count; ++i)
        {
            AddNewItem(itemsToAdd[i]);
            // Ten-chest purchases keep the first item selected; a single purchase selects the item
            // just added, which is the last one.
            AutoSelectItem(numberOfItems == 10 ? true : false);
        }

        // True only when every requested roll produced an item; BuyChests charges gems only in
        // that case.
        if( itemsToAdd.Count == numberOfItems ) {
            return true;
        }

        return false;        
    }

	void AddNewItem(Item item) {
		// Clears the grid when it is full, so the frame index used below stays inside framedIcons.
		if ( items.Count >= framedIcons.Count ) {
			ClearAllItems();
		}
		
		if (item != null) {
			items.Add(item);
			DrawGivenItemToFrame( items.Count - 1 );
			// Each item shown is also handed to itemsManager through AddUnusedItem.
			itemsManager.AddUnusedItem(item);
		}
	}

	/// <summary>
	/// Redraws every held item into its frame, without updating the fancy frames.
	/// </summary>
	void DrawAllItemsToFrames() {
		int count = items.Count;
		for (int i = 0; i < count; ++i) {
			Inventory.SetIconFromItem(framedIcons[i], items[i]);
			framedIcons[i].gameObject.SetActive(true);
		}
	}

	void DrawGivenItemToFrame(int itemIndex) {
		Inventory.SetIconFromItem(framedIcons[itemIndex], items[itemIndex]);		
		DisplayFancyFrameIfShould(items[itemIndex], fancyFrames[itemIndex]);

		framedIcons[itemIndex].gameObject.SetActive(true);
	}

	/// <summary>
	/// Hides every frame and the detail panel; selectedItemIndex itself is left unchanged.
	/// </summary>
	void ClearAllItems() {
		items.Clear();
		for(int i = 0; i < framedIcons.Count; ++i) {
			framedIcons[i].gameObject.SetActive(false);
			Inventory.SetFramedIconBackground(framedIcons[selectedItemIndex], deselectedItemSprite);
		}

		selectedFramedIcon.gameObject.SetActive(false);
		itemStatsText.gameObject.SetActive(false);
		itemNameText.gameObject.SetActive(false);
	}

	void SwitchFromInfoToRewards() {
		info.SetActive(false);
		rewards.SetActive(true);
		selectedItemContainer.SetActive(true);
	}

	void ShowItemDetails(Item item) {
		Inventory.SetIconFromItem(selectedFramedIcon, item);
		DisplayFancyFrameIfShould(item, selectedItemFancyFrame);
		selectedFramedIcon.gameObject.SetActive(true);

		itemNameText.color = itemsManager.ColorFromRarity(item.rarity);
		itemNameText.text = item.name;
		itemNameText.gameObject.SetActive(true);

		itemStatsText.text = item.StatsString();
		itemStatsText.gameObject.SetActive(true);
	}

	/// <summary>
	/// Assumes chestLevels is sorted by ascending enemiesKilled and stops at the first threshold
	/// above the count. Example: thresholds 0, 50 and 150 with 80 kills give the second entry's
	/// level. It writes the chestLevel field as it goes, so when no threshold is met the earlier
	/// field value is returned.
	/// </summary>
	public int ChestLevel(int numberOfEnemiesKilled) {
		for(int i = 0; i < itemsManager.chestLevels.Count; ++i) {
			if((int)itemsManager.chestLevels[i].enemiesKilled <= numberOfEnemiesKilled) {
				chestLevel = (int)itemsManager.chestLevels[i].level;
			}
			else {
				break;
			}
		}

		return chestLevel;
	}

	/// <summary>
	/// Fills the bar with progress inside the current tier. Example: thresholds 0, 50 and 150 with
	/// 80 kills give a base of 50 and a next threshold of 150, so the bar shows 30 of 100. At the
	/// last tier the next threshold is the kill count itself, which makes current and maximum
	/// equal.
	/// </summary>
	void SetUiBarSize(int numberKilled) {
		if(chestXpBar == null) {
			return;
		}
		
		int enemiesKilled = 0;
		int nextEnemyNumber = 0;
		for(int i = 0; i < itemsManager.chestLevels.Count; ++i) {
			if((int)itemsManager.chestLevels[i].enemiesKilled <= numberKilled) {
				enemiesKilled = (int)itemsManager.chestLevels[i].enemiesKilled;
				if(i < itemsManager.chestLevels.Count - 1) {
					nextEnemyNumber = (int)itemsManager.chestLevels[i + 1].enemiesKilled;
				} else {
					nextEnemyNumber = numberKilled;
				}
			}
		}

		IdleNumber maximum = (IdleNumber)(nextEnemyNumber - enemiesKilled);
		IdleNumber currentSize = (IdleNumber)(numberKilled - enemiesKilled);
		chestXpBar.SetSize(currentSize, maximum, true, true);
	}

	/// <summary>
	/// Shows the free label on the single-chest button; BuyChests reads freeIsActive to skip the
	/// charge.
	/// </summary>
	public void MakeChestFree() {
		freeIsActive = true;
		buttonOneText.text = Localisation.LocString("CHESTS_FREE").ToUpper() + "!";
	}

	/// <summary>
	/// Called after a free chest is used: restores the gem price on the single-chest button and
	/// resets chestTimer's countdown.
	/// </summary>
	public void MakeChestNotFree() {
		freeIsActive = false;
		
		SetChestCostText(1);
		chestTimer.ResetCountdown();
	}

	void SetChestCostText(int numChests) {		
		string s = string.Empty;
		if( numChests == 1 ) {
			// TextMeshPro rich text draws the gem sprite at the icon size for this button, then
			// the price at costTextDefaultSize. Counts other than 1 and 10 change nothing.
			s += "<size=" + buy1GemIconSize.ToString() + "><sprite=0><size=" + costTextDefaultSize + "> ";
			s += DataManager.IntConstants["G_ChestOpen1"].ToString();
			buttonOneText.text = s;
		} 
		else if( numChests == 10 ) {
			s += "<size=" + buy10GemIconSize.ToString() + "><sprite=0><size=" + costTextDefaultSize + "> ";
			s += DataManager.IntConstants["G_ChestOpen10"].ToString();
			buttonTenText.text = s;
		}
	}

	public void HideFullPopup() {
		fullWarning.Hide();		
		FullPopupClosed();
	}

	/// <summary>
	/// On close, the warning hides menuCanvas. For a free chest only, it retries the purchase if
	/// enough space has been made since.
	/// </summary>
	public void ShowFullPopup(int cost, int numberOfChests) {
		var theCost = cost;
		var theNumberOfChests = numberOfChests;
		menuCanvas.Show();
		fullWarning.Show( () => {

			FullPopupClosed();
			if( theCost == 0 && CanFitChestItemsIntoInventory(theNumberOfChests)) {
				BuyChests(theNumberOfChests);
			}
		}, false );
	}

	void FullPopupClosed() {
		menuCanvas.Hide();
	}

	int NextChestLevel(int currentChestLevel) {
		// Returns currentChestLevel itself when it is missing from the table or is the last entry.
		int currentIndex = itemsManager.chestLevels.FindIndex(x => x.level == currentChestLevel);
		if(currentIndex < 0 || currentIndex >= itemsManager.chestLevels.Count-1 ) {
			return currentChestLevel;
		}

		return (int)itemsManager.chestLevels[currentIndex+1].level;
	}

	/// <summary>
	/// Does nothing while no item is shown.
	/// </summary>
	void AutoSelectItem(bool forceToFirstItem) {
		if(items.Count <= 0) {
			return;
		}
		
		int i = forceToFirstItem ? 0 : items.Count -1;		
		ItemButtonClick(i);
	}

	void DisplayFancyFrameIfShould(Item item, Image fancyFrame) {
		// Only equipment items get the fancy frame; it is disabled for all others.
		bool isEquipment = item.data.itemType == ItemsManager.ItemType.Equipment;
		fancyFrame.enabled = isEquipment;
	}
}
