/*
 * Signs the player in to brainCloud, either as a real account or as a device pseudo-user keyed by
 * a temporary player ID, and drives the sign-in, username and save-conflict panels around that. A
 * real account uses email, Facebook, Game Center, Google Play, Steam or universal credentials kept
 * in PlayerData. Callers enter through Authenticate, AuthenticateAndLoadData, Reauthenticate or
 * the Show... methods. These reach AuthenticateAndCreateAccount or PseudoAuthenticate, and
 * AuthenticateRelevant then resolves a token and dispatches to a per-provider Authenticate method.
 * Provider Authenticate, Attach and Merge calls end in AuthenticateSuccess or AuthenticateFailed,
 * which set the authenticated flag, profile ID, cached brainCloud name and shadow-ban state.
 * Retryable failures draw on one shared countdown, so where it is reset decides how many attempts
 * a flow gets.
 */
using System;
using UnityEngine;

/// <summary>
/// Public fields are wired up in the scene. Most methods are asynchronous and report through
/// onComplete, onFailed and onProgress callbacks. A null callback is skipped, except in
/// ResetPassword and GetTokenIfRequired, which invoke theirs without checks.
/// </summary>
public class AuthenticationManager : MonoBehaviour
{
	/// <summary>
	/// GetTestAuthMethod turns each value except None into the lowercase key that
	/// AuthenticateRelevant switches on.
	/// </summary>
	public enum AuthenticationMethod
	{
		None,
		Amazon,
		Email,
		Facebook,
		GameCenter,
		GooglePlay,
		Universal
	}

	/// <summary>
	/// Test credentials set in the Inspector and read through the static GetTest... accessors,
	/// which return empty strings when no instance can be found.
	/// </summary>
	public string testPlayerId = string.Empty;
	public string testPassword = string.Empty;
	public AuthenticationMethod testAuthMethod;
	public OnlineClient onlineClient;
	public SaveManager saveManager;
	public FacebookHelper facebook;
	public PlayerData playerData;
	public Matchmaking matchmaking;
	public DataManager dataManager;
	public Authentication authenticationPanel;
	public LoginPanel loginPanel;
	public UsernameEntry usernamePanel;
	public SaveConflictPanel saveConflictPanel;
	public SimplePopup progressPopup;
	/// <summary>
	/// Set only by the Action overload of ShowSyncingPopup and cleared by HideSyncingPopup;
	/// SetSyncingPopupText returns early and schedules nothing while it is false.
	/// </summary>
	private bool showingSyncingPopup;
	/// <summary>
	/// Holds what saveConflictPanel.ShowIfShould last reported, so Hide and HideConflictPopup only
	/// hide a panel that was reported as shown.
	/// </summary>
	private bool showingConflictPopup;
	/// <summary>
	/// Run by RefreshSyncing whenever the online client asks for a refresh while the syncing popup
	/// is up; cleared on hide.
	/// </summary>
	private Action syncingRefreshFunc;
	/// <summary>
	/// Filled by GetInstance on the first successful lookup; the static accessors and DeleteProfile
	/// read through it.
	/// </summary>
	private static AuthenticationManager instance = null;
	/// <summary>
	/// Only half of the signed-in test: Authenticated also requires a non-empty online profile ID.
	/// </summary>
	private bool authenticated;
	/// <summary>
	/// While true, AuthenticateAndCreateAccount turns new requests away with a busy error instead
	/// of starting a second sign-in.
	/// </summary>
	private bool authenticating;
	/// <summary>
	/// Raised by AuthenticateSuccess when the player's statistics report shadowBanned as 1; nothing
	/// in this class sets it back to false.
	/// </summary>
	public static BeardyBool ShadowBanned = false;
	/// <summary>
	/// Attempts left in the current retry countdown, shared by every provider sign-in, attach,
	/// merge, detach and pseudo sign-in on this instance.
	/// </summary>
	private int timeoutReattempts;
	/// <summary>
	/// Start value of the countdown: with 2, a retryable failure is resent once and the second
	/// retryable failure is final.
	/// </summary>
	private int TimeoutRetryMaxAttempts = 2;
	/// <summary>
	/// brainCloud player name taken from the last successful sign-in response, held until
	/// GameLoaded applies it and clears it.
	/// </summary>
	private string braincloudName = string.Empty;

	/// <summary>
	/// Returns whether an instance is available rather than the instance itself. On the first call
	/// it looks up the GameObject named "Authentication" and caches its component. A missing object
	/// or component leaves the cache null, so the lookup simply runs again on the next call.
	/// </summary>
	public static bool GetInstance()
	{
		if (instance != null)
			return true;

		GameObject authManagerGo = GameObject.Find("Authentication");
		if (authManagerGo == null)
			return false;

		instance = authManagerGo.GetComponent<AuthenticationManager>();
		if (instance == null)
			return false;

		return true;
	}

	/// <summary>
	/// Example: testAuthMethod set to GooglePlay returns "googleplay". None, or no instance in the
	/// scene, returns an empty string, which AuthenticateRelevant's switch would route to
	/// universal.
	/// </summary>
	public static string GetTestAuthMethod()
	{
		if (GetInstance() == false)
			return string.Empty;

		if (instance.testAuthMethod == AuthenticationMethod.Amazon)
			return "amazon";
		else if (instance.testAuthMethod == AuthenticationMethod.Email)
			return "email";
		else if (instance.testAuthMethod == AuthenticationMethod.Facebook)
			return "facebook";
		else if (instance.testAuthMethod == AuthenticationMethod.GameCenter)
			return "gamecenter";
		else if (instance.testAuthMethod == AuthenticationMethod.GooglePlay)
			return "googleplay";
		else if (instance.testAuthMethod == AuthenticationMethod.Universal)
			return "universal";
		else
			return string.Empty;
	}

	public static string GetTestPlayerId()
	{
		if (GetInstance() == false)
			return string.Empty;

		return instance.testPlayerId;
	}

	public static string GetTestPassword()
	{
		if (GetInstance() == false)
			return string.Empty;

		return instance.testPassword;
	}

	/// <summary>
	/// Each hide runs only if its flag says the popup is up; both hide methods reset their own flag
	/// as well.
	/// </summary>
	public void Hide()
	{
		if (showingSyncingPopup)
			HideSyncingPopup();
		if (showingConflictPopup)
			HideConflictPopup();
	}

	/// <summary>
	/// Ends with global properties loaded. An existing session that has a profile ID is reused, and
	/// progress is reported once before GetGlobalProperties. Otherwise the cached and stored
	/// brainCloud IDs are dropped first and the player signs in as the stored real user or as a
	/// pseudo-user. GetGlobalProperties receives the caller's callbacks, so its outcome is the
	/// caller's outcome.
	/// </summary>
	public void Authenticate(Action onComplete, Action<string> onFailed, Action onProgress)
	{
		OurLog.Log("Authenticate");

		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (Authenticated())
		{
			if (progressFunc != null)
				progressFunc();
			// On this path no sign-in runs; failedFunc only fires if fetching the global
			// properties fails.
			onlineClient.GetGlobalProperties(completeFunc, failedFunc, progressFunc);
			return;
		}

		// Runs before choosing a path so neither the real nor the pseudo sign-in can pick up a
		// profile ID the wrapper kept from an earlier run.
		LogoutLocally();

		AuthenticateOrPseudoAuthenticate(() =>
		{
			if (progressFunc != null)
				progressFunc();
			
			onlineClient.GetGlobalProperties(completeFunc, failedFunc, progressFunc);
		}, failedFunc, progressFunc);
	}

	/// <summary>
	/// Chooses the path by HaveRealUser. A stored player ID with brainCloud sign-in available goes
	/// to AuthenticateAndCreateAccount without forcing account creation; anything else becomes a
	/// pseudo sign-in.
	/// </summary>
	void AuthenticateOrPseudoAuthenticate(Action onComplete, Action<string> onFailed, Action onProgress)
	{
		OurLog.Log("AuthenticateOrPseudoAuthenticate");

		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		bool weShouldPseudoAuthenticate = true;

		if (HaveRealUser() == true)
			weShouldPseudoAuthenticate = false;

		if (weShouldPseudoAuthenticate == true)
		{
			// We want to pseudo-authenticate.  Set the playerId to empty so that we will.
			PlayerData.SetPlayerId(string.Empty);
			// The empty player ID keeps HaveRealUser false afterwards, so neither
			// AuthenticateAndCreateAccount nor SignedInToRealAccount can treat this session as a
			// real account.
			PseudoAuthenticate(completeFunc, failedFunc, progressFunc);
		}
		else
		{
			bool forceCreateAccount = false; 
			AuthenticateAndCreateAccount(forceCreateAccount, completeFunc, failedFunc, progressFunc);
		}
	}

	/// <summary>
	/// For a stored real user, it signs in and downloads the remote save, then runs the username
	/// and conflict checks. On any failure, or with no real user, it falls back to the sign-in
	/// panels. goOnlineWhenComplete makes the final step also call onlineClient.ClickedSeason after
	/// onComplete. The real-user test here is the online client's own HaveRealUser, not this
	/// class's.
	/// </summary>
	public void AuthenticateOrPromptAndDownloadDataIfShould(bool goOnlineWhenComplete, Action onComplete)
	{
		Action completeFunc = onComplete;
		bool shouldGoOnlineWhenComplete = goOnlineWhenComplete;

		if (onlineClient.HaveRealUser())
		{
			// false means an existing account is required; account creation is not forced here.
			AuthenticateAndLoadData(false, () =>
			{
				ShowConflictPopupIfShould(string.Empty, () =>
				{
					if (completeFunc != null)
						completeFunc();
					if (shouldGoOnlineWhenComplete)
						onlineClient.ClickedSeason();
				});

			}, (string error) =>
			{
				// Every sign-in or download error, including the busy and no-connection
				// rejections, sends the player to the sign-in choice instead of being reported to
				// the caller.
				ShowAuthenticationAndConflictIfShould(shouldGoOnlineWhenComplete, completeFunc);

			}, null);
		}
		else
		{
			ShowAuthenticationAndConflictIfShould(shouldGoOnlineWhenComplete, completeFunc);
		}
	}

