/*
 * Keeps the session count in PlayerPrefs, where OnApplicationPause raises it and notifies
 * OnSessionCountChanged subscribers, and opens the store and social pages through
 * Application.OpenURL.
 */
using UnityEngine;

namespace DalraVo {
	/// <summary>
	/// Store and social page addresses, and the session count: a session is counted at launch
	/// (GameManager.Start) and each time the app comes back from a background stay longer than
	/// sessionTimeout seconds.
	/// </summary>
	public class Utils : MonoBehaviour {
		public static Utils instance;

		public delegate void SessionAction ();

		public static event SessionAction OnSessionCountChanged;

		public const string SESSION_COUNT_PREF = "SessionCount";

		public static string StorePageURL {
			get { return "https://play.google.com/store/apps/details?id=" + Application.identifier; }
		}

		public static string StorePageURLRate {
			get { return "market://details?id=" + Application.identifier; }
		}

		public string facebookPageURL;
		public string twitterPageURL;
		public string youtubePageURL;
		public string instagramPageURL;

		public float sessionTimeout = 300f;

		/// <summary>
		/// A value of -1 means no pause is in progress, so a resume with no recorded pause counts
		/// nothing.
		/// </summary>
		private float pauseStartTime = -1f;

		public int SessionCount {
			// Reads 0 when no count was ever stored.
			get { return PlayerPrefs.GetInt (SESSION_COUNT_PREF); }
		}

		void Awake () {
			if (instance == null) {
				instance = this;
			} else {
				Destroy (this);
			}
		}

		void OnApplicationPause (bool paused) {
			if (paused) {
				pauseStartTime = Time.realtimeSinceStartup;
			} else if (pauseStartTime >= 0f) {
				// Real time keeps running while the app is paused. With the default 300, a
				// 301-second stay adds one session and a 300-second stay adds none.
				if (Time.realtimeSinceStartup - pauseStartTime > sessionTimeout) {
					PlayerPrefs.SetInt (SESSION_COUNT_PREF, SessionCount + 1);
					OnSessionCountChanged?.Invoke ();
				}
				pauseStartTime = -1f;
			}
		}

		public void OpenFacebookPage () {
			Application.OpenURL (facebookPageURL);
		}

		public void OpenTwitterPage () {
			Application.OpenURL (twitterPageURL);
		}

		public void OpenYoutubePage () {
			Application.OpenURL (youtubePageURL);
		}

		public void OpenInstagramPage () {
			Application.OpenURL (instagramPageURL);
		}
	}
}
