// Stand-in for TextMesh Pro's TMPro.TMP_Text: the package can't be had here; it keeps its text
// and settings and draws nothing.
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : Graphic
	{
		public virtual string text { get; set; } = string.Empty;
		public TMP_FontAsset font { get; set; }
		public TextAlignmentOptions alignment { get; set; }
		public bool enableVertexGradient { get; set; }
	}
}
