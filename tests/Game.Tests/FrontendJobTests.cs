using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The front end's jobs, each run from the start with taps as a player types them to the host.
public class FrontendJobTests
{
	[Fact]
	public void NewPlayerBootsToTheMenuAndASecondStartFindsThemAgain()
	{
		string folder = FreshGame.NewFolder();
		FreshGame.Start(folder);
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		OnlineClient online = FreshGame.Find<OnlineClient>("OnlineClient");
		Assert.True(GameObject.Find("Main Menu").activeInHierarchy);
		Assert.True(online.Authenticated());
		Assert.True(Host.Tap("Daily Login/Day(Clone)"));
		Assert.True(Host.Tap("Daily Login/closeButton"));
		string profile = online.GetOnlineProfileId();
		string gold = player.GetGold().ToRoundedString(), gems = player.GetGems().ToRoundedString();
		List<string> heroes = PlayerData.GetHeroIds(player.GetSaveData());
		int items = player.GetUnusedItemStubs().Count;
		Assert.Equal("10", gems);

		FreshGame.Start(folder);
		player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.True(GameObject.Find("Main Menu").activeInHierarchy);
		Assert.Equal(profile, FreshGame.Find<OnlineClient>("OnlineClient").GetOnlineProfileId());
		Assert.Equal(gold, player.GetGold().ToRoundedString());
		Assert.Equal(gems, player.GetGems().ToRoundedString());
		Assert.Equal(heroes, PlayerData.GetHeroIds(player.GetSaveData()));
		Assert.Equal(items, player.GetUnusedItemStubs().Count);
	}
}
