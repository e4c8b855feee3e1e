// Stand-in for the Facebook SDK for Unity (Facebook.Unity): sign-in, the Graph API and app requests.
// No Facebook service is reachable here. Login signs in the user the test hooks name (FB.TestUserId,
// FB.TestUserName) with the token "fbtoken:<id>", which the server stand-in accepts and maps to the
// social id <id>. Graph calls answer from what the stand-in holds: the user, FB.TestFriends and
// picture urls "fb://picture/<id>". Callbacks run at once, on the caller's thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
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
		string RequestID { get; }
		IEnumerable<string> To { get; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }

		public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
			Permissions = permissions;
		}
	}

	class Result : IGraphResult, ILoginResult, IAppRequestResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
		public string RequestID { get; set; }
		public IEnumerable<string> To { get; set; }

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
		public string message;
		public string title;
		public string data;
		public List<string> to;
	}

	public static class FB
	{
		// Test hooks: who logs in, and the friends the graph call "me/friends" answers with.
		public static string TestUserId = "fb_user_1";
		public static string TestUserName = "Facebook User";
		public static List<(string id, string name)> TestFriends = new List<(string id, string name)>();
		// Every FB.AppRequest made, in order.
		public static readonly List<SentAppRequest> TestSentRequests = new List<SentAppRequest>();

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.ExpirationTime > DateTime.UtcNow; }
		}

		/// <summary>For tests: back to a fresh app (not initialised, logged out, default user, no friends, no requests).</summary>
		public static void TestReset()
		{
			IsInitialized = false;
			AccessToken.CurrentAccessToken = null;
			TestUserId = "fb_user_1";
			TestUserName = "Facebook User";
			TestFriends = new List<(string id, string name)>();
			TestSentRequests.Clear();
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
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
			var perms = permissions == null ? new List<string>() : permissions.ToList();
			var token = new AccessToken("fbtoken:" + userId, userId, DateTime.UtcNow.AddDays(60), perms);
			AccessToken.CurrentAccessToken = token;

			var dict = new Dictionary<string, object> {
				{ "access_token", token.TokenString },
				{ "user_id", token.UserId },
				{ "permissions", perms },
				{ "expiration_timestamp", new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds().ToString() }
			};
			Result result = Result.ok(dict);
			result.AccessToken = token;
			if (callback != null) callback(result);
		}

		public static void LogOut()
		{
			requireInit();
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>
		/// Graph API reads: "me" or a known user's id, with ?fields=id,name,picture,friends (id and name when
		/// no fields are asked), and the edges "me/friends" and "me/picture".
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			requireInit();
			Result result = graph(query, method);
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
					message = message,
					title = title,
					data = data,
					to = to == null ? new List<string>() : to.ToList()
				};
				TestSentRequests.Add(sent);
				result = Result.ok(new Dictionary<string, object> { { "request", sent.requestId }, { "to", sent.to } });
				result.RequestID = sent.requestId;
				result.To = sent.to;
			}
			if (callback != null) callback(result);
		}

		static void requireInit()
		{
			if (!IsInitialized) throw new InvalidOperationException("FB.Init() has not been called.");
		}

		static Result graph(string query, HttpMethod method)
		{
			if (!IsLoggedIn) return Result.error("An active access token must be used to query information about the current user.");
			if (method == HttpMethod.DELETE) return Result.error("(#3) Application does not have the capability to make this API call.");

			string path = query ?? "";
			string queryString = "";
			int q = path.IndexOf('?');
			if (q >= 0) {
				queryString = path.Substring(q + 1);
				path = path.Substring(0, q);
			}
			string[] parts = path.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0 || parts.Length > 2) return Result.error("Unsupported get request.");

			string me = AccessToken.CurrentAccessToken.UserId;
			string userId = parts[0] == "me" ? me : parts[0];
			string name = nameOf(userId, me);
			if (name == null) return Result.error("Unsupported get request. Object with ID '" + parts[0] + "' does not exist.");

			List<string> fields = null;
			foreach (string pair in queryString.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
				string[] kv = pair.Split('=', 2);
				if (kv[0] == "fields" && kv.Length == 2) {
					fields = Uri.UnescapeDataString(kv[1]).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).ToList();
				}
			}

			if (parts.Length == 2) {
				switch (parts[1]) {
				case "friends":
					if (userId != me) return Result.error("(#100) Tried accessing nonexisting field (friends)");
					return Result.ok(friendsEdge());
				case "picture":
					return Result.ok(pictureEdge(userId));
				default:
					return Result.error("(#100) Tried accessing nonexisting field (" + parts[1] + ")");
				}
			}

			var dict = new Dictionary<string, object>();
			if (fields == null) fields = new List<string> { "id", "name" };
			foreach (string field in fields) {
				switch (field) {
				case "id":
					break;
				case "name":
					dict["name"] = name;
					break;
				case "picture":
					dict["picture"] = pictureEdge(userId);
					break;
				case "friends":
					if (userId != me) return Result.error("(#100) Tried accessing nonexisting field (friends)");
					dict["friends"] = friendsEdge();
					break;
				default:
					return Result.error("(#100) Tried accessing nonexisting field (" + field + ")");
				}
			}
			// The Graph API always answers with the object's id.
			dict["id"] = userId;
			return Result.ok(dict);
		}

		static string nameOf(string userId, string me)
		{
			if (userId == me) return userId == TestUserId ? TestUserName : userId;
			foreach (var friend in TestFriends) {
				if (friend.id == userId) return friend.name;
			}
			return null;
		}

		static Dictionary<string, object> friendsEdge()
		{
			var data = new List<object>();
			foreach (var friend in TestFriends) {
				data.Add(new Dictionary<string, object> { { "id", friend.id }, { "name", friend.name } });
			}
			return new Dictionary<string, object> {
				{ "data", data },
				{ "summary", new Dictionary<string, object> { { "total_count", data.Count } } }
			};
		}

		static Dictionary<string, object> pictureEdge(string userId)
		{
			return new Dictionary<string, object> {
				{ "data", new Dictionary<string, object> { { "url", "fb://picture/" + userId }, { "is_silhouette", false } } }
			};
		}
	}
}
