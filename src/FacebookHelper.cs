/*
 * Wraps the Facebook Unity SDK for login, fetching the player's name and local currency, and
 * canvas payments. Each request stores its callbacks in fields. The matching SDK handler copies
 * them to locals and clears the fields before calling either, so a request answers at most once,
 * and a new request of the same kind replaces callbacks still pending. Init starts SDK
 * initialisation once and login polls until it completes. A successful login leaves the token and
 * user id in static fields, notifies OnlineClient and passes both to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Facebook.Unity;
using UnityEngine;

public class FacebookHelper : MonoBehaviour
{
	/// <summary>
	/// Set only after a login whose token and user id are both non-empty.
	/// </summary>
	public static string lastAccessToken = string.Empty;

	public static string lastUserId = string.Empty;

	private Action<string, string, string, string> loginSuccessCallback;

	private Action<string> loginFailedCallback;

	private Action<string, float, int> currencySuccessCallback;

	private Action<string> currencyFailedCallback;

	private Action<string, string, string> paySuccessCallback;

	private Action<string> payFailedCallback;

	private Action nameCompleteCallback;

	/// <summary>
	/// initialised stops Init from repeating; gotInit turns true only when SetInit runs, which
	/// login waits for.
	/// </summary>
	private bool initialised;

	private bool gotInit;

	/// <summary>
	/// The SDK calls this when initialisation completes; Init calls it directly when the SDK was
	/// already initialised.
	/// </summary>
	private void SetInit()
	{
		gotInit = true;
		if (LoggedIn())
		{
			OurLog.Log("Facebook is logged in");
		}
		else
		{
			OurLog.Log("Facebook is not logged in");
		}
		FB.ActivateApp();
	}

	private void OnHideUnity(bool isUnityShown)
	{
	}

	public static bool LoggedIn()
	{
		return FB.IsLoggedIn;
	}

	/// <summary>
	/// Runs its body at most once per component because of initialised; later calls only log.
	/// </summary>
	private void Init()
	{
		OurLog.Log("FB Init, initialised: " + FB.IsInitialized);
		if (!initialised)
		{
			gotInit = false;
			initialised = true;
			if (!FB.IsInitialized)
			{
				OurLog.Log("FB Init not initialised");
				FB.Init(SetInit, OnHideUnity, null);
			}
			else
			{
				OurLog.Log("FB Init initialised!");
				SetInit();
			}
		}
	}

	public void FBLogin(Action<string, string, string, string> onSuccess = null, Action<string> onFailed = null)
	{
		OurLog.Log("FBLogin");
		loginSuccessCallback = onSuccess;
		loginFailedCallback = onFailed;
		StartCoroutine(DoLogin());
	}

	/// <summary>
	/// While initialisation is pending, it waits 0.5 seconds and starts a fresh copy of itself,
	/// repeating until SetInit has run. Then it requests the public_profile and user_friends read
	/// permissions.
	/// </summary>
	private IEnumerator DoLogin()
	{
		OurLog.Log("DoLogin");
		Init();
		if (!gotInit)
		{
			yield return new WaitForSeconds(0.5f);
			StartCoroutine(DoLogin());
		}
		else
		{
			OurLog.Log("DoLoginA");
			FB.LogInWithReadPermissions(new List<string>
			{
				"public_profile",
				"user_friends"
			}, AuthCallback);
		}
	}

	/// <summary>
	/// Parses the raw result JSON into a flat string dictionary and accepts access_token or
	/// accessToken, and user_id or userID. Both values must be non-empty after sanitising,
	/// otherwise the failure callback gets a message. The token value is never logged, only whether
	/// it is present.
	/// </summary>
	private void AuthCallback(ILoginResult result)
	{
		OurLog.Log("FB AuthCallback");
		Action<string, string, string, string> onSuccess = loginSuccessCallback;
		Action<string> onFailed = loginFailedCallback;
		loginSuccessCallback = null;
		loginFailedCallback = null;
		if (result.Error != null)
		{
			OurLog.LogWarning("Facebook Auth error: " + result.Error);
			if (onFailed != null)
			{
				onFailed(result.Error);
			}
		}
		else
		{
			OurLog.Log("Facebook Login result received");
			if (onSuccess != null && result.ResultDictionary != null)
			{
				string accessToken = string.Empty;
				string userId = string.Empty;
				JSONObject json = new JSONObject(result.RawResult, -2, false, false);
				Dictionary<string, string> dictionary = JsonIdleHelper.DictionaryFromJSON(json, true);
				foreach (KeyValuePair<string, string> item in dictionary)
				{
					if (item.Key != null && item.Value != null)
					{
						// Only keys are logged, so token values stay out of the log.
						OurLog.Log("AuthCallback key: " + item.Key);
					}
				}
				if (dictionary.ContainsKey("access_token"))
				{
					accessToken = dictionary["access_token"];
				}
				else if (dictionary.ContainsKey("accessToken"))
				{
					accessToken = dictionary["accessToken"];
				}
				if (dictionary.ContainsKey("user_id"))
				{
					userId = dictionary["user_id"];
				}
				else if (dictionary.ContainsKey("userID"))
				{
					userId = dictionary["userID"];
				}
				accessToken = JsonIdleHelper.SanitiseString(accessToken);
				userId = JsonIdleHelper.SanitiseString(userId);
				if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(userId))
				{
					string shownId = "null";
					if (!string.IsNullOrEmpty(userId))
					{
						shownId = userId;
					}
					string shownToken = "null";
					if (!string.IsNullOrEmpty(accessToken))
					{
						shownToken = "present";
					}
					OurLog.Log("AuthCallback failure, Facebook returned invalid id and token: id=" + shownId + ", token=" + shownToken);
					if (onFailed != null)
					{
						onFailed("Facebook returned invalid id and token: id=" + shownId + ", token=" + shownToken);
					}
					else
					{
						OurLog.LogError("Facebook AuthCallback failedCallback is null!");
					}
				}
				else
				{
					lastAccessToken = accessToken;
					lastUserId = userId;
					// The success callback is put back because CompleteAuthentication reads it
					// from the field and clears it again.
					loginSuccessCallback = onSuccess;
					CompleteAuthentication();
				}
			}
		}
	}

	private void CompleteAuthentication()
	{
		Action<string, string, string, string> onSuccess = loginSuccessCallback;
		loginSuccessCallback = null;
		OnlineClient.AuthenticatedFacebook();
		if (onSuccess != null)
		{
			onSuccess("facebook", lastAccessToken, lastUserId, string.Empty);
		}
	}

	/// <summary>
	/// Example: player id 42 gives "Player42", and GetName treats that name as unset.
	/// </summary>
	private string GetDefaultName()
	{
		return "Player" + PlayerData.GetPlayerId();
	}

	private void SetDefaultName()
	{
		SetName(GetDefaultName());
	}

	private void SetName(string newName)
	{
		DataManager.Instance.playerData.SetPlayerName(newName);
	}

	/// <summary>
	/// Calls onComplete at once when a real name is stored; otherwise it asks the Graph API for the
	/// name and completes from NameCallback.
	/// </summary>
	public void GetName(Action onComplete)
	{
		OurLog.Log("GetName");
		string playerName = DataManager.Instance.playerData.GetPlayerName();
		if (!string.IsNullOrEmpty(playerName) && !(playerName == GetDefaultName()))
		{
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}
		nameCompleteCallback = onComplete;
		FB.API("/me/?fields=name", HttpMethod.GET, NameCallback);
	}

	/// <summary>
	/// Every path ends in onComplete; an error, a missing name or an empty name stores the default
	/// name instead.
	/// </summary>
	private void NameCallback(IResult result)
	{
		Action onComplete = nameCompleteCallback;
		nameCompleteCallback = null;
		if (result.Error != null)
		{
			OurLog.LogWarning("Facebook NameCallback error: " + result.Error);
			SetDefaultName();
			if (onComplete != null)
			{
				onComplete();
			}
		}
		else
		{
			OurLog.Log("Facebook NameCallback result: " + result.RawResult);
			JSONObject json = new JSONObject(result.RawResult, -2, false, false);
			if (json == null)
			{
				SetDefaultName();
				if (onComplete != null)
				{
					onComplete();
				}
			}
			else
			{
				JSONObject nameJson = JsonIdleHelper.ObjectAtPath(json, "name");
				if (nameJson == null)
				{
					SetDefaultName();
					if (onComplete != null)
					{
						onComplete();
					}
				}
				else
				{
					string playerName = JsonIdleHelper.StringFromObject(nameJson, string.Empty);
					if (string.IsNullOrEmpty(playerName))
					{
						SetDefaultName();
						if (onComplete != null)
						{
							onComplete();
						}
					}
					else
					{
						SetName(playerName);
						if (onComplete != null)
						{
							onComplete();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Answers through CurrencyResult with the lower-cased currency code, the USD exchange rate and
	/// the currency offset.
	/// </summary>
	public void GetCurrency(Action<string, float, int> onComplete, Action<string> onFailed)
	{
		Init();
		currencySuccessCallback = onComplete;
		currencyFailedCallback = onFailed;
		FB.API("/me/?fields=currency", HttpMethod.GET, CurrencyResult, new Dictionary<string, string>());
	}

	/// <summary>
	/// The fields currency/user_currency, usd_exchange and currency_offset must all be present, or
	/// the failure callback gets a message naming the missing one. Unparsable values fall back: the
	/// rate to 1.0, parsed with the invariant culture so a dot is the decimal separator, and the
	/// offset to 100.
	/// </summary>
	private void CurrencyResult(IGraphResult result)
	{
		Action<string, float, int> onComplete = currencySuccessCallback;
		Action<string> onFailed = currencyFailedCallback;
		currencySuccessCallback = null;
		currencyFailedCallback = null;
		if (result.Error != null)
		{
			OurLog.LogWarning("Facebook Auth error: " + result.Error);
			if (onFailed != null)
			{
				// The raw result text, not the error, is passed to the failure callback.
				onFailed(result.RawResult);
			}
		}
		else
		{
			OurLog.Log("Facebook Currency result: " + result.RawResult);
			JSONObject json = new JSONObject(result.RawResult, -2, false, false);
			if (json == null)
			{
				if (onFailed != null)
				{
					onFailed("Facebook Currency result not valid JSON");
				}
			}
			else
			{
				JSONObject currencyJson = JsonIdleHelper.ObjectAtPath(json, "currency/user_currency");
				if (currencyJson == null)
				{
					if (onFailed != null)
					{
						onFailed("Facebook Currency result couldn't get user currency");
					}
				}
				else
				{
					JSONObject exchangeJson = JsonIdleHelper.ObjectAtPath(json, "currency/usd_exchange");
					if (exchangeJson == null)
					{
						if (onFailed != null)
						{
							onFailed("Facebook Currency result couldn't get currency conversion");
						}
					}
					else
					{
						JSONObject offsetJson = JsonIdleHelper.ObjectAtPath(json, "currency/currency_offset");
						if (offsetJson == null)
						{
							if (onFailed != null)
							{
								onFailed("Facebook Currency result couldn't get currency offset");
							}
						}
						else
						{
							string currency = JsonIdleHelper.StringFromObject(currencyJson, ShopManager.DefaultCurrency.ToLower()).ToLower();
							float usdExchange = 1f;
							if (!float.TryParse(JsonIdleHelper.StringFromObject(exchangeJson, "1.0"), NumberStyles.Float, CultureInfo.InvariantCulture, out usdExchange))
							{
								usdExchange = 1f;
							}
							int currencyOffset = 100;
							if (!int.TryParse(JsonIdleHelper.StringFromObject(offsetJson, "100"), out currencyOffset))
							{
								currencyOffset = 100;
							}
							if (onComplete != null)
							{
								onComplete(currency, usdExchange, currencyOffset);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The product is a per-item page address built from itemId; the result arrives in PayCallback.
	/// </summary>
	public void Pay(string itemId, Action<string, string, string> onComplete, Action<string> onFailed)
	{
		Init();
		paySuccessCallback = onComplete;
		payFailedCallback = onFailed;
		FB.Canvas.Pay("https://purchasing.example/havoc/facebook/html/" + itemId + ".html", "purchaseitem", 1, 1, 1, null, null, null, PayCallback);
	}

	/// <summary>
	/// Accepts two response shapes. With did_complete, only "true" succeeds, and no payment id or
	/// signed request is read. Otherwise status is looked up under response/ and then at the root.
	/// "initiated" or "completed" succeed only when payment_id and signed_request, each also tried
	/// under response/ first, are both non-empty. Any other status, or no status, fails with a
	/// message.
	/// </summary>
	private void PayCallback(IPayResult result)
	{
		Action<string, string, string> action = paySuccessCallback;
		Action<string> action2 = payFailedCallback;
		paySuccessCallback = null;
		payFailedCallback = null;
		string rawResult = result.RawResult;
		if (result.Error != null)
		{
			OurLog.LogWarning("Facebook Auth error: " + result.Error);
			if (action2 != null)
			{
				action2(rawResult);
			}
		}
		else
		{
			OurLog.Log("Facebook Pay result: " + rawResult);
			JSONObject jSONObject = new JSONObject(rawResult, -2, false, false);
			if (jSONObject == null)
			{
				if (action2 != null)
				{
					action2("Facebook Pay result not valid JSON");
				}
			}
			else
			{
				string empty = string.Empty;
				string empty2 = string.Empty;
				JSONObject jSONObject2 = JsonIdleHelper.ObjectAtPath(jSONObject, "did_complete");
				if (jSONObject2 != null)
				{
					string text = JsonIdleHelper.StringFromObject(jSONObject2, string.Empty);
					if (text != "true")
					{
						if (action2 != null)
						{
							action2("Facebook Pay result did_complete: " + text);
						}
						return;
					}
				}
				else
				{
					jSONObject2 = JsonIdleHelper.ObjectAtPath(jSONObject, "response/status");
					if (jSONObject2 == null)
					{
						jSONObject2 = JsonIdleHelper.ObjectAtPath(jSONObject, "status");
					}
					if (jSONObject2 == null)
					{
						if (action2 != null)
						{
							action2("Facebook Pay result couldn't get a status or did_complete response...");
						}
						return;
					}
					string text2 = JsonIdleHelper.StringFromObject(jSONObject2, string.Empty);
					if (text2 == "initiated" || text2 == "completed")
					{
						JSONObject jSONObject3 = JsonIdleHelper.ObjectAtPath(jSONObject, "response/payment_id");
						if (jSONObject3 == null)
						{
							jSONObject3 = JsonIdleHelper.ObjectAtPath(jSONObject, "payment_id");
						}
						JSONObject jSONObject4 = JsonIdleHelper.ObjectAtPath(jSONObject, "response/signed_request");
						if (jSONObject4 == null)
						{
							jSONObject4 = JsonIdleHelper.ObjectAtPath(jSONObject, "signed_request");
						}
						if (jSONObject3 == null || jSONObject4 == null)
						{
							if (action2 != null)
							{
								action2("Facebook Pay result response/payment_id or signed_request invalid");
							}
							return;
						}
						empty = JsonIdleHelper.StringFromObject(jSONObject3, string.Empty);
						if (string.IsNullOrEmpty(empty))
						{
							if (action2 != null)
							{
								action2("Facebook Pay result response/payment_id invalid: " + empty);
							}
							return;
						}
						empty2 = JsonIdleHelper.StringFromObject(jSONObject4, string.Empty);
						if (string.IsNullOrEmpty(empty2))
						{
							if (action2 != null)
							{
								action2("Facebook Pay result response/signed_request invalid: " + empty2);
							}
							return;
						}
					}
					else if (text2 != "completed")
					{
						if (action2 != null)
						{
							action2("Facebook Pay result response/status: " + text2);
						}
						return;
					}
				}
				// The did_complete path arrives here with no payment id, so a fixed fallback id is
				// passed on instead; the signed request stays empty.
				if (string.IsNullOrEmpty(empty))
				{
					empty = "100000000000";
				}
				if (action != null)
				{
					action(empty, empty2, rawResult);
				}
			}
		}
	}
}
