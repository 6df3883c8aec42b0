// Stand-in for the brainCloud SDK's services reached through BrainCloudClient (an outside SDK for
// the game's server): each call is a request to the in-process BrainCloudServer.
using System.Text.Json.Nodes;

namespace BrainCloud
{
	public class BrainCloudService
	{
		protected readonly BrainCloudClient client;

		public BrainCloudService(BrainCloudClient client)
		{
			this.client = client;
		}
	}

	public class BrainCloudAuthentication : BrainCloudService
	{
		public string ProfileId { get; set; }

		public BrainCloudAuthentication(BrainCloudClient client) : base(client) { }

		public void ClearSavedProfileID()
		{
			ProfileId = null;
		}

		/// <summary>
		/// This stub only checks that an Email identity exists for the address and sends nothing.
		/// The brainCloud call emails that player a password-reset link.
		/// </summary>
		public void ResetEmailPassword(string email, SuccessCallback success, FailureCallback failure)
		{
			client.Request((store, me) =>
			{
				if (!(BrainCloudServer.Child(store, "identities")["Email:" + email] is JsonObject))
				{
					BrainCloudServer.Fail(400, BrainCloudServer.NoAccount, "No account with email " + email);
				}
				return new JsonObject();
			}, success, failure, null);
		}
	}

	public class BrainCloudPlayerState : BrainCloudService
	{
		public BrainCloudPlayerState(BrainCloudClient client) : base(client) { }

		public void Logout(SuccessCallback success, FailureCallback failure)
		{
			client.Request((store, me) =>
			{
				BrainCloudServer.Player(store, me);
				return new JsonObject();
			}, success, failure, null, data => client.EndSession());
		}

		public void ReadPlayerState(SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			client.Request((store, me) => BrainCloudServer.PlayerState(store, me), success, failure, cbObject);
		}

		public void UpdatePlayerName(string name, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			client.Request((store, me) =>
			{
				BrainCloudServer.Player(store, me)["playerName"] = name;
				return new JsonObject { ["playerName"] = name };
			}, success, failure, cbObject);
		}

		public void UpdateSummaryFriendData(string jsonSummaryData, SuccessCallback success, FailureCallback failure)
		{
			client.Request((store, me) =>
			{
				JsonNode summary = BrainCloudServer.ParseOrString(jsonSummaryData);
				BrainCloudServer.Player(store, me)["summaryFriendData"] = summary;
				return new JsonObject { ["summaryFriendData"] = summary.DeepClone() };
			}, success, failure, null);
		}
	}

	public class BrainCloudIdentity : BrainCloudService
	{
		public BrainCloudIdentity(BrainCloudClient client) : base(client) { }

		void Attach(string type, string id, string secret, SuccessCallback success, FailureCallback failure)
		{
			client.Request((store, me) => BrainCloudServer.Attach(store, me, type, id, secret), success, failure, null);
		}

		void Merge(string type, string id, string secret, SuccessCallback success, FailureCallback failure)
		{
			client.Request((store, me) => BrainCloudServer.Merge(store, me, type, id, secret), success, failure, null);
		}

