using System;

/// <summary>
/// One online season: its number, name, dates and the hero it gives for free.
/// </summary>
public class SeasonData
{
	public int number;
	public string name = string.Empty;
	public string nameUnlocalised = string.Empty;
	public DateTime start;
	public DateTime end;
	public string freeHeroId = string.Empty;
}
