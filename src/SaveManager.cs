/*
 * Keeps the player's save on the device and on the server. The offline save is serialized whole
 * into PlayerPrefs, with an optional backup copy, while each mode's cloud copy is split into named
 * segments, each stored as one entity of type "save_<mode>" whose id and version are remembered in
 * remoteEntities so later uploads update rather than create. UpdateRemoteData uploads only dirty
 * segments, and SaveRemoteData throttles it to once per secondsBetweenUploads. GetRemoteSaveData
 * compares the downloaded offline copy with the stamp recorded after the last upload or pick and
 * parks a mismatch in conflictData. Load must run before Save writes anything.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

/// <summary>
/// Keeps PlayerSaveData. Offline data goes to the device (PlayerPrefs); the cloud copy of each
/// mode goes to the server as one user entity per segment, with the values no segment carries in
/// a statistics entity. Setters mark their segment dirty, and only dirty segments are uploaded.
/// </summary>
public class SaveManager : MonoBehaviour
{
	public const string DataKeyPlayerId = "playerId";
	public const string DataKeyTemporaryPlayerId = "temporaryPlayerId";
	public const string DataKeyUsingFacebook = "usingFacebook";
	public const string DataKeyWhatsNew = "whatsNew";
	const string DataKeySaveData = "playerSaveData";
	const string DataKeyBackupSaveData = "playerSaveDataBackup";
	const string DataKeyDailyLogin = "dailyLogin";
	const string DataKeyCloudSaveStamp = "cloudSaveStamp";

	public const string DataStatsKey = "statistics";
	public const string DataResponseKey = "response";
	public const string DataRootElement = "data";

	public const string SegmentNameHeroes = "heroes";
	public const string SegmentNameStars = "stars";
	public const string SegmentNameItems = "items";
	public const string SegmentNameMissions = "missions";
	public const string SegmentNameKills = "kills";
	public const string SegmentNameSnapshots = "snapshots";
	public const string SegmentNameRelics = "relics";
	public const string SegmentNameMultipliers = "multipliers";
	public const string SegmentNameMisc = "misc";
	public const string SegmentNameDaily = "daily";
	public const string SegmentNameLanguage = "language";
	/// <summary>
	/// MarkAllDataSegmentsDirty marks exactly these names, including the statistics entity, so a
	/// name left out here is never sent by a full resync.
	/// </summary>
	static readonly string[] SegmentNames = { SegmentNameHeroes, SegmentNameStars, SegmentNameItems, SegmentNameMissions,
		SegmentNameKills, SegmentNameSnapshots, SegmentNameRelics, SegmentNameMultipliers, SegmentNameMisc,
		SegmentNameDaily, SegmentNameLanguage, DataStatsKey };

	public static string LanguageFilename = "language.txt";
	public static string LanguageFilename_Old = "lang.txt";
	public static string VideoFilename = "video.txt";

	public PlayerData playerData;
	public DataManager dataManager;
	public OnlineClient onlineClient;
	/// <summary>
	/// Minimum gap in Time.time seconds between throttled uploads; with 60, a save 30 seconds after
	/// the last upload only sets uploadPending.
	/// </summary>
	public float secondsBetweenUploads = 60f;

	/// <summary>
	/// Set in Awake so the static FlushCachedBrainCloudMessages can reach the manager; while null
	/// the flush does nothing.
	/// </summary>
	static SaveManager instance;
	/// <summary>
	/// Set by Load; until then Save returns false without writing anything.
	/// </summary>
	bool loaded;
	bool remoteSavesEnabled = true;
	/// <summary>
	/// One-shot: set by SetAllowConflict and cleared by the next offline download, whatever its
	/// outcome.
	/// </summary>
	bool allowConflict;
	/// <summary>
	/// A newer cloud copy of the offline save, held until the player picks it or this device's
	/// copy in the SaveConflictPanel.
	/// </summary>
	public PlayerSaveData conflictData;
	/// <summary>
	/// True when a save was throttled; FlushCachedBrainCloudMessages uploads only then.
	/// </summary>
	bool uploadPending;
	/// <summary>
	/// Negative infinity makes the first SaveRemoteData upload at once; ResetOnlineUploadLimit
	/// restores it to skip the wait.
	/// </summary>
	float lastUploadTime = float.NegativeInfinity;
	// entity id and version of each uploaded segment, by entity type and segment name
	Dictionary<string, KeyValuePair<string, int>> remoteEntities = new Dictionary<string, KeyValuePair<string, int>>();

	void Awake()
	{
		instance = this;
	}

	#region Device values

	public static string SaveFilePath()
	{
		// Returns the persistent data directory with a trailing slash, ready for a file name to be
		// appended.
		return OurStorage.persistentDataPath + "/";
	}

	// Every value is kept as text, so floats and bools read back whatever way they were written.
	public static string GetPlayerDataValueString(string key)
	{
		// A missing key reads as empty, which the float reader turns into 0 and the bool reader
		// into false.
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : string.Empty;
	}

	public static float GetPlayerDataValueFloat(string key)
	{
		float value = 0f;
		// TryParse leaves 0 on failure; invariant culture matches the "R" text the float setter
		// writes, so a decimal point reads the same under any device locale.
		float.TryParse(GetPlayerDataValueString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		return value;
	}

	public static bool GetPlayerDataValueBool(string key)
	{
		// Only the exact text "True", as bool.ToString writes it, reads as true; the comparison is
		// case-sensitive, so "true" reads as false.
		return GetPlayerDataValueString(key) == bool.TrueString;
	}

	public static void SetPlayerDataValue(string key, string value)
	{
		// A null value is stored as empty, which the getters then treat like a missing key.
		PlayerPrefs.SetString(key, value ?? string.Empty);
	}

	public static void SetPlayerDataValue(string key, float value)
	{
		// "R" round-trips the float, so reading it back gives the same value.
		SetPlayerDataValue(key, value.ToString("R", CultureInfo.InvariantCulture));
	}

	public static void SetPlayerDataValue(string key, bool value)
	{
		SetPlayerDataValue(key, value.ToString());
	}

	public PlayerSaveData_DailyLogin LoadDailyLoginData()
	{
		return DailyLoginFromString(GetPlayerDataValueString(DataKeyDailyLogin));
	}

	public void SaveDailyLoginData(PlayerSaveData_DailyLogin data)
	{
		// The stamp is set at save time, so it becomes part of the stored text.
		data.saveTimeStamp = TimeManager.GetTimeStampSeconds();
		SetPlayerDataValue(DataKeyDailyLogin, DailyLoginToString(data));
	}

	static string DailyLoginToString(PlayerSaveData_DailyLogin data)
	{
		// Six fields joined by ';' in a fixed order that DailyLoginFromString reads back by
		// position; the bool is written as True or False, which bool.Parse accepts.
		return string.Join(";", data.usingNewData, data.lastClaimedDay, data.day, data.month, data.year,
			data.saveTimeStamp.ToString(CultureInfo.InvariantCulture));
	}

	static PlayerSaveData_DailyLogin DailyLoginFromString(string text)
	{
		PlayerSaveData_DailyLogin data = new PlayerSaveData_DailyLogin();
		string[] parts = text.Split(';');
		// Fewer than six parts, including the single empty part a first run produces, gives a
		// default record; otherwise each part is parsed and a malformed one throws.
		if (parts.Length < 6)
		{
			return data;
		}
		data.usingNewData = bool.Parse(parts[0]);
		data.lastClaimedDay = int.Parse(parts[1]);
		data.day = int.Parse(parts[2]);
		data.month = int.Parse(parts[3]);
		data.year = int.Parse(parts[4]);
		data.saveTimeStamp = double.Parse(parts[5], CultureInfo.InvariantCulture);
		return data;
	}

	#endregion

	#region Dirty segments

	public static void DataSegmentIsDirty(string segmentName, PlayerSaveData playerSaveData)
	{
		// Creates the dictionary on first use, so save data without any flags can still be marked.
		if (playerSaveData.dirtySegments == null)
		{
			playerSaveData.dirtySegments = new Dictionary<string, bool>();
		}
		playerSaveData.dirtySegments[segmentName] = true;
	}

	public static void MarkAllDataSegmentsDirty(PlayerSaveData playerSaveData)
	{
		// Marking every name forces the next UpdateRemoteData to send the whole save.
		foreach (string segmentName in SegmentNames)
		{
			DataSegmentIsDirty(segmentName, playerSaveData);
		}
	}

	public List<string> GetSegmentNamesForOpponents()
	{
		// A new list on each call, so a caller can change it without affecting later calls.
		return new List<string> { SegmentNameHeroes, SegmentNameItems, SegmentNameRelics, SegmentNameMultipliers, SegmentNameMisc, DataStatsKey };
	}

	#endregion

	#region Device save

	/// <summary>
	/// Reads the offline save from the device; a first run gets a new player's save.
	/// </summary>
	public void Load(Action onComplete, Action onProgress)
	{
		if (onProgress != null)
		{
			onProgress();
		}
		// The backup key is tried when the main entry is missing or fails to deserialize; with
		// neither, a new offline save is created.
		PlayerSaveData saveData = ReadSaveData(DataKeySaveData);
		if (saveData == null)
		{
			saveData = ReadSaveData(DataKeyBackupSaveData);
		}
		if (saveData == null)
		{
			playerData.CreateOfflineData();
		}
		else
		{
			playerData.SetOfflineData(saveData);
		}
		// Set only after the offline data is in place, so Save stays a no-op while loading.
		loaded = true;
		if (onComplete != null)
		{
			onComplete();
		}
	}

	static PlayerSaveData ReadSaveData(string key)
	{
		string dataString = GetPlayerDataValueString(key);
		if (string.IsNullOrEmpty(dataString))
		{
			return null;
		}
		try
		{
			// Any failure, including the cast to PlayerSaveData, is logged and treated as no save,
			// so Load moves on to the next source.
			return (PlayerSaveData)EasySerializer.DeserializeObjectFromString(dataString);
		}
		catch (Exception ex)
		{
			OurLog.LogException(ex);
			return null;
		}
	}

	/// <summary>
	/// Saves the offline data to the device and sends the dirty segments to the server. Returns
	/// false when saves are paused or nothing is loaded yet.
	/// </summary>
	public bool Save(bool saveSnapshot, MissionsManager.Modes clearMode, bool backup)
	{
		// canSave lets other code pause saving; ForceSave overrides it for one call.
		if (!loaded || !playerData.canSave)
		{
			return false;
		}
		// The time manager snapshot is skipped in Attacker and Defender modes.
		if (saveSnapshot && playerData.GetDataMode() != PlayerData.DataMode.Attacker && playerData.GetDataMode() != PlayerData.DataMode.Defender)
		{
			dataManager.timeManager.Save(clearMode);
		}
		playerData.ReadyItemsForSaving();

		PlayerSaveData offlineData = playerData.GetSaveData(PlayerData.DataMode.Offline);
		// Version and stamp are set before serializing so the stored copy carries them.
		offlineData.gameVersion = dataManager.currentVersion;
		offlineData.saveTimeStamp = TimeManager.GetTimeStampSeconds();
		string dataString = EasySerializer.SerializeObjectToString(offlineData);
		SetPlayerDataValue(DataKeySaveData, dataString);
		if (backup)
		{
			SetPlayerDataValue(DataKeyBackupSaveData, dataString);
			// A backup also lifts the throttle, so SaveRemoteData below uploads immediately
			// instead of only marking it pending.
			ResetOnlineUploadLimit();
		}
		SaveRemoteData();
		return true;
	}

	public void ForceSave()
	{
		// Saves even when canSave is false, restores the previous flag afterwards, then pushes out
		// any throttled upload.
		bool couldSave = playerData.canSave;
		playerData.canSave = true;
		Save(false, MissionsManager.Modes.Invalid, false);
		playerData.canSave = couldSave;
		FlushCachedBrainCloudMessages();
	}

	#endregion

	#region Remote save

	public bool DisableRemoteSaves()
	{
		// Returns the previous state so the caller can restore it later.
		bool wasEnabled = remoteSavesEnabled;
		remoteSavesEnabled = false;
		return wasEnabled;
	}

	public void EnableRemoteSaves()
	{
		remoteSavesEnabled = true;
	}

	public void ResetOnlineUploadLimit()
	{
		lastUploadTime = float.NegativeInfinity;
	}

	/// <summary>
	/// The next download keeps this device's offline data over the server's copy.
	/// </summary>
	// The stamp of the offline save the cloud holds from this device.
	public void RecordCloudSave(PlayerSaveData saveData)
	{
		// Written with "R" in invariant culture and read back the same way in GetRemoteSaveData,
		// so an unchanged stamp compares exactly equal.
		SetPlayerDataValue(DataKeyCloudSaveStamp, saveData.saveTimeStamp.ToString("R", CultureInfo.InvariantCulture));
	}

	public void SetAllowConflict()
	{
		allowConflict = true;
	}

	/// <summary>
	/// Uploads the dirty segments of the offline data and of valid online data, at most once per
	/// secondsBetweenUploads; a save in between waits for the next upload or a flush.
	/// </summary>
	public void SaveRemoteData()
	{
		if (!CanUseServer())
		{
			return;
		}
		// With a 60 second gap and the last upload at 100 s, a save at 130 s only sets
		// uploadPending; one at 160 s or later uploads.
		if (Time.time - lastUploadTime < secondsBetweenUploads)
		{
			uploadPending = true;
			return;
		}
		uploadPending = false;
		lastUploadTime = Time.time;
		UpdateRemoteData(PlayerData.DataMode.Offline, null, null, null);
		// The online data is uploaded only once the server's copy has been read.
		if (playerData.onlineData != null && playerData.onlineData.valid && onlineClient.gotOnlineData)
		{
			UpdateRemoteData(PlayerData.DataMode.Online, null, null, null);
		}
	}

	public static void FlushCachedBrainCloudMessages()
	{
		// Nothing happens when no save was throttled; otherwise the throttle is cleared so
		// SaveRemoteData uploads now.
		if (instance != null && instance.uploadPending)
		{
			instance.ResetOnlineUploadLimit();
			instance.SaveRemoteData();
		}
	}

	bool CanUseServer()
	{
		// Server use needs remote saves enabled, a client, and an authenticated session.
		return remoteSavesEnabled && onlineClient != null && onlineClient.Authenticated();
	}

	static string EntityType(PlayerData.DataMode mode)
	{
		// DataMode.Offline gives "save_offline" and DataMode.Online gives "save_online".
		return "save_" + mode.ToString().ToLowerInvariant();
	}

	public void UpdateRemoteData(PlayerData.DataMode mode, object progress, Action onComplete, Action<int> onFailed)
	{
		// Without the server onFailed gets code 0 and the dirty flags are left as they are, to be
		// sent later.
		if (!CanUseServer())
		{
			if (onFailed != null)
			{
				onFailed(0);
			}
			return;
		}
		PlayerSaveData saveData = playerData.GetSaveData(mode);
		saveData.gameVersion = dataManager.currentVersion;
		saveData.saveTimeStamp = TimeManager.GetTimeStampSeconds();
		// Statistics go on every upload because they carry gameVersion and saveTimeStamp, just
		// changed above; this call also makes sure dirtySegments exists.
		DataSegmentIsDirty(DataStatsKey, saveData);
		string entityType = EntityType(mode);
		List<string> dirty = new List<string>();
		foreach (KeyValuePair<string, bool> pair in saveData.dirtySegments)
		{
			if (pair.Value)
			{
				dirty.Add(pair.Key);
			}
		}
		// Each success decrements remaining, and only the last one, when no request failed,
		// finishes the upload; with three dirty segments onComplete runs after the third success.
		int remaining = dirty.Count;
		bool failed = false;
		foreach (string segmentName in dirty)
		{
			// The flag is cleared before its request is sent; the failure callback sets it again,
			// so that segment is retried on a later upload.
			saveData.dirtySegments[segmentName] = false;
			string segment = segmentName;
			// The segment's text is JSON-encoded as a string, so the entity data is {"segment":
			// name, "value": text}, which DownloadSaveData reads back.
			string json = "{\"segment\":" + JsonSerializer.Serialize(segment) + ",\"value\":" + JsonSerializer.Serialize(SegmentToString(segment, saveData, mode)) + "}";
			// Online data is readable by other players, who fight it in PvP.
			string acl = mode == PlayerData.DataMode.Online ? "{\"other\":1}" : "{\"other\":0}";
			BrainCloud.SuccessCallback success = (response, cbObject) =>
			{
				JsonElement entity = ResponseData(response);
				string key = entityType + "/" + segment;
				// When the response lacks entityId or version, the known id is kept and the
				// version raised by one, e.g. 4 becomes 5; this relies on a record for the key
				// already being in remoteEntities.
				string entityId = entity.TryGetProperty("entityId", out JsonElement idElement) ? idElement.GetString() : remoteEntities[key].Key;
				int version = entity.TryGetProperty("version", out JsonElement versionElement) ? versionElement.GetInt32() : remoteEntities[key].Value + 1;
				// The stored version is passed to the next UpdateEntity for this segment.
				remoteEntities[key] = new KeyValuePair<string, int>(entityId, version);
				if (--remaining == 0 && !failed)
				{
					if (mode == PlayerData.DataMode.Offline)
					{
						// Only the offline stamp is recorded, and only after every segment
						// succeeded, so a partly failed upload keeps the earlier stamp and the
						// next download sees a mismatch.
						RecordCloudSave(saveData);
					}
					OurLog.Log("SaveManager uploaded " + entityType + ": " + dirty.Count + " segments");
					if (onComplete != null)
					{
						onComplete();
					}
				}
			};
			BrainCloud.FailureCallback failure = (status, reasonCode, message, cbObject) =>
			{
				OurLog.LogWarning("SaveManager upload of " + segment + " failed: " + message);
				DataSegmentIsDirty(segment, saveData);
				// onFailed runs at most once per upload, however many segments fail.
				if (!failed)
				{
					failed = true;
					if (onFailed != null)
					{
						onFailed(reasonCode);
					}
				}
			};
			KeyValuePair<string, int> entityRecord;
			// A known entity is updated with its last version; an unknown segment is created, and
			// its success callback records the new id.
			if (remoteEntities.TryGetValue(entityType + "/" + segment, out entityRecord))
			{
				BrainCloudWrapper.GetBC().GetEntityService().UpdateEntity(entityRecord.Key, entityType, json, acl, entityRecord.Value, success, failure, null);
			}
			else
			{
				BrainCloudWrapper.GetBC().GetEntityService().CreateEntity(entityType, json, acl, success, failure, null);
			}
		}
		if (remaining == 0 && onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Downloads the cloud copies. An offline copy that this device didn't upload or take last is
	/// held in conflictData for the player to choose (unless SetAllowConflict was called);
	/// otherwise this device's data is uploaded.
	/// The online copy becomes the online data.
	/// </summary>
	public void GetRemoteSaveData(bool getOffline, bool getOnline, Action onComplete = null, Action<string> onFailed = null, Action onCompleteOffline = null, object progress = null)
	{
		if (getOnline)
		{
			// Flags are reset before the server check, so a failed attempt reports an error rather
			// than an earlier success.
			onlineClient.gotOnlineData = false;
			onlineClient.onlineDataError = false;
		}
		if (!CanUseServer())
		{
			if (getOnline)
			{
				onlineClient.onlineDataError = true;
			}
			// Every exit path, success or failure, clears the authenticating state.
			onlineClient.SetAuthenticating(false);
			if (onFailed != null)
			{
				onFailed("GetRemoteSaveData not signed in");
			}
			return;
		}
		// Runs after the offline step, or alone, so onComplete fires only once every requested
		// copy is in.
		Action getOnlineData = () =>
		{
			if (!getOnline)
			{
				onlineClient.SetAuthenticating(false);
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}
			DownloadSaveData(PlayerData.DataMode.Online, null, null, (PlayerSaveData remoteData) =>
			{
				// With no online copy on the server the current online data is kept, yet
				// gotOnlineData is still set, which lets SaveRemoteData upload it.
				if (remoteData != null)
				{
					playerData.SetOnlineData(remoteData);
				}
				onlineClient.gotOnlineData = true;
				onlineClient.SetAuthenticating(false);
				if (onComplete != null)
				{
					onComplete();
				}
			}, (int error, string message) =>
			{
				onlineClient.onlineDataError = true;
				onlineClient.SetAuthenticating(false);
				if (onFailed != null)
				{
					onFailed(message);
				}
			});
		};
		if (!getOffline)
		{
			getOnlineData();
			return;
		}
		DownloadSaveData(PlayerData.DataMode.Offline, null, null, (PlayerSaveData remoteData) =>
		{
			PlayerSaveData localData = playerData.GetSaveData(PlayerData.DataMode.Offline);
			double synced;
			// A missing or unparsable stamp reads as 0.
			double.TryParse(GetPlayerDataValueString(DataKeyCloudSaveStamp), NumberStyles.Float, CultureInfo.InvariantCulture, out synced);
			// If this device last recorded stamp S, a download stamped S is its own upload or pick
			// and causes no conflict; any other stamp is held as conflictData. A null download,
			// with nothing on the server, takes the upload path.
			if (remoteData != null && !allowConflict && remoteData.saveTimeStamp != synced)
			{
				conflictData = remoteData;
			}
			else
			{
				// Every segment is marked dirty so the whole local save replaces the server's; a
				// full success then records the new stamp.
				MarkAllDataSegmentsDirty(localData);
				UpdateRemoteData(PlayerData.DataMode.Offline, null, null, null);
			}
			allowConflict = false;
			if (onCompleteOffline != null)
			{
				onCompleteOffline();
			}
			// Only the success path continues to the online download; the offline failure below
			// stops there.
			getOnlineData();
		}, (int error, string message) =>
		{
			onlineClient.SetAuthenticating(false);
			if (onFailed != null)
			{
				onFailed(message);
			}
		});
	}

	/// <summary>
	/// Reads another player's online segments, for a PvP battle.
	/// </summary>
	public void GetArenaPlayerData(string profileId, List<string> segmentNames, Action<PlayerSaveData> onComplete, Action<int> onFailed)
	{
		// profileId selects another player's shared entities instead of the signed-in player's.
		DownloadSaveData(PlayerData.DataMode.Online, profileId, segmentNames, (PlayerSaveData remoteData) =>
		{
			// A player with no matching segments fails with code 0, and onFailed must not be null
			// here.
			if (remoteData == null)
			{
				onFailed(0);
				return;
			}
			onComplete(remoteData);
		}, (int error, string message) => onFailed(error));
	}

	public void ReadPlayerState(Action<string> onComplete, Action<int, string> onFailed, Action onProgress)
	{
		if (onProgress != null)
		{
			onProgress();
		}
		BrainCloudWrapper.GetBC().GetPlayerStateService().ReadPlayerState((response, cbObject) =>
		{
			onComplete(response);
		}, (status, reasonCode, message, cbObject) =>
		{
			onFailed(reasonCode, message);
		}, null);
	}

	/// <summary>
	/// The save of one mode from its segment entities (only the named segments, if given): the
	/// player's own (profileId null), or another player's shared ones. Null when the server holds
	/// none.
	/// </summary>
	void DownloadSaveData(PlayerData.DataMode mode, string profileId, List<string> segmentNames, Action<PlayerSaveData> onComplete, Action<int, string> onFailed)
	{
		string entityType = EntityType(mode);
		BrainCloud.SuccessCallback success = (response, cbObject) =>
		{
			PlayerSaveData saveData = null;
			// Our own download lists the signed-in player's entities: ids kept from another account are dropped.
			if (profileId == null)
			{
				// With no segment list every record of this entity type is dropped and rebuilt
				// from the response; with a list only those segments are dropped, e.g. asking for
				// heroes drops "save_online/heroes" and keeps "save_online/items".
				remoteEntities = remoteEntities.Where(pair => !pair.Key.StartsWith(entityType + "/") || segmentNames != null && !segmentNames.Contains(pair.Key.Substring(entityType.Length + 1)))
					.ToDictionary(pair => pair.Key, pair => pair.Value);
			}
			foreach (JsonElement entity in ResponseData(response).GetProperty("entities").EnumerateArray())
			{
				// A shared entity list can hold other types, which are skipped.
				if (entity.GetProperty("entityType").GetString() != entityType)
				{
					continue;
				}
				JsonElement data = entity.GetProperty("data");
				string segmentName = data.GetProperty("segment").GetString();
				if (segmentNames != null && !segmentNames.Contains(segmentName))
				{
					continue;
				}
				// saveData stays null until a matching entity appears, so a player with none
				// yields null rather than an empty save.
				if (saveData == null)
				{
					saveData = new PlayerSaveData();
					saveData.dirtySegments = new Dictionary<string, bool>();
					saveData.haveSegments = new Dictionary<string, bool>();
				}
				SegmentFromString(segmentName, data.GetProperty("value").GetString(), ref saveData, mode);
				// Each segment merges into one PlayerSaveData, and haveSegments records which
				// arrived.
				saveData.haveSegments[segmentName] = true;
				if (profileId == null)
				{
					remoteEntities[entityType + "/" + segmentName] = new KeyValuePair<string, int>(
						entity.GetProperty("entityId").GetString(), entity.GetProperty("version").GetInt32());
				}
			}
			if (saveData != null && profileId != null)
			{
				// Another player's data is verified as Defender data before use.
				playerData.VerifySaveData(ref saveData, PlayerData.DataMode.Defender);
			}
			OurLog.Log("SaveManager downloaded " + entityType + ": " + (saveData == null ? "none" : saveData.haveSegments.Count + " segments"));
			onComplete(saveData);
		};
		BrainCloud.FailureCallback failure = (status, reasonCode, message, cbObject) =>
		{
			OurLog.LogWarning("SaveManager download failed: " + message);
			onFailed(reasonCode, message);
		};
		if (profileId == null)
		{
			BrainCloudWrapper.GetBC().GetEntityService().GetEntitiesByType(entityType, success, failure, null);
		}
		else
		{
			BrainCloudWrapper.GetBC().GetEntityService().GetSharedEntitiesForPlayerId(profileId, success, failure, null);
		}
	}

	static JsonElement ResponseData(string response)
	{
		// Every response is read from its "data" element.
		return JsonDocument.Parse(response).RootElement.GetProperty(DataRootElement);
	}

	#endregion

	#region Segments

	string SegmentToString(string segmentName, PlayerSaveData source, PlayerData.DataMode mode)
	{
		switch (segmentName)
		{
			// Each case copies one segment's fields out of the full save with SaveData.SplitData
			// and serializes only that part.
			case SegmentNameHeroes: { PlayerSaveData_Heroes segment = null; SaveData.SplitData(source, ref segment); return EasySerializer.SerializeObjectToString(segment); }
			case SegmentNameStars: { PlayerSaveData_Stars segment = null; SaveData.SplitData(source, ref segment); return EasySerializer.SerializeObjectToString(segment); }
			case SegmentNameItems: { PlayerSaveData_Items segment = null; SaveData.SplitData(source, ref segment); return EasySerializer.SerializeObjectToString(segment); }
			case SegmentNameMissions: { PlayerSaveData_Missions segment = null; SaveData.SplitData(source, ref segment); return EasySerializer.SerializeObjectToString(segment); }
			case SegmentNameKills: { PlayerSaveData_Kills segment = null; SaveData.SplitData(source, ref segment); return EasySerializer.SerializeObjectToString(segment); }
			case SegmentNameSnapshots: { PlayerSaveData_Snapshots segment = null; SaveData.SplitData(source, ref segment); return EasySerializer.SerializeObjectToString(segment); }
			case SegmentNameRelics: { PlayerSaveData_Relics segment = null; SaveData.SplitData(source, ref segment); return EasySerializer.SerializeObjectToString(segment); }
			case SegmentNameMultipliers: { PlayerSaveData_Multipliers segment = null; SaveData.SplitData(source, ref segment); return EasySerializer.SerializeObjectToString(segment); }
			case SegmentNameMisc: { PlayerSaveData_Misc segment = null; SaveData.SplitData(source, ref segment); return EasySerializer.SerializeObjectToString(segment); }
			// Daily login and language are device values sent only with the offline save; other
			// modes store an empty string.
			case SegmentNameDaily: return mode == PlayerData.DataMode.Offline ? DailyLoginToString(LoadDailyLoginData()) : string.Empty;
			case SegmentNameLanguage: return mode == PlayerData.DataMode.Offline ? PlayerData.GetLanguagePreference() : string.Empty;
			// DataStatsKey lands here, as does any other unlisted name.
			default: return StatisticsToString(source);
		}
	}

	void SegmentFromString(string segmentName, string text, ref PlayerSaveData destination, PlayerData.DataMode mode)
	{
		switch (segmentName)
		{
			case SegmentNameHeroes: SaveData.MergeData((PlayerSaveData_Heroes)EasySerializer.DeserializeObjectFromString(text), ref destination); break;
			case SegmentNameStars: SaveData.MergeData((PlayerSaveData_Stars)EasySerializer.DeserializeObjectFromString(text), ref destination); break;
			case SegmentNameItems: SaveData.MergeData((PlayerSaveData_Items)EasySerializer.DeserializeObjectFromString(text), ref destination); break;
			case SegmentNameMissions: SaveData.MergeData((PlayerSaveData_Missions)EasySerializer.DeserializeObjectFromString(text), ref destination); break;
			case SegmentNameKills: SaveData.MergeData((PlayerSaveData_Kills)EasySerializer.DeserializeObjectFromString(text), ref destination); break;
			case SegmentNameSnapshots: SaveData.MergeData((PlayerSaveData_Snapshots)EasySerializer.DeserializeObjectFromString(text), ref destination); break;
			case SegmentNameRelics: SaveData.MergeData((PlayerSaveData_Relics)EasySerializer.DeserializeObjectFromString(text), ref destination); break;
			case SegmentNameMultipliers: SaveData.MergeData((PlayerSaveData_Multipliers)EasySerializer.DeserializeObjectFromString(text), ref destination); break;
			case SegmentNameMisc: SaveData.MergeData((PlayerSaveData_Misc)EasySerializer.DeserializeObjectFromString(text), ref destination); break;
			case SegmentNameDaily:
				// Empty text, as stored for non-offline modes, leaves the device values untouched.
				if (mode == PlayerData.DataMode.Offline && text != string.Empty)
				{
					playerData.SetDailyLoginData(DailyLoginFromString(text));
				}
				break;
			case SegmentNameLanguage:
				if (mode == PlayerData.DataMode.Offline && text != string.Empty)
				{
					PlayerData.SetLanguagePreference(text);
				}
				break;
			default: StatisticsFromString(text, destination); break;
		}
	}

	// The values no segment carries, in the statistics form SaveData reads back.
	static string StatisticsToString(PlayerSaveData source)
	{
		// Builds {"statistics":{...}} by hand; each add appends "key":value followed by a comma,
		// e.g. add("adverts", 3) appends "adverts":3,.
		StringBuilder json = new StringBuilder("{\"" + DataStatsKey + "\":{");
		Action<string, double> add = (key, value) => json.Append("\"" + key + "\":" + value.ToString("R", CultureInfo.InvariantCulture) + ",");
		// An IdleNumber is stored as two numbers, its range and number, e.g. goldRange and
		// goldNumber.
		Action<string, IdleNumber> addIdle = (key, value) => { add(key + "Range", value.range); add(key + "Number", value.number); };
		addIdle("xp", source.xp.Shave());
		addIdle("gold", source.gold.Shave());
		addIdle("stars", source.stars.Shave());
		addIdle("gems", source.gems.Shave());
		addIdle("keys", source.keys.Shave());
		add("adverts", (int)source.adverts);
		add("inventorySlots", (int)source.inventorySlots);
		// Dates travel as timestamp seconds, which StatisticsFromString turns back into DateTime.
		add("timeOfLastFreeChest", TimeManager.GetTimeStampSeconds(source.timeOfLastFreeChest));
		add("timeOfLastPurchase", TimeManager.GetTimeStampSeconds(source.timeOfLastPurchase));
		add("onlineSeason", (int)source.onlineSeason);
		add("onlineRating", source.onlineRating);
		add("pvpRank", (int)source.pvpRank);
		add("pveRank", (int)source.pveRank);
		add("filteredVersion", (float)source.filteredVersion);
		// Bools are stored as 1 or 0.
		add("lifetimeVIP", (bool)source.lifetimeVIP ? 1 : 0);
		add("gameVersion", source.gameVersion);
		add("saveTimeStamp", source.saveTimeStamp);
		add("valid", source.valid ? 1 : 0);
		// Removes the trailing comma; there is always one, since values are always added.
		json.Length--;
		json.Append("}}");
		return json.ToString();
	}

	static void StatisticsFromString(string text, PlayerSaveData destination)
	{
		JSONObject statistics = SaveData.PlayerStatisticsFromUserData(new JSONObject(text));
		SaveData.DataValueFromStatisticsData(statistics, "xp", ref destination.xp);
		SaveData.DataValueFromStatisticsData(statistics, "gold", ref destination.gold);
		SaveData.DataValueFromStatisticsData(statistics, "stars", ref destination.stars);
		SaveData.DataValueFromStatisticsData(statistics, "gems", ref destination.gems);
		SaveData.DataValueFromStatisticsData(statistics, "keys", ref destination.keys);
		SaveData.DataValueFromStatisticsData(statistics, "adverts", ref destination.adverts);
		SaveData.DataValueFromStatisticsData(statistics, "inventorySlots", ref destination.inventorySlots);
		double seconds = 0;
		// A date is assigned only when its key was read, so an absent key leaves the existing date
		// unchanged.
		if (SaveData.DataValueFromStatisticsData(statistics, "timeOfLastFreeChest", ref seconds))
		{
			destination.timeOfLastFreeChest = TimeManager.DateTimeFromTimeStamp(seconds);
		}
		if (SaveData.DataValueFromStatisticsData(statistics, "timeOfLastPurchase", ref seconds))
		{
			destination.timeOfLastPurchase = TimeManager.DateTimeFromTimeStamp(seconds);
		}
		SaveData.DataValueFromStatisticsData(statistics, "onlineSeason", ref destination.onlineSeason);
		SaveData.DataValueFromStatisticsData(statistics, "onlineRating", ref destination.onlineRating);
		SaveData.DataValueFromStatisticsData(statistics, "pvpRank", ref destination.pvpRank);
		SaveData.DataValueFromStatisticsData(statistics, "pveRank", ref destination.pveRank);
		SaveData.DataValueFromStatisticsData(statistics, "filteredVersion", ref destination.filteredVersion);
		SaveData.DataValueFromStatisticsData(statistics, "lifetimeVIP", ref destination.lifetimeVIP);
		SaveData.DataValueFromStatisticsData(statistics, "gameVersion", ref destination.gameVersion);
		SaveData.DataValueFromStatisticsData(statistics, "saveTimeStamp", ref destination.saveTimeStamp);
		SaveData.DataValueFromStatisticsData(statistics, "valid", ref destination.valid);
	}

	#endregion
}
