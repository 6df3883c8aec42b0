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
		Assert.Contains(profile.heroData.heroName, Host.Show());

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
}
