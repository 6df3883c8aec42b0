using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using BrainCloud;

public class OnlineClient : MonoBehaviour
{
	public bool debugSeasonEnds;
	public bool debugSeasonRewards;

	// BrainCloud Error Codes
	// http://getbraincloud.com/apidocs/wp-content/uploads/sites/3/2015/11/StatusCodes.html

	// There are unused error codes here for reference.

	public static readonly int Error_NoAccount = 40208; // “Error Authenticating user profile: No account exists for username*”.

	// We want to pass backend failures through
	public static readonly int Error_NoLeaderboard = 500; // “Error: no leaderboard data available”. This means the leaderboard server is having issues.
	public static readonly int Error_Timeout = 900; // This means many things, but mostly indicates the player's connection is giving up.

	public static readonly int Reason_NullSession = 40426; // "Error 40426 Authentication session is null"
	public static readonly int Reason_SessionExpired = 40303; // “Error Authenticating user profile: Session has expired *”
	public static readonly int Reason_NoSession = 40304; // “Error Authenticating user profile: No session”
	public static readonly int Reason_SessionRequired = 40306; // “Error Authenticating user profile: A currently valid session is required”
	public static readonly int Reason_LoggedOut = 40356; // "Error Authenticating user profile: User previously logged out *"
	public static readonly int Reason_MergeProfiles = 40212; // Warning. The player is trying to login with profile A while playing under profile B. We need to explicitly merge.
	public static readonly int Reason_SwitchingProfiles = 40207; // We are trying to attach a profile to an ID that already has one associated with it. Something fishy is likely happening.
	public static readonly int Reason_DuplicateIdentityType = 40211; // We are trying to attach a profile to something that already has a profile attached to it. Something fishy is likely happening.

	public static readonly int Reason_Timeout = 90001; //PLATFORM_REQUEST_TIMEOUT timeout
	public static readonly int Reason_FacebookError = 500010; // Some facebook reason

	/// <summary>
	/// These codes trigger reauthentication in CheckExpired. Reason_Timeout is retried instead.
	/// </summary>
	public static readonly int[] Error_Reauthenticate = { Reason_SessionExpired, Reason_NoSession, Reason_SessionRequired, Reason_LoggedOut, Reason_FacebookError };

	// Our Error codes
	public static readonly int Error_Ours_OK = 0;
	public static readonly int Error_Ours_EntityDoesNotExist = 404; // This one isnt ours, it's the API.
	public static readonly int Error_Ours_EntityInvalid = 403; // This one isnt ours, it's the API.
	public static readonly int Error_Ours_CouldNotGetEntities = 503; // This means we retried after a fail and still couldn't get a PlayerData as well as a PlayerStatistics.
	public static readonly int Error_Ours_SaveDataInvalid = 400; // This means even though we got data, the data we got was invalid. ie a new save with no gold and no boosts, or a load that fails to deserialise

	// No season. If no rewards were downloaded from the server, we set this error code.
	public static readonly int Error_Ours_NoOnlineSeason = 401;

	// Current save data game version doesn't match the account it's trying to get saved to
	public static readonly int Error_Ours_MismatchedGameVersion = 505;

	// Server gave a response we couldnt handle
	public static readonly int Error_Ours_StatisticsResponseInvalid = 502;

	// We got errors when trying to sign in
	public static readonly int Error_Ours_CouldntGetPlayerData = 504;
	public static readonly int Error_Ours_CouldntCreatePlayerData = 506;
	public static readonly int Error_Ours_CouldntUpdatePlayerData = 507;

	// Onlineclient is busy doing something it can't text the value of
	public static readonly int Error_Ours_Busy = 508;

	// Source data that we're trying to save, failed (i think) to serialise/deserialise for the protocol we were trying.
	public static readonly int Error_Ours_SourceDataInvalid = 509;

	public static readonly int Error_Ours_UploadsDisabled = 510;

	public static readonly int[] Error_CreateEntity = { Error_Ours_EntityDoesNotExist };

	public static string PlayerDataEntity = "playerdata"; // BrainCloud account entities
	public static string PlayerRatingKey = "rating"; // BrainCloud rating/stats key

	public static string OnlineSeasonKey = "season"; // The online season a player is on

	public static bool showLog = true;
	public static bool writeLog = true;

	public static string SharedRead = "{\"other\":1}";
	public static string SharedReadWrite = "{\"other\":2}";
	public static string EmptyJSON = "{}";

	public static readonly string[] AbbreviatedMonths = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

	public static readonly string[] DisallowedFreeHeroIds = { "C004_GoblinWarrior_Twitch", "C024_KnightErrant_SirKnight", "C027_Sorcerer_Mystikai" };

	/// <summary>
	/// RewardTokenAmounts, RewardTierBreakpoints, RelicsRewardStrings and GemsRewardStrings are
	/// parallel: index 0 is tier 1, the top 5%.
	/// </summary>
	public static readonly int[] RewardTokenAmounts = { 20, 15, 10, 7, 4 };
	public static readonly float[] RewardTierBreakpoints = { 5f, 25f, 50f, 75f, 100f };
	public static readonly string[] RelicsRewardStrings = { "Currency,Relics,20", "Currency,Relics,15", "Currency,Relics,10", "Currency,Relics,5", "Currency,Relics,1" };
	public static readonly string[] GemsRewardStrings = { "Currency,Gems,200", "Currency,Gems,125", "Currency,Gems,75", "Currency,Gems,50", "Currency,Gems,25" };

	public static readonly Leaderboard.LeaderboardType[] GeneratedSeasonTypes = { Leaderboard.LeaderboardType.Arena, Leaderboard.LeaderboardType.MissionLevel };
	/// <summary>
	/// Matches the length of GeneratedSeasonTypes.
	/// </summary>
	public static readonly int NumRewardSeasonTypes = 2;

	public static readonly string ChristmasDay = "25/Dec";
	public static readonly string SantaId = "N001_Santa";

	public DataManager dataManager;
	public MainMenu mainMenu;
	public Matchmaking matchmaking;
	public BattleMenu popovers;
	public FacebookHelper facebook;
	public AuthenticationManager authenticationManager;

	public TSVParser rewardsParser;
	public TSVParser seasonsParser;

	private List<SeasonData> seasons = new List<SeasonData>();
	private Dictionary<Leaderboard.LeaderboardType, List<RewardTierData>> rewardTiers = new Dictionary<Leaderboard.LeaderboardType, List<RewardTierData>>();

	public readonly uint NumGeneratedRewardTiers = 5;
	public readonly ItemsManager.Rarity MinimumGeneratedRarity = ItemsManager.Rarity.Rare;

	public bool simulateLeaderboardFailure;
	public bool simulateRankingFailure;

	public bool gotOnlineData; // when we know this is true, we know we've got good data from the server
	public bool onlineDataError; // we have a flag for this so we know that we 'attempted' to load object data
	public bool offlineUploadsAllowed; // uploading content to a entity thats not public adn can only be changed by the server (that's us)

	public JSONHolder braincloudUserData = new JSONHolder();

	private string profileId = string.Empty; // This is our user/profile id on the server.
	private bool uploadsAllowed = true; // whether we save stuff to the server at all

	private DateTime debugSeasonEndsDateTime = DateTime.Now;

	private bool unclaimedRewardsWeCannotClaim; // When this is set, we don't atempt to claim anymore. Once rewards have been claimed, we stay offline

	private bool initialisedBrainCloud;
	private bool shouldGoOffline;

	private static bool authenticatedFacebook = false;

	private bool authenticatedOnce;

	private Dictionary<string,string> globalProperties;

	// The brainCloud settings are setup in /Settings/Resources
	// http://getbraincloud.com/apidocs/apiref/#bc-authenticate //"brainCloud/brainCloudSettings"
	private void Awake()
	{
		InitialiseBrainCloud();
	}

	public void InitialiseBrainCloud() 
	{
		// Runs once per instance, whether from Awake or from an earlier direct call.
		if( initialisedBrainCloud ) 
		{
			return;
		}
		initialisedBrainCloud = true;

		string serverUrl = BrainCloudUnity.BrainCloudSettings.Instance.DispatcherURL;
		string version = AssetsManager.CurrentVersionString();
		string gameId = "YOUR_APP_ID";
		string secretKey = "YOUR_APP_SECRET";
		BrainCloudWrapper.Initialize( serverUrl, secretKey, gameId, version );
	}