		public void AttachEmailIdentity(string email, string password, SuccessCallback success, FailureCallback failure) { Attach("Email", email, password, success, failure); }
		public void AttachFacebookIdentity(string facebookId, string token, SuccessCallback success, FailureCallback failure) { Attach("Facebook", facebookId, token, success, failure); }
		public void AttachGameCenterIdentity(string gameCenterId, SuccessCallback success, FailureCallback failure) { Attach("GameCenter", gameCenterId, string.Empty, success, failure); }
		public void AttachGoogleIdentity(string googleId, string token, SuccessCallback success, FailureCallback failure) { Attach("Google", googleId, token, success, failure); }
		public void AttachSteamIdentity(string steamId, string ticket, SuccessCallback success, FailureCallback failure) { Attach("Steam", steamId, ticket, success, failure); }
		public void AttachUniversalIdentity(string userId, string password, SuccessCallback success, FailureCallback failure) { Attach("Universal", userId, password, success, failure); }
		public void MergeEmailIdentity(string email, string password, SuccessCallback success, FailureCallback failure) { Merge("Email", email, password, success, failure); }
		public void MergeFacebookIdentity(string facebookId, string token, SuccessCallback success, FailureCallback failure) { Merge("Facebook", facebookId, token, success, failure); }
		public void MergeGameCenterIdentity(string gameCenterId, SuccessCallback success, FailureCallback failure) { Merge("GameCenter", gameCenterId, string.Empty, success, failure); }
		public void MergeGoogleIdentity(string googleId, string token, SuccessCallback success, FailureCallback failure) { Merge("Google", googleId, token, success, failure); }
		public void MergeSteamIdentity(string steamId, string ticket, SuccessCallback success, FailureCallback failure) { Merge("Steam", steamId, ticket, success, failure); }
		public void MergeUniversalIdentity(string userId, string password, SuccessCallback success, FailureCallback failure) { Merge("Universal", userId, password, success, failure); }

		/// <summary>
		/// continueAsAnonymous is not passed on in this stub. The brainCloud SDK sends it with the
		/// detach request.
		/// </summary>
		public void DetachFacebookIdentity(string facebookId, bool continueAsAnonymous, SuccessCallback success, FailureCallback failure)
		{
			client.Request((store, me) => BrainCloudServer.Detach(store, me, "Facebook", facebookId), success, failure, null);
		}
	}

	// The signed-in player's own entities (the save segments and the battle records).
	public class BrainCloudEntity : BrainCloudService
	{
		public BrainCloudEntity(BrainCloudClient client) : base(client) { }

		public void CreateEntity(string entityType, string jsonEntityData, string jsonAclData, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			client.Request((store, me) => BrainCloudServer.CreateEntity(BrainCloudServer.Entities(store, me), entityType, jsonEntityData, jsonAclData), success, failure, cbObject);
		}

		public void UpdateEntity(string entityId, string entityType, string jsonEntityData, string jsonAclData, int version, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			client.Request((store, me) => BrainCloudServer.UpdateEntity(BrainCloudServer.Entities(store, me), entityId, entityType, jsonEntityData, jsonAclData, version), success, failure, cbObject);
		}

		public void DeleteEntity(string entityId, int version, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			client.Request((store, me) => BrainCloudServer.DeleteEntity(BrainCloudServer.Entities(store, me), entityId, version), success, failure, cbObject);
		}

		public void GetEntitiesByType(string entityType, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			client.Request((store, me) => new JsonObject { ["entities"] = BrainCloudServer.EntitiesWhere(BrainCloudServer.Entities(store, me), e => BrainCloudServer.Str(e["entityType"]) == entityType) }, success, failure, cbObject);
		}

		// Another player's entities that its owner shared for reading (acl other >= 1).
		public void GetSharedEntitiesForPlayerId(string profileId, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			client.Request((store, me) =>
			{
				BrainCloudServer.Player(store, me);
				if (!(BrainCloudServer.Child(store, "players")[profileId] is JsonObject))
				{
					BrainCloudServer.Fail(404, BrainCloudServer.MissingRecord, "No profile " + profileId);
				}
				return new JsonObject { ["entities"] = BrainCloudServer.EntitiesWhere(BrainCloudServer.Entities(store, profileId), BrainCloudServer.SharedRead) };
			}, success, failure, cbObject);
		}
	}

	public class BrainCloudGlobalEntity : BrainCloudService
	{
		public BrainCloudGlobalEntity(BrainCloudClient client) : base(client) { }

		public void DeleteEntity(string entityId, int version, SuccessCallback success, FailureCallback failure)
		{
			client.Request((store, me) =>
			{
				BrainCloudServer.Player(store, me);
				return BrainCloudServer.DeleteEntity(BrainCloudServer.Child(store, "globalEntities"), entityId, version);
			}, success, failure, null);
		}
	}

