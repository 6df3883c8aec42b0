/*
 * Loads mission and campaign definitions from tab-separated tables and builds campaign objects per
 * mode and number on demand. ParseData must run first: it reads integer constants, builds the
 * instanced missions keyed by id, attaches encounter enemy lists to them, then builds campaign
 * templates that are looked up by position. GetCampaign returns a cached CampaignData or
 * generates, initialises and, for map modes, populates a new one; the navigation methods reach
 * other campaigns through it, and the Clear methods prune that cache. The class also builds
 * mission UIDs, loot lists, per-enemy currency, availability windows, open costs and mission level
 * lists, and holds the mission currently in play.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Melnero;

public class MissionsManager : MonoBehaviour {
	/// <summary>
	/// ModeNumber adds one to each member's position, so Campaign is 1 and PVP is 6. Reordering
	/// members changes every UID and seed built from them.
	/// </summary>
	public enum Modes {
		Campaign,
		Elite,
		Crusade,
		Trials,
		Timed,
		PVP,
		All,
		Invalid
	}

    /// <summary>
    /// Appended to a mission id to form the generic-data key that counts Elite openings.
    /// OpenMissionCost reads it, and MissionIsAvailable resets it to 0 once the mission reopens.
    /// </summary>
    public static string EliteOpenedSuffix = "eliteopened";

    public static int DefaultLootAmountPerMission    = 3; // how many items to generate for each mission's drop table
    public static int MinStarsPerMission             = 1;
    public static int MaxStarsPerMission             = 3;
    public static int ZeroStars                      = 0;
    /// <summary>
    /// CompletedStars equals ZeroStars (0), while UncompletedStars is -1, so a mission finished
    /// with no stars differs from one never finished.
    /// </summary>
    public static int CompletedStars                 = ZeroStars;
    public static int UncompletedStars               = -1;
    /// <summary>
    /// The mode digit plus at least one digit each for campaign and mission;
    /// ThreeStarMissionFromUID rejects anything shorter.
    /// </summary>
    public static int MinimumCampaignMissionUIDLength = 3;
    
    public PlayerData playerData;
    public DataManager dataManager;
    public EnemiesManager enemies;
    public ItemsManager items;
    public ThemesManager themes;
    public Crusade crusade;

	public TSVParser missionsParser;
	public TSVParser missionEnemiesParser;
	public TSVParser campaignsParser;

	/// <summary>
	/// Parallel lists filled by GetConstants. Index i holds the range from the constants suffixed i
	/// + 1, and filling stops at the first missing min or max, so both lists always have the same
	/// length.
	/// </summary>
	public List<int> minEnemiesPerEncounter = new List<int>();
	public List<int> maxEnemiesPerEncounter = new List<int>();
	public List<CampaignTemplate> campaignTemplates = new List<CampaignTemplate>();
	public List<CampaignData> campaigns = new List<CampaignData>();

	/// <summary>
	/// Keyed by the MissionID column. A later row with the same id replaces the earlier entry.
	/// </summary>
	public Dictionary< string, InstancedMissionData > instancedMissions = new Dictionary< string, InstancedMissionData >();

    public MissionData currentMission;
    public MissionData nextMission;

	/// <summary>
	/// Counts every member, including All and Invalid, so it returns 8.
	/// </summary>
	public static int NumModes() {
		return Enum.GetValues( typeof( Modes ) ).Length;
	}

    /// <summary>
    /// Campaign, Elite and Crusade lay their missions out on a map; every other mode returns false.
    /// </summary>
    public static bool ModeUsesMap( Modes mode ) {
        if ( mode == Modes.Campaign ) {
            return true;
        }
        if ( mode == Modes.Elite ) {
            return true;
        }
        if ( mode == Modes.Crusade ) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// This is a numeric format string for int.ToString. D2 pads to two digits for Campaign and
    /// Elite, so 3 becomes "03"; every other mode uses D0, with no padding.
    /// </summary>
    public static string DecimalPlacesForModeSeed( Modes mode ) {
        string places = "D2";
        if ( mode != Modes.Campaign && mode != Modes.Elite ) {
            places = "D0";
        }
        return places;
    }

    // Missions UIDs: [mode # int][campaign #][mission #]
    public static int MissionUID( Modes mode, int campaignNumber, int number ) {
        // For example, Campaign, campaign 12, mission 3 gives "1" + "12" + "03" = 11203. Crusade
        // drops the campaign part, so mission 7 gives 37. Trials, campaign 1, mission 12 gives "4"
        // + "1" + "12" = 4112. If the joined string is beyond int range, int.Parse throws.
        int modeInt = ModeNumber( mode );
        string places = DecimalPlacesForModeSeed( mode );
        string campaignStr = campaignNumber.ToString( places );
        if ( mode == Modes.Crusade ) {
            campaignStr = string.Empty;
        }
        string finalStr = modeInt.ToString() + campaignStr + number.ToString( places ) ;
        return int.Parse( finalStr );
    }

    /// <summary>
    /// Every split of the digits after the mode digit into campaign and mission is tried, and the
    /// first that maps to a three-star campaign mission wins. Campaign UIDs pad both numbers to two
    /// digits, so 11203 is campaign 12 mission 3, found at i = 3.
    /// </summary>
    public bool ThreeStarMissionFromUID( int uid, ref int campaignNumber, ref int number ) {
        string str = uid.ToString();
        int length = str.Length;
        if ( length < MinimumCampaignMissionUIDLength ) {
            return false;
        }
        // i counts down from length - 1 to 2. The first split gives the campaign the most digits
        // and the mission only the last digit, and the mission part grows from there. The campaign
        // part always keeps at least one digit.
        for ( int i = length - 1; i > 1; i -= 1 ) {
            campaignNumber = int.Parse( str.Substring( 1, i - 1 ) );
            number = int.Parse( str.Substring( i, length - i ) );
            // The split is rebuilt as a Campaign-mode UID and accepted by that rebuilt UID's
            // stars, not by whether it equals uid. The ref outputs keep the last split tried even
            // when false is returned.
            int checkUID = MissionUID( Modes.Campaign, campaignNumber, number );
            if ( playerData.GetMissionStars( checkUID ) == MaxStarsPerMission ) {
                return true;
            }
        }
        return false;
    }

	public void ParseData() {
	    // Constants come first, and mission rows must be built before encounter rows, because
	    // encounters are attached to missions already in instancedMissions. Templates are built
	    // last.
	    GetConstants();
		var missionData = missionsParser.Parse();
		var missionEnemyData = missionEnemiesParser.Parse();
		CreateMissionsFromData( missionData, missionEnemyData );

		var campaignData = campaignsParser.Parse();
		CreateCampaignsDataFromData( campaignData );
	}

	private void CreateCampaignsDataFromData( List< Dictionary< string, string > > campaignsData ) {
		for ( int i = 0; i < campaignsData.Count; i++ ) {
			var currentData = campaignsData[ i ];
			var created = CreateCampaignTemplateFromData( currentData );
			if ( created == null ) {
				continue;
			}

			// Templates are appended in row order, and CampaignTemplateWithNumber indexes by
			// number - 1. The table rows must therefore be ordered by campaign number from 1; the
			// Campaign Number column is not used for lookup.
			campaignTemplates.Add( created );
		}
	}

	private CampaignTemplate CreateCampaignTemplateFromData( Dictionary< string, string > data ) {
		// A pooled object is reused, adding the component only when it is missing.
		var missionObject = Pooler.NewGameObject();
		var missionController = missionObject.GetComponent< CampaignTemplate >();
		if ( missionController == null ) {
			missionController = missionObject.AddComponent< CampaignTemplate >();
		}

		missionController.enabled = true;
		

		// Missing cells fall back to campaign number 0, one mission and 50 enemies. A non-numeric
		// cell makes int.Parse throw.
		missionController.number = int.Parse( TSVParser.SafelyGetDataString( data, "Campaign Number", "0" ) );
		missionController.name = "CampaignTemplate" + missionController.number;
		missionController.enemyCategory = TSVParser.SafelyGetDataString( data, "Enemy Type" );
		missionController.themeName = TSVParser.SafelyGetDataString( data, "Theme" );
		missionController.bossId = TSVParser.SafelyGetDataString( data, "Boss" );
		missionController.numberOfMissions = int.Parse( TSVParser.SafelyGetDataString( data, "Number of Missions", "1" ) );
		missionController.totalEnemies = int.Parse( TSVParser.SafelyGetDataString( data, "Total Enemies", "50" ) );

		missionController.transform.SetParent( campaignsParser.transform );
		return missionController;
	}

	private void CreateMissionsFromData( List< Dictionary< string, string > > missionsData, List< Dictionary< string, string > > enemiesData ) {

		int num = 1;
		for ( int i = 0; i < missionsData.Count; i++ ) {
			var currentData = missionsData[ i ];
            var created = CreateMissionFromData( currentData );
            if ( created == null ) {
                continue;
            }
            // missionNumber counts only rows that produced a mission, starting at 1, so skipped
            // rows with no id use no number.
            created.missionNumber = num;
			instancedMissions[ created.id ] = created;
			created.gameObject.transform.SetParent( missionsParser.transform );
            num += 1;
		}

		for ( int i = 0; i < enemiesData.Count; i++ ) {
			var currentData = enemiesData[ i ];
			var enemiesList = new List< string >();
			string missionId = CreateEncounterFromData( currentData, ref enemiesList );
			// Rows with no mission id, or with no Enemy columns at all, add no encounter.
			if ( missionId == string.Empty || enemiesList.Count <= 0 ) {
				continue;
			}

			// The indexer throws KeyNotFoundException when an encounter row names an id with no
			// mission row. Each valid row adds one encounter, so several rows with the same id
			// give that mission several encounters.
			InstancedMissionData encounterMission = instancedMissions[ missionId ];
			encounterMission.AddEncounter( enemiesList );
			instancedMissions[ missionId ] = encounterMission;
		}
	}

	private InstancedMissionData CreateMissionFromData( Dictionary< string, string > data ) {
		var missionObject = Pooler.NewGameObject();
		var missionController = missionObject.GetComponent< InstancedMissionData >();
		if ( missionController == null ) {
			missionController = missionObject.AddComponent< InstancedMissionData >();
		}
		missionController.enabled = true;

		missionController.id = TSVParser.SafelyGetDataString( data, "MissionID" );
		// A row with an empty id gives its pooled object back and yields null;
		// CreateMissionsFromData skips it.
		if ( missionController.id.Length <= 0 ) {
			Pooler.Destroy( missionObject );
			return null;
		}

		missionController.name = missionController.id;

		missionController.missionName = Localisation.LocString( TSVParser.SafelyGetDataString( data, "MissionName" ) );

		missionController.description = Localisation.LocString( TSVParser.SafelyGetDataString( data, "MissionDescription" ) );

		missionController.theme = TSVParser.SafelyGetDataString( data, "Theme" );

		missionController.startLevel = int.Parse( TSVParser.SafelyGetDataString( data, "StartLevel", "1" ) );

		missionController.vulnerability = TSVParser.SafelyGetDataString( data, "Vulnerability" ).ToLower();

		// Reads OpenTime1, OpenTime2 and so on until the first column that is missing or empty. A
		// gap ends the list, so OpenTime3 after an empty OpenTime2 is never read.
		missionController.openTimes = new List<string>();
		int count = 1;
		while ( true ) {
			string dataString = "OpenTime" + count;
			count++;
			var timeString = TSVParser.SafelyGetDataString( data, dataString );
			if ( timeString != null && timeString.Length > 0 ) {
				missionController.openTimes.Add( timeString );
			} else {
				break;
			}
		}

		missionController.rewards = new List<string>();
		count = 1;
		// Reward columns are collected the same way, stopping at the first missing or empty
		// RewardN.
		while ( true ) {
			string dataString = "Reward" + count;
			count++;
			var timeString = TSVParser.SafelyGetDataString( data, dataString );
			if ( timeString != null && timeString.Length > 0 ) {
				missionController.rewards.Add( timeString );
			} else {
				break;
			}
		}

		return missionController;
	}

	private string CreateEncounterFromData( Dictionary< string, string > data, ref List< string > enemies ) {
		var missionID = TSVParser.SafelyGetDataString( data, "MissionID" );
		if ( missionID.Length <= 0 ) {
			return string.Empty;
		}

		int count = 1;
		// Unlike the OpenTime and Reward loops, this stops only when an EnemyN column is absent.
		// An empty cell is still added as an empty string.
		while ( true ) {
			string dataString = "Enemy" + count;
			if ( !data.ContainsKey( dataString ) ) {
				break;
			}
			var enemy = TSVParser.SafelyGetDataString( data, dataString, string.Empty );
			enemies.Add( enemy );
			count++;
		}

		return missionID;
	}

	void GetConstants() {
		// The dictionary indexer throws if C_CrusadeMinimumLevel is missing, so this constant is
		// required before anything else is parsed.
		Crusade.DefaultLevel = DataManager.IntConstants[ "C_CrusadeMinimumLevel" ];

		minEnemiesPerEncounter.Clear();
		maxEnemiesPerEncounter.Clear();
		int count = 1;
		// Reads C_MinEnemiesPerEncounter1 with C_MaxEnemiesPerEncounter1, then suffix 2, and so
		// on. A pair is added only when both keys exist.
		while ( true ) {
			string minEnemiesString= "C_MinEnemiesPerEncounter" + count.ToString();
			if ( !DataManager.IntConstants.ContainsKey( minEnemiesString ) ) {
				break;
			}
			string maxEnemiesString= "C_MaxEnemiesPerEncounter" + count.ToString();
			if ( !DataManager.IntConstants.ContainsKey( maxEnemiesString ) ) {
				break;
			}

			minEnemiesPerEncounter.Add( DataManager.IntConstants[ minEnemiesString ] );
			maxEnemiesPerEncounter.Add( DataManager.IntConstants[ maxEnemiesString ] );

			count++;
		}
	}

	public CampaignData GetCampaign( int index, Modes mode ) {
	    return GetCampaign( index, mode, false );
	}

	/// <summary>
	/// An index of 0 or below returns null. The cache is matched on both number and mode, so the
	/// same number in two modes gives two objects.
	/// </summary>
	public CampaignData GetCampaign( int index, Modes mode, bool generateCoreOnly ) {
		CampaignData campaign = null;
		if ( index <= 0 ) {
			return campaign;
		}
		foreach ( var ce in campaigns ) {
			if ( ce.number == index && ce.mode == mode ) {
				campaign = ce;
				break;
			}
		}
		if ( campaign == null ) {
			campaign = GenerateCampaign( index, mode );
			// The campaign is added to the cache before Init and Populate run. Non-map modes keep
			// an enemy range of 0 to 0.
			campaigns.Add( campaign );
			int minEnemies = 0;
			int maxEnemies = 0;
			if ( ModeUsesMap( mode ) ) {
			    GetNumEnemyRangeForCampaign( index, mode, out minEnemies, out maxEnemies );
			}
			campaign.Init( mode, this, themes, playerData, enemies, items, minEnemies, maxEnemies, true );
		    // With generateCoreOnly the campaign is built but not populated. A later full request
		    // reaches the else branch below and populates it then.
		    if ( !generateCoreOnly && ModeUsesMap( mode ) ) {
    			campaign.Populate( null );
		    }
			// Campaigns are parented under this manager's transform.
			campaign.gameObject.transform.SetParent( transform );
		} else {
		    if ( !generateCoreOnly && !campaign.populated && ModeUsesMap( mode ) ) {
		        campaign.Populate( null );
		    }
		}

		return campaign;
	}

	/// <summary>
	/// index is an overall mission number that runs across campaigns. The walk starts at campaign 1
	/// and moves on while index is past the last mission's overallNumber, clearing every loaded
	/// campaign at each step. Campaigns returned earlier may therefore already be destroyed.
	/// </summary>
	public MissionData GetMission( int index, Modes mode ) {
		int campaignNumber = 1;
	 	while ( true ) {
			var camp = GetCampaign( campaignNumber, mode );
			int lastMission = (int)camp.missions[ camp.missions.Count - 1 ].overallNumber;
			if (index > lastMission) {
				ClearLoadedCampaigns();
				campaignNumber += 1;
				continue;
			}
			foreach ( MissionData mission in camp.missions ) {
				if ( mission.overallNumber == index ) {
					return mission;
				}
			}
			// An index within this campaign's range that matches no mission ends the search. On
			// success the method returns early and leaves the found campaign loaded.
			break;
		}
		// Can't find it, remove all campaigns
		ClearLoadedCampaigns();
		return null;
	}

    public void ClearUselessCampaigns( CampaignData exceptThis ) {
        // Unpopulated campaigns go first, then every remaining campaign except exceptThis.
        ClearUnpopulatedCampaigns();
        List<CampaignData> toClear = new List<CampaignData>();
        foreach ( var camp in campaigns ) {
            if ( camp != exceptThis ) {
                toClear.Add( camp );
            }
        }
        RemoveCampaignsInList( toClear );
    }

    private void ClearUnpopulatedCampaigns() {
        List<CampaignData> toClear = new List<CampaignData>();
        foreach ( var camp in campaigns ) {
            if ( !camp.populated ) {
                toClear.Add( camp );
            }
        }
        RemoveCampaignsInList( toClear );
    }

    public void ClearFarAwayCampaigns( int campaignNumber ) {
        ClearUnpopulatedCampaigns();
        List<CampaignData> toClear = new List<CampaignData>();
        foreach ( var camp in campaigns ) {
            int distance = Mathf.Abs( camp.number - campaignNumber );
            // Only campaigns within two numbers of campaignNumber survive; around 5, campaigns 3
            // to 7 are kept. Mode is not compared, so campaigns of all modes are pruned by number
            // alone.
            if ( distance >= 3 ) {
                toClear.Add( camp );
            }
        }
        RemoveCampaignsInList( toClear );
    }

    public void ClearLoadedCampaigns() {
        List<CampaignData> toClear = new List<CampaignData>();
        toClear.AddRange( campaigns );
        RemoveCampaignsInList( toClear );
    }

    private void RemoveCampaignsInList( List< CampaignData > toClear ) {
        // Each campaign is cleared, dropped from the cache and its object returned to the pool.
        // Callers pass a separate list, so campaigns is never changed while it is being
        // enumerated.
        foreach ( var camp in toClear ) {
            camp.Clear();
            campaigns.Remove( camp );
            Pooler.Destroy( camp.gameObject );
        }
        toClear.Clear();
    }

    public CampaignTemplate CampaignTemplateWithNumber( int number ) {
        // Campaign numbers are 1-based, so number 1 reads index 0. Numbers outside 1 to Count give
        // null.
        int i = number - 1;
        if ( i <= -1 ) {
            return null;
        }
        if ( i >= campaignTemplates.Count ) {
            return null;
        }
        return campaignTemplates[i];
    }

	private CampaignData GenerateCampaign( int index, Modes mode ) {
		var newObject = Pooler.NewGameObject();
		CampaignData campaign = newObject.GetComponent< CampaignData >();
		if ( campaign == null ) {
			campaign = newObject.AddComponent< CampaignData >();
		}

		campaign.enabled = true;
		campaign.number = index;

		Theme sceneTheme = null;
		string enemyCategory = string.Empty;
		EnemyData boss = null;

		// Theme and enemy category come from the template only for map modes; with no template
		// they stay null and empty and are not applied.
		if ( ModeUsesMap( mode ) ) {
			enemyCategory = EnemyCategoryForCampaign( campaign.number );
			sceneTheme = ThemeForCampaign( campaign.number );
		}

		if ( mode == Modes.Campaign || mode == Modes.Elite ) {
			// A boss is set only for Campaign and Elite, and only when a template exists for this
			// number.
			if ( index <= campaignTemplates.Count ) {
				boss = BossForCampaign( campaign.number );
				campaign.SetBoss( boss );
			}
		}
		if ( enemyCategory != string.Empty ) {
			campaign.SetEnemyTheme( enemyCategory );
		}
		if ( sceneTheme != null ) {
			campaign.SetSceneTheme( sceneTheme );
		}

		return campaign;
	}

	public int CampaignForBoss( string bossId ) {
		// The match ignores case and returns the template's number, or -1 when no template has
		// this boss.
		bossId = bossId.ToLower();
		foreach ( CampaignTemplate ct in campaignTemplates ) {
			if ( ct.bossId.ToLower() == bossId ) {
				return ct.number;
			}
		}
		return -1;
	}

	public EnemyData BossForCampaign( int number ) {
		EnemyData boss = null;
		CampaignTemplate ct = CampaignTemplateWithNumber( number );
		if ( ct == null ) {
			return boss;
		}
		boss = enemies.GetEnemyWithId( ct.bossId );

		return boss;
	}

	public Theme ThemeForCampaign( int number ) {
		Theme theme = null;
		CampaignTemplate ct = CampaignTemplateWithNumber( number );
		if ( ct == null ) {
			return theme;
		}
		theme = themes.GetTheme( ct.themeName  );

		return theme;
	}

	public string EnemyCategoryForCampaign( int number ) {
		string enemyCategory = string.Empty;
		CampaignTemplate ct = CampaignTemplateWithNumber( number );
		if ( ct == null ) {
			return enemyCategory;
		}

		enemyCategory = ct.enemyCategory;

		return enemyCategory;
	}

	public int NumEnemiesForCampaign( int number ) {
		int num = -1;
		// -1 means no template exists. GetNumEnemyRangeForCampaign reads it as a missing entry.
		CampaignTemplate ct = CampaignTemplateWithNumber( number );
		if ( ct == null ) {
			return num;
		}

		num = ct.totalEnemies;

		return num;
	}

	public int NumMissionsForCampaign( Modes mode, int number ) {
		int num = -1;
		// -1 means no template exists, which makes GenerateNumMissions fall back to a random
		// count.
		CampaignTemplate ct = CampaignTemplateWithNumber( number );
		if ( ct == null ) {
			return num;
		}

		num = ct.numberOfMissions;

		return num;
	}

	public List< Item > GetLootForMission( MissionData mission, List< string > missionLootIds ) {
		List< Item > finalLoot = new List<Item>();
		if ( items == null ) {
			return finalLoot;
		}
		// The seed is set before any id is drawn below.
		var missionLevel = mission.EnemyLevel();
		RandomHelper.SetSeed( mission.seed );

		// The caller's list is padded in place with random loot ids until it holds
		// DefaultLootAmountPerMission entries. Longer lists are left as they are.
		while ( missionLootIds.Count < DefaultLootAmountPerMission ) {
			string randomIdentifier = items.RandomLootItemId();
			missionLootIds.Add( randomIdentifier );
		}

		// The output order is the boss fragment, fragments for enemy ids, relics, then chest
		// items. Chests are collected separately so they always come last.
		Item fragment = FragmentFromMission( mission, items.defaultFragmentQuantity );
		if ( fragment != null ) {
			finalLoot.Add( fragment );
		}

		var chests = new List< Item >();
		for ( int i = 0; i < missionLootIds.Count; i++ ) {
			var currentId = missionLootIds[ i ];
			var itemData = items.GetItemDataFromId( currentId );
			Item lootItem = null;
			if ( itemData != null ) {
				lootItem = items.GenerateChestItem( missionLevel, true, false, itemData );
				if ( lootItem != null ) {
					chests.Add( lootItem );
				}
			} else {
				// It's an enemy
				var enemy = enemies.GetEnemyWithId( currentId );
				if ( enemy != null ) {
					lootItem = items.FragmentFromData( enemy, items.defaultFragmentQuantity );
					if ( lootItem != null ) {
						finalLoot.Add( lootItem );
					}
				}
			}
		}

		Item relics = RelicsFromMission( mission );
		if ( relics != null ) {
			finalLoot.Add( relics );
		}

		finalLoot.AddRange( chests );
		return finalLoot;
	}

	public CampaignData NextCampaign( CampaignData afterCampaign ) {
		if ( afterCampaign == null ) {
			return null;
		}
		// Stays in the same mode. A next number with no template still generates a campaign
		// through GetCampaign.
		var next = GetCampaign( afterCampaign.number + 1, afterCampaign.mode );
		return next;
	}

	public CampaignData PreviousCampaign( CampaignData beforeCampaign ) {
		if ( beforeCampaign == null ) {
			return null;
		}
		// From campaign 1 this asks for number 0, which GetCampaign answers with null.
		var prev = GetCampaign( beforeCampaign.number - 1, beforeCampaign.mode );
		return prev;
	}

	public MissionData NextMission( MissionData afterMission ) {
		if ( afterMission == null ) {
			return null;
		}
		var campaign = afterMission.campaignData;
		// number is the mission's 1-based position, so missions[number] is the next mission in the
		// list. For example, mission 2 of 5 returns missions[2], which is mission 3.
		var number = afterMission.number;
		// After the last mission, only Campaign mode continues. Mission 5 of 5 in campaign 2
		// returns missions[0] of campaign 3.
		if ( number >= afterMission.campaignData.missions.Count ) {
			// We're at the end of the campaign
			if ( afterMission.mode != Modes.Campaign ) {
				// Only infinite campaign mode supports campaign refresh
				return null;
			}
			// Move to the next campaign
			CampaignData newCampaign = NextCampaign( afterMission.campaignData );
			if ( newCampaign == null ) {
				return null;
			}
			if ( newCampaign.missions.Count <= 0 ) {
				// The new campaign has no missions
				return null;
			}
			campaign = newCampaign;
			number = 0; // They're 1-indexed so this'll give us the first one
		}
		return campaign.missions[ ( int )( number ) ];
	}

	public MissionData PreviousMission( MissionData beforeMission ) {
		if ( beforeMission == null ) {
			return null;
		}
		var campaign = beforeMission.campaignData;
		// Subtracting 2 turns the 1-based number into the previous mission's index: mission 3
		// gives index 1, which is mission 2. Mission 1 gives -1, which crosses into the previous
		// campaign.
		var number = beforeMission.number - 2;
		if ( number < 0 ) {
			// We're at the beginning of the campaign
			if ( beforeMission.mode != Modes.Campaign && beforeMission.mode != Modes.Elite ) {
				// Only campaign and elite modes support moving to another campaign
				return null;
			}
			// Move to the previous campaign
			CampaignData newCampaign = PreviousCampaign( beforeMission.campaignData );
			if ( newCampaign == null ) {
				return null;
			}
			if ( newCampaign.missions.Count <= 0 ) {
				// The new campaign has no missions
				return null;
			}
			campaign = newCampaign;
			number = campaign.missions.Count - 1; // They're 1-indexed so this'll give us the last one
		}
		return campaign.missions[ ( int )( number ) ];
	}

	public string RandomEnemyTheme() {
		return enemies.RandomEnemyCategory();
	}

	public List< EnemyData > GetEnemiesInCategory( string category ) {
		return enemies.GetEnemiesInCategory( category );
	}

    public static IdleNumber XPPerEnemyForMissionLevel( int missionLevel ) {
        if ( !DataManager.FloatConstants.ContainsKey( "C_BaseXpperEnemy" ) || !DataManager.FloatConstants.ContainsKey( "C_XpPerEnemyScaling" ) ) {
            // Without both constants, the mission level itself is returned as the amount.
            return missionLevel;
        }
        return CurrencyPerEnemyForMissionLevel( missionLevel, DataManager.FloatConstants[ "C_BaseXpperEnemy" ], DataManager.FloatConstants[ "C_XpPerEnemyScaling" ] );
    }

    public static IdleNumber GoldPerEnemyForMissionLevel( int missionLevel ) {
        if ( !DataManager.FloatConstants.ContainsKey( "C_BaseGoldPerEnemy" ) || !DataManager.FloatConstants.ContainsKey( "C_GoldPerEnemyScaling" )) {
            return missionLevel;
        }
        return CurrencyPerEnemyForMissionLevel( missionLevel, DataManager.FloatConstants[ "C_BaseGoldPerEnemy" ], DataManager.FloatConstants[ "C_GoldPerEnemyScaling" ] );
    }

    public static IdleNumber CurrencyPerEnemyForMissionLevel( int missionLevel, float baseAmount, float multiplier ) {
        // Gives base × multiplier^(level − 1), so level 1 gives the base. For example, base 10 and
        // multiplier 1.1 at level 3 give 10 × 1.21 = 12.1.
        IdleNumber finalVal = baseAmount * IdleNumber.Pow( multiplier, missionLevel - 1 );
        return finalVal;
    }

	public void GetNumEnemyRangeForCampaign( int campaignNumber, Modes mode, out int minEnemies, out int maxEnemies ) {
		int num = NumEnemiesForCampaign( campaignNumber );
		// With a template, min and max are both its total enemy count.
		if ( num > -1 ) {
			minEnemies = num;
			maxEnemies = num;
			return;
		}
		// Without a template, the range comes from the last two templates. With 20 templates,
		// campaign 25 uses template 19's total as min and template 20's as max. With no templates
		// both are -1, and with one template min is -1.
		minEnemies = NumEnemiesForCampaign( campaignTemplates.Count - 1 );
		maxEnemies = NumEnemiesForCampaign( campaignTemplates.Count );
	}

    public void SetCurrentMission( MissionData newCurrent ) {
        currentMission = newCurrent;
    }

    public MissionData GetCurrentMission() {
        return currentMission;
    }

    public void ClearCurrentMission() {
        SetCurrentMission( null );
    }

    public void SetNextMission() {
        MissionData current = GetCurrentMission();
        if ( current == null )
        {
            return;
        }
        // The index is clamped into the list. On the last mission, current stays the same mission
        // with its stats cleared, and a mission not found in the list (IndexOf gives -1) moves to
        // the first.
        int currentIndex = current.campaignData.missions.IndexOf( current );
        currentIndex += 1;
        if ( currentIndex < 0 )
        {
            currentIndex = 0;
        }
        else if ( currentIndex >= current.campaignData.missions.Count )
        {
            currentIndex = current.campaignData.missions.Count - 1;
        }
        MissionData next = current.campaignData.missions[ currentIndex ];
        next.ClearRecordedStats();
        SetCurrentMission( next );
    }

    public MissionData MissionFromSnapshot( Snapshot snapshot ) {
        // Map modes are rebuilt from campaign and mission numbers. Other modes rebuild from the
        // instanced template at the level stored for its id.
        if ( ModeUsesMap( snapshot.mode ) ) {
            return MissionFromNumbers( snapshot.mode, snapshot.campaignNumber, snapshot.missionNumber );
        }
        InstancedMissionData instancedSnapshot = InstancedMissionFromId( snapshot.missionId );
        if ( instancedSnapshot == null ) {
            return null;
        }
        int level = playerData.GetMissionLevel( instancedSnapshot.id, instancedSnapshot.startLevel );
        MissionData finalMission = InstanceMission( instancedSnapshot, level, snapshot.mode, snapshot.missionNumber );
        return finalMission;
    }

    public MissionData MissionFromNumbers( Modes mode, int campaignNumber, int missionNumber ) {
        CampaignData campaignData = GetCampaign( campaignNumber, mode );
        if ( campaignData == null ) {
            return null;
        }
        // Unpopulated campaigns are pruned after the fetch. The mission is then read from the
        // campaign fetched above.
        ClearUnpopulatedCampaigns();
        MissionData mission = campaignData.MissionFromNumber( missionNumber );
        return mission;
    }

    public InstancedMissionData InstancedMissionFromId( string missionId ) {
        // A null, empty or unknown id returns null instead of throwing.
        if ( missionId == null || missionId == string.Empty || !instancedMissions.ContainsKey( missionId ) ) {
            return null;
        }
        return instancedMissions[ missionId ];
    }

    public IdleNumber InstancedMissionUpgradeCost( int level ) {
        IdleNumber upgradeCost = Item.GoldValue( DataManager.FloatConstants[ "C_UpgradeMissionBaseCost" ], DataManager.FloatConstants[ "C_UpgradeMissionCostScaling" ], level, 1f, 1f );
        // When range is 0 the cost is rounded up to a whole number, going through float for
        // Mathf.Ceil.
        if ( upgradeCost.range == 0 ) {
            upgradeCost.number = Convert.ToDouble( Mathf.Ceil( Convert.ToSingle( upgradeCost.number ) ) );
        }
        return upgradeCost;
    }

    private CampaignData GetInstancedCampaign( Modes mode ) {
        // Every instanced mission of a mode lives in campaign 1 of that mode.
        CampaignData campaign = GetCampaign( 1, mode );
        return campaign;
    }

    public MissionData InstanceMission( InstancedMissionData missionData, int missionLevel, Modes mode, int number ) {
        CampaignData campaign = GetInstancedCampaign( mode );
        // An existing mission at this number is reused, with only its level updated.
        MissionData newMission = campaign.GetMission( number );
        if ( newMission != null ) {
            newMission.level = missionLevel;
            return newMission;
        }

        var newObject = Pooler.NewGameObject();
        newMission = newObject.GetComponent< MissionData >();
        if ( newMission == null ) {
            newMission = newObject.AddComponent< MissionData >();
        }
	    newMission.enabled = true;
        newMission.Clear();
	    newMission.number = number;
	    newMission.level = missionLevel;
	    newMission.overallNumber = number;
	    newMission.campaignNumber = campaign.number;
	    newMission.environmentTheme = missionData.theme;
        newMission.vulnerability = missionData.vulnerability;
	    newMission.id = missionData.id;
	    newMission.SetCampaignData( campaign );
	    newMission.Init( this, enemies, playerData, missionData.rewards, mode );

        // Trials and Timed missions get a localised prefix and " - " before the template name.
        // Other modes append the template name to whatever Clear left in missionName.
        if ( mode == Modes.Trials ) {
            newMission.shortMissionName = Localisation.LocString( "TRIAL" );
            newMission.missionName = newMission.shortMissionName + " - ";
        } else if ( mode == Modes.Timed ) {
            newMission.shortMissionName = Localisation.LocString( "TIMED_MISSION" );
            newMission.missionName = newMission.shortMissionName + " - ";
        }
	    newMission.missionName += missionData.missionName;

	    newMission.PopulateEncounters( missionData.encounterEnemies );
	    // The mission is added to the shared campaign and parented after its encounters are built.
	    campaign.AddMission( newMission );
	    campaign.ParentMissions();
	    return newMission;
    }

    public bool CanSuspendMission( MissionData mission ) {
        // Requires the Offline feature, a mission, and a mode that allows suspending, which is
        // only Campaign.
        if ( !playerData.FeatureAvailable( "Offline" ) ) {
            return false;
        }
        if ( mission == null ) {
            return false;
        }
        if ( !CanSuspendMissionMode( mission.mode ) ) {
            return false;
        }
        return true;
    }

    public bool CanSuspendMissionMode( Modes mode ) {
        if ( mode == Modes.Campaign ) {
            return true;
        }
        return false;
    }

    public static int ModeNumber( Modes mode ) {
        return ( ( int )mode + 1 );
    }

    public static int ModeSeed( Modes mode ) {
        Modes equivalentMode = mode;
        // Elite shares Campaign's seed number, 1. Other modes use ModeNumber unchanged.
        if ( mode == Modes.Elite ) {
            equivalentMode = Modes.Campaign;
        }
        return ModeNumber( equivalentMode );
    }

    public bool MissionIsAvailable( Modes missionMode, string missionId, List<string> unlockTimes, ref DateTime availableTime, ref DateTime unavailableTime ) {
        bool isAvailable = false;
        var now = UnbiasedTime.Instance.Now();
        // Trials and Elite use only the first open time, read as an "hours:minutes" cooldown
        // counted from the last play. For example, a last play at 10:00 with "4:30" gives 14:30.
        // Before that, the mission is unavailable and availableTime is 14:30.
        if ( missionMode == Modes.Trials || missionMode == Modes.Elite ) {
            string unlockTime = unlockTimes[ 0 ];
            string[] unlockTimeSplit = unlockTime.Split( new char[] { ':' } );
            float hours = float.Parse( unlockTimeSplit[ 0 ] );
            float minutes = float.Parse( unlockTimeSplit[ 1 ] );
            DateTime lastPlayedMission = now;
            if ( playerData.GetLastPlayedMission( missionId, ref lastPlayedMission ) ) {
                // If there's an unlock time then we base the availability on that
                DateTime refreshTimeAfterStart = lastPlayedMission.AddHours( hours );
                refreshTimeAfterStart = refreshTimeAfterStart.AddMinutes( minutes );
                DateTime checkStartTime = now;
                // When the cooldown has already passed, availableTime keeps the value the caller
                // passed in.
                if ( refreshTimeAfterStart > checkStartTime ) {
                    availableTime = refreshTimeAfterStart;
                }
            }
            if ( now >= availableTime ) {
                isAvailable = true;
                // Reopening clears the play record. For Elite it also resets the open count, so
                // OpenMissionCost goes back to its base price.
                playerData.RemoveRecordedMissionPlayed( missionId );
                if ( missionMode == Modes.Elite ) {
                    playerData.SetGenericData( missionId + EliteOpenedSuffix, 0 );
                }
            } else {
                isAvailable = false;
            }
        } else if ( missionMode == Modes.Timed ) {
            bool hasBeenOpened = false;
            DateTime openDateTime = now;
            if ( playerData.GetMissionOpened( missionId, ref openDateTime ) ) {
                hasBeenOpened = true;
            }
            bool hasBeenPlayed = false;
            DateTime playedDateTime = now;
            if ( playerData.GetLastPlayedMission( missionId, ref playedDateTime ) ) {
                hasBeenPlayed = true;
            }
            // When both an open and a play are recorded, only the later one is kept and the other
            // is deleted from player data.
            if ( hasBeenPlayed && hasBeenOpened ) {
                if ( playedDateTime > openDateTime ) {
                    hasBeenOpened = false;
                    playerData.RemoveRecordedMissionOpened( missionId );
                } else if ( openDateTime > playedDateTime ) {
                    hasBeenPlayed = false;
                    playerData.RemoveRecordedMissionPlayed( missionId );
                }
            }
            List<DateTime> unlockDateTimes = new List<DateTime>();
            for ( int i = 0; i < unlockTimes.Count; i++ ) {
                string unlockTime = unlockTimes[ i ];
                string[] unlockTimeSplit = unlockTime.Split( new char[] { ':' } );
                float hours = float.Parse( unlockTimeSplit[ 0 ] );
                float minutes = float.Parse( unlockTimeSplit[ 1 ] );
                // Each open time becomes today at hours:minutes, with a one-hour window. A slot
                // whose window ended before now moves to tomorrow.
                DateTime unlockDateTime = System.DateTime.Today;
                unlockDateTime = unlockDateTime.AddHours( hours );
                unlockDateTime = unlockDateTime.AddMinutes( minutes );
                DateTime checker = unlockDateTime.AddHours( 1f );
                if ( checker < now ) {
                    unlockDateTime = unlockDateTime.AddDays( 1f );
                }
                // Only the first slot later than a recorded open is checked against it. If that
                // open is less than an hour old, its own time is added as a window start.
                if ( hasBeenOpened && openDateTime < unlockDateTime ) {
                    checker = openDateTime.AddHours( 1f );
                    if ( checker > now ) {
                        unlockDateTimes.Add( openDateTime );
                    }
                    hasBeenOpened = false;
                }
                // A slot is offered unless the mission was played after it began.
                if ( !hasBeenPlayed || playedDateTime < unlockDateTime ) {
                    unlockDateTimes.Add( unlockDateTime );
                }
            }
            unlockDateTimes.Sort( delegate( DateTime time1, DateTime time2 ) {
                return time1.CompareTo( time2 );
            });
            // In time order, the first window not fully past sets both ref times. Availability
            // requires now to lie strictly inside it. For example, with 12:00 and 18:00 at 13:30,
            // the 12:00 slot moves to tomorrow, so the 18:00 window is chosen and the result is
            // false.
            for ( int i = 0; i < unlockDateTimes.Count; i++ ) {
                DateTime unlockDateTime = unlockDateTimes[ i ];
                DateTime expireDateTime = unlockDateTime.AddHours( 1f );
                if ( unlockDateTime < now && expireDateTime < now ) {
                    continue;
                }
                availableTime = unlockDateTime;
                unavailableTime = expireDateTime;
                if ( now > availableTime && now < unavailableTime ) {
                    isAvailable = true;
                } else {
                    isAvailable = false;
                }
                break;
            }
        }
        // Modes other than Trials, Elite and Timed always return false and leave both ref times
        // unchanged.
        return isAvailable;
    }

    public int OpenMissionCost( MissionData mission ) {
        if ( mission.mode == Modes.Trials ) {
            return DataManager.IntConstants[ "G_TrialRefreshNow" ];
        } else if ( mission.mode == Modes.Timed ) {
            return DataManager.IntConstants[ "G_TimedMissionOpenNow" ];
        } else if ( mission.mode == Modes.Elite ) {
            // The Elite price rises linearly with openings: a base of 50 after two openings costs
            // 50 × 3 = 150. Modes other than Trials, Timed and Elite cost 0.
            int baseCost = DataManager.IntConstants[ "G_EliteMissionOpenNow" ];
            int openCount = playerData.GenericData( mission.id + EliteOpenedSuffix, 0 );
            baseCost *= ( openCount + 1 );
            return baseCost;
        }
        return 0;
    }

    private Item FragmentFromMission( MissionData mission, int quantity ) {
        // Boss fragments drop only in Elite missions, or in Campaign missions not yet completed,
        // and only when the mission has boss data.
        if ( mission.mode != Modes.Elite && mission.mode != Modes.Campaign ) {
            return null;
        }
        if ( mission.mode == Modes.Campaign && mission.stateCompleted ) {
            return null;
        }
        EnemyData boss = mission.GetBossData();
        if ( boss == null ) {
            return null;
        }
        Item finalFragment = items.FragmentFromData( boss, quantity );
        return finalFragment;
    }

    private Item RelicsFromMission( MissionData mission ) {
        // Relics drop only on an uncompleted boss mission whose campaign has a positive relic
        // count and whose boss is not recorded as defeated for this mission id.
        if ( mission.stateCompleted ) {
            return null;
        }
        if ( !mission.IsBossMission() ) {
            return null;
        }
        if ( mission.campaignData.relicsCount <= 0 ) {
            return null;
        }
        if ( playerData.BossAlreadyDefeated( mission.id ) ) {
            return null;
        }
        Item finalRelics = items.CurrencyItem( ItemsManager.CurrencyType.Relics, mission.campaignData.relicsCount );
        return finalRelics;
    }

    public List< int > MissionLevels( int numMissions, int firstMissionLevel, Modes mode ) {
        List< int > levels = new List< int >();
        if ( mode == Modes.Crusade ) {
            levels.Add( firstMissionLevel );
            int previousLevel = firstMissionLevel;
            float scalar = DataManager.FloatConstants[ "C_CrusadeLevelDiff" ];
            for ( int i = 1; i < numMissions; i++ ) {
                // Each Crusade level adds ceil(previous × scalar), and at least 1. With a first
                // level of 4 and a scalar of 0.5, the levels are 4, 6, 9, 14.
                int numToAdd = Mathf.CeilToInt( previousLevel * scalar );
                if ( numToAdd < 1 ) {
                    numToAdd = 1;
                }
                int newLevel = previousLevel + numToAdd;
                levels.Add( newLevel );
                previousLevel = newLevel;
            }
        } else {
            // Other modes use consecutive levels, so 3 missions from level 5 gives 5, 6, 7.
            for ( int i = 0; i < numMissions; i++ ) {
                levels.Add( firstMissionLevel + i );
            }
        }
        return levels;
    }

    public static bool CanHealInMode( Modes mode ) {
        // Crusade and PVP are the only modes that forbid healing.
        if ( mode == Modes.Crusade || mode == Modes.PVP ) {
            return false;
        }
        return true;
    }

    public int GenerateNumMissions( int campaignNumber, Modes campaignMode ) {
        // A template's mission count wins. When the template is missing (-1), a random count is
        // drawn instead.
        int numMissions = NumMissionsForCampaign( campaignMode, campaignNumber );
        if ( numMissions > -1 ) {
            return numMissions;
        }
        return GenerateRandomNumMissionsForMode( campaignMode );
    }

    private int GenerateRandomNumMissionsForMode( Modes mode ) {
        int minMissions = 0;
        int maxMissions = 0;
        if ( mode == Modes.Crusade ) {
            minMissions = DataManager.IntConstants[ "C_MinMissionsPerCrusade" ];
            maxMissions = DataManager.IntConstants[ "C_MaxMissionsPerCrusade" ];
        } else {
            minMissions = DataManager.IntConstants[ "C_MinMissionsPerCampaign" ];
            maxMissions = DataManager.IntConstants[ "C_MaxMissionsPerCampaign" ];
        }

        int finalMissions = minMissions;
        if ( mode == Modes.Crusade ) {
            // Crusade counts stay at the minimum plus a whole number of afterEvery steps. With min
            // 5, max 15 and afterEvery 5, the upper argument is 3 and the count is 5 plus 5 times
            // the drawn value. An afterEvery of 0 throws DivideByZeroException.
            int afterEvery = DataManager.IntConstants[ "C_CrusadeChestAfterEveryXMissions" ];
            int numRange = maxMissions - minMissions;
            int numMultiples = RandomHelper.Range( 0, ( numRange / afterEvery ) + 1 );
            finalMissions = minMissions + ( afterEvery * numMultiples );
        } else {
            finalMissions = RandomHelper.Range( minMissions, maxMissions );
        }

        return finalMissions;
    }


    public bool IsTutorialMission() {
        MissionData mission = GetCurrentMission();
        if ( mission == null ) {
            return false;
        }
        if ( mission.mode != Modes.Campaign ) {
            return false;
        }
        // Tutorial missions are missions 1 to 3 of campaign 1 in Campaign mode.
        if ( mission.campaignNumber != 1 ) {
            return false;
        }
        if ( mission.number > 3 ) {
            return false;
        }
        return true;
    }

    public bool IsLastTutorialMission() {
        MissionData mission = GetCurrentMission();
        if ( mission == null ) {
            return false;
        }
        if ( mission.mode != Modes.Campaign ) {
            return false;
        }
        if ( mission.campaignNumber != 2 ) {
            return false;
        }
        // The last tutorial mission is the final mission of campaign 2 in Campaign mode.
        if ( mission.number != mission.campaignData.missions.Count ) {
            return false;
        }
        return true;
    }

    public void ResetInstancedMissions() {
        foreach ( var kvp in instancedMissions ) {
            // Pairs each instanced mission id with its start level, the same default that
            // MissionFromSnapshot passes to GetMissionLevel.
            playerData.SetDefaultGenericData( kvp.Key, kvp.Value.startLevel );
        }
    }

    public bool ModeUsesStandaloneCampaigns( Modes mode ) {
        // This is true for every mode except Campaign and Elite, including All and Invalid.
        if ( ModeUsesStandaloneMissions( mode ) ) {
            return true;
        }
        if ( mode != Modes.Campaign && mode != Modes.Elite ) {
            return true;
        }
        return false;
    }

    public bool ModeUsesStandaloneMissions( Modes mode ) {
        if ( mode == Modes.Trials ) {
            return true;
        }
        if ( mode == Modes.Timed ) {
            return true;
        }
        return false;
    }

    public bool MissionIsPlayable( MissionData mission ) {
        if ( dataManager.missionsCheat ) {
            return true;
        }
        // With the cheat off, a completed Crusade mission is never playable.
        if ( mission.mode == Modes.Crusade && mission.stateCompleted ) {
            // Can't play completed crusades
            return false;
        }
        if ( ModeUsesStandaloneMissions( mission.mode ) ) {
            return true;
        }
        // Only Trials and Timed count as standalone missions, so this first-mission rule applies
        // to the other non-Campaign, non-Elite modes such as Crusade and PVP.
        if ( ModeUsesStandaloneCampaigns( mission.mode ) && mission.number == 1 ) {
            return true;
        }
        // Otherwise the previous mission must be completed. Looking it up may load or generate a
        // campaign through GetCampaign.
        MissionData earlierMission = PreviousMission( mission );
        if ( earlierMission != null && !earlierMission.stateCompleted ) {
            return false;
        }
        return true;
    }

    public IdleNumber GoldFromMissionNumber( Modes mode, int missionNumber ) {
        IdleNumber finalValue = 0f;
        // GetMission may load several campaigns, so all are cleared after the gold is summed. The
        // mission object must not be kept afterwards.
        MissionData mission = GetMission( missionNumber, mode );
        if ( mission == null ) {
            return finalValue;
        } 
        finalValue = GoldFromMission( mission );
        ClearLoadedCampaigns();
        return finalValue;
    }

    public IdleNumber GoldFromMission( MissionData mission ) {
        IdleNumber finalValue = 0f;
        if ( mission == null ) {
            return finalValue;
        }
        // Each encounter adds its enemy count times the mission's gold per enemy, both shaved
        // first. A mission with no encounters gives 0.
        foreach ( var encounter in mission.encounters ) {
            finalValue += encounter.numEnemies.Shave() * mission.goldPerEnemy.Shave();
        }
        return finalValue;
    }
}
