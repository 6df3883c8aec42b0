/*
 * Holds a badge label, and the main menu sets its text through SetText.
 */
using UnityEngine;
using TMPro;

public class MainMenuNotification : MonoBehaviour 
{
	public TextMeshProUGUI text;
	
	public void SetText(string newText)
	{
		text.text = newText;
	}
}
