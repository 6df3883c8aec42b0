/*
 * Drives the hero profile screen through Host taps on scene paths and checks the objects behind
 * it: switching heroes and tabs, equipping and upgrading gear, rarity, evolution, potions, the egg
 * and a purchase. Each test starts a fresh game on its own folder and sets up heroes, gear or the
 * bag directly through PlayerData, ItemsManager and HeroesManager before opening the profile from
 * the top bar. A tap's result is asserted: false where the control is expected to refuse. Two
 * tests never open the screen and ask the evolution and slot rules directly.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

public class HeroProfileTests
{
	/// <summary>
	/// Prefix for every control path under the profile; the trailing slash lets a child name be
	/// appended straight on.
	/// </summary>
	const string Profile = "Hero Profile/";

	[Fact]
	public void ProfileSwitchesHeroesAndShowsTheirTabs()
	{
		FreshGame.Start(FreshGame.NewFolder());
		Assert.True(Host.Tap("Top Bar/heroesButton"));
		Host.Wait(2f);
		// The profile is found only after the two-second wait, once the heroes button has had time
		// to open it.
		HeroProfile profile = FreshGame.Find<HeroProfile>("Hero Profile");
		HeroData first = profile.heroData;
		// Cell 1 is the second hero button, so tapping it must change the shown hero away from the
		// first.
		Assert.True(Host.Tap(Profile + "heroButtons/buttonsScroller/Cell 1/icon"));
		Host.Wait(1f);
		Assert.NotEqual(first, profile.heroData);
		Assert.Equal(profile.heroData.heroName, profile.heroNameText.text);

		Assert.True(Host.Tap(Profile + "tabBar/statsTab"));
		Assert.Contains("Intelligence: 26", profile.statsContent.statsText.text);
		Assert.True(Host.Tap(Profile + "tabBar/evolutionTab"));
		// Opening another tab hides the stats content, so one content panel is active at a time.
		Assert.False(profile.statsContent.gameObject.activeSelf);
		Assert.Equal("/ 10", profile.evolutionContent.levelRequiredText.text);
		Assert.True(Host.Tap(Profile + "tabBar/skillsTab"));
		Assert.Equal(profile.heroData.characterData.skills.Count, profile.skillListIcons.Count);
		Assert.True(Host.Tap(Profile + "tabBar/itemsTab"));
		Assert.True(profile.itemsContent.activeSelf);
	}

	// An item in the bag, as loot leaves it.
	static Item Loot(string stub)
	{
		// The stub string is turned into a stub and then an item; AddUnusedItem must accept it, or
		// the test fails here rather than later.
		ItemsManager items = FreshGame.Find<ItemsManager>("ItemsManager");
		Item item = items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Equipment, stub));
		Assert.True(items.AddUnusedItem(item));
		return item;
	}

	static IdleNumber Strength(HeroProfile profile)
	{
		// Full strength of the profile's battle character, given the character itself and a new
		// empty phase list; two calls compare strength before and after an equip.
		return profile.battleCharacter.data.FullStrength(profile.battleCharacter, new System.Collections.Generic.List<StatusEffectPhase>());
	}

	/// <summary>
	/// Each test opens the profile the same way, after whatever setup it made through the managers.
	/// </summary>
	static HeroProfile OpenProfile()
	{
		Assert.True(Host.Tap("Top Bar/heroesButton"));
		Host.Wait(2f);
		return FreshGame.Find<HeroProfile>("Hero Profile");
	}

	[Fact]
	public void EquipATwoHanderTakesBothHandsAndUnequipGivesThemBack()
	{
		FreshGame.Start(FreshGame.NewFolder());
		// The great sword is put in the bag before the profile opens, so it is the only bag item
		// when the Weapon slot's list is built.
		Item great = Loot("Sword_Great,Epic,5,0");
		HeroProfile profile = OpenProfile();
		// Slot 0 is the right hand and slot 1 the off-hand; the starting hero holds a sword and a
		// shield there.
		Item sword = profile.equippedItems[0];
		Item shield = profile.equippedItems[1];
		IdleNumber strength = Strength(profile);

		Assert.True(Host.Tap(Profile + "slots/WeaponSlot"));
		// The Weapon slot's list holds just the great sword, so its cell is Item00 below.
		Assert.Equal(new[] { great }, profile.filteredItems);
		Assert.True(Host.Tap(Profile + "itemsListScroller/Cell 0/Item00"));
		// The comparison panel pairs the equipped item (current) with the tapped one (next) before
		// equipping.
		Assert.Equal(sword, profile.itemComparison.current.item);
		Assert.Equal(great, profile.itemComparison.next.item);
		Assert.True(Host.Tap(Profile + "itemComparison/next/equipPanel/equip"));
		Host.Wait(0.5f);
		Assert.Equal(great, profile.equippedItems[0]);
		// A two-hander fills both hand slots with the same item.
		Assert.Equal(great, profile.equippedItems[1]);
		Assert.Contains(sword, profile.filteredItems);
		// The shield goes to the bag, not into the Weapon slot's list.
		Assert.DoesNotContain(shield, profile.filteredItems);
		ItemsManager items = FreshGame.Find<ItemsManager>("ItemsManager");
		Assert.Contains(shield, items.unusedItems);
		Assert.True(Strength(profile) > strength);
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		// Player data agrees with the screen: the hero's saved items also hold the two-hander at
		// index 1.
		Assert.Equal(great.data, player.GetHeroItems(profile.heroData.id, items)[1].data);

		// The old sword back in the right hand: the two-hander leaves both, the off-hand stays empty.
		Assert.True(Host.Tap(Profile + "itemsListScroller/Cell 0/Item0" + profile.filteredItems.IndexOf(sword)));
		Assert.True(Host.Tap(Profile + "itemComparison/next/equipPanel/equip"));
		Host.Wait(0.5f);
		Assert.Equal(sword, profile.equippedItems[0]);
		Assert.Null(profile.equippedItems[1]);
		// The great sword is back once, in the list and in the bag.
		Assert.Single(profile.filteredItems, i => i == great);
		Assert.Single(items.unusedItems, i => i == great);
	}

	// The starting sword, upgraded, is kept after a restart.
	[Fact]
	public void UpgradeAnItemWithGoldUntilTheGoldRunsShort()
	{
		string folder = FreshGame.NewFolder();
		FreshGame.Start(folder);
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		// The equipment upgrade is taken from the upgrades screen before the profile opens.
		Assert.True(Host.Tap("Upgrades/list/container/equipupgrade"));
		HeroProfile profile = OpenProfile();
		Item sword = profile.equippedItems[0];
		// Cost and gold are read before the tap so the spent gold can be checked exactly as gold
		// minus cost.
		IdleNumber cost = sword.UpgradeCost();
		IdleNumber gold = player.GetGold();
		IdleNumber damage = sword.damage;
		Assert.True(Host.Tap(Profile + "slots/WeaponSlot"));
		Assert.True(Host.Tap(Profile + "itemComparison/current/upgradeItem"));
		Assert.Equal(2, (int)sword.level);
		Assert.True(sword.damage > damage);
		Assert.Equal(gold - cost, player.GetGold());

		// Gold is set to one below the next upgrade's cost, so the upgrade tap below must be
		// refused and the level stay at 2.
		player.SetGold(sword.UpgradeCost() - 1);
		// Closing the items tab and tapping the slot again shows the comparison after the gold
		// change.
		Assert.True(Host.Tap(Profile + "tabBar/itemsClose"));
		Assert.True(Host.Tap(Profile + "slots/WeaponSlot"));
		Assert.False(Host.Tap(Profile + "itemComparison/current/upgradeItem"));
		Assert.Equal(2, (int)sword.level);

		damage = sword.damage;
		// Starting again on the same folder reloads the save, so the level and damage checked
		// after it come from disk.
		FreshGame.Start(folder);
		sword = OpenProfile().equippedItems[0];
		Assert.Equal(2, (int)sword.level);
		Assert.True((IdleNumber)sword.damage == damage);
	}

	[Fact]
	public void FragmentsRaiseTheHeroRarity()
	{
		FreshGame.Start(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		Assert.True(Host.Tap("Upgrades/list/container/rarity"));
		HeroProfile profile = OpenProfile();
		string id = profile.heroData.id;
		// With no fragments the rarity button refuses.
		Assert.False(Host.Tap(Profile + "rarityNextButton"));
		// 90 fragments go in; after the step up 10 are left, so the rise to Epic took 80.
		player.SetHeroFragments(id, 90);
		Assert.True(Host.Tap(Profile + "heroButtons/buttonsScroller/Cell 1/icon"));
		// The profile moves to Cell 1 and back to this hero, whose cell is its index in the
		// level-sorted list, so the hero is shown again after the fragments were set.
		Assert.True(Host.Tap(Profile + "heroButtons/buttonsScroller/Cell " + FreshGame.Find<HeroProfileButtons>("Hero Profile/heroButtons").heroesManager.ListSortedByLevel().FindIndex(h => h.id == id) + "/icon"));
		Assert.True(Host.Tap(Profile + "rarityNextButton"));
		Assert.Equal(ItemsManager.Rarity.Epic, player.HeroRarity(id));
		Assert.Equal(10, (int)player.Hero(id).fragments);
	}

	// Sir Knight at level 10 in full gear with 50 gems: the profile offers Evolve Now (level and gear), the rule also
	// asks for 10 stars.
	[Fact]
	public void EvolveIsRefusedWithoutStarsKeepingTheGemsThenEvolvesForGems()
	{
		FreshGame.Start(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		ItemsManager items = FreshGame.Find<ItemsManager>("ItemsManager");
		const string id = "C024_KnightErrant_SirKnight";
		MelneroPlayerHeroData hero = player.Hero(id);
		hero.level = 10;
		player.SetHeroData(hero);
		List<Item> gear = player.GetHeroItems(id, items);
		// Empty slots come back as nulls; they are dropped so the list holds only items before the
		// three pieces are added.
		gear.RemoveAll(i => i == null);
		foreach (string piece in new[] { "Chest_Leather", "Legs_Leather", "Ring_Copper" })
			gear.Add(items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Equipment, piece)));
		player.SetHeroItems(id, gear);
		player.AddGems(50);
		// Five stars are fewer than the ten the rule asks for.
		player.SetStars(5);
		HeroProfile profile = OpenProfile();

		Assert.True(Host.Tap(Profile + "tabBar/evolutionTab"));
		Assert.True(Host.Tap(Profile + "evolutionContent/evolveNowButton"));
		// Evolution stays at 1 and the 50 gems are untouched, so the refusal takes nothing.
		Assert.Equal(1, player.HeroEvolution(id));
		Assert.Equal(50, (int)player.GetGems());

		player.SetStars(10);
		Assert.True(Host.Tap(Profile + "tabBar/evolutionTab"));
		Assert.True(Host.Tap(Profile + "evolutionContent/evolveNowButton"));
		// With ten stars the evolve goes through and takes all 50 gems and all 10 stars.
		Assert.Equal(2, player.HeroEvolution(id));
		Assert.Equal(0, (int)player.GetGems());
		Assert.Equal(0, (int)player.GetStars());
	}

	[Fact]
	public void AnXPPotionStartsFromTheProfileAndRunsOut()
	{
		FreshGame.Start(FreshGame.NewFolder());
		ItemsManager items = FreshGame.Find<ItemsManager>("ItemsManager");
		Assert.True(items.AddUnusedItem(items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Consumable, "Potion_XP_Small,2"))));
		Assert.True(items.AddUnusedItem(items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Consumable, "Potion_Damage_Small,1"))));
		HeroProfile profile = OpenProfile();
		Assert.True(Host.Tap(Profile + "potionButtons/XPPotion"));
		Assert.True(Host.Tap(Profile + "potionPopup/potionPanel/Small"));
		// List.Find gives null when no XP potion runs, which the next assertion catches.
		CharacterPotion potion = profile.battleCharacter.GetPotions().Find(p => p.type == ItemsManager.PotionType.XP);
		Assert.NotNull(potion);
		// Two small XP potions were added; starting one leaves one, and while it runs the XP
		// button refuses.
		Assert.Equal(1, items.NumPotionsOfType(ItemsManager.PotionType.XP));
		Assert.False(Host.Tap(Profile + "potionButtons/XPPotion"));

		// The XP slot rebuilds as its potion runs out, and closes the damage potions' selector.
		Assert.True(Host.Tap(Profile + "potionButtons/DamagePotion"));
		// The wait is long enough that no XP potion with lifetime left remains, as the next
		// assertion checks.
		Host.Wait(3601f);
		Assert.DoesNotContain(profile.battleCharacter.GetPotions(), p => p.type == ItemsManager.PotionType.XP && p.lifetime > 0);
		Assert.False(profile.potionPopup.container.activeSelf);
		Assert.True(Host.Tap(Profile + "potionButtons/XPPotion"));
	}

	// On a device whose month names aren't English, a started potion keeps its start time.
	[Fact]
	public void OnAJapaneseDeviceAStartedPotionRuns()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// The device culture is swapped for the whole start so every date the game writes and
		// reads uses it.
		CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
		try
		{
			FreshGame.Start(FreshGame.NewFolder());
			ItemsManager items = FreshGame.Find<ItemsManager>("ItemsManager");
			Assert.True(items.AddUnusedItem(items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Consumable, "Potion_XP_Small,1"))));
			HeroProfile profile = OpenProfile();
			Assert.True(Host.Tap(Profile + "potionButtons/XPPotion"));
			Assert.True(Host.Tap(Profile + "potionPopup/potionPanel/Small"));
			Assert.Contains(profile.battleCharacter.GetPotions(), p => p.type == ItemsManager.PotionType.XP);
		}
		finally
		{
			// Restored in finally, so a failed assertion does not leave the thread on the Japanese
			// culture for later tests.
			CultureInfo.CurrentCulture = culture;
		}
	}

	// The egg hatches into Twitch, who lacks one fragment of the 20 he needs.
	[Fact]
	public void FeedingTheEggGivesTwitchAFragmentAndHatchesHim()
	{
		FreshGame.Start(FreshGame.NewFolder());
		ItemsManager items = FreshGame.Find<ItemsManager>("ItemsManager");
		HeroesManager heroes = FreshGame.Find<HeroesManager>("HeroesManager");
		Assert.True(items.AddUnusedItem(items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Consumable, "Carrot,2"))));
		heroes.AddHeroFragment("C004_GoblinWarrior_Twitch", 19);
		HeroProfile profile = OpenProfile();
		// The egg's cell is its index in the level-sorted hero list.
		Assert.True(Host.Tap(Profile + "heroButtons/buttonsScroller/Cell " + heroes.ListSortedByLevel().FindIndex(h => h.id == "E001_Egg") + "/icon"));
		Host.Wait(1f);
		Assert.True(profile.IsHatchable());

		Assert.True(Host.Tap(Profile + "potionButtons/feed"));
		// Feeding takes one of the two carrots and brings Twitch from 19 fragments to 20.
		Assert.Equal(1, items.NumPotionsOfType(ItemsManager.PotionType.Carrot));
		Assert.Equal(20, (int)heroes.HeroFromId("C004_GoblinWarrior_Twitch").fragmentCount);
		Assert.False(heroes.HeroFromId("C004_GoblinWarrior_Twitch").unlocked);
		// Twitch is still locked right after feeding; the unlock and the switch to him come after
		// the wait.
		Host.Wait(8f);
		Assert.True(heroes.HeroFromId("C004_GoblinWarrior_Twitch").unlocked);
		Assert.Equal("C004_GoblinWarrior_Twitch", profile.heroData.id);
	}

	[Fact]
	public void BuyingALockedHeroGoesToTheStoreWhichRefusesItUnpaid()
	{
		FreshGame.Start(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		HeroesManager heroes = FreshGame.Find<HeroesManager>("HeroesManager");
		HeroProfile profile = OpenProfile();
		Assert.True(Host.Tap(Profile + "heroButtons/buttonsScroller/Cell " + heroes.ListSortedByLevel().FindIndex(h => h.id == "C002_Archer_Sylva") + "/icon"));
		Assert.Equal("$1.99", profile.buyCostText.text);
		// The buy button goes to the store, which refuses the purchase; the panel shows the
		// failure and the hero stays locked.
		Assert.True(Host.Tap(Profile + "buyButton"));
		Host.Wait(1f);
		Assert.True(profile.purchasePanel.activeSelf);
		Assert.Equal("Purchase failed", profile.purchaseHeading.text);
		Assert.False(player.HeroUnlocked("C002_Archer_Sylva"));
	}

	// From evolution 2 the rule asks for Rare gear in every slot: one Rare piece among Uncommon ones is not enough.
	[Fact]
	public void EvolvingNeedsEveryPieceOfGearAtTheRequiredRarity()
	{
		FreshGame.Start(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		ItemsManager items = FreshGame.Find<ItemsManager>("ItemsManager");
		const string id = "C024_KnightErrant_SirKnight";
		MelneroPlayerHeroData hero = player.Hero(id);
		hero.level = 25;
		hero.evolution = 2;
		player.SetHeroData(hero);
		player.SetStars(50);
		// The gear is built from scratch, six pieces with one Uncommon shield among Rare ones.
		List<Item> gear = new List<Item>();
		foreach (string piece in new[] { "Sword_Iron,Rare", "Shield_Wood,Uncommon", "Helm_Leather,Rare", "Chest_Leather,Rare", "Legs_Leather,Rare", "Ring_Copper,Rare" })
			gear.Add(items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Equipment, piece)));
		player.SetHeroItems(id, gear);
		Assert.False(player.CanEvolveHero(id));

		// Replacing only the shield with an Epic one lets the hero evolve, so a rarity above the
		// required one also passes.
		gear[1] = items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Equipment, "Shield_Wood,Epic"));
		player.SetHeroItems(id, gear);
		Assert.True(player.CanEvolveHero(id));
	}

	// Sir Knight wields Sword or Sword2 and holds a Shield.
	[Fact]
	public void SlotsTakeTheItemsTheirRulesAllow()
	{
		FreshGame.Start(FreshGame.NewFolder());
		ItemsManager items = FreshGame.Find<ItemsManager>("ItemsManager");
		string[] weapons = { "Sword", "Sword2" }, offhands = { "Shield" };
		// Each check makes a fresh item from a stub and asks whether the slot takes it, given this
		// hero's weapon and off-hand lists.
		System.Func<string, string, bool> fits = (piece, slot) => Inventory.ItemCanBeEquippedInSlot(
			items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Equipment, piece)), slot, weapons, offhands);
		Assert.True(fits("Sword_Iron", "Weapon"));
		Assert.False(fits("Sword_Iron", "OH"));
		Assert.True(fits("Shield_Wood", "OH"));
		Assert.False(fits("Shield_Wood", "Weapon"));
		Assert.True(fits("Sword_Great", "Weapon"));
		// The great sword fits the off-hand too, as a two-hander that takes both hands.
		Assert.True(fits("Sword_Great", "OH"));
		// A staff is not among the hero's weapons, so the Weapon slot refuses it.
		Assert.False(fits("Staff_Oak", "Weapon"));
		Assert.True(fits("Helm_Leather", "Head"));
		Assert.False(fits("Helm_Leather", "Chest"));
		Assert.True(fits("Ring_Copper", "Trinket"));
	}
}
