/*
 * Converts a Unity colour to hue, saturation and brightness: brightness is the largest channel,
 * and saturation is the spread between channels divided by that largest one.
 */
using System;
using UnityEngine;

/// <summary>
/// A colour as hue, saturation and brightness, each from 0 to 1.
/// </summary>
public struct HSBColor
{
	public float h;
	public float s;
	public float b;

	public static HSBColor FromColor(Color color)
	{
		HSBColor hsb = new HSBColor();
		float max = Math.Max(color.r, Math.Max(color.g, color.b));
		float min = Math.Min(color.r, Math.Min(color.g, color.b));
		float delta = max - min;
		hsb.b = max;
		hsb.s = max > 0f ? delta / max : 0f;
		if (delta > 0f)
		{
			if (max == color.r)
				hsb.h = (color.g - color.b) / delta;
			else if (max == color.g)
				hsb.h = 2f + (color.b - color.r) / delta;
			else
				hsb.h = 4f + (color.r - color.g) / delta;
			// Hue is first found in sixths of the wheel; pure green (0,1,0) gives 2, then 2/6 ≈
			// 0.33. A grey has a spread of zero, so its hue stays 0.
			hsb.h /= 6f;
			if (hsb.h < 0f)
				hsb.h += 1f;
		}
		return hsb;
	}
}
