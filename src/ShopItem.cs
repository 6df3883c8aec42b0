/*
 * Describes shop entries and normalises store purchases and products into one shape. ShopItem
 * holds the configured contents of a shop entry; Init splits entries whose first value is a
 * semicolon list into one entry per element. The query methods then classify the item, count gems
 * and build a localised summary text, so Init must run before them. OurTransaction and OurProduct
 * gather data from the Google billing plugin, Unity Purchasing, a saved SerializableTransaction or
 * a ShopItem. SerializableTransaction copies an OurTransaction's plain fields into a serializable
 * form, and another OurTransaction constructor reads them back.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One content entry: a type plus string values, where the first value is an id or amount and an
/// optional second value is paired with it.
/// </summary>
public class ShopItemContents
{
	public ShopManager.ItemType type;
	
	public List<string> values = new List<string>();
}

public class ShopItem : MonoBehaviour
{
	public BeardyString id = "";
	public string heading = "";
	public bool offlineOnly;
	public uint steamId;
	public BeardyBool singleUse = false;
	public string iconId = "";
	public string description = "";
	public string price = "";
	public BeardyBool visible = true;
	public BeardyBool isIap = false;
	public string originalPrice = "";
	public bool showToken;
	public BeardyBool sale = false;
	public string section = "";
	
	public List<ShopItemContents> contents = new List<ShopItemContents>();

	public void Init()
	{
		ProcessContents();
	}

	/// <summary>
	/// The list is copied first so that contents can be cleared and rebuilt without changing the
	/// collection being enumerated. A second call keeps split entries as they are, because their
	/// values contain no semicolons; entries with no values are dropped.
	/// </summary>
	void ProcessContents()
	{
		List<ShopItemContents> origContents = new List<ShopItemContents>();
		origContents.AddRange(contents);
		contents.Clear();
		foreach (ShopItemContents i in origContents) {
			ProcessContents(i);
		}
	}

	/// <summary>
	/// Only the first two values are used when splitting. For example, values ["a;b;c", "2;3"]
	/// become three entries: ["a","2"], ["b","3"] and ["c"], since the third element has no
	/// matching multiplier. An entry whose first value has no semicolon is kept whole, with all its
	/// values.
	/// </summary>
	void ProcessContents(ShopItemContents process)
	{
		if (process.values.Count <= 0)
			return;

		string value;

		value = process.values[0];
		if (!value.Contains(";")) {
			contents.Add(process);
			return;
		}

		string[] values, multipliers;
		values = value.Split(new char[]{ ';' });
		value = process.values[1];
		multipliers = value.Split(new char[]{ ';' });

		for (int i=0; i<values.Length; i++) {
			ShopItemContents newContent = new ShopItemContents();
			newContent.type = process.type;
			newContent.values.Add(values[i]);
			if (i >= multipliers.Length) {
				contents.Add(newContent);
			} else {
				newContent.values.Add(multipliers[i]);
				contents.Add(newContent);
			}
		}
	}
	
	/// <summary>
	/// Types are checked in a fixed priority: gems, then heroes, items and gold booster. The first
	/// type found decides the result, and it becomes Bundle if any entry has a different type. For
	/// example, heroes plus items returns Bundle from the heroes check. Returns Invalid when
	/// contents are empty or hold none of these four types.
	/// </summary>
	public ShopManager.ItemType ItemType()
	{
		if (ContainsGems()) {
			if (ContainsMoreThanGems())
				return ShopManager.ItemType.Bundle;
			return ShopManager.ItemType.Gems;
		}
		
		if (ContainsType(ShopManager.ItemType.Heroes)) {
			if (ContainsMoreThanType(ShopManager.ItemType.Heroes))
				return ShopManager.ItemType.Bundle;
			return ShopManager.ItemType.Heroes;
		}
		
		if (ContainsType(ShopManager.ItemType.Items)) {
			if (ContainsMoreThanType(ShopManager.ItemType.Items))
				return ShopManager.ItemType.Bundle;
			return ShopManager.ItemType.Items;
		}

		if (ContainsType(ShopManager.ItemType.GoldBooster)) {
			if (ContainsMoreThanType(ShopManager.ItemType.GoldBooster))
				return ShopManager.ItemType.Bundle;
			return ShopManager.ItemType.GoldBooster;
		}

		return ShopManager.ItemType.Invalid;
	}
	
	public bool ContainsGems()
	{
		return ContainsType(ShopManager.ItemType.Gems);
	}

	public bool ContainsMoreThanGems()
	{
		return ContainsMoreThanType(ShopManager.ItemType.Gems);
	}

	/// <summary>
	/// Once any hero entry exists, this compares the id case-insensitively against every value of
	/// every entry, not only the values of hero entries.
	/// </summary>
	public bool ContainsHero(string heroId)
	{
		if (!ContainsType(ShopManager.ItemType.Heroes))
			return false;

		foreach (ShopItemContents i in contents) {
			foreach (string j in i.values) {
				if (j.ToLower() == heroId.ToLower()) {
					return true;
				}
			}
		}

		return false;
	}

	public bool ContainsType(ShopManager.ItemType type)
	{
		foreach (ShopItemContents i in contents) {
			if (i.type == type)
				return true;
		}
		
		return false;
	}

	/// <summary>
	/// True if at least one entry has a type other than the given one; an empty list gives false.
	/// </summary>
	public bool ContainsMoreThanType(ShopManager.ItemType type)
	{
		foreach (ShopItemContents i in contents) {
			if (i.type != type)
				return true;
		}
		
		return false;
	}

	/// <summary>
	/// Sums the parsed first value of each gem entry and ignores any multiplier. For example,
	/// ["100"] and ["50","2"] give 150. Empty values are skipped, but a non-numeric value makes
	/// int.Parse throw.
	/// </summary>
	public int NumGems()
	{
		int num = 0;
		
		foreach (ShopItemContents i in contents) {
			if (i.type != ShopManager.ItemType.Gems)
				continue;

			string val = i.values[0];
			if (val == null || val.Length <= 0)
				continue;

			num += int.Parse(val);
		}
		
		return num;
	}
	
	public Sprite LoadIcon()
	{
		Sprite sprite = AssetsManager.GetSprite(iconId);
		return sprite;
	}

	/// <summary>
	/// A non-empty description replaces the generated text. Otherwise the text is a header followed
	/// by gem, hero, booster and item lines. The booster line always reads "1x", however many
	/// booster entries there are.
	/// </summary>
	public string InfoText(ItemsManager itemsManager)
	{
		if (description != "" && description.Length > 0)
			return description;
		
		string text = Localisation.LocString("SHOP_CONTAINS") + "\n";
		int numGems, numHeroes, numBoosters;

		numGems = NumGems();
		if (numGems > 0) text += numGems.ToString() + "x " + Localisation.LocString("Gems") + "\n";

		numHeroes = NumItems(ShopManager.ItemType.Heroes);
		if (numHeroes > 0) {
			// Chooses the plural or singular key by the count of hero entries.
			if (numHeroes > 1) text += numHeroes.ToString() + "x " + Localisation.LocString("HEROES") + "\n";
			else text += numHeroes.ToString() + "x " + Localisation.LocString("HERO") + "\n";
		}

		numBoosters = NumItems(ShopManager.ItemType.GoldBooster);
		if (numBoosters > 0) text += "1x " + Localisation.LocString("LIFETIME_GOLD_BOOSTER") + "\n";

		text += ItemsInfo(itemsManager);

		return text;
	}

	/// <summary>
	/// Counts entries, not values, so after Init each split element counts once.
	/// </summary>
	int NumItems(ShopManager.ItemType itemType)
	{
		int num = 0;
		foreach (ShopItemContents i in contents) {
			if (i.type == itemType)
				num++;
		}
		return num;
	}

	/// <summary>
	/// Groups item entries by the typeString of their resolved ItemData and emits one "Nx type"
	/// line per group. Ids the manager cannot resolve are left out. For example, two entries of one
	/// type and one of another give "2x" and "1x" lines.
	/// </summary>
	string ItemsInfo(ItemsManager itemsManager)
	{
		Dictionary<string, int> items = new Dictionary<string, int>();

		foreach (ShopItemContents i in contents) {
			if (i.type != ShopManager.ItemType.Items)
				continue;

			ItemData item = itemsManager.GetItemDataFromId(i.values[0]);
			if (item == null)
				continue;

			string itemTypeStr = item.typeString;
			if (!items.ContainsKey(itemTypeStr)) {
				items[itemTypeStr] = 1;
			} else {
				int num = items[itemTypeStr];
				num++;
				items[itemTypeStr] = num;
			}
		}

		string str = "";
		foreach (KeyValuePair<string, int> i in items) {
			str += i.Value.ToString() + "x " + i.Key + "\n";
		}

		return str;
	}

	/// <summary>
	/// Any nonzero steamId marks the item as DLC.
	/// </summary>
	public bool IsDLC()
	{
		return steamId != 0;
	}
}

public class OurTransaction
{
	public Prime31.GooglePurchase transaction;
	public BeardyString productId = "";
	public BeardyString transactionId = "";
	public BeardyString receipt = "";
	public BeardyInt transactionState = (int)Prime31.GooglePurchase.PurchaseState.UNKNOWN_STATE;
	public BeardyString signature = "";
	public BeardyString developerPayload = "";
	public BeardyBool testPurchase = false;

	public OurTransaction()
	{
	}

	/// <summary>
	/// An empty orderId marks the purchase as a test and gets a random id, so later code still has
	/// a transactionId to use.
	/// </summary>
	public OurTransaction(Prime31.GooglePurchase newTransaction)
	{
		transaction = newTransaction;
		
		productId = transaction.productId;
		transactionId = transaction.orderId;
		signature = transaction.signature;
		developerPayload = transaction.developerPayload;
		transactionState = (int)transaction.purchaseState;

		if (string.IsNullOrEmpty(transactionId)) {
			testPurchase = true;
			transactionId = RandomHelper.Range(123456789, 987654321).ToString();
		}
		
		receipt = transaction.originalJson;
	}

	/// <summary>
	/// Rebuilt from saved data, so the plugin transaction stays null. testPurchase depends only on
	/// the development flag.
	/// </summary>
	public OurTransaction(SerializableTransaction transaction)
	{
		productId = transaction.productId;
		transactionId = transaction.transactionId;
		receipt = transaction.receipt;
		transactionState = transaction.transactionState;
		signature = transaction.signature;
		developerPayload = transaction.developerPayload;

		if (DataManager.Instance.development)
			testPurchase = true;
	}

	/// <summary>
	/// The Unity product carries no purchase state, so it is recorded as PURCHASED. The signature
	/// and payload stay empty.
	/// </summary>
	public OurTransaction(UnityEngine.Purchasing.Product product)
	{
		productId = product.definition.storeSpecificId;
		transactionId = product.transactionID;
		receipt = product.receipt;
		transactionState = (int) Prime31.GooglePurchase.PurchaseState.PURCHASED;

		if (DataManager.Instance.development)
			testPurchase = true;
	}
}

/// <summary>
/// Holds only plain strings and an int. Round-tripping through it drops testPurchase and the plugin
/// transaction object.
/// </summary>
[System.Serializable]
public class SerializableTransaction
{
	public string productId = "";
	public string transactionId = "";
	public string receipt = "";
	public int transactionState = (int) Prime31.GooglePurchase.PurchaseState.UNKNOWN_STATE;
	public string signature = "";
	public string developerPayload = "";


	public SerializableTransaction()
	{
	}

	public SerializableTransaction(OurTransaction transaction)
	{
		productId = transaction.productId;
		transactionId = transaction.transactionId;
		receipt = transaction.receipt;
		transactionState = transaction.transactionState;
		signature = transaction.signature;
		developerPayload = transaction.developerPayload;
	}
}

public class OurProduct
{
	public Prime31.GoogleSkuInfo product;
	public string title = "";
	public string price = "";
	public string formattedPrice = "";
	public string description = "";
	public BeardyString productId = "";

	public string currencyCode = "UNK";
	public string currencySymbol = " ";
	public BeardyDouble priceAmountMicros = (double)0;

	public OurProduct()
	{
	}

	/// <summary>
	/// price and formattedPrice both take the plugin's price string. currencySymbol stays at its
	/// default.
	/// </summary>
	public OurProduct(Prime31.GoogleSkuInfo newProduct)
	{
		product = newProduct;
		
		title = product.title;
		price = product.price;
		formattedPrice = product.price;
		description = product.description;
		productId = product.productId;
		currencyCode = product.priceCurrencyCode;
		priceAmountMicros = (double)product.priceAmountMicros;
	}

	public OurProduct(UnityEngine.Purchasing.Product unityItem)
	{
		title = unityItem.metadata.localizedTitle;
		productId = unityItem.definition.storeSpecificId;
		description = unityItem.metadata.localizedDescription;
		
		// The "&nbsp;" is removed before splitting so it cannot become part of the symbol. For
		// example, "$0.99" splits into symbol "$" and price "0.99".
		formattedPrice = unityItem.metadata.localizedPriceString.Replace("&nbsp;", "");
		char[] anyOf = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
		// A digit after index 0 means the text before it is a leading currency symbol; otherwise
		// the last digit is used as the divider for a trailing symbol. currencyCode receives the
		// same symbol text, not a currency code.
		int dividerIndex = formattedPrice.IndexOfAny(anyOf);

		if (dividerIndex > 0) {
			currencyCode = currencySymbol = formattedPrice.Substring(0, dividerIndex);
			price = formattedPrice.Substring(dividerIndex);
		} else {
			dividerIndex = formattedPrice.LastIndexOfAny(anyOf);
			if (dividerIndex == 0) {
				dividerIndex = -1;
			} else {
				currencyCode = currencySymbol = formattedPrice.Substring(dividerIndex);
				price = formattedPrice.Substring(0, dividerIndex);
			}
		}

		// Reached when the string has no digits (both searches return -1) or its last digit is at
		// index 0. The price then falls back to the raw localized string, with its "&nbsp;", and
		// the currency fields are reset to their defaults.
		if (dividerIndex <= -1) {
			price = unityItem.metadata.localizedPriceString;
			currencyCode = "UNK";
			currencySymbol = " ";
		}
	}

	/// <summary>
	/// The SKU comes from ShopManager, and prices stay blank because a ShopItem carries no store
	/// price data.
	/// </summary>
	public OurProduct(ShopItem shopItem)
	{
		productId = ShopManager.Instance.CompleteItemSku(shopItem);
		title = shopItem.heading;
		description = shopItem.description;
		price = "";
		formattedPrice = "";
	}
}
