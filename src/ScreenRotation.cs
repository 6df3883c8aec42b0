using UnityEngine;

/// <summary>
/// The screen's orientation.
/// </summary>
public class ScreenRotation
{
	public static readonly ScreenRotation Instance = new ScreenRotation();

	public bool IsPortrait()
	{
		return Screen.height > Screen.width;
	}
}
