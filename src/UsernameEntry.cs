/*
 * Screen for choosing an online player name. Show fills the input with a default name, blanked if
 * it contains any character outside ASCII letters and digits. The go button is enabled only while
 * the text length lies within the DataManager limits and every character is allowed. Go sends the
 * name to brainCloud. On success, the name the server returns, if any, is stored in playerData,
 * the screen hides and the success callback runs. On failure, a warning shows the server's message
 * or a localised error.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UsernameEntry : MonoBehaviour
{
    public PlayerData               playerData;
    public AuthenticationManager    authenticationManager;

	public InputField       usernameInput;
	public TextMeshProUGUI  warning;
    public Button			goButton;

    public GameObject               loadingSpinner;

    private bool                    showing;
    private Action                  onSuccess;

    /// <summary>
    /// Each character is checked with a one-character Substring lookup. An empty name returns
    /// false, and a null name throws on Length.
    /// </summary>
    private static string validCharacters = "0123456789aAbBcCdDeEfFgGhHiIjJkKlLmMnNOoPpQqRrSsTtUuVvWwXxYyZz";
    public static bool NameContainsValidCharactersOnly(string username)
    {
        if (username.Length <= 0)
        {
            return false;
        }

        for (int i = 0; i < username.Length; i++)
        {
            string c = username.Substring(i, 1);
            if (!validCharacters.Contains(c))
            {
                return false;
            }
        }

        return true;
    }

    public void Show(string defaultUsername, Action successFunc)
    {
        // A second Show while already showing is ignored, so the first call's callback stays in
        // place.
        if (showing)
        {
            return;
        }

        showing = true;

        onSuccess = successFunc;

        goButton.interactable = false;

        HideWarning();

        usernameInput.onValueChanged.AddListener((string v) => InputChanged());

        // Example: a default with a disallowed character becomes empty, which then fails the
        // minimum-length check unless that minimum is 0.
        if (defaultUsername != string.Empty && !NameContainsValidCharactersOnly(defaultUsername))
        {
            defaultUsername = string.Empty;
        }
        // Assigned after the listener is added so that a valid default can run InputChanged and
        // enable the go button. A field that already holds this text fires no change, so the
        // check also runs here.
        usernameInput.text = defaultUsername;
        InputChanged();

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        if (!showing)
        {
            return;
        }

        showing = false;

        ButtonEvents.RemoveClickEvent(goButton);

        gameObject.SetActive(false);

        HideSpinner();
    }

    private void ClickedGo()
	{
        ShowSpinner();
        UpdatePlayerNameOnServer();
	}

    private void UpdatePlayerNameOnServer()
    {
        // The text is captured when the request starts, so edits made while it is pending do not
        // change what is sent or stored.
        string newPlayerName = usernameInput.text;
        BrainCloudWrapper.GetBC().PlayerStateService.UpdatePlayerName(newPlayerName,
            (responseData, cbObject) =>
            {
                OurLog.Log("Player name updated successfully! Response: " + responseData);

                // The response may carry a filtered player name; if so, use it locally.
                JSONObject msgJson = JsonIdleHelper.GetDataFromJSONResponse(responseData);

                if (msgJson.keys.Contains("playerName"))
                {
                    // When present, the server's name replaces the submitted one after passing
                    // through SanitiseStringExtents.
                    newPlayerName = JsonIdleHelper.SanitiseStringExtents(msgJson["playerName"].ToString());
                }

				playerData.SetPlayerName(newPlayerName);

                // Hide also hides the spinner, so onSuccess runs with the screen already closed.
                Hide();

                if (onSuccess != null)
                {
                    onSuccess();
                }
            },
            (statusCode, reasonCode, statusMessage, cbObject) =>
            {
                string error = "Update player name failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
                OurLog.Log(error);

                string warningMessage = Localisation.LocString("ONLINE_NAME_UPDATE_ERROR");
                // If the status message has a status_message element, its sanitised text replaces
                // the localised fallback.
                JSONObject json = JsonIdleHelper.GetElementFromJSONResponse(statusMessage, "status_message");

                if (json != null)
                {
                    warningMessage = JsonIdleHelper.SanitiseString(json.ToString());
                }

                ShowWarning(warningMessage);

                // The screen stays open with the spinner hidden, so the player can edit the name
                // and try again.
                HideSpinner();
            }, null);
    }

    public void InputChanged()
    {
        if (InputValid(usernameInput.text))
        {
            EnableLogin();
        }
        else
        {
            DisableLogin();
        }
    }

    private bool InputValid(string username)
    {
        if (username == null)
        {
            return false;
        }

        // Both bounds are inclusive. With a minimum of 3 and a maximum of 16, lengths 3 to 16
        // pass.
        if (username.Length < DataManager.IntConstants["C_OnlineUsernameMinLength"])
        {
            return false;
        }

        if (username.Length > DataManager.IntConstants["C_OnlineUsernameMaxLength"])
        {
            return false;
        }

        if (!NameContainsValidCharactersOnly(username))
        {
            return false;
        }

        return true;
    }

    private void EnableLogin()
    {
        EnableButton(goButton, ClickedGo);
    }

	private void DisableLogin()
	{
        DisableButton(goButton);
	}

    /// <summary>
    /// Called on every change of the text while it is valid, so the click handler is added again on
    /// each such change.
    /// </summary>
    private static void EnableButton(Button button, Action onClicked)
    {
        button.interactable = true;
        ButtonEvents.AddClickEvent(button, onClicked);
    }

    private static void DisableButton(Button button)
    {
        button.interactable = false;
        ButtonEvents.RemoveClickEvent(button);
    }

	private void ShowSpinner()
	{
		loadingSpinner.SetActive(true);
	}

	private void HideSpinner()
	{
		loadingSpinner.SetActive(false);
	}

	private void ShowWarning(string message)
    {
        warning.text = message;
        warning.gameObject.SetActive(true);
    }

    private void HideWarning()
    {
        warning.text = string.Empty;
        warning.gameObject.SetActive(false);
    }
}
