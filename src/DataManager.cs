using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Loads the constants and the data sheets, then the save, and starts the game: the managers'
/// parses run in the order their data needs (constants and strings, items before heroes, relics,
/// upgrades, enemies, missions, seasons), then the save, then the assets' data callbacks and the
/// sign-in, and then the main menu shows.
/// </summary>
public class DataManager : MonoBehaviour
{
	public static DataManager Instance;

	public static Dictionary<string, int> IntConstants = new Dictionary<string, int>();
	public static Dictionary<string, float> FloatConstants = new Dictionary<string, float>();
	public static Dictionary<string, string> StringConstants = new Dictionary<string, string>();
	public static Dictionary<string, bool> BoolConstants = new Dictionary<string, bool>();

	public static bool StartedWithConnection;
	public static bool ShowStatusLog;
	public static bool ShowDamageLog;

	public float currentVersion = 1.0f;
	public float assetsVersion = 1.0f;
	public string buildNumber = "1";
	public float filterVersion;
	public int filterLevel;
	public string language = "system";

	public TSVParser masterParser;
	public TSVParser constantsParser;

	public PlayerData playerData;
	public SaveManager saveManager;
	public HeroesManager heroes;
	public ItemsManager items;
	public SkillsManager skills;
	public RelicsManager relics;
	public UpgradesManager upgrades;
	public EnemiesManager enemies;
	public MissionsManager missions;
	public EventsManager events;
	public TutorialManager tutorial;
	public DailyLoginManager dailyLogin;
	public Crusade crusade;
	public Merchant merchant;
	public OnlineClient onlineClient;
	public AuthenticationManager authenticationManager;
	public TimeManager timeManager;
	public FrontendNavigation frontend;
	public BattleMenu popovers;
	public Leaderboard leaderboard;
	public AudioManager audioManager;

	public bool scientificNotation;
	public bool hideSkills;

	// Development and cheat switches, all off in a release.
	public bool development;
	public bool goldCheat;
	public bool starsCheat;
	public bool gemsCheat;
	public bool keysCheat;
	public bool advertsCheat;
	public bool relicsCheat;
	public bool inventoryCheat;
	public bool spCheat;
	public bool heroPowerCheat;
	public bool featuresCheat;
	public bool potionsCheat;
	public bool itemsCheat;
	public bool heroesCheat;
	public bool tokensCheat;
	public bool missionsCheat;
	public bool battleChestCheat;
	public bool immortalEnemiesCheat;
	public bool immortalHeroesCheat;
	public bool tutorialSkipCheat;
	public bool onlineSeasonCheat;

	const string DataKeyScientificNotation = "scientificNotation";

	/// <summary>
	/// True once the save is loaded and the managers are built from it; saves wait until then.
	/// </summary>
	[NonSerialized]
	public bool loaded;

	void Awake()
	{
		Instance = this;
		// The server stand-in runs in this process, so the game always starts with a connection.
		StartedWithConnection = true;
	}

	void Start()
	{
		LoadConstants();
		Localisation.ParseData();
		playerData.GetConstants();
		playerData.ParseData();
		scientificNotation = SaveManager.GetPlayerDataValueBool(DataKeyScientificNotation);

		items.ParseData();
		heroes.ParseData();
		relics.ParseData();
		upgrades.ParseData();
		enemies.ParseData();
		missions.ParseData();
		events.ParseData();
		tutorial.ParseData();
		dailyLogin.ParseData();
		onlineClient.ParseData();

		saveManager.Load(() =>
		{
			InitDataAfterLoading(false);
			GenerateSuspendedBattleIfShould(true);
			AssetsManager.GotData();
			authenticationManager.Authenticate(() =>
			{
				saveManager.GetRemoteSaveData(onlineClient.HaveRealUser(), true);
				// Newer data sheets named in the server's file list are stored now and read at the next load.
				AssetsManager.GetInstance();
				StartCoroutine(AssetsManager.GetRemoteFiles(AssetsManager.GotData, (string downloadError) =>
				{
					OurLog.LogWarning("DataManager data download failed: " + downloadError);
					AssetsManager.GotData();
				}, null, (float current, float total, int currentInt, int totalInt, string textId) => { }));
			}, (string error) =>
			{
				OurLog.LogWarning("DataManager sign-in failed: " + error);
			}, null);
			frontend.ShowScreen("mainmenu");
		}, null);
	}

	/// <summary>
	/// The constants sheet has the columns ID, Type (Int, Float, String or Bool) and Value.
	/// </summary>
	void LoadConstants()
	{
		IntConstants.Clear();
		FloatConstants.Clear();
		StringConstants.Clear();
		BoolConstants.Clear();
		foreach (Dictionary<string, string> row in constantsParser.Parse())
		{
			string id = TSVParser.SafelyGetDataString(row, "ID");
			string value = TSVParser.SafelyGetDataString(row, "Value");
			switch (TSVParser.SafelyGetDataString(row, "Type"))
			{
				case "Int": IntConstants[id] = int.Parse(value, CultureInfo.InvariantCulture); break;
				case "Float": FloatConstants[id] = float.Parse(value, CultureInfo.InvariantCulture); break;
				case "Bool": BoolConstants[id] = StringHelper.ParseBool(value); break;
				case "String": StringConstants[id] = value; break;
				default: OurLog.LogWarning("DataManager constant " + id + " has no known type"); break;
			}
		}
	}