	// Call ParseData on the specific OnlineClient you want to use it on
	public void ParseData()
	{
		if( seasonsParser != null )
		{
			List<Dictionary<string, string>> parsedDataSeasons = seasonsParser.Parse();
			CreateSeasonsFromData( parsedDataSeasons );
		}

		if( rewardsParser != null )
		{
			List<Dictionary<string, string>> parsedDataRewards = rewardsParser.Parse();
			CreateRewardTiersFromData( parsedDataRewards );
		}

		// Order matters. Reward rows look up their season by number, so seasons load first.
		// Generation reads the last season and its rewards, so it runs last.
		GenerateSeasonsIfShould();
	}

	public string GetPlayerName()
	{
		JSONObject userData = braincloudUserData.GetData();
		if( userData == null )
		{
			return string.Empty;
		}

		if( userData.keys.Contains( "playerName" ) )
		{
			return JsonIdleHelper.SanitiseStringExtents( userData[ "playerName" ].ToString() );
		}
		return string.Empty;
	}

	// For initial seasons (not generated)
	private void CreateSeasonsFromData( List<Dictionary<string,string>> data )
	{
		for( int i = 0; i < data.Count; i++ )
		{
			Dictionary<string, string> dataBlob = data[ i ];
			CreateSeasonFromData( dataBlob );
		}

		if( dataManager.onlineSeasonCheat )
		{
			ForceCurrentSeason();
		}
	}

	private void ForceCurrentSeason()
	{
		SeasonData currentSeason = CurrentSeason();
		if( currentSeason != null )
		{
			// we are in a current season
			return;
		}

		SeasonData previousSeason = PreviousSeason();
		if( previousSeason == null )
		{
			// we dont have a previous season
			return;
		}

		// Stretches the latest ended season to the midnight after today, so that a season is
		// current. Nothing happens when a season is already current or none has ended.
		previousSeason.end = UnbiasedTime.Instance.Now().Date + TimeSpan.FromDays( 1 );
		return;
	}

	public string GlobalPropertyString( string key )
	{
		string value = string.Empty;
		// globalProperties stays null until GetGlobalProperties succeeds, so these getters must
		// not run before then.
		if( !globalProperties.ContainsKey( key ) )
		{
			return value;
		}

		value = globalProperties[ key ];
		return value;
	}

	public int GlobalPropertyInt( string key )
	{
		// Returns -1 for a missing or unparsable value, which cannot be told apart from a stored
		// -1.
		int value = -1;
		if( !globalProperties.ContainsKey( key ) )
		{
			return value;
		}

		string valueString = globalProperties[ key ];
		if( !int.TryParse( valueString, out value ) )
		{
			value = -1;
		}
		return value;
	}

	public float GlobalPropertyFloat( string key )
	{
		float value = -1f;
		if( !globalProperties.ContainsKey( key ) )
		{
			return value;
		}

		string valueString = globalProperties[ key ];
		// The value is read with a dot as the decimal separator, whatever the device's culture.
		if( !float.TryParse( valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out value ) )
		{
			value = -1;
		}
		return value;
	}


	// Test: 07/Jun/2018 00:00 to 07/Jun/2018 02:05
	private void CreateSeasonFromData( Dictionary<string, string> data )
	{
		string dateStart = TSVParser.SafelyGetDataString( data, "StartDate" );
		// A cell like "00:00" becomes "00:00:00.000" before parsing, and the parsed time is
		// converted to UTC.
		string timeStart = TSVParser.SafelyGetDataString( data, "StartTime" ) + ":00.000";
		DateTime start = TimeManager.ParseDateTime( dateStart + " " + timeStart ).ToUniversalTime();

		string dateEnd = TSVParser.SafelyGetDataString( data, "EndDate" );
		string timeEnd = TSVParser.SafelyGetDataString( data, "EndTime" ) + ":00.000";
		DateTime end = TimeManager.ParseDateTime( dateEnd + " " + timeEnd ).ToUniversalTime();

		// A missing Season cell gives 0, and a non-numeric one throws.
		int number = int.Parse( TSVParser.SafelyGetDataString( data, "Season", "0" ) );

		if( debugSeasonEnds )
		{
			// Each future season shrinks to two minutes, followed by a one-minute gap, chained
			// through debugSeasonEndsDateTime so that season ends arrive in quick succession.
			if( start >= DateTime.Now )
			{
				start = debugSeasonEndsDateTime;
				end = start + TimeSpan.FromMinutes( 2 );
				debugSeasonEndsDateTime = end + TimeSpan.FromMinutes( 1 );
			}
		}

		// Null means the row has no positive number and matches no loaded season by number or by
		// exact start and end. Such rows are skipped.
		SeasonData seasonData = CreateSeasonDataIfShould( number, start, end );
		if( seasonData == null )
		{
			return;
		}

		seasonData.nameUnlocalised = TSVParser.SafelyGetDataString( data, "Name" );
		seasonData.name = Localisation.LocString( seasonData.nameUnlocalised );
		seasonData.freeHeroId = TSVParser.SafelyGetDataString( data, "FreeHero" );

		seasons.Add( seasonData );
	}

