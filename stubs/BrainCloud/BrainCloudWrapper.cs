// Stand-in for the brainCloud SDK's BrainCloudWrapper (an outside SDK for the game's server): it
// signs in through the in-process BrainCloudServer and, as a component, runs the client's
// callbacks each frame.
using BrainCloud;
using UnityEngine;

public class BrainCloudWrapper : MonoBehaviour
{
	static BrainCloudWrapper instance;
	static BrainCloudClient client;

	string storedAuthenticationType = string.Empty;
	string storedAnonymousId = string.Empty;

	/// <summary>
	/// Only serverUrl reaches the client in this stub. The brainCloud SDK's wrapper also hands the
	/// secret key, app id and version to the client's initialization.
	/// </summary>
	public static void Initialize(string serverUrl, string secretKey, string appId, string version)
	{
		client = new BrainCloudClient(serverUrl);
		if (instance != null)
		{
			Destroy(instance.gameObject);
		}
		instance = new GameObject("BrainCloudWrapper").AddComponent<BrainCloudWrapper>();
	}

	public static BrainCloudWrapper GetInstance()
	{
		return instance;
	}

	public static BrainCloudClient GetBC()
	{
		return client;
	}

	void Update()
	{
		BrainCloudClient.RunCallbacks();
	}

	void Authenticate(string type, string externalId, string secret, bool forceCreate, SuccessCallback success, FailureCallback failure)
	{
		client.Authenticate(type, externalId, secret, forceCreate, client.AuthenticationService.ProfileId, (json, cbObject) =>
		{
			client.AuthenticationService.ProfileId = client.SessionProfileId;
			storedAuthenticationType = type;
			success?.Invoke(json, cbObject);
		}, failure);
	}

	public void AuthenticateUniversal(string userId, string password, bool forceCreate, SuccessCallback success, FailureCallback failure) { Authenticate("Universal", userId, password, forceCreate, success, failure); }
	public void AuthenticateEmailPassword(string email, string password, bool forceCreate, SuccessCallback success, FailureCallback failure) { Authenticate("Email", email, password, forceCreate, success, failure); }
	public void AuthenticateFacebook(string facebookId, string token, bool forceCreate, SuccessCallback success, FailureCallback failure) { Authenticate("Facebook", facebookId, token, forceCreate, success, failure); }
	public void AuthenticateGameCenter(string gameCenterId, bool forceCreate, SuccessCallback success, FailureCallback failure) { Authenticate("GameCenter", gameCenterId, string.Empty, forceCreate, success, failure); }
	public void AuthenticateGoogle(string googleId, string token, bool forceCreate, SuccessCallback success, FailureCallback failure) { Authenticate("Google", googleId, token, forceCreate, success, failure); }
	public void AuthenticateSteam(string steamId, string ticket, bool forceCreate, SuccessCallback success, FailureCallback failure) { Authenticate("Steam", steamId, ticket, forceCreate, success, failure); }

	public void ResetStoredProfileId()
	{
		client.AuthenticationService.ProfileId = null;
	}

	public void ResetStoredAnonymousId()
	{
		storedAnonymousId = string.Empty;
	}

	public void ResetStoredAuthenticationType()
	{
		storedAuthenticationType = string.Empty;
	}
}