	public class BrainCloudGlobalApp : BrainCloudService
	{
		public BrainCloudGlobalApp(BrainCloudClient client) : base(client) { }

		public void ReadProperties(SuccessCallback success, FailureCallback failure)
		{
			client.Request((store, me) =>
			{
				BrainCloudServer.Player(store, me);
				JsonObject properties = new JsonObject();
				foreach (var property in (JsonObject)BrainCloudServer.Settings["globalProperties"])
				{
					properties[property.Key] = new JsonObject { ["name"] = property.Key, ["value"] = BrainCloudServer.Str(property.Value) };
				}
				return properties;
			}, success, failure, null);
		}
	}

	public class BrainCloudScript : BrainCloudService
	{
		public BrainCloudScript(BrainCloudClient client) : base(client) { }

		public void RunScript(string scriptName, string jsonScriptData, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			client.Request((store, me) => CloudScripts.Run(store, me, scriptName, BrainCloudServer.ParseOrString(jsonScriptData)), success, failure, cbObject);
		}
	}

	public class BrainCloudMatchMaking : BrainCloudService
	{
		public BrainCloudMatchMaking(BrainCloudClient client) : base(client) { }

		void SetMatchmaking(string key, bool value, SuccessCallback success, FailureCallback failure, object cbObject)
		{
			client.Request((store, me) =>
			{
				BrainCloudServer.Child(BrainCloudServer.Player(store, me), "matchmaking")[key] = value;
				return new JsonObject();
			}, success, failure, cbObject);
		}

		public void EnableMatchMaking(SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			SetMatchmaking("enabled", true, success, failure, cbObject);
		}

		public void TurnShieldOff(SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			SetMatchmaking("shield", false, success, failure, cbObject);
		}

		// Up to numMatches other players open to matchmaking, unshielded, whose rating is within
		// rangeDelta of ours, in random order.
		public void FindPlayers(int rangeDelta, int numMatches, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			client.Request((store, me) =>
			{
				int rating = (int)BrainCloudServer.Child(BrainCloudServer.Player(store, me), "matchmaking")["rating"];
				JsonArray found = new JsonArray();
				foreach (var entry in System.Linq.Enumerable.OrderBy(BrainCloudServer.Child(store, "players"), e => System.Random.Shared.Next()))
				{
					JsonObject matchmaking = BrainCloudServer.Child((JsonObject)entry.Value, "matchmaking");
					if (found.Count >= numMatches || entry.Key == me || !(bool)matchmaking["enabled"] || (bool)matchmaking["shield"] || System.Math.Abs((int)matchmaking["rating"] - rating) > rangeDelta)
					{
						continue;
					}
					found.Add(new JsonObject
					{
						["playerId"] = entry.Key,
						["playerName"] = BrainCloudServer.Str(entry.Value["playerName"]),
						["playerRating"] = (int)matchmaking["rating"],
						["summaryFriendData"] = entry.Value["summaryFriendData"]?.DeepClone(),
					});
				}
				return new JsonObject { ["matchesFound"] = found };
			}, success, failure, cbObject);
		}
	}

	public class BrainCloudOneWayMatch : BrainCloudService
	{
		public BrainCloudOneWayMatch(BrainCloudClient client) : base(client) { }

		public void StartMatch(string otherPlayerId, int rangeDelta, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			client.Request((store, me) =>
			{
				int rating = (int)BrainCloudServer.Child(BrainCloudServer.Player(store, me), "matchmaking")["rating"];
				if (!(BrainCloudServer.Child(store, "players")[otherPlayerId] is JsonObject other))
				{
					BrainCloudServer.Fail(404, BrainCloudServer.MissingRecord, "No profile " + otherPlayerId);
					return null;
				}
				JsonObject matchmaking = BrainCloudServer.Child(other, "matchmaking");
				if (!(bool)matchmaking["enabled"] || System.Math.Abs((int)matchmaking["rating"] - rating) > rangeDelta)
				{
					BrainCloudServer.Fail(400, BrainCloudServer.BadRequest, "Player " + otherPlayerId + " can't be matched");
				}
				string streamId = System.Guid.NewGuid().ToString();
				BrainCloudServer.Child(store, "streams")[streamId] = new JsonObject { ["initiatingPlayerId"] = me, ["targetPlayerId"] = otherPlayerId, ["completed"] = false, ["createdAt"] = BrainCloudServer.Now() };
				return new JsonObject { ["playbackStreamId"] = streamId };
			}, success, failure, cbObject);
		}

