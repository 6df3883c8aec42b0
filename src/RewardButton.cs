/*
 * Sets a button label to the localised rewards text on Awake, replaceable through SetButtonText.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardButton : MonoBehaviour {
	public TMPro.TextMeshProUGUI buttonText;
	
	void Awake() {
		SetButtonText(Localisation.LocString("ACHIEVEMENTS_REWARDS"));
	}
	
	public void SetButtonText(string textToShow) {
		buttonText.text = textToShow;
	}
}
