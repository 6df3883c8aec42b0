/*
 * Checks IdleNumber, held as a number and a range, across arithmetic, comparison, text forms and
 * parsing.
 */
using Xunit;

public class IdleNumberTests
{
	/// <summary>
	/// Compares the range exactly and the number to nine decimal places, so each result is checked
	/// in normalised form.
	/// </summary>
	static void Same(double number, int range, IdleNumber value)
	{
		Assert.Equal(range, value.range);
		Assert.Equal(number, value.number, 9);
	}

	[Fact]
	public void ArithmeticCarriesAcrossRanges()
	{
		// A value is number × 1000^range: 999 + 1 carries over to 1 at range 1, and 1.5M + 500000
		// gives 2 at range 2.
		Same(1, 1, (IdleNumber)999 + 1);
		Same(2, 2, new IdleNumber(1.5, 2) + 500000);
		Same(0.5, 0, new IdleNumber(1, 1) - 999.5f);
		Same(999, 1, new IdleNumber(1, 2) - 1000);
		Same(3, 3, new IdleNumber(1.5, 2) * 2000);
		Same(2, 1, new IdleNumber(3, 3) / new IdleNumber(1.5, 2));
		// 2 / 1000 falls below one thousand, so it stays at range 0 as 0.002.
		Same(0.002, 0, 2 / (IdleNumber)1000);
		Same(-1.5, 1, -new IdleNumber(1500, 0));
		// 10^7 is 10 × 1000^2.
		Same(10, 2, IdleNumber.Pow(10f, 7));
		Same(12, 0, ((IdleNumber)12.7f).RoundDownSmallNumber());
		Assert.Equal(1500, (int)new IdleNumber(1.5, 1));
		Assert.Equal(2e9, (double)new IdleNumber(2, 3));
	}

	[Fact]
	public void ComparesAcrossRangesAndSigns()
	{
		Assert.True(new IdleNumber(1, 2) > new IdleNumber(999, 1));
		Assert.True(new IdleNumber(-1, 2) < new IdleNumber(-999, 1));
		Assert.True(new IdleNumber(1, 1) == 1000);
		Assert.True(0.5f < new IdleNumber(1, 1));
		Assert.True(new IdleNumber(2, 1) >= 2000 && new IdleNumber(2, 1) <= 2000);
		Assert.True(IdleNumber.NegativeInfinity() < new IdleNumber(-5, 60));
		Assert.True(((IdleNumber)3 - 3).IsZero());
	}

	[Fact]
	public void StringFormsAndDataStringRoundTrip()
	{
		Assert.Equal("1.5M", new IdleNumber(1.5, 2).ToRoundedString());
		Assert.Equal("123K", new IdleNumber(123.456, 1).ToRoundedShortString());
		Assert.Equal("1.24K", new IdleNumber(1.231, 1).ToRoundedUpString());
		Assert.Equal("1,500", new IdleNumber(1.5, 1).ToFullString());
		Assert.Equal("7aa", new IdleNumber(7, 5).ToString());

		// ToDataString must parse back to the same range and number, including negatives and large
		// ranges.
		foreach (IdleNumber value in new IdleNumber[] { 0.25f, 12345.678, new IdleNumber(7.123456789, 40), -new IdleNumber(3, 3) })
		{
			IdleNumber parsed;
			Assert.True(IdleNumber.TryParse(value.ToDataString(), out parsed));
			Assert.Equal(value.range, parsed.range);
			Assert.Equal(value.number, parsed.number);
		}
		IdleNumber sheetValue;
		// Exponent text from a sheet is normalised: 2.5e7 becomes 25 × 1000^2.
		Assert.True(IdleNumber.TryParse("2.5e7", out sheetValue));
		Same(25, 2, sheetValue);
		Assert.False(IdleNumber.TryParse("kill", out sheetValue));
	}
}
