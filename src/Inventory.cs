using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The equipment rules and item icons. slotTypes lists the hero's equipment slots in slot order
/// ("Weapon", "OH", then the armour slots named as the items' Slot column names them); it must
/// match C_NumEquipSlots and the profile's slot buttons. A two-handed item (its Armor Type holds
/// "2") takes the Weapon and OH slots together.
/// </summary>
public class Inventory : MonoBehaviour
{
	public List<string> slotTypes = new List<string>();
	public ItemsManager itemsManager;
	public InventoryFullWarning fullWarning;

	public void CheckFull()
	{
		if (itemsManager.InventoryFull())
			fullWarning.Show(null, false);
	}

	public static bool ItemCanBeEquippedInSlot(Item item, string slotType, string[] weaponTypes, string[] offhandTypes)
	{
		if (item == null || item.data == null || item.data.itemType != ItemsManager.ItemType.Equipment)
			return false;

		string itemSlot = item.data.slot;
		string armorType = item.data.armorType;
		if (slotType == "Weapon")
			return itemSlot.Contains("Hand") && System.Array.IndexOf(weaponTypes, armorType) > -1;
		if (slotType == "OH")
			return itemSlot.Contains("Hand") && (System.Array.IndexOf(offhandTypes, armorType) > -1 || (IsTwoHanded(item) && System.Array.IndexOf(weaponTypes, armorType) > -1));
		return itemSlot == slotType;
	}

	public static bool ShouldUnequipCorrespondingItem(Item newItem, Item oldItem)
	{
		bool equipOther = false;
		return ShouldUnequipCorrespondingItem(newItem, oldItem, ref equipOther);
	}

	/// <summary>
	/// Whether the partner slot (Weapon for OH, OH for Weapon) must give up its item: when the new
	/// item is two-handed (equipOther: it takes that slot too), or when the item it replaces was.
	/// </summary>
	public static bool ShouldUnequipCorrespondingItem(Item newItem, Item oldItem, ref bool equipOther)
	{
		equipOther = IsTwoHanded(newItem);
		return equipOther || IsTwoHanded(oldItem);
	}

	static bool IsTwoHanded(Item item)
	{
		return item != null && item.data != null && ((string)item.data.slot).Contains("Hand") && item.data.armorType.Shave().Contains("2");
	}

	public static void SetIconFromItem(FramedIcon framedIcon, Item item)
	{
		SetIconFromItem(framedIcon, item, false);
	}

	/// <summary>
	/// The item's icon, frame and frame colour; with showLevel the text shows its level, else
	/// stacked items show their quantity.
	/// </summary>
	public static void SetIconFromItem(FramedIcon framedIcon, Item item, bool showLevel)
	{
		AssetsManager.SetSprite(framedIcon.icon, item.LoadIcon());
		if (framedIcon.equipmentFrame != null)
		{
			AssetsManager.SetSprite(framedIcon.equipmentFrame, item.Frame());
			framedIcon.equipmentFrame.color = item.FrameColor();
		}

		string text = string.Empty;
		if (showLevel || item.data.itemType == ItemsManager.ItemType.Equipment)
			text = ((int)item.level).ToString();
		else if ((IdleNumber)item.data.quantity > 1)
			text = ((IdleNumber)item.data.quantity).ToRoundedString();
		if (framedIcon.text != null)
			framedIcon.text.text = text;
		if (framedIcon.textb != null)
			framedIcon.textb.text = text;
	}

	public static void SetFramedIconBackground(FramedIcon framedIcon, Sprite background)
	{
		Image image = framedIcon.GetComponent<Image>();
		if (image != null)
			AssetsManager.SetSprite(image, background);
	}
}
