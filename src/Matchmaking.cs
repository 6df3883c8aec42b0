/*
 * Runs the player-versus-player flow against brainCloud: it registers for matchmaking, searches
 * for opponents over repeated rounds, fills in each candidate's rank and save data, records a
 * battle locally, shows it, and reports the result through a server script. GetPVPOpponentIds
 * feeds FillOpponentsData, and FilterOpponentsList can thin the complete opponents it returns.
 * CommenceBattle stores lastBattle, ShowBattle opens a one-way match and stores lastStreamId, and
 * MarkBattleAsViewed reads both to upload the battle and close the match. CheckForHistoricalBattle
 * loads past battle records into historicalBattles, which are read by index and deleted once
 * shown. Most failure handlers pass the reason code to onlineClient.CheckExpired together with a
 * retry of the same call.
 */
using UnityEngine;
using System;
using System.Net;
using System.Collections.Generic;
using BrainCloud;

/// <summary>
/// Unity component whose public references are used without null checks, so all of them must be
/// assigned before any method runs.
/// </summary>
public class Matchmaking : MonoBehaviour
{
    public DataManager dataManager;
    public OnlineClient onlineClient;
    public Leaderboard leaderboard;
    public SaveManager saveManager;
    public PlayerData playerData;
    public PVPChallenges onlineChallenges;
    public ItemsManager itemsManager;
    public TimeManager timeManager;

    public static string BattleRequestEntity = "battle";
    public static string BattleCompletionEntity = "battle_complete";
    public static string BattlesResultEntity = "battles_result";
    public static string BattlesDefenderResultEntity = "battles_defend";
    
    public static string BattlesResultGUIDField = "data.guid";
    public static string BattlesGUIDField = "data.battleGuid";

    public static int KeepRecordAliveTime = 3600000;
    
    /// <summary>
    /// Most recent battle from CommenceBattle. ShowBattle takes the defender id for StartMatch from
    /// it, and MarkBattleAsViewed uploads it.
    /// </summary>
    private OnlineManager.BattleResult lastBattle;
    /// <summary>
    /// Playback stream id from StartMatch. It is empty until ShowBattle succeeds as attacker, and
    /// it is reset to empty once CompleteMatch answers, whether that call succeeds or fails.
    /// </summary>
    private string lastStreamId = string.Empty;

    /// <summary>
    /// Battles rebuilt from server records by GotHistoricalBattles, which skips guids already held
    /// here. DeleteHistoricalBattleRecord removes entries from it.
    /// </summary>
    private List<OnlineManager.BattleResult> historicalBattles = new List<OnlineManager.BattleResult>();

    /// <summary>
    /// Opponent of the battle on screen. ShowBattle sets it to null and only sets it again once the
    /// battle is actually shown, so GetScoreGainAgainstCurrentOpponent returns -1 in between.
    /// </summary>
    private OnlineOpponent currentOpponent;
    
    /// <summary>
    /// Item objects loaded for the used items of each side. ClearItems hands these lists to
    /// itemsManager for destruction.
    /// </summary>
    private List<Item> attackerItems = new List<Item>();
    private List<Item> defenderItems = new List<Item>();
    
    /// <summary>
    /// Joins the parts with underscores: battle guid "abc" and user "u1" give "battle_abc_u1".
    /// </summary>
    public static string BattleResultGUID(string battleGuid, string userId)
    {
        string ret = "battle_" + battleGuid + "_" + userId;

        return ret;
    }

    /// <summary>
    /// A shadow-banned player is taken out of matchmaking instead of being enabled. On success a
    /// second call turns the shield off, and its result is only logged.
    /// </summary>
    public void EnableMatchmaking()
    {
        OurLog.Log("Enabling matchmaking...");

        if(AuthenticationManager.ShadowBanned == true)
        {
            DisableMatchmaking();
            return;
        }
        
        BrainCloudWrapper.GetBC().GetMatchMakingService().EnableMatchMaking((jsonResponse, cbGlobalObject) =>
        {
            OurLog.Log("EnableMatchMaking response: " + jsonResponse);

            OurLog.Log("Registered with matchmaking");

            BrainCloudWrapper.GetBC().GetMatchMakingService().TurnShieldOff((jsonShieldResponse, cbShieldGlobalObject) =>
            {
                OurLog.Log("Turned off shield");
            }, (statusCode, reasonCode, statusMessage, cbObject) =>
            {
                OurLog.Log("Failed to turn off shield");
            }, null);
        }, (statusCode, reasonCode, statusMessage, cbObject) =>
        {
            string failedMessage = "BeginMatchmaking failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
            OurLog.Log(failedMessage);

            string message = "Couldn't enable matchmaking!";
            // CheckExpired receives a retry of this method and a failure action. This handler
            // reports the failure itself only when CheckExpired returns false.
            if (onlineClient.CheckExpired(reasonCode, () => EnableMatchmaking(), () => MatchmakingFailed(message)) == false)
            {
                MatchmakingFailed(message);
            }
        }, null);
    }

    public void DisableMatchmaking()
    {
        DisableMatchmakingForUser(onlineClient.GetOnlineProfileId());
    }

    /// <summary>
    /// Runs the DisableMatchmakingForUser server script for any profile id. FillOpponentData uses
    /// it to drop opponents whose save data is rejected or can't be fetched. Nothing is sent while
    /// uploads are disabled.
    /// </summary>
    void DisableMatchmakingForUser(string playerId)
    {
        if(onlineClient.UploadsEnabled() == false)
        {
            return;
        }

        string thePlayerId = playerId;

        // The profile id goes through JsonEscape so that quotes or backslashes in it can't break
        // the hand-built JSON payload.
        string scriptData = "{\"gameVersion\":\"" + dataManager.currentVersion + "\", \"profileId\":\"" + JsonEscape(thePlayerId) + "\"}";
        
        BrainCloudWrapper.GetBC().GetScriptService().RunScript("DisableMatchmakingForUser", scriptData, (jsonResponse, cbObject) =>
        {
            OurLog.Log("Disabled matchmaking for user " + thePlayerId);
        }, (statusCode, reasonCode, statusMessage, cbObject) =>
        {
            string failedMessage = "DisableMatchmakingForUser failed statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
            OurLog.Log(failedMessage);
            // On failure only CheckExpired is consulted, with a retry for the same player id. Its
            // return value is ignored, and there is no caller callback to notify.
            onlineClient.CheckExpired(reasonCode, () => DisableMatchmakingForUser(thePlayerId));
        }, null);
    }

