/*
 * Checks TSVParser on literal text and on files. The first test covers quoting, blank lines and
 * defaults. The second covers which copy of a named sheet is parsed when both a built-in text file
 * and an encrypted downloaded file exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class TSVParserTests
{
	[Fact]
	public void ParsesQuotedAndEmptyCellsIntoRows()
	{
		// This gives three rows, not four: the blank line is dropped, a bare \n ends a row as \r\n
		// does, and quoted cells keep their tabs and newlines, with each doubled quote turned into
		// one.
		List<Dictionary<string, string>> rows = TSVParser.Parse("Id\tName\tNote\r\nh1\t\"Sir \"\"Bob\"\"\tthe Bold\"\t\r\n\r\nh2\t\t\"two\nlines\"\nh3\n");
		Assert.Equal(3, rows.Count);
		Assert.Equal("Sir \"Bob\"\tthe Bold", rows[0]["Name"]);
		// The empty Note cell gives the default "x". With no default given, both h3's Name and an
		// unknown key give "".
		Assert.Equal("x", TSVParser.SafelyGetDataString(rows[0], "Note", "x"));
		Assert.Equal("two\nlines", rows[1]["Note"]);
		Assert.Equal("", TSVParser.SafelyGetDataString(rows[2], "Name"));
		Assert.Equal("", TSVParser.SafelyGetDataString(rows[2], "Missing"));
	}

	[Fact]
	public void DownloadedSheetWinsOnlyWhenNewer()
	{
		// The Guid makes the name unique, so these files cannot clash with real sheets or with
		// other runs.
		string name = "TsvParserTest" + Guid.NewGuid().ToString("N");
		string builtIn = Path.Combine(AppContext.BaseDirectory, "Resources", name + ".txt");
		string downloaded = Path.Combine(Application.persistentDataPath, "data", name + ".havocdata");
		Directory.CreateDirectory(Path.GetDirectoryName(builtIn));
		Directory.CreateDirectory(Path.GetDirectoryName(downloaded));
		File.WriteAllText(builtIn, "Id\tVersion\nbuilt-in\t2\n");
		try
		{
			TSVParser parser = new GameObject("sheet").AddComponent<TSVParser>();
			parser.tsvName = name;

			// The version is -1 while no downloaded file exists. The download's version 1 is below
			// the built-in 2, so the built-in rows stay; version 3 is above 2, so the download is
			// parsed instead.
			Assert.Equal(-1, TSVParser.GetVersionWithFilename(name));
			Assert.Equal("built-in", parser.Parse()[0]["Id"]);

			File.WriteAllText(downloaded, Encryption.EncryptString("Id\tVersion\nolder\t1\n"));
			Assert.Equal(1, TSVParser.GetVersionWithFilename(name));
			Assert.Equal("built-in", parser.Parse()[0]["Id"]);

			File.WriteAllText(downloaded, Encryption.EncryptString("Id\tVersion\nnewer\t3\n"));
			Assert.Equal("newer", parser.Parse()[0]["Id"]);
		}
		finally
		{
			File.Delete(builtIn);
			File.Delete(downloaded);
		}
	}
}
