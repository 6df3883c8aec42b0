// Stand-in for the EnhancedScroller UI-list asset (EnhancedUI.EnhancedScroller): a small working
// list. ReloadData asks the delegate for the number of cells and for each cell's view, which it
// makes (or reuses) from the prefab the delegate names, as children of the list named "Cell <n>", laid out top to
// bottom by the sizes the delegate gives. Nothing is drawn; every cell is built, not only those
// on screen.
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
	public class EnhancedScroller : MonoBehaviour
	{
		public IEnhancedScrollerDelegate Delegate { get; set; }

		// Kept as set: there is no screen to scroll.
		public float LinearVelocity { get; set; }

		List<EnhancedScrollerCellView> cells = new List<EnhancedScrollerCellView>();
		List<EnhancedScrollerCellView> spare = new List<EnhancedScrollerCellView>();
		Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView> prefabs = new Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView>();

		// Empties the list; its cells are kept for reuse.
		public void Init()
		{
			foreach (EnhancedScrollerCellView cell in cells)
			{
				if (cell != null)
				{
					cell.gameObject.SetActive(false);
					spare.Add(cell);
				}
			}
			cells.Clear();
		}

		public void ReloadData()
		{
			Init();
			if (Delegate == null)
			{
				return;
			}
			int count = Delegate.GetNumberOfCells(this);
			float offset = 0.0f;
			for (int i = 0; i < count; i++)
			{
				EnhancedScrollerCellView cell = Delegate.GetCellView(this, i, i);
				if (cell == null)
				{
					continue;
				}
				cell.name = "Cell " + cells.Count;
				cell.transform.SetSiblingIndex(cells.Count);
				cell.transform.localPosition = new Vector3(0.0f, -offset, 0.0f);
				offset += Delegate.GetCellViewSize(this, i);
				cells.Add(cell);
			}
		}

		// A spare cell made from the same prefab, else a new copy of it.
		public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
		{
			spare.RemoveAll(c => c == null);
			EnhancedScrollerCellView cell = spare.Find(c => prefabs.ContainsKey(c) && prefabs[c] == cellPrefab);
			if (cell != null)
			{
				spare.Remove(cell);
			}
			else
			{
				cell = Instantiate(cellPrefab);
				cell.transform.SetParent(transform, false);
				prefabs[cell] = cellPrefab;
			}
			cell.gameObject.SetActive(true);
			return cell;
		}
	}
}
