using UnityEngine;

public static class TransformHelper
{
	/// <summary>
	/// The first transform named childName below parent, at any depth, or null.
	/// </summary>
	public static Transform FindChildTransformInTransform(Transform parent, string childName)
	{
		foreach (Transform child in parent.GetComponentsInChildren<Transform>(true))
		{
			if (child != parent && child.name == childName)
				return child;
		}
		return null;
	}

	public static void Scale(Transform transform, float scale)
	{
		transform.localScale = new Vector3(scale, scale, scale);
	}
}