	// Call GenerateSeasons after all the rewards/season data has been downloaded. It will generate new seasons after the downloaded seasons
	// if they don't cover the next few weeks. This happens locally and doesn't require an online call. By doing this, all online clients generate the same seasons.
	private void GenerateSeasonsIfShould()
	{
		DateTime now = UnbiasedTime.Instance.Now();
		// Requires at least one loaded season, since an empty list throws here. Generation starts
		// only once the last season has ended, and the do-while below then always adds at least
		// one season.
		SeasonData lastSeason = seasons[ seasons.Count - 1 ];
		if( lastSeason.end > now )
		{
			// We've got enough seasons covering the next few weeks
			return;
		}

		// The first new season number also seeds RandomHelper. Every client that starts from the
		// same last season therefore draws the same heroes, and the generated seasons agree
		// without a server call.
		int nextNumber = lastSeason.number + 1;

		// Make sure we have a day between seasons
		const int breakBetweenDays = 1;
		TimeSpan breakBetween = TimeSpan.FromDays( breakBetweenDays );

		// Duration of each generated season
		const int durationHours = 170;
		TimeSpan durationBetween = TimeSpan.FromHours( durationHours );

		int summaryPopoverDurationDays = 14;
		TimeSpan summaryPopoverDuration = TimeSpan.FromDays( summaryPopoverDurationDays );

		// Start the first new season after the last season ended
		DateTime startDate = lastSeason.end;
		startDate = startDate.Add( breakBetween );

		// Keep generating seasons until we have enough for the sumary popover duration
		DateTime genNow = now;

		// Randomise for each online client
		RandomHelper.SetSeed( nextNumber );

		// For heroes that must repeat every season
		List<string> heroesUsed = new List<string>();

		// Worked example: the last season ends 1 Jan 00:00, so the first new one runs from 2 Jan
		// 00:00 to 9 Jan 02:00 (170 hours) and the next starts 10 Jan 02:00. Seasons keep being
		// added until one ends more than 14 days after now.
		do
		{
			genNow = startDate.Add( durationBetween );
			// Only Christmas of the start year is checked. A season counts as festive when that
			// day's midnight lies between its start and end, both inclusive.
			string christmasStr = ChristmasDay + "/" + startDate.Year.ToString();
			DateTime christmas = TimeManager.ParseDateTime( christmasStr + " 00:00:00.000" ).ToUniversalTime();
			bool dateWithinStartEnd = false;
			if( christmas >= startDate && christmas <= genNow )
			{
				dateWithinStartEnd = true;
			}

			// Create new season
			SeasonData newSeason = new SeasonData();
			newSeason.number = nextNumber;
			newSeason.start = startDate;
			newSeason.end = genNow;

			newSeason.nameUnlocalised = "[[SEASON]] " + nextNumber;
			newSeason.name = Localisation.LocString( newSeason.nameUnlocalised );

			// Pick a new hero
			string lastHeroId = lastSeason.freeHeroId.ToLower();
			// Rerolls until the hero differs from the last season's free hero and is not in
			// DisallowedFreeHeroIds, both compared case-insensitively. The hero table must hold at
			// least one such hero, or this loop never ends.
			while( true )
			{
				newSeason.freeHeroId = DataManager.Instance.heroes.RandomHeroId();
				string lowerHeroId = newSeason.freeHeroId.ToLower();
				if( lowerHeroId == lastHeroId )
				{
					continue;
				}

				bool disallowed = false;
				for( int i = 0; i < DisallowedFreeHeroIds.Length; i++ )
				{
					if( lowerHeroId == DisallowedFreeHeroIds[ i ].ToLower() )
					{
						disallowed = true;
						break;
					}
				}
				if( disallowed == false )
				{
					break;
				}
			}

			// Make sure to get the rewards from the previous season, to use that hero
			heroesUsed.Clear();
			List<ItemsManager.Rarity> tokenRarities = new List<ItemsManager.Rarity>();
			// heroesUsed is cleared for each new season. It first gathers the token heroes the
			// previous season handed out, so the new reward heroes differ from them. It then
			// gathers the heroes chosen here, so the two leaderboard types get different heroes.
			for( int i = 0; i < GeneratedSeasonTypes.Length; i++ )
			{
				Leaderboard.LeaderboardType type = GeneratedSeasonTypes[ i ];
				// There is one entry per generated type. It stays Common when that type has no
				// tiers or gave no fragment last season, and it is passed to RandomHeroId
				// alongside MinimumGeneratedRarity.
				tokenRarities.Add( ItemsManager.Rarity.Common );

				List<RewardTierData> rewardTiers = null;
				if( this.rewardTiers.ContainsKey( type ) )
				{
					rewardTiers = this.rewardTiers[ type ];
				}
				else
				{
					continue;
				}

				// Scans tiers from the newest backwards and stops at the first tier of the last
				// season that holds a fragment, so at most one hero per type is taken.
				for( int d = rewardTiers.Count - 1; d >= 0; d-- )
				{
					bool foundRewardsFromLastSeason = false;
					RewardTierData tierData = rewardTiers[ d ];
					if( tierData.season.number == lastSeason.number )
					{
						for( int r = 0; r < tierData.rewards.Count; r++ )
						{
							MelneroItemStub stub = tierData.rewards[ r ];
							if( stub.itemType == ItemsManager.ItemType.Fragment )
							{
								// Throws if the fragment id is not in the hero table.
								HeroData heroData = DataManager.Instance.heroes.HeroFromId( stub.fragmentId );
								tokenRarities[ i ] = heroData.startingRarity;

								string heroId = stub.fragmentId.ToLower();
								if( heroesUsed.Contains( heroId ) == false )
								{
									heroesUsed.Add( heroId );
								}
								foundRewardsFromLastSeason = true;
								break;
							}

							if( foundRewardsFromLastSeason )
							{
								break;
							}
						}
					}

					if( foundRewardsFromLastSeason )
					{
						break;
					}
				}
			}

			// Add the reward tiers
			for( int i = 0; i < GeneratedSeasonTypes.Length; i++ )
			{
				Leaderboard.LeaderboardType type = GeneratedSeasonTypes[ i ];

				List<RewardTierData> rewardTiers = null;
				if( this.rewardTiers.ContainsKey( type ) )
				{
					rewardTiers = this.rewardTiers[ type ];
				}
				else
				{
					rewardTiers = new List<RewardTierData>();
				}

				// Pick a new hero for the rewards
				string heroIdForRewards = string.Empty;
				for( int rerolls = 0; ; rerolls++ )
				{
					// In a Christmas season both types get Santa, and Santa is not added to
					// heroesUsed. Outside Christmas, Santa is rerolled away.
					if( dateWithinStartEnd )
					{
						heroIdForRewards = SantaId;
						break;
					}
					heroIdForRewards = DataManager.Instance.heroes.RandomHeroId( MinimumGeneratedRarity, tokenRarities[ i ] );
					if( dateWithinStartEnd == false && ( heroIdForRewards.ToLower() == SantaId.ToLower() ) )
					{
						continue;
					}
					string heroId = heroIdForRewards.ToLower();
					// When every hero that fits has been used (a small hero table), a used one is taken
					// rather than rerolling for ever.
					if( heroesUsed.Contains( heroId ) && rerolls < 100 )
					{
						continue;
					}

					heroesUsed.Add( heroId );
					break;
				}

				// Tier d+1 uses entry d of the breakpoint and amount arrays, so this count must
				// not exceed their length of 5. Tier 1 (top 5%) gets 20 tokens, 20 relics and 200
				// gems. Tier 5 (up to 100%) gets 4, 1 and 25.
				for( int d = 0; d < NumGeneratedRewardTiers; d++)
				{
					RewardTierData rewardData = new RewardTierData();
					rewardData.number = d + 1;
					rewardData.season = newSeason;
					rewardData.percentageBreakpoint = RewardTierBreakpoints[ d ];

					// Add rewards for the matching tier 
					string stubString = "Token," + heroIdForRewards + "," + RewardTokenAmounts[ d ];
					// Builds stubs such as "Token,N001_Santa,20" for tier 1 of a Christmas season.
					MelneroItemStub rewardStub = dataManager.items.ItemStubFromString( stubString );
					// Stubs that fail to build are left out, so a tier may hold fewer than three
					// rewards.
					if( rewardStub != null )
					{
						rewardData.rewards.Add( rewardStub );
					}
					rewardStub = dataManager.items.ItemStubFromString( RelicsRewardStrings[ d ] );
					if( rewardStub != null )
					{
						rewardData.rewards.Add( rewardStub );
					}
					rewardStub = dataManager.items.ItemStubFromString( GemsRewardStrings[ d ] );
					if( rewardStub != null )
					{
						rewardData.rewards.Add( rewardStub );
					}

					rewardTiers.Add( rewardData );
				}

				// Update the reward tiers
				this.rewardTiers[ type ] = rewardTiers;
			}

			// Got enough data, Add the new season to the end
			seasons.Add( newSeason );

			// Start making the next season
			lastSeason = newSeason;
			nextNumber++;
			startDate = genNow.Add( breakBetween );
		} while( genNow <= now + summaryPopoverDuration );
	}

	private void CreateRewardTiersFromData( List<Dictionary<string, string>> data )
	{
		for( int i = 0; i < data.Count; i++ )
		{
			Dictionary<string, string> dataBlob = data[ i ];

			CreateRewardTierFromData( dataBlob );
		}
	}

	private void CreateRewardTierFromData( Dictionary<string, string> data )
	{
		RewardTierData rewardTierData = new RewardTierData();

		// A missing Season cell gives 0, which matches no season. A non-numeric cell throws.
		int number = int.Parse( TSVParser.SafelyGetDataString( data, "Season", "0" ) );
		SeasonData seasonData = SeasonFromNumber( number );
		// The rewards won't match to their season without a number
		if( seasonData == null )
		{
			return;
		}

		rewardTierData.number = int.Parse( TSVParser.SafelyGetDataString( data, "Tier", "-1" ) );
		// The rewards won't match if they have no tier
		if( rewardTierData.number <= 0 )
		{
			return;
		}

		rewardTierData.season = seasonData;
		// Defaults to 100 when absent. float.Parse throws on text it cannot read.
		rewardTierData.percentageBreakpoint = float.Parse( TSVParser.SafelyGetDataString( data, "Rank Percentage Required", "100.0" ), CultureInfo.InvariantCulture );

		// Reward 1...N
		int i = 1;
		// Reads Reward1, Reward2 and so on, stopping at the first missing or empty column, so a
		// gap hides every later reward.
		while( true )
		{
			string rewardId = "Reward" + i.ToString();

			if( data.ContainsKey( rewardId ) == false )
			{
				break;
			}

			string rewardString = TSVParser.SafelyGetDataString( data, rewardId,string.Empty );
			if( rewardString.Length <= 0 )
			{
				break;
			}

			MelneroItemStub stub = dataManager.items.ItemStubFromString( rewardString );
 			if( stub != null )
			{
				rewardTierData.rewards.Add( stub );
			}

			i++;
		}

		// A tier with no valid reward is not stored.
		if( rewardTierData.rewards.Count <= 0 )
		{
			return ;
		}

		Leaderboard.LeaderboardType type = Leaderboard.LeaderboardType.Arena;
		string typeString = TSVParser.SafelyGetDataString( data, "Type", string.Empty );
		if( typeString != string.Empty )
		{
			// Matched case-insensitively, and an unknown name throws. A missing Type means Arena.
			type = ( Leaderboard.LeaderboardType ) Enum.Parse( typeof( Leaderboard.LeaderboardType ), typeString, true );
		}

		List<RewardTierData> rewardTiers = null;
		if( this.rewardTiers.ContainsKey( type ) )
		{
			rewardTiers = this.rewardTiers[ type ];
		}
		else
		{
			rewardTiers = new List<RewardTierData>();
		}

		rewardTiers.Add( rewardTierData );
		this.rewardTiers[ type ] = rewardTiers;
	}

