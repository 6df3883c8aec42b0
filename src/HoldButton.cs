using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button that reports being pressed and released; ButtonEvents sets what runs on each.
/// </summary>
public class HoldButton : MonoBehaviour
{
	internal Action onDown;
	internal Action onUp;

	public Button GetButton()
	{
		return GetComponent<Button>();
	}

	public void OnPointerDown()
	{
		if (onDown != null)
			onDown();
	}

	public void OnPointerUp()
	{
		if (onUp != null)
			onUp();
	}
}
