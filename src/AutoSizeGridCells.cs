/*
 * Resizes a GridLayoutGroup's cells so its active direct children fill the rect, for a fixed
 * column or row count. It runs on Start, on every enable and on rotation callbacks, and each run
 * waits for the end of the frame so the layout has settled. Padding and spacing are captured the
 * first time and reused, so later runs subtract the original values.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[RequireComponent (typeof (GridLayoutGroup))]
public class AutoSizeGridCells : MonoBehaviour
{
  /// <summary>
  /// Each value is captured once; a value that is still zero is read again on the next run.
  /// </summary>
  private Vector2 initialPaddingLR = Vector2.zero;
  private Vector2 initialPaddingTB = Vector2.zero;
  private Vector2 initialCellSize = Vector2.zero;
  private Vector2 initialSpacing = Vector2.zero;

  private void Start()
  {
    RotationDetection.Instance.RegisterCallback(
      SetCellSizes, true
    );

    SetCellSizes();
  }

  private void OnEnable()
  {
    SetCellSizes();
  }

  private void OnDestroy()
  {
    if(RotationDetection.Instance != null)
    {
      RotationDetection.Instance.DeregisterCallback(
        SetCellSizes
      );
    }
  }

  private void SetCellSizes()
  {
    if(!gameObject.activeInHierarchy)
    {
      return;
    }

    StartCoroutine(DoSetCellSizes());
  }

  private IEnumerator DoSetCellSizes()
  {
    // This is so that the rect and grid layout group can update
    // their calculations
    yield return new WaitForEndOfFrame();

    GridLayoutGroup group = GetComponent<GridLayoutGroup>();

    GetInitialData(group);

    int numCells = 0;
    RectTransform[] children = gameObject
      .GetComponentsInChildren<RectTransform>();
    foreach(RectTransform child in children)
    {
      // GetComponentsInChildren also returns this object and deeper descendants, so only direct
      // children are counted.
      if(child.transform.parent != transform)
      {
        continue;
      }

      if(child.gameObject.activeInHierarchy)
      {
        numCells++;
      }
    }

    int numColumns = -1;
    int numRows = -1;

    if(group.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
    {
      numColumns = group.constraintCount;
      // For example, 7 cells in 3 columns need 3 rows.
      numRows = Mathf.CeilToInt((float)numCells / numColumns);
    }
    else if(group.constraint == GridLayoutGroup.Constraint.FixedRowCount)
    {
      numRows = group.constraintCount;
      numColumns = Mathf.CeilToInt((float)numCells / numRows);
    }

    // A Flexible constraint leaves both counts at -1, and a grid with no active child has a count
    // of 0; either way the cell size is left alone.
    if(numColumns <= 0 || numRows <= 0)
    {
      yield break;
    }

    RectTransform rect = GetComponent<RectTransform>();
    Vector2 rectSize = new Vector2(
      rect.rect.width, rect.rect.height
    );

    float cellWidth = -1;
    float cellHeight = -1;

    // A single column takes the full width, ignoring padding.
    if(numColumns == 1)
    {
      cellWidth = rectSize.x;
    }
    else
    {
      // For example, a width of 1000 with padding 20 and 20, 3 columns and spacing 10 gives (1000
      // - 40 - 20) / 3, about 313.3.
      cellWidth = (rectSize.x -
        initialPaddingLR.x - initialPaddingLR.y - (
          (numColumns - 1) * initialSpacing.x
        )) / numColumns;
    }

    if(numRows == 1)
    {
      cellHeight = rectSize.y;
    }
    else
    {
      cellHeight = (rectSize.y -
        initialPaddingTB.x - initialPaddingTB.y - (
          (numRows - 1) * initialSpacing.y
        )) / numRows;
    }

    if(cellWidth <= -1 || cellHeight <= -1)
    {
      yield break;
    }

    group.cellSize = new Vector2(cellWidth, cellHeight);
  }

  private void GetInitialData(GridLayoutGroup group)
  {
    if(initialPaddingLR == Vector2.zero)
    {
      initialPaddingLR = new Vector2(
        group.padding.left, group.padding.right
      );
    }
    if(initialPaddingTB == Vector2.zero)
    {
      initialPaddingTB = new Vector2(
        group.padding.top, group.padding.bottom
      );
    }
    if(initialCellSize == Vector2.zero)
    {
      initialCellSize = group.cellSize;
    }
    if(initialSpacing == Vector2.zero)
    {
      initialSpacing = group.spacing;
    }
  }
}
