/*
 * Downloads, stores and loads the game's remote content, both asset bundles and encrypted data
 * sheets, and hands loaded assets to the rest of the game from per-type caches. GetRemoteFiles
 * drives an update as a chain of coroutines. It asks the backend script service for the file list
 * and works out which bundles and sheets are out of date. It then downloads bundles one at a time
 * and sheets one at a time, each step starting the next from its success callback while a progress
 * coroutine reports bytes. LoadUnloadedAssets then loads every configured bundle not yet in
 * memory. Almost all state is static; the component found by GetInstance supplies inspector
 * settings and runs the coroutines.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Within this class, instance is assigned only in GetInstance. Many static members read instance
/// directly without calling it, so GetInstance, or a method that calls it, must have run before
/// them.
/// </summary>
public class AssetsManager : MonoBehaviour
{
	[Header( "Settings" )]
	public bool debug = false;

	[Header( "External dependencies" )]
	public DataManager dataManager = null;
	/// <summary>
	/// Supplies the profile id sent with the file list request, and decides through CheckExpired
	/// whether a failed request is retried.
	/// </summary>
	public OnlineClient onlineClient;

	[Header( "On Demand Resources" )]
	public bool enableOnDemandResources = false;

	[Header( "Spreadsheet Data" )]
	public string masterSheetFile = "Master.txt";

	[Header( "Bundle Names Data" )]
	public List<string> bundleNames = new List<string>();
	/// <summary>
	/// Parallel to bundleNames by index. OnDemandTagFromAsset reads the tag at the index of the
	/// matching bundle name, so this list needs at least as many entries.
	/// </summary>
	public List<string> bundleTags = new List<string>();
	/// <summary>
	/// Leading part of full bundle names, joined with "_": "bundle" gives names like
	/// "bundle_ui_android_1250". It is stripped again for the file names on disk.
	/// </summary>
	public string bundlePrefix = "bundle";
	public string bundleExtension = ".bundle";

	[Header( "Special Prefabs" )]
	public List<GameObject> specialPrefabs = new List<GameObject>();

	public static AssetsManager instance = null;
	public static string DataSheetExtension = ".txt";
	/// <summary>
	/// Extension given to saved data sheets by SaveDataFile.
	/// </summary>
	public static string DataEncryptedExtension = ".havocdata";
	/// <summary>
	/// Save key holding the assets version recorded after the last file list was sorted.
	/// </summary>
	public static string PrefsDataKey = "dataVersion";
	private const string FacebookPreviewImageName = "facebookPreviewImage";

	/// <summary>
	/// Set by GetFacebookPreviewImage from the remote file list; it keeps its old value when no
	/// entry matches.
	/// </summary>
	public static string FacebookPreviewImageURL = string.Empty;

	/// <summary>
	/// Interval at which DoUpdateDownloadText reports progress.
	/// </summary>
	private static float downloadCheckSeconds = 0.05f;
	/// <summary>
	/// Pauses yielded before most steps of the download and load chains, so each step takes at
	/// least this long.
	/// </summary>
	private static float quickProgressDelaySeconds = 0.1f;
	private static float progressDelaySeconds = 0.2f;

	// data sheet stuff
	private static bool foundNewMaster = false;

	// cache and load bundles
	private static List<JSONObject> remoteFiles = new List<JSONObject>();
	/// <summary>
	/// Loaded bundles, each renamed to its full name by AddBundle. AssetBundleFromName and
	/// AssetBundleForAsset search this list in insertion order.
	/// </summary>
	private static List<AssetBundle> bundles = new List<AssetBundle>();
	/// <summary>
	/// Per-type caches keyed by the requested asset name. Once a name is stored, later calls return
	/// the stored value, even null, without looking again.
	/// </summary>
	private static Dictionary<string, Sprite> spritesDictionary = new Dictionary<string, Sprite>();
	private static Dictionary<string, AudioClip> audioDictionary = new Dictionary<string, AudioClip>();
	private static Dictionary<string, GameObject> gameObjectDictionary = new Dictionary<string, GameObject>();
	private static Dictionary<string, TMP_FontAsset> fontsDictionary = new Dictionary<string, TMP_FontAsset>();
	private static bool gotAssets = false;
	private static bool gotData = false;
	/// <summary>
	/// Callbacks waiting for GotAssets or GotData. Because these are stacks, the newest
	/// registration runs first.
	/// </summary>
	private static Stack<Action> assetsReadyCallbacks = new Stack<Action>();
	private static Stack<Action> dataReadyCallbacks = new Stack<Action>();

	/// <summary>
	/// Loop flag for DoUpdateDownloadText; StopUpdatingDownloadText clears it.
	/// </summary>
	private static bool checkDownloadProgress = false;
	private static Coroutine updateDownloadText = null;
	/// <summary>
	/// Count and summed size of finished files, advanced by NextFile and read by the progress
	/// coroutine.
	/// </summary>
	private static int currentFiles = 0;
	private static float currentSize = 0.0f;
	/// <summary>
	/// Fraction from 0 to 1 of the download in flight. DoDownloadFile and DoDownloadAssetBundle
	/// write it and DoUpdateDownloadText reads it. Because it is a single shared value, only one
	/// concurrent download is reflected.
	/// </summary>
	private static float currentProgress = 0.0f;
	/// <summary>
	/// Highest size reported so far, so the shown progress never moves backwards; GetRemoteFiles
	/// resets it to 0.
	/// </summary>
	private static float lastDownloadProgress = 0.0f;

	/// <summary>
	/// Memo flag so CanUseOnDemandResources does its work only once.
	/// </summary>
	private static bool checkedShouldUseOnDemandResources = false;
	private static bool useOnDemandResources = false;
	/// <summary>
	/// Folder under persistent data that holds downloaded bundles.
	/// </summary>
	private static string bundlesDirectory = "bundles";

	public static bool AssetsReady()
	{
		return gotAssets;
	}

	/// <summary>
	/// The callback is only pushed. If GotAssets has already run, the callback waits for the next
	/// GotAssets call, so check AssetsReady first when that matters.
	/// </summary>
	public static void TellMeWhenAssetsReady( Action onReady )
	{
		assetsReadyCallbacks.Push( onReady );
	}

	/// <summary>
	/// Marks assets ready, then pops and runs every waiting callback. Count is checked on each
	/// pass, so a callback registered by another callback during this loop also runs in the same
	/// loop.
	/// </summary>
	public static void GotAssets()
	{
		OurLog.Log( "GotAssets" );

		gotAssets = true;

		while ( assetsReadyCallbacks.Count > 0 )
		{
			Action callback = assetsReadyCallbacks.Pop();
			if ( callback != null )
			{
				callback();
			}
		}
	}

	public static bool DataReady()
	{
		return gotData;
	}

	public static void TellMeWhenDataReady( Action onReady )
	{
		dataReadyCallbacks.Push( onReady );
	}

	/// <summary>
	/// Same as GotAssets, but for data: sets gotData and drains dataReadyCallbacks newest first.
	/// SyncGameData sets gotData back to false.
	/// </summary>
	public static void GotData()
	{
		OurLog.Log( "AssetsManager GotData" );

		gotData = true;

		while ( dataReadyCallbacks.Count > 0 )
		{
			Action callback = dataReadyCallbacks.Pop();
			if ( callback != null )
			{
				callback();
			}
		}
	}

	/// <summary>
	/// Reads the version saved by SetLastVersionDownloadedData. GetBundleFilesList and
	/// GetDataFilesList compare it with current versions to decide whether to wipe stored files.
	/// </summary>
	public static float GetLastVersionDownloadedData()
	{
		float lastVersion = SaveManager.GetPlayerDataValueFloat( PrefsDataKey );
		return lastVersion;
	}

	/// <summary>
	/// Reads instance without calling GetInstance, so instance must already be set.
	/// </summary>
	public static void SetLastVersionDownloadedData()
	{
		float lastDataVersion = instance.dataManager.assetsVersion;
		SaveManager.SetPlayerDataValue( PrefsDataKey, lastDataVersion );
	}

	public static string DownloadedBundlePath()
	{
		return OurStorage.persistentDataPath + "/" + bundlesDirectory + "/";
	}

	public static string DownloadedDataPath()
	{
		return OurStorage.persistentDataPath + "/data/";
	}

	/// <summary>
	/// Anything other than Android is reported as "ios", including WebGL and the editor, so file
	/// names built from this carry the ios tag there.
	/// </summary>
	public static string PlatformID()
	{
		return Application.platform == RuntimePlatform.Android ? "android" : "ios";
	}

	public static string CurrentAssetsVersionString()
	{
		GetInstance();
		// Example: assetsVersion 1.25 formats as "1.250" and becomes "1250", the version tag in
		// bundle names. Three decimals are always kept, so 1.2 gives "1200".
		return instance.dataManager.assetsVersion.ToString( "0.000" ).Replace( ".", string.Empty );
	}

	public static string CurrentVersionString()
	{
		GetInstance();
		// Same formatting for the game version; FileDetailsFromLocalName matches this tag inside
		// data file names.
		return instance.dataManager.currentVersion.ToString( "0.000" ).Replace( ".", string.Empty );
	}

	/// <summary>
	/// Builds prefix_short_platform_version: "ui" on Android with assets version 1.25 gives
	/// "bundle_ui_android_1250". The name is shortened first, so passing an already full name
	/// returns it unchanged.
	/// </summary>
	public static string GetBundleFullName( string bundleName )
	{
		string shortBundleName = GetBundleShortName( bundleName );
		shortBundleName = instance.bundlePrefix + "_" + shortBundleName + "_" + PlatformID() + "_" + CurrentAssetsVersionString();

		return shortBundleName;
	}

	/// <summary>
	/// Strips the version tag, then the prefix, then the platform tag: "bundle_ui_android_1250" →
	/// "bundle_ui_android" → "ui_android" → "ui". A short name passes through unchanged. Each
	/// Replace removes every occurrence, so a short name that itself contains one of these pieces
	/// also loses it.
	/// </summary>
	public static string GetBundleShortName( string bundleName )
	{
		string versionString = CurrentAssetsVersionString();
		bundleName = bundleName.Replace( "_" + versionString, string.Empty )
			.Replace( instance.bundlePrefix + "_", string.Empty )
				.Replace( "_" + PlatformID(), string.Empty );

		return bundleName;
	}

	/// <summary>
	/// The on-disk name drops the prefix: "ui" becomes the persistent path +
	/// "/bundles/ui_android_1250.bundle". Because the file name carries the version tag, a bundle
	/// saved under an older assets version is not found under the new one.
	/// </summary>
	public static string GetBundleLocalPath( string bundleName )
	{
		bundleName = GetBundleFullName( bundleName ).Replace( instance.bundlePrefix + "_", string.Empty );
		string bundlePath = DownloadedBundlePath() + bundleName + instance.bundleExtension;

		return bundlePath;
	}

	/// <summary>
	/// True when the bundle exists locally. On Android and WebGL it is always true, because
	/// CheckHaveLocalBundleAndGetPath falls back to streaming assets there without checking the
	/// file.
	/// </summary>
	public static bool GotBundle( string shortBundleName )
	{
		string fileURL = string.Empty;
		bool loadFromStreamingAssets = false;
		bool result = CheckHaveLocalBundleAndGetPath( shortBundleName, out fileURL, out loadFromStreamingAssets );
		return result;
	}

	/// <summary>
	/// Pauses, clears remoteFiles, then runs the GetFileList script with the game version, assets
	/// version, platform and profile id. Entries lacking shortName or absoluteUrl are dropped. The
	/// rest become remoteFiles and go to onComplete. Progress fires at the start and again after a
	/// good response.
	/// </summary>
	public static IEnumerator UpdateRemoteFilesList( Action<List<JSONObject>> onComplete, Action<string> onFailed, Action onProgress )
	{
		OurLog.Log( "UpdateRemoteFilesList" );

		yield return new WaitForSeconds( progressDelaySeconds );

		GetInstance();

		remoteFiles.Clear();

		Action<List<JSONObject>> completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if ( progressFunc != null )
		{
			progressFunc();
		}

		// run the script
		string platform = Application.platform == RuntimePlatform.Android ? "android" : "ios";

		// The versions are sent in their default float text, such as "1.25", not as the four-digit
		// tags used in file names.
		string requestJSON = "{\"gameVersion\":\"" + instance.dataManager.currentVersion + "\", \"assetsVersion\":\"" + instance.dataManager.assetsVersion + "\", \"platform\":\"" + platform + "\", \"profileId\":\"" + instance.onlineClient.GetOnlineProfileId() + "\"}";

		BrainCloudWrapper.GetBC().GetScriptService().RunScript(
			"GetFileList", 
			requestJSON, 
			( string jsonResponse, object cbObject ) =>
			{
				OurLog.Log( "GetFileList response: " + jsonResponse );

				// The file details must sit under response/data/fileDetails; if either the
				// response data or that path is missing, failure is reported and the callback
				// stops.
				JSONObject resultObj = JsonIdleHelper.GetDataFromJSONResponse( jsonResponse );
				if ( resultObj == null )
				{
					if ( failedFunc != null )
					{
						failedFunc( "GetFileList couldn't get response data" );
					}
					return;
				}

				JSONObject fileDetails = JsonIdleHelper.ObjectAtPath( resultObj, "response/data/fileDetails" );
				if ( fileDetails == null )
				{
					if ( failedFunc != null )
					{
						failedFunc( "GetFileList couldn't get fileDetails" );
					}
					return;
				}

				List<JSONObject> files = new List<JSONObject>();
				foreach ( JSONObject fileObj in fileDetails.list )
				{
					if ( ! fileObj.keys.Contains( "shortName" ) || ! fileObj.keys.Contains( "absoluteUrl" ) )
					{
						continue;
					}

					files.Add( fileObj );
				}

				// With no failure callback, an empty list is not stopped here and completes as an
				// empty list.
				if ( files.Count <= 0 && failedFunc != null )
				{
					failedFunc( "GetFileList no files from braincloud!" );
					return;
				}

				if ( progressFunc != null )
				{
					progressFunc();
				}

				// remoteFiles is replaced rather than filled, so the list handed to onComplete is
				// the static list itself.
				remoteFiles = files;
				if ( completeFunc != null )
				{
					completeFunc( remoteFiles );
				}
			},
			( int statusCode, int reasonCode, string statusMessage, object cbObject ) =>
			{
				string errorMessage = "GetFileList failed statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
				OurLog.Log( errorMessage );

				// If CheckExpired returns false, the error is reported at once below. Otherwise
				// the outcome is left to the two actions passed in: the first restarts this
				// coroutine with the same callbacks, and the second reports the error.
				if ( ! instance.onlineClient.CheckExpired( reasonCode,
					() =>
						{
							// try again
							instance.StartCoroutine( UpdateRemoteFilesList( completeFunc, failedFunc, progressFunc ) );
						},
					() =>
					{
						if ( failedFunc != null )
						{
							failedFunc( errorMessage );
						}
					}
				) )
				{
					if ( failedFunc != null )
					{
						failedFunc( errorMessage );
					}
				}
			},
			null
		);
	}

	/// <summary>
	/// Unload(true) also destroys every object already loaded from each bundle. The list is then
	/// emptied, so AssetBundleIsLoaded reports false for every name.
	/// </summary>
	public static void ClearLoadedBundles()
	{
		foreach ( AssetBundle assetBundle in bundles )
		{
			assetBundle.Unload( true );
		}
		bundles.Clear();
	}

	/// <summary>
	/// DirectoryInfo.Create also creates missing parent folders; an existing folder is left as it
	/// is.
	/// </summary>
	public static void CreateDirectory( string path )
	{
		DirectoryInfo dirInfo = new DirectoryInfo( path );
		if ( ! dirInfo.Exists )
		{
			dirInfo.Create();
		}
	}

	/// <summary>
	/// Recursive copy that overwrites: existing destination files are deleted first. Copy and
	/// attribute errors are logged, and the loop moves on to the next file. Subfolders recurse with
	/// the same rules.
	/// </summary>
	public static void CopyDirectory( string source, string destination )
	{
		CreateDirectory( destination );

		string[] files = Directory.GetFiles( source );
		foreach ( string file in files )
		{
			string fileName = Path.GetFileName( file );
			string dest = Path.Combine( destination, fileName );

			if ( File.Exists( dest ) )
			{
				DeleteFile( dest );
			}

			try
			{
				File.Copy( file, dest );
			}
			catch ( Exception exception )
			{
				OurLog.LogException( exception );
			}

			FileInfo fileInfo = new FileInfo( file );
			try
			{
				File.SetAttributes( dest, fileInfo.Attributes );
			}
			catch ( Exception exception )
			{
				OurLog.LogException( exception );
			}
		}

		string[] folders = Directory.GetDirectories( source );
		foreach ( string folder in folders )
		{
			string name = Path.GetFileName( folder );
			string dest = Path.Combine( destination, name );
			CopyDirectory( folder, dest );
		}
	}

	/// <summary>
	/// Tests candidate paths with File.Exists, starting with the persistent bundle path, then
	/// Application.dataPath/Resources, then streaming assets. bundlePath receives the first hit,
	/// and loadFromStreamingAssets stays false for these cases.
	/// </summary>
	private static bool CheckHaveLocalBundleAndGetPath( string fileName, out string bundlePath, out bool loadFromStreamingAssets )
	{
		OurLog.Log( "CheckHaveLocalBundleAndGetPath A " + fileName );

		bool foundLocal = false;
		bundlePath = string.Empty;
		loadFromStreamingAssets = false;

		string path = GetBundleLocalPath( fileName );
		OurLog.Log( "CheckHaveLocalBundleAndGetPath B " + fileName + ", path: " + path );

		if ( File.Exists( path ) )
		{
			OurLog.Log( "CheckHaveLocalBundleAndGetPath C " + fileName + ", path: " + path );

			foundLocal = true;
			bundlePath = path;
		}

		if ( ! foundLocal )
		{
			OurLog.Log( "CheckHaveLocalBundleAndGetPath D " + fileName );

			path = GetBundleLocalPath( fileName );
			OurLog.Log( "CheckHaveLocalBundleAndGetPath E " + fileName + ", path: " + path );

			if ( File.Exists( path ) )
			{
				OurLog.Log( "CheckHaveLocalBundleAndGetPath F " + fileName + ", path: " + path );

				foundLocal = true;
				bundlePath = path;
			}
		}

		if ( ! foundLocal )
		{
			OurLog.Log( "CheckHaveLocalBundleAndGetPath G " + fileName );

			// The Resources and streaming paths come from GetResourcesBundlePath and have no
			// extension: "ui" gives ".../ui_android_1250".
			path = Application.dataPath + "/Resources/" + GetResourcesBundlePath( fileName );
			OurLog.Log( "CheckHaveLocalBundleAndGetPath H " + fileName + ", path: " + path );

			if ( File.Exists( path ) )
			{
				OurLog.Log( "CheckHaveLocalBundleAndGetPath I " + fileName + ", path: " + path );

				foundLocal = true;
				bundlePath = path;
			}
		}

		if ( ! foundLocal )
		{
			OurLog.Log( "CheckHaveLocalBundleAndGetPath J " + fileName );

			path = StreamingAssetsPath() + "/" + GetResourcesBundlePath( fileName );
			OurLog.Log( "CheckHaveLocalBundleAndGetPath K " + fileName + ", path: " + path );

			if ( File.Exists( path ) )
			{
				OurLog.Log( "CheckHaveLocalBundleAndGetPath L " + fileName + ", path: " + path );

				foundLocal = true;
				bundlePath = path;
			}
		}

		OurLog.Log( "CheckHaveLocalBundleAndGetPath M " + fileName );

		// still not found let's special case it for android
		if ( ! foundLocal )
		{
			// On Android and WebGL, the streaming path is returned with loadFromStreamingAssets
			// set and a true result, without any existence check. The caller finds out only when
			// the WWW read of that path fails.
			if ( Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WebGLPlayer )
			{
				OurLog.Log( "CheckHaveLocalBundleAndGetPath N " + fileName + ", " + foundLocal.ToString() );
				bundlePath = StreamingAssetsPath() + "/" + GetResourcesBundlePath( fileName );
				loadFromStreamingAssets = true;
				return true;
			}
		}

		OurLog.Log( "CheckHaveLocalBundleAndGetPath O " + fileName + ", " + foundLocal.ToString() );

		return foundLocal;
	}

	/// <summary>
	/// Decides which remote bundles to download. Stored bundles are wiped when the saved version is
	/// older than the current assets version. An entry is kept only if its short name matches a
	/// configured bundle name and GotBundle finds no local copy. For each kept entry, any loaded
	/// copy is unloaded and removed, its stored file is deleted and its date is reset to zero.
	/// There is no failure path.
	/// </summary>
	private static IEnumerator GetBundleFilesList( float version, List<JSONObject> remoteFiles, Action<List<JSONObject>> onComplete, Action onProgress )
	{
		Action<List<JSONObject>> completeFunc = onComplete;
		Action progressFunc = onProgress;

		if ( progressFunc != null )
		{
			progressFunc();
		}

		yield return new WaitForSeconds( progressDelaySeconds );

		if ( progressFunc != null )
		{
			progressFunc();
		}

		// clear out the stored bundles if the version has changed
		if ( version < instance.dataManager.assetsVersion )
		{
			ClearStoredBundles();
		}

		CreateDirectory( DownloadedBundlePath() );

		List<JSONObject> bundleFiles = new List<JSONObject>();

		// calculate how many bundles we need to download
		foreach ( JSONObject bundleDetails in remoteFiles )
		{
			if ( bundleDetails == null )
			{
				continue;
			}

			// The file list gives shortName in full form, such as "bundle_ui_ios_1250", which
			// GetBundleShortName reduces to "ui".
			string fileName = JsonIdleHelper.SanitiseString( bundleDetails[ "shortName" ].ToString() );
			string shortName = GetBundleShortName( fileName );

			bool foundIt = false;
			foreach ( string bundleName in instance.bundleNames )
			{
				if ( bundleName.ToLower() == shortName.ToLower() )
				{
					foundIt = true;
					break;
				}
			}
			if ( ! foundIt )
			{
				continue;
			}

			bool addBundle = true;

			// make sure it's not already downloaded
			bool foundLocal = GotBundle( fileName );
			if ( foundLocal )
			{
				addBundle = false;
			}

			if ( addBundle )
			{
				AssetBundle loadedBundle = AssetBundleFromName( shortName );
				if ( loadedBundle != null )
				{
					loadedBundle.Unload( true );
					bundles.Remove( loadedBundle );
				}
				ClearStoredBundle( shortName );
				SetBundleDate( shortName, 0L );

				bundleFiles.Add( bundleDetails );
			}
		}

		if ( completeFunc != null )
		{
			completeFunc( bundleFiles );
		}
	}

	/// <summary>
	/// Makes sure the bundle folder exists, since SaveAssetBundleData writes into it, then starts
	/// the sequential chain at index 0.
	/// </summary>
	private static IEnumerator GetRemoteAssetBundles( List<JSONObject> fileDetails, Action onComplete, Action<string> onFailed, Action onProgress )
	{
		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		yield return new WaitForSeconds( progressDelaySeconds );

		CreateDirectory( DownloadedBundlePath() );
		instance.StartCoroutine( GetRemoteAssetBundle( fileDetails, 0, completeFunc, failedFunc, progressFunc ) );
	}

	/// <summary>
	/// Fetches fileDetails[bundleIndex] and, on success, starts itself for the next index; past the
	/// end it calls onComplete. A failure is reported and ends the chain, so later bundles are not
	/// attempted. Each success fires progress once, which GetRemoteFiles counts as one finished
	/// file.
	/// </summary>
	private static IEnumerator GetRemoteAssetBundle( List<JSONObject> fileDetails, int bundleIndex, Action onComplete, Action<string> onFailed, Action onProgress )
	{
		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		yield return new WaitForSeconds( progressDelaySeconds );

		if ( bundleIndex >= fileDetails.Count )
		{
			if ( completeFunc != null )
			{
				completeFunc();
			}
			yield break;
		}

		List<JSONObject> bundleFiles = fileDetails;
		int fileIndex = bundleIndex;
		JSONObject bundleDetails = bundleFiles[ bundleIndex ];
		// Removes the literal "bundle_" rather than bundlePrefix. The remainder, such as
		// "ui_ios_1250", still reduces to "ui" in the name helpers.
		string bundleName = JsonIdleHelper.SanitiseString( bundleDetails[ "shortName" ].ToString() ).Replace( "bundle_", string.Empty );
		string bundleUrl = JsonIdleHelper.SanitiseString( bundleDetails[ "absoluteUrl" ].ToString() );
		string bundleMD5 = JsonIdleHelper.SanitiseString( bundleDetails[ "md5Hash" ].ToString() );
		// dateUploaded must be an integer string. Otherwise long.Parse throws, which ends this
		// coroutine without calling either callback.
		long bundleDate = long.Parse( JsonIdleHelper.SanitiseString( bundleDetails[ "dateUploaded" ].ToString() ) );

		instance.StartCoroutine( GetRemoteAssetBundle( bundleName, bundleUrl, bundleMD5, bundleDate,
			() =>
			{
				fileIndex += 1;
				if ( progressFunc != null )
				{
					progressFunc();
				}
				instance.StartCoroutine( GetRemoteAssetBundle( bundleFiles, fileIndex, completeFunc, failedFunc, progressFunc ) );
			},
			( string error ) =>
			{
				if ( failedFunc != null )
				{
					failedFunc( error );
				}
			},
			null
		) );
	}

	/// <summary>
	/// Starts DoDownloadFile on the manager and returns at once; results arrive through the
	/// callbacks.
	/// </summary>
	public static void DownloadFile( string url, bool doYield, Action<WWW> onComplete, Action<string> onFailed, Action onProgress )
	{
		GetInstance();
		instance.StartCoroutine( DoDownloadFile( url, doYield, onComplete, onFailed, onProgress ) );
	}

	/// <summary>
	/// With doYield, this waits for the whole request and fires onProgress before and after it.
	/// Without doYield, it polls every 0.5 s and copies the request's progress into currentProgress
	/// for the progress display. currentProgress returns to 0 once the request ends. A null or
	/// empty error counts as success, and the WWW goes to onComplete.
	/// </summary>
	private static IEnumerator DoDownloadFile( string url, bool doYield, Action<WWW> onComplete, Action<string> onFailed, Action onProgress )
	{
		OurLog.Log( "DoDownloadFile url: " + url );

		if ( doYield && ( onProgress != null ) )
		{
			onProgress();
		}

		WWW www = new WWW( url );

		currentProgress = 0.0f;

		if ( doYield )
		{
			yield return www;
			currentProgress = 1.0f;
		}
		else
		{
			while ( ! www.isDone )
			{
				currentProgress = www.progress;
				yield return new WaitForSeconds( 0.5f );
			}
		}

		currentProgress = 0.0f;

		if ( www.error != string.Empty && www.error != null )
		{
			OurLog.Log( "DoDownloadFile error: " + www.error );
			if ( onFailed != null )
			{
				onFailed( www.error );
			}
			yield break;
		}

		if ( doYield && ( onProgress != null ) )
		{
			onProgress();
		}

		OurLog.Log( "DoDownloadFile complete" );

		if ( onComplete != null )
		{
			onComplete( www );
		}
	}

	public static void DownloadAssetBundle( string url, bool doYield, Action<WWW> onComplete, Action<string> onFailed, Action onProgress )
	{
		GetInstance();
		instance.StartCoroutine( DoDownloadAssetBundle( url, doYield, onComplete, onFailed, onProgress ) );
	}

	/// <summary>
	/// Same flow as DoDownloadFile, but the request goes through Unity's bundle cache with version
	/// 0, so a URL already cached under version 0 is served from the cache.
	/// </summary>
	private static IEnumerator DoDownloadAssetBundle( string url, bool doYield, Action<WWW> onComplete, Action<string> onFailed, Action onProgress )
	{
		OurLog.Log( "DoDownloadAssetBundle url: " + url );

		if ( doYield && ( onProgress != null ) )
		{
			onProgress();
		}

		WWW www = WWW.LoadFromCacheOrDownload( url, 0 );

		currentProgress = 0.0f;

		if ( doYield )
		{
			yield return www;
			currentProgress = 1.0f;
		}
		else
		{
			while ( ! www.isDone )
			{
				currentProgress = www.progress;
				yield return new WaitForSeconds( 0.5f );
			}
		}

		currentProgress = 0.0f;

		if ( www.error != string.Empty && www.error != null )
		{
			OurLog.Log( "DoDownloadAssetBundle error: " + www.error );
			if ( onFailed != null )
			{
				onFailed( www.error );
			}
			yield break;
		}

		if ( doYield && ( onProgress != null ) )
		{
			onProgress();
		}

		OurLog.Log( "DoDownloadAssetBundle complete" );

		if ( onComplete != null )
		{
			onComplete( www );
		}
	}

	/// <summary>
	/// Rejects a missing WWW or an empty download. Otherwise it gunzips the bytes, writes them to
	/// the bundle's local path and records bundleDate as the bundle date. When decompression yields
	/// null or no bytes, nothing is written and failure is reported. onProgress is never called.
	/// </summary>
	private static void SaveAssetBundleData( string bundleName, WWW bundleWWW, long bundleDate, Action onComplete, Action<string> onFailed, Action onProgress )
	{
		if ( bundleWWW == null || bundleWWW.bytes == null || bundleWWW.bytesDownloaded <= 0 )
		{
			if ( onFailed != null )
			{
				onFailed( "SaveAssetBundleData bundleWWW invalid" );
			}
			return;
		}

		string bundlePath = GetBundleLocalPath( bundleName );
		byte[] data = GZipTool.Decompress( bundleWWW.bytes );
		if ( data != null && data.Length > 0 )
		{
			File.WriteAllBytes( bundlePath, data );
			SetBundleDate( bundleName, bundleDate );

			if ( onComplete != null )
			{
				onComplete();
			}
		}
		else if ( onFailed != null )
		{
			onFailed( "SaveAssetBundleData bundle bytes invalid" );
		}
	}

	/// <summary>
	/// After saving, uses the bundle the WWW has already parsed when there is one. Otherwise it
	/// loads the saved file through GetLocalAssetBundle, which checks the persistent path first.
	/// </summary>
	private static void SaveAndLoadAssetBundleData( string bundleName, WWW bundleWWW, long bundleDate, Action<AssetBundle> onComplete, Action<string> onFailed, Action onProgress )
	{
		string theBundleName = bundleName;
		WWW theBundleWWW = bundleWWW;
		long theBundleDate = bundleDate;
		Action<AssetBundle> completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		SaveAssetBundleData( theBundleName, theBundleWWW, theBundleDate,
			() =>
			{
				// When completeFunc is null but a bundle exists, the else branch still loads from
				// disk and hands that result to the null callback.
				if ( ( theBundleWWW.assetBundle != null ) && ( completeFunc != null ) )
				{
					completeFunc( theBundleWWW.assetBundle );
				}
				else
				{
					instance.StartCoroutine( GetLocalAssetBundle( theBundleName, completeFunc, failedFunc, progressFunc ) );
				}
			},
			failedFunc,
			progressFunc
		);
	}

	/// <summary>
	/// The first call sets both the memo and enableOnDemandResources to false. Every path returns
	/// false, so GetRemoteAssetBundle always takes its download branch.
	/// </summary>
	private static bool CanUseOnDemandResources()
	{
		if ( checkedShouldUseOnDemandResources )
		{
			return useOnDemandResources;
		}

		GetInstance();

		checkedShouldUseOnDemandResources = true;

		useOnDemandResources = false;
		instance.enableOnDemandResources = false;

		if ( ! instance.enableOnDemandResources )
		{
			return false;
		}

		return false;
	}

	/// <summary>
	/// Fetches one bundle unless a copy with that name is already loaded. It tries the copy shipped
	/// in streaming assets first and falls back to bundleUrl when that read fails. Either result
	/// goes through OnGotRemoteAssetBundle, so the streaming copy passes through the same
	/// gunzip-and-save step as the remote file.
	/// </summary>
	private static IEnumerator GetRemoteAssetBundle( string bundleName, string bundleUrl, string bundleMD5, long bundleDate, Action onComplete, Action<string> onFailed, Action onProgress )
	{
		if ( ! CanUseOnDemandResources() )
		{
			Action completeFunc = onComplete;
			Action<string> failedFunc = onFailed;
			Action progressFunc = onProgress;

			yield return new WaitForSeconds( quickProgressDelaySeconds );

			string theBundleName = bundleName;
			long theBundleDate = bundleDate;
			if ( ! AssetBundleIsLoaded( bundleName ) )
			{
				string streamingBundleUrl = StreamingAssetsPath() + "/" + GetResourcesBundlePath( bundleName );

				instance.StartCoroutine( GetAssetBundleWWW( bundleName, streamingBundleUrl, false,
					( WWW remoteBundle ) =>
					{
						OnGotRemoteAssetBundle( theBundleName, remoteBundle, theBundleDate, completeFunc, failedFunc, progressFunc );
					},
					( string wwwFailedCode ) =>
					{
						instance.StartCoroutine( GetAssetBundleWWW( theBundleName, bundleUrl, false,
							( WWW remoteBundle ) =>
							{
								OnGotRemoteAssetBundle( theBundleName, remoteBundle, theBundleDate, completeFunc, failedFunc, progressFunc );
							},
							failedFunc,
							progressFunc
						) );
					},
					progressFunc
				) );
			}
			else
			{
				if ( completeFunc != null )
				{
					completeFunc();
				}
			}
		}
		else
		{
			instance.StartCoroutine( GetRemoteAssetBundleOnDemand( bundleName, bundleUrl, bundleMD5, bundleDate, onComplete, onFailed, onProgress ) );
		}
	}

	/// <summary>
	/// A null bundle is reported as a failure. Otherwise the bundle is given its short name and
	/// passed to AddBundle, which renames it to the full name and adds it unless a bundle with that
	/// name is already listed.
	/// </summary>
	private static void OnGotRemoteAssetBundle( string bundleName, WWW remoteBundle, long bundleDate, Action completeFunc, Action<string> failedFunc, Action progressFunc )
	{
		SaveAndLoadAssetBundleData( bundleName, remoteBundle, bundleDate,
			( AssetBundle assetBundle ) =>
			{
				if ( assetBundle == null )
				{
					if ( failedFunc != null )
					{
						failedFunc( "GetRemoteAssetBundle failed to load bundle " + bundleName );
					}
					return;
				}

				assetBundle.name = bundleName;
				AddBundle( assetBundle );

				if ( completeFunc != null )
				{
					completeFunc();
				}
			},
			failedFunc,
			progressFunc
		);
	}

	/// <summary>
	/// Only reports whether the bundle is already loaded; nothing is fetched.
	/// </summary>
	private static IEnumerator GetRemoteAssetBundleOnDemand( string bundleName, string bundleUrl, string bundleMD5, long bundleDate, Action onComplete, Action<string> onFailed, Action onProgress )
	{
		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;

		yield return new WaitForSeconds( quickProgressDelaySeconds );

		if ( ! AssetBundleIsLoaded( bundleName ) )
		{
			if ( failedFunc != null )
			{
				failedFunc( "GetRemoteAssetBundleOnDemand on demand resources not supported on this platform!" );
			}
		}
		else
		{
			if ( completeFunc != null )
			{
				completeFunc();
			}
		}
	}

	/// <summary>
	/// Keys use the short name, so "bundle_ui_ios_1250" and "ui" both give "ui_date", and the key
	/// stays the same across version changes.
	/// </summary>
	private static string GetBundleDateKey( string bundleName )
	{
		string shortName = GetBundleShortName( bundleName );
		string dateKey = shortName + "_date";
		return dateKey;
	}

	/// <summary>
	/// With no stored key, the result is the default DateTime, whose year is 1.
	/// </summary>
	private static DateTime GetBundleDate( string bundleName )
	{
		string dateKey = GetBundleDateKey( bundleName );
		DateTime bundleDate = new DateTime();

		if ( PlayerPrefs.HasKey( dateKey ) )
		{
			string timeString = SaveManager.GetPlayerDataValueString( dateKey );
			bundleDate = TimeManager.ParseDateTime( timeString );
		}

		return bundleDate;
	}

	/// <summary>
	/// newDate is read as milliseconds since the epoch. A value of 0 stores the epoch itself;
	/// missing or failed bundles are given this date.
	/// </summary>
	private static void SetBundleDate( string bundleName, long newDate )
	{
		DateTime bundleDate = TimeManager.DateTimeFromEpochWithMilliseconds( newDate );
		string dateKey = GetBundleDateKey( bundleName );

		PlayerPrefs.SetString( dateKey, TimeManager.DateTimeToString( bundleDate ) );
	}

	/// <summary>
	/// Deletes the whole bundle folder; GetBundleFilesList recreates it afterwards with
	/// CreateDirectory.
	/// </summary>
	private static void ClearStoredBundles()
	{
		string bundlePath = DownloadedBundlePath();
		DeleteDirectory( bundlePath );
	}

	private static void ClearStoredBundle( string bundleName )
	{
		string bundlePath = GetBundleLocalPath( bundleName );
		DeleteFile( bundlePath );
	}

	/// <summary>
	/// Deletes the whole data folder; SaveDataFile recreates it before each write.
	/// </summary>
	private static void ClearStoredDataSheets()
	{
		string sheetsPath = DownloadedDataPath();
		DeleteDirectory( sheetsPath );
	}

	public static void DeleteDirectoryContents( string path )
	{
		DeleteDirectoryContents( path, string.Empty );
	}

	/// <summary>
	/// With no extension, deletes every subfolder and every file directly inside path. With an
	/// extension, all its dots are removed and only top-level files whose path contains "." +
	/// extension are deleted, keeping subfolders. The test is a substring match, so "txt" also
	/// matches "notes.txt.bak". Attributes are reset to Normal before each delete.
	/// </summary>
	public static void DeleteDirectoryContents( string path, string extension )
	{
		if ( ! Directory.Exists( path ) )
		{
			return;
		}

		if ( string.IsNullOrEmpty( extension ) )
		{
			string[] directories = Directory.GetDirectories( path );
			foreach ( string directory in directories )
			{
				DeleteDirectory( directory );
			}
		}

		extension = extension.Replace( ".", string.Empty );

		string[] files = Directory.GetFiles( path );
		foreach ( string file in files )
		{
			if ( ! string.IsNullOrEmpty( extension ) )
			{
				if ( ! file.Contains( "." + extension ) )
				{
					continue;
				}
			}

			try
			{
				File.SetAttributes( file, FileAttributes.Normal );
			}
			catch ( Exception exception )
			{
				OurLog.LogException( exception );
			}

			DeleteFile( file );
		}
	}

	/// <summary>
	/// Recursive delete. A missing folder is ignored, and errors are logged instead of thrown.
	/// </summary>
	public static void DeleteDirectory( string path )
	{
		if ( ! Directory.Exists( path ) )
		{
			return;
		}

		try
		{
			Directory.Delete( path, true );
		}
		catch ( Exception exception )
		{
			OurLog.LogException( exception );
		}
	}

	/// <summary>
	/// Missing files are skipped, and delete errors are logged instead of thrown.
	/// </summary>
	public static void DeleteFile( string file )
	{
		if ( File.Exists( file ) )
		{
			try
			{
				File.Delete( file );
			}
			catch ( Exception exception )
			{
				OurLog.LogException( exception );
			}
		}
	}

	public static void DeleteFiles( string[] files )
	{
		foreach ( string file in files )
		{
			AssetsManager.DeleteFile( file );
		}
	}

	/// <summary>
	/// Moves each top-level folder and file of source into destination, replacing any folder or
	/// file of the same name there. Folders are moved whole, not merged, and destination must
	/// already exist.
	/// </summary>
	public static void MoveFiles( string source, string destination )
	{
		string[] dirs = Directory.GetDirectories( source );
		foreach ( string dir in dirs )
		{
			string folderName = Path.GetFileName( dir );
			string destFolder = destination + "/" + folderName;

			DeleteDirectory( destFolder );
			Directory.Move( dir, destFolder );
		}

		string[] files = Directory.GetFiles( source );
		foreach ( string file in files )
		{
			FileInfo fi = new FileInfo( file );
			string destFile = destination + "/" + fi.Name;

			DeleteFile( destFile );
			fi.MoveTo( destFile );
		}
	}

	/// <summary>
	/// Stores the absoluteUrl of the first entry whose shortName equals FacebookPreviewImageName;
	/// with no match, the previous URL stays.
	/// </summary>
	public static void GetFacebookPreviewImage( List<JSONObject> remoteFiles )
	{
		foreach ( JSONObject fileObj in remoteFiles )
		{
			string fileName = JsonIdleHelper.SanitiseString( fileObj[ "shortName" ].ToString() );
			if ( fileName == FacebookPreviewImageName )
			{
				FacebookPreviewImageURL = JsonIdleHelper.SanitiseString( fileObj[ "absoluteUrl" ].ToString() );
				break;
			}
		}
	}

	/// <summary>
	/// Works out which data sheets need downloading. Stored sheets are wiped when the given version
	/// is older than the current game version. The master sheet is always downloaded. When it
	/// arrives, its rows are parsed, and each row whose file is in the remote list and whose local
	/// version is lower than the row's version is queued. Each queued entry gets dataName and
	/// dataVersion fields, which GetGameData reads later.
	/// </summary>
	public static IEnumerator GetDataFilesList( float version, List<JSONObject> remoteFiles, Action<List<JSONObject>> onComplete, Action<string> onFailed, Action onProgress )
	{
		Action<List<JSONObject>> completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if ( progressFunc != null )
		{
			progressFunc();
		}

		yield return new WaitForSeconds( progressDelaySeconds );

		List<JSONObject> dataFiles = new List<JSONObject>();

		if ( version < instance.dataManager.currentVersion )
		{
			ClearStoredDataSheets();
		}

		// The master file must appear in the list under the current game version tag; otherwise
		// failure ends this step.
		JSONObject masterFile = FileDetailsFromLocalName( instance.dataManager.masterParser.tsvName, remoteFiles );
		if ( masterFile == null )
		{
			if ( failedFunc != null )
			{
				failedFunc( "Couldn't find master data file in remote data files on Braincloud!" );
			}
			yield break;
		}

		string masterUrl = JsonIdleHelper.SanitiseStringExtents( masterFile[ "absoluteUrl" ].ToString() );

		if ( progressFunc != null )
		{
			progressFunc();
		}

		yield return new WaitForSeconds( quickProgressDelaySeconds );

		// A newVersion of -1 skips the version check in DownloadData, and isMaster true makes it
		// set foundNewMaster. doYield true waits for the whole request.
		instance.StartCoroutine( DownloadData( instance.dataManager.masterParser.tsvName, masterUrl, -1, true, true, () =>
		{
			if ( progressFunc != null )
			{
				progressFunc();
			}

			if ( ! foundNewMaster )
			{
				if ( completeFunc != null )
				{
					completeFunc( dataFiles );
				}
				return;
			}

			List<Dictionary<string, string>> dataSheetArray = instance.dataManager.masterParser.Parse();
			for ( int index = 0; index < dataSheetArray.Count; index++ )
			{
				Dictionary<string, string> dataSheetDictionary = dataSheetArray[ index ];
				string dataName = TSVParser.SafelyGetDataString( dataSheetDictionary, "Data Name" );
				string dataVersion = TSVParser.SafelyGetDataString( dataSheetDictionary, "Data Version" );

				JSONObject fileObj = FileDetailsFromLocalName( dataName, remoteFiles );
				if ( fileObj == null )
				{
					continue;
				}

				// Data Version must be an integer string, or int.Parse throws inside this
				// callback. Example: a row with version 7 whose local sheet is at 6 is queued; a
				// local version of 7 or more is skipped.
				int version2 = int.Parse( dataVersion );
				int currentFileVersion = TSVParser.GetVersionWithFilename( dataName );
				if ( currentFileVersion >= version2 )
				{
					continue;
				}

				// AddField changes the JSON object inside the remote list itself, not a copy made
				// here.
				fileObj.AddField( "dataName", dataName );
				fileObj.AddField( "dataVersion", dataVersion );

				dataFiles.Add( fileObj );

				if ( progressFunc != null )
				{
					progressFunc();
				}
			}

			if ( completeFunc != null )
			{
				completeFunc( dataFiles );
			}
		}, failedFunc, progressFunc ) );
	}

	/// <summary>
	/// Clears the data-ready flag, then downloads the queued sheets one by one from index 0.
	/// Nothing here sets gotData back to true.
	/// </summary>
	public static IEnumerator SyncGameData( List<JSONObject> remoteFiles, Action onComplete, Action<string> onFailed, Action onProgress )
	{
		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		yield return new WaitForSeconds( progressDelaySeconds );

		gotData = false;

		instance.StartCoroutine( GetGameData( remoteFiles, 0, completeFunc, failedFunc, progressFunc ) );
	}

	/// <summary>
	/// Runs like the bundle chain: each sheet's success starts the next index and fires one
	/// progress call, and a failure ends the chain.
	/// </summary>
	private static IEnumerator GetGameData( List<JSONObject> fileDetails, int dataIndex, Action onComplete, Action<string> onFailed, Action onProgress )
	{
		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		yield return new WaitForSeconds( progressDelaySeconds );

		if ( dataIndex >= fileDetails.Count )
		{
			if ( completeFunc != null )
			{
				completeFunc();
			}
			yield break;
		}

		List<JSONObject> dataFiles = fileDetails;
		int fileIndex = dataIndex;

		JSONObject dataFile = dataFiles[ fileIndex ];
		// Reads the dataName and dataVersion fields that GetDataFilesList added.
		string dataName = JsonIdleHelper.SanitiseStringExtents( dataFile[ "dataName" ].ToString() );
		string dataUrl = JsonIdleHelper.SanitiseStringExtents( dataFile[ "absoluteUrl" ].ToString() );
		string versionString = JsonIdleHelper.SanitiseStringExtents( dataFile[ "dataVersion" ].ToString() );
		int dataVersion = int.Parse( versionString );

		instance.StartCoroutine( DownloadData( dataName, dataUrl, dataVersion, false, false, () =>
		{
			fileIndex += 1;
			if ( progressFunc != null )
			{
				progressFunc();
			}
			instance.StartCoroutine( GetGameData( dataFiles, fileIndex, completeFunc, failedFunc, progressFunc ) );
		},
		( string error ) =>
		{
			if ( failedFunc != null )
			{
				failedFunc( error );
			}
		}, null ) );
	}

	/// <summary>
	/// Finds the remote entry for a local sheet name. "data_" is removed, the entry must contain
	/// the current game version tag, and that tag with its underscore is removed before a
	/// case-insensitive compare. Example with game version 2.1: "data_Master_2100" → "Master_2100"
	/// → "master", which matches the local name "Master". Returns null when nothing matches.
	/// </summary>
	private static JSONObject FileDetailsFromLocalName( string localName, List<JSONObject> filesList )
	{
		string prefix = "data_";
		string versionString = CurrentVersionString();
		localName = localName.ToLower();

		foreach ( JSONObject fileObj in filesList )
		{
			string shortName = JsonIdleHelper.SanitiseString( fileObj[ "shortName" ].ToString() ).Replace( prefix, string.Empty );

			if ( ! shortName.Contains( versionString ) )
			{
				continue;
			}

			shortName = shortName.Replace( "_" + versionString, string.Empty ).ToLower();
			if ( shortName == localName )
			{
				return fileObj;
			}
		}
		return null;
	}

	/// <summary>
	/// When newVersion is zero or more and the local file is already at least that version,
	/// completes at once without downloading. Otherwise downloads the text, saves it encrypted and,
	/// for the master sheet, sets foundNewMaster. When newVersion is -1, the downloaded sheet is
	/// parsed for its version before saving.
	/// </summary>
	private static IEnumerator DownloadData( string fileName, string fileUrl, int newVersion, bool isMaster, bool doYield, Action onComplete, Action<string> onFailed, Action onProgress )
	{
		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if ( progressFunc != null )
		{
			progressFunc();
		}

		yield return new WaitForSeconds( quickProgressDelaySeconds );

		int currentFileVersion = TSVParser.GetVersionWithFilename( fileName );
		if ( newVersion > -1 )
		{
			if ( currentFileVersion >= newVersion )
			{
				if ( completeFunc != null )
				{
					completeFunc();
				}
				yield break;
			}
		}

		bool masterFile = isMaster;

		DownloadFile( fileUrl, doYield,
			( WWW dataWWW ) =>
			{
				string dataString = dataWWW.text;
				if ( newVersion <= -1 )
				{
					List<Dictionary<string, string>> dataSheetArray = TSVParser.Parse( dataString );
					newVersion = TSVParser.GetVersionWithDictionary( dataSheetArray );
				}
				SaveDataFile( fileName, dataString );

				if ( masterFile )
				{
					foundNewMaster = true;
				}

				if ( completeFunc != null )
				{
					completeFunc();
				}
			}, failedFunc, progressFunc );
	}

	/// <summary>
	/// Makes sure the data folder exists, then writes the text through Encryption.EncryptString to
	/// data/&lt;fileName&gt;.havocdata, replacing any earlier file.
	/// </summary>
	private static void SaveDataFile( string fileName, string fileData )
	{
		CreateDirectory( DownloadedDataPath() );
		string filePath = DownloadedDataPath() + fileName + DataEncryptedExtension;

		string encryptedData = Encryption.EncryptString( fileData );
		File.WriteAllText( filePath, encryptedData );
	}

	/// <summary>
	/// Top of the update chain. It fetches the list, sets the preview URL, picks bundles and then
	/// sheets to fetch, and records the version stamp. It then downloads the bundles, followed by
	/// the sheets. If neither list has entries, it completes without downloading. Each stage's
	/// failure goes straight to onFailed, and nothing after it runs.
	/// </summary>
	public static IEnumerator GetRemoteFiles( Action onComplete, Action<string> onFailed, Action onProgress, Action<float, float, int, int, string> setLoadingProgress )
	{
		OurLog.Log( "GetRemoteFiles A" );

		yield return new WaitForSeconds( progressDelaySeconds );

		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;
		Action<float, float, int, int, string> loadingProgress = setLoadingProgress;

		if ( progressFunc != null )
		{
			progressFunc();
		}

		OurLog.Log( "GetRemoteFiles B" );

		instance.StartCoroutine( UpdateRemoteFilesList( ( List<JSONObject> remoteFiles ) =>
		{
			OurLog.Log( "GetRemoteFiles C" );

			List<JSONObject> theFiles = remoteFiles;

			GetFacebookPreviewImage( remoteFiles );

			lastDownloadProgress = 0.0f;

			float lastVersion = GetLastVersionDownloadedData();

			OurLog.Log( "GetRemoteFiles D" );

			instance.StartCoroutine( GetBundleFilesList( lastVersion, theFiles,
				( List<JSONObject> bundleFiles ) =>
				{
					OurLog.Log( "GetRemoteFiles E" );

					instance.StartCoroutine( GetDataFilesList( lastVersion, theFiles,
						( List<JSONObject> dataFiles ) =>
						{
							OurLog.Log( "GetRemoteFiles F" );

							// we got the current file list, so
							// set the current version in PlayerPrefs to match
							// this way if we fail to download anything this time
							// we won't go back around and keep trying to download it again
							SetLastVersionDownloadedData();

							int numTotalFiles = dataFiles.Count + bundleFiles.Count;
							if ( numTotalFiles <= 0 )
							{
								if ( completeFunc != null )
								{
									completeFunc();
								}
								return;
							}

							OurLog.Log( "GetRemoteFiles G" );

							// Sizes come from each entry's fileSize field; a missing or unparsable
							// value counts as 0. The list holds data file sizes first, then bundle
							// sizes, and NextFile reads it by the count of finished files.
							List<float> fileSizes = new List<float>();

							float totalSize = 0.0f;
							foreach ( JSONObject fileDetails in dataFiles )
							{
								float fileSize = 0.0f;
								float.TryParse( JsonIdleHelper.SanitiseStringExtents( fileDetails[ "fileSize" ].ToString() ), out fileSize );
								totalSize += fileSize;
								fileSizes.Add( fileSize );
							}
							foreach ( JSONObject fileDetails in bundleFiles )
							{
								float fileSize = 0.0f;
								float.TryParse( JsonIdleHelper.SanitiseStringExtents( fileDetails[ "fileSize" ].ToString() ), out fileSize );
								totalSize += fileSize;
								fileSizes.Add( fileSize );
							}

							currentFiles = 0;
							currentSize = 0.0f;

							// Starts the progress coroutine before any download; it stops once
							// NextFile has counted numTotalFiles files.
							UpdateDownloadText( totalSize, numTotalFiles, fileSizes, loadingProgress );

							OurLog.Log( "GetRemoteFiles H" );

							instance.StartCoroutine( GetRemoteAssetBundles( bundleFiles,
							( ) =>
							{
								OurLog.Log( "GetRemoteFiles I" );

								instance.StartCoroutine( SyncGameData( dataFiles,
								( ) =>
								{
									OurLog.Log( "GetRemoteFiles J" );

									if ( completeFunc != null )
									{
										completeFunc();
									}
								},
								( string error ) =>
								{
									OurLog.Log( "GetRemoteFiles K" );

									if ( failedFunc != null )
									{
										failedFunc( error );
									}
								},
								// sync game data on read progress
								( ) =>
								{
									OurLog.Log( "GetRemoteFiles L" );

									// Each finished sheet advances the shared counters.
									NextFile( ref currentFiles, ref currentSize, numTotalFiles, fileSizes );
								}
								) );
							},
							( string error ) =>
							{
								OurLog.Log( "GetRemoteFiles M" );
								
								if ( failedFunc != null )
								{
									failedFunc( error );
								}
							},
							// get remote asset bundles progress
							( ) =>
							{
								OurLog.Log( "GetRemoteFiles N" );

								// Each finished bundle advances the shared counters.
								NextFile( ref currentFiles, ref currentSize, numTotalFiles, fileSizes );
							}
							) );
						},
							( string error ) =>
							{
								OurLog.Log( "GetRemoteFiles O" );

								if ( failedFunc != null )
								{
									failedFunc( error );
								}
							}, progressFunc
					) );
				},
				progressFunc
		) );
			},
			( string error ) =>
			{
				OurLog.Log( "GetRemoteFiles P" );

				if ( failedFunc != null )
				{
					failedFunc( error );
				}
			}, progressFunc
		) );
	}

	/// <summary>
	/// Counts one finished file and adds the size at its position. Example with sizes [100, 50] and
	/// two files: the first call gives 1 file and 100, and the second gives 2 files and 150 and
	/// stops the progress coroutine. A call past numTotalFiles only stops it again and does not
	/// read past the list. Callers pass the static fields by ref.
	/// </summary>
	private static void NextFile( ref int currentFiles, ref float currentSize, int numTotalFiles, List<float> fileSizes )
	{
		currentFiles += 1;
		if ( currentFiles <= numTotalFiles )
		{
			currentSize += fileSizes[ currentFiles - 1 ];
		}
		if ( currentFiles >= numTotalFiles )
		{
			StopUpdatingDownloadText();
		}
	}

	/// <summary>
	/// Sets the loop flag before starting, since DoUpdateDownloadText exits as soon as it sees the
	/// flag false. The Coroutine handle is kept so StopUpdatingDownloadText can stop it.
	/// </summary>
	private static void UpdateDownloadText( float totalSize, int numTotalFiles, List<float> fileSizes, Action<float, float, int, int, string> loadingProgress )
	{
		checkDownloadProgress = true;
		updateDownloadText = instance.StartCoroutine( DoUpdateDownloadText( totalSize, numTotalFiles, fileSizes, loadingProgress ) );
	}

	/// <summary>
	/// Every downloadCheckSeconds, reports finished bytes plus the in-flight share of the next
	/// file. Example: currentSize 300, next size 200 and currentProgress 0.5 give 400. The reported
	/// value only rises, and its int copies truncate, so 399.7 becomes 399. loadingProgress must
	/// not be null.
	/// </summary>
	private static IEnumerator DoUpdateDownloadText( float totalSize, int numTotalFiles, List<float> fileSizes, Action<float, float, int, int, string> loadingProgress )
	{
		while ( checkDownloadProgress )
		{
			float newCurrentSize = currentSize;
			if ( currentFiles < numTotalFiles )
			{
				newCurrentSize += fileSizes[ currentFiles ] * currentProgress;
			}
			if ( newCurrentSize > lastDownloadProgress )
			{
				lastDownloadProgress = newCurrentSize;
			}

			string textId = Localisation.hardCoded_Downloading_Key;

			loadingProgress( lastDownloadProgress, totalSize, (int)lastDownloadProgress, (int)totalSize, textId );

			yield return new WaitForSeconds( downloadCheckSeconds );
		}
	}

	/// <summary>
	/// Clears the loop flag and stops the coroutine if its handle is held. A second call finds no
	/// handle and only clears the flag.
	/// </summary>
	private static void StopUpdatingDownloadText()
	{
		checkDownloadProgress = false;
		if ( updateDownloadText != null )
		{
			instance.StopCoroutine( updateDownloadText );
			updateDownloadText = null;
		}
	}

	/// <summary>
	/// Checks three things: the stored master sheet parses to at least one row, no sheet it lists
	/// is behind the master's version, and every configured bundle is found locally. error receives
	/// the first problem found, or an empty string on success. Missing bundles have their date
	/// reset to zero.
	/// </summary>
	public static bool HaveNecessaryAssets( ref string error )
	{
		OurLog.Log( "HaveNecessaryAssets A" );

		List<Dictionary<string, string>> dataSheetArray = instance.dataManager.masterParser.Parse();
		if ( dataSheetArray.Count <= 0 )
		{
			OurLog.Log( "HaveNecessaryAssets B" );
			error = "Couldn't get master data sheet";
			return false;
		}

		OurLog.Log( "HaveNecessaryAssets C" );

		for ( int index = 0; index < dataSheetArray.Count; index ++ )
		{
			Dictionary<string, string> dataSheetDictionary = dataSheetArray[ index ];
			string dataName = TSVParser.SafelyGetDataString( dataSheetDictionary, "Data Name" );
			string dataVersion = TSVParser.SafelyGetDataString( dataSheetDictionary, "Data Version" );

			int masterDataVersion = int.Parse( dataVersion );
			int currentFileVersion = TSVParser.GetVersionWithFilename( dataName );
			// A sheet whose local version reads as -1 is not counted as missing here; only a known
			// version lower than the master's fails.
			if ( currentFileVersion != -1 && currentFileVersion < masterDataVersion )
			{
				OurLog.Log( "HaveNecessaryAssets D" );
				error = "Couldn't find data file " + dataName;
				return false;
			}
		}

		OurLog.Log( "HaveNecessaryAssets E" );

		bool anyMissing = false;
		string missing = string.Empty;

		foreach ( string bundleName in instance.bundleNames )
		{
			if ( ! AssetsManager.GotBundle( bundleName ) )
			{
				SetBundleDate( bundleName, 0L );

				anyMissing = true;
				// Collects every missing name before failing, giving for example "ui, fx, ".
				missing += bundleName + ", ";
			}
		}

		OurLog.Log( "HaveNecessaryAssets F" );

		if ( anyMissing )
		{
			OurLog.Log( "HaveNecessaryAssets G" );
			error = "Couldn't find bundle files " + missing;
			return false;
		}

		OurLog.Log( "HaveNecessaryAssets H" );
		error = string.Empty;
		return true;
	}

	/// <summary>
	/// Renames the bundle to its full name so AssetBundleFromName can compare names directly. A
	/// second bundle with the same name is not added.
	/// </summary>
	private static void AddBundle( AssetBundle bundle )
	{
		bundle.name = GetBundleFullName( bundle.name );
		if ( ! AssetBundleIsLoaded( bundle.name ) )
		{
			bundles.Add( bundle );
		}
	}

	private static bool AssetBundleIsLoaded( string bundleName )
	{
		if ( AssetBundleFromName( bundleName ) != null )
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both sides are in full form: a short or full query becomes, for example,
	/// "bundle_ui_ios_1250" and is compared exactly with the names set by AddBundle.
	/// </summary>
	private static AssetBundle AssetBundleFromName( string bundleName )
	{
		string desiredBundleName = GetBundleFullName( bundleName );
		foreach ( AssetBundle assetBundle in bundles )
		{
			if ( assetBundle.name == desiredBundleName )
			{
				return assetBundle;
			}
		}
		return null;
	}

	/// <summary>
	/// Collects the configured bundles that are not loaded yet and loads them one by one through
	/// LoadNextAssetBundle; it completes at once when all are loaded. The chain finishes in
	/// callbacks after this coroutine has ended.
	/// </summary>
	public static IEnumerator LoadUnloadedAssets( Action onComplete, Action<string> onFailed, Action onProgress )
	{
		OurLog.Log( "LoadUnloadedAssets A" );

		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if ( progressFunc != null )
		{
			progressFunc();
		}

		OurLog.Log( "LoadUnloadedAssets B" );

		yield return new WaitForSeconds( progressDelaySeconds );

		List<string> needBundles = new List<string>();

		foreach ( string shortName in instance.bundleNames )
		{
			if ( ! AssetBundleIsLoaded( shortName ) )
			{
				needBundles.Add( shortName );
			}
		}

		OurLog.Log( "LoadUnloadedAssets C" );

		if ( needBundles.Count <= 0 )
		{
			OurLog.Log( "LoadUnloadedAssets D" );
			if ( onComplete != null )
			{
				onComplete();
			}
			yield break;
		}

		OurLog.Log( "LoadUnloadedAssets E total expected: " + needBundles.Count );

		LoadNextAssetBundle( 0, needBundles, completeFunc, failedFunc, progressFunc );
	}

	/// <summary>
	/// Loads needBundles[index] with GetLocalAssetBundle, adds it, then calls itself for index + 1;
	/// past the end it completes. Progress fires on entry, on each success and inside
	/// GetLocalAssetBundle, so it is not a per-bundle count. A failure ends the chain.
	/// </summary>
	private static void LoadNextAssetBundle( int index, List<string> needBundles, Action onComplete, Action<string> onFailed, Action onProgress )
	{
		OurLog.Log( "LoadNextAssetBundle index: " + index );

		Action completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if ( progressFunc != null )
		{
			progressFunc();
		}

		if ( index >= needBundles.Count )
		{
			if ( completeFunc != null )
			{
				completeFunc();
			}
			return;
		}

		int theIndex = index;
		List<string> bundleNames = needBundles;
		string theBundleName = needBundles[ theIndex ];

		instance.StartCoroutine( GetLocalAssetBundle( theBundleName,
			( AssetBundle bundle ) =>
			{
				OurLog.Log( "LoadNextAssetBundle success name: " + theBundleName );
				if ( progressFunc != null )
				{
					progressFunc();
				}
				AddBundle( bundle );
				theIndex += 1;
					LoadNextAssetBundle( theIndex, bundleNames, completeFunc, failedFunc, progressFunc );
			},
			( string error ) =>
			{
				OurLog.Log( "LoadNextAssetBundle failed name: " + theBundleName );
				if ( failedFunc != null )
				{
					failedFunc( error );
				}
			},
			progressFunc
		) );

		// Logged right after the load starts, before it finishes.
		OurLog.Log( "LoadNextAssetBundle end" );
	}

	/// <summary>
	/// Linear search by exact name that returns the first match or null.
	/// </summary>
	public static GameObject GameObjectFromSpecialPrefabs( string objectName )
	{
		GetInstance();
		foreach ( GameObject gameObj in instance.specialPrefabs )
		{
			if ( gameObj.name == objectName )
			{
				return gameObj;
			}
		}
		return null;
	}

	/// <summary>
	/// Looks in specialPrefabs, then in the first loaded bundle containing the name, then in
	/// Resources. A Resources miss returns null without caching, so the next call looks again. A
	/// bundle result is cached even when null, so that name keeps returning null from the cache.
	/// Null or empty names return null.
	/// </summary>
	public static GameObject GetGameObject( string objectName )
	{
		if ( ( objectName == null ) || ( objectName == string.Empty ) )
		{
			return null;
		}

		GetInstance();

		if ( ! gameObjectDictionary.ContainsKey( objectName ) )
		{
			GameObject gameObj = GameObjectFromSpecialPrefabs( objectName );
			if ( gameObj == null )
			{
				AssetBundle assetBundle = AssetBundleForAsset( objectName );
				if ( assetBundle == null )
				{
					gameObj = Resources.Load< GameObject >( objectName );
					if ( gameObj == null )
					{
						return null;
					}
				}
				else
				{
					gameObj = assetBundle.LoadAsset< GameObject >( objectName );
				}
			}

			gameObjectDictionary[ objectName ] = gameObj;
			
			if ( gameObj == null && instance.debug )
			{
				OurLog.LogError( "Couldn't get gameObject: " + objectName );
			}
		}

		if ( ! gameObjectDictionary.ContainsKey( objectName ) )
		{
			if ( instance.debug )
			{
				OurLog.Log( "GetGameObject couldn't find object: " + objectName );
			}
			return null;
		}

		return gameObjectDictionary[ objectName ];
	}

	/// <summary>
	/// Same lookup and caching scheme as GetGameObject, without the special prefabs step.
	/// </summary>
	public static AudioClip GetAudioClip( string objectName )
	{
		if ( ( objectName == null ) || ( objectName == string.Empty ) )
		{
			return null;
		}

		GetInstance();

		if ( ! audioDictionary.ContainsKey( objectName ) )
		{
			AudioClip audioClip = null;

			AssetBundle assetBundle = AssetBundleForAsset( objectName );
			if ( assetBundle == null )
			{
				audioClip = Resources.Load< AudioClip >( objectName );
				if ( audioClip == null )
				{
					return null;
				}
			}
			else
			{
				audioClip = assetBundle.LoadAsset< AudioClip >( objectName );
			}

			audioDictionary[ objectName ] = audioClip;
			
			if ( audioClip == null && instance.debug )
			{
				OurLog.Log( "Couldn't get audio: " + objectName );
			}
		}

		if ( ! audioDictionary.ContainsKey( objectName ) )
		{
			if ( instance.debug )
			{
				OurLog.Log( "GetAudioClip couldn't find audio: " + objectName );
			}
			return null;
		}

		return audioDictionary[ objectName ];
	}

	/// <summary>
	/// Same lookup and caching scheme for sprites; SetSprite uses it to swap in the managed copy.
	/// </summary>
	public static Sprite GetSprite( string objectName )
	{
		if ( ( objectName == null ) || ( objectName == string.Empty ) )
		{
			return null;
		}

		GetInstance();

		if ( ! spritesDictionary.ContainsKey( objectName ) )
		{
			Sprite spriteObject = null;

			AssetBundle assetBundle = AssetBundleForAsset( objectName );
			if ( assetBundle == null )
			{
				spriteObject = Resources.Load< Sprite >( objectName );
				if ( spriteObject == null )
				{
					return null;
				}
			}
			else
			{
				spriteObject = assetBundle.LoadAsset< Sprite >( objectName );
			}

			spritesDictionary[ objectName ] = spriteObject;
			
			if ( spriteObject == null && instance.debug )
			{
				OurLog.LogError( "Couldn't get sprite: " + objectName );
			}
		}

		if ( ! spritesDictionary.ContainsKey( objectName ) )
		{
			if ( instance.debug )
			{
				OurLog.Log( "GetSprite couldn't find sprite: " + objectName );
			}
			return null;
		}

		return spritesDictionary[ objectName ];
	}

	/// <summary>
	/// Same lookup and caching scheme for TextMesh Pro font assets.
	/// </summary>
	public static TMP_FontAsset GetFont( string objectName )
	{
		if ( ( objectName == null ) || ( objectName == string.Empty ) )
		{
			return null;
		}

		GetInstance();

		if ( ! fontsDictionary.ContainsKey( objectName ) )
		{
			TMP_FontAsset fontObject = null;

			AssetBundle assetBundle = AssetBundleForAsset( objectName );
			if ( assetBundle == null )
			{
				fontObject = Resources.Load< TMP_FontAsset >( objectName );
				if ( fontObject == null )
				{
					return null;
				}
			}
			else
			{
				fontObject = assetBundle.LoadAsset< TMP_FontAsset >( objectName );
			}

			fontsDictionary[ objectName ] = fontObject;
			
			if ( fontObject == null && instance.debug )
			{
				OurLog.LogError( "Couldn't get font: " + objectName );
			}
		}

		if ( ! fontsDictionary.ContainsKey( objectName ) )
		{
			if ( instance.debug )
			{
				OurLog.Log( "GetFont couldn't find font: " + objectName );
			}
			return null;
		}

		return fontsDictionary[ objectName ];
	}

	/// <summary>
	/// Prefabs share GetGameObject's lookup and cache.
	/// </summary>
	public static GameObject GetPrefab( string prefabName )
	{
		return GetGameObject( prefabName );
	}

	/// <summary>
	/// Fills instance on first use from the scene object named "Assets". If no such object exists,
	/// manager is null and GetComponent throws; if the object lacks this component, instance stays
	/// null.
	/// </summary>
	public static void GetInstance()
	{
		if ( instance == null )
		{
			GameObject manager;
			manager = GameObject.Find( "Assets" );

			instance = manager.GetComponent< AssetsManager >();
		}
	}

	/// <summary>
	/// Returns the tag at the index of the first bundle name found inside the asset name, matched
	/// case-sensitively. For example, "ui_icon" with bundleNames ["ui"] gives bundleTags[0]. With
	/// no match, it returns the asset name itself.
	/// </summary>
	static private string OnDemandTagFromAsset( string assetName )
	{
		for ( int i = 0; i < instance.bundleNames.Count; i++ )
		{
			string bundleName = instance.bundleNames[ i ];
			if ( assetName.Contains( bundleName ) )
			{
				return instance.bundleTags[ i ];
			}
		}
		return assetName;
	}

	/// <summary>
	/// Downloads a bundle file as raw bytes and accepts it only with a non-empty body and no error
	/// text. With doYield, it fires progress and pauses first, and DoDownloadFile waits for the
	/// whole request. No bundle is parsed here; callers save or load the bytes.
	/// </summary>
	static private IEnumerator GetAssetBundleWWW( string bundleName, string url, bool doYield, Action<WWW> onComplete, Action<string> onFailed, Action onProgress )
	{
		OurLog.Log( "GetAssetBundleWWW bundleName: " + bundleName + ", url: " + url );

		Action<WWW> completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if ( doYield )
		{
			if ( progressFunc != null )
			{
				progressFunc();
			}

			yield return new WaitForSeconds( progressDelaySeconds );
		}

		string theUrl = url;

		DownloadFile( theUrl, doYield,
			( WWW www ) =>
			{
				// check it isn't an error
				if (    ( www.bytes == null )
					||  ( www.bytes.Length <= 0 )
					||  ( ! string.IsNullOrEmpty( www.error ) )
				)
				{
					if ( failedFunc != null )
					{
						if ( ! string.IsNullOrEmpty( www.error ) )
						{
							failedFunc( "GetAssetBundleWWW error: " + www.error );
						}
						else
						{
							failedFunc( "GetAssetBundleWWW asset bundle invalid!" );
						}
					}
					return;
				}

				if ( completeFunc != null )
				{
					completeFunc( www );
				}
			},
			( string wwwError ) =>
			{
				if ( failedFunc != null )
				{
					failedFunc( wwwError );
				}
			},
			progressFunc
		);
	}

	/// <summary>
	/// Resolves a name to an AssetBundle. An already loaded copy is returned; otherwise
	/// CheckHaveLocalBundleAndGetPath picks a path. Streaming-asset paths are read through WWW,
	/// saved gunzipped to the persistent path and loaded from there. Other paths are loaded with
	/// LoadFromFile, falling back to reading the file through a file URL. Not-found and WWW read
	/// failures reset the bundle date to zero.
	/// </summary>
	static private IEnumerator GetLocalAssetBundle( string bundleName, Action<AssetBundle> onComplete, Action<string> onFailed, Action onProgress )
	{
		OurLog.Log( "GetLocalAssetBundle " + bundleName );

		Action<AssetBundle> completeFunc = onComplete;
		Action<string> failedFunc = onFailed;
		Action progressFunc = onProgress;

		if ( progressFunc != null )
		{
			progressFunc();
		}

		yield return new WaitForSeconds( progressDelaySeconds );

		OurLog.Log( "GetLocalAssetBundle A" );

		AssetBundle bundle = AssetBundleFromName( bundleName );
		if ( bundle != null )
		{
			OurLog.Log( "GetLocalAssetBundle B" );
			if ( completeFunc != null )
			{
				completeFunc( bundle );
			}
			yield break;
		}

		OurLog.Log( "GetLocalAssetBundle C" );

		string path = string.Empty;
		bool loadFromStreamingAssets = false;
		bool foundLocal = CheckHaveLocalBundleAndGetPath( bundleName, out path, out loadFromStreamingAssets );

		string theBundleName = bundleName;

		if ( ! foundLocal )
		{
			OurLog.Log( "GetLocalAssetBundle D" );
			SetBundleDate( bundleName, 0L );
			if ( failedFunc != null )
			{
				failedFunc( "Bundle not found at path " + path );
			}
			yield break;
		}

		OurLog.Log( "GetLocalAssetBundle E" );

		// We have to handle android separately because
		// the files are actually zipped inside the apk
		// and we have to use WWW to read them!
		if ( loadFromStreamingAssets )
		{
			OurLog.Log( "GetLocalAssetBundle F" );

			instance.StartCoroutine( GetAssetBundleWWW( theBundleName, path, true,
				( WWW www ) =>
				{
					OurLog.Log( "GetLocalAssetBundle G" );

					// SaveAssetBundleData decompresses before writing, so the streaming copy goes
					// through the same gunzip step as downloaded data.
					SaveAssetBundleData( theBundleName, www, (long)UnbiasedTime.Instance.NowSeconds(),
					() =>
					{
						OurLog.Log( "GetLocalAssetBundle H" );

						// Loads the copy just written to the persistent path, not the streaming
						// path it was read from.
						string shortBundlePath = GetBundleLocalPath( bundleName );
						AssetBundle localBundle = null;
						try
						{
							OurLog.Log( "Ignore the next error if it's ab..." );
							localBundle = AssetBundle.LoadFromFile( shortBundlePath );
						}
						catch ( UnityException exception )
						{
							OurLog.Log( "Loading local bundle exception: " + exception.Message );
							localBundle = null;
						}

						OurLog.Log( "GetLocalAssetBundle I" );

						if ( localBundle != null )
						{
							OurLog.Log( "GetLocalAssetBundle J" );

							localBundle.name = theBundleName;
							if ( completeFunc != null )
							{
								completeFunc( localBundle );
							}
						}
						else
						{
							OurLog.Log( "GetLocalAssetBundle K" );

							if ( failedFunc != null )
							{
								failedFunc( "Bundle not found at path " + path );
							}
						}
					},
					failedFunc, progressFunc );
				},
				( string wwwError ) =>
				{
					OurLog.Log( "GetLocalAssetBundle L " + wwwError );

					SetBundleDate( theBundleName, 0 );
					if ( failedFunc != null )
					{
						failedFunc( "Bundle not found at path " + path );
					}
				}, progressFunc
			) );

			yield break;
		}

		OurLog.Log( "GetLocalAssetBundle M" );

		AssetBundle localBundle2 = null;
		try
		{
			OurLog.Log( "Ignore the next error..." );
			localBundle2 = AssetBundle.LoadFromFile( path );
		}
		catch ( UnityException exception )
		{
			OurLog.Log( "Loading local bundle exception: " + exception.Message );
			localBundle2 = null;
		}

		if ( localBundle2 != null )
		{
			OurLog.Log( "GetLocalAssetBundle N" );

			localBundle2.name = theBundleName;
			if ( completeFunc != null )
			{
				completeFunc( localBundle2 );
			}
		}
		else
		{
			OurLog.Log( "GetLocalAssetBundle O" );

			string url = "file://" + path.Replace( "res://", string.Empty );
			OurLog.Log( "GetLocalAssetBundle P " + url );

			instance.StartCoroutine( GetAssetBundleWWW( theBundleName, url, true,
				( WWW www ) =>
				{
					OurLog.Log( "GetLocalAssetBundle Q " + theBundleName + ", " + url );

					OnAssetDownloadComplete( www, theBundleName, completeFunc, failedFunc, progressFunc );
				},
				( string wwwError ) =>
				{
					OurLog.Log( "GetLocalAssetBundle R " + theBundleName + ", " + url );

					SetBundleDate( theBundleName, 0 );
					if ( failedFunc != null )
					{
						failedFunc( wwwError );
					}
				}, progressFunc
			) );
		}
	}

	/// <summary>
	/// Full name without the prefix and with dots removed: "ui" gives "ui_android_1250". It is used
	/// for bundles under Resources and streaming assets, which carry no extension.
	/// </summary>
	private static string GetResourcesBundlePath( string bundleName )
	{
		bundleName = GetBundleFullName( bundleName ).Replace( instance.bundlePrefix + "_", string.Empty ).Replace( ".", string.Empty );
		return bundleName;
	}

	private static AssetBundle LoadBundleFromResources( string path )
	{
		AssetBundle theBundle = null;

		return theBundle;
	}

	/// <summary>
	/// Gzip data is saved decompressed to the persistent path and loaded again through
	/// GetLocalAssetBundle, which then finds that file first. Other data is used as a bundle
	/// directly, taken from the WWW or, failing that, loaded from memory.
	/// </summary>
	private static void OnAssetDownloadComplete( WWW www, string theBundleName, Action<AssetBundle> completeFunc, Action<string> failedFunc, Action progressFunc )
	{
		if ( GZipTool.IsGZipHeader( www.bytes ) )
		{
			SaveAssetBundleData( theBundleName, www, (long)UnbiasedTime.Instance.NowSeconds(),
			() =>
			{
				instance.StartCoroutine( GetLocalAssetBundle( theBundleName, completeFunc, failedFunc, progressFunc ) );
			},
				failedFunc, progressFunc );
		}
		else
		{
			AssetBundle assetBundle = www.assetBundle;
			if ( ( assetBundle == null ) && ( www != null ) && ( www.bytes != null ) )
			{
				assetBundle = AssetBundle.LoadFromMemory( www.bytes );
			}

			if ( assetBundle != null )
			{
				assetBundle.name = theBundleName;
				if ( completeFunc != null )
				{
					completeFunc( assetBundle );
				}
			}
			else if ( failedFunc != null )
			{
				failedFunc( "GetLocalAssetBundle couldn't load bundle " + theBundleName );
			}
		}
	}

	/// <summary>
	/// Returns the first loaded bundle, in the order bundles were added, that contains an asset of
	/// this name. A name present in several bundles therefore resolves to the earliest one.
	/// </summary>
	static private AssetBundle AssetBundleForAsset( string objectName )
	{
		AssetBundle foundAssetBundle = null;
		foreach ( AssetBundle assetBundle in bundles )
		{
			if ( assetBundle.Contains( objectName ) )
			{
				foundAssetBundle = assetBundle;
				break;
			}
		}

		if ( foundAssetBundle == null && instance.debug )
		{
			OurLog.Log( "AssetBundleForAsset no bundle found for object: " + objectName );
		}

		return foundAssetBundle;
	}

	/// <summary>
	/// Replaces the given sprite with the managed copy of the same name when GetSprite finds one,
	/// and otherwise keeps it. A null sprite clears the image, and a null image does nothing.
	/// </summary>
	public static void SetSprite( Image source, Sprite sprite )
	{
		if ( source == null )
		{
			return;
		}

		Sprite actualSprite = null;

		if ( sprite != null )
		{
			actualSprite = AssetsManager.GetSprite( sprite.name );
			if ( actualSprite == null )
			{
				actualSprite = sprite;
			}
		}

		source.sprite = actualSprite;
	}

	public static string StreamingAssetsPath()
	{
		return Application.streamingAssetsPath;
	}
}
