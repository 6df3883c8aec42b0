using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(GridLayoutGroup))]
public class AutoFitGridContents : MonoBehaviour
{
	private GridLayoutGroup gridLayoutGroup;
    /// <summary>
    /// The inspector cell size, captured once. A width of 0 or less means not yet captured, so
    /// sizes this class writes later never replace a captured value.
    /// </summary>
    private Vector2 gridCellSizeDefault = new Vector2(0f, 0f);

    private enum Direction
	{
		Horizontal = 0,
		Vertical = 1,
	}
    // ------
    // The following four flags, determine if we want to calculate and change the cell size and
    // the spacing width or height!
    // So, if we only want to fix the width of the cells, we would just set the `fixedCellWidth` flag.
    // We can also adjust the spacing between just the X or Y.  (i.e. between two rows!)
    public bool fixedCellWidth;
    public bool fixedCellHeight;
    public bool fixedGapX;
    public bool fixedGapY;
    // ------

	// Use this for initialization
	void Awake()
	{
		// NOTE: Be careful of when this layout group gets its values!
		// If you are manually setting the spacing or other values on runtime, 
		// you can call `ResizeLayoutGrid` to recalculate the new required values! 
		gridLayoutGroup = GetComponent<GridLayoutGroup>();
        // Must run before Start's first resize, or the default would be a computed size.
        GetDefaultCellSize();

	}

    void Start()
    {
        RotationDetection.Instance.RegisterCallback(ResizeLayoutGrid, true);

        // We initially resize the grid
        ResizeLayoutGrid();
    }

    void OnDestroy()
    {
        // Instance can be null when this object is destroyed, so it is checked before
        // deregistering.
        if  (RotationDetection.Instance != null)
        {
            RotationDetection.Instance.DeregisterCallback(ResizeLayoutGrid);
        }
    }

    void GetDefaultCellSize()
    {
        if( gridCellSizeDefault. x <= 0)
        {
            gridCellSizeDefault = gridLayoutGroup.cellSize;
        }
    }

	// Called when the layout group needs to be changed due to mods in the grid
	void ResizeLayoutGrid()
	{
        // Cells go first. ResizeCells writes the default size back on a fixed axis, and
        // ResizeSpacing then spreads gaps around that size. Spacing changes only on an axis whose
        // cells are fixed and whose gap is free.
        if( false == fixedCellWidth || false == fixedCellHeight )
        {
            ResizeCells();
        }

        if( (fixedCellWidth && false == fixedGapX) || (fixedCellHeight && false == fixedGapY) )
        {
            ResizeSpacing();
        }
	}

    void ResizeCells()
    {
        if(gridLayoutGroup == null)
        {
            gridLayoutGroup = GetComponent<GridLayoutGroup>();
        }

        GetDefaultCellSize();

        Rect containerSize = GetComponent<RectTransform> ().rect;
        // childCount includes inactive children, so hidden ones still count toward rows and
        // columns.
        float childCount = transform.childCount;
        float columnCount = 0;
        float rowCount = 0;

        if(gridLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedColumnCount )
        {
            columnCount = gridLayoutGroup.constraintCount;
            // Rounded up: 7 children in 3 columns make 3 rows. A constraint count of 0 gives 0.
            rowCount = (columnCount > 0 ) ? Mathf.Ceil(childCount / columnCount) : 0;
        }
        else if(gridLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedRowCount )
        {
            rowCount = gridLayoutGroup.constraintCount;
            columnCount = (rowCount > 0 ) ? Mathf.Ceil(childCount / rowCount) : 0;
        }
        else
        {
            return;
        }

        float cellWidth = gridCellSizeDefault.x;
        float cellHeight = gridCellSizeDefault.y;

        if( false == fixedCellWidth && columnCount > 0 )
        {
            cellWidth = NewCellSize(containerSize.width, gridLayoutGroup.padding.horizontal, gridLayoutGroup.spacing.x, columnCount);
        }

        if( false == fixedCellHeight && rowCount > 0 )
        {
            cellHeight = NewCellSize(containerSize.height, gridLayoutGroup.padding.vertical, gridLayoutGroup.spacing.y, rowCount);
        }

        gridLayoutGroup.cellSize = new Vector2(cellWidth, cellHeight);
    }

    /// <summary>
    /// Example: width 1000, horizontal padding 20, spacing 10, 4 columns: (1000 - 20 - 3 * 10) / 4
    /// = 237.5.
    /// </summary>
    private static float NewCellSize(float containerSize, float padding, float spacing, float cellCount)
	{
		float newCellSize = ((containerSize - padding - (spacing * (cellCount - 1))) / cellCount);
		return newCellSize;
	}

    void ResizeSpacing ()
    {
        if(gridLayoutGroup == null)
        {
            gridLayoutGroup = GetComponent<GridLayoutGroup>();
        }

        GetDefaultCellSize();

        Rect containerSize = GetComponent<RectTransform> ().rect;
        float childCount = transform.childCount;
        float columnCount = 0;
        float rowCount = 0;

        if(gridLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedColumnCount )
        {
            columnCount = gridLayoutGroup.constraintCount;
            rowCount = (columnCount > 0 ) ? Mathf.Ceil(childCount / columnCount) : 0;
        }
        else if(gridLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedRowCount )
        {
            rowCount = gridLayoutGroup.constraintCount;
            columnCount = (rowCount > 0 ) ? Mathf.Ceil(childCount / rowCount) : 0;
        }
        else
        {
            return;
        }

        float spacingX = gridLayoutGroup.spacing.x;
        float spacingY = gridLayoutGroup.spacing.y;

        if( (fixedCellWidth) && (false == fixedGapX) )
        {
            spacingX = NewSpacingSize(containerSize.width, gridLayoutGroup.padding.horizontal, gridLayoutGroup.cellSize.x, columnCount);
        }

        if( (fixedCellHeight) && (false == fixedGapY) )
        {
            spacingY = NewSpacingSize(containerSize.height, gridLayoutGroup.padding.vertical, gridLayoutGroup.cellSize.y, rowCount);
        }

        gridLayoutGroup.spacing = new Vector2(spacingX, spacingY);
    }

    private static float NewSpacingSize(float containerSize, float padding, float cellSize, float cellCount)
    {
        // One cell or none has no gaps, so 0 is returned instead of dividing by zero or by -1.
        if(cellCount <= 1)
        {
            return 0f;
        }

        // Example: width 1000, padding 20, cells 200, 4 columns: (1000 - 20 - 800) / 3 = 60. The
        // result goes negative when the cells alone overflow the container.
        return (containerSize - padding - (cellSize * cellCount)) / (cellCount - 1);
    }
}
