using TMPro;
using UnityEngine;

/// <summary>
/// A badge showing a count or a short text; hidden when there is nothing to show.
/// </summary>
public class NotificationIcon : MonoBehaviour
{
	public TextMeshProUGUI text;

	public void ShowNumber(int number)
	{
		ShowText(number > 0 ? number.ToString() : string.Empty);
	}

	public void ShowText(string newText)
	{
		text.text = newText;
		gameObject.SetActive(!string.IsNullOrEmpty(newText));
	}
}
