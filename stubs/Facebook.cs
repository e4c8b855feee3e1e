// Stand-in for the Facebook SDK for Unity (Facebook.Unity): sign-in, the Graph API and app requests.
// No Facebook service is reachable here. Login signs in the user the settings name, LUDO_FB_USER
// (id:Name, else fb_user_1) with the token "fbtoken:<id>", which the server stand-in accepts and maps
// to the social id <id>; as the SDK, it keeps the login in the player's data folder until FB.LogOut.
// Graph calls about "me" answer from what the stand-in holds: the user and that user's friends, the
// setting LUDO_FB_FRIENDS (id:Name,id:Name). Tests may set both through the test hooks (FB.TestUserId,
// FB.TestUserName, FB.TestFriends). Callbacks run at once, on the caller's thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		POST
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }

		public AccessToken(string tokenString, string userId, DateTime expirationTime)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
		}
	}

	class Result : IGraphResult, ILoginResult, IAppRequestResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }

		public static Result ok(Dictionary<string, object> dict)
		{
			return new Result { ResultDictionary = dict, RawResult = JsonSerializer.Serialize(dict) };
		}

		public static Result error(string message)
		{
			var dict = new Dictionary<string, object> {
				{ "error", new Dictionary<string, object> { { "message", message }, { "type", "OAuthException" } } }
			};
			return new Result { Error = message, ResultDictionary = dict, RawResult = JsonSerializer.Serialize(dict) };
		}
	}

	/// <summary>An invite sent with FB.AppRequest, as the stand-in records it.</summary>
	public class SentAppRequest
	{
		public string requestId;
		public List<string> to;
	}

	public static class FB
	{
		// Test hooks: who logs in, and the friends the graph call "me/friends" answers with.
		public static string TestUserId;
		public static string TestUserName;
		public static List<(string id, string name)> TestFriends;
		// Every FB.AppRequest made, in order.
		public static readonly List<SentAppRequest> TestSentRequests = new List<SentAppRequest>();

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.ExpirationTime > DateTime.UtcNow; }
		}

		static FB()
		{
			readSettings();
		}

		/// <summary>For tests: back to a fresh app (not initialised, logged out, the user and friends of the settings, no requests).</summary>
		public static void TestReset()
		{
			IsInitialized = false;
			AccessToken.CurrentAccessToken = null;
			readSettings();
			TestSentRequests.Clear();
		}

		static void readSettings()
		{
			(TestUserId, TestUserName) = people("LUDO_FB_USER", "fb_user_1:Facebook User")[0];
			TestFriends = people("LUDO_FB_FRIENDS", "");
		}

		// "id:Name,id:Name" from the setting, or the fallback when it is not set.
		static List<(string id, string name)> people(string setting, string fallback)
		{
			return (Environment.GetEnvironmentVariable(setting) ?? fallback).Split(',', StringSplitOptions.RemoveEmptyEntries)
				.Select(person => person.Split(':', 2)).Select(p => (p[0].Trim(), p.Length > 1 ? p[1].Trim() : p[0].Trim())).ToList();
		}

		// The kept login: the user id, then the token's expiry.
		static string loginFile
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, "facebook_login"); }
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (File.Exists(loginFile)) {
				string[] kept = File.ReadAllLines(loginFile);
				AccessToken.CurrentAccessToken = new AccessToken("fbtoken:" + kept[0], kept[0], DateTime.Parse(kept[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
			}
			if (onInitComplete != null) onInitComplete();
		}

		/// <summary>Logs an app activation; there is no analytics service to send it to.</summary>
		public static void ActivateApp()
		{
			requireInit();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			requireInit();
			string userId = TestUserId;
			var token = new AccessToken("fbtoken:" + userId, userId, DateTime.UtcNow.AddDays(60));
			AccessToken.CurrentAccessToken = token;
			File.WriteAllLines(loginFile, new[] { userId, token.ExpirationTime.ToString("o") });
			if (callback != null) callback(new Result { AccessToken = token });
		}

		public static void LogOut()
		{
			requireInit();
			AccessToken.CurrentAccessToken = null;
			File.Delete(loginFile);
		}

		/// <summary>Graph API reads of "me", with ?fields=id,name,friends (id and name when no fields are asked).</summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			requireInit();
			Result result = graph(query);
			if (callback != null) callback(result);
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
			IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
			FacebookDelegate<IAppRequestResult> callback = null)
		{
			requireInit();
			Result result;
			if (!IsLoggedIn) {
				result = Result.error("An active access token must be used to send app requests.");
			}
			else {
				var sent = new SentAppRequest {
					requestId = "request_" + (TestSentRequests.Count + 1),
					to = to == null ? new List<string>() : to.ToList()
				};
				TestSentRequests.Add(sent);
				Console.WriteLine("AppRequest: " + message);
				result = Result.ok(new Dictionary<string, object> { { "request", sent.requestId }, { "to", sent.to } });
			}
			if (callback != null) callback(result);
		}

		static void requireInit()
		{
			if (!IsInitialized) throw new InvalidOperationException("FB.Init() has not been called.");
		}

		static Result graph(string query)
		{
			if (!IsLoggedIn) return Result.error("An active access token must be used to query information about the current user.");

			string path = query;
			string queryString = "";
			int q = path.IndexOf('?');
			if (q >= 0) {
				queryString = path.Substring(q + 1);
				path = path.Substring(0, q);
			}
			if (path.Trim('/') != "me") return Result.error("Unsupported get request.");

			string me = AccessToken.CurrentAccessToken.UserId;

			List<string> fields = null;
			foreach (string pair in queryString.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
				string[] kv = pair.Split('=', 2);
				if (kv[0] == "fields" && kv.Length == 2) {
					fields = Uri.UnescapeDataString(kv[1]).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).ToList();
				}
			}

			var dict = new Dictionary<string, object>();
			if (fields == null) fields = new List<string> { "id", "name" };
			foreach (string field in fields) {
				switch (field) {
				case "id":
					break;
				case "name":
					dict["name"] = me == TestUserId ? TestUserName : me;
					break;
				case "friends":
					dict["friends"] = friendsEdge();
					break;
				default:
					return Result.error("(#100) Tried accessing nonexisting field (" + field + ")");
				}
			}
			// The Graph API always answers with the object's id.
			dict["id"] = me;
			return Result.ok(dict);
		}

		static Dictionary<string, object> friendsEdge()
		{
			var data = new List<object>();
			foreach (var friend in TestFriends) {
				data.Add(new Dictionary<string, object> { { "id", friend.id }, { "name", friend.name } });
			}
			return new Dictionary<string, object> { { "data", data } };
		}
	}
}