    void MatchmakingFailed(string text)
    {
        OurLog.Log(text);

        // MonoBehaviour.Invoke looks up SetupButton by name on this component and runs it two
        // seconds later.
        Invoke("SetupButton", 2);
    }


    /// <summary>
    /// Starts the search at iteration 0 with an empty list that gathers results across rounds.
    /// </summary>
    public void GetPVPOpponentIds(List<OnlineOpponent> opponentsToExclude, Action<List<OnlineOpponent>> onComplete, Action<string> onFailed)
    {
        GetPVPOpponentIds(0, opponentsToExclude, new List<OnlineOpponent>(), onComplete, onFailed);
    }

    /// <summary>
    /// Each round asks FindPlayers for up to C_MatchmakingNumResultsPerSearch players within
    /// pvpRangeDelta. It drops players already excluded or already found and appends the rest to
    /// foundOpponents. Another round runs when the iteration is below
    /// C_MatchmakingMaxSearchIterations and this round either added nobody or left the total below
    /// C_MatchmakingNumDesiredResults. Iterations run from 0 up to the maximum, so there are at
    /// most maximum+1 FindPlayers calls. The same found list passes through every round, and
    /// onComplete receives that list.
    /// </summary>
    void GetPVPOpponentIds(int iteration, List<OnlineOpponent> opponentsToExclude, List<OnlineOpponent> foundOpponents, Action<List<OnlineOpponent>> onComplete, Action<string> onFailed)
    {
        int deltaRange = onlineClient.GlobalPropertyInt("pvpRangeDelta");

        // Local copies that the network callbacks below capture.
        var existingOpponents = opponentsToExclude;
        var found = foundOpponents;
        var completeFunc = onComplete;
        var failedFunc = onFailed;
        int numDesiredResults = DataManager.IntConstants["C_MatchmakingNumDesiredResults"];
        int maxResults = DataManager.IntConstants["C_MatchmakingNumResultsPerSearch"];
        int maxIterations = DataManager.IntConstants["C_MatchmakingMaxSearchIterations"];

        int thisIteration = iteration;

        SeasonData season = onlineClient.CurrentSeason();

        // With no season (null, or a number of -1 or lower) or a shadow ban, the search fails at
        // once with a localised message and makes no network call.
        if(season == null || season.number <= -1 || AuthenticationManager.ShadowBanned == true)
        {
            if(failedFunc != null)
            {
                failedFunc(Localisation.LocString("ONLINE_NO_SEASON"));
            }

            return;
        }
        
        BrainCloudWrapper.GetBC().GetMatchMakingService().FindPlayers(deltaRange, maxResults, (jsonResponse, cbGlobalObject) =>
        {
            OurLog.Log("FindPlayers response: " + jsonResponse);
            JSONObject response = JsonIdleHelper.GetDataFromJSONResponse(jsonResponse);
            // A reply without usable data, without a matchesFound key or with a null list ends the
            // search with a failure. Earlier rounds' results are then not passed on.
            if(response == null)
            {
                if(failedFunc != null)
                {
                    failedFunc("Couldn't get data from FindPlayers response");
                }
                
                return;
            }
            if(response.keys.Contains("matchesFound") == false)
            {
                if(failedFunc != null)
                {
                    failedFunc("Couldn't get matchesFound list from FindPlayers data");
                }
                
                return;
            }

            JSONObject matches = response["matchesFound"];
            if(matches == null || matches.list == null)
            {
                if(failedFunc != null)
                {
                    failedFunc("Matches list was empty");
                }
                
                return;
            }

            List<OnlineOpponent> foundOnline = new List<OnlineOpponent>();

            // The duplicate check covers the caller's exclusion list and the opponents found in
            // earlier rounds.
            List<OnlineOpponent> opponentsList = new List<OnlineOpponent>();
            opponentsList.AddRange(existingOpponents);
            opponentsList.AddRange(found);

            for(int i = 0; i < matches.list.Count; ++i)
            {
                JSONObject match = matches.list[i];
                // match.keys and match.list are parallel, so each field's value is read at the
                // index of its key. Entries with no keys or no values are skipped.
                if(match.list == null || match.list.Count <= 0 || match.keys == null || match.keys.Count <= 0)
                {
                    continue;
                }
                
                int nameIndex = match.keys.IndexOf("playerName");
                int idIndex = match.keys.IndexOf("playerId");
                int ratingIndex = match.keys.IndexOf("playerRating");
                // Entries missing the name, id or rating are skipped.
                if(nameIndex <= -1 || idIndex <= -1 || ratingIndex <= -1)
                {
                    continue;
                }

                string playerId = JsonIdleHelper.SanitiseString(match.list[idIndex].ToString());

                //check for match
                bool duplicated = false;
                foreach(OnlineOpponent existingOpp in opponentsList)
                {
                    if(existingOpp.profileId == playerId)
                    {
                        duplicated = true;
                        break;
                    }
                }
                if(duplicated == true)
                {
                    continue;
                }
                
                OnlineOpponent result = new OnlineOpponent();
                result.playerName = JsonIdleHelper.SanitiseString(match.list[nameIndex].ToString());
                result.profileId = playerId;

                // int.TryParse leaves playerRating at 0 when the rating text doesn't parse.
                int.TryParse(JsonIdleHelper.SanitiseString(match.list[ratingIndex].ToString()), out result.playerRating);

                foundOnline.Add(result);
            }

            bool refresh = false;

            // Example with desired 5 and a maximum of 3 iterations. Round 0 finds 2, and since 2 <
            // 5 and 0 < 3 the search goes on. Round 1 finds nobody, and since 1 < 3 it goes on.
            // Round 2 finds 4, making 6, so it completes with 6. The result can therefore exceed
            // the desired count.
            if(foundOnline.Count <= 0)
            {
                if(thisIteration >= maxIterations) //no opponents
                {
                    // Nothing was found in any round, so the search fails. Otherwise the opponents
                    // from earlier rounds are returned.
                    if(found.Count <= 0)
                    {
                        if(failedFunc != null)
                        {
                            failedFunc("Couldn't find any suitable opponents...");
                        }
                    }
                    else
                    {
                        if(completeFunc != null)
                        {
                            completeFunc(found);
                        }
                    }
                    
                    return;
                }
                else
                {
                    refresh = true;
                }
            }
            else
            {
                found.AddRange(foundOnline);
                // If the last allowed iteration still leaves fewer than the desired count, the
                // search completes with what it has.
                if(found.Count < numDesiredResults)
                {
                    if(thisIteration < maxIterations)
                    {
                        refresh = true;
                    }
                }
            }

            if(refresh == true)
            {
                // The prefix increment passes iteration+1. The exclusion list and the shared found
                // list carry over unchanged.
                GetPVPOpponentIds(++thisIteration, existingOpponents, found, completeFunc, failedFunc);
            }
            else
            {
                if(completeFunc != null)
                {
                    completeFunc(found);
                }
            }

        }, (statusCode, reasonCode, statusMessage, cbObject) =>
        {
            string failedMessage = "BeginMatchmaking failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
            OurLog.Log(failedMessage);

            string message = "Couldn't find opponents";
            // The retry repeats this same round with the same iteration and the same accumulated
            // list.
            if(onlineClient.CheckExpired(reasonCode, () => GetPVPOpponentIds(iteration, existingOpponents, found, completeFunc, failedFunc), () =>
                                         {
                                             if(failedFunc != null)
                                             {
                                                 failedFunc(message);
                                             }
                                         }) == false)
            {
                if(failedFunc != null)
                {
                    failedFunc(message);
                }
            }
        }, null);
    }