	public SeasonData CreateSeasonDataIfShould( int number, DateTime start, DateTime end )
	{
		SeasonData actualData = null;
		if( number > 0 )
		{
			foreach( SeasonData seasonData in seasons.ToList() )
			{
				if( seasonData.number == number )
				{
					actualData = seasonData;
					break;
				}
			}
		}

		if( actualData == null )
		{
			foreach( SeasonData seasonData in seasons.ToList() )
			{
				if( seasonData.start == start && seasonData.end == end )
				{
					actualData = seasonData;
					break;
				}
			}
		}

		// Returns null only when the number is not positive and nothing matched. Otherwise a new
		// SeasonData carrying the given number, start and end is returned.
		if( actualData == null && number <= 0 )
		{
			return null;
		}

		return new SeasonData()
		{
			number = number,
			start = start,
			end = end
		};
	}

	public List<SeasonData> AllSeasons()
	{
		List<SeasonData> copy = new List<SeasonData>();
		// Callers get a copy of the list, so they cannot change it, but the SeasonData objects are
		// shared.
		copy.AddRange( seasons );
		return copy;
	}

	public SeasonData CurrentSeason() 
	{
		DateTime now = UnbiasedTime.Instance.Now();
		SeasonData currentSeason = null;
		foreach( SeasonData season in seasons.ToList() )
		{
			// Both bounds are inclusive. With overlapping seasons, the first in list order wins.
			if( season.start > now )
			{
				continue;
			}

			if( season.end < now )
			{
				continue;
			}

			currentSeason = season;
			break;
		}

		return currentSeason;
	}

	public SeasonData NextSeason() 
	{
		DateTime now = UnbiasedTime.Instance.Now();
		SeasonData nextSeason = null;
		foreach( SeasonData season in seasons.ToList() )
		{
			if( season.start < now )
			{
				continue;
			}

			// Keeps the earliest start not before now. On equal starts, the later entry in the
			// list replaces the earlier one.
			if( nextSeason != null && season.start > nextSeason.start )
			{
				continue;
			}

			nextSeason = season;
		}

		return nextSeason;
	}

	public SeasonData PreviousSeason() 
	{
		DateTime now = UnbiasedTime.Instance.Now();
		SeasonData previousSeason = null;
		// Walks from the end, so the last ended season in list order is returned. A season ending
		// exactly now is still current, not previous.
		for( int i = seasons.Count-1; i >= 0; i-- )
		{
			SeasonData season = seasons[ i ];
			if( season.start > now )
			{
				continue;
			}

			if( season.end >= now )
			{
				continue;
			}

			previousSeason = season;
			break;
		}

		return previousSeason;
	}

	public SeasonData SeasonFromNumber( int number )
	{
		foreach( SeasonData season in seasons )
		{
			if( season.number == number )
			{
				return season;
			}
		}
		return null;
	}

	public string GetOnlineProfileId()
	{
		return profileId;
	}

	public void SetOnlineProfileId( string newProfileId )
	{
		profileId = newProfileId;
	}

	// we're good to go! we've got stuff to download
	public bool OnlineAvailable()
	{
		if( !dataManager.playerData.FeatureAvailable( "Online" ) ) 
		{
			return false;
		}

		return true;
	}

	public void SetShouldGoOffline( bool shouldGo )
	{
		shouldGoOffline = shouldGo;
	}

	public bool GoOfflineIfShould()
	{
		if( !shouldGoOffline ) 
		{
			return false;
		}
		// The flag is cleared before switching, so one request causes one switch.
		SetShouldGoOffline( false );
		GoOffline( true );
		return true;
	}

	public bool HaveRealUser() 
	{
		return authenticationManager.HaveRealUser();
	}

	public bool ClickedSeason() 
	{
		if( Offline() ) 
		{
			SeasonData currentSeason = CurrentSeason();

			// first we handle the case where we dont have an account
			if( !HaveRealUser() ) 
			{
				if( currentSeason == null )
				{
					return false;
				}
				else 
				{
					authenticationManager.AuthenticateOrPromptAndDownloadDataIfShould( true, null );
					return true;
				}
			}

			// if they are a real user, but they're still authenticating
			if( !Authenticated() ) 
			{
				// Once authentication finishes, the callback reruns this method. False is returned
				// now because nothing has opened yet.
				authenticationManager.AuthenticateOrPromptAndDownloadDataIfShould( true, ()=> {
					// recall ourselfs
					ClickedSeason();
				});

				return false;
			}

			// when we're authenticated
			if( !gotOnlineData ) 
			{
				return false;
			}

			// when we got an error when getting data, try again
			if( onlineDataError ) 
			{
				// Invoke finds the method by name, so renaming GetRemoteSeasonData breaks this
				// retry without a compile error.
				Invoke( "GetRemoteSeasonData", 0.1f );
				return false;
			}


			// if we got the seasons, and they're ended, show rewards if we can
			if( SeasonEnded() ) 
			{
				ShowSeasonRewards();
				return true;
			}

			// we have  season, 
			if( currentSeason == null || (bool)AuthenticationManager.ShadowBanned )
			{
				// if there are no current seasons, challenages should not have been availables
				return false;
			}

			// save the player data so we can export the heroes easier
			dataManager.playerData.SetDataModeAndReload( PlayerData.DataMode.Online );


			// CanPlayOnline checks Online(), so it only passes because the mode was switched to
			// Online above.
			if( CanPlayOnline() ) 
			{
				GoOnline( true );
				if( !dataManager.timeManager.LoadBattleSnapshot() )
				{
					ShowMainMenu();
				}
			}
			else 
			{
				// Falling back restores Offline and clears the mode stack, so no later restore
				// returns to Online.
				dataManager.playerData.SetDataModeAndReload( PlayerData.DataMode.Offline );

				dataManager.playerData.ClearDataModeStack();
				ShowOnlineSetup();
			}

		}
		else if( Online() ) 
		{
			// Online progress is uploaded before switching back to offline data.
			dataManager.saveManager.ResetOnlineUploadLimit();
			dataManager.saveManager.SaveRemoteData();

			GoOffline( true );
			if( !dataManager.timeManager.LoadBattleSnapshot() )
			{
				ShowMainMenu();
			}
		}

		return true;
	}

	private void GetRemoteSeasonData() 
	{
		gotOnlineData = false;
		dataManager.saveManager.GetRemoteSaveData( false, true );
	}

	public void GoOffline( bool changeTheme ) 
	{
		ChangeOnlineStatus( PlayerData.DataMode.Offline, changeTheme );
		ColorTextForOnline( false );
	}

	public void GoOnline( bool changeTheme ) 
	{
		ChangeOnlineStatus( PlayerData.DataMode.Online, changeTheme );
		dataManager.playerData.VerifyUnlockedHeroesInOnlineOfflineModes();
		ColorTextForOnline( true );
	}

	private void ChangeOnlineStatus( PlayerData.DataMode newMode, bool changeTheme ) 
	{
		dataManager.playerData.SetDataModeAndReload( newMode ); // IsOnline()
		// Loaded campaigns are dropped so they are reloaded for the new mode.
		dataManager.missions.ClearLoadedCampaigns();

		if( changeTheme ) 
		{
			mainMenu.SetTheme();
		}
	}

