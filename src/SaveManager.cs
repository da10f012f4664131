/*
 * Holds the game's one SaveState, read from PlayerPrefs as JSON when the component wakes. Every
 * setter writes the whole state back and then calls PlayerPrefs.Save, so each change reaches
 * storage at once. Fields of state that are changed directly stay in memory only until the next
 * Save.
 */
using System.Text.Json;
using UnityEngine;

public class SaveManager : MonoBehaviour {
	public static SaveManager Instance;

	private const string SAVE_KEY = "SaveState";
	/// <summary>
	/// System.Text.Json writes only properties unless IncludeFields is set, and SaveState has only
	/// public fields, so without this option the save would be an empty object.
	/// </summary>
	private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

	public SaveState state;

	void Awake () {
		if (Instance == null) {
			Instance = this;
		} else {
			Destroy (this);
			// A duplicate returns before Load, so it never reloads over the state of the first
			// instance.
			return;
		}

		// Loading in Awake has the state ready before any Start method reads it.
		Load ();
	}

	/// <summary>
	/// A missing save gives a new state (first play, nothing equipped, no skins).
	/// </summary>
	public void Load () {
		string saved = PlayerPrefs.GetString (SAVE_KEY);
		// GetString returns an empty string when the key is missing, so the first launch starts
		// from a new state with isFirstPlay true.
		state = string.IsNullOrEmpty (saved) ? new SaveState () : JsonSerializer.Deserialize<SaveState> (saved, jsonOptions);
	}

	public void Save () {
		PlayerPrefs.SetString (SAVE_KEY, JsonSerializer.Serialize (state, jsonOptions));
		PlayerPrefs.Save ();
	}

	/// <summary>
	/// A skin seen for the first time is saved as locked. The default skin ignores its entry.
	/// </summary>
	public void AddSkinStatus (string skinName) {
		// Names stay unique in the list; a skin that is already known keeps its status, and
		// nothing is saved.
		if (state.skinsStatus.Exists (x => x.name == skinName)) {
			return;
		}
		state.skinsStatus.Add (new SaveState.SkinStatus { name = skinName, isLocked = true });
		Save ();
	}

	public void SetSkinStatus (string skinName, bool isLocked) {
		SaveState.SkinStatus status = state.skinsStatus.Find (x => x.name == skinName);

		// Adds the skin when it is new, so a skin can be unlocked before AddSkinStatus has seen
		// it.
		if (status == null) {
			state.skinsStatus.Add (new SaveState.SkinStatus { name = skinName, isLocked = isLocked });
		} else {
			status.isLocked = isLocked;
		}
		Save ();
	}

	public void SetEquippedSkinName (string skinName) { state.equippedSkinName = skinName; Save (); }
	public void SetFirstPlay (bool isFirstPlay) { state.isFirstPlay = isFirstPlay; Save (); }
	public void SetDefaultSkinColor (int colorId) { state.defaultSkinColorId = colorId; Save (); }
	public void SetLastKill (int value) { state.lastKill = value; Save (); }
	public void SetLastScore (int value) { state.lastScore = value; Save (); }
	public void SetLastSurviveTime (int value) { state.lastSurviveTime = value; Save (); }
	public void SetLastMaxCombo (int value) { state.lastMaxCombo = value; Save (); }
	/// <summary>
	/// The best setters overwrite without comparing, so callers decide what counts as a new best.
	/// </summary>
	public void SetBestKill (int value) { state.bestKill = value; Save (); }
	public void SetBestScore (int value) { state.bestScore = value; Save (); }
	public void SetBestSurviveTime (int value) { state.bestSurviveTime = value; Save (); }
	public void SetBestMaxCombo (int value) { state.bestMaxCombo = value; Save (); }
	/// <summary>
	/// Adds to the running total, e.g. adding 3 and then 2 gives 5.
	/// </summary>
	public void AddTotalKillCount (int count) { state.totalKillCount += count; Save (); }
	public void AddRewardedCount () { state.rewardedCount++; Save (); }
	public void AddInterstitialCount () { state.interstitialCount++; Save (); }
	public void AddUnlockedSkinCount () { state.unlockedSkinCount++; Save (); }
	public void LikeFacebook () { state.facebookLiked = true; Save (); }
	public void FollowTwitter () { state.twitterFollowed = true; Save (); }
	public void SubscribeYoutube () { state.youtubeSubscribed = true; Save (); }
	public void FollowInstagram () { state.instagramFollowed = true; Save (); }

	public bool IsAllSocialNetworksFollowed () {
		return state.facebookLiked && state.twitterFollowed && state.youtubeSubscribed && state.instagramFollowed;
	}
}
