// Stand-in for Unity's UnityEngine.UI.GridLayoutGroup: the engine can't be had here.
namespace UnityEngine.UI
{
	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint
		{
			Flexible,
			FixedColumnCount,
			FixedRowCount
		}

		public Constraint constraint { get; set; }
		public int constraintCount { get; set; } = 2;
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Vector2 spacing { get; set; }
	}
}
