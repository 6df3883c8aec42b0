/*
 * Builds the shop's list from ShopManager's offers each time it is shown, either as a frontend
 * screen (Populate on showing, Clear on hiding) or over a battle through ShowBattle, where closing
 * hides the object and calls the stored callback. Buy passes the offer's complete SKU to
 * ShopManager and, whatever the outcome, rebuilds the list and shows a result message. The cells
 * list holds the pooled cells of the current build; Clear unbinds them and hands them back to the
 * pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The shop screen: lists the visible offers with their prices; Buy goes to the ShopManager.
/// It also opens over a battle (ShowBattle) and explains VIP.
/// </summary>
public class Shop : MonoBehaviour
{
	public ShopManager shopManager;
	public ItemsManager itemsManager;
	public PlayerData playerData;
	public FrontendNavigation navigation;
	public ScrollingList list;
	public Button closeButton;
	public GameObject vipPanel;
	public Button vipCloseButton;
	public TextMeshProUGUI messageText;

	private List<GameObject> cells = new List<GameObject>();
	private Action onClosed;

	void Awake()
	{
		FrontendScreen screen = GetComponent<FrontendScreen>();
		if (screen != null)
		{
			screen.AddShowingCallback(Populate, false);
			screen.AddShowingCallback(() => { ButtonEvents.RemoveClickEvent(closeButton); ButtonEvents.AddClickEvent(closeButton, navigation.GoBack); }, false);
			screen.AddHidingCallback(Clear);
		}
	}

	public void ShowBattle(Action closedFunc)
	{
		onClosed = closedFunc;
		gameObject.SetActive(true);
		Populate();
		ButtonEvents.RemoveClickEvent(closeButton);
		ButtonEvents.AddClickEvent(closeButton, HideBattle);
	}

	void HideBattle()
	{
		ButtonEvents.RemoveClickEvent(closeButton);
		Clear();
		gameObject.SetActive(false);
		if (onClosed != null)
			onClosed();
	}

	public void ShowVIPExplanation()
	{
		vipPanel.SetActive(true);
		ButtonEvents.RemoveClickEvent(vipCloseButton);
		ButtonEvents.AddClickEvent(vipCloseButton, () => { vipPanel.SetActive(false); });
	}

	void Populate()
	{
		Clear();
		messageText.text = string.Empty;

		List<ShopItem> offers = new List<ShopItem>();
		foreach (ShopItem offer in shopManager.offers)
		{
			// Offers marked offline-only are left out while the player is in online mode.
			if (offer.visible && !(offer.offlineOnly && playerData.GetDataMode() == PlayerData.DataMode.Online))
				offers.Add(offer);
		}

		cells = list.Populate(offers.Count);
		for (int i = 0; i < cells.Count; ++i)
		{
			ShopItem offer = offers[i];
			CashShopButton cell = cells[i].GetComponent<CashShopButton>();
			// A single-use offer already recorded in the save shows the purchased panel and gets
			// no buy handler.
			bool purchased = offer.singleUse && playerData.IsShopItemPurchased(shopManager.CompleteItemSku(offer));

			cell.data = offer;
			cell.headingText.text = offer.heading;
			cell.infoText.text = offer.InfoText(itemsManager);
			// Real-money offers show the price string as given; gem offers append the localised
			// currency word.
			cell.costText.text = offer.isIap ? offer.price : offer.price + " " + Localisation.LocString("Gems");
			AssetsManager.SetSprite(cell.icon, offer.LoadIcon());
			cell.saleBanner.SetActive(offer.sale);
			cell.purchasedPanel.SetActive(purchased);
			cell.buyPanel.SetActive(!purchased);

			ButtonEvents.RemoveClickEvent(cell.buyButton);
			if (!purchased)
				ButtonEvents.AddClickEvent(cell.buyButton, () => { Buy(offer); });
		}
	}

	void Buy(ShopItem offer)
	{
		shopManager.AttemptPurchase(shopManager.CompleteItemSku(offer), (ShopManager.PurchaseCompletionState state) =>
		{
			// Populate clears messageText, so the message has to be set after it.
			Populate();
			messageText.text = Localisation.LocString(state == ShopManager.PurchaseCompletionState.Succeeded ? "PURCHASE_SUCCEEDED" : "PURCHASE_FAILED");
		});
	}

	void Clear()
	{
		foreach (GameObject cell in cells)
		{
			// Unbinding before pooling stops a reused cell from keeping this offer's Buy handler.
			ButtonEvents.RemoveClickEvent(cell.GetComponent<CashShopButton>().buyButton);
			Pooler.Destroy(cell);
		}
		cells.Clear();
	}
}