	/// <summary>
	/// Returns whether a panel is now waiting on the player. With a real signed-in user, that is
	/// whether the conflict popup opened; otherwise it is always true because the sign-in panel is
	/// shown. The wrapped completeFunc runs onComplete and then, if asked, ClickedSeason, and is
	/// handed on so the same finish runs at the end of whichever path the player takes.
	/// </summary>
	public bool ShowAuthenticationAndConflictIfShould(bool goOnlineWhenComplete, Action onComplete)
	{
		bool shouldGoOnlineWhenComplete = goOnlineWhenComplete;
		Action doOnComplete = onComplete;
		Action completeFunc = () =>
		{
			if (doOnComplete != null)
				doOnComplete();
			if (shouldGoOnlineWhenComplete)
				onlineClient.ClickedSeason();
		};

		// The sign-in choice is skipped only when the online client reports both a session and a
		// real user; a pseudo session still gets the panel.
		if (onlineClient.Authenticated() && onlineClient.HaveRealUser())
		{
			ShowConflictPopupIfShould(string.Empty, completeFunc);
			// When no conflict popup opens, ShowConflictPopupIfShould has already run completeFunc
			// through the panel, and false is returned.
			return showingConflictPopup;
		}

		// The sign-in options.
		authenticationPanel.Show(() =>
		{
			// If they hit back, just show the login panel.
			ShowLoginPanelAndConflictIfShould(completeFunc);

		}, (string username) =>
		{
			// The username chosen in the sign-in panel is passed on so the username entry can
			// start from it.
			ShowConflictPopupIfShould(username, completeFunc);
		});

		return true;
	}

	/// <summary>
	/// Shows the password login panel. Its completion continues into the username and conflict
	/// checks with no username preset.
	/// </summary>
	public void ShowLoginPanelAndConflictIfShould(Action onComplete)
	{
		Action completeFunc = onComplete;

		// The password login panel.
		loginPanel.Show(() =>
		{
			ShowConflictPopupIfShould(string.Empty, completeFunc);
		});
	}

	/// <summary>
	/// Returns true when a panel is left open for the player. Without a real user there is nothing
	/// to reconcile, so onComplete runs at once and false is returned. Otherwise, a player with no
	/// name in either the online client or PlayerData is sent through the username panel first. The
	/// conflict check runs after that panel closes.
	/// </summary>
	public bool ShowConflictPopupIfShould(string username, Action onComplete)
	{
		Action completeFunc = onComplete;

		if (onlineClient.HaveRealUser() == false)
		{
			if (completeFunc != null)
				completeFunc();
			return false;
		}

		if (ShouldShowUsernameEntry())
		{
			// If they don't have a username yet show the username entry panel.
			ShowUsernameEntry(username, () => { DoShowConflictPopupIfShould(completeFunc); });
			// Returns true before the username panel finishes, so showingConflictPopup is only
			// updated once the player has entered a name.
			return true;
		}
		
		return DoShowConflictPopupIfShould(completeFunc);
	}

	/// <summary>
	/// saveConflictPanel.ShowIfShould takes onComplete and reports whether it showed; that result
	/// becomes the flag Hide and HideConflictPopup rely on.
	/// </summary>
	bool DoShowConflictPopupIfShould(Action onComplete)
	{
		// See if there are any conflicts in the data.
		showingConflictPopup = saveConflictPanel.ShowIfShould(onComplete);
		return showingConflictPopup;
	}

	public void HideConflictPopup()
	{
		if (showingConflictPopup == false)
			return;

		showingConflictPopup = false;
		// The flag is cleared before the panel is hidden, so a callback raised during the hide
		// sees the popup as already closed.
		saveConflictPanel.Hide();
	}

	/// <summary>
	/// True only when neither the online client nor PlayerData has a non-empty player name; the
	/// online client's name is checked first.
	/// </summary>
	bool ShouldShowUsernameEntry()
	{
		string username = onlineClient.GetPlayerName();
		if (string.IsNullOrEmpty(username) == false)
			return false;

		username = playerData.GetPlayerName();
		if (string.IsNullOrEmpty(username) == false)
			return false;

		return true;
	}

	void ShowUsernameEntry(string username, Action onComplete)
	{
		usernamePanel.Show(username, onComplete);
	}

	/// <summary>
	/// Message-only overload. It first tears down any refreshing popup, which cancels its timers,
	/// then shows messageText. It leaves showingSyncingPopup false, so a later call to the Action
	/// overload is not blocked by it.
	/// </summary>
	public void ShowSyncingPopup(string messageText)
	{
		if (showingSyncingPopup)
			HideSyncingPopup();
		progressPopup.Show(messageText);
	}

	/// <summary>
	/// Refreshing overload, ignored while one is already up. The flag and refresh callback must be
	/// set before SetSyncingPopupText, which returns an empty string and schedules nothing while
	/// the flag is false. The Go Back button is wired to HideSyncingPopup.
	/// </summary>
	public void ShowSyncingPopup(Action onRefresh)
	{
		if (showingSyncingPopup == true)
			return;

		showingSyncingPopup = true;
		syncingRefreshFunc = onRefresh;
		string bodyText = SetSyncingPopupText();
		progressPopup.Show(bodyText, Localisation.LocString("BUTTON_GO_BACK"), HideSyncingPopup);
	}

	public void HideSyncingPopup()
	{
		// Invoke and CancelInvoke find methods by name, so these strings must keep matching the
		// method names SetSyncingPopupText and RefreshSyncing.
		CancelInvoke("SetSyncingPopupText");
		CancelInvoke("RefreshSyncing");

		showingSyncingPopup = false;
		syncingRefreshFunc = null;
		progressPopup.Hide();
	}

	/// <summary>
	/// Polls the online client for the current text and two flags returned through ref parameters.
	/// Retry schedules this method again in one second, and refresh schedules RefreshSyncing in one
	/// second. Polling continues only while the client keeps setting the flags and the popup stays
	/// up. Example: retry true and refresh false updates the text every second with no refresh
	/// calls.
	/// </summary>
	string SetSyncingPopupText()
	{
		if (showingSyncingPopup == false)
			return string.Empty;

		bool retry = false;
		bool refresh = false;
		string bodyText = onlineClient.OnlineSyncingPopupText(ref retry, ref refresh);
		// The text is also written straight into the popup's body so the scheduled calls update an
		// already open popup.
		progressPopup.bodyText.text = bodyText;

		if (retry == true)
			Invoke("SetSyncingPopupText", 1f);

		if (refresh == true)
			Invoke("RefreshSyncing", 1f);

		return bodyText;
	}

	/// <summary>
	/// Invoked by name one second after a refresh request; a hidden popup has already had both its
	/// callback and its pending invokes cleared.
	/// </summary>
	void RefreshSyncing()
	{
		if (syncingRefreshFunc != null)
			syncingRefreshFunc();
	}

	/// <summary>
	/// Saves the credentials that AuthenticateAndCreateAccount and Reauthenticate read back. A null
	/// token is stored as an empty string. Only the method and player ID go to the log.
	/// </summary>
	public void SetPlayerPrefs(string authMethod, string playerId, string token)
	{
		OurLog.Log("SetPlayerPrefs authMethod: " + authMethod + ", playerId: " + playerId);
		PlayerData.SetAuthMethod(authMethod);
		PlayerData.SetPlayerId(playerId);
		PlayerData.SetPassword(token == null ? string.Empty : token);
	}

	/// <summary>
	/// Empties all three saved credentials. HaveRealUser is false afterwards, so the next
	/// Authenticate pseudo-authenticates.
	/// </summary>
	public void ClearLoginPrefs()
	{
		OurLog.Log("ClearLoginPrefs");
		PlayerData.SetPlayerId(string.Empty);
		PlayerData.SetPassword(string.Empty);
		PlayerData.SetAuthMethod(string.Empty);
	}

	/// <summary>
	/// Clears the profile ID, anonymous ID and authentication type the brainCloud wrapper keeps
	/// between runs. It is called on local logout and on every failure routed through
	/// AuthenticateFailed.
	/// </summary>
	void ResetStoredBraincloudDetails()
	{
		BrainCloudWrapper.GetInstance().ResetStoredProfileId();
		BrainCloudWrapper.GetInstance().ResetStoredAnonymousId();
		BrainCloudWrapper.GetInstance().ResetStoredAuthenticationType();
	}

	/// <summary>
	/// Makes no logout call directly; the provider Authenticate methods it reaches call LogOut
	/// themselves. For Facebook while already on a real account, the identity is attached to that
	/// account, and only then are the prefs saved and the data loaded. If the attach left a real
	/// session, AuthenticateAndCreateAccount completes at once and the remote save is fetched. In
	/// every other case the prefs are overwritten first and used to sign in.
	/// </summary>
	public void LogoutThenAuthenticateAndLoadData(bool forceCreateAccount, string authMethod, string playerId, string password, Action onComplete, Action<string> onFailed)
	{
		bool createAccount = forceCreateAccount;
		string thisAuthMethod = authMethod;
		string thisPlayerId = playerId;
		string thisPassword = password;
		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;

		// A player already signed in to a real account has Facebook linked to that account, and
		// signs in with Facebook from then on.
		if (thisAuthMethod == "facebook" && SignedInToRealAccount())
		{
			AttachFacebook(createAccount, thisPlayerId, thisPassword, (JSONObject userData) =>
			{
				// Prefs are written only after a successful attach, so a failed attach leaves the
				// previous credentials in place.
				SetPlayerPrefs(thisAuthMethod, thisPlayerId, thisPassword);
				PlayerData.SetUsingFacebook(true);
				AuthenticateAndLoadData(createAccount, completeFunc, failedFunc, null);
			}, (int reasonCode, string error) =>
			{
				// The attach's reason code is dropped here; only the message reaches the caller.
				if (failedFunc != null)
					failedFunc(error);
			}, null);
			return;
		}

		// Written before signing in because AuthenticateAndCreateAccount reads the method, ID and
		// password back from PlayerData rather than taking them as arguments.
		SetPlayerPrefs(thisAuthMethod, thisPlayerId, thisPassword);

		AuthenticateAndLoadData(createAccount, () =>
		{
			if (completeFunc != null)
				completeFunc();

		}, failedFunc, null);
	}

	/// <summary>
	/// Signs in, then fetches the remote save through saveManager.GetRemoteSaveData, passing
	/// onCompleteOffline on to that call. When account creation is forced,
	/// saveManager.SetAllowConflict is called before any request is sent. Sign-in failures reach
	/// onFailed without the save fetch.
	/// </summary>
	public void AuthenticateAndLoadData(bool forceCreateAccount, Action onComplete, Action<string> onFailed, Action onCompleteOffline)
	{
		Action completeFunc = onComplete;
		Action completeOfflineFunc = onCompleteOffline;
		Action<string> failedFunc = onFailed;

		if (forceCreateAccount == true)
			saveManager.SetAllowConflict();

		AuthenticateAndCreateAccount(forceCreateAccount, () =>
		{
			saveManager.GetRemoteSaveData(true, true, completeFunc, failedFunc, completeOfflineFunc, null);
		}, failedFunc, null);
	}

