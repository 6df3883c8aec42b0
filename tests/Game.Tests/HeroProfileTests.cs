using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class HeroProfileTests
{
	const string Profile = "Hero Profile/";

	[Fact]
	public void ProfileSwitchesHeroesAndShowsTheirTabs()
	{
		HostGame.Start();
		Assert.True(Host.Tap("Top Bar/heroesButton"));
		Host.Wait(2f);
		HeroProfile profile = HostGame.Get<HeroProfile>("Hero Profile");
		HeroData first = profile.heroData;
		Assert.True(Host.Tap(Profile + "heroButtons/buttonsScroller/Cell 1/icon"));
		Host.Wait(1f);
		Assert.NotEqual(first, profile.heroData);
		Assert.Equal(profile.heroData.heroName, profile.heroNameText.text);

		Assert.True(Host.Tap(Profile + "tabs/statsTab"));
		Assert.Contains("Stat intelligence: 14", profile.statsContent.statsText.text);
		Assert.True(Host.Tap(Profile + "tabs/evolutionTab"));
		Assert.False(profile.statsContent.gameObject.activeSelf);
		Assert.Equal("/ 10", profile.evolutionContent.levelRequiredText.text);
		Assert.True(Host.Tap(Profile + "tabs/skillsTab"));
		Assert.Equal(profile.heroData.characterData.skills.Count, profile.skillListIcons.Count);
		Assert.True(Host.Tap(Profile + "tabs/itemsTab"));
		Assert.True(profile.itemsContent.activeSelf);
	}

	// An item in the bag, as loot leaves it.
	static Item Loot(string stub)
	{
		ItemsManager items = HostGame.Get<ItemsManager>("ItemsManager");
		Item item = items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Equipment, stub));
		Assert.True(items.AddUnusedItem(item));
		return item;
	}

	static IdleNumber Strength(HeroProfile profile)
	{
		return profile.battleCharacter.data.FullStrength(profile.battleCharacter, new System.Collections.Generic.List<StatusEffectPhase>());
	}

	static HeroProfile OpenProfile()
	{
		Assert.True(Host.Tap("Top Bar/heroesButton"));
		Host.Wait(2f);
		return HostGame.Get<HeroProfile>("Hero Profile");
	}

	[Fact]
	public void EquipATwoHanderTakesBothHandsAndUnequipGivesThemBack()
	{
		HostGame.Start();
		Item great = Loot("Sword_Great,Epic,5,0");
		HeroProfile profile = OpenProfile();
		Item sword = profile.equippedItems[0];
		Item shield = profile.equippedItems[1];
		IdleNumber strength = Strength(profile);

		Assert.True(Host.Tap(Profile + "slots/Weapon"));
		Assert.Equal(new[] { great }, profile.filteredItems);
		Assert.True(Host.Tap(Profile + "itemsListScroller/Cell 0/Item00"));
		Assert.Equal(sword, profile.itemComparison.current.item);
		Assert.Equal(great, profile.itemComparison.next.item);
		Assert.True(Host.Tap(Profile + "itemComparison/next/equipButtonContainer/equipButton"));
		Host.Wait(0.5f);
		Assert.Equal(great, profile.equippedItems[0]);
		Assert.Equal(great, profile.equippedItems[1]);
		Assert.Contains(sword, profile.filteredItems);
		Assert.Contains(shield, profile.filteredItems);
		Assert.True(Strength(profile) > strength);
		PlayerData player = HostGame.Get<PlayerData>("PlayerData");
		Assert.Equal(great.data, player.GetHeroItems(profile.heroData.id, HostGame.Get<ItemsManager>("ItemsManager"))[1].data);

		// The old sword back in the right hand: the two-hander leaves both, the off-hand stays empty.
		Assert.True(Host.Tap(Profile + "itemsListScroller/Cell 0/Item0" + profile.filteredItems.IndexOf(sword)));
		Assert.True(Host.Tap(Profile + "itemComparison/next/equipButtonContainer/equipButton"));
		Host.Wait(0.5f);
		Assert.Equal(sword, profile.equippedItems[0]);
		Assert.Null(profile.equippedItems[1]);
		Assert.Contains(great, profile.filteredItems);
	}

	[Fact]
	public void UpgradeAnItemWithGoldUntilTheGoldRunsShort()
	{
		HostGame.Start();
		PlayerData player = HostGame.Get<PlayerData>("PlayerData");
		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		Assert.True(Host.Tap("Upgrades/list/container/equipupgrade"));
		HeroProfile profile = OpenProfile();
		Item sword = profile.equippedItems[0];
		IdleNumber cost = sword.UpgradeCost();
		IdleNumber gold = player.GetGold();
		IdleNumber damage = sword.damage;
		Assert.True(Host.Tap(Profile + "slots/Weapon"));
		Assert.True(Host.Tap(Profile + "itemComparison/current/upgradeButton"));
		Assert.Equal(2, (int)sword.level);
		Assert.True(sword.damage > damage);
		Assert.Equal(gold - cost, player.GetGold());

		player.SetGold(sword.UpgradeCost() - 1);
		Assert.True(Host.Tap(Profile + "tabs/itemsClose"));
		Assert.True(Host.Tap(Profile + "slots/Weapon"));
		Assert.False(Host.Tap(Profile + "itemComparison/current/upgradeButton"));
		Assert.Equal(2, (int)sword.level);
	}

	[Fact]
	public void FragmentsRaiseTheHeroRarity()
	{
		HostGame.Start();
		PlayerData player = HostGame.Get<PlayerData>("PlayerData");
		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		Assert.True(Host.Tap("Upgrades/list/container/rarity"));
		HeroProfile profile = OpenProfile();
		string id = profile.heroData.id;
		Assert.False(Host.Tap(Profile + "rarityNextButton"));
		player.SetHeroFragments(id, 90);
		Assert.True(Host.Tap(Profile + "heroButtons/buttonsScroller/Cell 1/icon"));
		Assert.True(Host.Tap(Profile + "heroButtons/buttonsScroller/Cell " + HostGame.Get<HeroProfileButtons>("Hero Profile/heroButtons").heroesManager.ListSortedByLevel().FindIndex(h => h.id == id) + "/icon"));
		Assert.True(Host.Tap(Profile + "rarityNextButton"));
		Assert.Equal(ItemsManager.Rarity.Epic, player.HeroRarity(id));
		Assert.Equal(10, (int)player.Hero(id).fragments);
	}

	// Sir Knight at level 10 in full gear with 50 gems: the profile offers Evolve Now (level and gear), the rule also
	// asks for 10 stars.
	[Fact]
	public void EvolveIsRefusedWithoutStarsKeepingTheGemsThenEvolvesForGems()
	{
		HostGame.Start();
		PlayerData player = HostGame.Get<PlayerData>("PlayerData");
		ItemsManager items = HostGame.Get<ItemsManager>("ItemsManager");
		const string id = "C024_KnightErrant_SirKnight";
		MelneroPlayerHeroData hero = player.Hero(id);
		hero.level = 10;
		player.SetHeroData(hero);
		List<Item> gear = player.GetHeroItems(id, items);
		gear.RemoveAll(i => i == null);
		foreach (string piece in new[] { "Chest_Leather", "Legs_Leather", "Ring_Copper" })
			gear.Add(items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Equipment, piece)));
		player.SetHeroItems(id, gear);
		player.AddGems(50);
		player.SetStars(5);
		HeroProfile profile = OpenProfile();

		Assert.True(Host.Tap(Profile + "tabs/evolutionTab"));
		Assert.True(Host.Tap(Profile + "evolutionContent/evolveNowButton"));
		Assert.Equal(1, player.HeroEvolution(id));
		Assert.Equal(50, (int)player.GetGems());

		player.SetStars(10);
		Assert.True(Host.Tap(Profile + "tabs/evolutionTab"));
		Assert.True(Host.Tap(Profile + "evolutionContent/evolveNowButton"));
		Assert.Equal(2, player.HeroEvolution(id));
		Assert.Equal(0, (int)player.GetGems());
		Assert.Equal(0, (int)player.GetStars());
	}

	[Fact]
	public void AnXPPotionStartsFromTheProfileAndRunsOut()
	{
		HostGame.Start();
		ItemsManager items = HostGame.Get<ItemsManager>("ItemsManager");
		Assert.True(items.AddUnusedItem(items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Consumable, "Potion_XP_Small,2"))));
		HeroProfile profile = OpenProfile();
		Assert.True(Host.Tap(Profile + "potionButtons/XPPotion"));
		Assert.True(Host.Tap(Profile + "potionPopup/container/Small"));
		CharacterPotion potion = profile.battleCharacter.GetPotions().Find(p => p.type == ItemsManager.PotionType.XP);
		Assert.NotNull(potion);
		Assert.Equal(1, items.NumPotionsOfType(ItemsManager.PotionType.XP));
		Assert.False(Host.Tap(Profile + "potionButtons/XPPotion"));

		Host.Wait(3601f);
		Assert.DoesNotContain(profile.battleCharacter.GetPotions(), p => p.type == ItemsManager.PotionType.XP && p.lifetime > 0);
		Assert.True(Host.Tap(Profile + "potionButtons/XPPotion"));
	}

	// The egg hatches into Twitch, who lacks one fragment of the 20 he needs.
	[Fact]
	public void FeedingTheEggGivesTwitchAFragmentAndHatchesHim()
	{
		HostGame.Start();
		ItemsManager items = HostGame.Get<ItemsManager>("ItemsManager");
		HeroesManager heroes = HostGame.Get<HeroesManager>("HeroesManager");
		Assert.True(items.AddUnusedItem(items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Consumable, "Carrot,2"))));
		heroes.AddHeroFragment("C004_GoblinWarrior_Twitch", 19);
		HeroProfile profile = OpenProfile();
		Assert.True(Host.Tap(Profile + "heroButtons/buttonsScroller/Cell " + heroes.ListSortedByLevel().FindIndex(h => h.id == "E001_Egg") + "/icon"));
		Host.Wait(1f);
		Assert.True(profile.IsHatchable());

		Assert.True(Host.Tap(Profile + "potionButtons/feed"));
		Assert.Equal(1, items.NumPotionsOfType(ItemsManager.PotionType.Carrot));
		Assert.Equal(20, (int)heroes.HeroFromId("C004_GoblinWarrior_Twitch").fragmentCount);
		Assert.False(heroes.HeroFromId("C004_GoblinWarrior_Twitch").unlocked);
		Host.Wait(8f);
		Assert.True(heroes.HeroFromId("C004_GoblinWarrior_Twitch").unlocked);
		Assert.Equal("C004_GoblinWarrior_Twitch", profile.heroData.id);
	}
}
