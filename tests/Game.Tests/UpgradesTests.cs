/*
 * Buys upgrades on the unlocks screen and checks the costs, the features they enable and the gold
 * multiplier, then lets a timed gold boost run out. The second test checks that the boost's state
 * is shared between the offline and online saves.
 */
using UnityEngine;
using Xunit;

public class UpgradesTests
{
	[Fact]
	public void UpgradesActivateForTheirCostAndATimedOneExpires()
	{
		FreshGame.Start(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		UpgradesManager upgrades = FreshGame.Find<UpgradesManager>("UpgradesManager");
		player.AddGems(60);
		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		Assert.False(Host.Tap("Upgrades/list/container/merchant"));

		// Buying equipupgrade leaves 80 gold, enables its feature and removes its entry from the
		// list.
		Assert.True(Host.Tap("Upgrades/list/container/equipupgrade"));
		Assert.Equal(80, (int)player.GetGold());
		Assert.True(player.FeatureAvailable("EquipUpgrade"));
		Assert.Null(GameObject.Find("Upgrades/list/container/equipupgrade"));

		Assert.True(Host.Tap("Upgrades/list/container/goldboost"));
		Assert.Equal(10, (int)player.GetGems());
		Assert.Equal(2f, upgrades.GoldMultiplier());
		// While the boost is active, goldboost cannot be bought again.
		Assert.False(Host.Tap("Upgrades/list/container/goldboost"));

		// Just over 24 hours later the boost has expired. After the screen is reopened, the list
		// offers goldboost again.
		Host.Wait(24 * 3600 + 60);
		Assert.True(Host.Tap("Top Bar/backButton"));
		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		Assert.NotNull(GameObject.Find("Upgrades/list/container/goldboost"));
	}

	// A boost is shared by both saves: a battle on the online save keeps it, and its expiry there locks it in the offline save.
	[Fact]
	public void ASharedBoostLastsThroughAnOnlineBattleAndExpiresThere()
	{
		FreshGame.Start(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		UpgradesManager upgrades = FreshGame.Find<UpgradesManager>("UpgradesManager");
		player.AddGems(60);
		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		Assert.True(Host.Tap("Upgrades/list/container/goldboost"));
		// The boost bought on the offline save still gives 2x after switching to the online save
		// and starting a battle.
		player.SetDataModeAndDontReload(PlayerData.DataMode.Online);
		upgrades.BeginBattle(new Snapshot());
		Assert.Equal(2f, upgrades.GoldMultiplier());
		// Advancing a little past 24 hours expires the boost on the online save. After switching
		// back, the offline save no longer has goldboost unlocked.
		upgrades.UpdateMultipliers(24 * 3600 + 60);
		Assert.Equal(1f, upgrades.GoldMultiplier());
		player.RestoreDataModeAndDontReload();
		Assert.False(player.GetUnlockedGeneric("goldboost"));
	}
}
