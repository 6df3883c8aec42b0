using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays items out in a grid. slots holds the template positions for one row, and their count is the
/// number of items per row.
/// </summary>
public class ScrollingList : MonoBehaviour {
	public RectTransform container;
	public RectTransform parentContainer;		// was using this to make visibility checks easier but think it's gone away now, although might come back if an initial population problem is fixed
	public float rowGap = 0.0f;
	public float bottomCushion = 0.0f;

	public GameObject itemPrefab;

	public List<RectTransform> slots = new List<RectTransform>();
	
	public List<GameObject> Populate(int numSlots) {
		return Populate(numSlots, null);
	}

	public List<GameObject> Populate(int numSlots, List<GameObject> useObjects) {
		// Create as many slots as required based on an template. Similar to ScrollingMenu
		Transform container1 = transform;
		if (container != null) {
			container1 = container.transform;
		}

		// slots must not be empty when numSlots is above zero, because slots[currentNum] is read
		// from the first item.
		int numOnRow = slots.Count;
		int currentNum = 0;
		int currentRow = 0;
		float h = 0f;
		float yMove = 0f;

		RectTransform itemRT = itemPrefab.GetComponent<RectTransform>();


		List<GameObject> gos = new List<GameObject>();

		for (int i=0; i<numSlots; i++) {
			RectTransform rt = slots[currentNum];
			Vector3 pos = rt.anchoredPosition3D;
			h = rt.rect.height;
			
			if (currentRow > 0) {
				// With h 100 and rowGap 10, row 2 moves down 220.
				yMove = (h + rowGap) * currentRow;
				pos.y -= yMove;
			}


			GameObject go = null;
			// Supplied objects are reused in order. Any index past their count gets a new pooled
			// instance.
			if (useObjects != null && i < useObjects.Count) {
				go = useObjects[i];
			}
			else {
				go = Pooler.Instantiate(itemPrefab, new Vector3(pos.x, pos.y, 0f), Quaternion.identity);
			}
			
			RectTransform rt2 = go.GetComponent<RectTransform>();
			
			// Objects without a RectTransform are skipped and not returned, so the list can be
			// shorter than numSlots.
			if (rt2 == null) {
				continue;
			}

			go.transform.SetParent(container1);
			rt2.offsetMin = itemRT.offsetMin;
			rt2.offsetMax = itemRT.offsetMax;
			rt2.anchoredPosition3D = pos;
			go.transform.localScale = itemPrefab.transform.localScale;
			
			// The counter does not advance after the last item, so currentRow ends on the last
			// filled row.
			if (i < numSlots - 1) {		// not sure why I set this flag .. must have known at the time
				currentNum++;
				if (currentNum >= numOnRow) {
					currentNum = 0;
					currentRow++;
				}
			}
			
			gos.Add(go);
		}

		RectTransform sizeRT = container1 as RectTransform;
		if (sizeRT != null) {
			Vector2 size = sizeRT.sizeDelta;
			// With 5 items at 2 per row, currentRow is 2. With h 100, gap 10 and cushion 20, the
			// height is 3*110+20+20 = 370.
			size.y = (currentRow+1) * (h + rowGap) + rowGap * 2 + bottomCushion;
			sizeRT.sizeDelta = size;
		}

		return gos;
	}

	public List<GameObject> Repopulate(List<GameObject> newObjects) {
		return Populate(newObjects.Count, newObjects);
	}
}
