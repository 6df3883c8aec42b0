/*
 * Drives the relics screen on a fresh game with taps and held buttons, then reads counts and
 * multipliers back from RelicsManager. The first test activates relics with gems, allocates and
 * frees them on the gold row, and buys an item. The second test activates by reset and checks that
 * the relics are available afterwards and the gold is gone.
 */
using UnityEngine;
using Xunit;

public class RelicsTests
{
	[Fact]
	public void RelicsActivateAllocateToAMultiplierAndBuyAnItem()
	{
		FreshGame.Start(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		RelicsManager relics = FreshGame.Find<RelicsManager>("RelicsManager");
		player.UnlockFeature("Relics");
		player.AddInactiveRelics(5);
		Assert.True(Host.Tap("Top Bar/achievementsButton"));
		Assert.True(Host.Tap("Top Bar/backButton"));
		Assert.True(Host.Tap("Main Menu/menuButtons/relicsButton"));

		// The first activation with gems is free.
		Assert.True(Host.Tap("Relics/activateGemsButton"));
		Assert.Equal(0, relics.GetInactiveRelics());
		Assert.Equal(5, relics.GetAvailableRelics());

		// Holding plus for 0.3 s allocates two relics. Available goes from 5 to 3, and two relics
		// at +10% each give a gold multiplier of 1.2.
		HoldButton plus = GameObject.Find("Relics/Gold/plus").GetComponent<HoldButton>();
		plus.OnPointerDown();
		Host.Wait(0.3f);
		plus.OnPointerUp();
		Assert.Equal(3, relics.GetAvailableRelics());
		float gold = relics.ActiveMultiplier(RelicsManager.RelicEffect.Gold);
		// +10% a relic allocated.
		Assert.Equal(1.2f, gold, 3);

		HoldButton minus = GameObject.Find("Relics/Gold/minus").GetComponent<HoldButton>();
		// A single press and release frees one relic, taking available from 3 back to 4, so the
		// multiplier falls below the 1.2 read above.
		minus.OnPointerDown();
		minus.OnPointerUp();
		Assert.Equal(4, relics.GetAvailableRelics());
		Assert.True(relics.ActiveMultiplier(RelicsManager.RelicEffect.Gold) < gold);

		// Buying the first item costs one relic, taking available from 4 down to 3.
		Assert.True(Host.Tap("Relics/itemsList/container/Relic Item(Clone)"));
		Assert.Contains(relics.GetRelicItems(), r => r.activated);
		Assert.Equal(3, relics.GetAvailableRelics());
		// The first item, more skill damage, is bought: +10%.
		Assert.Equal(1.1f, relics.ActiveMultiplier(RelicsManager.RelicEffect.SkillBoost), 3);
	}

	[Fact]
	public void ActivatingRelicsByResetStartsTheGameOverWithThemActive()
	{
		FreshGame.Start(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		RelicsManager relics = FreshGame.Find<RelicsManager>("RelicsManager");
		player.UnlockFeature("Relics");
		player.AddInactiveRelics(3);
		player.AddGold(500);
		Assert.True(Host.Tap("Top Bar/achievementsButton"));
		Assert.True(Host.Tap("Top Bar/backButton"));
		Assert.True(Host.Tap("Main Menu/menuButtons/relicsButton"));
		Assert.True(Host.Tap("Relics/activateResetButton"));
		Assert.True(Host.Tap("Relics/resetConfirm"));
		// The wait gives the reset time to finish before the counts are read. All 3 relics are
		// then available, and the 500 gold added above is gone.
		Host.Wait(2f);
		Assert.Equal(0, relics.GetInactiveRelics());
		Assert.Equal(3, relics.GetAvailableRelics());
		Assert.Equal(0, (int)player.GetGold());
	}
}
