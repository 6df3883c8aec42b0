/*
 * Shows one side of an item comparison. SetItem fills in the frame, name and stats, with the stats
 * worked out against the other item, or it shows a blank frame and a placeholder message when
 * there is no item. The equip and upgrade buttons pass the stored item to the owning
 * ItemComparison. The upgrade button is enabled only when the EquipUpgrade feature is available,
 * the item has a positive upgrade cost and CanUpgrade allows it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ComparisonItem : MonoBehaviour {

    public ItemsManager itemsManager;
    public ItemComparison owner;
    public FramedIcon framedIcon;
    public TextMeshProUGUI itemName;
    public TextMeshProUGUI itemStats;
    /// <summary>
    /// Chooses the placeholder for a null item: the no-equipped message when true, the no-selected
    /// message otherwise.
    /// </summary>
    public bool current;

    public Button equipButton;
    public GameObject equipButtonContainer;
    public Button upgradeButton;
    public GameObject upgradeLock;
    public TextMeshProUGUI upgradeCostText;

    public Item item;

    public void SetItem(Item newItem, Item compareItem) {
        item = newItem;

        Sprite frameImage = null;
        Color frameColor;
        if(item == null) {
            frameImage = owner.blankFrame;
            framedIcon.icon.gameObject.SetActive(false);
            framedIcon.text.text = string.Empty;
            framedIcon.textb.text = string.Empty;
            frameColor = Color.white;
            itemName.color = frameColor;

            if(current) {
                itemName.text = Localisation.LocString("ITEM_NO_EQUIPPED");
            } else {
                itemName.text = Localisation.LocString("ITEM_NO_SELECTED");
            }

            itemStats.text = string.Empty;
            HideButtons();
        }
        else {
            frameImage = item.Frame();
            frameColor = item.FrameColor();
            Inventory.SetIconFromItem(framedIcon, item);
            framedIcon.icon.gameObject.SetActive(true);
            itemName.text = item.name;
            itemName.color = itemsManager.ColorFromRarity(item.rarity);
            itemStats.text = item.StatsString(compareItem);
            ShowButtons();
        }

        // The frame sprite and tint are applied only when the icon has an equipmentFrame; a null
        // item gets owner's blankFrame in white.
        if(framedIcon.equipmentFrame != null) {
            AssetsManager.SetSprite(framedIcon.equipmentFrame, frameImage);
            framedIcon.equipmentFrame.color = frameColor;
        }
    }

    void HideButtons() {
        if( equipButtonContainer != null ) {
            equipButtonContainer.SetActive(false);
        }

        if( upgradeButton != null ) {
            upgradeButton.gameObject.SetActive(false);
        }
    }

    void ShowButtons() {

        // Whenever an equip button is assigned, its container is shown and the equip click is
        // wired up.
        if(equipButton != null ) {            
            equipButtonContainer.SetActive(true);

            ButtonEvents.AddClickEvent(equipButton, ClickedEquip);
        }

        if(upgradeButton != null && upgradeCostText != null) {
            
            upgradeButton.gameObject.SetActive(true);
            
            var upgradeCost = item.UpgradeCost();
            // Without the EquipUpgrade feature the lock overlay shows and the button stays
            // disabled, whatever the cost.
            var upgradesAllowed = owner.playerData.FeatureAvailable("EquipUpgrade");
            
            if(upgradesAllowed) {
                upgradeLock.SetActive(false);
            }
            else {
                upgradeLock.SetActive(true);
            }

            // A cost of zero or less marks the item as not upgradable. A positive cost is green
            // and clickable only when upgrades are allowed and CanUpgrade is true; otherwise it is
            // white and the click handler is removed.
            if(upgradeCost > 0) {
                upgradeCostText.text = upgradeCost.ToString();

                if( upgradesAllowed && item.CanUpgrade() ) {
                    upgradeCostText.color = Color.green;
                    upgradeButton.interactable = true;
                    ButtonEvents.AddClickEvent(upgradeButton, ClickedUpgrade);
                }
                else {
                    upgradeCostText.color = Color.white;
                    upgradeButton.interactable = false;
                    ButtonEvents.RemoveClickEvent(upgradeButton);
                }
            }
            else {
                upgradeCostText.text = Localisation.LocString("NOT_UPGRADABLE");
                upgradeCostText.color = Color.grey;
                upgradeButton.interactable = false;

                ButtonEvents.RemoveClickEvent(upgradeButton);
            }
        }
    }

    /// <summary>
    /// Each action goes to owner with the item set by the last SetItem call.
    /// </summary>
    void ClickedEquip() {
        owner.EquipItem(item);
    }

    void ClickedUpgrade() {
        owner.UpgradeItem(item);
    }
}
