using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Game analytics; no analytics service is here, so each event is written to the log.
/// </summary>
public static class AnalyticsHandler {

	public static void Initialize() {
		Debug.Log("analytics: initialized");
	}

	public static void identifyUser(string uuid) {
		Debug.Log("analytics: user " + uuid);
	}

	public static void LogEvent(string name, Dictionary<string, object> parameters = null) {
		string details = parameters == null || parameters.Count == 0 ? ""
			: " {" + string.Join(", ", parameters.Select(p => p.Key + ": " + p.Value)) + "}";
		Debug.Log("analytics: " + name + details);
	}

	/// <summary>
	/// A currency gained (flowType 1) or spent (flowType 0).
	/// </summary>
	public static void ResourceAnalytics(int flowType, string currency, int amount, string itemType, string itemId) {
		Debug.Log("analytics: resource " + (flowType == 1 ? "source" : "sink") + " " + currency + " " + amount + " " + itemType + " " + itemId);
	}

	/// <summary>
	/// A progression step; RankUpPanel sends status 2 for the rank left and 3 for the rank reached.
	/// </summary>
	public static void ProgressionAnalytics(int status, string progression, int score) {
		Debug.Log("analytics: progression " + status + " " + progression + " " + score);
	}
}