	private void ColorTextForOnline( bool isOnline ) 
	{
		Color color = isOnline ? mainMenu.onlineTextColor : mainMenu.offlineTextColor;

		foreach( TMPro.TextMeshProUGUI mesh in mainMenu.textToColorWhenOnline )
		{
			mesh.color = color;
		}

		foreach( TMPro.TextMeshProUGUI mesh in mainMenu.topBar.textToColorWhenOnline )
		{
			mesh.color = color;
		}

		mainMenu.topBar.dailyButton.text.color = color;
		mainMenu.topBar.backButton.text.color = color;
		mainMenu.topBar.heroesButton.text.color = color;
		mainMenu.topBar.inventoryButton.text.color = color;
		mainMenu.topBar.achievementsButton.text.color = color;
		mainMenu.topBar.shopButton.text.color = color;
	}

	public bool CanPlayOnline() 
	{
		if( !Online() ) 
		{
			return false;
		}

		if( !dataManager.playerData.FeatureAvailable( "Online" ) ) 
		{
			return false;
		}

		PlayerSaveData onlineData = dataManager.playerData.GetSaveData( PlayerData.DataMode.Online );
		List<string> onlineHeroes = PlayerData.GetOnlineHeroes( onlineData );
		if( onlineHeroes == null || onlineHeroes.Count <= 0 ) 
		{
			return false;
		}

		int onlineSeason = PlayerData.GetOnlineSeason( onlineData );
		if( onlineSeason <= 0 )
		{
			return false;
		}

		return true;
	}

