using System;

public static class StringHelper
{
	public static string Reverse(string text)
	{
		char[] chars = text.ToCharArray();
		Array.Reverse(chars);
		return new string(chars);
	}

	/// <summary>Sheet cells: "true", "yes", "y" or "1" in any case are true; anything else, empty included, is false.</summary>
	public static bool ParseBool(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		switch (text.Trim().ToLowerInvariant())
		{
		case "true":
		case "yes":
		case "y":
		case "1":
			return true;
		default:
			return false;
		}
	}
}
