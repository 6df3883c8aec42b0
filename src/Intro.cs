using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The "intro" screen: shows the game's intro story, or the credits, until the player goes on.
/// </summary>
public class Intro : MonoBehaviour
{
	public FrontendNavigation navigation;
	public TextMeshProUGUI headingText;
	public TextMeshProUGUI bodyText;
	public Button continueButton;

	public void SetupIntro()
	{
		Setup("INTRO_HEADING", "INTRO_TEXT");
	}

	public void SetupCredits()
	{
		Setup("CREDITS_HEADING", "CREDITS_TEXT");
	}

	void Setup(string heading, string body)
	{
		headingText.text = Localisation.LocString(heading);
		bodyText.text = Localisation.LocString(body);
		ButtonEvents.RemoveClickEvent(continueButton);
		ButtonEvents.AddClickEvent(continueButton, navigation.GoBack);
	}
}
