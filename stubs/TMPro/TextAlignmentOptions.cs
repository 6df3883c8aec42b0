// Stand-in for TextMesh Pro's TMPro.TextAlignmentOptions: the package can't be had here.
namespace TMPro
{
	public enum TextAlignmentOptions
	{
		MidlineLeft,
		Midline
	}
}
