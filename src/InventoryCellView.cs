using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// A cell view is reused for different rows, so SetData resets every icon and pointer on each call.
/// </summary>
public class InventoryCellView : EnhancedScrollerCellView {
	public List<FramedIcon> icons = new List<FramedIcon>();
	public List<TutorialPointer> pointers = new List<TutorialPointer>();

	public void SetData(InventoryRow data, Item currentItem, Action<FramedIcon, Item, bool> onClick, Action<FramedIcon> unselectedFunc) {
		foreach (TutorialPointer pointer in pointers) {
			pointer.gameObject.SetActive(false);
		}
	
		for (int i=0; i<icons.Count; i++) {
			FramedIcon icon = icons[i];
			// Row 3, icon 2 gives "Item32". Each pointer name is built from this name.
			icon.name = "Item" + data.index + i;		// should this be in here..?
			
			if (pointers != null && i<pointers.Count) {
				TutorialPointer pointer = pointers[i];
				if (pointer != null) {
					pointer.name = TutorialManager.pointerPrefix + icon.name;
				}
			}
			
			// clear existing event
			RemoveClickEvent(icon);

			// hide all icons past those belonging to this item
			if (i >= data.cells.Count) {
				icon.gameObject.SetActive(false);
				continue;
			}
			
			Item item = data.cells[i];

			Inventory.SetIconFromItem(icon, item);
			icon.gameObject.SetActive(true);
														
			// init with 'no selection' or restore current selection after changing pages
			if (item == currentItem) {
				// currently selected item
				onClick(icon, item, false);
			}
			else {
				unselectedFunc(icon);
			}
			
			// add event
			AddClickEvent(icon, item, onClick);
		}
	}
	
	void RemoveClickEvent(FramedIcon icon) {
		Button button = icon.GetComponent<Button>();
		ButtonEvents.RemoveClickEvent(button);
	}
	
	void AddClickEvent(FramedIcon icon, Item item, Action<FramedIcon, Item, bool> onClick) {
		// do i really have to copy..? gah
		FramedIcon theIcon = icon;
		Item theItem = item;
		Action<FramedIcon, Item, bool> clickFunc = onClick;
		Button button = icon.GetComponent<Button>();
		ButtonEvents.AddClickEvent(button, () => {
			clickFunc(theIcon, theItem, true);
		});
	}
}

public class InventoryRow {
	public int index;
	public List<Item> cells = new List<Item>();
}