    /// <summary>
    /// Starts FillOpponentData for every candidate at once and counts the replies. When the count
    /// reaches the input size, it passes on only the opponents marked completeData, or fails if
    /// none are. An empty input starts no requests, so neither callback is called.
    /// </summary>
    public void FillOpponentsData(int currentRank, List<OnlineOpponent> incompleteData, Action<List<OnlineOpponent>> onComplete, Action<string> onFailed)
    {
        var completeFunc = onComplete;
        var failedFunc = onFailed;

        var dataToFillIn = incompleteData; 
        var filledData = new List<OnlineOpponent>();

        for(int i = 0; i < dataToFillIn.Count; ++i)
        {
            FillOpponentData(currentRank, dataToFillIn[i], (opponent) =>
            {
                filledData.Add(opponent);

                // Replies arrive in completion order, so filledData and the returned list follow
                // that order, not the input order.
                if(filledData.Count == dataToFillIn.Count)
                {
                    //see if any have data
                    List<OnlineOpponent> completeData = new List<OnlineOpponent>();
                    foreach(var op in filledData)
                    {
                        if(op.completeData == true)
                        {
                            completeData.Add(op);
                        }
                    }

                    if(completeData.Count > 0)
                    {
                        if(completeFunc != null)
                        {
                            completeFunc(completeData);
                        }
                    }
                    else
                    {
                        if(failedFunc != null)
                        {
                            failedFunc("Couldn't find opponents");
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Fetches the opponent's arena rank and save data in parallel. The gotRank and gotData flags
    /// make onComplete fire once, after both replies, whichever comes last. A rank error still
    /// counts as a rank, with rank 0 and the pvpPointsMid score. If the save data fails or
    /// ProcessOpponentData rejects it, the opponent is dropped from matchmaking and returned at
    /// once with completeData false. A rank reply that arrives later then finds gotData false and
    /// calls nothing.
    /// </summary>
    void FillOpponentData(int currentRank, OnlineOpponent incompleteData, Action<OnlineOpponent> onComplete)
    {
        var opponent = incompleteData;
        // Reset so the opponent counts as incomplete unless ProcessOpponentData marks it complete.
        opponent.completeData = false;
        
        string profileId = opponent.profileId;
        int ourRank = currentRank;
        
        bool gotRank = false;
        bool gotData = false;

        var completeFunc = onComplete;

        leaderboard.OtherPlayerRank(profileId, onlineClient.CurrentSeason().number, Leaderboard.LeaderboardType.Arena, (rank, size) =>
                                    {
                                        gotRank = true;

                                        opponent.playerRank = rank;
                                        // The score gain compares our rank with theirs on the
                                        // board of this size, using CalculateScoreGain.
                                        opponent.scoreGain = CalculateScoreGain(ourRank, rank, size);

                                        if(gotData == true && completeFunc != null)
                                        {
                                            // The flags are reset before the callback so that no
                                            // later reply can fire it again.
                                            gotRank = false;
                                            gotData = false;
                                            completeFunc(opponent);
                                        }
                                    }, (string errorMessage) =>
                                    {
                                        gotRank = true;

                                        opponent.playerRank = 0;
                                        opponent.scoreGain = onlineClient.GlobalPropertyInt("pvpPointsMid");

                                        if(gotData == true && completeFunc != null)
                                        {
                                            gotRank = false;
                                            gotData = false;
                                            completeFunc(opponent);
                                        }
                                    });
        
        saveManager.GetArenaPlayerData(profileId, saveManager.GetSegmentNamesForOpponents(), (PlayerSaveData playerSaveData) =>
        {
            // A false result means the save belongs to an older game version or season.
            if(ProcessOpponentData(profileId, opponent, playerSaveData) == false)
            {
                gotData = false;
                gotRank = false;

                DisableMatchmakingForUser(profileId);

                if(completeFunc != null)
                {
                    completeFunc(opponent);
                }
                
                return;
            }

            gotData = true;

            if(gotRank == true && completeFunc != null)
            {
                gotRank = false;
                gotData = false;

                completeFunc(opponent);
            }

        }, (int error) => {
            gotData = false;
            gotRank = false;

            DisableMatchmakingForUser(profileId);

            if(completeFunc != null)
            {
                completeFunc(opponent);
            }
        });
    }

    /// <summary>
    /// Returns false, storing nothing, when the save comes from an older game version or an older
    /// online season. Otherwise it stores the save, fills in an empty name, and appends the id,
    /// evolution, level and rarity of each chosen online hero to parallel lists. Ids with no hero
    /// data are skipped. completeData becomes true only when at least one hero was added, so a true
    /// result with no heroes still leaves the opponent incomplete.
    /// </summary>
    private bool ProcessOpponentData(string profileId, OnlineOpponent opponent, PlayerSaveData newData)
    {       
        if(newData.gameVersion < dataManager.currentVersion)
        {
            return false;
        }

        SeasonData season = onlineClient.CurrentSeason();
        
        if(PlayerData.GetOnlineSeason(newData) < season.number)
        {
            return false;
        }
        
        opponent.playerSaveData = newData;

        if(opponent.playerName == string.Empty)
        {
            opponent.playerName = PlayerData.GetPlayerName(newData);
        }
        List<string> allHeroIds = PlayerData.GetHeroIds(newData);
        List<MelneroPlayerHeroData> allHeroData = PlayerData.GetHeroesData(newData);

        List<string> heroIds = PlayerData.GetOnlineHeroes(newData);

        // allHeroIds and allHeroData are parallel, so the index of the id selects its hero data.
        foreach(var heroId in heroIds)
        {
            int index = allHeroIds.IndexOf(heroId);
            
            if(index <= -1)
            {
                continue;
            }
            
            MelneroPlayerHeroData heroData = allHeroData[index];
            if(heroData == null)
            {
                continue;
            }

            opponent.playerHeroIds.Add(heroData.id);
            opponent.playerHeroEvolutions.Add((int)heroData.evolution);
            opponent.playerHeroLevels.Add((int)heroData.level);
            opponent.playerHeroRarities.Add(heroData.rarity);
        }

        if(opponent.playerHeroIds.Count > 0)
        {
            // The localised fallback name is applied only to opponents that have heroes.
            if(opponent.playerName == string.Empty)
            {
                opponent.playerName = Localisation.LocString("PLAYER");
            }

            opponent.completeData = true;
        }

        return true;
    }

    /// <summary>
    /// Returns a copy of the list when it holds no more than C_MatchmakingNumDesiredResults
    /// entries. Otherwise it draws indices from RandomHelper.Range(0, list.Count - 1) and rejects
    /// repeats until it has that many distinct entries. With desired 5, a list of 3 comes back
    /// whole and a list of 8 yields 5 random picks.
    /// </summary>
    public List<OnlineOpponent> FilterOpponentsList(List<OnlineOpponent> list)
    {
        int numDesired = DataManager.IntConstants["C_MatchmakingNumDesiredResults"];
        if(numDesired > list.Count)
        {
            numDesired = list.Count;
        }
        
        List<OnlineOpponent> filteredList = new List<OnlineOpponent>();

        if(numDesired == list.Count)
        {
            filteredList.AddRange(list);
        }
        else
        {
            while(filteredList.Count < numDesired)
            {
                int randomIndex = RandomHelper.Range(0, list.Count - 1);
                var potential = list[randomIndex];
                if(filteredList.Contains(potential) == true)
                {
                    continue;
                }
                
                filteredList.Add(potential);
            }
        }

        return filteredList;
    }

    /// <summary>
    /// The attacker is our Online-mode save. The defender is the save that ProcessOpponentData
    /// stored on the opponent, so an opponent that was never filled fails with 4041 in
    /// CommenceBattle.
    /// </summary>
    public void GetPlayerDataAndCommenceBattle(OnlineOpponent opponent, Action<OnlineManager.BattleResult, PlayerSaveData, PlayerSaveData> onComplete, Action<int> onFailed)
    {
        var completeFunc = onComplete;
        var failedFunc = onFailed;
        var theOpponent = opponent;
        
        PlayerSaveData attackerData = playerData.GetSaveData(PlayerData.DataMode.Online);
        PlayerSaveData defenderData = opponent.playerSaveData;

        CommenceBattle(theOpponent, attackerData, defenderData, completeFunc, failedFunc);
    }

    /// <summary>
    /// Fails with 4040 or 4041 before anything is recorded if either save is null. Otherwise a
    /// fresh guid names the battle, timeManager.RecordPVPBattle supplies the BattleResult, and this
    /// method adds ids, names and hero summaries. The result is then stored as lastBattle and
    /// handed to onComplete. No network call happens here.
    /// </summary>
    public void CommenceBattle(OnlineOpponent opponent, PlayerSaveData attackerData, PlayerSaveData defenderData, Action<OnlineManager.BattleResult, PlayerSaveData, PlayerSaveData> onComplete, Action<int> onFailed)
    {
        if(attackerData == null)
        {
            if(onFailed != null)
            {
                onFailed(4040); //command battle no attacker
            }

            return;
        }

        if(defenderData == null)
        {
            if(onFailed != null)
            {
                onFailed(4041); //command battle no defender
            }
            
            return;
        }

        // GetPVPSnapshot later seeds the replay from this same guid, tying the shown battle to
        // this result.
        string guid = System.Guid.NewGuid().ToString();
        
        OnlineManager.BattleResult result = timeManager.RecordPVPBattle(guid, attackerData, defenderData);
        
        result.guid = guid;
        // In this path the attacker is always the local online profile.
        result.attackerId = onlineClient.GetOnlineProfileId();
        result.defenderId = opponent.profileId;

        result.attackerName = PlayerData.GetPlayerName(attackerData);
        result.defenderName = PlayerData.GetPlayerName(defenderData);

        // Hero summaries are JSON text that MarkBattleAsViewed inserts unquoted into its payload.
        result.attackerHeroes = leaderboard.LeaderboardDataFromSave(attackerData, null);
        result.defenderHeroes = leaderboard.LeaderboardDataFromSave(defenderData, null);

        lastBattle = result;
        
        if(onComplete != null)
        {
            onComplete(result, attackerData, defenderData);
        }
    }

    /// <summary>
    /// Loads both sides' saves and items and builds a snapshot carrying the stored winner and
    /// events. It then switches player data to Attacker or Defender mode, keeping the previous mode
    /// to pass to onlineClient.ShowBattle. As attacker it first opens a one-way match and shows the
    /// battle only once the reply holds a playbackStreamId. As defender it shows the battle at once
    /// and deletes the stored record.
    /// </summary>
    public void ShowBattle(OnlineOpponent opponent, OnlineManager.BattleResult result, bool weAreAttacker, PlayerSaveData attackerData, PlayerSaveData defenderData, Action<string> onFailed)
    {
        var theOpponent = opponent;
        var theResult = result;
        var isAttacker = weAreAttacker;
        var theAttackerData = attackerData;
        var theDefenderData = defenderData;

        string battleGuid = result.guid;
        
        // The snapshot reads the saves loaded here, so this must run before GetPVPSnapshot.
        this.SetPlayerDataFromPlayerSaveData(theAttackerData, theDefenderData);

        Snapshot snapshot = this.GetPVPSnapshot(battleGuid, weAreAttacker);
        snapshot.winner = result.winner;
        snapshot.events = result.events;

        // Captured before the mode switch below and handed to onlineClient.ShowBattle.
        PlayerData.DataMode currentMode = playerData.GetDataMode();

        if(snapshot.weAreAttacker == true)
        {
            playerData.SetDataModeAndReload(PlayerData.DataMode.Attacker);
        }
        else
        {
            playerData.SetDataModeAndReload(PlayerData.DataMode.Defender);
        }

        currentOpponent = null;

        if(weAreAttacker == true)
        {
            var failedFunc = onFailed;

            //let's sync the match
            int range = DataManager.IntConstants["C_MatchmakingRangeDelta"];

            // The defender id comes from lastBattle, not from the result argument, so
            // CommenceBattle must have run for this battle first.
            BrainCloudWrapper.GetBC().GetOneWayMatchService().StartMatch(lastBattle.defenderId, range,
                                                                         (startResponse, startObject) =>
                                                                         {

                OurLog.Log("GetOneWayMatchService StartMatch response: " + startResponse);

                JSONObject response = JsonIdleHelper.GetDataFromJSONResponse(startResponse);
                Dictionary<string, string> dict = JsonIdleHelper.DictionaryFromJSON(response);
                if(dict.ContainsKey("playbackStreamId") == false)
                {
                    if(failedFunc != null)
                    {
                        failedFunc("Couldn't get playback stream ID to complete match");
                    }
                    
                    return;
                }

                // Kept for CompleteMatch in MarkBattleAsViewed.
                lastStreamId = JsonIdleHelper.SanitiseStringExtents(dict["playbackStreamId"]);
                
                currentOpponent = theOpponent;
                onlineClient.ShowBattle(snapshot, currentMode);
                
                
            }, (statusCode, reasonCode, statusMessage, startFailedObject) =>
            {
                string text = statusMessage;
                // The retry reruns the whole method, including reloading both sides and switching
                // the data mode again.
                if(onlineClient.CheckExpired(reasonCode, () => ShowBattle(theOpponent, theResult, isAttacker, theAttackerData, theDefenderData, failedFunc), () =>
                                             {
                                                 if(failedFunc != null)
                                                 {
                                                     failedFunc(text);
                                                 }
                                             }) == false)
                {
                    if(failedFunc != null)
                    {
                        failedFunc(text);
                    }
                }
                
            }, null);
        }
        else
        {
            currentOpponent = theOpponent;
            onlineClient.ShowBattle(snapshot, currentMode);
            // A defended battle's record is removed once it is shown.
            DeleteHistoricalBattleRecord(result);
        }
    }

    /// <summary>
    /// Uploads lastBattle to the CompletedBattle server script and, without waiting for it,
    /// completes the one-way match with lastStreamId. With no lastBattle, or with uploads disabled,
    /// it just calls onComplete. On script success it records the battle time, counts a won PvP
    /// mission when the attacker won, and increments the PvP event counter.
    /// </summary>
    public void MarkBattleAsViewed(Action onComplete, Action<string> onFailed)
    {
        if(lastBattle == null)
        {
            if(onComplete != null)
            {
                onComplete();
            }

            return;
        }
        
        var completeFunc = onComplete;
        var failedFunc = onFailed;
        
        if(onlineClient.UploadsEnabled() == false)
        {
            if(completeFunc != null)
            {
                completeFunc();
            }

            return;
        }

        var battle = lastBattle;

        string damageRange = battle.attackerDamage.range.ToString();
        string damageNumber = battle.attackerDamage.number.ToString();
        string damageRangeOther = battle.defenderDamage.range.ToString();
        string damageNumberOther = battle.defenderDamage.number.ToString();

        string winner = string.Empty;
        // Encoded as "draw", "true" when the attacker won, or "false" otherwise.
        // GotHistoricalBattles reads these same strings back relative to the record's type.
        if(battle.winner == OnlineManager.BattleWinner.Draw)
        {
            winner = "draw";
        }
        else if(battle.winner == OnlineManager.BattleWinner.Attacker)
        {
            winner = "true";
        }
        else
        {
            winner = "false";
        }

        // Events ["a","b"] become {"event0": "a","event1": "b"}, and an empty list stays {}.
        string events = "{}";
        if(battle.events.Count > 0)
        {
            events = "{";
            for(int e = 0; e < battle.events.Count; ++e)
            {
                string sampleEvent = battle.events[e];
                events = events + "\"event" + e + "\": \"" + JsonEscape(sampleEvent) + "\"";

                if(e < battle.events.Count - 1)
                {
                    events = events + ",";
                }
            }
            events = events + "}";
        }

        string leaderboardName = leaderboard.LeaderboardId(Leaderboard.LeaderboardType.Arena);

        // Despite its name, this holds the current unbiased time as text.
        string duration = TimeManager.DateTimeToString(UnbiasedTime.Instance.Now());

        // Hero summaries are inserted raw, so they must already be valid JSON. The names and ids
        // are escaped, while the numbers and the winner are inserted as they are.
        string scriptData = "{\"gameVersion\":\"" + dataManager.currentVersion + "\", \"battleGuid\":\"" + JsonEscape(battle.guid) + "\",\"season\":\"" + onlineClient.CurrentSeason().number + "\",\"time\":\"" + JsonEscape(duration) + "\",\"leaderboardName\":\"" + JsonEscape(leaderboardName) + "\",\"attackerId\":\"" + JsonEscape(battle.attackerId) + "\",\"defenderId\":\"" + JsonEscape(battle.defenderId) + "\",\"attackerName\":\"" + JsonEscape(battle.attackerName) + "\",\"defenderName\":\"" + JsonEscape(battle.defenderName) + "\",\"winner\":\"" + winner + "\",\"damageRange\":\"" + damageRange + "\",\"damageNumber\":\"" + damageNumber + "\",\"otherDamageRange\":\"" + damageRangeOther + "\",\"otherDamageNumber\":\"" + damageNumberOther + "\",\"attackerHeroes\":" + battle.attackerHeroes + ",\"defenderHeroes\":" + battle.defenderHeroes + "}";
        
        OurLog.Log(scriptData);

        // Cached messages are flushed before the script call and again in both of its handlers.
        SaveManager.FlushCachedBrainCloudMessages();
        
        OurLog.Log("Data length: " + scriptData.Length);

        BrainCloudWrapper.GetBC().GetScriptService().RunScript("CompletedBattle", scriptData, (jsonResponse, cbGlobalObject) =>
        {
            OurLog.Log("CompletedBattle success: " + jsonResponse);
            
            SaveManager.FlushCachedBrainCloudMessages();

            if(winner == "true")
            {
                UpdateSteamLeaderboardPostBattle(jsonResponse);
            }

            playerData.AddLastBattle(UnbiasedTime.Instance.Now());
            
            if(winner == "true")
            {
                playerData.AddPVPMissionWon();
            }

            if(dataManager.events != null)
            {
                dataManager.events.IncrementEvents("PvP");
            }
            
            if(completeFunc != null)
            {
                completeFunc();
            }
        }, (statusCode, reasonCode, statusMessage, cbObject) =>
        {
            string failedMessage = "CompletedBattle failed statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
            OurLog.Log(failedMessage);
            SaveManager.FlushCachedBrainCloudMessages();
            
            // The retry rebuilds the payload from lastBattle and reruns the whole method.
            if(onlineClient.CheckExpired(reasonCode, () => MarkBattleAsViewed(completeFunc, failedFunc), () => 
                                         {
                                             if(failedFunc != null)
                                             {
                                                 failedFunc(failedMessage);
                                             }
                                         }) == false)
            {
                if(failedFunc != null)
                {
                    failedFunc(failedMessage);
                }
            }
            
        }, null);
        
        // Sent alongside the script call rather than after it. lastStreamId is cleared whatever
        // the outcome.
        BrainCloudWrapper.GetBC().GetOneWayMatchService().CompleteMatch(lastStreamId,
                                                                        (completeResponse, completeObject) =>
        {
            
            ClearLastStreamId();
            
        }, (statusCode, reasonCode, statusMessage, completeFailedObject) =>
        {
            string failedMessage = "CompleteMatch failed statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
            OurLog.Log(failedMessage);
            
            ClearLastStreamId();
            
        }, null);
    }

    void UpdateSteamLeaderboardPostBattle(string jsonResponse)
    {
    }

    public static string JsonEscape(string value)
    {
        if(value == null)
        {
            return string.Empty;
        }

        var sb = new System.Text.StringBuilder(value.Length);
        foreach(char c in value)
        {
            switch(c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                default:
                    if(c < ' ')
                    {
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        return sb.ToString();
    }
    
    void ClearLastStreamId()
    {
        lastStreamId = string.Empty;
    }

    /// <summary>
    /// Either side is skipped if its save is null.
    /// </summary>
    public void SetPlayerDataFromPlayerSaveData(PlayerSaveData attackerData, PlayerSaveData defenderData)
    {
        SetAttackerData(attackerData);
        SetDefenderData(defenderData);
    }
    public void SetPlayerDataFromStrings(string attackerData, string defenderData)
    {
        SetAttackerDataFromString(attackerData);
        SetDefenderDataFromString(defenderData);
    }

    /// <summary>
    /// The old attacker items are destroyed first. An empty string stops there and leaves
    /// playerData's attacker save unchanged.
    /// </summary>
    public void SetAttackerDataFromString(string attackerData)
    {
        ClearItems(attackerItems);
        if(attackerData != string.Empty)
        {
            PlayerSaveData data = playerData.SaveDataFromString(attackerData);
            SetAttackerData(data);
        }       
    }

    /// <summary>
    /// Same as the attacker version, applied to the defender side.
    /// </summary>
    public void SetDefenderDataFromString(string defenderData)
    {
        ClearItems(defenderItems);
        if(defenderData != string.Empty)
        {
            PlayerSaveData data = playerData.SaveDataFromString(defenderData);
            SetDefenderData(data);
        }
    }

    /// <summary>
    /// A null save is ignored. The item list is replaced without destroying the previous items; the
    /// FromString variants do that first.
    /// </summary>
    public void SetAttackerData(PlayerSaveData attackerData)
    {
        if(attackerData == null)
        {
            return;
        }
        
        playerData.SetAttackerData(attackerData);
        this.attackerItems = itemsManager.LoadItemsFromStubs(PlayerData.GetUsedItemStubs(attackerData));
    }

    public void SetDefenderData(PlayerSaveData defenderData)
    {
        if(defenderData == null)
        {
            return;
        }
        
        playerData.SetDefenderData(defenderData);
        this.defenderItems = itemsManager.LoadItemsFromStubs(PlayerData.GetUsedItemStubs(defenderData));
    }

    /// <summary>
    /// Builds a PVP snapshot from the saves currently loaded as Attacker and Defender, so those
    /// must be set first. Heroes come from the attacker's online heroes and enemies from the
    /// defender's, each kept only when timeManager returns a valid hero snapshot. The seed is
    /// derived from the battle guid, so a battle replays from the same seed.
    /// </summary>
    public Snapshot GetPVPSnapshot(string battleGuid, bool weAreAttacker)
    {
        Snapshot newSnapshot = TimeManager.BlankSnapshot();

        newSnapshot.valid = true;

        newSnapshot.tutorial = false;
        newSnapshot.missionTimeSeconds = DataManager.FloatConstants["C_PVPBattleLengthSeconds"];
        newSnapshot.transitioning = false;
        newSnapshot.damageDealt = (IdleNumber)0.0f;
        newSnapshot.healingDealt = (IdleNumber)0.0f;
        newSnapshot.enemiesKilled = 0;
        newSnapshot.knockdowns = 0;
        newSnapshot.mode = MissionsManager.Modes.PVP;

        newSnapshot.seed = timeManager.GetSnapshotSeedFromGUID(battleGuid);

        PlayerSaveData attackerData = playerData.GetSaveData(PlayerData.DataMode.Attacker);
        List <string> attackerHeroIds = PlayerData.GetOnlineHeroes(attackerData);
        newSnapshot.heroes = new List<SnapshotCharacter>();
        foreach(var attackerHeroId in attackerHeroIds)
        {
            SnapshotCharacter heroData = timeManager.HeroSnapshot(attackerHeroId);
            if(heroData.valid == true)
            {
                newSnapshot.heroes.Add(heroData);
            }
        }

        PlayerSaveData defenderData = playerData.GetSaveData(PlayerData.DataMode.Defender);
        List<string> defenderHeroIds = PlayerData.GetOnlineHeroes(defenderData);
        newSnapshot.enemies = new List<SnapshotCharacter>();
        foreach(var defenderHeroId in defenderHeroIds)
        {
            SnapshotCharacter enemyData = timeManager.HeroSnapshot(defenderHeroId);
            if(enemyData.valid == true)
            {
                newSnapshot.enemies.Add(enemyData);
            }
        }

        // ShowBattle reads this flag to choose Attacker or Defender data mode.
        newSnapshot.weAreAttacker = weAreAttacker;
        
        return newSnapshot;
    }

    /// <summary>
    /// Nulls playerData's attacker and defender saves and destroys both item lists.
    /// </summary>
    public void ClearPlayerData()
    {
        OurLog.Log("ClearPlayerData");
        
        playerData.attackerData = null;
        playerData.defenderData = null;

        ClearItems(attackerItems);
        ClearItems(defenderItems);
    }

    void ClearItems(List<Item> items)
    {
        itemsManager.DestroyItemObjectsList(items);
    }

    /// <summary>
    /// Returns the field itself, so callers see later replacements only if they call again.
    /// </summary>
    public List<Item> AttackerItems()
    {
        return attackerItems;
    }

    public List<Item> DefenderItems()
    {
        return defenderItems;
    }

    /// <summary>
    /// Does nothing when not authenticated. Otherwise it asks the GetCompletedBattle script for our
    /// battle records, finds the entity list under DataRootElement/DataResponseKey/DataRootElement
    /// and passes it to GotHistoricalBattles. A missing or empty list changes nothing.
    /// </summary>
    public void CheckForHistoricalBattle()
    {
        OurLog.Log("CheckForHistoricalBattle");
        
        if(onlineClient.Authenticated() == false)
        {
            return;
        }

        string scriptData = "{\"gameVersion\":\"" + dataManager.currentVersion + "\", \"profileId\":\"" + JsonEscape(onlineClient.GetOnlineProfileId()) + "\"}";

        BrainCloudWrapper.GetBC().GetScriptService().RunScript("GetCompletedBattle", scriptData, (jsonResponse, cbGlobalObject) =>
        {
            OurLog.Log("MatchMaking CheckForHistoricalBattle success response: " + jsonResponse);

            var data = JsonIdleHelper.ObjectAtPath(new JSONObject(jsonResponse), SaveManager.DataRootElement + "/" + SaveManager.DataResponseKey + "/" + SaveManager.DataRootElement);
            if(data == null)
            {
                return;
            }

            var entities = JsonIdleHelper.GetEntityListFromJSONResponse(data, "entityList");
            if(entities == null || entities.Count <= 0)
            {
                return;
            }

            GotHistoricalBattles(entities);
        }, (int statusCode, int reasonCode, string statusMessage, object cbObject) =>
        {
            string failedMessage = "CheckForHistoricalBattle failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
            OurLog.Log(failedMessage);

            onlineClient.CheckExpired(reasonCode, () => this.CheckForHistoricalBattle());
        }, null);
    }
    
    /// <summary>
    /// Records whose season is missing or differs from the current one are deleted on the server
    /// and skipped. With no current season the comparison value is -1, so every record without
    /// season -1 is deleted. Records with no battleGuid, or with a guid already held, are skipped.
    /// Type "attack" marks a battle we attacked in; anything else counts as defending.
    /// </summary>
    private void GotHistoricalBattles(List<JSONObject> entityList)
    {
        List<OnlineManager.BattleResult> newBattles = new List<OnlineManager.BattleResult>();

        int currentSeason = -1;
        SeasonData season = onlineClient.CurrentSeason();
        
        if(season != null)
        {
            currentSeason = season.number;
        }

        foreach(var entity in entityList)
        {
            var data = JsonIdleHelper.ObjectAtPath(entity, "data");

            bool deleteEntity = true;
            if(data.keys.Contains("season") == true)
            {
                int dataSeason = JsonIdleHelper.IntFromObject(data["season"]);
                if(dataSeason == currentSeason)
                {
                    deleteEntity = false;
                }
            }

            if(deleteEntity == true)
            {
                DoDeleteHistoricalBattleRecord(new JSONHolder(entity), null, null);
                continue;
            }
            
            string guid = string.Empty;
            if(data.keys.Contains("battleGuid") == true)
            {
                guid = JsonIdleHelper.StringFromObject(data["battleGuid"]);
            }

            if(guid == string.Empty)
            {
                continue;
            }

            bool exists = false;

            foreach(var existingResult in historicalBattles)
            {
                if(guid == existingResult.guid)
                {
                    exists = true;
                    break;
                }
            }

            if(exists == true)
            {
                continue;
            }
            
            OnlineManager.BattleResult result = new OnlineManager.BattleResult();
            result.guid = guid;

            string type = string.Empty;
            if(data.keys.Contains("type") == true)
            {
                type = JsonIdleHelper.StringFromObject(data["type"]);
            }

            if(type == "attack")
            {
                result.mode = OnlineManager.BattleMode.Attacker;
            }
            else
            {
                result.mode = OnlineManager.BattleMode.Defender;
            }

            string winner = JsonIdleHelper.StringFromObject(data["winner"]);            
            // "true" means the record's owner won: attack with "true" gives Attacker, and defend
            // with "true" gives Defender. Any other non-draw value gives the opposite side.
            if(winner == "draw")
            {
                result.winner = OnlineManager.BattleWinner.Draw;
            }
            else if(winner == "true")
            {
                if(result.mode == OnlineManager.BattleMode.Attacker)
                {
                    result.winner = OnlineManager.BattleWinner.Attacker;
                }
                else
                {
                    result.winner = OnlineManager.BattleWinner.Defender;
                }
            }
            else
            {
                if(result.mode == OnlineManager.BattleMode.Attacker)
                {
                    result.winner = OnlineManager.BattleWinner.Defender;
                }
                else
                {
                    result.winner = OnlineManager.BattleWinner.Attacker;
                }
            }

            result.attackerId = JsonIdleHelper.StringFromObject(data["attackerId"]);
            result.defenderId = JsonIdleHelper.StringFromObject(data["defenderId"]);

            result.attackerName = JsonIdleHelper.StringFromObject(data["attackerName"]);
            result.defenderName = JsonIdleHelper.StringFromObject(data["defenderName"]);

            if(data.keys.Contains("attackerHeroes") == true)
            {
                result.attackerHeroes = JsonIdleHelper.StringFromObject(data["attackerHeroes"]);
            }

            if(data.keys.Contains("defenderHeroes") == true)
            {
                result.defenderHeroes = JsonIdleHelper.StringFromObject(data["defenderHeroes"]);
            }

            result.attackerDamage.range = JsonIdleHelper.IntFromObject(data["damageRange"]);
            result.attackerDamage.number = JsonIdleHelper.DoubleFromObject(data["damageNumber"]);

            result.defenderDamage.range = JsonIdleHelper.IntFromObject(data["otherDamageRange"]);
            result.defenderDamage.number = JsonIdleHelper.DoubleFromObject(data["otherDamageNumber"]);

            if(data.keys.Contains("time") == true)
            {
                string timeStr = JsonIdleHelper.StringFromObject(data["time"]);

                result.time = TimeManager.ParseDateTime(timeStr);
            }
            else
            {
                // Without a stored time, the record is dated to the moment it was loaded.
                result.time = UnbiasedTime.Instance.Now();
            }

            // Always 0 here, so GetHistoricalBattle reports a rating of 0.
            result.attackerRank = 0;

            // The raw entity is kept so that DeleteHistoricalBattleRecord can read its id and
            // version later.
            result.entityData.SetData(entity);
            // Historical battles carry no events into their replay.
            result.events.Clear();

            newBattles.Add(result);

        }

        // The new battles are appended only after the loop, so the guid check compares against
        // earlier loads only.
        historicalBattles.AddRange(newBattles);
    }

    public int HistoricalBattlesCount()
    {
        return historicalBattles.Count;
    }

    /// <summary>
    /// Builds an opponent view of a stored battle, or returns null for an index outside 0..Count-1.
    /// profileId is set from attackerId in both modes. The hero lists come from the other side's
    /// hero JSON.
    /// </summary>
    public OnlineOpponent GetHistoricalBattle(int index)
    {
        if(index <= -1 || index >= historicalBattles.Count)
        {
            return null;
        }
        
        OnlineOpponent foundOpponent = new OnlineOpponent();

        OnlineManager.BattleResult result = historicalBattles[index];

        foundOpponent.profileId = result.attackerId;
        foundOpponent.result = result;
        foundOpponent.playerRating = result.attackerRank;

        JSONObject heroJSON = null;

        if(result.mode == OnlineManager.BattleMode.Attacker) //reversed for defender as this is the opponent's heroes
        {
            heroJSON = new JSONObject(result.defenderHeroes);
        }
        else if(result.mode == OnlineManager.BattleMode.Defender)
        {
            heroJSON = new JSONObject(result.attackerHeroes);
        }

        HeroesListData heroes = new HeroesListData();
        heroes.FromJSON(heroJSON, dataManager.heroes);

        // heroes.data, evolution, levels and rarity are parallel by index, and null hero entries
        // are skipped.
        for(int i = 0; i < heroes.data.Count; ++i)
        {
            HeroData data = heroes.data[i];

            if(data == null)
            {
                continue;
            }
            
            foundOpponent.playerHeroIds.Add(data.id);
            foundOpponent.playerHeroEvolutions.Add(heroes.evolution[i]);
            foundOpponent.playerHeroLevels.Add(heroes.levels[i]);
            foundOpponent.playerHeroRarities.Add(heroes.rarity[i]);
        }
        return foundOpponent;
    }

    /// <summary>
    /// Removes the battle from the local list first, then deletes its server entity if it has one.
    /// The outcome is only logged.
    /// </summary>
    public void DeleteHistoricalBattleRecord(OnlineManager.BattleResult result)
    {
        var theResult = result;

        historicalBattles.Remove(theResult);

        if(theResult.entityData != null)
        {
            DoDeleteHistoricalBattleRecord(theResult.entityData, () => OurLog.LogWarning("DeleteHistoricalBattleRecord removes record for result with guid " + theResult.guid), (errorMessage) =>
                                           OurLog.LogWarning("DeleteHistoricalBattleRecord couldn't remove record for result with guid " + theResult.guid));
        }

    }

    /// <summary>
    /// Reads entityId and version from the stored entity and deletes that version. int.Parse throws
    /// if the version text isn't an integer. With uploads disabled it reports success without
    /// deleting anything.
    /// </summary>
    void DoDeleteHistoricalBattleRecord(JSONHolder dataHolder, Action onComplete, Action<string> onFailed)
    {
        JSONObject data = dataHolder.GetData();

        string entityId = JsonIdleHelper.SanitiseString(data["entityId"].ToString());
        int version = int.Parse(data["version"].ToString());

        var completeFunc = onComplete;
        var failedFunc = onFailed;

        var theData = dataHolder;

        OurLog.Log("Deleting " + entityId);
        if(onlineClient.UploadsEnabled() == false)
        {
            if(completeFunc != null)
            {
                completeFunc();
            }
            
            return;
        }
        
        BrainCloudWrapper.GetBC().GetEntityService().DeleteEntity(entityId, version, (jsonResponse, cbObject) =>
        {
            OurLog.Log("DeleteHistoricalBattleRecord response: " + jsonResponse);
            
            if(completeFunc != null)
            {
                completeFunc();
            }
            
        }, (statusCode, reasonCode, statusMessage, cbObject) =>
        {
            string errorMessage = "DeleteEntity failed for entity: " + entityId + " version: " + version + " statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
            OurLog.Log(errorMessage);
            
            if(onlineClient.CheckExpired(reasonCode, () => DoDeleteHistoricalBattleRecord(theData, completeFunc, failedFunc), () =>
                                         {
                                             if(failedFunc != null)
                                             {
                                                 failedFunc(errorMessage);
                                             }
                                         }) == false)
            {
                if(failedFunc != null)
                {
                    failedFunc(errorMessage);
                }
            }
        }, null);
    }

    /// <summary>
    /// Rank 1 is the top of the board. The defender's rank is clamped to within range/2 of ours,
    /// and the score moves from mid toward min or max in proportion to the gap. Example with min
    /// 10, mid 20, max 30, range 100, our rank 50, board 200: defender 80 gives 20-0.3*10=17,
    /// defender 20 gives 23, and defender 150 is clamped to 100, giving 15. The result is floored.
    /// </summary>
    int CalculateScoreGain(int attackerRank, int defenderRank, int leaderboardSize)
    {
        float min = onlineClient.GlobalPropertyInt("pvpPointsMin");
        float max = onlineClient.GlobalPropertyInt("pvpPointsMax");
        float mid = onlineClient.GlobalPropertyInt("pvpPointsMid");

        int range = onlineClient.GlobalPropertyInt("pvpRangeDelta");

        // Lets maxIndex reach one place past the last rank.
        leaderboardSize = leaderboardSize + 1;

        int minIndex = attackerRank - (range / 2);
        int maxIndex = attackerRank + (range / 2);

        if(minIndex < 1)
        {
            minIndex = 1;            
        }

        if(maxIndex > leaderboardSize)
        {
            maxIndex = leaderboardSize;
        }

        // An unranked side (0 or below) is placed at maxIndex, the weakest rank the clamp allows.
        if(attackerRank <= 0)
        {
            attackerRank = maxIndex;
        }

        if(defenderRank <= 0)
        {
            defenderRank = maxIndex;
        }
        
        if(defenderRank > maxIndex)
        {
            defenderRank = maxIndex;
        }
        else if(defenderRank < minIndex)
        {
            defenderRank = minIndex;
        }

        float score = min;

        if(defenderRank == attackerRank)
        {
            score = mid;
        }
        else if(defenderRank > attackerRank) //opponent is lower ranked than you
        {
            int diff = defenderRank - attackerRank;
            float perc = (float)diff / (float)range;
            score = mid - (perc * (mid - min));
        }
        else //opponent is higher ranked than you
        {
            int diff = attackerRank - defenderRank;
            float perc = (float)diff / (float)range;
            score = mid + (perc * (max - mid));
        }

        int roundedScore = Mathf.FloorToInt(score);

        return roundedScore;
    }

    /// <summary>
    /// Returns -1 when no battle is being shown.
    /// </summary>
    public int GetScoreGainAgainstCurrentOpponent()
    {
        if(currentOpponent == null)
        {
            return -1;
        }

        return currentOpponent.scoreGain;
    }
}
