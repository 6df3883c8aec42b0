/*
 * Shows a popup when the inventory is full and offers either a slot upgrade paid in gems or a
 * route to the shop. Show stores the caller's close callback and wires the buttons, and Setup
 * picks the texts and the upgrade button's action from the player's slot count and gems. Close
 * hides the popup before it runs the stored callback once. The showing flag makes repeated Show or
 * Hide calls do nothing.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

public class InventoryFullWarning : MonoBehaviour
{
    // references
    public ItemsManager itemsManager;
    public PlayerData playerData;
    public FrontendNavigation navigation;
    public Shop shopScreen;
    public GameObject menuCanvas;

    // controls
    public Button closeButton;
    public TextMeshProUGUI instructionsText;

    public GameObject upgradePanel;
    public Button upgradeButton;
    public TextMeshProUGUI upgradeButtonText;
    public TextMeshProUGUI upgradeCostText;

    // data
    bool showing = false;
    /// <summary>
    /// Set on each Show; it decides whether ShowShop opens the shop as an overlay over the battle
    /// or navigates to the shop screen.
    /// </summary>
    bool inBattle = false;

    Action onClosed = null;


    public void Hide()
    {
        if (!showing) return;

        ButtonEvents.RemoveClickEvent(closeButton);
        ButtonEvents.RemoveClickEvent(upgradeButton);
        gameObject.SetActive(false);
        showing = false;
    }

    /// <summary>
    /// Returns false when the popup is already up, and the stored callback and flags are left as
    /// they were.
    /// </summary>
    public bool Show(Action closedFunc, bool newInBattle)
    {
        if (showing) return false;

        inBattle = newInBattle;
        onClosed = closedFunc;
        ButtonEvents.AddClickEvent(closeButton, Close);
        Setup();
        gameObject.SetActive(true);
        showing = true;
        return true;
    }

    void Close()
    {
        Hide();

        if (onClosed != null)
        {
            // The callback is cleared before it runs, so a callback that calls Show again keeps
            // the new callback it passes in.
            var onClosedTemp = onClosed;
            onClosed = null;
            onClosedTemp();
        }
    }

    void Setup()
    {
        // At or above the slot cap the upgrade panel is hidden and no upgrade action is wired.
        if (playerData.GetInventorySlots() >= DataManager.IntConstants["C_MaxInventorySlots"])
        {
            //max slots owned!
            instructionsText.text = Localisation.LocString("INVENTORY_FULL_INSTRUCTION_MAX");
            upgradePanel.SetActive(false);
            return;
        }

        int upgradePrice = DataManager.IntConstants["G_InventorySlotUpgrade"];
        
        instructionsText.text = Localisation.LocString("INVENTORY_FULL_INSTRUCTION");
        upgradeButtonText.text = Localisation.LocString("INVENTORY_UPGRADE_POPUP_BUTTON").Replace("%X", DataManager.IntConstants["C_InventorySlotsIncrement"].ToString());
        upgradeCostText.text = upgradePrice.ToString();

        int collectedGems = (int)playerData.GetGems();
        // The price is shown either way. It turns green with the upgrade action only when
        // upgrading is allowed and the gems cover the price: 40 gems against a price of 50 gives
        // grey and the shop.
        if (playerData.CanUpgradeInventory() && collectedGems >= upgradePrice)
        {
            upgradeCostText.color = Color.green;
            ButtonEvents.AddClickEvent(upgradeButton, DoUpgrade);
        }
        else
        {
            upgradeCostText.color = Color.grey;
            ButtonEvents.AddClickEvent(upgradeButton, ShowShop);
        }
        ButtonEvents.AddClickEvent(closeButton, Close);
    }

    void DoUpgrade()
    {
        playerData.UpgradeInventory();

        Close();
    }

    void ShowShop()
    {
        if (inBattle)
        {
            menuCanvas.SetActive(false);
            // When the battle shop returns, the menu is shown again and Setup reruns so the button
            // reflects the new gem total.
            shopScreen.ShowBattle(() => { menuCanvas.SetActive(true); Setup(); });
        }
        else
        {
            navigation.ShowScreen("shop");
        }
    }
}