	public bool Authenticating()
	{
		return authenticating;
	}

	public void SetAuthenticating(bool newAuthenticating)
	{
		authenticating = newAuthenticating;
	}

	/// <summary>
	/// Needs both the flag set by AuthenticateSuccess and a non-empty profile ID in the online
	/// client. Clearing the profile ID, as the private PseudoAuthenticate does, makes this false
	/// even while the flag is still set.
	/// </summary>
	public bool Authenticated()
	{
		// Fix for where every so often the local user thinks they have authenticated fine by the profile was never read, so there is
		// no profile ID saved.
		if (authenticated == true && onlineClient.GetOnlineProfileId() != string.Empty)
			return true;
		return false;
	}

	public void SetAuthenticated(bool newAuthenticated)
	{
		authenticated = newAuthenticated;
	}

	/// <summary>
	/// Clears only the busy flag; the authenticated flag is left as it is.
	/// </summary>
	public void ResetAuthenticationFlags()
	{
		SetAuthenticating(false);
	}

	/// <summary>
	/// A real user needs brainCloud sign-in to be possible and a non-empty stored player ID; the
	/// auth method and password are not checked. Example: a saved Facebook method with an empty
	/// player ID counts as no real user here.
	/// </summary>
	public bool HaveRealUser()
	{
		if (onlineClient.CanSignIntoBraincloud() == false)
			return false;

		string playerId = PlayerData.GetPlayerId();
		if (string.IsNullOrEmpty(playerId))
			return false;

		return true;
	}

	// All three conditions are needed. A non-empty temporary id means the current session came
	// from PseudoAuthenticate, which restores that id after success, so a real sign-in must still run.
	bool SignedInToRealAccount()
	{
		return Authenticated() == true && HaveRealUser() == true && string.IsNullOrEmpty(PlayerData.GetTemporaryPlayerId());
	}

	/// <summary>
	/// Affects local state only; the server session stays until LogOut calls the player state
	/// service.
	/// </summary>
	void LogoutLocally()
	{
		// Delete memory stored, cached profile ID.
		BrainCloudWrapper.GetBC().AuthenticationService.ClearSavedProfileID();
		
		// Delete locally stored profile ID so that is is not automatically used next time we log in.
		ResetStoredBraincloudDetails();
	}

	/// <summary>
	/// Clears local IDs, then asks brainCloud to end the server session. A failure whose reason
	/// code the online client marks as needing reauthentication is treated as success and runs
	/// onComplete. Any other failure passes the reason code and message to onFailed. The provider
	/// Authenticate methods wrap their request in this call.
	/// </summary>
	public void LogOut(Action onComplete, Action<int, string> onFailed)
	{ 
		Action completeFunc = onComplete;
		Action<int, string> failedFunc = onFailed;

		LogoutLocally();

		BrainCloudWrapper.GetBC().GetPlayerStateService().Logout(
			(string responseData, object cbObject) =>
			{
				OurLog.Log("Logged out");

				if (completeFunc != null)
					completeFunc();
			},
			(statusCode, reasonCode, statusMessage, cbObject) =>
			{
				string message = "LogOut failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
				OurLog.Log(message);
				
				if (onlineClient.ReasonCodeNeedsReauthenticating(reasonCode) == true)
				{
					if (completeFunc != null)
						completeFunc();
				}
				else
				{
					if (failedFunc != null)
						failedFunc(reasonCode, statusMessage);
				}
			});
	}

	/// <summary>
	/// Signs in again with the stored credentials, or with forced ones for testing. Stored values
	/// fill in only when forceMethod is empty; even then, a non-empty forced ID or token wins.
	/// Example: forceMethod "email" with an empty forceId sends an empty ID. Unlike
	/// AuthenticateAndCreateAccount, there is no busy or connection guard. With no real user, it
	/// falls back to a pseudo sign-in with the same callbacks.
	/// </summary>
	public void Reauthenticate(Action onComplete, Action<string> onFailed, string forceMethod = "", string forceId = "", string forceToken = "")
	{
		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;

		// Allow the user to force a user for testing.
		if (string.IsNullOrEmpty(forceMethod))
		{
			forceMethod = PlayerData.GetAuthMethod();
			if (string.IsNullOrEmpty(forceId))
				forceId = PlayerData.GetPlayerId();
			if (string.IsNullOrEmpty(forceToken))
				forceToken = PlayerData.GetPassword();
		}

		if (HaveRealUser())
		{
			AuthenticateRelevant(forceMethod, false, forceId, forceToken, (JSONObject userData) =>
			{
				// On success the user data is stored and matchmaking is switched back on before
				// the caller hears of it.
				onlineClient.braincloudUserData.SetData(userData);
				matchmaking.EnableMatchmaking();
				if (completeFunc != null)
					completeFunc();
			}, (int errorCode, string error) =>
			{
				// A failed reauthentication tells the online client to go offline before the
				// caller is told.
				onlineClient.SetShouldGoOffline(true);
				if (failedFunc != null)
					failedFunc(error);
			}, null);
		}
		else
		{
			// We don't have a save-worthy user... log in as a unique pseudo-user for this device.
			PseudoAuthenticate(onComplete, onFailed, null);
		}
	}

	/// <summary>
	/// Central real-account sign-in, with guards in order. An existing real session completes at
	/// once. A sign-in already running, or a game started without a connection, fails. A blank
	/// player ID fails unless the method is Facebook, where GetTokenIfRequired can get the IDs from
	/// a Facebook login. Only after the guards is brainCloud initialised and gotOnlineData reset.
	/// </summary>
	public void AuthenticateAndCreateAccount(bool forceCreateAccount, Action onComplete, Action<string> onFailed, Action onProgress)
	{
		OurLog.Log("AuthenticateAndCreateAccount");

		if (SignedInToRealAccount())
		{
			OurLog.Log("AuthenticateAndCreateAccount A");

			if (onComplete != null)
				onComplete();
			return;
		}

		OurLog.Log("AuthenticateAndCreateAccount B");

		if (Authenticating() == true)
		{
			OurLog.Log("AuthenticateAndCreateAccount C");

			if (onFailed != null)
				onFailed("AuthenticateAndLoadData busy");
			return;
		}
		
		OurLog.Log("AuthenticateAndCreateAccount D");

		if (DataManager.StartedWithConnection == false)
		{
			OurLog.Log("AuthenticateAndCreateAccount E");

			if (onFailed != null)
				onFailed(Localisation.LocString("NEED_CONNECTION"));
			return;
		}
		
		OurLog.Log("AuthenticateAndCreateAccount F");

		string authMethod = PlayerData.GetAuthMethod();
		string playerId = PlayerData.GetPlayerId();
		string password = PlayerData.GetPassword();
		if (string.IsNullOrEmpty(playerId) && authMethod != "facebook")
		{
			OurLog.Log("AuthenticateAndCreateAccount G");

			if (onFailed != null)
				onFailed("playerId is blank");
			return;
		}

		OurLog.Log("AuthenticateAndCreateAccount H");

		onlineClient.InitialiseBrainCloud();
		onlineClient.gotOnlineData = false;

		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		OurLog.Log("AuthenticateAndCreateAccount I");

		AuthenticateRelevant(authMethod, forceCreateAccount, playerId, password, (JSONObject userData) =>
		{
			OurLog.Log("AuthenticateAndCreateAccount J");

			// The user data is stored on the online client before completeFunc runs, so completion
			// handlers can read it.
			onlineClient.braincloudUserData.SetData(userData);
			if (completeFunc != null)
				completeFunc();
		},
		(int errorCode, string error) =>
		{
			OurLog.Log("AuthenticateAndCreateAccount K");

			// failedFunc runs before ClearLoginPrefs, so failure handlers still see the rejected
			// credentials. Afterwards HaveRealUser is false, and the next Authenticate becomes a
			// pseudo sign-in.
			ResetAuthenticationFlags();
			if (failedFunc != null)
				failedFunc(error);
			ClearLoginPrefs();
		}, progressFunc);

		OurLog.Log("AuthenticateAndCreateAccount L");

		// Marks a sign-in as running; the failure handler above resets it.
		SetAuthenticating(true);
	}

	/// <summary>
	/// Resets the retry countdown, resolves the ID and token for the method, then dispatches to
	/// that provider's Authenticate method. Unknown or empty method strings fall through to
	/// universal. Game Center receives only the ID; the token is dropped.
	/// </summary>
	public void AuthenticateRelevant(string authMethod, bool forceCreateAccount, string userId, string passwordOrToken, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		OurLog.Log("AuthenticateRelevant");
		bool thisForce = forceCreateAccount;
		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;
		ResetRetryingAttempts();

		GetTokenIfRequired(authMethod, userId, passwordOrToken, (string newUserId, string newToken) =>
		{
			switch (authMethod)
			{
				case "email":
					AuthenticateEmail(thisForce, newUserId, newToken, completeFunc, failedFunc, progressFunc);
					break;
				case "facebook":
					AuthenticateFacebook(thisForce, newUserId, newToken, completeFunc, failedFunc, progressFunc);
					break;
				case "gamecenter":
					AuthenticateGameCenter(thisForce, newUserId, completeFunc, failedFunc, progressFunc);
					break;
				case "googleplay":
					AuthenticateGoogle(thisForce, newUserId, newToken, completeFunc, failedFunc, progressFunc);
					break;
				case "steam":
					AuthenticateSteam(thisForce, newUserId, newToken, completeFunc, failedFunc, progressFunc);
					break;
				case "universal":
					AuthenticateUniversal(thisForce, newUserId, newToken, completeFunc, failedFunc, progressFunc);
					break;
				default:
					AuthenticateUniversal(thisForce, newUserId, newToken, completeFunc, failedFunc, progressFunc);
					break;
			}
		});
	}

