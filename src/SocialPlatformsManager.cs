using System;
using UnityEngine;

/// <summary>
/// Reports the player's bests to the platform leaderboards (one board each) and opens their UI.
/// </summary>
public class SocialPlatformsManager : MonoBehaviour {
	public static SocialPlatformsManager instance;

	public const string HIGHSCORE_BOARD_ID = "board_highscore";
	public const string KILL_COUNT_BOARD_ID = "board_kills";
	public const string SURVIVE_TIME_BOARD_ID = "board_survive_time";
	public const string MAX_COMBO_BOARD_ID = "board_max_combo";

	public bool isAuthenticated;

	void Awake () {
		if (instance == null) {
			instance = this;
		} else {
			Destroy (this);
		}
	}

	void Start () {
		Authenticate (null);
	}

	private void Authenticate (Action<bool> callback) {
		Social.localUser.Authenticate (success => {
			isAuthenticated = success;
			callback?.Invoke (success);
		});
	}

	public void SendHighscore (long score, Action<bool> callback) {
		ReportScore (score, HIGHSCORE_BOARD_ID, callback);
	}

	public void SendKillCount (long killCount, Action<bool> callback) {
		ReportScore (killCount, KILL_COUNT_BOARD_ID, callback);
	}

	public void SendBestSurviveTime (long surviveTime, Action<bool> callback) {
		ReportScore (surviveTime, SURVIVE_TIME_BOARD_ID, callback);
	}

	public void SendMaxCombo (long maxCombo, Action<bool> callback) {
		ReportScore (maxCombo, MAX_COMBO_BOARD_ID, callback);
	}

	/// <summary>
	/// A user who is not signed in yet is signed in first; the UI opens once that succeeds.
	/// </summary>
	public void ShowLeaderboard () {
		if (isAuthenticated) {
			Social.ShowLeaderboardUI ();
		} else {
			Authenticate (success => {
				if (success) {
					Social.ShowLeaderboardUI ();
				}
			});
		}
	}

	private void ReportScore (long value, string boardId, Action<bool> callback) {
		Social.ReportScore (value, boardId, success => callback?.Invoke (success));
	}
}
