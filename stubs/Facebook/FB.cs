// Stand-in for the Facebook SDK for Unity's FB class (a sign-in service, not rebuilt): it signs
// in the data folder's own user (made at its first login and kept in the folder), answers the
// graph calls the game makes from that user, and answers every canvas payment unpaid unless a
// test's own call approves the next one. Every answer comes back later through the callback, from
// the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Facebook.Unity
{
	public static class FB
	{
		const string LocalUserName = "Local Player";

		static string accessToken;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return accessToken != null; }
		}

		// The user signed in on this data folder: a new one at its first login.
		static string LocalUserId
		{
			get
			{
				string path = Path.Combine(UnityEngine.Application.persistentDataPath, "facebook-user.txt");
				if (!File.Exists(path))
				{
					Directory.CreateDirectory(UnityEngine.Application.persistentDataPath);
					File.WriteAllText(path, "1000" + Random.Shared.NextInt64(10000000000L, 100000000000L));
				}
				return File.ReadAllText(path);
			}
		}

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			CallbackRunner.Later(() =>
			{
				IsInitialized = true;
				if (onInitComplete != null)
				{
					onInitComplete();
				}
			});
		}

		// App events are not recorded anywhere here.
		public static void ActivateApp()
		{
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Result result;
			if (!IsInitialized)
			{
				result = Result.Failed("FB.Init has not completed");
			}
			else
			{
				accessToken = Guid.NewGuid().ToString("N");
				result = new Result(new Dictionary<string, object>
				{
					{ "access_token", accessToken },
					{ "user_id", LocalUserId },
					{ "granted_permissions", string.Join(",", permissions) }
				}, null);
			}
			Answer(callback, result);
		}

		// Answers "/me" with the fields asked for ("?fields=name,currency"), as the local user.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
		{
			Answer(callback, Graph(query));
		}

		static Result Graph(string query)
		{
			if (!IsLoggedIn)
			{
				return Result.Failed("Not logged in");
			}
			string[] parts = query.Split('?');
			if (parts[0].TrimEnd('/') != "/me")
			{
				return Result.Failed("Unknown path: " + parts[0]);
			}
			Dictionary<string, object> answer = new Dictionary<string, object> { { "id", LocalUserId } };
			string fields = parts.Length > 1 && parts[1].StartsWith("fields=") ? parts[1].Substring("fields=".Length) : string.Empty;
			foreach (string field in fields.Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				switch (field)
				{
				case "name":
					answer[field] = LocalUserName;
					break;
				case "currency":
					answer[field] = new Dictionary<string, object>
					{
						{ "user_currency", "USD" },
						{ "usd_exchange", 1 },
						{ "currency_offset", 100 }
					};
					break;
				default:
					return Result.Failed("Unknown field: " + field);
				}
			}
			return new Result(answer, null);
		}

		static void Answer<T>(FacebookDelegate<T> callback, Result result) where T : IResult
		{
			if (callback != null)
			{
				CallbackRunner.Later(() => callback((T)(IResult)result));
			}
		}

		public static class Canvas
		{
			static bool approveNext;
			static int payments;

			// For tests only: the next payment completes.
			public static void ApproveNextPayment()
			{
				approveNext = true;
			}

			public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null, string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
			{
				Result result;
				if (!IsLoggedIn)
				{
					result = Result.Failed("Not logged in");
				}
				else if (!approveNext)
				{
					result = Result.Failed("The payment was not completed");
				}
				else
				{
					approveNext = false;
					payments++;
					string paymentId = LocalUserId + payments;
					string signed = JsonSerializer.Serialize(new Dictionary<string, object>
					{
						{ "payment_id", paymentId },
						{ "product", product },
						{ "quantity", quantity }
					});
					result = new Result(new Dictionary<string, object>
					{
						{ "payment_id", paymentId },
						{ "quantity", quantity },
						{ "status", "completed" },
						{ "signed_request", Convert.ToBase64String(Encoding.UTF8.GetBytes(signed)) }
					}, null);
				}
				Answer(callback, result);
			}
		}
	}
}
