/*
 * Plain public fields with first-launch defaults: isFirstPlay is true, counts and bests are zero,
 * no skin is equipped and the skin list is empty.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Everything the game keeps between launches. SaveManager stores it as one serialized string.
/// </summary>
[Serializable]
public class SaveState {
	/// <summary>
	/// SaveManager keeps one entry per skin name and changes its isLocked in place.
	/// </summary>
	[Serializable]
	public class SkinStatus {
		public string name;
		public bool isLocked;
	}

	public bool isFirstPlay = true;
	public string equippedSkinName;
	public int defaultSkinColorId;

	public int totalKillCount;

	public int lastKill;
	public int lastScore;
	public int lastSurviveTime;
	public int lastMaxCombo;

	public int bestKill;
	public int bestScore;
	public int bestSurviveTime;
	public int bestMaxCombo;

	public int rewardedCount;
	public int interstitialCount;
	public int unlockedSkinCount;

	public bool facebookLiked;
	public bool twitterFollowed;
	public bool youtubeSubscribed;
	public bool instagramFollowed;
	public int socialButtonNextId;

	public List<SkinStatus> skinsStatus = new List<SkinStatus> ();
}
