/*
 * Saves and reloads the game through DataManager, with one folder per test, so starting again on
 * the same folder reloads what was saved. The checks cover a new player's save, switching to
 * online data and back, and values read from the data sheets and constants.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The game started from the host's scene, each test in its own data folder.
public class DataSaveTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets its own folder, and both
	/// starts within one test share it.
	/// </summary>
	readonly string folder = FreshGame.NewFolder();

	DataManager StartGame()
	{
		FreshGame.Start(folder);
		return DataManager.Instance;
	}

	static Item AddSword(DataManager data)
	{
		// The stub string carries the id, rarity and level that HasSword matches.
		Item sword = data.items.GenerateItemWithStub(data.items.ItemStubFromString("Equipment,Sword_Iron,Rare,3,1"));
		data.items.AddUnusedItem(sword);
		return sword;
	}

	static bool HasSword(DataManager data)
	{
		return data.items.unusedItems.Exists(item => item.data.itemId == "Sword_Iron" && item.rarity == ItemsManager.Rarity.Rare && item.level == 3);
	}

	[Fact]
	public void NewPlayersSaveIsSavedAndLoadedBack()
	{
		DataManager data = StartGame();
		PlayerData player = data.playerData;
		List<string> heroes = player.GetHeroIds();
		Assert.Contains("C024_KnightErrant_SirKnight", heroes);
		player.AddGold(250);
		player.AddGems(7);
		player.UnlockHero("C004_GoblinWarrior_Twitch");
		AddSword(data);
		// Save must run before the restart, because StartGame rebuilds everything from the folder.
		data.Save();

		data = StartGame();
		player = data.playerData;
		// The 350 is the 250 added on top of a new player's 100 gold.
		Assert.Equal(350, (int)player.GetGold());
		Assert.Equal(7, (int)player.GetGems());
		Assert.Equal(heroes, player.GetHeroIds());
		Assert.True(player.HeroUnlocked("C004_GoblinWarrior_Twitch"));
		Assert.True(HasSword(data));
	}

	[Fact]
	public void OnlineAndBackRestoresTheOfflineData()
	{
		DataManager data = StartGame();
		PlayerData player = data.playerData;
		player.AddGold(250);
		AddSword(data);

		// The online data starts out as a new player's: 100 gold and no sword.
		player.SetDataModeAndReload(PlayerData.DataMode.Online);
		Assert.Equal(100, (int)player.GetGold());
		Assert.False(HasSword(data));
		player.AddGold(5);

		// Going back restores the offline gold and sword. The 5 gold added online stays in the
		// online save: 100 + 5 = 105.
		player.RestoreDataModeAndReload();
		Assert.Equal(PlayerData.DataMode.Offline, player.GetDataMode());
		Assert.Equal(350, (int)player.GetGold());
		Assert.True(HasSword(data));
		Assert.Equal(105, (int)PlayerData.GetGold(player.GetSaveData(PlayerData.DataMode.Online)));
	}

	[Fact]
	public void ConstantsAndSheetsLoadAsWritten()
	{
		DataManager data = StartGame();
		// Each constant table holds values of the type its sheet declares, and localised strings
		// and sheet rows load along with them.
		Assert.Equal(20, DataManager.IntConstants["C_InitialInventorySlots"]);
		Assert.Equal(1.1f, DataManager.FloatConstants["C_XpPerEnemyScaling"]);
		Assert.Equal("4:00", DataManager.StringConstants["C_EliteUnlockTime"]);
		Assert.True(DataManager.BoolConstants["C_StartWithFreeChest"]);
		Assert.Equal("Sir Knight", Localisation.LocString("HERO_NAME_C024_KnightErrant_SirKnight"));

		HeroData knight = data.heroes.HeroFromId("C024_KnightErrant_SirKnight");
		Assert.Equal(10, (int)knight.fragmentsRequired);
		Assert.True(knight.Unlocked());
		Assert.Equal("Orc", (string)data.enemies.GetEnemyWithId("orc_warlord").characterData.category);
		Assert.Equal(10f, (float)data.items.GetItemDataFromId("Sword_Iron").damage);
		Assert.Equal(ItemsManager.PotionType.XP, data.items.GetItemDataFromId("Potion_XP_Large").potionType);
		Assert.Equal("4:00", data.missions.InstancedMissionFromId("Trial1").openTimes[0]);
		Assert.Equal(RelicsManager.RelicEffect.Hero, data.relics.RelicItemFromId("relic_sylva").effect);
		Assert.Same(data.upgrades.UpgradeFromId("relics"), data.upgrades.UpgradeFromId("elite").prerequisite);
		Assert.Equal(5, (int)data.events.GetEvents("Daily").Find(e => e.id == "Login").reward);
		Assert.Equal("C004_GoblinWarrior_Twitch", data.onlineClient.CurrentSeason().freeHeroId);
	}
}
