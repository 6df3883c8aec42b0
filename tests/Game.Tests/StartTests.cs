using Xunit;

public class StartTests
{
	[Fact]
	public void StartReachesTheMainMenuAndAMenuButtonOpensItsScreen()
	{
		FreshGame.Start(FreshGame.NewFolder(), true);

		string shown = Host.Show();
		Assert.Contains("[mainmenu]", shown);
		Assert.Contains("goldText: " + DataManager.Instance.playerData.GetGold().ToRoundedString(), shown);
		Assert.Contains("gemsText: " + DataManager.Instance.playerData.GetGems().ToRoundedString(), shown);
		Assert.Contains("tap Main Menu/menuButtons/battleButton", shown);

		Assert.True(Host.Tap("Main Menu/menuButtons/battleButton"));
		Assert.True(Host.Tap("Main Menu/battleButtons/campaignButton"));
		Assert.Contains("[currentmap]", Host.Show());
	}
}
