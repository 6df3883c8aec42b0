/*
 * Turns each row of the shop sheet into a ShopItem child object whose numbered Type, Values and
 * Multipliers columns become its contents, then sells these offers. Gem-priced offers are paid and
 * granted at once, while real-money offers go through Unity's store controller and are held as
 * pending transactions until granted. Grant hands out each content entry, marks the offer's
 * complete SKU as purchased and saves. VIP status reads the lifetime flag and the offline save's
 * last purchase time, and UnlockDLC finishes pending transactions and grants owned DLC.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The store: builds the shop's offers from its sheet, buys them (with gems, or through the app
/// store for real-money offers) and grants what a bought offer holds. VIP comes from the
/// player's save: lifetime VIP, or the days after the last real-money purchase.
/// </summary>
public class ShopManager : MonoBehaviour
{
	public enum ItemType
	{
		Invalid,
		Gems,
		Heroes,
		Items,
		GoldBooster,
		Bundle
	}

	public enum PurchaseCompletionState
	{
		Succeeded,
		Deferred,
		Failed
	}

	/// <summary>
	/// Set in Awake; the static VIP methods read the player data through it, so this object must be
	/// awake before they are called.
	/// </summary>
	public static ShopManager Instance;
	public static string IAPSaleSuffix = "_sale";
	public static string LastPurchasedId = "LastPurchase";
	public static string GoldBoosterFeatureId = "GoldBooster";
	public static BeardyString DefaultCurrency = "USD";

	public TSVParser shopParser;
	public PlayerData playerData;
	public HeroesManager heroesManager;
	public ItemsManager itemsManager;
	public List<ShopItem> offers = new List<ShopItem>();

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		ParseData();
	}

	public void ParseData()
	{
		offers.Clear();
		foreach (Dictionary<string, string> row in shopParser.Parse())
		{
			ShopItem offer = new GameObject("ShopItem").AddComponent<ShopItem>();
			offer.transform.SetParent(transform, false);
			offer.id = TSVParser.SafelyGetDataString(row, "ID");
			offer.heading = TSVParser.SafelyGetDataString(row, "Heading");
			offer.description = TSVParser.SafelyGetDataString(row, "Description");
			offer.iconId = TSVParser.SafelyGetDataString(row, "Icon");
			offer.price = TSVParser.SafelyGetDataString(row, "Price");
			offer.section = TSVParser.SafelyGetDataString(row, "Section");
			offer.isIap = StringHelper.ParseBool(TSVParser.SafelyGetDataString(row, "IAP", "false"));
			offer.sale = StringHelper.ParseBool(TSVParser.SafelyGetDataString(row, "Sale", "false"));
			offer.singleUse = StringHelper.ParseBool(TSVParser.SafelyGetDataString(row, "SingleUse", "false"));
			offer.offlineOnly = StringHelper.ParseBool(TSVParser.SafelyGetDataString(row, "OfflineOnly", "false"));
			// Content columns are read as Type1, Type2, ... until the first empty Type column; a
			// type name not in ItemType makes Enum.Parse throw.
			for (int i = 1; TSVParser.SafelyGetDataString(row, "Type" + i) != string.Empty; ++i)
			{
				ShopItemContents contents = new ShopItemContents();
				contents.type = (ItemType)Enum.Parse(typeof(ItemType), TSVParser.SafelyGetDataString(row, "Type" + i), true);
				// values[0] is what to grant and the optional values[1] is an amount, which Grant
				// reads.
				contents.values.Add(TSVParser.SafelyGetDataString(row, "Values" + i));
				string multipliers = TSVParser.SafelyGetDataString(row, "Multipliers" + i);
				if (multipliers != string.Empty)
					contents.values.Add(multipliers);
				offer.contents.Add(contents);
			}
			offer.Init();
			offers.Add(offer);
		}
	}

	public static bool IsLifetimeVIP()
	{
		return Instance.playerData.GetLifetimeVIP();
	}

	public static bool IsVIP()
	{
		return IsLifetimeVIP() || VIPTimeRemaining() > TimeSpan.Zero;
	}

	public static TimeSpan VIPTimeRemaining()
	{
		PlayerSaveData saveData = Instance.playerData.GetSaveData(PlayerData.DataMode.Offline);
		// Example: with C_VIPDays at 30 and the last purchase ten days ago, end is twenty days
		// ahead and twenty days remain; once the end has passed, the result is clamped to zero.
		DateTime end = PlayerData.GetTimeOfLastPurchase(saveData).AddDays(DataManager.IntConstants["C_VIPDays"]);
		TimeSpan remaining = end - UnbiasedTime.Instance.Now();
		return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
	}

	public BeardyString CompleteItemSku(ShopItem item)
	{
		// A sale offer's SKU carries the suffix, so id "gems1" on sale gives "gems1_sale";
		// purchase records and store calls use this form.
		string sku = item.id;
		if (item.sale)
			sku += IAPSaleSuffix;
		return sku;
	}

	public ShopItem OfferFromId(string id)
	{
		foreach (ShopItem offer in offers)
		{
			// Matches either the complete SKU or the bare id, ignoring case, so both "GEMS1_SALE"
			// and "gems1" find that sale offer; the first match in sheet order wins.
			if (((string)CompleteItemSku(offer)).ToLower() == id.ToLower() || ((string)offer.id).ToLower() == id.ToLower())
				return offer;
		}
		return null;
	}

	public bool CanBuyHero(BeardyString heroId, out bool isOnSale, out string costString)
	{
		isOnSale = false;
		costString = string.Empty;
		// Returns the first visible hero offer that holds the hero and is not a single-use offer
		// already bought; an already unlocked hero gets no offer.
		if (playerData.HeroUnlocked(heroId))
			return false;

		foreach (ShopItem offer in offers)
		{
			if (!offer.visible || offer.ItemType() != ItemType.Heroes || !offer.ContainsHero(heroId))
				continue;
			if (offer.singleUse && playerData.IsShopItemPurchased(CompleteItemSku(offer)))
				continue;

			isOnSale = offer.sale;
			costString = offer.price;
			return true;
		}
		return false;
	}

	public void AttemptPurchase(string id, Action<PurchaseCompletionState> onComplete)
	{
		ShopItem offer = OfferFromId(id);
		if (offer == null)
		{
			OurLog.LogWarning("AttemptPurchase: no offer " + id);
			onComplete(PurchaseCompletionState.Failed);
			return;
		}

		if (!offer.isIap)
		{
			int cost = 0;
			// A price that does not parse leaves cost at 0.
			int.TryParse(offer.price, out cost);
			if ((int)playerData.GetGems() < cost)
			{
				onComplete(PurchaseCompletionState.Failed);
				return;
			}
			playerData.RemoveGems(cost, offer.id);
			Grant(offer);
			onComplete(PurchaseCompletionState.Succeeded);
			return;
		}

		// Success is reported only after CompleteTransaction has granted the offer.
		UnityEngine.Purchasing.StoreController.InitiatePurchase(CompleteItemSku(offer), (UnityEngine.Purchasing.Product product) =>
		{
			CompleteTransaction(new OurTransaction(product));
			onComplete(PurchaseCompletionState.Succeeded);
		}, (string error) =>
		{
			OurLog.Log("Purchase of " + offer.id + " failed: " + error);
			onComplete(PurchaseCompletionState.Failed);
		});
	}

	/// <summary>
	/// A paid transaction stays pending in the save until its offer is granted; one cut short is
	/// granted when the main menu next initialises the shop (UnlockDLC).
	/// </summary>
	void CompleteTransaction(OurTransaction transaction)
	{
		// The transaction is stored as pending before granting and removed after, so a grant that
		// does not finish leaves it in the save.
		if (playerData.GetPendingTransactions() == null)
			playerData.SetPendingTransactions(new List<SerializableTransaction>());
		playerData.AddPendingTransaction(transaction);
		ShopItem offer = OfferFromId(transaction.productId);
		if (offer != null)
		{
			OurLog.Log("Purchased " + offer.id + ", transaction " + transaction.transactionId);
			playerData.RecordGenericUsed(LastPurchasedId);
			PlayerData.SetTimeOfLastPurchase(UnbiasedTime.Instance.Now(), playerData.GetSaveData(PlayerData.DataMode.Offline));
			Grant(offer);
		}
		playerData.RemovePendingTransaction(transaction);
	}

	void Grant(ShopItem offer)
	{
		foreach (ShopItemContents contents in offer.contents)
		{
			string value = contents.values[0];
			int amount = 1;
			// int.TryParse sets amount to 0 when the second value does not parse; with no second
			// value amount stays 1.
			if (contents.values.Count > 1)
				int.TryParse(contents.values[1], out amount);

			// Bundle and Invalid entries match no case and grant nothing here.
			switch (contents.type)
			{
				case ItemType.Gems:
					playerData.AddGems(int.Parse(value));
					break;
				case ItemType.Heroes:
					HeroData hero = heroesManager.HeroFromId(value);
					if (hero != null && !playerData.HeroUnlocked(hero.id))
						heroesManager.UnlockAndSetHero(hero);
					break;
				case ItemType.Items:
					itemsManager.AddUnusedItem(itemsManager.GenerateChestItem(amount, false, true, itemsManager.GetItemDataFromId(value)));
					break;
				case ItemType.GoldBooster:
					playerData.UnlockFeature(GoldBoosterFeatureId);
					break;
			}
		}
		// The purchase is recorded under the complete SKU, the key the single-use checks read.
		playerData.PurchaseShopItem(CompleteItemSku(offer));
		DataManager.Instance.Save();
	}

	public void UnlockDLC()
	{
		if (playerData.GetPendingTransactions() != null)
		{
			// ToArray copies the list because CompleteTransaction removes each entry while the
			// loop runs.
			foreach (SerializableTransaction pending in playerData.GetPendingTransactions().ToArray())
				CompleteTransaction(new OurTransaction(pending));
		}
		foreach (ShopItem offer in offers)
		{
			string sku = CompleteItemSku(offer);
			// Grants a DLC offer that the store reports as owned but the save has not recorded, so
			// ownership on the store restores its contents.
			if (offer.IsDLC() && UnityEngine.Purchasing.StoreController.Owns(sku) && !playerData.IsShopItemPurchased(sku))
				Grant(offer);
		}
	}
}