	/// <summary>
	/// Builds the managers' state from the current mode's save. At start-up (reload false) the save
	/// is also filtered.
	/// </summary>
	public void InitDataAfterLoading(bool reload)
	{
		playerData.Init();
		items.LoadItems();
		heroes.GetHeroData(false);
		heroes.GetHeroData(true);
		upgrades.GetActivatedUpgrades();
		loaded = true;
		if (!reload)
		{
			playerData.FilterPlayerData();
		}
	}

	public static IdleNumber Stat(float value, float scaling, int level)
	{
		return value * IdleNumber.Pow(scaling, level - 1);
	}

	public void Save()
	{
		Save(false, MissionsManager.Modes.Invalid);
	}

	public void Save(bool saveSnapshot, MissionsManager.Modes clearMode)
	{
		if (loaded)
		{
			playerData.Save(saveSnapshot, clearMode, false);
		}
	}

	public void SaveBackup()
	{
		if (loaded)
		{
			playerData.Save(false, MissionsManager.Modes.Invalid, true);
		}
	}

	/// <summary>
	/// Starts the current mode's progress again: gold, missions, stars, bosses, suspended battles
	/// and, with resetHeroes, the heroes' levels, skills and gear. Relics and the inventory stay.
	/// </summary>
	public void ResetGameProgress(bool resetHeroes)
	{
		PlayerSaveData playerSaveData = playerData.GetSaveData();
		playerData.ResetGold();
		playerData.ResetMissionProgress(playerSaveData);
		playerData.ResetMissionStars(playerSaveData);
		PlayerData.ResetBossesDefeated(playerSaveData);
		playerData.ClearSnapshots();
		playerData.ResetHeroesHealth(playerSaveData);
		if (resetHeroes)
		{
			playerData.ResetHeroes(playerSaveData);
		}
		crusade.Reset(playerSaveData);
		merchant.Reset(playerSaveData);
		missions.ClearLoadedCampaigns();
		InitDataAfterLoading(true);
		Save();
	}

	/// <summary>
	/// Keys take the place of watching adverts, except on Android, where adverts are shown.
	/// </summary>
	public bool UseKeysNotAds()
	{
		return Application.platform != RuntimePlatform.Android;
	}

	public void SetCanSave(bool canSave)
	{
		if (canSave)
		{
			playerData.ResumeSaves();
		}
		else
		{
			playerData.PauseSaves();
		}
	}

	/// <summary>
	/// The store page where the player rates the game; there is no store here, so the request is
	/// logged.
	/// </summary>
	public void ShowAppStore()
	{
		OurLog.Log("DataManager ShowAppStore: the store's rating page would open");
	}

	public void SetScientificNotation(bool newValue)
	{
		scientificNotation = newValue;
		SaveManager.SetPlayerDataValue(DataKeyScientificNotation, newValue);
	}

	/// <summary>
	/// A battle can run while the player is away once there is a party and a campaign played.
	/// </summary>
	public bool CanGenerateSuspendBattle()
	{
		return heroes.GetCurrentHeroes().Count > 0 && playerData.GetLastPlayedCampaignIndex(MissionsManager.Modes.Campaign) > 0;
	}

	/// <summary>
	/// Fills the snapshot with the current party fighting a campaign mission; zero numbers mean
	/// the first mission of the last campaign played.
	/// </summary>
	public void GenerateSuspendedBattle(ref Snapshot snapshot, int campaignNumber, int missionNumber, bool autoGenerated)
	{
		if (campaignNumber <= 0)
		{
			campaignNumber = playerData.GetLastPlayedCampaignIndex(MissionsManager.Modes.Campaign);
		}
		if (missionNumber <= 0)
		{
			missionNumber = 1;
		}
		MissionData mission = missions.MissionFromNumbers(MissionsManager.Modes.Campaign, campaignNumber, missionNumber);
		if (mission == null)
		{
			snapshot.valid = false;
			return;
		}
		List<SnapshotCharacter> characters = new List<SnapshotCharacter>();
		foreach (HeroData hero in heroes.GetCurrentHeroes())
		{
			SnapshotCharacter character = TimeManager.BlankSnapshotCharacter();
			character.valid = true;
			character.id = hero.id;
			characters.Add(character);
		}
		snapshot.valid = true;
		snapshot.autoGenerated = autoGenerated;
		snapshot.timeStampSeconds = TimeManager.GetTimeStampSeconds();
		snapshot.mode = MissionsManager.Modes.Campaign;
		snapshot.missionId = mission.id;
		TimeManager.FillGeneratedSnapshotWithBattle(ref snapshot, mission, characters);
	}

	/// <summary>
	/// With no battle suspended, starts one for the time the player is away.
	/// </summary>
	public void GenerateSuspendedBattleIfShould(bool autoGenerated)
	{
		if (timeManager.GetBattleSnapshot().valid || !CanGenerateSuspendBattle())
		{
			return;
		}
		Snapshot snapshot = TimeManager.BlankSnapshot();
		GenerateSuspendedBattle(ref snapshot, 0, 0, autoGenerated);
		if (snapshot.valid)
		{
			timeManager.SaveSnapshot(snapshot);
		}
	}
}
