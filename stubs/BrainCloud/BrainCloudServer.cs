// Stand-in for the game's brainCloud server (a game server, not rebuilt): a plain in-process store
// kept in one JSON file, so that players with their own data folders meet in it. Nothing is sent
// over a network. Global properties and the files folder (or BRAINCLOUD_FILES) come from brainCloudServer.json beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace BrainCloud
{
	public class BrainCloudException : Exception
	{
		public readonly int Status;
		public readonly int Reason;

		public BrainCloudException(int status, int reason, string message) : base(message)
		{
			Status = status;
			Reason = reason;
		}
	}

	public class BrainCloudServer
	{
		public const int NoSession = 40304;
		public const int SwitchingProfiles = 40207;
		public const int NoAccount = 40208;
		public const int DuplicateIdentity = 40211;
		public const int WrongSecret = 40307;
		public const int MissingRecord = 40332;
		public const int VersionMismatch = 40344;
		public const int BadRequest = 40001;

		public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		static JsonObject settings;

		readonly string storePath;

		public BrainCloudServer(string storePath)
		{
			this.storePath = storePath;
		}

		public static JsonObject Settings
		{
			get
			{
				if (settings == null)
				{
					string path = Path.Combine(AppContext.BaseDirectory, "BrainCloud", "brainCloudServer.json");
					settings = JsonNode.Parse(File.ReadAllText(path)).AsObject();
				}
				return settings;
			}
		}

		// Reads the store, applies op and writes the store back if op changed it; the file is held
		// exclusively meanwhile, so that two processes sharing it don't lose each other's changes.
		public JsonNode Run(Func<JsonObject, JsonNode> op)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(storePath)));
			for (int attempt = 0; ; attempt++)
			{
				FileStream stream;
				try
				{
					stream = new FileStream(storePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				}
				catch (IOException) when (attempt < 200)
				{
					Thread.Sleep(10);
					continue;
				}
				using (stream)
				{
					string before = new StreamReader(stream).ReadToEnd();
					JsonObject store = before.Length > 0 ? JsonNode.Parse(before).AsObject() : new JsonObject();
					JsonNode result = op(store);
					string after = store.ToJsonString(JsonOptions);
					if (after != before)
					{
						stream.SetLength(0);
						using (StreamWriter writer = new StreamWriter(stream))
						{
							writer.Write(after);
						}
					}
					return result;
				}
			}
		}

		public static void Fail(int status, int reason, string message)
		{
			throw new BrainCloudException(status, reason, message);
		}

		public static JsonObject Child(JsonObject parent, string key)
		{
			if (parent[key] is JsonObject child)
			{
				return child;
			}
			child = new JsonObject();
			parent[key] = child;
			return child;
		}

		public static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		public static JsonNode ParseOrString(string json)
		{
			try
			{
				return JsonNode.Parse(json ?? string.Empty);
			}
			catch (JsonException)
			{
				return JsonValue.Create(json ?? string.Empty);
			}
		}

		public static string Str(JsonNode node)
		{
			if (node == null)
			{
				return string.Empty;
			}
			return node is JsonValue value && value.TryGetValue(out string s) ? s : node.ToJsonString(JsonOptions);
		}

		// The signed-in player's record; a deleted or missing one ends the session.
		public static JsonObject Player(JsonObject store, string profileId)
		{
			if (string.IsNullOrEmpty(profileId) || !(Child(store, "players")[profileId] is JsonObject player))
			{
				Fail(403, NoSession, "No session");
				return null;
			}
			return player;
		}

		public static JsonObject PlayerState(JsonObject store, string profileId)
		{
			JsonObject player = Player(store, profileId);
			return new JsonObject
			{
				["profileId"] = profileId,
				["playerName"] = Str(player["playerName"]),
				["statistics"] = Child(player, "statistics").DeepClone(),
				["summaryFriendData"] = player["summaryFriendData"]?.DeepClone(),
				["server_time"] = Now(),
			};
		}

		static bool CheckedSecret(string type)
		{
			// Only Universal and Email identities have their secret compared here, so other types
			// such as Facebook are accepted with any token, whereas brainCloud checks those tokens
			// with the provider.
			return type == "Universal" || type == "Email";
		}

		public static JsonObject Authenticate(JsonObject store, string type, string externalId, string secret, bool forceCreate, string storedProfileId)
		{
			if (string.IsNullOrEmpty(externalId))
			{
				Fail(400, BadRequest, "Missing identity");
			}
			JsonObject identities = Child(store, "identities");
			string key = type + ":" + externalId;
			bool newUser = false;
			string profileId;
			if (identities[key] is JsonObject identity)
			{
				profileId = Str(identity["profileId"]);
				if (CheckedSecret(type) && Str(identity["secret"]) != secret)
				{
					Fail(403, WrongSecret, "Token does not match user");
				}
				if (!string.IsNullOrEmpty(storedProfileId) && storedProfileId != profileId)
				{
					Fail(202, SwitchingProfiles, "Identity belongs to another profile");
				}
				identity["secret"] = secret;
			}
			else if (!forceCreate)
			{
				Fail(202, NoAccount, "No account exists for " + externalId);
				return null;
			}
			else
			{
				profileId = Guid.NewGuid().ToString();
				Child(store, "players")[profileId] = new JsonObject
				{
					["playerName"] = string.Empty,
					["createdAt"] = Now(),
					["statistics"] = new JsonObject(),
					["matchmaking"] = new JsonObject { ["enabled"] = false, ["shield"] = false, ["rating"] = 0 },
					["friends"] = new JsonArray(),
					["entities"] = new JsonObject(),
				};
				identities[key] = new JsonObject { ["profileId"] = profileId, ["secret"] = secret };
				newUser = true;
			}
			JsonObject data = PlayerState(store, profileId);
			data["newUser"] = newUser ? "true" : "false";
			return data;
		}

		public static JsonNode Attach(JsonObject store, string me, string type, string externalId, string secret)
		{
			Player(store, me);
			JsonObject identities = Child(store, "identities");
			string key = type + ":" + externalId;
			if (identities[key] is JsonObject identity)
			{
				if (Str(identity["profileId"]) != me)
				{
					Fail(202, DuplicateIdentity, "Identity is attached to another profile");
				}
				return new JsonObject();
			}
			identities[key] = new JsonObject { ["profileId"] = me, ["secret"] = secret };
			return new JsonObject();
		}

		// The other profile that holds the identity is folded into ours: its identities move here
		// and it is removed.
		public static JsonNode Merge(JsonObject store, string me, string type, string externalId, string secret)
		{
			Player(store, me);
			JsonObject identities = Child(store, "identities");
			if (!(identities[type + ":" + externalId] is JsonObject identity))
			{
				return Attach(store, me, type, externalId, secret);
			}
			string other = Str(identity["profileId"]);
			if (CheckedSecret(type) && Str(identity["secret"]) != secret)
			{
				Fail(403, WrongSecret, "Token does not match user");
			}
			if (other != me)
			{
				foreach (var entry in identities.ToList())
				{
					if (Str(entry.Value["profileId"]) == other)
					{
						entry.Value["profileId"] = me;
					}
				}
				DeletePlayer(store, other);
			}
			return new JsonObject();
		}

		public static JsonNode Detach(JsonObject store, string me, string type, string externalId)
		{
			Player(store, me);
			JsonObject identities = Child(store, "identities");
			string key = type + ":" + externalId;
			if (!(identities[key] is JsonObject identity) || Str(identity["profileId"]) != me)
			{
				Fail(202, MissingRecord, "Identity is not attached to this profile");
			}
			identities.Remove(key);
			return new JsonObject();
		}

		public static bool DeletePlayer(JsonObject store, string profileId)
		{
			if (!Child(store, "players").Remove(profileId))
			{
				return false;
			}
			JsonObject identities = Child(store, "identities");
			foreach (var entry in identities.ToList())
			{
				if (Str(entry.Value["profileId"]) == profileId)
				{
					identities.Remove(entry.Key);
				}
			}
			foreach (var board in Child(store, "leaderboards"))
			{
				((JsonObject)board.Value).Remove(profileId);
			}
			return true;
		}

		// Entities

		public static JsonObject Entities(JsonObject store, string profileId)
		{
			return Child(Player(store, profileId), "entities");
		}

		public static JsonNode CreateEntity(JsonObject entities, string type, string json, string acl)
		{
			string id = Guid.NewGuid().ToString();
			long now = Now();
			JsonObject entity = new JsonObject
			{
				["entityId"] = id,
				["entityType"] = type,
				["version"] = 1,
				["data"] = ParseOrString(json),
				["acl"] = string.IsNullOrEmpty(acl) ? new JsonObject { ["other"] = 0 } : ParseOrString(acl),
				["createdAt"] = now,
				["updatedAt"] = now,
			};
			entities[id] = entity;
			return entity.DeepClone();
		}

		public static JsonObject Entity(JsonObject entities, string entityId, int version)
		{
			if (!(entities[entityId] is JsonObject entity))
			{
				Fail(404, MissingRecord, "Entity " + entityId + " does not exist");
				return null;
			}
			if (version != -1 && (int)entity["version"] != version)
			{
				Fail(400, VersionMismatch, "Entity " + entityId + " has another version");
			}
			return entity;
		}

		public static JsonNode UpdateEntity(JsonObject entities, string entityId, string type, string json, string acl, int version)
		{
			JsonObject entity = Entity(entities, entityId, version);
			entity["entityType"] = type;
			entity["data"] = ParseOrString(json);
			if (!string.IsNullOrEmpty(acl))
			{
				entity["acl"] = ParseOrString(acl);
			}
			entity["version"] = (int)entity["version"] + 1;
			entity["updatedAt"] = Now();
			return entity.DeepClone();
		}

		public static JsonNode DeleteEntity(JsonObject entities, string entityId, int version)
		{
			Entity(entities, entityId, version);
			entities.Remove(entityId);
			return new JsonObject();
		}

		public static JsonArray EntitiesWhere(JsonObject entities, Func<JsonObject, bool> test)
		{
			JsonArray list = new JsonArray();
			foreach (var entry in entities)
			{
				if (test((JsonObject)entry.Value))
				{
					list.Add(entry.Value.DeepClone());
				}
			}
			return list;
		}

		public static bool SharedRead(JsonObject entity)
		{
			return entity["acl"] is JsonObject acl && acl["other"] != null && (int)acl["other"] >= 1;
		}

		// Leaderboards: each board maps a profile id to its entry; the order is the score, high to
		// low, then the time it was posted.

		public static List<JsonObject> Ranked(JsonObject store, string leaderboardId)
		{
			if (!(Child(store, "leaderboards")[leaderboardId] is JsonObject board))
			{
				return null;
			}
			// Every board here ranks the highest score first, whereas brainCloud also has
			// low-value leaderboard types that rank the lowest score first.
			List<JsonObject> entries = board.Select(entry => (JsonObject)entry.Value).OrderByDescending(e => (long)e["score"]).ThenBy(e => (long)e["createdAt"]).ToList();
			return entries;
		}

		public static JsonObject RankedEntry(JsonObject store, JsonObject entry, int rank)
		{
			JsonObject copy = (JsonObject)entry.DeepClone();
			if (rank > 0)
			{
				copy["rank"] = rank;
			}
			copy["name"] = Child(store, "players")[Str(entry["playerId"])] is JsonObject player ? Str(player["playerName"]) : string.Empty;
			return copy;
		}

		public static List<JsonObject> RankedOrFail(JsonObject store, string leaderboardId)
		{
			List<JsonObject> entries = Ranked(store, leaderboardId);
			if (entries == null)
			{
				Fail(500, MissingRecord, "No leaderboard data available for " + leaderboardId);
			}
			return entries;
		}

		public static JsonNode Page(JsonObject store, string leaderboardId, int first, int last, bool includeSize)
		{
			List<JsonObject> entries = RankedOrFail(store, leaderboardId);
			JsonArray list = new JsonArray();
			for (int i = Math.Max(0, first); i <= last && i < entries.Count; i++)
			{
				list.Add(RankedEntry(store, entries[i], i + 1));
			}
			JsonObject data = new JsonObject { ["leaderboardId"] = leaderboardId, ["leaderboard"] = list };
			if (includeSize)
			{
				data["leaderboardSize"] = entries.Count;
			}
			return data;
		}

		public static JsonNode View(JsonObject store, string me, string leaderboardId, int before, int after, bool includeSize)
		{
			Player(store, me);
			List<JsonObject> entries = RankedOrFail(store, leaderboardId);
			int index = entries.FindIndex(e => Str(e["playerId"]) == me);
			if (index < 0)
			{
				JsonObject empty = new JsonObject { ["leaderboardId"] = leaderboardId, ["leaderboard"] = new JsonArray() };
				if (includeSize)
				{
					empty["leaderboardSize"] = entries.Count;
				}
				return empty;
			}
			return Page(store, leaderboardId, index - before, index + after, includeSize);
		}

		public static JsonNode Social(JsonObject store, string me, string leaderboardId)
		{
			JsonObject player = Player(store, me);
			HashSet<string> ids = new HashSet<string>((player["friends"] as JsonArray ?? new JsonArray()).Select(Str)) { me };
			// Players who signed in with Facebook are each other's Facebook friends who play.
			List<KeyValuePair<string, JsonNode>> facebook = Child(store, "identities").Where(e => e.Key.StartsWith("Facebook:")).ToList();
			if (facebook.Any(e => Str(e.Value["profileId"]) == me))
			{
				ids.UnionWith(facebook.Select(e => Str(e.Value["profileId"])));
			}
			List<JsonObject> entries = Ranked(store, leaderboardId) ?? new List<JsonObject>();
			JsonArray list = new JsonArray();
			foreach (JsonObject entry in entries.Where(e => ids.Contains(Str(e["playerId"]))))
			{
				list.Add(RankedEntry(store, entry, 0));
			}
			return new JsonObject { ["leaderboardId"] = leaderboardId, ["social_leaderboard"] = list };
		}

		// HIGH_VALUE: an entry is replaced only by a higher score.
		public static JsonNode PostScore(JsonObject store, string me, string leaderboardId, long score, string json)
		{
			Player(store, me);
			JsonObject board = Child(Child(store, "leaderboards"), leaderboardId);
			if (!(board[me] is JsonObject old) || (long)old["score"] < score)
			{
				board[me] = new JsonObject { ["playerId"] = me, ["score"] = score, ["data"] = ParseOrString(json ?? "{}"), ["createdAt"] = Now() };
			}
			return new JsonObject();
		}

		// Files for the data download: each file of the settings' folder (or BRAINCLOUD_FILES) as a local
		// file: address, named the way the game looks for the sheets of its version.
		public static JsonNode FileList(JsonNode request)
		{
			string folder = Path.Combine(AppContext.BaseDirectory, Environment.GetEnvironmentVariable("BRAINCLOUD_FILES") ?? Str(Settings["filesFolder"]));
			float gameVersion = float.Parse(Str(request["gameVersion"]), System.Globalization.CultureInfo.InvariantCulture);
			string version = gameVersion.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture).Replace(".", string.Empty);
			JsonArray files = new JsonArray();
			if (Directory.Exists(folder))
			{
				foreach (string path in Directory.GetFiles(folder).OrderBy(p => p))
				{
					FileInfo info = new FileInfo(path);
					files.Add(new JsonObject
					{
						["shortName"] = "data_" + Path.GetFileNameWithoutExtension(path) + "_" + version,
						["absoluteUrl"] = new Uri(info.FullName).AbsoluteUri,
						["md5Hash"] = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(path))).ToLowerInvariant(),
						["dateUploaded"] = new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeMilliseconds(),
						["fileSize"] = info.Length,
					});
				}
			}
			return new JsonObject { ["fileDetails"] = files };
		}
	}
}
