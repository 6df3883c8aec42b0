// Stand-in for Unity's UnityEngine.RectTransform: the engine can't be had here.
// The rect follows Unity's rule: sizeDelta plus the anchors' share of the parent's rect
// (a root takes the screen as its parent).
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		Vector2 anchorMinV = new Vector2(0.5f, 0.5f);
		Vector2 anchorMaxV = new Vector2(0.5f, 0.5f);
		Vector2 pivotV = new Vector2(0.5f, 0.5f);
		Vector2 sizeDeltaV = new Vector2(100f, 100f);

		public Vector2 anchorMin { get { return anchorMinV; } set { anchorMinV = value; } }
		public Vector2 anchorMax { get { return anchorMaxV; } set { anchorMaxV = value; } }
		public Vector2 pivot { get { return pivotV; } set { pivotV = value; } }
		public Vector2 sizeDelta { get { return sizeDeltaV; } set { sizeDeltaV = value; } }

		public Rect rect
		{
			get
			{
				RectTransform p = parentT as RectTransform;
				float pw = p != null ? p.rect.width : Screen.width;
				float ph = p != null ? p.rect.height : Screen.height;
				float w = sizeDeltaV.x + (anchorMaxV.x - anchorMinV.x) * pw;
				float h = sizeDeltaV.y + (anchorMaxV.y - anchorMinV.y) * ph;
				return new Rect(-pivotV.x * w, -pivotV.y * h, w, h);
			}
		}

		// Where anchoredPosition is measured from, in the parent's space.
		Vector2 AnchorReference()
		{
			RectTransform p = parentT as RectTransform;
			if (p == null)
				return Vector2.zero;
			Rect r = p.rect;
			float ax = anchorMinV.x + (anchorMaxV.x - anchorMinV.x) * pivotV.x;
			float ay = anchorMinV.y + (anchorMaxV.y - anchorMinV.y) * pivotV.y;
			return new Vector2(r.x + ax * r.width, r.y + ay * r.height);
		}

		/// <summary>
		/// Unity stores anchoredPosition and derives the local position, so a change to the
		/// anchors, the pivot or the parent's size keeps anchoredPosition there; here localPosition
		/// is what is stored, so the same change leaves localPosition fixed and moves
		/// anchoredPosition instead.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return (Vector2)localPosition - AnchorReference(); }
			set
			{
				Vector2 a = value + AnchorReference();
				localPosition = new Vector3(a.x, a.y, localPosition.z);
			}
		}

		public Vector3 anchoredPosition3D
		{
			get
			{
				Vector2 a = anchoredPosition;
				return new Vector3(a.x, a.y, localPosition.z);
			}
			set
			{
				anchoredPosition = value;
				Vector3 l = localPosition;
				localPosition = new Vector3(l.x, l.y, value.z);
			}
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDeltaV, pivotV); }
			set
			{
				Vector2 d = value - offsetMin;
				sizeDeltaV = sizeDeltaV - d;
				anchoredPosition = anchoredPosition + Vector2.Scale(d, Vector2.one - pivotV);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDeltaV, Vector2.one - pivotV); }
			set
			{
				Vector2 d = value - offsetMax;
				sizeDeltaV = sizeDeltaV + d;
				anchoredPosition = anchoredPosition + Vector2.Scale(d, pivotV);
			}
		}
	}
}
