/*
 * Tests containment and overlap one axis at a time, ordering each pair of corners with Min and
 * Max, and counts touching edges as hits.
 */
using UnityEngine;

/// <summary>
/// Overlap tests for axis-aligned rectangles given by two opposite corners, in any order.
/// </summary>
public static class SimpleCollision
{
	public static bool PointIntersectsRectangle(Vector2 point, Vector2 corner1, Vector2 corner2)
	{
		return Between(point.x, corner1.x, corner2.x) && Between(point.y, corner1.y, corner2.y);
	}

	public static bool RectangleIntersectsRectangle(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
	{
		return Overlap(a1.x, a2.x, b1.x, b2.x) && Overlap(a1.y, a2.y, b1.y, b2.y);
	}

	static bool Between(float value, float end1, float end2)
	{
		return value >= System.Math.Min(end1, end2) && value <= System.Math.Max(end1, end2);
	}

	static bool Overlap(float a1, float a2, float b1, float b2)
	{
		// Example: x ranges 0..2 and 2..5 share the edge 2, so this passes; 0..1 and 2..5 fail the
		// first comparison.
		return System.Math.Max(a1, a2) >= System.Math.Min(b1, b2) && System.Math.Max(b1, b2) >= System.Math.Min(a1, a2);
	}
}
