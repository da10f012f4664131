using Firebase.Analytics;

/// <summary>
/// One place for the game's analytics calls, passed on to Firebase. SendEvent takes the full
/// event id; the Log* calls build the event name from their parts, joined by '_' with empty
/// parts left out, and put the detail, count or value in the event's one parameter.
/// </summary>
public static class AnalyticManager {

	public static void SendEvent (string eventId, bool isBusinessEvent) {
		FirebaseAnalytics.LogEvent (eventId, "category", isBusinessEvent ? "business" : "design");
	}

	public static void SendEvent (string eventId, float value) {
		FirebaseAnalytics.LogEvent (eventId, "value", (double)value);
	}

	public static void LogUI_ButtonEvent (string screen, string button, string detail) {
		LogWithDetail (Join ("ui_button", screen, button), detail);
	}

	public static void LogUI_ButtonEvent (string screen, string button, string detail, int count) {
		FirebaseAnalytics.LogEvent (Join ("ui_button", screen, button, detail), "count", (double)count);
	}

	public static void LogUI_PopupEvent (string popup, string detail) {
		LogWithDetail (Join ("ui_popup", popup), detail);
	}

	public static void LogGD_PlayerEvent (string group, string name, string detail) {
		LogWithDetail (Join ("gd_player", group, name), detail);
	}

	public static void LogGD_PlayerEvent (string group, string name, string detail, float value) {
		FirebaseAnalytics.LogEvent (Join ("gd_player", group, name, detail), "value", (double)value);
	}

	// The three custom dimensions carry the best kills, best score and best survive time.
	public static void SetGameAnalyticCustomDimension01 (int bestKill) {
		FirebaseAnalytics.SetUserProperty ("BestKill", bestKill.ToString ());
	}

	public static void SetGameAnalyticCustomDimension02 (int bestScore) {
		FirebaseAnalytics.SetUserProperty ("BestScore", bestScore.ToString ());
	}

	public static void SetGameAnalyticCustomDimension03 (int bestSurviveTime) {
		FirebaseAnalytics.SetUserProperty ("BestSurviveTime", bestSurviveTime.ToString ());
	}

	public static void SetRewardedFirebaseAnalyticUserProperty (int rewardedCount) {
		FirebaseAnalytics.SetUserProperty ("RewardedCount", rewardedCount.ToString ());
	}

	public static void SetInterstitialFirebaseAnalyticUserProperty (int interstitialCount) {
		FirebaseAnalytics.SetUserProperty ("InterstitialCount", interstitialCount.ToString ());
	}

	private static void LogWithDetail (string eventName, string detail) {
		if (string.IsNullOrEmpty (detail)) {
			FirebaseAnalytics.LogEvent (eventName);
		} else {
			FirebaseAnalytics.LogEvent (eventName, "detail", detail);
		}
	}

	private static string Join (params string[] parts) {
		string joined = string.Empty;
		foreach (string part in parts) {
			if (!string.IsNullOrEmpty (part)) {
				joined += (joined.Length > 0 ? "_" : string.Empty) + part;
			}
		}
		return joined.ToLowerInvariant ();
	}
}
