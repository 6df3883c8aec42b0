/*
 * Mixes BeardyIdleNumber and BeardyInt with IdleNumber. 1K plus 500 gives 1.5K, written as "1.5K"
 * and "1.5e3", and 300 divided by a BeardyInt 3 gives 100.
 */
using Xunit;

public class BeardyIdleNumberTests
{
	[Fact]
	public void ConvertsAndMixesWithIdleNumber()
	{
		BeardyIdleNumber xp = new IdleNumber(1, 1);
		IdleNumber gained = 500;
		xp += gained;
		Assert.Equal("1.5K", xp.ToRoundedString());
		Assert.True(xp > (IdleNumber)1000 && (IdleNumber)2000 > xp);
		IdleNumber left = xp - gained;
		Assert.True(left == 1000);
		Assert.True(xp * 2 == new BeardyIdleNumber(3000));
		Assert.Equal("1.5e3", xp.ToDataString());

		BeardyInt evolution = 3;
		IdleNumber sp = 300;
		Assert.True(sp / evolution == 100);
		Assert.False(sp < evolution);
	}
}
