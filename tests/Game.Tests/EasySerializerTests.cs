using System.Collections.Generic;
using Xunit;

public class EasySerializerTests
{
	[Fact]
	public void SavedPlayerSaveDataReadsBackEqual()
	{
		PlayerSaveData data = new PlayerSaveData();
		data.valid = true;
		data.gold = new IdleNumber(2.5, 3);
		data.adverts = 4;
		data.playerName = "Ann";
		data.selectedHeroes = BeardyString.BeardyListFromStringList(new List<string> { "h1" });
		MelneroPlayerHeroData hero = new MelneroPlayerHeroData();
		hero.id = "h1";
		hero.xp = new IdleNumber(7, 1);
		hero.level = 12;
		hero.items = new List<MelneroItemStub> { new MelneroItemStub { itemId = "sword", level = 3 } };
		data.heroData = new List<MelneroPlayerHeroData> { hero };

		PlayerSaveData read = (PlayerSaveData)EasySerializer.DeserializeObjectFromString(EasySerializer.SerializeObjectToString(data));

		Assert.True(read.valid);
		Assert.Equal("2.5e9", read.gold.ToDataString());
		Assert.Equal(4, (int)read.adverts);
		Assert.Equal("Ann", read.playerName.Shave());
		Assert.Equal("h1", read.selectedHeroes[0].Shave());
		Assert.Equal("h1", read.heroData[0].id);
		Assert.Equal("7K", read.heroData[0].xp.ToRoundedString());
		Assert.Equal(12, (int)read.heroData[0].level);
		Assert.Equal("sword", read.heroData[0].items[0].itemId);
		Assert.Equal(3, (int)read.heroData[0].items[0].level);
	}
}
