// Stand-in for the cloud scripts the game runs on its brainCloud server (a game server, not
// rebuilt): each does its plain work on the stand-in's store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace BrainCloud
{
	public static class CloudScripts
	{
		public static JsonNode Run(JsonObject store, string me, string name, JsonNode request)
		{
			BrainCloudServer.Player(store, me);
			switch (name)
			{
				case "GetPlayerRank": return GetPlayerRank(store, request);
				case "GetFileList": return Response(BrainCloudServer.FileList(request));
				case "GetCompletedBattle": return GetCompletedBattle(store, me);
				case "CompletedBattle": return CompletedBattle(store, me, request);
				// The profile signed in before, once another account is accepted; never the caller's own.
				case "DeletePlayer": return Response(new JsonObject { ["deleted"] = Str(request["profileId"]) != me && BrainCloudServer.DeletePlayer(store, Str(request["profileId"])) });
				case "DisableMatchmakingForUser": return DisableMatchmakingForUser(store, request);
				case "NewNewsTickerEvent2": return NewNewsTickerEvent(store, request);
				case "GetNewsTickerEvents2": return GetNewsTickerEvents(store, request);
			}
			BrainCloudServer.Fail(400, BrainCloudServer.MissingRecord, "No script named " + name);
			return null;
		}

		static string Str(JsonNode node)
		{
			return BrainCloudServer.Str(node);
		}

		static JsonObject Response(JsonNode data)
		{
			return new JsonObject { ["response"] = new JsonObject { ["data"] = data }, ["success"] = true };
		}

		// 1-based rank of the profile on the board (0 when it has no entry) and the board's size.
		static int Rank(List<JsonObject> entries, string profileId)
		{
			return entries == null ? 0 : entries.FindIndex(e => Str(e["playerId"]) == profileId) + 1;
		}

		static JsonNode GetPlayerRank(JsonObject store, JsonNode request)
		{
			List<JsonObject> entries = BrainCloudServer.Ranked(store, Str(request["leaderboardName"]));
			return new JsonObject { ["rank"] = Rank(entries, Str(request["profileId"])), ["size"] = entries == null ? 0 : entries.Count };
		}

		static JsonNode GetCompletedBattle(JsonObject store, string me)
		{
			JsonArray battles = BrainCloudServer.EntitiesWhere(BrainCloudServer.Entities(store, me), e => Str(e["entityType"]) == "battle");
			return Response(new JsonObject { ["entityList"] = battles });
		}

		// The defender gets a record of the battle, with the winner from its own side; a win moves
		// the attacker up its board by a gain that grows with the defender's rank above it.
		static JsonNode CompletedBattle(JsonObject store, string me, JsonNode request)
		{
			JsonObject record = (JsonObject)request.DeepClone();
			string winner = Str(request["winner"]);
			record["type"] = "defend";
			record["winner"] = winner == "draw" ? "draw" : winner == "true" ? "false" : "true";
			string defenderId = Str(request["defenderId"]);
			if (BrainCloudServer.Child(store, "players")[defenderId] is JsonObject)
			{
				BrainCloudServer.CreateEntity(BrainCloudServer.Entities(store, defenderId), "battle", record.ToJsonString(), null);
			}

			long gain = 0;
			long score = 0;
			string leaderboardId = Str(request["leaderboardName"]);
			List<JsonObject> entries = BrainCloudServer.Ranked(store, leaderboardId) ?? new List<JsonObject>();
			JsonObject mine = entries.FirstOrDefault(e => Str(e["playerId"]) == me);
			if (mine != null)
			{
				score = (long)mine["score"];
			}
			if (winner == "true")
			{
				gain = ScoreGain(entries, Rank(entries, me), Rank(entries, defenderId));
				score += gain;
				BrainCloudServer.Child(BrainCloudServer.Child(store, "leaderboards"), leaderboardId)[me] = new JsonObject
				{
					["playerId"] = me,
					["score"] = score,
					["data"] = mine != null ? mine["data"].DeepClone() : request["attackerHeroes"]?.DeepClone(),
					["createdAt"] = BrainCloudServer.Now(),
				};
			}
			return Response(new JsonObject { ["score"] = score, ["scoreGain"] = gain });
		}

		static long ScoreGain(List<JsonObject> entries, int attackerRank, int defenderRank)
		{
			JsonObject properties = (JsonObject)BrainCloudServer.Settings["globalProperties"];
			float min = (float)properties["pvpPointsMin"];
			float mid = (float)properties["pvpPointsMid"];
			float max = (float)properties["pvpPointsMax"];
			float range = Math.Max(1, (int)properties["pvpRangeDelta"]);
			int unranked = entries.Count + 1;
			attackerRank = attackerRank <= 0 ? unranked : attackerRank;
			defenderRank = defenderRank <= 0 ? unranked : defenderRank;
			float share = Math.Min(1f, Math.Abs(attackerRank - defenderRank) / range);
			if (defenderRank < attackerRank)
			{
				return (long)Math.Floor(mid + share * (max - mid));
			}
			return (long)Math.Floor(mid - share * (mid - min));
		}

		static JsonNode DisableMatchmakingForUser(JsonObject store, JsonNode request)
		{
			JsonObject player = BrainCloudServer.Child(store, "players")[Str(request["profileId"])] as JsonObject;
			if (player != null)
			{
				BrainCloudServer.Child(player, "matchmaking")["enabled"] = false;
			}
			return Response(new JsonObject { ["disabled"] = player != null });
		}

		static JsonNode NewNewsTickerEvent(JsonObject store, JsonNode request)
		{
			JsonObject article = (JsonObject)request.DeepClone();
			article["time"] = BrainCloudServer.Now();
			if (!(store["news"] is JsonArray news))
			{
				news = new JsonArray();
				store["news"] = news;
			}
			news.Add(article);
			return Response(new JsonObject());
		}

		// The latest articles from builds of the same kind (release or development), oldest first.
		static JsonNode GetNewsTickerEvents(JsonObject store, JsonNode request)
		{
			int count = (int)BrainCloudServer.Settings["newsCount"];
			string development = Str(request["development"]);
			List<JsonNode> news = (store["news"] as JsonArray ?? new JsonArray()).Where(n => Str(n["development"]) == development).ToList();
			JsonArray list = new JsonArray();
			foreach (JsonNode article in news.Skip(Math.Max(0, news.Count - count)))
			{
				list.Add(article.DeepClone());
			}
			return Response(new JsonObject { ["entityList"] = list });
		}
	}
}
