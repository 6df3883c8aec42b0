// Stand-in for the EnhancedScroller UI-list asset (EnhancedUI.EnhancedScroller): the base of a
// list's cells.
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
	public class EnhancedScrollerCellView : MonoBehaviour
	{
	}
}