	/// <summary>
	/// Passes the ID and token for authMethod to onComplete, which must not be null. Most methods
	/// pass the saved values straight through. Facebook without both saved values runs a Facebook
	/// login and passes its user ID and token. Steam keeps the saved ID but replaces the token with
	/// the string GenerateSteamTicket produces.
	/// </summary>
	void GetTokenIfRequired(string authMethod, string savedUserId, string savedToken, Action<string,string> onComplete)
	{
		OurLog.Log("GetTokenIfRequired authMethod: " + authMethod + ", savedUserId: " + savedUserId);

		Action<string, string> completeFunc = onComplete;

		switch (authMethod)
		{
			case "email":
				completeFunc(savedUserId, savedToken);
				break;
			case "facebook":
				// If we have saved credentials ust go for it!
				if (!string.IsNullOrEmpty(savedUserId) && !string.IsNullOrEmpty(savedToken))
				{
					completeFunc(savedUserId, savedToken);
				}
				else
				{
					// A Facebook login error reports an empty ID and token; AuthenticateFacebook
					// then fails with code -1 before any request is sent.
					facebook.FBLogin((string method, string token, string userId, string username) =>
					{
						completeFunc(userId, token);
					}, (string error) =>
					{
						// Error occurred , just send back No toke info and let it pseudo auth
						completeFunc(string.Empty, string.Empty);
					});
				}
				break;
			case "gamecenter":
				completeFunc(savedUserId, savedToken);
				break;
			case "googleplay":
				completeFunc(savedUserId, savedToken);
				break;
			case "steam":
				GenerateSteamTicket((string ticket) =>
				{
					completeFunc(savedUserId, ticket);
				});
				break;
			default:
				completeFunc(savedUserId, savedToken);
				break;
		}
	}

	/// <summary>
	/// Shared success path for every sign-in, and for attach and merge through
	/// ReadPlayerStateAndCompleteAuthentication. It records a sign-in with the online client,
	/// refreshes the server time offset, then reads profileId, playerName and
	/// statistics/shadowBanned from the response. Success is decided afterwards by the online
	/// client's profile ID, not by the response alone. If it is empty, onFailed gets -1 and the
	/// generic login message.
	/// </summary>
	void AuthenticateSuccess(string responseData, object cbObject, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		if (onProgress != null)
			onProgress();

		onlineClient.DidAuthenticateOnce();

		UnbiasedTime.Instance.UpdateTimeOffsetServer();

		// Pass it on to the parent to process.
		JSONObject response = JsonIdleHelper.GetDataFromJSONResponse(responseData);

		if (response.keys.Contains("profileId"))
		{
			string userId = JsonIdleHelper.SanitiseStringExtents(response["profileId"].ToString());
			onlineClient.SetOnlineProfileId(userId);
			OurLog.Log("AuthenticateSuccess, profileId: " + userId);
		}

		if (response.keys.Contains("playerName"))
		{
			string usernameVal = JsonIdleHelper.SanitiseStringExtents(response["playerName"].ToString());
			// Kept only in this field; GameLoaded decides later whether it becomes the player's
			// name.
			braincloudName = usernameVal;
		}

		// Test if they are shadow-banned.
		if (response.keys.Contains("statistics"))
		{
			// Example: shadowBanned of 1 sets the flag; 0, any other number, or text that does not
			// parse as an integer leaves it unchanged.
			JSONObject shadowBannedJson = JsonIdleHelper.ObjectAtPath(response, "statistics/shadowBanned");
			if (shadowBannedJson != null)
			{
				string shadowBannedString = JsonIdleHelper.SanitiseStringExtents(shadowBannedJson.ToString());
				int shadowBanned = 0;
				if (!int.TryParse(shadowBannedString, out shadowBanned))
					shadowBanned = 0;
				if (shadowBanned == 1)
					ShadowBanned = true;
			}
		}

		// Check that we got what we need... which is just the profile ID.
		if (!string.IsNullOrEmpty(onlineClient.GetOnlineProfileId()))
		{
			// Successful authentication, unset temporary player ID.
			PlayerData.SetTemporaryPlayerId(null);

			// The temporary ID was nulled just above. The public PseudoAuthenticate puts it back
			// in its completion callback, which runs inside this call, and that is how pseudo
			// sessions stay distinguishable from real ones.
			SetAuthenticated(true);
			
			if (onComplete != null)
				onComplete(response);
		}
		else
		{
			if (onFailed != null)
				onFailed(-1, Localisation.LocString("ONLINE_LOGIN_GENERIC_ERROR"));
		}
	}

	/// <summary>
	/// Shared failure path. It clears the wrapper's stored IDs so the next attempt starts fresh,
	/// then reports reasonCode with a readable message. The message is the status_message element
	/// parsed from statusMessage when one is found, and otherwise the localised generic login
	/// error.
	/// </summary>
	void AuthenticateFailed(int statusCode, int reasonCode, string statusMessage, object cbObject, Action<int,string> onFailed)
	{
		ResetStoredBraincloudDetails();

		string outString = Localisation.LocString("ONLINE_LOGIN_GENERIC_ERROR");

		JSONObject statusMessageJson = JsonIdleHelper.GetElementFromJSONResponse(statusMessage, "status_message");
		if (statusMessageJson != null)
			outString = JsonIdleHelper.SanitiseString(statusMessageJson.ToString());

		if (onFailed != null)
			onFailed(reasonCode, outString);
	}

	/// <summary>
	/// After an attach or merge there is no new sign-in response, so the player state read by
	/// saveManager is fed through AuthenticateSuccess instead. That sets the profile ID, name,
	/// shadow-ban flag and authenticated flag as a sign-in would. Read failures go straight to
	/// onFailed without AuthenticateFailed.
	/// </summary>
	void ReadPlayerStateAndCompleteAuthentication(Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		saveManager.ReadPlayerState((jsonData) =>
		{
			AuthenticateSuccess(jsonData, null, completeFunc, (int reasonCode, string error) =>
			{
				AuthenticateFailed(reasonCode, reasonCode, error, null, failedFunc);
			}, progressFunc);

		}, failedFunc, progressFunc);
	}

	/// <summary>
	/// Email sign-in. The Facebook, Game Center, Google and universal methods follow the same
	/// pattern. The current profile ID is read first; inside the logout callback the temporary ID
	/// is saved and cleared, test authentication turns off account creation, and the request is
	/// sent. Success deletes the old profile and runs AuthenticateSuccess. Failure restores the
	/// temporary ID, then retries while the shared countdown allows, or reports through
	/// AuthenticateFailed.
	/// </summary>
	void AuthenticateEmail(bool forceCreateAccount, string email, string password, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		OurLog.Log("Authenticating email...");

		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (progressFunc != null)
			progressFunc();

		bool doForceAccount = forceCreateAccount;
		string ourEmail = email;
		string ourPassword = password;
		// Read before LogOut runs, so DeleteProfile later gets the profile that was active before
		// this sign-in.
		string profileId = onlineClient.GetOnlineProfileId();

		// Call LogOut... to ensure we don't get the "already logged in" error.
		LogOut(() =>
		{
			string temporaryId = PlayerData.GetTemporaryPlayerId();
			// Cleared while the request is in flight and restored on failure; on success
			// AuthenticateSuccess nulls it, which marks the session as real.
			PlayerData.SetTemporaryPlayerId(string.Empty);

			if (onlineClient.UsingTestAuthentication() == true)
				forceCreateAccount = false;

			BrainCloudWrapper.GetInstance().AuthenticateEmailPassword(email, password, forceCreateAccount,
				(string responseData, object cbObject) =>
				{
					OurLog.Log("Authenticated email!");

					// Removes the profile that was active before this sign-in through a server
					// script; an empty ID is ignored by DeleteProfile.
					DeleteProfile(profileId);

					AuthenticateSuccess(responseData, cbObject, completeFunc, (int reasonCode, string error) =>
					{
						AuthenticateFailed(reasonCode, reasonCode, error, cbObject, failedFunc);
					}, progressFunc);
				},
				(int statusCode, int reasonCode, string statusMessage, object cbObject) =>
				{
					string message = "AuthenticateEmail failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
					OurLog.Log(message);

					PlayerData.SetTemporaryPlayerId(temporaryId);

					// Example with the countdown reset to 2 by AuthenticateRelevant: the first
					// retryable failure leaves 1 and resends, and the second leaves 0 and reports
					// through AuthenticateFailed.
					if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
					{
						if (ShouldStopRetrying() == true)
							AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
						else
							AuthenticateEmail(doForceAccount, ourEmail, ourPassword, completeFunc, failedFunc, progressFunc);
					}
					else
					{
						AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
					}
				});

		}, failedFunc);
	}


