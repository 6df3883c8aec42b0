/*
 * Shows the email login form and wires its three buttons on each Show; Hide unwires them and
 * closes the panel. Login hands the typed email and password, with the "email" provider, to
 * AuthenticationManager.LogoutThenAuthenticateAndLoadData; on success the panel hides and the
 * caller's callback runs, on failure the error shows in warning. Password reset writes either its
 * message or its error to the same warning text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The email login panel: signs in to an existing account, or sends a password reset to the
/// address typed.
/// </summary>
public class LoginPanel : MonoBehaviour
{
	public AuthenticationManager authenticationManager;
	public InputField emailInput;
	public InputField passwordInput;
	public Button loginButton;
	public Button resetPasswordButton;
	public Button backButton;
	public TextMeshProUGUI warning;

	private Action onComplete;

	public void Show(Action completeFunc)
	{
		onComplete = completeFunc;
		warning.text = string.Empty;
		gameObject.SetActive(true);

		ButtonEvents.AddClickEvent(loginButton, ClickedLogin);
		ButtonEvents.AddClickEvent(resetPasswordButton, ClickedResetPassword);
		ButtonEvents.AddClickEvent(backButton, Hide);
	}

	void ClickedLogin()
	{
		authenticationManager.LogoutThenAuthenticateAndLoadData(false, "email", emailInput.text, passwordInput.text, () =>
		{
			Hide();
			if (onComplete != null)
				onComplete();
		}, (string error) =>
		{
			warning.text = error;
		});
	}

	void ClickedResetPassword()
	{
		authenticationManager.ResetPassword(emailInput.text, (string message) =>
		{
			warning.text = message;
		}, (string error) =>
		{
			warning.text = error;
		});
	}

	/// <summary>
	/// The back button also lands here, closing the panel without running onComplete.
	/// </summary>
	void Hide()
	{
		ButtonEvents.RemoveClickEvent(loginButton);
		ButtonEvents.RemoveClickEvent(resetPasswordButton);
		ButtonEvents.RemoveClickEvent(backButton);
		gameObject.SetActive(false);
	}
}
