// Stand-in for Unity's UnityEngine.UI.LayoutGroup: the engine can't be had here; it keeps its
// settings and lays nothing out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
	}
}