		public void CompleteMatch(string playbackStreamId, SuccessCallback success, FailureCallback failure, object cbObject = null)
		{
			client.Request((store, me) =>
			{
				BrainCloudServer.Player(store, me);
				if (!(BrainCloudServer.Child(store, "streams")[playbackStreamId ?? string.Empty] is JsonObject stream) || BrainCloudServer.Str(stream["initiatingPlayerId"]) != me)
				{
					BrainCloudServer.Fail(404, BrainCloudServer.MissingRecord, "No playback stream " + playbackStreamId);
					return null;
				}
				stream["completed"] = true;
				return new JsonObject();
			}, success, failure, cbObject);
		}
	}

	public class BrainCloudSocialLeaderboard : BrainCloudService
	{
		/// <summary>
		/// Each of these enums has a single member here. The SDK's enums have more, such as the
		/// LOW_TO_HIGH sort order and DAILY or WEEKLY rotation.
		/// </summary>
		public enum SortOrder { HIGH_TO_LOW }
		public enum SocialLeaderboardType { HIGH_VALUE }
		public enum RotationType { NEVER }

		public BrainCloudSocialLeaderboard(BrainCloudClient client) : base(client) { }

		/// <summary>
		/// sort is ignored in this stub. The SDK sends it with the request.
		/// </summary>
		public void GetGlobalLeaderboardView(string leaderboardId, SortOrder sort, int beforeCount, int afterCount, bool includeLeaderboardSize, SuccessCallback success, FailureCallback failure)
		{
			client.Request((store, me) => BrainCloudServer.View(store, me, leaderboardId, beforeCount, afterCount, includeLeaderboardSize), success, failure, null);
		}

		public void GetGlobalLeaderboardPage(string leaderboardId, SortOrder sort, int startIndex, int endIndex, bool includeLeaderboardSize, SuccessCallback success, FailureCallback failure)
		{
			client.Request((store, me) =>
			{
				BrainCloudServer.Player(store, me);
				return BrainCloudServer.Page(store, leaderboardId, startIndex, endIndex, includeLeaderboardSize);
			}, success, failure, null);
		}

		/// <summary>
		/// replaceName is ignored in this stub. The SDK sends it so that the server replaces the
		/// signed-in player's own name in the result.
		/// </summary>
		public void GetSocialLeaderboard(string leaderboardId, bool replaceName, SuccessCallback success, FailureCallback failure)
		{
			client.Request((store, me) => BrainCloudServer.Social(store, me, leaderboardId), success, failure, null);
		}

		/// <summary>
		/// The leaderboard type, rotation type, rotation reset and retained count are ignored in
		/// this stub. The SDK sends them so that the server sets up the dynamic leaderboard with
		/// those settings.
		/// </summary>
		public void PostScoreToDynamicLeaderboard(string leaderboardId, int score, string jsonData, SocialLeaderboardType leaderboardType, RotationType rotationType, object rotationReset, int retainedCount, SuccessCallback success, FailureCallback failure)
		{
			client.Request((store, me) => BrainCloudServer.PostScore(store, me, leaderboardId, score, jsonData), success, failure, null);
		}

		public void ResetLeaderboardScore(string leaderboardId)
		{
			client.Request((store, me) =>
			{
				BrainCloudServer.Player(store, me);
				(BrainCloudServer.Child(store, "leaderboards")[leaderboardId] as JsonObject)?.Remove(me);
				return new JsonObject();
			}, null, null, null);
		}
	}
}
