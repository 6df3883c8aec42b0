// Stand-in for Unity's UnityEngine.UI.Graphic: the engine can't be had here; it keeps its colour
// and material and draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		float canvasAlpha = 1f;

		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

		// There are no frames to fade over, so the alpha is taken at once.
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			canvasAlpha = alpha;
		}
	}
}
