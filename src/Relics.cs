/*
 * Runs a relic screen that loads relic counts and per-effect allocations from relicsManager when
 * shown, binds each RelicAllocation control to AllocateRelic, lists relic items in a
 * ScrollingList, and wires the reset and gem activation buttons. While the screen is open,
 * numAvailableRelics and allocatedRelics are edited locally and written back through
 * SaveAllocations. Clear saves dataManager and tears down items, allocations and button events.
 * Each activation path calls relicsManager and then runs Clear followed by Showing, which rebuilds
 * the screen from the manager's updated data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Relics : MonoBehaviour {
	public PlayerData playerData;
	public RelicsManager relicsManager;
	public DataManager dataManager;
	public Sprite activeRelicSprite;
	public Sprite inactiveRelicSprite;
	public Button activateResetButton;
	public Button activateGemsButton;
	public TMPro.TextMeshProUGUI inactivateCountText;
	public TMPro.TextMeshProUGUI activeCountText;
	public ScrollingList itemsList;
	public GameObject warningPanel;
	public Button resetConfirm;
	public RelicGems gemsPanel;

	public List<RelicAllocation> relicAllocations = new List<RelicAllocation>();

	List<RelicItem> items = new List<RelicItem>();
	List<int> allocatedRelics = new List<int>();
	/// <summary>
	/// Keeps Showing from rebuilding while the screen is already open; Clear resets it, so Clear
	/// followed by Showing forces a full rebuild.
	/// </summary>
	bool shown;

	// temp data to be saved later
	int numInactiveRelics;	// number of chests
	int numAvailableRelics;	// stars to be spent

	void Awake() {
		AddShowingHidingCallbacks();
	}
	
	void AddShowingHidingCallbacks() {
		FrontendScreen f = GetComponent<FrontendScreen>();
		if (f != null) {
			f.AddShowingCallback(Showing, true);
			f.AddHidingCallback(Clear);
		}
	}
	
	public void Showing() {
		if (shown) {
			return;
		}

		Init();
		PopulateItems();
		SetupActivateButtons();

		shown = true;
	}
	
	public void Clear() {
		dataManager.Save();

		ClearItems();
		ClearAllocations();
		ClearButtons();

		gemsPanel.Hide();

		shown = false;
	}
	
	void ClearItems() {
		if (items.Count > 0) {
			// Destroys from a copy so the loop does not walk the items list itself; items is
			// emptied only after every object is gone.
			List<RelicItem> itemsCopy = new List<RelicItem>();
			itemsCopy.AddRange(items);
			foreach (RelicItem item in itemsCopy) {
				Pooler.DestroyUnpooled(item.gameObject);
			}
			items.Clear();
		}
	}

	void ClearAllocations() {
		foreach (RelicAllocation all in relicAllocations) {
			all.Clear();
		}
	}
	
	void ClearButtons() {
		ButtonEvents.RemoveClickEvent(resetConfirm);
		ButtonEvents.RemoveClickEvent(activateResetButton);
		ButtonEvents.RemoveClickEvent(activateGemsButton);
	}
	
	void Init() {
		numInactiveRelics = relicsManager.GetInactiveRelics();
	
		allocatedRelics = relicsManager.GetAllocatedRelics();
		if (allocatedRelics == null) {
			allocatedRelics = new List<int>();
		}
		// The loop below casts each index from 0 to numTypes-1 to a RelicEffect, so index and
		// effect value must line up.
		int numTypes = Enum.GetNames(typeof(RelicsManager.RelicEffect)).Length;

		// Pads the list so every effect has an entry, because AllocateRelic indexes
		// allocatedRelics by effect value.
		while (allocatedRelics.Count < numTypes) {
			allocatedRelics.Add(0);
		}

		// init the buttons attached to the gameobjects
		for (int i=0; i<allocatedRelics.Count; i++) {
			// allocatedRelics length matches the number of relic types
			if (i >= numTypes) {
				// Saved entries beyond the enum's size stay in the list but get no control.
				break;
			}
			
			RelicsManager.RelicEffect type = (RelicsManager.RelicEffect)i;		
			// Only the first control whose type matches is initialised, because of the break
			// below.
			for (int allocIndex=0; allocIndex<relicAllocations.Count; allocIndex++) {
				RelicAllocation re = relicAllocations[allocIndex];
				if (re.type != type) {
					continue;
				}

				// Copied on every pass because the for-loop variable i is shared across
				// iterations, so a lambda capturing i would see its final value.
				int allocationIndex = i;
				int current = allocatedRelics[allocationIndex];

				re.Init(current, (int changedAmount) => {
					return AllocateRelic(allocationIndex, changedAmount);
				});

				break;
			}
		}
		
		numAvailableRelics = relicsManager.GetAvailableRelics();
		UpdateCounts();
	}

	void UpdateCounts() {
		SetInactiveCount();
		SetActiveCount();
	}

	void SetInactiveCount() {
		string label = Localisation.LocString("INACTIVE_RELICS");
		string s = label + ": " + numInactiveRelics;
		inactivateCountText.text = s;
	}
	
	void SetActiveCount() {
		string label = Localisation.LocString("ACTIVE_RELICS");
		string s = label + ": " + numAvailableRelics;
		activeCountText.text = s;
	}

	void PopulateItems() {
		ClearItems();
		List<RelicItemData> relicItems = relicsManager.GetRelicItems();

		List<GameObject> slots = itemsList.Populate(relicItems.Count);
		if (slots.Count != relicItems.Count) {
			OurLog.Log("PopulateItems icons from list, count doesn't match relic items!");
			return;
		}

		for (int i=0; i<relicItems.Count; i++) {
			RelicItemData ra = relicItems[i];
			GameObject slot = slots[i];
			RelicItem ri = slot.GetComponent<RelicItem>();
			ri.data = ra;
			ri.headingText.text = ra.description.ToString();
			
			items.Add(ri);
		}
		
		SetItemsActivated();
		SetItemsAvailable();
	}
	
	void SetItemsActivated() {
		foreach (RelicItem ri in items) {
			// Activated items lose their click handler but stay interactable.
			if (ri.data.activated) {
				RemoveItemClickEvent(ri);
				ri.costText.text = Localisation.LocString("ACTIVATED");
				AssetsManager.SetSprite(ri.icon, activeRelicSprite);
				ri.button.interactable = true;
			}
			else {
				// Shows the required cost, e.g. a cost of 3 appears after the stars label as ": 3"
				// followed by the active-relics label.
				ri.costText.text = Localisation.LocString("EVOLUTION_STARS_REQUIRED") + ": " + ri.data.cost + " " + Localisation.LocString("ACTIVE_RELICS");
				AssetsManager.SetSprite(ri.icon, inactiveRelicSprite);
			}
		}
	}
	
	void SetItemsAvailable() {
		foreach (RelicItem ri in items) {
			if (ri.data.activated) {
				// no changes required
			}
			else if (ri.data.cost <= numAvailableRelics) {
				ri.button.interactable = true;
				AddItemClickEvent(ri);
			}
			else {
				ri.button.interactable = false;
				RemoveItemClickEvent(ri);
			}
		}
	}

	void AddItemClickEvent(RelicItem item) {
		// have to create a local copy of the item so the closure has the correct value (curse you c#!)
		RelicItem theItem = item;
		ButtonEvents.AddClickEvent(item.button, () => {
			ClickedItem(theItem);
		});
	}

	void RemoveItemClickEvent(RelicItem item) {
		ButtonEvents.RemoveClickEvent(item.button);
	}
	
	void ClickedItem(RelicItem item) {
		// check user has enough relics to activate
		if (item.data.cost > relicsManager.GetAvailableRelics()) {
			return;
		}
		numAvailableRelics -= item.data.cost;
		SetActiveCount();
		// Writes the reduced local count and the allocations to the manager before the activation
		// call.
		SaveAllocations();
		relicsManager.ActivateRelicItem((string)item.data.id);
		SetItemsActivated();
	}
	
	/// <summary>
	/// With 5 unspent relics and 2 already on an effect, the highest new value is 7.
	/// </summary>
	public int MaxNewRelicAllocation(int existing) {
		return numAvailableRelics + existing;
	}
	
	/// <summary>
	/// A positive amount spends relics and a negative one refunds them; only spending is refused
	/// when none are left. With 4 available and amount 1, the count drops to 3 and that effect's
	/// entry rises by 1; with amount -2 it rises to 6. The returned bool tells the control whether
	/// to accept the change.
	/// </summary>
	bool AllocateRelic(int index, int amount) {
		if (numAvailableRelics <= 0 && amount > 0) {
			return false;
		}

		numAvailableRelics -= amount;

		allocatedRelics[index] += amount;
		
		SetActiveCount();
		SetItemsAvailable();

		return true;
	}
	
	public void SaveAllocations() {
		relicsManager.SetAvailableRelics(numAvailableRelics);
		relicsManager.SetAllocatedRelics(allocatedRelics);
	}
	
	public void SetupActivateButtons() {
		ClearButtons();
		ButtonEvents.AddClickEvent(activateResetButton, ShowResetWarning);						// reset & spend chests
		ButtonEvents.AddClickEvent(activateGemsButton, ClickedGems);		// spend gems
	}
	
	/// <summary>
	/// Removing before adding keeps repeated openings from stacking confirm handlers.
	/// </summary>
	void ShowResetWarning() {
		warningPanel.SetActive(true);
		// add event
		ButtonEvents.RemoveClickEvent(resetConfirm);
		ButtonEvents.AddClickEvent(resetConfirm, ConfirmReset);
	}
	
	void ConfirmReset() {
		warningPanel.SetActive(false);
		// remove event
		ButtonEvents.RemoveClickEvent(resetConfirm);
		Activate();
	}
	
	void ClickedGems() {
		// Until the "UsedRelics" tutorial flag is set, activates straight away with false as the
		// second argument instead of opening the gem panel.
		if (playerData.GetTutorialFlag("UsedRelics")) {
			ShowGemsPanel();
		}
		else {
			Activate(false);
		}
	}
		
	void ShowGemsPanel() {
		// The panel gets the inactive relic count and the gem total, and its callback receives the
		// number of relics chosen.
		gemsPanel.Show(numInactiveRelics, (int)playerData.GetGems(), (int numRelicsToActivate) => {
			ActivateWithGems(numRelicsToActivate);
		});
	}

	void ActivateWithGems(int numRelics) {
		IdleNumber gemCost = (IdleNumber)relicsManager.GemsCostForRelics(numRelics);
		// Gems are removed before the relics are activated.
		playerData.RemoveGems((int)gemCost, "Activate relics");
		
		// reset & spend all relics
		relicsManager.ActivateRelics(numRelics, false);		// don't spend coins
		
		Clear();
		Showing();
	}

	void Activate() {
		Activate(true);
	}
	
	void Activate(bool doReset) {
		// reset & spend all relics
		relicsManager.ActivateRelics(numInactiveRelics, doReset);
		
		Clear();
		Showing();
	}
}
