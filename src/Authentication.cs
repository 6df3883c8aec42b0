/*
 * Sign-in panel that stores the back and success callbacks and attaches the three button handlers
 * on Show; Hide removes those handlers, so they only run while the panel is shown. Facebook and
 * email both go through SignIn, which logs out before it authenticates and loads data. On success
 * the panel hides and passes on the username; on failure the error is shown as a warning.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The sign-in options panel: sign in with Facebook, or make an account with an email address
/// and password. Success hands the chosen name on; back hands over to the login panel.
/// </summary>
public class Authentication : MonoBehaviour
{
	public AuthenticationManager authenticationManager;
	public FacebookHelper facebook;
	public Button facebookButton;
	public Button emailButton;
	public Button backButton;
	public InputField emailInput;
	public InputField passwordInput;
	public TextMeshProUGUI warning;

	private Action onBack;
	private Action<string> onUsername;

	public void Show(Action backFunc, Action<string> usernameFunc)
	{
		onBack = backFunc;
		onUsername = usernameFunc;
		// Clears any warning left over from an earlier visit.
		warning.text = string.Empty;
		gameObject.SetActive(true);

		ButtonEvents.AddClickEvent(facebookButton, ClickedFacebook);
		ButtonEvents.AddClickEvent(emailButton, ClickedEmail);
		ButtonEvents.AddClickEvent(backButton, ClickedBack);
	}

	public bool IsShowing()
	{
		return gameObject.activeSelf;
	}

	void ClickedFacebook()
	{
		facebook.FBLogin((string method, string token, string userId, string username) =>
		{
			// Facebook's userId and token take the places of the email and password.
			SignIn("facebook", userId, token, username);
		}, (string error) =>
		{
			warning.text = Localisation.LocString("AUTH_FACEBOOK_FAIL");
		});
	}

	void ClickedEmail()
	{
		// Email accounts carry no username, so an empty one is passed on.
		SignIn("email", emailInput.text, passwordInput.text, string.Empty);
	}

	void SignIn(string method, string userId, string password, string username)
	{
		authenticationManager.LogoutThenAuthenticateAndLoadData(true, method, userId, password, () =>
		{
			Hide();
			if (onUsername != null)
				onUsername(username);
		}, (string error) =>
		{
			warning.text = error;
		});
	}

	void ClickedBack()
	{
		Hide();
		if (onBack != null)
			onBack();
	}

	void Hide()
	{
		// Drops the handlers so that taps on the hidden panel do nothing.
		ButtonEvents.RemoveClickEvent(facebookButton);
		ButtonEvents.RemoveClickEvent(emailButton);
		ButtonEvents.RemoveClickEvent(backButton);
		gameObject.SetActive(false);
	}
}
