/*
 * Keeps static string tables per language code, chooses the current language, and maps fonts for
 * it. ParseData fills the table for the current language from TSV rows on a scene object named
 * "Strings". InitHardcodedStrings adds eight fallback keys plus GAME_VERSION for every language
 * without overwriting. LocString calls ParseData, then looks up an ID, refills the fallbacks on a
 * miss, and finally hands off to LocStringComplex, which replaces [[key]] segments. LocFont swaps
 * TextMeshPro font assets by currentIndex and caches each asset it loads. Every static array below
 * is indexed in the same order as languageCodes.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class Localisation : MonoBehaviour 
{
	public static string headingString = "heading";

	public static string standardHeadingFont = "BattleQuest Heading SDF";
	public static string standardFont = "BattleQuest Regular SDF";
	

	/// <summary>
	/// languageNames, headingFonts, standardFonts and each hardCoded_ array hold one entry per code
	/// in this order, 11 in all, so adding a language means appending to every one of them.
	/// </summary>
	public static string[] languageCodes = new string[]{	"en",		"fr",		"it",		"ge",		"sp",		"bz",			"kr",			"cn",			"ru",			"jp",			"tu"};
	/// <summary>
	/// SetupLanguage compares these, ignoring case, with Application.systemLanguage.ToString(); for
	/// example, French gives index 1, "fr".
	/// </summary>
	public static string[] languageNames = new string[]{	"English",	"French",	"Italian",	"German",	"Spanish",	"Portuguese",	"Korean",		"Chinese",		"Russian",		"Japanese",		"Turkish"};

	public static string[] headingFonts = new string[]{		standardHeadingFont,	standardHeadingFont,		standardHeadingFont,	standardHeadingFont,	standardHeadingFont,	standardHeadingFont,	"Header_Korean SDF",	"Header_Chinese_Simplified SDF",	"Header_Russian SDF",	"Header_Japanese SDF",	"Header_Turkish SDF"};
	public static string[] standardFonts = new string[]{		standardFont,	standardFont,		standardFont,	standardFont,	standardFont,	standardFont,	"Regular_Korean SDF",	"Regular_Chinese_Simplified SDF",	"Regular_Russian SDF",	"Regular_Japanese SDF",	"Regular_Turkish SDF"};


	/// <summary>
	/// Can become -1 when SetLanguageCodeFromSelection gets a code that is not in languageCodes;
	/// LocFont and GetLanguageCode check for that.
	/// </summary>
	public static int currentIndex = 0;
	public static string currentCode = "en";
	/// <summary>
	/// When the DataManager language, lowercased, equals this value, SetLanguageCodeFromSelection
	/// keeps the language that SetupLanguage picked.
	/// </summary>
	public static string useSystemLanguage = "system";
	/// <summary>
	/// Semicolon-separated default, replaced by the C_ApprovedLanguages constant when present; its
	/// first entry is the fallback language.
	/// </summary>
	public static string approvedLanguages = "en;fr;it;ge;sp;bz;kr;cn;ru;jp;tu";
	
	
	/// <summary>
	/// Outer key is a language code, inner key is a string ID.
	/// </summary>
	public static Dictionary<string, Dictionary<string, string>> strings = new Dictionary<string, Dictionary<string, string>>();

	/// <summary>
	/// Keyed by font asset name; only successful Resources loads are stored.
	/// </summary>
	public static Dictionary<string, TMP_FontAsset> fonts = new Dictionary<string, TMP_FontAsset>();







	// hard coded strings

	public static string hardCoded_Loading_Key = "LOADING";
	/// <summary>
	/// Each hardCoded_ array is indexed like languageCodes, and its key sits just above it.
	/// </summary>
	public static string[] hardCoded_Loading = new string[]{	"LOADING",		"CHARGEMENT",	"CARICAMENTO...",	"LADE",			"CARGANDO",		"CARREGANDO",		"불러오는 중",	"加载",			"ЗАГРУЗКА",		"ロード中",		"YÜKLENİYOR"};

	public static string hardCoded_Downloading_Key = "DOWNLOADING";
	public static string[] hardCoded_Downloading = new string[]{"UPDATING",		"ACTUALISATION","IN AGGIORNAMENTO",	"AKTUALISIERUNG","ACTUALIZACIÓN","ATUALIZANDO",		"업데이트하기",	"现代化",		"ОБНОВЛЕНИЕ",	"更新",	"GÜNCELLEME"};

	public static string hardCoded_Checking_Key = "LEADERBOARD_CHECKING";
	public static string[] hardCoded_Checking = new string[]{	"Checking...","Vérification en cours…",		"Verifica in corso...",		"Überprüfung läuft ...",		"Comprobando…",		"Verificando...",		"확인 중…","检查中…","Проверка...","確認中…\t","Kontrol ediliyor..."};

	public static string hardCoded_DataError_Key = "REMOTE_DATA_ERROR_RETRY";
	public static string[] hardCoded_DataError = new string[]{	"We were unable to download all the data required to start the game.\n\nWould you like to try again?",
																"Nous n'avons pas pu télécharger les données requises pour commencer la partie.\n\nVoulez-vous réessayer ?",
																"Impossibile scaricare tutti i dati necessari per avviare il gioco.\n\nVuoi riprovare?",
																"Wir konnten nicht alle benötigten Daten herunterladen, um das Spiel zu starten.\n\nMöchtest du es noch mal versuchen?",
																"No hemos podido descargar todos los datos necesarios para iniciar la partida.\n\n¿Deseas volver a intentarlo?",
																"Não foi possível baixar todos os dados necessários para iniciar o jogo.\n\nQuer tentar de novo?",
																"게임을 시작하기 위해 필요한 모든 데이터를 다운로드하지 못했습니다.\n\n다시 시도하시겠습니까?",
																"我们无法下载启动游戏所需的全部数据。\n\n你想再试一次吗?",
																"Нам не удалось загрузить данные, необходимые для запуска игры.\n\nПовторить попытку?",
																"ゲームを開始するのに必要なデータをすべてダウンロードできませんでした。\n\nもう一度やり直してみますか?",
																"Oyuna başlamak için gerekli tüm veriyi indiremedik.\n\nYeniden denemek ister misin?"
															};

	public static string hardCoded_OutOfDate_Key = "VERSION_OUT_OF_DATE";
	public static string[] hardCoded_OutOfDate = new string[]{	"New version released! Please update the game to continue.",
																"Nouvelle version disponible! S'il vous plaît mettre à jour le jeu pour continuer.",
																"Nuova versione rilasciata! Si prega di aggiornare il gioco per continuare.",
																"Neue Version veröffentlicht! Bitte aktualisieren Sie das Spiel fortzusetzen.",
																"Nueva versión liberada! Por favor, actualice el juego continúe.",
																"Nova versão lançada! Por favor, atualizar o jogo para continuar.",
																"새로운 버전 출시! 게임이 계속 업데이트하시기 바랍니다.",
																"新版发布了！请更新游戏继续下去。",
																"Новая версия! Пожалуйста, обновите игру, чтобы продолжить.",
																"新しいバージョンがリリース！ゲームを継続する更新してください。",
																"Yeni bir sürümünü yayımladı! Oyun devam etmek için lütfen güncelleyin."	};

	public static string hardCoded_TryAgain_Key = "TRY_AGAIN";
	public static string[] hardCoded_TryAgain = new string[]{	"Try Again","Réessayer","Riprova","Versuch es noch einmal","Inténtalo de nuevo","Tente novamente","다시 시도\t","再试一次","Попробуй еще раз","再試行する","Tekrar dene"};

	public static string hardCoded_Continue_Key = "BUTTON_CONTINUE";
	public static string[] hardCoded_Continue = new string[]{	"Continue","Continuer","Continua","Fortsetzen","Continuar","Continuar","계속하기","继续","продолжить","次へ","Devam Et"};

	public static string hardCoded_NetworkError_Key = "NETWORK_ERROR";
	public static string[] hardCoded_NetworkError = new string[]{"Network Error","Erreur réseau","Errore di rete","Netzwerkfehler","Error de red","Erro de rede","네트워크 오류","网络错误","Ошибка сети","ネットワークエラー","Ağ hatası"};

	// End

	public static string[] hardCoded_Keys = new string[]{
		hardCoded_Loading_Key,
		hardCoded_Downloading_Key,
		hardCoded_Checking_Key,
		hardCoded_DataError_Key,
		hardCoded_OutOfDate_Key,
		hardCoded_TryAgain_Key,
		hardCoded_Continue_Key,
		hardCoded_NetworkError_Key
	};

	/// <summary>
	/// Row j holds the translations for hardCoded_Keys[j], and InitHardcodedStrings reads it as
	/// [key][language].
	/// </summary>
	public static string[][] hardCoded_Strings = new string[][]{
		hardCoded_Loading,
		hardCoded_Downloading,
		hardCoded_Checking,
		hardCoded_DataError,
		hardCoded_OutOfDate,
		hardCoded_TryAgain,
		hardCoded_Continue,
		hardCoded_NetworkError
	};
	












	/// <summary>
	/// Paired by index: LocString swaps an exact match in replaceStrings for withStrings at the
	/// same index before the lookup. Both are empty here, so nothing is remapped.
	/// </summary>
	public static string[] replaceStrings = new string[0];
	public static string[] withStrings = new string[0];


	/// <summary>
	/// Set only by ParseData once the "Strings" object is found, and cleared by Reset.
	/// </summary>
	public static bool initialised = false;

	/// <summary>
	/// With force false, AddString keeps any entry the TSV already supplied, so these act only as
	/// fallbacks.
	/// </summary>
	public static void InitHardcodedStrings( bool setupLanguage )
	{
		if (setupLanguage) {
			SetupLanguage ();
		}

		// For example, a version that prints as 1.2 with build 45 in development gives "1.2
		// (45/D)".
		string version = DataManager.Instance.currentVersion.ToString();
		version += " (";
		version += DataManager.Instance.buildNumber;
		if( DataManager.Instance.development ){
			version += "/D";
		}
		version += ")";

		// Fills every language, not just the current one, so a later language switch still has
		// these keys.
		for( int i=0; i<languageCodes.Length; i++ ){
			string code = languageCodes[i];

			for( int j=0; j<hardCoded_Keys.Length; j++ ){
				string str = hardCoded_Strings[j][i];
				AddString( hardCoded_Keys[j], code, str, false );
			}

			AddString( "GAME_VERSION", code, version, false );
		}
	}

	/// <summary>
	/// Compares without regard to case and returns -1 for an unknown code; code must not be null,
	/// because ToLower is called on it.
	/// </summary>
	private static int IndexOfCode( string code )
	{
		code = code.ToLower ();

		for( int i=0; i<languageCodes.Length; i++ ){
			if( code == languageCodes[i].ToLower() ){
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// The priority order is the saved preference, then the system language, then the first
	/// approved language. SetLanguageCodeFromSelection runs last.
	/// </summary>
	public static void SetupLanguage()
	{

		string customApprovedLanguages = approvedLanguages;
		if (DataManager.StringConstants.ContainsKey ("C_ApprovedLanguages")) {
			customApprovedLanguages = DataManager.StringConstants ["C_ApprovedLanguages"];
		}

		// Stays 0 ("en") when the first approved code is not in languageCodes.
		int firstIndexOfApprovedLanguages = 0;
		string[] approvedLangaugesArray = customApprovedLanguages.Split(';');
		if( approvedLangaugesArray.Length > 0 ){
			string firstCodeInApproved = approvedLangaugesArray[0].ToLower();
			for( int i=0; i<languageCodes.Length; i++ ){
				if( languageCodes[i].ToLower() == firstCodeInApproved ){
					firstIndexOfApprovedLanguages = i;
					break;
				}
			}
		}

		string stringCode = PlayerData.GetLanguagePreference();
		if (PlayerData.HaveOldLanguagePreference())
			PlayerData.SetLanguagePreference (stringCode);
		
		int index = IndexOfCode( stringCode );
		// A preference that is not a known code falls back to matching the system language name.
		if( index <= -1 ){

			// System language fallback
			string sysLan = Application.systemLanguage.ToString();
			for( int i=0; i<languageNames.Length; i++ ){
				string lan = languageNames[i];
				if( lan.ToLower() == sysLan.ToLower() ){
					index = i;
					break;
				}
			}
		}

		if( index == -1 || index >= languageCodes.Length ){
			index = firstIndexOfApprovedLanguages;
		}
		else if( index != firstIndexOfApprovedLanguages ){
			// This is a substring test on the whole approved string, so "fr" passes against
			// "en;fr;it".
			if( !customApprovedLanguages.ToLower().Contains( languageCodes[index].ToLower() ) ){
				// We've chosen a language that isn't listed as approved, fall back to the first approved language
				index = firstIndexOfApprovedLanguages;
			}
		}

		currentIndex = index;
		currentCode = languageCodes[currentIndex];
		// Runs last, so a DataManager language other than "system" replaces the index chosen
		// above, with no approval check.
		SetLanguageCodeFromSelection ();
	}

	/// <summary>
	/// ClearDictionaries leaves one empty table per code, so lookups on known codes still work
	/// until the next ParseData reloads them.
	/// </summary>
	public static void Reset()
	{
		initialised = false;
		ClearDictionaries ();
	}

	public static void ParseData()
	{
		// If the "Strings" object is missing, initialised stays false, so SetupLanguage and the
		// search run again on every lookup.
		if (initialised)
			return;
		
		SetupLanguage ();

		GameObject target = GameObject.Find ("Strings");
		if (target != null) {

			TSVParser parser = target.GetComponent<TSVParser>();
			if( parser != null ){

				List<Dictionary<string, string>> data = parser.Parse();
				if( data != null ){

					// Existing entries, including the hard-coded fallbacks, are cleared only when
					// there are rows to replace them.
					if (data.Count > 0) {
						InitDictionaries ();
					}

					CreateStringsFromData( data );
				}
			}

			// Set even when the parser component is missing or returns null, which stops any later
			// retry.
			initialised = true;
		}
	}

	public static void CreateStringsFromData( List<Dictionary<string, string>> data )
	{
		for( int i=0; i<data.Count; i++ ){
			Dictionary<string, string> dict = data[i];
			CreateStringFromData( dict );
		}
	}

	/// <summary>
	/// Only the column for currentCode is stored, so the other languages hold only what AddString
	/// or the hard-coded fallbacks add. A missing column stores an empty string.
	/// </summary>
	public static void CreateStringFromData( Dictionary<string, string> data )
	{
		string tag = TSVParser.SafelyGetDataString( data, "ID" );
		string localised = TSVParser.SafelyGetDataString( data, currentCode, string.Empty );

		// force true, so a TSV row overwrites any fallback already present for that ID.
		AddString( tag, currentCode, localised );
	}

	public static void ClearDictionaries()
	{
		strings.Clear();
		foreach( string category in languageCodes ){
			strings[category] = new Dictionary<string, string>();
		}
	}

	public static void InitDictionaries()
	{
		ClearDictionaries ();
		// Clearing happens first, and then the DataManager selection can update currentCode before
		// the rows are read by CreateStringFromData.
		SetLanguageCodeFromSelection ();
	}

	public static void SetLanguageCodeFromSelection()
	{
		if (languageCodes.Length>0) {
			// For example, a selection that prints as "Fr" becomes "fr", index 1. An unknown value
			// sets currentCode to it and currentIndex to -1.
			string str = DataManager.Instance.language.ToString ().ToLower ();
			if (str != useSystemLanguage) {
				currentCode = str;
				List<string> codeList = new List<string> (languageCodes);
				currentIndex = codeList.IndexOf (currentCode);
			}
		}
	}

	public static void AddString( string id, string code, string localised )
	{
		AddString (id, code, localised, true);
	}

	/// <summary>
	/// Creates the language table on demand. The literal two characters backslash-n become a real
	/// newline.
	/// </summary>
	public static void AddString( string id, string code, string localised, bool force )
	{
		if( !strings.ContainsKey(code) ){
			strings[code] = new Dictionary<string, string>();
		}

		if (force == true || !strings [code].ContainsKey (id)) {
			strings [code] [id] = localised.Replace ("\\n", "\n");
		}
	}

	/// <summary>
	/// Calls ParseData first so a later first parse cannot wipe the replacement. Only existing IDs
	/// are overwritten, and the text is stored without newline conversion.
	/// </summary>
	public static void ReplaceString( string id, string languageCode, string text )
	{
		ParseData ();

		// A null or empty code applies the replacement to every language in turn.
		if (string.IsNullOrEmpty (languageCode)) {
			foreach (string li in Localisation.languageCodes) {
				ReplaceString (id, li, text);
			}
			return;
		}
		
		if (!strings.ContainsKey (languageCode))
			return;
		
		if (!strings [languageCode].ContainsKey (id))
			return;
		
		strings [languageCode] [id] = text;
	}

	/// <summary>
	/// Checks the current language only, and neither parses data nor adds the fallbacks.
	/// </summary>
	public static bool HasString( string id )
	{
		return strings [currentCode].ContainsKey (id);
	}

	public static string LocString( string text )
	{
		return LocString(text, currentCode);
	}

	public static string LocString( string text, string code )
	{
		return LocString(text, code, false);
	}

	public static string LocString( string text, bool suppressWarnings )
	{
		return LocString(text, currentCode, suppressWarnings);
	}

	/// <summary>
	/// code must already have a table in strings, created by ClearDictionaries or AddString,
	/// because the indexer throws otherwise.
	/// </summary>
	public static string LocString( string text, string code, bool suppressWarnings )
	{
		ParseData ();

		int index = System.Array.IndexOf( replaceStrings, text );
		if( index > -1 ){
			text = withStrings[index];
		}

		// A miss in the current language re-adds the hard-coded fallbacks and then checks once
		// more.
		if (!strings[code].ContainsKey(text) && code == currentCode)
		{
			InitHardcodedStrings(false);
		}

		if (!strings [code].ContainsKey (text))
		{
			// A text that is still missing is treated as a template that may hold [[key]]
			// segments.
			return LocStringComplex(text, suppressWarnings);
		}
		else
		{
			string locText = strings[code][text];
			return locText;
		}
	}

	public static string OPEN_GLYPH = "[[";
	public static string CLOSE_GLYPH = "]]";
		

	public static string LocStringComplex( string text )
	{
		return LocStringComplex (text, currentCode, false);
	}

	public static string LocStringComplex( string text, string code )
	{
		return LocStringComplex (text, code, false);
	}

	public static string LocStringComplex( string text, bool suppressWarnings )
	{
		return LocStringComplex (text, currentCode, suppressWarnings);
	}

	/// <summary>
	/// Replaces the first [[key]] with its lookup and repeats while both glyphs remain. For
	/// example, "Score: [[SCORE]] pts" becomes "Score: " + LocString("SCORE") + " pts". An unknown
	/// key comes back bare, so "[[X]]" becomes "X".
	/// </summary>
	public static string LocStringComplex( string text, string code, bool suppressWarnings )
	{
		if (text == string.Empty) {
			return text;
		}

		// Convert escaped newlines into real ones
		text = text.Replace ("\\n", "\n");

		// Find the string inside our glyphs
		int openGlyphStartIndex = text.IndexOf(OPEN_GLYPH);
		if (openGlyphStartIndex <= -1) {

			// Couldn't find, just return the text, must have passed through as non a full loc string
			return text;
		}

		int closeGlyphStartIndex = text.IndexOf(CLOSE_GLYPH);
		if (closeGlyphStartIndex <= -1) {
			if (!suppressWarnings) {
				OurLog.LogWarning ("Localisation: Failed to localise string - " + text);
			}

			return text;
		}

		// Uses the first "[[" and the first "]]", so for nested glyphs the outer "[[" is paired
		// with the inner "]]" and the next pass handles what is left.
		int locTagStartIndex = openGlyphStartIndex + OPEN_GLYPH.Length;
		int locTagLength = closeGlyphStartIndex - locTagStartIndex;

		int afterLocTextStartIndex = closeGlyphStartIndex + CLOSE_GLYPH.Length;

		string locPortion = text.Substring( locTagStartIndex, locTagLength );
		// A key that is missing in this lookup returns from LocStringComplex unchanged, because it
		// has no glyphs, which ends the recursion.
		locPortion = LocString (locPortion, code);

		string beforeText = text.Substring (0, openGlyphStartIndex);

		string afterText = string.Empty;
		if (text.Length > afterLocTextStartIndex) {
			int afterLength = text.Length - afterLocTextStartIndex;
			afterText = text.Substring (afterLocTextStartIndex, afterLength);
		}

		string outputText = beforeText + locPortion + afterText;

		// Try again in case there was nested substrings not caught by the previous operation
		if (outputText.Contains (OPEN_GLYPH) && outputText.Contains (CLOSE_GLYPH)) {
			return LocStringComplex (outputText, code);
		}

		return outputText;
	}

	/// <summary>
	/// A font whose name contains "heading", ignoring case, or that is one of headingFonts, is
	/// treated as a heading font. A failed load keeps the existing font and is not cached, so the
	/// next call tries again.
	/// </summary>
	public static TMP_FontAsset LocFont( TMP_FontAsset existing )
	{
		// An unknown selected language leaves the font unchanged.
		if (currentIndex < 0) {
			return existing;
		}

		string fontName = standardFonts[currentIndex];	// default

		// The headingFonts check lets a language-specific heading font such as "Header_Korean SDF"
		// map back to standardHeadingFont after a switch to "en".
		if (existing.name.ToLower ().Contains (headingString) || System.Array.IndexOf (headingFonts, existing.name) > -1) {
			fontName = headingFonts[currentIndex];	// font for headings
		}

		// Returns the same asset, which lets LocalisableText restore the material it had.
		if (fontName == existing.name) {
			return existing;
		}

		if (!fonts.ContainsKey (fontName)) {
			// Loads from a Resources/Fonts folder by asset name.
			string resPath = "Fonts/" + fontName;
			TMP_FontAsset res = Resources.Load <TMP_FontAsset> (resPath);

			if (res == null) {
				return existing;
			}

			fonts[fontName] = res;
		}



		return fonts [fontName];
	}

	/// <summary>
	/// Matches the code exactly and with case, always picks the standard font and never a heading
	/// font, and returns null rather than a fallback for an unknown code or a failed load.
	/// </summary>
	public static TMP_FontAsset LocFont( string countryCode )
	{
		if (countryCode == null) {
			return null;
		}

		List<string> codeList = new List<string> (languageCodes);
		int index = codeList.IndexOf (countryCode);
		if (index < 0) {
			return null;
		}

		string fontName = standardFonts[index];

		if (!fonts.ContainsKey (fontName)) {
			string resPath = "Fonts/" + fontName;
			TMP_FontAsset res = Resources.Load <TMP_FontAsset> (resPath);

			if (res == null) {
				return null;
			}

			fonts[fontName] = res;
		}

		return fonts [fontName];
	}

	/// <summary>
	/// Returns an empty string when currentIndex is -1.
	/// </summary>
	public static string GetLanguageCode()
	{
		if (currentIndex > -1)
			return languageCodes [currentIndex];

		return string.Empty;
	}
}
