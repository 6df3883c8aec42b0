using System.Globalization;
using UnityEngine;

public static class ColorHelper
{
	/// <summary>
	/// "#RRGGBB" or "RRGGBB", with an optional alpha pair; an empty or malformed cell gives white.
	/// </summary>
	public static Color HexToRGB(string hex)
	{
		hex = (hex ?? string.Empty).Trim().TrimStart('#');
		uint value;
		if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
			return Color.white;
		if (hex.Length == 6)
			value = (value << 8) | 0xFF;
		return new Color((value >> 24) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
	}

	public static string RGBToHex(Color color)
	{
		return "#" + Byte(color.r) + Byte(color.g) + Byte(color.b);
	}

	static string Byte(float channel)
	{
		return ((int)System.Math.Round(System.Math.Clamp(channel, 0f, 1f) * 255f)).ToString("X2");
	}
}
