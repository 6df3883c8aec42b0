using UnityEngine;
using Xunit;

public class RelicsTests
{
	[Fact]
	public void RelicsActivateAllocateToAMultiplierAndBuyAnItem()
	{
		HostGame.Start();
		PlayerData player = HostGame.Get<PlayerData>("PlayerData");
		RelicsManager relics = HostGame.Get<RelicsManager>("RelicsManager");
		player.UnlockFeature("Relics");
		player.AddInactiveRelics(5);
		Assert.True(Host.Tap("Top Bar/achievementsButton"));
		Assert.True(Host.Tap("Top Bar/backButton"));
		Assert.True(Host.Tap("Main Menu/menuButtons/relicsButton"));

		// The first activation with gems is free.
		Assert.True(Host.Tap("Relics/activateGemsButton"));
		Assert.Equal(0, relics.GetInactiveRelics());
		Assert.Equal(5, relics.GetAvailableRelics());

		HoldButton plus = GameObject.Find("Relics/Gold/plusButton").GetComponent<HoldButton>();
		plus.OnPointerDown();
		Host.Wait(0.3f);
		plus.OnPointerUp();
		Assert.Equal(3, relics.GetAvailableRelics());
		float gold = relics.ActiveMultiplier(RelicsManager.RelicEffect.Gold);
		Assert.Equal(1f + 2 * relics.ActiveRelicsEffectMultiplier(RelicsManager.RelicEffect.Gold), gold, 3);

		HoldButton minus = GameObject.Find("Relics/Gold/minusButton").GetComponent<HoldButton>();
		minus.OnPointerDown();
		minus.OnPointerUp();
		Assert.Equal(4, relics.GetAvailableRelics());
		Assert.True(relics.ActiveMultiplier(RelicsManager.RelicEffect.Gold) < gold);

		Assert.True(Host.Tap("Relics/itemsList/container/Relic Item(Clone)"));
		Assert.Contains(relics.GetRelicItems(), r => r.activated);
		Assert.Equal(3, relics.GetAvailableRelics());
	}
}
