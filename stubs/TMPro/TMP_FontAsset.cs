// Stand-in for TextMesh Pro's TMPro.TMP_FontAsset: the package can't be had here; it is a blank
// placeholder.
using UnityEngine;

namespace TMPro
{
	public class TMP_FontAsset : Object
	{
	}
}
