// Stand-in for TextMesh Pro's TMPro.TextMeshProUGUI: the package can't be had here.
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text
	{
	}
}
