using System;
using System.IO;
using Xunit;

public class DataDownloadTests
{
	// The sheets are stored at a first start; then the server's files name a newer Constants (Version 2,
	// C_MaxEvolution 4): the next start stores it encrypted, and the one after reads it.
	[Fact]
	public void NewerSheetFromServerIsUsedAtNextLoad()
	{
		string folder = FreshGame.NewFolder();
		string files = Path.Combine(folder, "..", "files");
		Directory.CreateDirectory(files);
		string constants = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Constants.txt"));
		Action<int, int> serve = (version, maxEvolution) =>
		{
			File.WriteAllText(Path.Combine(files, "Master.txt"), "Data Name\tData Version\tVersion\nConstants\t" + version + "\t" + version + "\n");
			File.WriteAllText(Path.Combine(files, "Constants.txt"), constants.Replace("\t1\n", "\t" + version + "\n")
				.Replace("C_MaxEvolution\tInt\t3", "C_MaxEvolution\tInt\t" + maxEvolution));
		};
		Environment.SetEnvironmentVariable("BRAINCLOUD_FILES", files);
		try
		{
			serve(1, 3);
			FreshGame.Start(folder);
			Host.Wait(5f);
			serve(2, 4);
			FreshGame.Start(folder);
			Host.Wait(5f);
			Assert.Equal(3, DataManager.IntConstants["C_MaxEvolution"]);
			Assert.Equal(2, TSVParser.GetVersionWithFilename("Constants"));
			Assert.DoesNotContain("C_MaxEvolution", File.ReadAllText(Path.Combine(folder, "data", "Constants.havocdata")));

			FreshGame.Start(folder);
			Assert.Equal(4, DataManager.IntConstants["C_MaxEvolution"]);
		}
		finally
		{
			Environment.SetEnvironmentVariable("BRAINCLOUD_FILES", null);
		}
	}
}
