using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A popup with a message and, when given one, a button that runs an action.
/// </summary>
public class SimplePopup : MonoBehaviour
{
	public TextMeshProUGUI bodyText;
	public Button button;
	public TextMeshProUGUI buttonText;

	public void Show(string text)
	{
		Show(text, null, null);
	}

	public void Show(string text, string newButtonText, Action onClicked)
	{
		bodyText.text = text;
		button.gameObject.SetActive(onClicked != null);
		if (onClicked != null)
		{
			buttonText.text = newButtonText;
			ButtonEvents.AddClickEvent(button, onClicked);
		}
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
