/*
 * Checks that Encryption round-trips a tab-separated sheet with quotes and accents, hides its
 * header, and passes plain text through unchanged.
 */
using Xunit;

public class EncryptionTests
{
	[Fact]
	public void DataSheetRoundTripsAndPlainSheetPassesUnchanged()
	{
		string sheet = "Hero ID\tName\tVersion\nh1\t\"Sir \"\"Bob\"\"\"\t3\nh2\tÉpée\t3\n";
		string encrypted = Encryption.EncryptString(sheet);
		Assert.DoesNotContain("Hero ID", encrypted);
		Assert.Equal(sheet, Encryption.DecryptString(encrypted));
		Assert.Equal(sheet, Encryption.DecryptString(sheet));
	}
}
