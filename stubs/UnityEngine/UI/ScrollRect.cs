// Stand-in for Unity's UnityEngine.UI.ScrollRect: the engine can't be had here; it keeps its
// scroll position and tells its listeners when it moves.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[System.Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		float vertical = 1f;

		public RectTransform content { get; set; }
		public float scrollSensitivity { get; set; } = 1f;
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		public float verticalNormalizedPosition
		{
			get { return vertical; }
			set
			{
				if (vertical == value)
				{
					return;
				}
				vertical = value;
				onValueChanged.Invoke(new Vector2(0f, vertical));
			}
		}
	}
}
