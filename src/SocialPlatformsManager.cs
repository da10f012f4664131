/*
 * Wraps Unity's Social API. The local user is authenticated at Start with no callback. Each Send
 * method reports a long to one of four fixed board ids and passes the callback the success flag
 * from Social.ReportScore.
 */
using System;
using UnityEngine;

/// <summary>
/// Reports the player's bests to the platform leaderboards (one board each) and opens their UI.
/// </summary>
public class SocialPlatformsManager : MonoBehaviour {
	public static SocialPlatformsManager instance;

	/// <summary>
	/// These ids are the leaderboard ids given to Social.ReportScore, one board per statistic.
	/// </summary>
	public const string HIGHSCORE_BOARD_ID = "board_highscore";
	public const string KILL_COUNT_BOARD_ID = "board_kills";
	public const string SURVIVE_TIME_BOARD_ID = "board_survive_time";
	public const string MAX_COMBO_BOARD_ID = "board_max_combo";

	void Awake () {
		if (instance == null) {
			instance = this;
		} else {
			Destroy (this);
		}
	}

	void Start () {
		Social.localUser.Authenticate (null);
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
	/// Opens the platform's own leaderboard view.
	/// </summary>
	public void ShowLeaderboard () {
		Social.ShowLeaderboardUI ();
	}

	private void ReportScore (long value, string boardId, Action<bool> callback) {
		Social.ReportScore (value, boardId, callback);
	}
}
