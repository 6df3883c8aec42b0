/*
 * Drives the chests screen with host taps on a fresh game per test, checking gem costs, the free
 * chest's timer, where rewards land and the full-bag warning. Each test unlocks the Chests feature
 * and gives 100 gems before the screen is opened. Results are read back from PlayerData,
 * ItemsManager and the screen's framed icons.
 */
using Xunit;

public class ChestsTests
{
	[Fact]
	public void ChestsOpenFreeOnTheirTimerAndForGemsAndRefuseWhenShort()
	{
		FreshGame.Start(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		ItemsManager items = FreshGame.Find<ItemsManager>("ItemsManager");
		player.UnlockFeature("Chests");
		player.AddGems(100);
		// The menu shows the unlock when it is shown again.
		Assert.True(Host.Tap("Top Bar/achievementsButton"));
		Assert.True(Host.Tap("Top Bar/backButton"));
		Assert.True(Host.Tap("Main Menu/menuButtons/chestsButton"));
		Chests chests = FreshGame.Find<Chests>("Chests");
		Assert.True(chests.freeIsActive);
		// While freeIsActive, the single buy is the free chest, so the 100 gems stay untouched.
		Assert.True(Host.Tap("Chests/buyOneButton"));
		Assert.Equal(100, (int)player.GetGems());
		// The first free chest holds an XP or damage potion.
		Assert.Equal(1, items.NumPotionsOfType(ItemsManager.PotionType.XP) + items.NumPotionsOfType(ItemsManager.PotionType.Damage));
		Assert.False(chests.freeIsActive);
		// Four hours and a minute of host time pass, after which the free chest is active again.
		Host.Wait(4 * 3600 + 60);
		Assert.True(chests.freeIsActive);

		// Ten chests cost 90 gems here, leaving 10 of the 100, and one framed icon is shown for
		// each chest opened.
		Assert.True(Host.Tap("Chests/buyTenButton"));
		Assert.Equal(10, (int)player.GetGems());
		Assert.Equal(10, chests.framedIcons.FindAll(f => f.gameObject.activeSelf).Count);

		// With only 10 gems left, a second ten-chest buy is refused: gems and bag use stay the
		// same, and the shop screen opens instead.
		int used = items.InventorySpaceUsed();
		Assert.True(Host.Tap("Chests/buyTenButton"));
		Assert.Equal(10, (int)player.GetGems());
		Assert.Equal(used, items.InventorySpaceUsed());
		Assert.NotNull(UnityEngine.GameObject.Find("Shop Screen"));
	}

	// Each of ten chests' rewards reaches the player: an item in the bag, a potion, a carrot or a hero's fragment.
	[Fact]
	public void EveryRewardOfTenChestsIsGiven()
	{
		FreshGame.Start(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		ItemsManager items = FreshGame.Find<ItemsManager>("ItemsManager");
		HeroData goblin = FreshGame.Find<HeroesManager>("HeroesManager").HeroFromId("C004_GoblinWarrior_Twitch");
		// Sums every place a reward can land, so ten chests must raise it by exactly ten, whatever
		// each chest holds.
		System.Func<int> given = () => items.InventorySpaceUsed() + items.NumPotionsOfType(ItemsManager.PotionType.XP)
			+ items.NumPotionsOfType(ItemsManager.PotionType.Damage) + items.NumPotionsOfType(ItemsManager.PotionType.Carrot) + goblin.fragmentCount;
		player.UnlockFeature("Chests");
		player.AddGems(100);
		Assert.True(Host.Tap("Top Bar/achievementsButton"));
		Assert.True(Host.Tap("Top Bar/backButton"));
		Assert.True(Host.Tap("Main Menu/menuButtons/chestsButton"));
		int before = given();
		Assert.True(Host.Tap("Chests/buyTenButton"));
		Assert.Equal(10, (int)player.GetGems());
		Assert.Equal(before + 10, given());
	}

	[Fact]
	public void AFullBagWarnsAndBuysSlotsForGems()
	{
		FreshGame.Start(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		ItemsManager items = FreshGame.Find<ItemsManager>("ItemsManager");
		player.UnlockFeature("Chests");
		player.AddGems(100);
		// Adds leather helms until InventoryFull reports true; each add is asserted, so a refused
		// item fails the test instead of looping forever.
		while (!items.InventoryFull())
			Assert.True(items.AddUnusedItem(items.GenerateItemWithStub(items.ItemStubFromString(ItemsManager.ItemType.Equipment, "Helm_Leather"))));
		Assert.True(Host.Tap("Top Bar/achievementsButton"));
		Assert.True(Host.Tap("Top Bar/backButton"));
		Assert.True(Host.Tap("Main Menu/menuButtons/chestsButton"));
		int slots = player.GetInventorySlots();

		// On a full bag the buy only raises the warning, and no gems are spent.
		Assert.True(Host.Tap("Chests/buyTenButton"));
		Assert.NotNull(UnityEngine.GameObject.Find("Chests/fullWarning"));
		Assert.Equal(100, (int)player.GetGems());
		// Buying slots from the warning adds 10 slots for 50 gems (100 down to 50) and closes the
		// warning.
		Assert.True(Host.Tap("Chests/fullWarning/buySlots"));
		Assert.Equal(slots + 10, player.GetInventorySlots());
		Assert.Equal(50, (int)player.GetGems());
		Assert.Null(UnityEngine.GameObject.Find("Chests/fullWarning"));
	}
}
