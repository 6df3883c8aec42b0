/// <summary>
/// The hue, saturation and brightness an icon's masked red, green, blue and alpha areas are
/// changed to; -999 leaves a value unchanged.
/// </summary>
public class ColorMap
{
	public HSBColor red;
	public HSBColor green;
	public HSBColor blue;
	public HSBColor alpha;

	public void SetDefault()
	{
		HSBColor unchanged = new HSBColor { h = -999f, s = -999f, b = -999f };
		red = unchanged;
		green = unchanged;
		blue = unchanged;
		alpha = unchanged;
	}
}
