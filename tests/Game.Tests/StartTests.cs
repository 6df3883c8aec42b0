/*
 * Boots a fresh game and checks the first screen through the text Host.Show returns. It also
 * checks that enemy values from the sheets come out unchanged under a culture whose decimal
 * separator is a comma.
 */
using System.Globalization;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartReachesTheMainMenuAndAMenuButtonOpensItsScreen()
	{
		FreshGame.Start(FreshGame.NewFolder(), true);

		string shown = Host.Show();
		Assert.Contains("[mainmenu]", shown);
		// The labels are compared with the player's live values in the same ToRoundedString
		// format.
		Assert.Contains("goldText: " + DataManager.Instance.playerData.GetGold().ToRoundedString(), shown);
		Assert.Contains("gemsText: " + DataManager.Instance.playerData.GetGems().ToRoundedString(), shown);
		Assert.Contains("tap Main Menu/menuButtons/battleButton", shown);

		Assert.True(Host.Tap("Main Menu/menuButtons/battleButton"));
		Assert.True(Host.Tap("Main Menu/battleButtons/campaignButton"));
		Assert.Contains("[currentmap]", Host.Show());
	}

	// The sheets write decimals with a dot, whatever the device's own separator.
	[Fact]
	public void OnADeviceWithADecimalCommaTheEnemiesKeepTheSheetsNumbers()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			FreshGame.Start(FreshGame.NewFolder());
			EnemyData grunt = FreshGame.Find<EnemiesManager>("EnemiesManager").GetEnemyWithId("goblin_grunt");
			Assert.Equal(1f, (float)grunt.goldMultiplier);
			// Under de-DE, reading "1.08" with the device's separator would not give 1.08, so this
			// value shows that the sheets are parsed with a dot.
			Assert.Equal(1.08f, (float)grunt.characterData.strengthScaling);
		}
		finally
		{
			// The finally block puts the culture back even when an assertion fails, so de-DE does
			// not carry over into later tests on this thread.
			CultureInfo.CurrentCulture = culture;
		}
	}
}