	public bool SeasonEnded()
	{
		PlayerSaveData onlineData = dataManager.playerData.GetSaveData( PlayerData.DataMode.Online );
		int onlineSeason = PlayerData.GetOnlineSeason( onlineData );
		if( onlineSeason <= 0 ) 
		{
			return false;
		}

		SeasonData seasonData = SeasonFromNumber( onlineSeason );
		if( seasonData == null || debugSeasonRewards ) 
		{
			return true;
		}

		DateTime now = UnbiasedTime.Instance.Now();
		// A season number not in the list, or debugSeasonRewards, counts as ended so rewards can
		// be shown. Season 0 means no season was joined and never counts as ended.
		if( now < seasonData.end ) 
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Remote saves stay off while the online data is reset, so the half-built state is not
	/// uploaded. They are re-enabled only when the flag returned by DisableRemoteSaves is true.
	/// </summary>
	public void EnterOnlineSeason( List<HeroData> heroesList, Action onComplete, Action<int> onFailed )
	{
		// for saving "blank" data to the old server..
		bool previouslyEnabled = dataManager.saveManager.DisableRemoteSaves();

		// the offline to online will be duplicated data if the designers want it that way
		SetupOnlineDataWithHeroes( heroesList );

		Action completeFunc = onComplete;
		Action<int> failedFunc = onFailed;
		PlayerSaveData onlineData = dataManager.playerData.GetSaveData( PlayerData.DataMode.Online );
		dataManager.playerData.VerifySaveData( ref onlineData, PlayerData.DataMode.Online );

		// Every segment is marked dirty so the upload below sends the whole new online save.
		SaveManager.MarkAllDataSegmentsDirty( onlineData );

		// Save the data, or record that it needs to
		if( previouslyEnabled )
		{
			dataManager.saveManager.EnableRemoteSaves();
		}

		// Going online, enabling matchmaking and the analytics report happen only after the upload
		// succeeds. On failure onFailed gets the code instead.
		dataManager.saveManager.UpdateRemoteData( PlayerData.DataMode.Online, null, ()=> {
			GoOnline( true );
			matchmaking.EnableMatchmaking();
			AnalyticsReportHeroesOnline( true );
			if( completeFunc != null )
			{
				completeFunc();
			}
		}, failedFunc );
	}

	private void AnalyticsReportHeroesOnline( bool succeeded )
	{
		string successText = succeeded ? "SUCCESS" : "FAILURE";
		dataManager.playerData.analyticsManager.LogScreen( false, "HeroesOnline_" + successText );
	}

	// Must be called before GoOnline()/GoOffline()
	public void SetupOnlineDataWithHeroes( List<HeroData> heroesList )
	{
		SetHeroesAndReset( heroesList );

		dataManager.playerData.SetDataModeAndReload( PlayerData.DataMode.Online );
		dataManager.playerData.UnlockFeature( "Online" );
		dataManager.playerData.onlineData.valid = true;

		dataManager.playerData.RestoreDataModeAndReload();
	}

	// Must be called before GoOnline()/GoOffline()
	private void SetHeroesAndReset( List<HeroData> heroesList )
	{
		dataManager.playerData.SetDataModeAndReload( PlayerData.DataMode.Online );

		dataManager.ResetGameProgress( false );

		dataManager.playerData.ResetAllHeroData();
		foreach( HeroData hero in heroesList )
		{
			MelneroPlayerHeroData playerHero = dataManager.playerData.Hero( hero.id );
			// Each hero starts with exactly the fragments its unlock needs. TransferStuffToOffline
			// subtracts that amount again.
			playerHero.fragments = hero.fragmentsRequired;
			playerHero.unlocked = true;
			dataManager.playerData.SetHeroData( playerHero );
		}

		// The offline data records only the season number. The online data also records the chosen
		// heroes.
		SetupOnlineSeasonForDataMode( PlayerData.DataMode.Offline, heroesList, false );
		SetupOnlineSeasonForDataMode( PlayerData.DataMode.Online, heroesList, true );
	}

	// Must be called before GoOnline()/GoOffline()
	private void SetupOnlineSeasonForDataMode( PlayerData.DataMode mode, List<HeroData> heroesList, bool setHeroes )
	{
		dataManager.playerData.SetDataModeAndDontReload( mode );

		if( setHeroes ) 
		{
			dataManager.playerData.SetOnlineHeroes( heroesList );
		}

		// Season 0 is stored when the hero list is empty or no season is current, and
		// CanPlayOnline treats that as not playable.
		int currentSeasonNumber = 0;
		if( heroesList.Count > 0 )
		{
			SeasonData seasonData = CurrentSeason();
			if( seasonData != null )
			{
				currentSeasonNumber = seasonData.number;
			}
		}
		dataManager.playerData.SetOnlineSeason( currentSeasonNumber );

		dataManager.playerData.RestoreDataModeAndDontReload();
	}

	public void TransferStuffToOffline() 
	{
		GoOnline( false );
		PlayerSaveData onlineData = dataManager.playerData.GetSaveData( PlayerData.DataMode.Online );
		PlayerSaveData playerData = dataManager.playerData.GetSaveData( PlayerData.DataMode.Offline );

		// Store the online gold from online
		IdleNumber gold = PlayerData.GetGold( onlineData );

		// Store the unused stubs from online
		List<MelneroItemStub> unusedStubs = new List<MelneroItemStub>();
		unusedStubs.AddRange( PlayerData.GetUnusedItemStubs( onlineData ) );

		// Store the used items from the online
		List<MelneroItemStub> usedStubs = new List<MelneroItemStub>();
		usedStubs.AddRange( PlayerData.GetUsedItemStubs( onlineData ) );

		GoOffline( false );
		// Add fragments and xp into offline

		List<MelneroPlayerHeroData> playerDataHeroesList = PlayerData.GetHeroesData( playerData );
		List<MelneroPlayerHeroData> onlineDataHeroesList = PlayerData.GetHeroesData( onlineData );

		List<string> onlineHeroes = PlayerData.GetOnlineHeroes( onlineData );
		// Only heroes already in the offline save receive online progress. Heroes found only
		// online are left behind.
		for( int i = 0; i < playerDataHeroesList.Count; i++ )
		{
			MelneroPlayerHeroData playerHero = playerDataHeroesList[ i ];
			for( int j = 0; j < onlineDataHeroesList.Count; j++ )
			{
				MelneroPlayerHeroData onlineHero = onlineDataHeroesList[ j ];
				// Adds the lifetime XP earned online, not the online hero's current XP.
				if( playerHero.id == onlineHero.id )
				{
					// Combine the heroes' xp/fragments onto the offline heroes
					playerHero.xp += onlineHero.lifetimeXP;

					// The difference in fragments earned should be transferred to the offline data
					HeroData heroData = dataManager.heroes.HeroFromId( playerHero.id );
					if( heroData != null )
					{
						int fragmentsEarned = 0;
						// If the player used the hero, they've consumed fragmetns to unlock them
						if( onlineHeroes.Contains( playerHero.id ) )
						{
							// Heroes taken online began with fragmentsRequired, so only the
							// surplus moves. Example: with 50 required and 80 held online, 30 are
							// added. A zero or negative result adds nothing.
							fragmentsEarned = ( int ) ( onlineHero.fragments - heroData.fragmentsRequired );
						}
						// If they didn't ever unlock it, then don't subtract fragments
						else
						{
							fragmentsEarned = (int)onlineHero.fragments;
						}

						// If thye actually earned something...
						if( fragmentsEarned > 0 )
						{
							playerHero.fragments = playerHero.fragments + fragmentsEarned;
						}
					}

					break;	
				}
			}
		}

		dataManager.playerData.AddGold( gold, playerData, true );
		PlayerData.AddUnusedItemStubs( unusedStubs, playerData );
		// Items used online return to the offline save as unused stubs.
		PlayerData.AddUnusedItemStubs( usedStubs, playerData );

		dataManager.InitDataAfterLoading( true );
	}

	public void ShowMainMenu() 
	{
		dataManager.frontend.ShowScreen( "mainmenu" );
	}

	private void ShowOnlineSetup() 
	{
		dataManager.frontend.ShowScreen( "onlinesetup", true );
	}

	public void ShowSeasonRewards() 
	{
		dataManager.frontend.ShowScreen( "seasonrewards", true );
	}

	public void ShowChallenges() 
	{
		dataManager.frontend.ShowScreen( "pvpchallenges", true );
	}

	private string SecondsFromTime( DateTime then ) 
	{
		DateTime now = UnbiasedTime.Instance.Now();
		TimeSpan diff = then.Subtract( now );
		float seconds = ( float ) diff.TotalSeconds;
		// Times already past show as zero.
		if( seconds < 0 ) 
		{
			seconds = 0;
		}

		float secondsInDay = 60*60*24;
		if( seconds < secondsInDay ) 
		{
			return TimeManager.TimeStringFromSeconds( seconds, true );
		}

		// otherwise, we're in days..
		// eg 1day 12:13:14
		int days = Mathf.FloorToInt( seconds / secondsInDay );
		// Example: 90061 seconds gives 1 day with 3661 seconds left, shown as "1d " followed by
		// the time string for 3661.
		float dayseconds = days * secondsInDay;
		seconds -= dayseconds;

		return "" + days + "d " + TimeManager.TimeStringFromSeconds( seconds, true );
	}

	public string PortalText() 
	{
		string text = string.Empty;

		DateTime now = UnbiasedTime.Instance.Now();

		if( !dataManager.playerData.FeatureAvailable( "Online" ) )
		{
			text = Localisation.LocString( "SEASON" );
		}
		else
		{
			SeasonData season = CurrentSeason();
			if( season != null )
			{
				text += Localisation.LocString( "ONLINE_SEASON_ENDS_IN" );
				// now is reused here as the countdown target.
				now = season.end;
				text = text + "\n" + SecondsFromTime( now );
			}
			else
			{
				season = NextSeason();
				if( season != null )
				{
					text += Localisation.LocString( "ONLINE_SEASON_BEGINS_IN" );
					now = season.start;
					text = text + "\n" + SecondsFromTime( now );
				}
			}
		}

		// Reached when online is unlocked but no season is current or upcoming.
		if(text == string.Empty) 
		{
			text = Localisation.LocString( "UNAVAILABLE" );
		}

		return text;
	}

	public string OnlineSyncingPopupText( ref bool autoRefresh, ref bool autoClick )
	{
		string text = string.Empty;
		autoRefresh = false;
		autoClick = false;

		SeasonData season = CurrentSeason();
		// The checks run in this order. The final branch is reached with data loaded, no error, a
		// current season and no ban, and it still asks for a click.
		if( season == null )
		{
			DateTime now = UnbiasedTime.Instance.Now();
			DateTime start = now;
			season = NextSeason();
			if( season != null )
			{
				text = Localisation.LocString( "ONLINE_SEASON_BEGINS_IN_LONG" );
				start = season.start;
			}

			if( text != string.Empty ) 
			{
				text = text + "\n" + SecondsFromTime( start );
			}
			else 
			{
				text = Localisation.LocString( "ONLINE_NO_SEASON" );
			}
			// With no current season, the popup refreshes itself until one starts.
			autoRefresh = true;
		}
		else if( onlineDataError )
		{
			text = Localisation.LocString( "ONLINE_DATA_ERROR" );
			autoClick = true;
		}
		else if( !gotOnlineData )
		{
			text = Localisation.LocString( "ONLINE_DATA_SYNCING" );
			autoClick = true;
		}
		else if( (bool)AuthenticationManager.ShadowBanned )
		{
			text = Localisation.LocString( "ONLINE_CHEATER" );
		}
		else
		{
			text = Localisation.LocString( "ONLINE_DATA_ERROR" );
			autoClick = true;
		}

		return text;
	}


	public bool CheckExpired( int reasonCode, Action onComplete )
	{
		return CheckExpired( reasonCode, onComplete, (string error)=> {
			OurLog.Log( "CheckExpirerd error: " + error );
		} );
	}


	public bool CheckExpired( int reasonCode, Action onComplete, Action onFailed )
	{
		Action failedFunc = onFailed;
		return CheckExpired( reasonCode, onComplete, (string error)=> {
			OurLog.Log( "CheckExpirerd error: " + error );
			if( failedFunc != null )
			{
				failedFunc();;
			}
		} );
	}

	/// <summary>
	/// A timeout calls onComplete at once to retry and still returns false, so callers that treat
	/// false as failure also report the error. True means reauthentication has started and
	/// onComplete or onFailed will follow.
	/// </summary>
	public bool CheckExpired( int reasonCode, Action onComplete, Action<string> onFailed )
	{
		// Retry straight away on a timeout
		if( ReasonCodeNeedsRetrying( reasonCode ) )
		{
			if( onComplete != null )
			{
				onComplete();
			}
			return false;
		}

		if( !ReasonCodeNeedsReauthenticating( reasonCode ) ) 
		{
			return false;
		}

		string optionalAuth = string.Empty;
		// A Facebook error forces Facebook as the reauthentication method.
		if( reasonCode == Reason_FacebookError ) 
		{
			optionalAuth = "facebook";
		}

		authenticationManager.Reauthenticate( onComplete, onFailed, optionalAuth, string.Empty, string.Empty );
		return true;
	}

	public bool ReasonCodeNeedsReauthenticating( int reasonCode ) 
	{
		foreach( int possibleReason in Error_Reauthenticate )
		{
			if( possibleReason == reasonCode ) 
			{
				return true;
			}
		}

		return false;
	}

	public bool ReasonCodeNeedsRetrying( int reasonCode )
	{
		if( reasonCode == Reason_Timeout )
		{
			return true;
		}

		return false;
	}

	public static string RealMessageFromJSONStatusMessage( string statusMessage )
	{
		// Falls back to the raw message when no status_message field is found.
		JSONObject json = new JSONObject( statusMessage, -2, false, false );
		if( json == null )
		{
			return statusMessage;
		}

		JSONObject statusMessageKey = JsonIdleHelper.ObjectAtPath( json, "status_message" );
		if( statusMessageKey == null )
		{
			return statusMessage;
		}

		return JsonIdleHelper.SanitiseStringExtents( statusMessageKey.ToString() );
	}

	public bool CanSignIntoBraincloud()
	{
		// If they've actually logged in,
		if( !string.IsNullOrEmpty( PlayerData.GetPlayerId() ) )
		{
			return true;
		}

		// otherwise, we cant sign in without a bunch of data
		if( string.IsNullOrEmpty( PlayerData.GetAuthMethod() ) )
		{
			return false;
		}

		// If they are signing in, their auth method will be set.
		if( !string.IsNullOrEmpty( PlayerData.GetTemporaryPlayerId() ) )
		{
			return true;
		}

		return false;
	}

	private void SetGlobalProperties( Dictionary<string,string> newProperties )
	{
		globalProperties = newProperties;
	}

	public void GetGlobalProperties( Action onComplete, Action<string> onFailed, Action onProgress )
	{
		Action completeFunc = onComplete;
		Action<string>  failedFunc = onFailed;
		Action progressFunc = onProgress;
		BrainCloudWrapper.GetBC().GetGlobalAppService().ReadProperties
		(
			( string jsonResponse, object cbObject ) =>
			{
				OurLog.Log( "GetGlobalProperties response: " + jsonResponse );

				Dictionary<string,string> properties = new Dictionary<string, string>();

				JSONObject data = JsonIdleHelper.GetDataFromJSONResponse( jsonResponse );
				if( data != null )
				{
					// Entries with an empty name or value are dropped. A later entry with the same
					// name overwrites an earlier one.
					for( int i = 0; i < data.keys.Count; i++ )
					{
						JSONObject globalProperty = data.list[ i ];
						string name = JsonIdleHelper.SanitiseStringExtents( JsonIdleHelper.ObjectAtPath( globalProperty, "name" ).ToString() );
						string value = JsonIdleHelper.SanitiseStringExtents( JsonIdleHelper.ObjectAtPath( globalProperty, "value" ).ToString() );

						if( name != string.Empty && value != string.Empty )
						{
							properties[ name ] = value;
						}
					}
				}

				// The whole dictionary is replaced on success. On failure the previous one is
				// kept.
				SetGlobalProperties( properties );

				if( progressFunc != null )
				{
					progressFunc();
				}

				if( completeFunc != null )
				{
					completeFunc();
				}
			},
			( int statusCode, int reasonCode, string statusMessage, object cbObject ) =>
			{
				string errorMessage = "GetGlobalProperties failed statusCode: " + statusCode
					+ " reasonCode: " + reasonCode
					+ " statusMessage: " + statusMessage;
				OurLog.Log( errorMessage );
				// Codes that need no reauthentication reach failedFunc straight away.
				if( !CheckExpired( reasonCode, ()=> {
					// Once the call has been retried, call this again
					GetGlobalProperties( completeFunc, failedFunc, progressFunc );
				}, ()=>{
					// If we couldn't reauthenticate, prompt the player again
					if( failedFunc != null )
					{
						failedFunc( errorMessage );
					}
				} ) )
				{
					if( failedFunc != null )
					{
						failedFunc( errorMessage );
					}
				}
			}
		);
	}

	public bool CanSave()
	{
		if( !Authenticated() || Authenticating() )
		{
			return false;
		}
		return true;
	}

	public bool Offline() 
	{
		return dataManager.playerData.GetDataMode() == PlayerData.DataMode.Offline;
	}

	public bool Online() 
	{
		return dataManager.playerData.GetDataMode() == PlayerData.DataMode.Online;
	}

	public void ReportNewsToServer( string id, string[] args , Action<string> onFailed ) 
	{
		// Each of these checks returns without calling onFailed, so a skipped report is silent.
		if( !authenticationManager.Authenticated() ) 
		{
			return;
		}

		if( !UploadsEnabled() ) 
		{
			return;
		}

		// shadow banned
		if( (bool)AuthenticationManager.ShadowBanned ) 
		{
			return;
		}

		Action<string> failedFunc = onFailed;
		string scriptData = NewsTickerJSON( id, args );
		BrainCloudWrapper.GetBC().GetScriptService().RunScript
		(
			"NewNewsTickerEvent2", scriptData,
			( string jsonResponse, object cbObject ) =>
			{
				OurLog.Log( "ReportNewsToServer response: " + jsonResponse );
			},
			( int statusCode, int reasonCode, string statusMessage, object cbObject ) =>
			{
				string errorMessage = "ReportNewsToServer failed statusCode: " + statusCode
					+ " reasonCode: " + reasonCode
					+ " statusMessage: " + statusMessage;
				OurLog.Log( errorMessage );
				if( !CheckExpired( reasonCode, ()=> {
					// Once the call has been retried, call this again
					ReportNewsToServer( id, args, failedFunc );
				}, ()=>{
					// If we couldn't reauthenticate, prompt the player again
					if( failedFunc != null )
					{
						failedFunc( errorMessage );
					}
				} ) )
				{
					if( failedFunc != null )
					{
						failedFunc( errorMessage );
					}
				}
			}
		);
	}

	private string NewsTickerJSON( string id, string[] args )
	{
		string playerName = dataManager.playerData.GetPlayerName();
		string extendedLanguageCode = Localisation.GetLanguageCode();

		string str = "{";
		str = str + "\"gameVersion\":\"" + dataManager.currentVersion.ToString() + "\",";
		str = str + "\"profileid\":\"" + profileId + "\",";
		str = str + "\"id\":\"" + id + "\",";
		str = str + "\"playername\":\"" + Matchmaking.JsonEscape( playerName ) + "\",";
		str = str + "\"language\":\"" + extendedLanguageCode + "\",";

		// Tells server whether this news event comes from a release or a development build
		if( DataManager.Instance.development )
		{
			str += "\"development\":\"true\",";
		}
		else
		{
			str += "\"development\":\"false\",";
		}

		str += "\"args\":[";
		for( int i = 0; i < args.Length; i++ )
		{
			str = str + "\"" + Matchmaking.JsonEscape( args[ i ] ) + "\"";
			if( i < args.Length-1 )
			{
				str += ",";
			}
		}
		str += "]}";
		return str;
	}

	public void CheckForNews( List<NewsManager.News> news, Action<string> onFailed ) 
	{
		Action<string> failedFunc = onFailed;

		if( !Authenticated() ) 
		{
			if( failedFunc != null )
			{
				failedFunc( "CheckForNews but not authenticated yet!" );
			}
			return;
		}

		string str = "{\"gameVersion\":\"" + dataManager.currentVersion + "\",";

		// Tells server whether this news event comes from a release or a development build
		if( DataManager.Instance.development )
		{
			str += "\"development\":\"true\",";
		}
		else
		{
			str += "\"development\":\"false\",";
		}

		// Send the current profile id of this user so the server-script can verify they're really talking to the server
		str = str + "\"profileId\":\"" + profileId + "\"}";

		// Failures here are reported directly, with no reauthentication or retry.
		BrainCloudWrapper.GetBC().GetScriptService().RunScript
		(
			"GetNewsTickerEvents2", str,
			( string jsonResponse, object cbObject ) =>
			{
				JSONObject data = JsonIdleHelper.GetDataFromJSONResponse( jsonResponse );
				JSONObject entityList = null;
				if( data != null )
				{
					entityList = JsonIdleHelper.ObjectAtPath( data, "response/data/entityList" );
				}
				if( entityList == null )
				{
					if( failedFunc != null )
					{
						failedFunc( "Couldn't get data from CheckForNews response" );
					}
					return;
				}

				List<Dictionary<string,string>> parsedData = new List<Dictionary<string,string>>();
				for( int i = 0; i < entityList.list.Count; i++ )
				{
					parsedData.Add( JsonIdleHelper.DictionaryFromJSON( entityList.list[ i ] ) );
				}

				for( int i = 0; i < parsedData.Count; i++ )
				{
					NewsManager.News newArticle = new NewsManager.News();
					// Articles without id, playername or args are skipped. A missing language
					// becomes empty.
					if( parsedData[ i ].ContainsKey( "id" ) ) 
					{
						newArticle.id = JsonIdleHelper.SanitiseString( parsedData[ i ][ "id" ] );
					}
					else
					{
						continue;
					}

					if( parsedData[ i ].ContainsKey( "playername" ) ) 
					{
						string playerName = JsonIdleHelper.SanitiseString( parsedData[ i ][ "playername" ] );
						// NEWS_PLAYER is a placeholder that is shown through localisation rather
						// than as a name.
						if( playerName == "NEWS_PLAYER" )
						{
							playerName = Localisation.LocString( playerName );
						}

						newArticle.playername = playerName;
					}
					else
					{
						continue;
					}

					if( parsedData[ i ].ContainsKey( "language" ) ) 
					{
						newArticle.language = JsonIdleHelper.SanitiseString( parsedData[ i ][ "language" ] );
					}
					else
					{
						newArticle.language = string.Empty;
					}

					if( parsedData[ i ].ContainsKey( "args" ) ) 
					{
						string rawArgs = JsonIdleHelper.SanitiseString( parsedData[ i ][ "args" ] );
						// Brackets are stripped and the rest is split on commas, so an argument
						// that holds a comma arrives as two.
						rawArgs = rawArgs.Replace( "[", string.Empty ).Replace( "]", string.Empty );
						string[] list = rawArgs.Split( new char[] { ',' } );
						for( int j = 0; j < list.Length; j++ )
						{
							list[ j ] = JsonIdleHelper.SanitiseString( list[ j ] );
						}
						newArticle.args = list;
					}
					else
					{
						continue;
					}

					// Articles are appended to the caller's list, which is never cleared here.
					news.Add( newArticle );
				}


			},
			( int statusCode, int reasonCode, string statusMessage, object cbObject ) =>
			{
				string errorMessage = "CheckForNews failed statusCode: " + statusCode
					+ " reasonCode: " + reasonCode
					+ " statusMessage: " + statusMessage;
				OurLog.Log( errorMessage );
				if( failedFunc != null )
				{
					failedFunc( errorMessage );
				}
			}
		);
	}

	public void RewardsFailed()
	{
		unclaimedRewardsWeCannotClaim = true;
	}

	public void RewardsSucceeded()
	{
		unclaimedRewardsWeCannotClaim = false;
	}

	public bool SeasonRewardsHaveFailed()
	{
		return unclaimedRewardsWeCannotClaim;
	}

	public void DeleteGlobalRecord( JSONObject data, Action onComplete, Action<string> onFailed )
	{
		// data must hold entityId and version. int.Parse throws on a missing or non-numeric
		// version.
		string entityId = JsonIdleHelper.SanitiseString( data[ "entityId" ].ToString() );
		int version = int.Parse( data[ "version" ].ToString() );
		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;

		// With uploads disabled, the delete is skipped but reported as complete.
		if( !UploadsEnabled() ) 
		{
			if( completeFunc != null )
			{
				completeFunc();
			}
			return;
		}

		// Need these to call this function again and pass in the data
		JSONObject theData = data;

		OurLog.Log( "Deleting " + entityId );
		BrainCloudWrapper.GetBC().GetGlobalEntityService().DeleteEntity
		(
			entityId,
			version,
			( string jsonResponse, object cbObject ) =>
			{
				OurLog.Log( "DeleteEntitySuccess response: " + jsonResponse );

				if (completeFunc != null)
				{
					completeFunc();
				}
			},
			( int statusCode, int reasonCode, string statusMessage, object cbObject ) =>
			{
				string errorMessage = "DeleteEntity failed for entity: " + entityId + " version: " + version
					+ " statusCode: " + statusCode
					+ " reasonCode: " + reasonCode
					+ " statusMessage: " + statusMessage;
				OurLog.Log( errorMessage );

				if( !CheckExpired( reasonCode, ()=> {
					// Once the call has been retried, call this again
					DeleteGlobalRecord( theData, completeFunc, failedFunc );
				}, ()=>{
					// If we couldn't reauthenticate, prompt the player again
					if( failedFunc != null )
					{
						failedFunc( errorMessage );
					}
				} ) )
				{
					if( failedFunc != null )
					{
						failedFunc( errorMessage );
					}
				}
			}
		);		
	}

	public void ShowBattle( Snapshot snapshot, PlayerData.DataMode dataMode )
	{
		OurLog.Log( "OnlineClient ShowBattle" );

		dataManager.frontend.HideScreen( dataManager.frontend.lastScreen );
		matchmaking.MarkBattleAsViewed(null, null);

		popovers.HideLoading();

		dataManager.frontend.ShowBattle( snapshot, null, ()=> {
			matchmaking.ClearPlayerData();
			// After the battle the player returns to online data with an empty mode stack before
			// the challenges screen opens.
			dataManager.playerData.SetDataModeAndReload( PlayerData.DataMode.Online );
			dataManager.playerData.ClearDataModeStack();
			ShowChallenges();
		} );
	}

	public bool Authenticating()
	{
		return authenticationManager.Authenticating();
	}

	public void SetAuthenticating( bool newAuthenticating )
	{
		authenticationManager.SetAuthenticating( newAuthenticating );
	}

	public bool Authenticated()
	{
		return authenticationManager.Authenticated();
	}

	public void SetAuthenticated( bool newAuthenticated )
	{
		authenticationManager.SetAuthenticated( newAuthenticated );

	}

	public bool UsingTestAuthentication() 
	{
		if( authenticationManager.testAuthMethod != AuthenticationManager.AuthenticationMethod.None )
		{
			return true;
		}
		return false;
	}

	public void DisableUploads() 
	{
		uploadsAllowed = false;
	}

	public bool UploadsEnabled() 
	{
		// Test authentication always blocks uploads, whatever uploadsAllowed says.
		if( UsingTestAuthentication() )
		{
			return false;
		}
		return uploadsAllowed;
	}

	public void DisableOfflineUploads()
	{
		offlineUploadsAllowed = false;
	}

	public void EnableOfflineUploads()
	{
		offlineUploadsAllowed = true;
	}

	public bool OfflineUploadsEnabled()
	{
		return offlineUploadsAllowed;
	}

	public static bool UsingFacebook() 
	{
		if( PlayerData.GetAuthMethod() == "facebook" )
		{
			return true;
		}
		// Once AuthenticatedFacebook runs, this stays true for the rest of the process, since
		// nothing in this class resets it.
		return authenticatedFacebook;
	}

	public static void AuthenticatedFacebook() 
	{
		authenticatedFacebook = true;
	}

	public static bool HaveFacebookCredentials() 
	{
		return PlayerData.GetUsingFacebook();
	}

	public void UpdateSharedHeroes( List<string> heroIds ) 
	{
		if( !Authenticated() ) 
		{
			return;
		}

		if( !HaveRealUser() ) 
		{
			return;
		}

		List<string> currentHeroIds = heroIds;
		PlayerSaveData data = dataManager.playerData.GetSaveData();
		string heroesJSON = dataManager.heroes.HeroesJSONFromSaveData( data, currentHeroIds, true );
		BrainCloudWrapper.GetBC().GetPlayerStateService().UpdateSummaryFriendData
		(
			heroesJSON,
			( string jsonResponse, object cbObject ) =>
			{
				OurLog.Log( "UpdateSharedHeroes response: " + jsonResponse );
			},
			( int statusCode, int reasonCode, string statusMessage, object cbObject ) =>
			{
				string errorMessage = "UpdateSharedHeroes failed statusCode: " + statusCode
					+ " reasonCode: " + reasonCode
					+ " statusMessage: " + statusMessage;
				OurLog.Log( errorMessage );
				// Failures that need no reauthentication, and failed reauthentication, are ignored
				// here.
				CheckExpired( reasonCode, ()=> {
					// Once reauthentication has completed, rerun this
					UpdateSharedHeroes( currentHeroIds );
				}, ()=> {
					// If reauthentication failed!
					return;
				} );
			}
		);
	}

	public void SignIntoFacebookIfShould( Action onComplete, Action<string> onFailed )
	{
		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;

		// Not using Facebook counts as success, so the caller carries on.
		if( !PlayerData.GetUsingFacebook() )
		{
			// Can't sign into facebook because they don't use it as an authentication method
			if( completeFunc != null )
			{
				completeFunc();
			}

			return;
		}

		facebook.FBLogin( ( string authMethod, string accessToken, string userId, string playerName )=> {
			if( string.IsNullOrEmpty( accessToken ) || string.IsNullOrEmpty( userId ) )
			{
				// A login without a token or user id clears the Facebook flag before reporting
				// failure.
				PlayerData.SetUsingFacebook( false );

				if( failedFunc != null )
				{
					failedFunc( Localisation.LocString( "AUTH_FACEBOOK_FAIL" ) );
				}
				return;
			}
			else
			{
				if( completeFunc != null )
				{
					completeFunc();
				}
				return;
			}
		}, (string error)=>{
			PlayerData.SetUsingFacebook( false );
			if( failedFunc != null )
			{
				failedFunc( error );
			}
		} );
	}

	public static void ClearFacebookCredentials() 
	{
		PlayerData.SetUsingFacebook( false );
	}

	public Dictionary<Leaderboard.LeaderboardType, List<RewardTierData>> GetRewardTiers()
	{
		// Returns the live dictionary, so changes made by callers affect generation and lookups.
		return rewardTiers;
	}

	public void DidAuthenticateOnce()
	{
		authenticatedOnce = true;
	}

	public bool HaveAuthenticatedOnce()
	{
		return authenticatedOnce;
	}
}
