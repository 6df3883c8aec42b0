// Stand-in for the brainCloud SDK's client (an outside SDK for the game's server): every request
// goes to the in-process BrainCloudServer and its callback runs later, from the frame loop
// (BrainCloudWrapper.Update), never inside the call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace BrainCloud
{
	public delegate void SuccessCallback(string jsonResponse, object cbObject);
	public delegate void FailureCallback(int status, int reasonCode, string jsonError, object cbObject);

	public class BrainCloudClient
	{
		static readonly Queue<Action> pending = new Queue<Action>();

		readonly BrainCloudServer server;

		public string SessionProfileId { get; private set; }

		// A session left idle this long (game time) ends, as the server's does; the next request finds none.
		public const float SessionTimeoutSeconds = 1200f;
		float lastRequestTime;

		public BrainCloudClient(string serverUrl)
		{
			string path = serverUrl.StartsWith("file:", StringComparison.Ordinal) ? new Uri(serverUrl).LocalPath : serverUrl;
			server = new BrainCloudServer(path);
			AuthenticationService = new BrainCloudAuthentication(this);
			PlayerStateService = new BrainCloudPlayerState(this);
			SocialLeaderboardService = new BrainCloudSocialLeaderboard(this);
		}

		public BrainCloudAuthentication AuthenticationService { get; }
		public BrainCloudPlayerState PlayerStateService { get; }
		public BrainCloudSocialLeaderboard SocialLeaderboardService { get; }

		public BrainCloudPlayerState GetPlayerStateService() { return PlayerStateService; }
		public BrainCloudIdentity GetIdentityService() { return new BrainCloudIdentity(this); }
		public BrainCloudScript GetScriptService() { return new BrainCloudScript(this); }
		public BrainCloudMatchMaking GetMatchMakingService() { return new BrainCloudMatchMaking(this); }
		public BrainCloudOneWayMatch GetOneWayMatchService() { return new BrainCloudOneWayMatch(this); }
		public BrainCloudEntity GetEntityService() { return new BrainCloudEntity(this); }
		public BrainCloudGlobalApp GetGlobalAppService() { return new BrainCloudGlobalApp(this); }
		public BrainCloudGlobalEntity GetGlobalEntityService() { return new BrainCloudGlobalEntity(this); }

		// Queues the request; when the frame loop reaches it, op runs on the store as the signed-in
		// player and the answer goes to the matching callback.
		public void Request(Func<JsonObject, string, JsonNode> op, SuccessCallback success, FailureCallback failure, object cbObject, Action<JsonNode> onAnswer = null)
		{
			pending.Enqueue(() =>
			{
				if (UnityEngine.Time.time - lastRequestTime > SessionTimeoutSeconds)
				{
					SessionProfileId = null;
				}
				lastRequestTime = UnityEngine.Time.time;
				JsonNode data;
				try
				{
					data = server.Run(store => op(store, SessionProfileId));
				}
				catch (BrainCloudException e)
				{
					string error = new JsonObject { ["status"] = e.Status, ["reason_code"] = e.Reason, ["status_message"] = e.Message, ["severity"] = "ERROR" }.ToJsonString(BrainCloudServer.JsonOptions);
					failure?.Invoke(e.Status, e.Reason, error, cbObject);
					return;
				}
				onAnswer?.Invoke(data);
				success?.Invoke(new JsonObject { ["data"] = data, ["status"] = 200 }.ToJsonString(BrainCloudServer.JsonOptions), cbObject);
			});
		}

		public void Authenticate(string type, string externalId, string secret, bool forceCreate, string storedProfileId, SuccessCallback success, FailureCallback failure)
		{
			Request((store, me) => BrainCloudServer.Authenticate(store, type, externalId, secret, forceCreate, storedProfileId), success, failure, null,
				data => SessionProfileId = BrainCloudServer.Str(data["profileId"]));
		}

		public void EndSession()
		{
			SessionProfileId = null;
		}

		// Runs the requests queued before this frame; those their callbacks make wait for the next.
		public static void RunCallbacks()
		{
			for (int count = pending.Count; count > 0; count--)
			{
				pending.Dequeue()();
			}
		}
	}
}