	/// <summary>
	/// Links an email identity to the current account instead of signing in, then re-reads player
	/// state to finish as a sign-in would. A merge or switching-profiles reason merges the two
	/// accounts instead. A duplicate identity logs out and signs in to the account that owns the
	/// email, restoring the temporary ID if that fails. Any other reason goes to
	/// AuthenticateFailed. The Game Center, Google, Steam and universal Attach methods follow the
	/// same pattern.
	/// </summary>
	void AttachEmail(bool forceCreateAccount, string email, string password, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (progressFunc != null)
			progressFunc();

		bool doForceAccount = forceCreateAccount;
		string ourEmail = email;
		string ourPassword = password;

		BrainCloudWrapper.GetBC().GetIdentityService().AttachEmailIdentity(ourEmail, ourPassword,
		(string responseData, object cbObject) =>
		{
			OurLog.Log("Attached Email");

			ReadPlayerStateAndCompleteAuthentication(completeFunc, failedFunc, progressFunc);
		},
		(statusCode, reasonCode, statusMessage, cbObject) =>
		{
			string message = "Attach Email failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
			OurLog.Log(message);
			
			if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
			{
				if (ShouldStopRetrying() == true)
					AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
				else
					AttachEmail(doForceAccount, ourEmail, ourPassword, completeFunc, failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_MergeProfiles || reasonCode == OnlineClient.Reason_SwitchingProfiles)
			{
				// The merge starts with a fresh countdown, so retries spent on the attach do not
				// shorten it.
				ResetRetryingAttempts();
					// completeFunc is only carried on to merge retries and the duplicate-identity
					// fallback; a successful merge finishes through the lambda, which re-reads
					// player state.
					MergeEmail(doForceAccount, ourEmail, ourPassword, completeFunc, 
					() => { ReadPlayerStateAndCompleteAuthentication(completeFunc, failedFunc, progressFunc); },
					failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_DuplicateIdentityType)
			{
				// This will only happen in the case where the user tried to merge with an email account that
				// already exists... The identity is uniquely identified by our-game-id:email so this message
				// means there is already a user with this email address.  In this case, perform an authentication
				// to sign directly into the other user account.

				LogOut(() =>
				{
					string temporaryId = PlayerData.GetTemporaryPlayerId();
					PlayerData.SetTemporaryPlayerId(string.Empty);

					// AuthenticateEmail saves the empty value set just above and restores it on
					// failure; this wrapper then puts back the value from before the attach.
					AuthenticateEmail(doForceAccount, ourEmail, ourPassword, completeFunc, (int code, string error) =>
					{
						PlayerData.SetTemporaryPlayerId(temporaryId);
						if (failedFunc != null)
							failedFunc(code, error);

					}, progressFunc);

				}, failedFunc);
			}
			else
			{
				AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
			}
		});
	}

	/// <summary>
	/// Merges the account that owns this email into the current one. Success runs only onMerged,
	/// while onComplete goes to retries and to the duplicate-identity fallback, which logs out and
	/// signs in directly. Unlike Attach, other failures call onFailed directly, skipping
	/// AuthenticateFailed and its reset of the wrapper's stored IDs.
	/// </summary>
	void MergeEmail(bool forceCreateAccount, string email, string password, Action<JSONObject> onComplete, Action onMerged, Action<int,string> onFailed, Action onProgress)
	{
		Action<JSONObject> completeFunc = onComplete;
		Action mergedFunc = onMerged;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (onProgress != null)
			onProgress();

		bool doForceAccount = forceCreateAccount;
		string ourEmail = email;
		string ourPassword = password;

		BrainCloudWrapper.GetBC().GetIdentityService().MergeEmailIdentity(email, password,
		(string responseData, object cbObject) =>
		{
			OurLog.Log("Merged Email");

			if (mergedFunc != null)
				mergedFunc();
		},
		(statusCode, reasonCode, statusMessage, cbObject) =>
		{
			string message = "Merge Email failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
			OurLog.Log(message);
			
			if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
			{
				if (ShouldStopRetrying() == true)
					AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
				else
					MergeEmail(doForceAccount, ourEmail, ourPassword, completeFunc, mergedFunc, failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_DuplicateIdentityType)
			{
				// This will only happen in the case where the user tried to merge with an email account that
				// already exists... The identity is uniquely identified by our-game-id:email so this message
				// means there is already a user with this email address.  In this case, perform an authentication
				// to sign directly into the other user account.

				LogOut(() =>
				{
					string temporaryId = PlayerData.GetTemporaryPlayerId();
					PlayerData.SetTemporaryPlayerId(string.Empty);

					AuthenticateEmail(doForceAccount, ourEmail, ourPassword, completeFunc, (int code, string error) =>
					{
						PlayerData.SetTemporaryPlayerId(temporaryId);
						if (failedFunc != null)
							failedFunc(code, error);

					}, progressFunc);

				}, failedFunc);

			}
			else
			{
				if (failedFunc != null)
					failedFunc(reasonCode, statusMessage);
			}
		});
	}

	/// <summary>
	/// Same pattern as AuthenticateEmail, with a guard first: an empty user ID or token fails
	/// through AuthenticateFailed with -1 before any progress call or LogOut.
	/// </summary>
	void AuthenticateFacebook(bool forceCreateAccount, string userId, string authToken, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		OurLog.Log("Authenticating with brainCloud using FB. id: " + userId);
		
		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(authToken))
		{
			AuthenticateFailed(-1, -1, "AuthenticateFacebook User ID or Auth Token are empty!", null, failedFunc);
			return;
		}

		if (progressFunc != null)
			progressFunc();

		bool doForceAccount = forceCreateAccount;
		string ourUserId = userId;
		string ourAuthToken = authToken;
		string profileId = onlineClient.GetOnlineProfileId();

		// Call LogOut... to ensure we don't get the "already logged in" error.
		LogOut(() =>
		{
			string temporaryId = PlayerData.GetTemporaryPlayerId();
			PlayerData.SetTemporaryPlayerId(string.Empty);

			if (onlineClient.UsingTestAuthentication() == true)
				forceCreateAccount = false;

			BrainCloudWrapper.GetInstance().AuthenticateFacebook(userId, authToken, forceCreateAccount,
				(string responseData, object cbObject) =>
				{
					OurLog.Log("Authenticated facebook!");

					DeleteProfile(profileId);

					// Marked before AuthenticateSuccess runs, so the flag is set even if that step
					// then fails for lack of a profile ID.
					PlayerData.SetUsingFacebook(true);

					AuthenticateSuccess(responseData, cbObject, completeFunc, (int reasonCode, string error) =>
					{
						AuthenticateFailed(reasonCode, reasonCode, error, cbObject, failedFunc);
					}, progressFunc);
				},
				(int statusCode, int reasonCode, string statusMessage, object cbObject) =>
				{
					string message = "Authenticate Facebook failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
					OurLog.Log(message);

					PlayerData.SetTemporaryPlayerId(temporaryId);

					if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
					{
						if (ShouldStopRetrying() == true)
							AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
						else
							AuthenticateFacebook(doForceAccount, ourUserId, ourAuthToken, completeFunc, failedFunc, progressFunc);
					}
					else
					{
						AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
					}
				});

		}, failedFunc);
	}

	/// <summary>
	/// Facebook counterpart of AttachEmail, used by LogoutThenAuthenticateAndLoadData. It does not
	/// mark PlayerData as using Facebook; that caller does so after success.
	/// </summary>
	void AttachFacebook(bool forceCreateAccount, string userId, string authToken, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (progressFunc != null)
			progressFunc();

		bool doForceAccount = forceCreateAccount;
		string ourUserId = userId;
		string ourAuthToken = authToken;

		BrainCloudWrapper.GetBC().GetIdentityService().AttachFacebookIdentity(ourUserId, ourAuthToken,
		(string responseData, object cbObject) =>
		{
			OurLog.Log("Attached Facebook");

			ReadPlayerStateAndCompleteAuthentication(completeFunc, failedFunc, progressFunc);
		},
		(statusCode, reasonCode, statusMessage, cbObject) =>
		{
			string message = "Attach Facebook failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
			OurLog.Log(message);

			if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
			{
				if (ShouldStopRetrying() == true)
					AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
				else
					AttachFacebook(doForceAccount, ourUserId, ourAuthToken, completeFunc, failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_MergeProfiles || reasonCode == OnlineClient.Reason_SwitchingProfiles)
			{
				ResetRetryingAttempts();
				MergeFacebook(doForceAccount, ourUserId, ourAuthToken, completeFunc, 
					() => { ReadPlayerStateAndCompleteAuthentication(completeFunc, failedFunc, progressFunc); },
					failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_DuplicateIdentityType)
			{
				// This will only happen in the case where the user tried to merge with an email account that
				// already exists... The identity is uniquely identified by our-game-id:email so this message
				// means there is already a user with this email address.  In this case, perform an authentication
				// to sign directly into the other user account.

				LogOut(() =>
				{
					string temporaryId = PlayerData.GetTemporaryPlayerId();
					PlayerData.SetTemporaryPlayerId(string.Empty);

					AuthenticateFacebook(doForceAccount, ourUserId, ourAuthToken, completeFunc, (int code, string error) =>
					{
						PlayerData.SetTemporaryPlayerId(temporaryId);
						if (failedFunc != null)
							failedFunc(code, error);

					}, progressFunc);

				}, failedFunc);
			}
			else
			{
				AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
			}
		});
	}

	/// <summary>
	/// Unlinks a Facebook identity, passing true as the second argument to the identity service
	/// unchanged. Retries draw on the shared countdown without resetting it, so how many remain
	/// depends on earlier calls. Every failure reports only statusMessage.
	/// </summary>
	public void DetachFacebook(string facebookId, Action onComplete, Action<string> onFailed)
	{
		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;

		string ourFacebookId = facebookId;

		BrainCloudWrapper.GetBC().GetIdentityService().DetachFacebookIdentity(facebookId, true,
		(string responseData, object cbObject) =>
		{
			OurLog.Log("Detached Facebook");

			if (completeFunc != null)
				completeFunc();
		},
		(statusCode, reasonCode, statusMessage, cbObject) =>
		{
			string message = "Detach Facebook failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
			OurLog.Log(message);
			
			if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
			{
				if (ShouldStopRetrying() == true)
				{
					if (failedFunc != null)
						failedFunc(statusMessage);
				}
				else
				{
					DetachFacebook(ourFacebookId, completeFunc, failedFunc);
				}
			}
			else
			{
				if (failedFunc != null)
					failedFunc(statusMessage);
			}
		});
	}

	/// <summary>
	/// Facebook counterpart of MergeEmail; a duplicate identity signs straight into the account
	/// that owns the Facebook ID.
	/// </summary>
	void MergeFacebook(bool forceCreateAccount, string userId, string authToken, Action<JSONObject> onComplete, Action onMerged, Action<int,string> onFailed, Action onProgress)
	{
		Action<JSONObject> completeFunc = onComplete;
		Action mergedFunc = onMerged;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (onProgress != null)
			onProgress();

		bool doForceAccount = forceCreateAccount;
		string ourUserId = userId;
		string ourToken = authToken;

		BrainCloudWrapper.GetBC().GetIdentityService().MergeFacebookIdentity(userId, authToken,
		(string responseData, object cbObject) =>
		{
			OurLog.Log("Merged Facebook");

			if (mergedFunc != null)
				mergedFunc();
		},
		(statusCode, reasonCode, statusMessage, cbObject) =>
		{
			string message = "Merge Facebook failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
			OurLog.Log(message);
			
			if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
			{
				if (ShouldStopRetrying() == true)
					AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
				else
					MergeFacebook(doForceAccount, ourUserId, ourToken, completeFunc, mergedFunc, failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_DuplicateIdentityType)
			{
				// This will only happen in the case where the user tried to merge with an account that
				// already exists... The identity is uniquely identified by our-game-id:facebook-id so this message
				// means there is already a user with this Facebook-id.  In this case, perform an authentication
				// to sign directly into the other user account.

				LogOut(() =>
				{
					string temporaryId = PlayerData.GetTemporaryPlayerId();
					PlayerData.SetTemporaryPlayerId(string.Empty);

					AuthenticateFacebook(doForceAccount, userId, authToken, completeFunc, (int code, string error) =>
					{
						PlayerData.SetTemporaryPlayerId(temporaryId);
						if (failedFunc != null)
							failedFunc(code, error);

					}, progressFunc);
				}, failedFunc);
			}
			else
			{
				if (failedFunc != null)
					failedFunc(reasonCode, statusMessage);
			}
		});
	}

	/// <summary>
	/// Same pattern as AuthenticateEmail, sending only a Game Center ID.
	/// </summary>
	void AuthenticateGameCenter(bool forceCreateAccount, string gameCenterId, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		OurLog.Log("Authenticating gamecenter...");

		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (progressFunc != null)
			progressFunc();

		bool doForceAccount = forceCreateAccount;
		string ourGameCenterId = gameCenterId;
		string profileId = onlineClient.GetOnlineProfileId();

		// Call LogOut... to ensure we don't get the "already logged in" error.
		LogOut(() =>
		{
			string temporaryId = PlayerData.GetTemporaryPlayerId();
			PlayerData.SetTemporaryPlayerId(string.Empty);

			if (onlineClient.UsingTestAuthentication() == true)
				forceCreateAccount = false;

			BrainCloudWrapper.GetInstance().AuthenticateGameCenter(gameCenterId, forceCreateAccount,
				(string responseData, object cbObject) =>
				{
					OurLog.Log("Authenticated gamecenter!");

					DeleteProfile(profileId);

					AuthenticateSuccess(responseData, cbObject, completeFunc, (int reasonCode, string error) =>
					{
						AuthenticateFailed(reasonCode, reasonCode, error, cbObject, failedFunc);
					}, progressFunc);
				},
				(int statusCode, int reasonCode, string statusMessage, object cbObject) =>
				{
					string message = "Authenticate GameCenter failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
					OurLog.Log(message);

					PlayerData.SetTemporaryPlayerId(temporaryId);

					if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
					{
						if (ShouldStopRetrying() == true)
							AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
						else
							AuthenticateGameCenter(doForceAccount, ourGameCenterId, completeFunc, failedFunc, progressFunc);
					}
					else
					{
						AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
					}
				});

		}, failedFunc);
	}

	/// <summary>
	/// Game Center counterpart of AttachEmail, keyed by the Game Center ID alone.
	/// </summary>
	void AttachGameCenter(bool forceCreateAccount, string gameCenterId, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (progressFunc != null)
			progressFunc();

		bool doForceAccount = forceCreateAccount;
		string ourGameCenterId = gameCenterId;

		BrainCloudWrapper.GetBC().GetIdentityService().AttachGameCenterIdentity(ourGameCenterId,
		(string responseData, object cbObject) =>
		{
			OurLog.Log("Attached GameCenter");

			ReadPlayerStateAndCompleteAuthentication(completeFunc, failedFunc, progressFunc);
		},
		(statusCode, reasonCode, statusMessage, cbObject) =>
		{
			string message = "Attach GameCenter failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
			OurLog.Log(message);

			if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
			{
				if (ShouldStopRetrying() == true)
					AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
				else
					AttachGameCenter(doForceAccount, ourGameCenterId, completeFunc, failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_MergeProfiles || reasonCode == OnlineClient.Reason_SwitchingProfiles)
			{
				ResetRetryingAttempts();
				MergeGameCenter(doForceAccount, ourGameCenterId, completeFunc,
					() => { ReadPlayerStateAndCompleteAuthentication(completeFunc, failedFunc, progressFunc); },
					failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_DuplicateIdentityType)
			{
				// This will only happen in the case where the user tried to merge with an email account that
				// already exists... The identity is uniquely identified by our-game-id:email so this message
				// means there is already a user with this email address.  In this case, perform an authentication
				// to sign directly into the other user account.

				LogOut(() =>
				{
					string temporaryId = PlayerData.GetTemporaryPlayerId();
					PlayerData.SetTemporaryPlayerId(string.Empty);

					AuthenticateGameCenter(doForceAccount, ourGameCenterId, completeFunc, (int code, string error) =>
					{
						PlayerData.SetTemporaryPlayerId(temporaryId);
						if (failedFunc != null)
							failedFunc(code, error);

					}, progressFunc);

				}, failedFunc);
			}
			else
			{
				AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
			}
		});
	}

	/// <summary>
	/// Game Center counterpart of MergeEmail; its duplicate fallback signs in with the same Game
	/// Center ID.
	/// </summary>
	void MergeGameCenter(bool forceCreateAccount, string gameCenterId, Action<JSONObject> onComplete, Action onMerged, Action<int,string> onFailed, Action onProgress)
	{
		Action<JSONObject> completeFunc = onComplete;
		Action mergedFunc = onMerged;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (onProgress != null)
			onProgress();

		bool doForceAccount = forceCreateAccount;
		string ourGameCenterId = gameCenterId;

		BrainCloudWrapper.GetBC().GetIdentityService().MergeGameCenterIdentity(gameCenterId,
		(string responseData, object cbObject) =>
		{
			OurLog.Log("Merged GameCenter");

			if (mergedFunc != null)
				mergedFunc();
		},
		(statusCode, reasonCode, statusMessage, cbObject) =>
		{
			string message = "Merge GameCenter failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
			OurLog.Log(message);
			
			if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
			{
				if (ShouldStopRetrying() == true)
					AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
				else
					MergeGameCenter(doForceAccount, ourGameCenterId, completeFunc, mergedFunc, failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_DuplicateIdentityType)
			{
				// This will only happen in the case where the user tried to merge with an email account that
				// already exists... The identity is uniquely identified by our-game-id:email so this message
				// means there is already a user with this email address.  In this case, perform an authentication
				// to sign directly into the other user account.

				LogOut(() =>
				{
					string temporaryId = PlayerData.GetTemporaryPlayerId();
					PlayerData.SetTemporaryPlayerId(string.Empty);

					AuthenticateGameCenter(doForceAccount, ourGameCenterId, completeFunc, (int code, string error) =>
					{
						PlayerData.SetTemporaryPlayerId(temporaryId);
						if (failedFunc != null)
							failedFunc(code, error);

					}, progressFunc);

				}, failedFunc);
			}
			else
			{
				if (failedFunc != null)
					failedFunc(reasonCode, statusMessage);
			}
		});
	}

	/// <summary>
	/// Same pattern as AuthenticateEmail, sending the Google user ID and token.
	/// </summary>
	void AuthenticateGoogle(bool forceCreateAccount, string userId, string token, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		OurLog.Log("Authenticating google...");

		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (progressFunc != null)
			progressFunc();

		bool doForceAccount = forceCreateAccount;
		string ourUsername = userId;
		string ourPassword = token;
		string profileId = onlineClient.GetOnlineProfileId();

		// Call LogOut... to ensure we don't get the "already logged in" error.
		LogOut(() =>
		{
			string temporaryId = PlayerData.GetTemporaryPlayerId();
			PlayerData.SetTemporaryPlayerId(string.Empty);

			if (onlineClient.UsingTestAuthentication() == true)
				forceCreateAccount = false;

			BrainCloudWrapper.GetInstance().AuthenticateGoogle(userId, token, forceCreateAccount,
				(string responseData, object cbObject) =>
				{
					OurLog.Log("Authenticated google!");

					DeleteProfile(profileId);

					AuthenticateSuccess(responseData, cbObject, completeFunc, (int reasonCode, string error) =>
					{
						AuthenticateFailed(reasonCode, reasonCode, error, cbObject, failedFunc);
					}, progressFunc);
				},
				(int statusCode, int reasonCode, string statusMessage, object cbObject) =>
				{
					string message = "Authenticate Google failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
					OurLog.Log(message);

					PlayerData.SetTemporaryPlayerId(temporaryId);

					if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
					{
						if (ShouldStopRetrying() == true)
							AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
						else
							AuthenticateGoogle(doForceAccount, ourUsername, ourPassword, completeFunc, failedFunc, progressFunc);
					}
					else
					{
						AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
					}
				});

		}, failedFunc);
	}

	/// <summary>
	/// Google counterpart of AttachEmail.
	/// </summary>
	void AttachGoogle(bool forceCreateAccount, string userId, string authToken, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (progressFunc != null)
			progressFunc();

		bool doForceAccount = forceCreateAccount;
		string ourUserId = userId;
		string ourAuthToken = authToken;

		BrainCloudWrapper.GetBC().GetIdentityService().AttachGoogleIdentity(ourUserId, ourAuthToken,
		(string responseData, object cbObject) =>
		{
			OurLog.Log("Attached Google");

			ReadPlayerStateAndCompleteAuthentication(completeFunc, failedFunc, progressFunc);
		},
		(statusCode, reasonCode, statusMessage, cbObject) =>
		{
			string message = "Attach Google failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
			OurLog.Log(message);

			if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
			{
				if (ShouldStopRetrying() == true)
					AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
				else
					AttachGoogle(doForceAccount, ourUserId, ourAuthToken, completeFunc, failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_MergeProfiles || reasonCode == OnlineClient.Reason_SwitchingProfiles)
			{
				ResetRetryingAttempts();
				MergeGoogle(doForceAccount, ourUserId, ourAuthToken, completeFunc,
					() => { ReadPlayerStateAndCompleteAuthentication(completeFunc, failedFunc, progressFunc); },
					failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_DuplicateIdentityType)
			{
				// This will only happen in the case where the user tried to merge with an email account that
				// already exists... The identity is uniquely identified by our-game-id:email so this message
				// means there is already a user with this email address.  In this case, perform an authentication
				// to sign directly into the other user account.

				LogOut(() =>
				{
					string temporaryId = PlayerData.GetTemporaryPlayerId();
					PlayerData.SetTemporaryPlayerId(string.Empty);

					AuthenticateGoogle(doForceAccount, ourUserId, ourAuthToken, completeFunc, (int code, string error) =>
					{
						PlayerData.SetTemporaryPlayerId(temporaryId);
						if (failedFunc != null)
							failedFunc(code, error);

					}, progressFunc);

				}, failedFunc);
			}
			else
			{
				AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
			}
		});
	}

	/// <summary>
	/// Google counterpart of MergeEmail.
	/// </summary>
	void MergeGoogle(bool forceCreateAccount, string userId, string authToken, Action<JSONObject> onComplete, Action onMerged, Action<int,string> onFailed, Action onProgress)
	{
		Action<JSONObject> completeFunc = onComplete;
		Action mergedFunc = onMerged;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (onProgress != null)
			onProgress();

		bool doForceAccount = forceCreateAccount;
		string ourUserId = userId;
		string ourAuthToken = authToken;

		BrainCloudWrapper.GetBC().GetIdentityService().MergeGoogleIdentity(userId, authToken,
		(string responseData, object cbObject) =>
		{
			OurLog.Log("Merged MergeGoogle");

			if (mergedFunc != null)
				mergedFunc();
		},
		(statusCode, reasonCode, statusMessage, cbObject) =>
		{
			string message = "Merge MergeGoogle failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
			OurLog.Log(message);
			
			if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
			{
				if (ShouldStopRetrying() == true)
					AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
				else
					MergeGoogle(doForceAccount, ourUserId, ourAuthToken, completeFunc, mergedFunc, failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_DuplicateIdentityType)
			{
				// This will only happen in the case where the user tried to merge with an email account that
				// already exists... The identity is uniquely identified by our-game-id:email so this message
				// means there is already a user with this email address.  In this case, perform an authentication
				// to sign directly into the other user account.

				LogOut(() =>
				{
					string temporaryId = PlayerData.GetTemporaryPlayerId();
					PlayerData.SetTemporaryPlayerId(string.Empty);

					AuthenticateGoogle(doForceAccount, ourUserId, ourAuthToken, completeFunc, (int code, string error) =>
					{
						PlayerData.SetTemporaryPlayerId(temporaryId);
						if (failedFunc != null)
							failedFunc(code, error);

					}, progressFunc);

				}, failedFunc);
			}
			else
			{
				if (failedFunc != null)
					failedFunc(reasonCode, statusMessage);
			}
		});
	}

	/// <summary>
	/// Steam sign-in without the LogOut step the other providers use. It neither clears nor
	/// restores the temporary ID and does not delete the previous profile. Test authentication
	/// turns off account creation for this attempt only, and retries resend the caller's original
	/// flag.
	/// </summary>
	void AuthenticateSteam(bool forceCreateAccount, string userId, string sessionTicket, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		OurLog.Log("Authenticating Steam...");

		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (progressFunc != null)
			progressFunc();

		bool doForceCreateAccount = forceCreateAccount;
		string theUserId = userId;
		string theSessionTicket = sessionTicket;

		if (onlineClient.UsingTestAuthentication() == true)
			forceCreateAccount = false;

		BrainCloudWrapper.GetInstance().AuthenticateSteam(userId, sessionTicket, forceCreateAccount,
			(string responseData, object cbObject) =>
			{
				OurLog.Log("Authenticated Steam!");

				AuthenticateSuccess(responseData, cbObject, (JSONObject json) =>
				{
					if (completeFunc != null)
						completeFunc(json);
				}, (int reasonCode, string error) =>
				{
					AuthenticateFailed(reasonCode, reasonCode, error, cbObject, failedFunc);
				}, progressFunc);
			},
			(int statusCode, int reasonCode, string statusMessage, object cbObject) =>
			{
				string message = "Authenticate Steam failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
				OurLog.Log(message);

				if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
				{
					if (ShouldStopRetrying() == true)
						AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
					else
						AuthenticateSteam(doForceCreateAccount, theUserId, theSessionTicket, completeFunc, failedFunc, progressFunc);
				}
				else
				{
					AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
				}
			});
	}

	/// <summary>
	/// Steam counterpart of AttachEmail; its success path wraps completeFunc in a null check before
	/// re-reading player state.
	/// </summary>
	void AttachSteam(bool forceCreateAccount, string userId, string sessionTicket, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (progressFunc != null)
			progressFunc();

		bool doForceAccount = forceCreateAccount;
		string ourUsername = userId;
		string ourPassword = sessionTicket;

		BrainCloudWrapper.GetBC().GetIdentityService().AttachSteamIdentity(ourUsername, ourPassword,
			(string responseData, object cbObject) =>
			{
				OurLog.Log("Attached Steam");

				ReadPlayerStateAndCompleteAuthentication((JSONObject json) =>
				{
					if (completeFunc != null)
						completeFunc(json);
				}, failedFunc, progressFunc);
			},
			(statusCode, reasonCode, statusMessage, cbObject) =>
			{
				string message = "Attach Steam failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
				OurLog.Log(message);

				if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
				{
					if (ShouldStopRetrying() == true)
						AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
					else
						AttachSteam(doForceAccount, ourUsername, ourPassword, completeFunc, failedFunc, progressFunc);
				}
				else if (reasonCode == OnlineClient.Reason_MergeProfiles || reasonCode == OnlineClient.Reason_SwitchingProfiles)
				{
					ResetRetryingAttempts();
					MergeSteam(doForceAccount, ourUsername, ourPassword, completeFunc,
						() => { ReadPlayerStateAndCompleteAuthentication(completeFunc, failedFunc, progressFunc); },
						failedFunc, progressFunc);
				}
				else if (reasonCode == OnlineClient.Reason_DuplicateIdentityType)
				{
					// This will only happen in the case where the user tried to merge with an email account that
					// already exists... The identity is uniquely identified by our-game-id:email so this message
					// means there is already a user with this email address.  In this case, perform an authentication
					// to sign directly into the other user account.

					LogOut(() =>
					{
						string temporaryId = PlayerData.GetTemporaryPlayerId();
						PlayerData.SetTemporaryPlayerId(string.Empty);

						AuthenticateSteam(doForceAccount, ourUsername, ourPassword, completeFunc, (int code, string error) =>
						{
							PlayerData.SetTemporaryPlayerId(temporaryId);
							if (failedFunc != null)
								failedFunc(code, error);

						}, progressFunc);

					}, failedFunc);
				}
				else
				{
					AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
				}
			});
	}

	/// <summary>
	/// Steam counterpart of MergeEmail.
	/// </summary>
	void MergeSteam(bool forceCreateAccount, string userId, string sessionTicket, Action<JSONObject> onComplete, Action onMerged, Action<int,string> onFailed, Action onProgress)
	{
		Action<JSONObject> completeFunc = onComplete;
		Action mergedFunc = onMerged;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (onProgress != null)
			onProgress();

		bool doForceAccount = forceCreateAccount;
		string ourUsername = userId;
		string ourPassword = sessionTicket;

		BrainCloudWrapper.GetBC().GetIdentityService().MergeSteamIdentity(userId, sessionTicket,
			(string responseData, object cbObject) =>
			{
				OurLog.Log("Merged Steam");

				if (mergedFunc != null)
					mergedFunc();
			},
			(statusCode, reasonCode, statusMessage, cbObject) =>
			{
				string message = "Merge Steam failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
				OurLog.Log(message);

				if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
				{
					if (ShouldStopRetrying() == true)
						AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
					else
						MergeSteam(doForceAccount, ourUsername, ourPassword, completeFunc, mergedFunc, failedFunc, progressFunc);
				}
				else if (reasonCode == OnlineClient.Reason_DuplicateIdentityType)
				{
					// This will only happen in the case where the user tried to merge with an email account that
					// already exists... The identity is uniquely identified by our-game-id:email so this message
					// means there is already a user with this email address.  In this case, perform an authentication
					// to sign directly into the other user account.

					LogOut(() =>
					{
						string temporaryId = PlayerData.GetTemporaryPlayerId();
						PlayerData.SetTemporaryPlayerId(string.Empty);

						AuthenticateSteam(doForceAccount, ourUsername, ourPassword, completeFunc, (int code, string error) =>
						{
							PlayerData.SetTemporaryPlayerId(temporaryId);
							if (failedFunc != null)
								failedFunc(code, error);

						}, progressFunc);

					}, failedFunc);
				}
				else
				{
					if (failedFunc != null)
						failedFunc(reasonCode, statusMessage);
				}
			});
	}

	/// <summary>
	/// Same pattern as AuthenticateEmail, with a universal username and password;
	/// AuthenticateRelevant also uses it for unknown methods.
	/// </summary>
	void AuthenticateUniversal(bool forceCreateAccount, string username, string password, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		OurLog.Log("Authenticating universal...");

		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (progressFunc != null)
			progressFunc();

		bool doForceAccount = forceCreateAccount;
		string ourUsername = username;
		string ourPassword = password;
		string profileId = onlineClient.GetOnlineProfileId();

		// Call LogOut... to ensure we don't get the "already logged in" error.
		LogOut(() =>
		{
			string temporaryId = PlayerData.GetTemporaryPlayerId();
			PlayerData.SetTemporaryPlayerId(string.Empty);

			if (onlineClient.UsingTestAuthentication() == true)
				forceCreateAccount = false;

			BrainCloudWrapper.GetInstance().AuthenticateUniversal(username, password, forceCreateAccount,
				(string responseData, object cbObject) =>
				{
					OurLog.Log("Authenticated universal!");

					DeleteProfile(profileId);

					AuthenticateSuccess(responseData, cbObject, completeFunc, (int reasonCode, string error) =>
					{
						AuthenticateFailed(reasonCode, reasonCode, error, cbObject, failedFunc);
					}, progressFunc);
				},
				(int statusCode, int reasonCode, string statusMessage, object cbObject) =>
				{
					string message = "Authenticate Universal failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
					OurLog.Log(message);

					PlayerData.SetTemporaryPlayerId(temporaryId);

					if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
					{
						if (ShouldStopRetrying() == true)
							AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
						else
							AuthenticateUniversal(doForceAccount, ourUsername, ourPassword, completeFunc, failedFunc, progressFunc);
					}
					else
					{
						AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
					}
				});

		}, failedFunc);
	}

	/// <summary>
	/// Universal counterpart of AttachEmail.
	/// </summary>
	void AttachUniversal(bool forceCreateAccount, string username, string password, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (progressFunc != null)
			progressFunc();

		bool doForceAccount = forceCreateAccount;
		string ourUsername = username;
		string ourPassword = password;

		BrainCloudWrapper.GetBC().GetIdentityService().AttachUniversalIdentity(ourUsername, ourPassword,
		(string responseData, object cbObject) =>
		{
			OurLog.Log("Attached Universal");

			ReadPlayerStateAndCompleteAuthentication(completeFunc, failedFunc, progressFunc);
		},
		(statusCode, reasonCode, statusMessage, cbObject) =>
		{
			string message = "Attach Universal failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
			OurLog.Log(message);

			if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
			{
				if (ShouldStopRetrying() == true)
					AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
				else
					AttachUniversal(doForceAccount, ourUsername, ourPassword, completeFunc, failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_MergeProfiles || reasonCode == OnlineClient.Reason_SwitchingProfiles)
			{
				ResetRetryingAttempts();
				MergeUniversal(doForceAccount, ourUsername, ourPassword, completeFunc,
					() => { ReadPlayerStateAndCompleteAuthentication(completeFunc, failedFunc, progressFunc); },
					failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_DuplicateIdentityType)
			{
				// This will only happen in the case where the user tried to merge with an email account that
				// already exists... The identity is uniquely identified by our-game-id:email so this message
				// means there is already a user with this email address.  In this case, perform an authentication
				// to sign directly into the other user account.

				LogOut(() =>
				{
					string temporaryId = PlayerData.GetTemporaryPlayerId();
					PlayerData.SetTemporaryPlayerId(string.Empty);

					AuthenticateUniversal(doForceAccount, ourUsername, ourPassword, completeFunc, (int code, string error) =>
					{
						PlayerData.SetTemporaryPlayerId(temporaryId);
						if (failedFunc != null)
							failedFunc(code, error);

					}, progressFunc);

				}, failedFunc);
			}
			else
			{
				AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
			}
		});
	}

	/// <summary>
	/// Universal counterpart of MergeEmail.
	/// </summary>
	void MergeUniversal(bool forceCreateAccount, string username, string password, Action<JSONObject> onComplete, Action onMerged, Action<int,string> onFailed, Action onProgress)
	{
		Action<JSONObject> completeFunc = onComplete;
		Action mergedFunc = onMerged;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (onProgress != null)
			onProgress();

		bool doForceAccount = forceCreateAccount;
		string ourUsername = username;
		string ourPassword = password;

		BrainCloudWrapper.GetBC().GetIdentityService().MergeUniversalIdentity(username, password,
		(string responseData, object cbObject) =>
		{
			OurLog.Log("Merged Universal");

			if (mergedFunc != null)
				mergedFunc();
		},
		(statusCode, reasonCode, statusMessage, cbObject) =>
		{
			string message = "Merge Universal failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
			OurLog.Log(message);
			
			if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
			{
				if (ShouldStopRetrying() == true)
					AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
				else
					MergeUniversal(doForceAccount, ourUsername, ourPassword, completeFunc, mergedFunc, failedFunc, progressFunc);
			}
			else if (reasonCode == OnlineClient.Reason_DuplicateIdentityType)
			{
				// This will only happen in the case where the user tried to merge with an email account that
				// already exists... The identity is uniquely identified by our-game-id:email so this message
				// means there is already a user with this email address.  In this case, perform an authentication
				// to sign directly into the other user account.

				LogOut(() =>
				{
					string temporaryId = PlayerData.GetTemporaryPlayerId();
					PlayerData.SetTemporaryPlayerId(string.Empty);

					AuthenticateUniversal(doForceAccount, ourUsername, ourPassword, completeFunc, (int code, string error) =>
					{
						PlayerData.SetTemporaryPlayerId(temporaryId);
						if (failedFunc != null)
							failedFunc(code, error);

					}, progressFunc);

				}, failedFunc);

			}
			else
			{
				if (failedFunc != null)
					failedFunc(reasonCode, statusMessage);
			}
		});
	}

	/// <summary>
	/// Overload for callers that need no callbacks.
	/// </summary>
	public void PseudoAuthenticate()
	{
		PseudoAuthenticate(null, null, null);
	}

	/// <summary>
	/// Device pseudo sign-in. A temporary ID is generated from offlineData only when none is
	/// stored, so the device reuses its pseudo account. The ID is captured before signing in
	/// because AuthenticateSuccess nulls it; restoring it on success keeps SignedInToRealAccount
	/// false. Account creation is forced, so the first use creates the account. The countdown is
	/// reset here and not in the private overload, so all its retries share one budget.
	/// </summary>
	public void PseudoAuthenticate(Action onComplete, Action<string> onFailed, Action onProgress)
	{
		OurLog.Log("PseudoAuthenticate");

		playerData.SetTemporaryPlayerIdIfBlank(playerData.offlineData);
		
		// Pseudo-authenticate. Should use whatever temporaryId I previously saved.  If I don't have one, generate one.
		
		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (progressFunc != null)
			progressFunc();

		string temporaryPlayerId = PlayerData.GetTemporaryPlayerId();

		ResetRetryingAttempts();
		PseudoAuthenticate(true, (JSONObject userData) =>
		{
			OurLog.Log("Successfully pseudo-authenticated with brainCloud");

			PlayerData.SetTemporaryPlayerId(temporaryPlayerId);

			if (completeFunc != null)
				completeFunc();
		}, (int code, string error) =>
		{
			// Errors are flattened into one string that includes the reason code.
			if (failedFunc != null)
				failedFunc("Failed to pseudo-authenticate with brainCloud with code: " + code + " message: " + error);

		}, progressFunc);
	}

	/// <summary>
	/// Universal sign-in using the temporary player ID as the username. The online client's profile
	/// ID is cleared first, so AuthenticateSuccess succeeds only if this response supplies a
	/// profile ID. Unlike the real-account methods, there is no LogOut and no DeleteProfile.
	/// Retries re-enter this overload with the same arguments.
	/// </summary>
	void PseudoAuthenticate(bool forceCreateAccount, Action<JSONObject> onComplete, Action<int,string> onFailed, Action onProgress)
	{
		string playerId = PlayerData.GetTemporaryPlayerId();
		string password = "password";

		OurLog.Log("PseudoAuthenticating...");

		// Remove stored profile ID, if we have one (so that we don't use it during PseudoAuthentication)
		onlineClient.SetOnlineProfileId(string.Empty);

		Action<JSONObject> completeFunc = onComplete;
		Action<int,string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if (progressFunc != null)
			progressFunc();

		bool thisForceCreate = forceCreateAccount;

		BrainCloudWrapper.GetInstance().AuthenticateUniversal(playerId, password, forceCreateAccount,
			(string responseData, object cbObject) =>
			{
				OurLog.Log("PseudoAuthenticated! Response: " + responseData);

				AuthenticateSuccess(responseData, cbObject, completeFunc, (int reasonCode, string error) =>
				{
					AuthenticateFailed(reasonCode, reasonCode, error, cbObject, failedFunc);
				}, progressFunc);
			},
			(int statusCode, int reasonCode, string statusMessage, object cbObject) =>
			{
				string message = "PseudoAuthenticate failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
				OurLog.Log(message);

				if (onlineClient.ReasonCodeNeedsRetrying(reasonCode) == true)
				{
					if (ShouldStopRetrying() == true)
						AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
					else
						PseudoAuthenticate(thisForceCreate, completeFunc, failedFunc, progressFunc);
				}
				else
				{
					AuthenticateFailed(statusCode, reasonCode, statusMessage, cbObject, failedFunc);
				}
			});
	}

	/// <summary>
	/// Runs the server script DeletePlayer with the current game version and the given profile ID.
	/// Empty IDs are skipped, and nothing is sent while uploads are disabled. Success is only
	/// logged. On failure, the reason code goes to the online client's CheckExpired along with a
	/// callback that runs the same deletion again.
	/// </summary>
	void DeleteProfile(string profileId)
	{
		if (profileId == string.Empty)
			return;

		if (onlineClient.UploadsEnabled() == false)
			return;

		// Check that the profile doesn't exist online.  If it does, delete it.
		string theProfileId = profileId;

		string data = "{" + "\"gameVersion\":\"" + instance.dataManager.currentVersion + "\", " + "\"profileId\":\"" + profileId + "\"" + "}";

		BrainCloudWrapper.GetBC().GetScriptService().RunScript(
			"DeletePlayer", data,
			(string jsonResponse, object cbObject) =>
			{
				// Delete success...
				OurLog.Log("DeleteProfile response: " + jsonResponse);
			},
			(statusCode, reasonCode, statusMessage, cbObject) =>
			{
				string message = "GetFileList failed statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
				OurLog.Log(message);

				AssetsManager.instance.onlineClient.CheckExpired(reasonCode, () =>
				{
					DeleteProfile(theProfileId);
				});
			});
	}

	/// <summary>
	/// True while the sign-in choice panel is open.
	/// </summary>
	public bool ChoiceShowing()
	{
		return authenticationPanel.IsShowing();
	}

	string GenerateSteamTicket(Action<string> onComplete)
	{
		byte[] ticketBytes = null;
		return GenerateSteamTicket(onComplete, out ticketBytes);
	}

	string GenerateSteamTicket(Action<string> onComplete, out byte[] ticketBytes)
	{
		string steamTicket = string.Empty;
		ticketBytes = null;

		if (onComplete != null)
			onComplete(steamTicket);

		return steamTicket;
	}

	/// <summary>
	/// Refills the countdown; called at the start of AuthenticateRelevant and the public
	/// PseudoAuthenticate, and before each merge.
	/// </summary>
	void ResetRetryingAttempts()
	{
		timeoutReattempts = TimeoutRetryMaxAttempts;
	}

	/// <summary>
	/// Spends one attempt and reports whether none remain. Example after a reset: 2 becomes 1 and
	/// returns false, so the request is retried; 1 becomes 0 and returns true, so the caller gives
	/// up. Called again without a reset, it goes below zero and keeps returning true.
	/// </summary>
	bool ShouldStopRetrying()
	{
		timeoutReattempts--;
		if (timeoutReattempts <= 0)
			return true;
		return false;
	}

	/// <summary>
	/// Asks brainCloud to send a password reset for the email. A success response counts only if
	/// its raw text contains "status":200; the success message then has %EMAIL% replaced by the
	/// address. Both callbacks are invoked without null checks, so callers must supply them.
	/// </summary>
	public void ResetPassword(string email, Action<string> onComplete, Action<string> onFailed)
	{
		Action<string> completeFunc = onComplete;
		Action<string> failedFunc = onFailed;

		BrainCloudWrapper.GetBC().AuthenticationService.ResetEmailPassword(email,
		(string jsonResponse, object cbObject) =>
		{
			if (jsonResponse.Contains("\"status\":200"))
			{
				string s = Localisation.LocString("PASSWORD_RESET_SUCCESS").Replace("%EMAIL%", email);
				completeFunc(s);
			}
			else
			{
				failedFunc(Localisation.LocString("NETWORK_ERROR"));
			}
		},
		(statusCode, reasonCode, statusMessage, cbObject) =>
		{
			string message = "ResetPassword failed.  statusCode: " + statusCode + ", reasonCode: " + reasonCode + ", statusMessage: " + statusMessage;
			OurLog.Log(message);

			failedFunc(Localisation.LocString("NETWORK_ERROR"));
		});
	}

	/// <summary>
	/// Applies a player name once the game has loaded. The local name wins; otherwise the
	/// brainCloud name from the last successful sign-in is used. Any non-empty result is written
	/// back to PlayerData, and the cached name is cleared so it applies at most once per sign-in.
	/// </summary>
	public void GameLoaded()
	{
		// If the player has no name set, set it to the Braincloud name if there is one.
		string playerName = playerData.GetPlayerName();
		if (string.IsNullOrEmpty(playerName))
		{
			if (string.IsNullOrEmpty(braincloudName) == false)
			{
				playerName = braincloudName;
			}
		}

		if (string.IsNullOrEmpty(playerName) == false)
			playerData.SetPlayerName(playerName);

		braincloudName = string.Empty;
	}
}
