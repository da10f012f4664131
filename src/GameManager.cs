/*
 * Runs one arena session: at startup it builds the skin catalogue from child objects, matches lock
 * state against the save data, and spawns pooled AI humans, diglets and moles. Each frame it ranks
 * everyone by score into a four-row leaderboard, points the follow camera and zooms it by hammer
 * size. StartGame activates the player and resets the round's counters; GetDeadSceneCourutine
 * snapshots the results, saves bests, queues revive, screenshot and rate popups on the UI
 * manager's previous-panel list, then returns to it. PanelOpened reacts as panels open, driving
 * interstitials, the queue of unlocked skins and the revive countdown, while rewarded-ad callbacks
 * either restore the snapshot through Revive or clear it through CloseRevive.
 */
using DG.Tweening;
using Facebook.Unity;
using Firebase.Analytics;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityStandardAssets._2D;

public class GameManager : MonoBehaviour {
	/// <summary>
	/// Set by the first instance to run Awake; a later copy removes only its own component, so
	/// other scripts always reach the first one.
	/// </summary>
	public static GameManager Instance;

	public delegate void GameActions ();

	public float buttonsWebScale = .8f;
	public float gameScreenItemsWebScale = .75f;

	public Vector2 webScale = new Vector2 (.8f, .8f);

	public Vector2 helpButtonWebanchoredPos = new Vector2 (105, 550);
	public Vector2 blinkButtonWebAnchoredPosition = new Vector3 (-50, 50);

	public Vector2 centerAnchorPoint = new Vector2 (.5f, .5f);
	public Vector2 skinsScrollViewWebSizeDelta = new Vector2 (2198, 898);

	public Vector3 connectionLostPlayerPosition = new Vector3 (30, 30, 0);
	public Vector3 playerboardWebAnchoredPosition = new Vector3 (50.2f, -162.8f, 0f);
	public Vector3 skinsScrollViewWebAnchoredPosition = new Vector3 (-20, -100, 0);

	/// <summary>
	/// Sets how many AI humans SpawnHumans creates, and also bounds the random placeholder rank in
	/// PrintScores (20 to 25 inclusive for 25 humans).
	/// </summary>
	private static int NUMBER_OF_HUMANS = 25;
	private static int NUMBER_OF_SPAWNINGPIECES = 200;
	private static int NUMBER_OF_SPAWNINGDIGLETS = 40;
	private static int NUMBER_OF_SPAWNINGMOLES = 5;

	/// <summary>
	/// Lowest score at death that can earn a revive offer: 499 gets none, 500 qualifies if a
	/// rewarded ad is also ready and the round did not already start from a revive.
	/// </summary>
	private static int reviveScoreTreshold = 500;

	public const string SKINS_NEW_ICON_PREF_ID = "build4";

	private Color greyColor = new Color (118.0f / 255.0f, 118.0f / 255.0f, 118.0f / 255.0f);

	public List<string> noAdsNames = new List<string> ();

	/// <summary>
	/// Raised at the end of every StartGame call that gets past its guard, including the call that
	/// only opens the first tutorial.
	/// </summary>
	public static event GameActions OnGameStart;

	/// <summary>
	/// Raised near the end of the death flow, after results are saved and the player object is
	/// turned off.
	/// </summary>
	public static event GameActions OnGameEnd;

	/// <summary>
	/// Map bounds; spawners inset them by 10 units for humans and moles and by 7 for pieces and
	/// diglets so nothing appears on the edge.
	/// </summary>
	public float max_x_position;
	public float max_y_position;
	public float min_x_position;
	public float min_y_position;
	public Vector3 cameraFirstPosition = new Vector3 (0, 0, -10);
	public float mapRange;
	/// <summary>
	/// Seconds between camera switches to another random human while the player object is inactive.
	/// </summary>
	public float cameraChangeTargetCooldown;
	public float minHeadSize;
	public float maxHeadSize;
	public float minHammerSize;
	public float maxHammerSize;
	public float minHumanMovementSpeed;
	public float maxHumanMovementSpeed;
	public float rotationSpeedRatio;
	public float sprintStayTime;
	public float killCountToReachMax;
	public float initialComboTimer;
	public float immunityCooldown = 0f;
	public float pushEffectConstant;
	public float sprintHammerSizeConstant;
	public float sprintHeadSizeConstant;
	public float sprintCooldown;

	public GameObject gameAnalyticsObject;
	public GameObject watchSkinAdPanel;
	public GameObject skinAdWaitingPanel;
	public GameObject skinAdReadyPanel;

	public GameObject backgroundSpriteAndroid;
	public GameObject backgroundSpriteIOS;
	public GameObject borderSpriteAndroid;
	public GameObject borderSpriteIOS;
	public GameObject socialLeaderboardButton;

	public Transform leaderBoard;
	public Transform skinsParent;
	public Transform reviveHeartParent;

	public RectTransform matchResults;
	public RectTransform skillButton;
	public RectTransform playerboard;
	public RectTransform canvas;
	public RectTransform tutorialButton;
	public RectTransform skinButtonPanel;
	public RectTransform middlePart;
	public RectTransform playButton;
	public RectTransform playRandomButton;

	public InputField mainSceneInputField;
	public InputField deadSceneInputField;

	public List<Human> humans;

	public List<Color> humanColorList;
	public List<Color> sprintBarColorList;
	public List<Color> sprintIconColorList;
	public List<Color> mouthColorList;

	/// <summary>
	/// Counts down in Update only while the player is inactive; zero or below triggers a new camera
	/// target.
	/// </summary>
	public float cameraChangeTargetTimer;

	/// <summary>
	/// Snapshot taken at death; Revive hands these sizes to the player controller, and CloseRevive
	/// and Revive reset them to the minimum sizes.
	/// </summary>
	public float tempPlayerHammerSize;
	public float tempPlayerHeadSize;
	public float tempPlayerMaxHealth;
	public float lastGameTime;

	/// <summary>
	/// Treated as the round's elapsed seconds: truncated to int for survival stats, compared with 3
	/// s for the screenshot button and with the ad manager's minimum play time for interstitials.
	/// </summary>
	public float playerDieTime = 0f;
	public float playerHammerSize = 0f;
	public float playerHeadSize = 0f;
	public int playerScore = 0;
	public int playerKillCount = 0;
	public int playerMaxCombo = 0;
	public int playerLittleWormHitCount = 0;
	public int playerBigWormHitCount = 0;

	public Human player;

	public PlayerController playerController;

	public Text reviveScoreText;
	public Text reviveKillText;
	public Text reviveComboText;
	public Text playerboardKillText;
	public Text playerboardTimeText;
	public Text playerboardComboText;
	public Text skinAdCooldownText;
	public Text skinAdCharacterName;
	public Text skinAdWatchProgressText;
	public Text skinAdWaitDescriptionText;
	public Text skinAdWatchCountText;
	public Text skillText;

	//back button controller
	public string closeToastText;
	/// <summary>
	/// Window in seconds after a first Escape press during which a second press quits the app.
	/// </summary>
	public float backButtonCooldown;

	//screenshot taker
	public Spine.Unity.SkeletonGraphic unlockedSkinScreenshotSkin;
	public Spine.Unity.SkeletonGraphic unlockedSkinScreenshotHammer;
	public Image unlockedSkinScreenshotBackground;
	public Text unlockedSkinScreenshotSkinName;

	/// <summary>
	/// Counts up from zero after a first Escape press; sitting at backButtonCooldown means no press
	/// is pending.
	/// </summary>
	private float backButtonTimer;
	private bool backButtonPressed;

	//game end
	private bool waitingAfterDeathPassed = false;
	private WaitForSeconds deadPanelCheckWFS;
	/// <summary>
	/// Seconds between checks in CheckForReturningToDeadPanel; the WaitForSeconds built from it is
	/// reused for every wait.
	/// </summary>
	private float deadPanelCheckInterval = 3.0f;

	//tutorial
	private bool isRated;
	private bool isFirstTutorial;
	private bool ratePopUpShowed;

	private Coroutine tutorialCoroutine;

	//screenshot
	private bool isStartBiggerReady;
	/// <summary>
	/// Set by TakeScreenshot during a round; the death flow then shows the captured texture and
	/// queues the Screenshot popup.
	/// </summary>
	private bool screenshotTaken;

	private Color whiteTransparent = new Color (1f, 1f, 1f, 0f);

	public EventSystem eventSystem;
	private Panel.Type topPanelType;
	public RawImage screenshotImage;
	/// <summary>
	/// Stops the screenshot button from sliding in more than once per round; StartGame clears it.
	/// </summary>
	private bool screenShotButtonOpened;

	private Coroutine screenshotButtonCoroutine;

	private Vector3 spawnPosition;
	private Vector3 tempScale = Vector3.one;
	private Vector3 tempCursorPosition;

	private bool adFree;

	private bool interstitialAdShown;

	/// <summary>
	/// Parallel lists refilled every frame by PrintScores and sorted together so entry i of each
	/// belongs to the same human.
	/// </summary>
	private List<int> scores = new List<int> (), ids = new List<int> ();
	private List<string> names = new List<string> ();
	private Panel.Type lastPanelType;
	public List<string> pNames;

	public List<SkinController> skinsList;
	public List<SkinController> adSkinsList;
	/// <summary>
	/// Indexes into skinsList waiting for the unlock panel, consumed from the front by
	/// SetSkinUnlockPanelWithNextSkin; CheckUnlockedSkin skips indexes already here so none is
	/// queued twice.
	/// </summary>
	private List<int> unlockedSkinList;

	/// <summary>
	/// Scratch values for the selection sort in PrintScores.
	/// </summary>
	private int max, maxIndex, tempScore;
	private int playerCount;
	/// <summary>
	/// The player's 1-based leaderboard position; updated only while the player's score is nonzero,
	/// otherwise it keeps the random value chosen once per round.
	/// </summary>
	private int playerRank;
	private int tempPlayerDieTime, tempPlayerScore, tempPlayerKill, tempPlayerMaxCombo;
	private int tempId;

	private Coroutine unlockSkinCoroutine;

	private Spine.Slot bodySlot;
	private Spine.Slot mouthSlot;

	private string socialProperty;
	private string tempName;

	/// <summary>
	/// Ensures the random placeholder rank is chosen only once per round; StartGame clears it.
	/// </summary>
	private bool firstRankFlag;

	/// <summary>
	/// Set when a revive ad ends without finishing; PanelOpened then skips the interstitial for
	/// that return to the Dead panel, and StartGame clears it.
	/// </summary>
	public bool isInterruptedRevive;

	/// <summary>
	/// Leaderboard names are measured as glyph advance times 0.02 and cut once the total passes
	/// 4.1.
	/// </summary>
	private float nameWidth, nameWidthLimit = 4.1f;
	private Text[] leaderboardNames;
	private Text[] leaderboardScores;

	public HorizontalScrollSnap skinsHorizontalScrollSnap;
	private Human cameraRandomTarget;
	public SkeletonGraphic skinAdPanelCharacterAnimation;

	private SaveState.SkinStatus tempSkinStatus;

	private ScrollRect skinsScrollView;
	private RectTransform skinsScrollViewRectTransform;

	public Image skinAdCharacterBackground;
	public Image skinAdCircleBackgroundFront;
	public Image skinAdCircleBackgroundBack;

	/// <summary>
	/// Plain copy of a skin's body and hammer skin names and colours, built in Awake for each skin
	/// child and looked up by body name in GetSkin.
	/// </summary>
	[Serializable]
	public class SkinRefList {
		public string bodySkinName;
		public string hammerSkinName;

		public Color skinColor;
		public Color hammerColor;

		public string BodySkinName {
			get{ return bodySkinName; }
			set { bodySkinName = value; }
		}

		public string HammerSkinName {
			get{ return hammerSkinName; }
			set { hammerSkinName = value; }
		}
	}

	public List<SkinRefList> skinRefList;
	private SkinRefList tempSkinRef;
	private SkinController tempSkin;
	private SkinController lastUnlockedSkin;

	//revive button animation
	public Image reviveHeartImage;

	private Follow2DCamera follow2DCamera;

	private DateTime skinAdDateValue, skinAdCheckDateValue;
	private TimeSpan skinAdTimeDifference, skinAdCheckTimeDifference;

	//Out of the flow
	private SkinController tempAdSkin;

	public float matchResultsWebOffsetY;
	public float matchResultsWebOffsetX;

	/// <summary>
	/// Tween handles kept so they can be killed or replaced before a new run of the same animation.
	/// </summary>
	private DG.Tweening.Sequence gainHealthSequence;
	private DG.Tweening.Sequence ultimateTextSequence;
	private DG.Tweening.Sequence reviveHeartbeatSequence;
	private DG.Tweening.Tweener reviveCountdownTween;

	//android toast
	private AndroidJavaObject currentActivity;
	private AndroidJavaObject context;
	private AndroidJavaObject javaString;
	private AndroidJavaObject toast;
	private AndroidJavaClass UnityPlayer;
	private AndroidJavaClass Toast;

	void Awake () {
		// Only the first instance becomes the singleton; Destroy(this) removes just this
		// component, not its GameObject.
		if (Instance == null) {
			Instance = this;
		} else {
			Destroy (this);
		}

		// With vSync off the 60 fps target set next governs the frame rate instead of the display
		// refresh.
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 60;

		// Restores the name saved under PlayerName when the last round started.
		deadSceneInputField.text = PlayerPrefs.GetString ("PlayerName");

		// The follow script sits on the parent of the game camera, so the camera rig is found
		// through that parent.
		follow2DCamera = playerController.gameCamera.transform.parent.GetComponent<Follow2DCamera> ();

		// Each leaderboard row keeps its highlight at child 0, its score text at child 1 and its
		// name text at child 2; PrintScores relies on this layout.
		leaderboardNames = new Text[leaderBoard.childCount];
		leaderboardScores = new Text[leaderBoard.childCount];

		for (int i = 0; i < leaderboardNames.Length; i++) {
			leaderboardNames [i] = leaderBoard.GetChild (i).GetChild (2).GetComponent <Text> ();
			leaderboardScores [i] = leaderBoard.GetChild (i).GetChild (1).GetComponent <Text> ();
		}
		skinsList = new List<SkinController> ();
		adSkinsList = new List<SkinController> ();
		// Each child of skinsParent becomes one entry in skinsList and skinRefList, so index i in
		// both lists refers to the same skin.
		for (int i = 0; i < skinsParent.childCount; i++) {
			tempSkin = skinsParent.GetChild (i).GetComponent <SkinController> ();

			skinsList.Add (tempSkin);

			tempSkinRef = new SkinRefList ();
			tempSkinRef.bodySkinName = tempSkin.bodySkinName;
			tempSkinRef.hammerSkinName = tempSkin.hammerSkinName;
			tempSkinRef.skinColor = tempSkin.skinColor;
			tempSkinRef.hammerColor = tempSkin.hammerColor;

			skinRefList.Add (tempSkinRef);

			// Saved status is matched by body skin name; a skin with no saved entry gets a new one
			// and keeps its scene lock state, while a known skin takes its saved lock state.
			tempSkinStatus = SaveManager.Instance.state.skinsStatus.Find (x => x.name == skinsList [i].bodySkinName);

			if (tempSkinStatus == null) {
				SaveManager.Instance.AddSkinStatus (skinsList [i].bodySkinName);
			} else {
				skinsList [i].isLocked = tempSkinStatus.isLocked;
			}

			// Skins needing at least one ad watch to unlock are also collected into adSkinsList.
			if (skinsList [i].adWatchCount > 0) {
				adSkinsList.Add (skinsList [i]);
			}
		}

		// On a save with no equipped skin, the skin flagged isDefaultSkin is stored as equipped.
		if (SaveManager.Instance.state.equippedSkinName == null) {
			SaveManager.Instance.SetEquippedSkinName (skinsList.Find (x => x.isDefaultSkin == true).bodySkinName);
		}

		// Equips each skin whose body name matches the saved equipped name.
		for (int i = 0; i < skinsList.Count; i++) {
			if (skinsList [i].bodySkinName == SaveManager.Instance.state.equippedSkinName) {
				skinsList [i].equipSkin ();
			}
		}

		// The queue must exist before CheckUnlockedSkin runs; at startup any locked skin whose
		// goal is already met is queued for the unlock panel.
		unlockedSkinList = new List<int> ();

		CheckUnlockedSkin ();

		// The Android background and border are switched on and the iOS versions off whatever the
		// platform.
		backgroundSpriteAndroid.SetActive (true);
		borderSpriteAndroid.SetActive (true);
		backgroundSpriteIOS.SetActive (false);
		borderSpriteIOS.SetActive (false);
	}

	// Use this for initialization
	void Start () {
		// PanelOpened runs for every panel the UI manager reports as opened, which drives ads,
		// skin unlocks and the revive countdown.
		UIManager.Instance.OpenedPanel += PanelOpened;

		//Resources load
		TextAsset nickNames = Resources.Load <TextAsset> ("nickNames");

		// One nickname per line; splitting on both CR and LF with empty entries removed means CRLF
		// files give no blank names.
		string[] linesArray = nickNames.text.Split (new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

		for (int i = 0; i < linesArray.Length; i++) {
			pNames.Add (linesArray [i]);
		}

		// Humans draw their names from pNames, so the list must be filled first.
		SpawnHumans ();

		SpawnDiglets (NUMBER_OF_SPAWNINGDIGLETS);
		SpawnMoles (NUMBER_OF_SPAWNINGMOLES);

		// PrintScores finds the player inside humans by humanId, so the player has to join the
		// list that SpawnHumans handed to AIManager.
		AIManager.Instance.humans.Add (player);
	
		// Session count stored in prefs; the death flow only considers the rate popup from the
		// third session on.
		PlayerPrefs.SetInt (DalraVo.Utils.SESSION_COUNT_PREF, PlayerPrefs.GetInt (DalraVo.Utils.SESSION_COUNT_PREF) + 1);

		isRated = PlayerPrefs.GetInt ("GameRated", 0) != 0;
	
		UIManager.Instance.deadPanel.WriteLastScores ();
		UIManager.Instance.deadPanel.WriteBestScores ();

		// A first run opens the First panel; later runs open the Dead panel with its default play
		// button.
		if (SaveManager.Instance.state.isFirstPlay) {
			UIManager.Instance.ShowPanel (Panel.Type.First, false);

		} else {
			UIManager.Instance.ShowPanel (Panel.Type.Dead, false);

			UIManager.Instance.deadPanel.EnableDefaultPlayButton ();
		}

		cameraChangeTargetTimer = 0f;

		playerController.isStartingFromRevive = false;
		isInterruptedRevive = false;
		// Starting the timer at the cooldown means no Escape press is pending.
		backButtonTimer = backButtonCooldown;

		deadPanelCheckWFS = new WaitForSeconds (deadPanelCheckInterval);
		// Runs for the life of this component as a fallback that returns a dead player to the Dead
		// panel.
		StartCoroutine (CheckForReturningToDeadPanel ());
	}

	void Update () {
		// The leaderboard, player rank and playerboard texts are rebuilt every frame.
		PrintScores ();

		//If player is already dead camera will show another player on field
		if (humans.Count > 0) {
			if (player.gameObject.activeSelf == false) {

				cameraChangeTargetTimer -= Time.deltaTime;

				if (cameraChangeTargetTimer <= 0.0f) {
					cameraChangeTargetTimer = cameraChangeTargetCooldown;
					// The int overload of Random.Range excludes its upper bound, so indexes 0
					// through Count-2 are drawn.
					cameraRandomTarget = humans [UnityEngine.Random.Range (0, humans.Count - 1)];

					while (cameraRandomTarget == player.transform) {
						cameraRandomTarget = humans [UnityEngine.Random.Range (0, humans.Count - 1)];
					}
					follow2DCamera.target = cameraRandomTarget.transform;
				}
				//Target change on target is dead
				if (cameraRandomTarget.isDead) {
					cameraChangeTargetTimer = 0f;
				}

			} else { //If player is alive he will be the target
				follow2DCamera.target = player.transform;
			}
		}

		//Screenshot 3 seconds later
		if (!player.isDead && playerDieTime > 3f && !screenShotButtonOpened) {
			screenShotButtonOpened = true;
			StartScreenshotButtonCourotine (true);
		}

		//Camera Zoommer
		//changing camera size if player isnt sprinting
		if (player.hammerSize != 0 && !player.isGrowingHammerInSprint) {
			if (!player.isSprinting) {
				playerController.gameCamera.orthographicSize = Mathf.Lerp (playerController.gameCamera.orthographicSize, playerController.initialZoomFactor + (playerController.minZoomValue - playerController.initialZoomFactor) / (maxHammerSize - minHammerSize) * (player.hammerSize - minHammerSize), 0.2f);
			} else {
				// While sprinting the hammer size is divided by sprintHammerSizeConstant first, so
				// a hammer of 4 with a constant of 2 zooms like a hammer of 2.
				playerController.gameCamera.orthographicSize = Mathf.Lerp (playerController.gameCamera.orthographicSize, playerController.initialZoomFactor + (playerController.minZoomValue - playerController.initialZoomFactor) / (maxHammerSize - minHammerSize) * ((player.hammerSize / sprintHammerSizeConstant) - minHammerSize), 0.2f);
			}
		}

		// First Escape shows a toast and opens the quit window; a second Escape before
		// backButtonCooldown elapses quits.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (backButtonPressed) {
				Application.Quit ();
			} else {
				backButtonPressed = true;
				backButtonTimer = 0.0f;

				ShowToast (closeToastText);
			}
		}

		// The timer climbs back to the cooldown, and on reaching it the pending press is
		// forgotten.
		if (backButtonTimer < backButtonCooldown) {
			backButtonTimer += Time.deltaTime;
			if (backButtonTimer >= backButtonCooldown) {
				backButtonTimer = backButtonCooldown;
				backButtonPressed = false;
			}
		}
	}

	/// <summary>
	/// Any running button animation is stopped first so a show and a hide never run at once.
	/// </summary>
	private void StartScreenshotButtonCourotine (bool show) {
		if (screenshotButtonCoroutine != null) {
			StopCoroutine (screenshotButtonCoroutine);
		}
		screenshotButtonCoroutine = StartCoroutine (UIManager.Instance.gamePanel.takeScreenshotButtonMover (show));
	}

	/// <summary>
	/// Every 3 s, once the death delay has passed, a dead player whose top panel is Game or none is
	/// sent to the Dead panel and the panel history cleared.
	/// </summary>
	private IEnumerator CheckForReturningToDeadPanel () {
		while (true) {

			yield return deadPanelCheckWFS;

			if (player.isDead && waitingAfterDeathPassed) {

				topPanelType = UIManager.Instance.GetTopPanelOrPopupType ();

				if (topPanelType == Panel.Type.Game || topPanelType == Panel.Type.None) {

					UIManager.Instance.ShowPanel (Panel.Type.Dead, false);
					UIManager.Instance.RemoveAllPreviousPanels ();
				}
			}
		}
	}

	/// <summary>
	/// Uses Unity's Java bridge to get the current Android activity's application context and show
	/// a short toast with the given text.
	/// </summary>
	private void ShowToast (string toastText) {
		UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		currentActivity = UnityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");

		context = currentActivity.Call<AndroidJavaObject> ("getApplicationContext");
		Toast = new AndroidJavaClass ("android.widget.Toast");
		javaString = new AndroidJavaObject ("java.lang.String", toastText);

		toast = Toast.CallStatic<AndroidJavaObject> ("makeText", context, javaString, Toast.GetStatic<int> ("LENGTH_SHORT"));
		toast.Call ("show");
	}

	/// <summary>
	/// Creates NUMBER_OF_HUMANS pooled humans at random inset positions with ids 1 upward, giving
	/// each a random nickname that is then removed from pNames, so no two share a name and pNames
	/// needs at least that many entries.
	/// </summary>
	private void SpawnHumans () {

		for (int i = 0; i < NUMBER_OF_HUMANS; i++) {
			spawnPosition = new Vector3 (UnityEngine.Random.Range (min_x_position + 10, max_x_position - 10), UnityEngine.Random.Range (min_y_position + 10, max_y_position - 10), 0f);
			humans.Add (PoolManager.Instance.Spawn ("Human", spawnPosition, Quaternion.identity).GetComponent <Human> ());
			humans [i].SetName (pNames [UnityEngine.Random.Range (0, pNames.Count)]);
			humans [i].humanId = i + 1;

			//Placing first rank cursor next to the name
			tempCursorPosition = humans [i].firstRankCursor.transform.localPosition;
			// Puts the first-rank cursor left of the name's middle: advances of the first half of
			// the characters are summed at 0.02 each, e.g. "Alex" with advances 30 and 20 for "Al"
			// gives 1.0, so x becomes -1.4; characters the font lacks add nothing.
			float halfNameWidth = 0f;
			string halfName = humans [i].humanName.Substring (0, humans [i].humanName.Length / 2);
			for (int k = 0; k < halfName.Length; k++) {
				CharacterInfo ci;
				if (humans [i].playerName.font.GetCharacterInfo (halfName [k], out ci, humans [i].playerName.fontSize, humans [i].playerName.fontStyle)) {
					halfNameWidth += ci.advance * 0.02f;
				}
			}
			tempCursorPosition.x = -halfNameWidth - 0.4f;
			humans [i].firstRankCursor.transform.localPosition = tempCursorPosition;

			pNames.Remove (humans [i].humanName);
		}
		AIManager.Instance.humans = humans;
	}

	/// <summary>
	/// Places spawnCount pieces at random positions inset 7 units from the map edges.
	/// </summary>
	private void SpawnPieces (int spawnCount) {
		for (int i = 0; i < spawnCount; i++) {
			spawnPosition = new Vector3 (UnityEngine.Random.Range (min_x_position + 7, max_x_position - 7), UnityEngine.Random.Range (min_y_position + 7, max_y_position - 7), 0f);
			PoolManager.Instance.Spawn ("Piece", spawnPosition, Quaternion.identity);
		}
	}

	/// <summary>
	/// Spawns one piece at the pool's default placement, then waits time seconds, repeating until
	/// stopped.
	/// </summary>
	private IEnumerator SpawnPieceTimer (float time) {
		while (true) {
			PoolManager.Instance.Spawn ("Piece");
			yield return new WaitForSeconds (time);
		}
	}

	/// <summary>
	/// Diglets are placed at z 3, unlike the other spawns at z 0, and each is registered with the
	/// AI manager.
	/// </summary>
	private void SpawnDiglets (int spawnCount) {
		for (int i = 0; i < spawnCount; i++) {
			spawnPosition = new Vector3 (UnityEngine.Random.Range (min_x_position + 7, max_x_position - 7), UnityEngine.Random.Range (min_y_position + 7, max_y_position - 7), 3f);
			AIManager.Instance.diglets.Add (PoolManager.Instance.Spawn ("Diglet", spawnPosition, Quaternion.identity).GetComponent <Diglet> ());
		}
	}

	/// <summary>
	/// Moles use the same 10-unit inset as humans and are registered with the AI manager.
	/// </summary>
	private void SpawnMoles (int spawnCount) {
		for (int i = 0; i < spawnCount; i++) {
			spawnPosition = new Vector3 (UnityEngine.Random.Range (min_x_position + 10, max_x_position - 10), UnityEngine.Random.Range (min_y_position + 10, max_y_position - 10), 0f);
			AIManager.Instance.moles.Add (PoolManager.Instance.Spawn ("Mole", spawnPosition, Quaternion.identity).GetComponent <Mole> ());
		}
	}

	/// <summary>
	/// Random.Range's int overload excludes the count, so any colour in the list can be returned.
	/// </summary>
	public Color GetRandomColor () {
		return humanColorList [UnityEngine.Random.Range (0, humanColorList.Count)];
	}

	public int GetRandomColorId () {
		return UnityEngine.Random.Range (0, humanColorList.Count);
	}

	//USED BY Button Events
	public void PlayWithRandomSkin () {
		player.playWithRandomSkin = true;
		ClickedPlayButton ("GameManager");
	}

	public void ClickedPlayButton (string from) {
		StartGame ();
	}

	/// <summary>
	/// Starts a normal round only when the player object is inactive.
	/// </summary>
	public void StartGame () {
		if (player.gameObject.activeSelf == false) {
			StartGame (false);
		}
	}

	/// <summary>
	/// Returns at once if the player is already active, so repeated clicks cannot restart a live
	/// round.
	/// </summary>
	public void StartGame (bool returnFromRevive) {
		if (player.gameObject.activeSelf == true) {
			return;
		}
		waitingAfterDeathPassed = false;
		screenShotButtonOpened = false;

		// A fresh round clears skill clicks and the controller's combo count and logs Play
		// analytics; a revive keeps them.
		if (returnFromRevive == false) {
			player.skillClickCount = 0;
			playerController.maxComboCount = 0;

			AnalyticManager.SendEvent ("UI_Button_MainMenu_Play", false);
			AnalyticManager.LogUI_ButtonEvent ("MainMenu", "Play", string.Empty);
			// With no equipped skin the analytics event uses the first skin's header.
			if (player.equippedSkin == null) {
				AnalyticManager.SendEvent ("UI_Button_MainMenu_Play_" + skinsList [0].header, false);
				AnalyticManager.LogUI_ButtonEvent ("MainMenu", "Play", skinsList [0].header);
			} else {
				AnalyticManager.SendEvent ("UI_Button_MainMenu_Play_" + player.equippedSkin.header, false);
				AnalyticManager.LogUI_ButtonEvent ("MainMenu", "Play", player.equippedSkin.header);
			}
		}

		// Until TutorialSeen is set, the tutorial opens instead and the player stays inactive;
		// CloseTutorial starts the round afterwards.
		if (PlayerPrefs.GetInt ("TutorialSeen") == 0) {
			GetTutorialScene (true);
		} else {
			//Won't happen when reviving
			if (returnFromRevive == false) {

				player.isReviving = false;
				//Switching name from approprieate scene
				if (UIManager.Instance.GetCurrentPanelType () == Panel.Type.Dead) {
					if (deadSceneInputField.text == string.Empty) {
						player.SetName ("smashers.io");
					} else {
						player.SetName (deadSceneInputField.text);     
					}
				} else {
					if (mainSceneInputField.text == string.Empty) {
						player.SetName ("smashers.io");
					} else {
						player.SetName (mainSceneInputField.text);       
					}
				}
				//Writing player name to playerprefs
				PlayerPrefs.SetString ("PlayerName", player.name);

				playerboardComboText.text = "0";
				playerBigWormHitCount = 0;
				playerLittleWormHitCount = 0;

				UIManager.Instance.ShowPanel (Panel.Type.Game, false);
			} else {
				// On a revive these counters are still reset below; Revive restores them from the
				// snapshot after this call returns.
				player.isReviving = true;
			}
			playerKillCount = 0;
			playerDieTime = 0f;
			playerScore = 0;
			playerMaxCombo = 0;
			isInterruptedRevive = false;
			lastGameTime = 0f;

			UIManager.Instance.gamePanel.InitializeJoystick ();

			firstRankFlag = false;
			player.gameObject.SetActive (true);
			// Gameplay uses a drag threshold of 15 pixels; the skins screen raises it to 50.
			eventSystem.pixelDragThreshold = 15;

		}

		screenshotTaken = false;

		if (OnGameStart != null) {
			OnGameStart ();
		}

	}

	/// <summary>
	/// Same name choice as StartGame, for saving the name without starting a round.
	/// </summary>
	public void SavePlayerName () {
		//Switching name from approprieate scene
		if (UIManager.Instance.GetCurrentPanelType () == Panel.Type.Dead) {
			if (deadSceneInputField.text == string.Empty) {
				player.SetName ("smashers.io");
			} else {
				player.SetName (deadSceneInputField.text);     
			}
		} else {
			if (mainSceneInputField.text == string.Empty) {
				player.SetName ("smashers.io");
			} else {
				player.SetName (mainSceneInputField.text);       
			}
		}
		//Writing player name to playerprefs
		PlayerPrefs.SetString ("PlayerName", player.name);

	}

	/// <summary>
	/// After 0.5 s hides the player and shows the Dead panel without processing results.
	/// </summary>
	public IEnumerator GetTempDeadSceneCourutine () {
		yield return new WaitForSeconds (.5f);
		player.gameObject.SetActive (false);
		UIManager.Instance.ShowPanel (Panel.Type.Dead, false);
	}

	/// <summary>
	/// Death flow after a 0.5 s delay: snapshot stats, queue popups, save last and best results,
	/// send analytics, re-check skin goals, hide the player and return to the previous panel; the
	/// popups are queued before that return so they can follow it.
	/// </summary>
	public IEnumerator GetDeadSceneCourutine () {
		yield return new WaitForSeconds (.5f);

		waitingAfterDeathPassed = true;

		// On the first ever death the first-play flag is cleared, 5 s of immunity is set, and the
		// history is reset so the Dead panel is its base.
		if (SaveManager.Instance.state.isFirstPlay) {

			SaveManager.Instance.SetFirstPlay (false);
			immunityCooldown = 5;

			UIManager.Instance.RemoveAllPreviousPanels ();

			UIManager.Instance.AddToPreviousPanels (Panel.Type.Dead, false);
		}

		StartScreenshotButtonCourotine (false);

		// Snapshot for the revive popup and for Revive; survival time is truncated, so 42.9 s is
		// kept as 42.
		tempPlayerDieTime = (int)playerDieTime;
		tempPlayerScore = playerScore;
		tempPlayerKill = playerKillCount;
		tempPlayerMaxCombo = playerMaxCombo;
		tempPlayerHeadSize = playerHeadSize;
		tempPlayerHammerSize = playerHammerSize;

		// A revive is offered only at or above the score threshold, when this round did not start
		// from a revive, and when a rewarded ad can show and is loaded.
		if (tempPlayerScore >= reviveScoreTreshold && !playerController.isStartingFromRevive && AdManager.Instance.CanShowRewardedAd () && AdManager.Instance.IsRewardedAdLoaded ()) {
			GetRevivePopup ();
		}

		if (screenshotTaken) {
			screenshotImage.texture = CaptureScreenshot.instance.ScreenshotTexture;
			UIManager.Instance.AddToPreviousPanels (Panel.Type.Screenshot, false);
		}

		// From the third session on: unrated players see the rate popup once ever, after a round
		// over 20 s with more than 300 points; after that it is shown, the rate button stays on.
		// Rated players get the share button instead.
		if (DalraVo.Utils.instance.SessionCount >= 3) {
			if (isRated == false) {
				if (playerDieTime > 20f && playerScore > 300 && PlayerPrefs.GetInt ("RatePopUpShowed") == 0) {
					ratePopUpShowed = true;
					UIManager.Instance.AddToPreviousPanels (Panel.Type.Rate, false);
					UIManager.Instance.deadPanel.DisableRateButton ();
					UIManager.Instance.deadPanel.DisableShareButton ();
					PlayerPrefs.SetInt ("RatePopUpShowed", 1);
				} else {
					if (PlayerPrefs.GetInt ("RatePopUpShowed") == 1) {
						UIManager.Instance.deadPanel.EnableRateButton ();
					} else {
						UIManager.Instance.deadPanel.DisableRateButton ();
					}

					UIManager.Instance.deadPanel.DisableShareButton ();
				}
			} else {
				UIManager.Instance.deadPanel.DisableRateButton ();
				UIManager.Instance.deadPanel.EnableShareButton ();
			}
		}

		deadSceneInputField.text = PlayerPrefs.GetString ("PlayerName");

		// Last-round stats are saved every round; the best values below change only when beaten
		// strictly, so a tie is not resubmitted.
		SaveManager.Instance.SetLastKill (playerKillCount);
		SaveManager.Instance.SetLastScore (playerScore);
		SaveManager.Instance.SetLastSurviveTime ((int)playerDieTime);
		SaveManager.Instance.SetLastMaxCombo (playerMaxCombo);

		UIManager.Instance.deadPanel.WriteLastScores ();

		if (playerKillCount > SaveManager.Instance.state.bestKill) {
			SaveManager.Instance.SetBestKill (playerKillCount);
			AnalyticManager.SendEvent ("GD_Player_Best_Kills", playerKillCount);
			AnalyticManager.LogGD_PlayerEvent ("Best", "Kills", string.Empty, playerKillCount);
			AnalyticManager.SetGameAnalyticCustomDimension01 (playerKillCount);
			SocialPlatformsManager.instance.SendKillCount (playerKillCount, null);
		}

		if (playerScore > SaveManager.Instance.state.bestScore) {
			SaveManager.Instance.SetBestScore (playerScore);
			AnalyticManager.SendEvent ("GD_Player_Best_Score", playerScore);
			AnalyticManager.LogGD_PlayerEvent ("Best", "Score", string.Empty, playerScore);
			AnalyticManager.SetGameAnalyticCustomDimension02 (playerScore);
			SocialPlatformsManager.instance.SendHighscore (playerScore, null);
		}

		if ((int)playerDieTime > SaveManager.Instance.state.bestSurviveTime) {
			SaveManager.Instance.SetBestSurviveTime ((int)playerDieTime);
			AnalyticManager.SendEvent ("GD_Player_Best_SurvivalTime", (int)playerDieTime);
			AnalyticManager.LogGD_PlayerEvent ("Best", "SurvivalTime", string.Empty, (int)playerDieTime);
			AnalyticManager.SetGameAnalyticCustomDimension03 ((int)playerDieTime);
			SocialPlatformsManager.instance.SendBestSurviveTime ((int)playerDieTime, null);
		}

		if (playerMaxCombo > SaveManager.Instance.state.bestMaxCombo) {
			SaveManager.Instance.SetBestMaxCombo (playerMaxCombo);
			AnalyticManager.SendEvent ("GD_Player_Best_MaxCombo", playerMaxCombo);
			AnalyticManager.LogGD_PlayerEvent ("Best", "MaxCombo", string.Empty, playerMaxCombo);
			SocialPlatformsManager.instance.SendMaxCombo (playerMaxCombo, null);
		}

		UIManager.Instance.deadPanel.WriteBestScores ();


		AnalyticManager.SendEvent ("GD_Player_GameResult_LittleWormHit", playerLittleWormHitCount);
		AnalyticManager.LogGD_PlayerEvent ("GameResult", "LittleWormHit", string.Empty, playerLittleWormHitCount);

		AnalyticManager.SendEvent ("GD_Player_GameResult_BigWormHit", playerBigWormHitCount);
		AnalyticManager.LogGD_PlayerEvent ("GameResult", "BigWormHit", string.Empty, playerBigWormHitCount);

		AnalyticManager.SendEvent ("GD_Player_GameResult_Kills", playerKillCount);
		AnalyticManager.LogGD_PlayerEvent ("GameResult", "Kills", string.Empty, playerKillCount);
		AnalyticManager.SendEvent ("GD_Player_GameResult_Score", playerScore);
		AnalyticManager.LogGD_PlayerEvent ("GameResult", "Score", string.Empty, playerScore);
		AnalyticManager.SendEvent ("GD_Player_GameResult_SurvivalTime", (int)playerDieTime);
		AnalyticManager.LogGD_PlayerEvent ("GameResult", "SurvivalTime", string.Empty, (int)playerDieTime);
		// The revive flag picks the Revived or NoRevived survival event; it is cleared only in the
		// per-skin block below, after both checks have read it.
		if (playerController.isStartingFromRevive == false) {
			AnalyticManager.SendEvent ("GD_Player_GameResult_SurvivalTimeNoRevived", (int)playerDieTime);
			AnalyticManager.LogGD_PlayerEvent ("GameResult", "SurvivalTimeNoRevived", string.Empty, (int)playerDieTime);
		} else {
			AnalyticManager.SendEvent ("GD_Player_GameResult_SurvivalTimeRevived", (int)playerDieTime);
			AnalyticManager.LogGD_PlayerEvent ("GameResult", "SurvivalTimeRevived", string.Empty, (int)playerDieTime);
		}
		AnalyticManager.SendEvent ("GD_Player_GameResult_MaxCombo", playerMaxCombo);
		AnalyticManager.LogGD_PlayerEvent ("GameResult", "MaxCombo", string.Empty, playerMaxCombo);

		AnalyticManager.SendEvent ("GD_Player_GameResult_Kills_" + player.equippedSkin.header, playerKillCount);
		AnalyticManager.LogGD_PlayerEvent ("GameResult", "Kills", player.equippedSkin.header, playerKillCount);
		AnalyticManager.SendEvent ("GD_Player_GameResult_Score_" + player.equippedSkin.header, playerScore);
		AnalyticManager.LogGD_PlayerEvent ("GameResult", "Score", player.equippedSkin.header, playerScore);
		AnalyticManager.SendEvent ("GD_Player_GameResult_SurvivalTime_" + player.equippedSkin.header, (int)playerDieTime);
		AnalyticManager.LogGD_PlayerEvent ("GameResult", "SurvivalTime", player.equippedSkin.header, (int)playerDieTime);
		if (playerController.isStartingFromRevive == false) {
			AnalyticManager.SendEvent ("GD_Player_GameResult_SurvivalTimeNoRevived_" + player.equippedSkin.header, (int)playerDieTime);
			AnalyticManager.LogGD_PlayerEvent ("GameResult", "SurvivalTimeNoRevived", player.equippedSkin.header, (int)playerDieTime);
		} else {
			AnalyticManager.SendEvent ("GD_Player_GameResult_SurvivalTimeRevived_" + player.equippedSkin.header, (int)playerDieTime);
			AnalyticManager.LogGD_PlayerEvent ("GameResult", "SurvivalTimeRevived", player.equippedSkin.header, (int)playerDieTime);
			playerController.isStartingFromRevive = false;
		}

		AnalyticManager.SendEvent ("GD_Player_GameResult_MaxCombo_" + player.equippedSkin.header, playerMaxCombo);
		AnalyticManager.LogGD_PlayerEvent ("GameResult", "MaxCombo", player.equippedSkin.header, playerMaxCombo);

		// Bests may have just changed, so skin goals are checked again before the Dead panel opens
		// and drains the queue.
		CheckUnlockedSkin ();

		// With the player inactive, Update starts cycling the camera over other humans.
		player.gameObject.SetActive (false);
		isStartBiggerReady = true;

		if (OnGameEnd != null) {
			OnGameEnd ();
		}


		UIManager.Instance.ReturnToPreviousPanel ();
	}

	/// <summary>
	/// Queues each locked skin not already queued whose first positive goal, in this order, is met:
	/// total kills, best single-game kills and best score use &gt;=, survive time and max combo
	/// need strictly more, e.g. a 60 s goal needs a best of 61. Skins are only queued here;
	/// UnlockSkinCoroutine unlocks them.
	/// </summary>
	public void CheckUnlockedSkin () {

		for (int i = 0; i < skinsList.Count; i++) {
			if (unlockedSkinList.Contains (i)) {
				continue;
			}

			if (skinsList [i].isLocked) {
				if (skinsList [i].killProgressCount > 0) {
					if (SaveManager.Instance.state.totalKillCount >= skinsList [i].killProgressCount) {
						unlockedSkinList.Add (i);
					}
				} else if (skinsList [i].oneGameKillCount > 0) {
					if (SaveManager.Instance.state.bestKill >= skinsList [i].oneGameKillCount) {
						unlockedSkinList.Add (i);
					}
				} else if (skinsList [i].scoreCount > 0) {
					if (SaveManager.Instance.state.bestScore >= skinsList [i].scoreCount) {
						unlockedSkinList.Add (i);
					}
				} else if (skinsList [i].surviveTime > 0) {
					if (SaveManager.Instance.state.bestSurviveTime > skinsList [i].surviveTime) {
						unlockedSkinList.Add (i);
					}
				} else if (skinsList [i].maxComboCount > 0) {
					if (SaveManager.Instance.state.bestMaxCombo > skinsList [i].maxComboCount) {
						unlockedSkinList.Add (i);
					}
				}
			}
		}
	}


	/// <summary>
	/// Killing both tweens stops the countdown's OnComplete from firing after the player has
	/// already chosen.
	/// </summary>
	private void KillReviveCountdownTweens () {
		if (reviveCountdownTween != null && reviveCountdownTween.IsPlaying ()) {
			reviveCountdownTween.Kill ();
		}
		if (reviveHeartbeatSequence != null && reviveHeartbeatSequence.IsActive ()) {
			reviveHeartbeatSequence.Kill ();
		}
	}

	/// <summary>
	/// Reacts to panels as the UI manager opens them; the Dead, SkinUnlock, Screenshot and Revive
	/// types have handling.
	/// </summary>
	public void PanelOpened (Panel.Type panelType) {
		if (panelType == Panel.Type.Dead) {
			interstitialAdShown = false;
			// An interstitial needs a round longer than the ad manager's minimum, a previous panel
			// other than Tutorial, Skins or SkinUnlock, the ad manager's approval and no
			// interrupted revive.
			if (playerDieTime > AdManager.Instance.InterstitialMinPlayTime) {
				lastPanelType = UIManager.Instance.GetLastPanelType ();

				if (lastPanelType != Panel.Type.Tutorial && lastPanelType != Panel.Type.Skins && lastPanelType != Panel.Type.SkinUnlock && AdManager.Instance.CanShowInterstitialAd (lastGameTime) && isInterruptedRevive == false) {
					interstitialAdShown = true;

					// LockUI covers the screen while the ad shows, and zeroing playerDieTime means
					// reopening the Dead panel will not trigger another interstitial.
					UIManager.Instance.ShowPanel (Panel.Type.LockUI, false);
					AdManager.Instance.ShowInterstitialAd ();
					
					SaveManager.Instance.AddInterstitialCount ();
					AnalyticManager.SetInterstitialFirebaseAnalyticUserProperty (SaveManager.Instance.state.interstitialCount);
					
					playerDieTime = 0f;

					UIManager.Instance.ReturnToPreviousPanelWithDelay (1.0f);
				}
			}

			if (interstitialAdShown == false) {
			    // With no ad shown, queued skins are shown one per panel opening: the panel is
			    // opened once and added count-1 more times to the history, so three queued skins
			    // give three openings.
			    if (unlockedSkinList.Count > 0) {
					UIManager.Instance.ShowPanel (Panel.Type.SkinUnlock, false);
					for (int i = 0; i < unlockedSkinList.Count - 1; i++) {
						UIManager.Instance.AddToPreviousPanels (Panel.Type.SkinUnlock, false);
					}
			    }
			    else {
			        StartCoroutine(UIManager.Instance.deadPanel.SetSkinButtonAnimation());
				    UIManager.Instance.deadPanel.ShowRandomLockedSocialButton();
			    }
			}

		} else if (panelType == Panel.Type.SkinUnlock) {
			// Each SkinUnlock opening takes the next queued skin; with the queue empty it goes
			// back unless the previous panel is LockUI.
			if (unlockedSkinList.Count > 0) {
				SetSkinUnlockPanelWithNextSkin ();
			} else if (UIManager.Instance.GetLastPanelType () != Panel.Type.LockUI) {
				UIManager.Instance.ReturnToPreviousPanel ();
			}
		} else if (panelType == Panel.Type.Screenshot) {
			AnalyticManager.SendEvent ("UI_Popup_Screenshot", false);
			AnalyticManager.LogUI_PopupEvent ("Screenshot", string.Empty);
		} else if (panelType == Panel.Type.Revive) {
			// Any earlier countdown is killed and the heart reset to full size and fill so a
			// reopened popup starts fresh.
			KillReviveCountdownTweens ();

			reviveHeartParent.localScale = Vector3.one;
			reviveHeartImage.fillAmount = 1f;

			reviveHeartbeatSequence = DG.Tweening.DOTween.Sequence ();
			// Pulses the heart to 1.2x in 0.125 s steps, four yoyo loops (two beats) after a 0.5 s
			// delay, repeated without end.
			reviveHeartbeatSequence.Append (reviveHeartParent.DOScale (new Vector3 (1.2f, 1.2f), 0.125f).SetLoops (4, DG.Tweening.LoopType.Yoyo).SetDelay (0.5f)).SetLoops (-1);

			// Drains the heart over 7.5 s; if nothing kills it first, the offer is logged as
			// expired and the popup closes.
			reviveCountdownTween = reviveHeartImage.DOFillAmount (0f, 7.5f).SetEase (DG.Tweening.Ease.Linear).OnComplete (() => {
				AnalyticManager.SendEvent ("UI_Button_RevivePopup_Expired", false);
				AnalyticManager.LogUI_ButtonEvent ("RevivePopup", "Expired", string.Empty);
				reviveHeartbeatSequence.Kill ();
				UIManager.Instance.ReturnToPreviousPanel ();
			});
		}
	}

	/// <summary>
	/// Shows the front skin in the queue and removes that first entry.
	/// </summary>
	private void SetSkinUnlockPanelWithNextSkin () {
		StartCoroutine (UnlockSkinCoroutine (skinsList [unlockedSkinList [0]]));
		unlockedSkinList.Remove (unlockedSkinList [0]);

	}

	/// <summary>
	/// isFirstTuto decides whether closing the tutorial starts a round or returns to the previous
	/// panel; the text coroutine is kept so CloseTutorial can stop it.
	/// </summary>
	public void GetTutorialScene (bool isFirstTuto) {
		AnalyticManager.SendEvent ("UI_Button_MainMenu_Tutorial", false);
		AnalyticManager.LogUI_ButtonEvent ("MainMenu", "Tutorial", string.Empty);
		isFirstTutorial = isFirstTuto;
		UIManager.Instance.ShowPanel (Panel.Type.Tutorial, false);
		
		UIManager.Instance.tutorialPanel.RestartTutorialVideo ();
		tutorialCoroutine = StartCoroutine (UIManager.Instance.tutorialPanel.ChangeTutorialTextCoroutine ());
	}

	/// <summary>
	/// Must follow GetTutorialScene, whose coroutine handle is stopped here; the first tutorial
	/// marks TutorialSeen, grants 7 s of immunity and starts the game.
	/// </summary>
	public void CloseTutorial () {
		StopCoroutine (tutorialCoroutine);
		
		UIManager.Instance.tutorialPanel.StopTutorialVideo ();

		if (isFirstTutorial) {
			
			PlayerPrefs.SetInt ("TutorialSeen", 1);
			immunityCooldown = 7f;
			StartGame ();
		} else {
			UIManager.Instance.ReturnToPreviousPanel ();
		}
	}

	/// <summary>
	/// Button events pass the screenshot type as an int, which is cast back to the enum; the flag
	/// makes the death flow show this capture.
	/// </summary>
	[EnumAction (typeof (CaptureScreenshot.ScreenshotType))]
	public void TakeScreenshot (int screenshotType) {
		screenshotTaken = true;
		StartScreenshotButtonCourotine (false);
		CaptureScreenshot.instance.TakeScreenshot ((CaptureScreenshot.ScreenshotType)screenshotType);
		StartCoroutine(UIManager.Instance.gamePanel.TempScreenshotTaker());
	}

	/// <summary>
	/// Clears the flag, then after 0.25 s clears the stored screenshots and returns to the previous
	/// panel.
	/// </summary>
	public void CloseScreenShotScreen () {
		screenshotTaken = false;
		StartCoroutine (ScreenshotCloser ());
	}

	private IEnumerator ScreenshotCloser () {
		yield return new WaitForSeconds (.25f);
		CaptureScreenshot.instance.ClearScreenshots ();
		UIManager.Instance.ReturnToPreviousPanel ();
	}

	/// <summary>
	/// Waits for the unlock screen to be set up, then unlocks the skin, records it for the share
	/// buttons, logs it, prepares the screenshot rig and captures the UNLOCKED_SKIN screenshot.
	/// </summary>
	public IEnumerator UnlockSkinCoroutine (SkinController unlockedSkin) {
		yield return StartCoroutine (UIManager.Instance.skinUnlockPanel.SetSkinUnlockScreen (unlockedSkin));

		lastUnlockedSkin = unlockedSkin;
		unlockedSkin.unlockSkin ();
				
		StartCoroutine(UIManager.Instance.deadPanel.SetSkinButtonAnimation());
		
		AnalyticManager.SendEvent ("GD_Player_Progress_Skins_Unlocked_" + unlockedSkin.header, false);
		AnalyticManager.LogGD_PlayerEvent ("Progress", "Skins_Unlocked", unlockedSkin.header);
		
		AnalyticManager.SendEvent ("UI_Popup_UnlockedSkin_" + unlockedSkin.header, false);
		AnalyticManager.LogUI_PopupEvent ("UnlockedSkin", unlockedSkin.header);
		
		SaveManager.Instance.AddUnlockedSkinCount ();

		yield return StartCoroutine (PrepareUnlockedSkinScreenshot (unlockedSkin));
		
		FirebaseAnalytics.SetUserProperty ("UnlockedSkinCount", SaveManager.Instance.state.unlockedSkinCount.ToString ());
		CaptureScreenshot.instance.TakeScreenshot (CaptureScreenshot.ScreenshotType.UNLOCKED_SKIN);
	}

	/// <summary>
	/// Waits until both screenshot skeletons are assigned, then applies the skin, resets to setup
	/// pose, tints the body and mouth slots, and copies the skin's background and name.
	/// </summary>
	private IEnumerator PrepareUnlockedSkinScreenshot (SkinController unlockedSkin) {
		yield return new WaitWhile (() => unlockedSkinScreenshotSkin == null);

		unlockedSkinScreenshotSkin.Skeleton.SetSkin (unlockedSkin.bodySkinName);
		unlockedSkinScreenshotSkin.Skeleton.SetToSetupPose ();

		bodySlot = unlockedSkinScreenshotSkin.Skeleton.FindSlot ("body");
		mouthSlot = unlockedSkinScreenshotSkin.Skeleton.FindSlot ("attack_mouth_f0");

		bodySlot.SetColor (unlockedSkin.skinColor);
		mouthSlot.SetColor (unlockedSkin.mouthColor);

		yield return new WaitWhile (() => unlockedSkinScreenshotHammer == null);

		unlockedSkinScreenshotHammer.Skeleton.SetSkin (unlockedSkin.hammerSkinName);
		unlockedSkinScreenshotHammer.Skeleton.SetToSetupPose ();

		unlockedSkinScreenshotBackground.sprite = unlockedSkin.background.sprite;
		unlockedSkinScreenshotSkinName.text = unlockedSkin.nameText.text;
	}

	/// <summary>
	/// Once the capture reports done, builds the logo version and shows it in the screenshot image.
	/// </summary>
	private IEnumerator SkinUnlockScreenSaver () {
		yield return new WaitWhile (() => CaptureScreenshot.instance.isDone == false);

		CaptureScreenshot.instance.CreateScreenshotwithLogo ();
		screenshotImage.texture = CaptureScreenshot.instance.ScreenshotWithLogoTexture;
	}

	/// <summary>
	/// Screenshots and the unlock screen are cleared only after the last queued skin; otherwise
	/// they stay for the next unlock.
	/// </summary>
	public void CloseSkinUnlockedScreen () {
		if (unlockedSkinList.Count == 0) {
			UIManager.Instance.skinUnlockPanel.ResetSkinUnlockScreen ();
			CaptureScreenshot.instance.ClearScreenshots ();
		}
		UIManager.Instance.ReturnToPreviousPanel ();
	}

	/// <summary>
	/// isFromMainMenu only picks the analytics event; either way the rated state is saved, the
	/// store rating page opens and the popup closes.
	/// </summary>
	public void RateGame (bool isFromMainMenu) {
		if (isFromMainMenu) {			
			AnalyticManager.SendEvent ("UI_Button_MainMenu_RateApp", false);
			AnalyticManager.LogUI_ButtonEvent ("MainMenu", "RateApp", string.Empty);
		} else {	
			AnalyticManager.SendEvent ("UI_Button_RateAppPopup_Yes", false);
			AnalyticManager.LogUI_ButtonEvent ("RateAppPopup", "Yes", string.Empty);
		}
		
		FirebaseAnalytics.SetUserProperty ("Rate", "Yes");

		PlayerPrefs.SetInt ("GameRated", 1);
		isRated = true;
		ratePopUpShowed = false;
		
		UIManager.Instance.deadPanel.DisableRateButton ();
		
		Application.OpenURL (DalraVo.Utils.StorePageURLRate);
		
		UIManager.Instance.ReturnToPreviousPanel ();
	}

	/// <summary>
	/// An argument of 1 means the main menu, where a fresh locked social button is shown if all
	/// networks are already followed; afterwards the like is saved, the page opened and the first
	/// locked Facebook skin queued.
	/// </summary>
	public void LikeFacebook (int clickedFromMainMenu) {
		if (clickedFromMainMenu == 1) {
			if(SaveManager.Instance.IsAllSocialNetworksFollowed()) {
				UIManager.Instance.deadPanel.ShowRandomLockedSocialButton();
			}
			
			AnalyticManager.SendEvent ("UI_Button_MainMenu_Facebook", false);
			AnalyticManager.LogUI_ButtonEvent ("MainMenu", "Facebook", string.Empty);
		} else {
			AnalyticManager.SendEvent ("UI_Button_SkinScreen_Facebook", false);
			AnalyticManager.LogUI_ButtonEvent ("SkinScreen", "Facebook", string.Empty);
		}

		SaveManager.Instance.LikeFacebook ();
		SetUserSocialProperty ();

		DalraVo.Utils.instance.OpenFacebookPage ();

		for (int i = 0; i < skinsList.Count; i++) {
			if (skinsList [i].isLikeFacebookSkin && skinsList [i].isLocked) {
				StartCoroutine (GetSkinUnlockedWithLatency (i));
				break;
			}
		}

	}

	/// <summary>
	/// Same flow as LikeFacebook for Twitter and its first locked skin.
	/// </summary>
	public void FollowTwitter (int clickedFromMainMenu) {
		if (clickedFromMainMenu == 1) {

			if(SaveManager.Instance.IsAllSocialNetworksFollowed()) {
				UIManager.Instance.deadPanel.ShowRandomLockedSocialButton();
			}
			
			AnalyticManager.SendEvent ("UI_Button_MainMenu_Twitter", false);
			AnalyticManager.LogUI_ButtonEvent ("MainMenu", "Twitter", string.Empty);
		} else {
			AnalyticManager.SendEvent ("UI_Button_SkinScreen_Twitter", false);
			AnalyticManager.LogUI_ButtonEvent ("SkinScreen", "Twitter", string.Empty);
		}

		SaveManager.Instance.FollowTwitter ();
		SetUserSocialProperty ();
		 
		DalraVo.Utils.instance.OpenTwitterPage ();

		for (int i = 0; i < skinsList.Count; i++) {
			if (skinsList [i].isFollowTwitterSkin && skinsList [i].isLocked) {
				StartCoroutine (GetSkinUnlockedWithLatency (i));
				break;
			}
		}
	}

	/// <summary>
	/// Same flow as LikeFacebook for YouTube and its first locked skin.
	/// </summary>
	public void SubscribeToYoutube (int clickedFromMainMenu) {
		if (clickedFromMainMenu == 1) {

			if(SaveManager.Instance.IsAllSocialNetworksFollowed()) {
				UIManager.Instance.deadPanel.ShowRandomLockedSocialButton();
			}
			
			AnalyticManager.SendEvent ("UI_Button_MainMenu_Youtube", false);
			AnalyticManager.LogUI_ButtonEvent ("MainMenu", "Youtube", string.Empty);
		} else {
			AnalyticManager.SendEvent ("UI_Button_SkinScreen_Youtube", false);
			AnalyticManager.LogUI_ButtonEvent ("SkinScreen", "Youtube", string.Empty);
		}

		SaveManager.Instance.SubscribeYoutube ();
		SetUserSocialProperty ();

		DalraVo.Utils.instance.OpenYoutubePage ();

		for (int i = 0; i < skinsList.Count; i++) {
			if (skinsList [i].isYoutubeSkin && skinsList [i].isLocked) {
				StartCoroutine (GetSkinUnlockedWithLatency (i));
				break;
			}
		}
	}

	/// <summary>
	/// Same flow as LikeFacebook for Instagram and its first locked skin.
	/// </summary>
	public void FollowInstagram (int clickedFromMainMenu) {
		if (clickedFromMainMenu == 1) {

			if(SaveManager.Instance.IsAllSocialNetworksFollowed()) {
				UIManager.Instance.deadPanel.ShowRandomLockedSocialButton();
			}
			
			AnalyticManager.SendEvent ("UI_Button_MainMenu_Instagram", false);
			AnalyticManager.LogUI_ButtonEvent ("MainMenu", "Instagram", string.Empty);
		} else {
			AnalyticManager.SendEvent ("UI_Button_SkinScreen_Instagram", false);
			AnalyticManager.LogUI_ButtonEvent ("SkinScreen", "Instagram", string.Empty);
		}

		SaveManager.Instance.FollowInstagram ();
		SetUserSocialProperty ();
		
		DalraVo.Utils.instance.OpenInstagramPage ();

		for (int i = 0; i < skinsList.Count; i++) {
			if (skinsList [i].isInstagramSkin && skinsList [i].isLocked) {
				StartCoroutine (GetSkinUnlockedWithLatency (i));
				break;
			}
		}
	}

	/// <summary>
	/// The index is queued at once so CheckUnlockedSkin will not add it again, and the unlock panel
	/// opens 1.2 s later.
	/// </summary>
	private IEnumerator GetSkinUnlockedWithLatency (int skinIndex) {
		unlockedSkinList.Add (skinIndex);
		yield return new WaitForSeconds (1.2f);
		UIManager.Instance.ShowPanel (Panel.Type.SkinUnlock, false);
	}

	/// <summary>
	/// Builds one letter per followed network in a fixed order, e.g. Facebook and YouTube give
	/// "FY", none gives an empty string.
	/// </summary>
	private void SetUserSocialProperty () {
		socialProperty = string.Empty;
		if (SaveManager.Instance.state.facebookLiked) {
			socialProperty += "F";
		}
		if (SaveManager.Instance.state.twitterFollowed) {
			socialProperty += "T";
		}
		if (SaveManager.Instance.state.youtubeSubscribed) {
			socialProperty += "Y";
		}
		if (SaveManager.Instance.state.instagramFollowed) {
			socialProperty += "I";
		}
		FirebaseAnalytics.SetUserProperty ("Social", socialProperty);
	}

	public void GetLeaderboard () {
		AnalyticManager.SendEvent ("UI_Button_MainMenu_Leaderboard", false);
		AnalyticManager.LogUI_ButtonEvent ("MainMenu", "Leaderboard", string.Empty);
		SocialPlatformsManager.instance.ShowLeaderboard ();
	}

	/// <summary>
	/// The preloader is shown and hidden around the share call; the post uses the logo version of
	/// the screenshot.
	/// </summary>
	public void ShareScreenShotFacebook () {
		AnalyticManager.SendEvent ("UI_Button_ScreenshotPopup_Facebook", false);
		AnalyticManager.LogUI_ButtonEvent ("ScreenshotPopup", "Facebook", string.Empty);
		MNP.ShowPreloader ("Please Wait", "Loading...");
		UM_ShareUtility.FacebookShare ("Hey! Look at that awesome screenshot from #smashersio !" + DalraVo.Utils.StorePageURL, CaptureScreenshot.instance.ScreenshotWithLogoTexture);
		MNP.HidePreloader ();
	}

	public void ShareScreenShotTwitter () {
		AnalyticManager.SendEvent ("UI_Button_ScreenshotPopup_Twitter", false);
		AnalyticManager.LogUI_ButtonEvent ("ScreenshotPopup", "Twitter", string.Empty);
		MNP.ShowPreloader ("Please Wait", "Loading...");
		UM_ShareUtility.TwitterShare ("Hey! Look at that awesome screenshot from #smashersio ! " + DalraVo.Utils.StorePageURL, CaptureScreenshot.instance.ScreenshotWithLogoTexture);
		MNP.HidePreloader ();
	}

	/// <summary>
	/// Instagram gets the plain screenshot while LockUI covers the screen for 1 s.
	/// </summary>
	public void ShareScreenShotInstagram () {
		AnalyticManager.SendEvent ("UI_Button_ScreenshotPopup_Instagram", false);
		AnalyticManager.LogUI_ButtonEvent ("ScreenshotPopup", "Instagram", string.Empty);
		UIManager.Instance.ShowPanel (Panel.Type.LockUI, false);
		UM_ShareUtility.InstagramShare (CaptureScreenshot.instance.ScreenshotTexture);
		UIManager.Instance.ReturnToPreviousPanelWithDelay (1.0f);
	}

	public void ShareGame () {
		AnalyticManager.SendEvent ("UI_Button_MainMenu_ShareGameLink", false);
		AnalyticManager.LogUI_ButtonEvent ("MainMenu", "ShareGameLink", string.Empty);
		
		UM_ShareUtility.ShareMedia ("Share...", "Check out this game I have just found ! #smashersio " + DalraVo.Utils.StorePageURL);
		
	}

	/// <summary>
	/// lastUnlockedSkin is set by UnlockSkinCoroutine, so this only applies after an unlock has
	/// been shown.
	/// </summary>
	public void ShareSkinOnFacebook () {
		AnalyticManager.SendEvent ("UI_Button_UnlockedSkinPopup_Facebook_" + lastUnlockedSkin.header, false);
		AnalyticManager.LogUI_ButtonEvent ("UnlockedSkinPopup", "Facebook", lastUnlockedSkin.header);
		MNP.ShowPreloader ("Please Wait", "Loading...");
		UM_ShareUtility.FacebookShare ("Hey! Check out #smashersio ! I've got a new skin ! " + DalraVo.Utils.StorePageURL, CaptureScreenshot.instance.ScreenshotWithLogoTexture);
		MNP.HidePreloader ();
	}

	public void ShareSkinOnTwitter () {
		AnalyticManager.SendEvent ("UI_Button_UnlockedSkinPopup_Twitter_" + lastUnlockedSkin.header, false);
		AnalyticManager.LogUI_ButtonEvent ("UnlockedSkinPopup", "Twitter", lastUnlockedSkin.header);
		MNP.ShowPreloader ("Please Wait", "Loading...");
		UM_ShareUtility.TwitterShare ("Hey! Check out #smashersio ! I've got a new skin ! " + DalraVo.Utils.StorePageURL, CaptureScreenshot.instance.ScreenshotWithLogoTexture);
		MNP.HidePreloader ();
	}

	public void ShareSkinOnInstagram () {
		AnalyticManager.SendEvent ("UI_Button_UnlockedSkinPopup_Instagram_" + lastUnlockedSkin.header, false);
		AnalyticManager.LogUI_ButtonEvent ("UnlockedSkinPopup", "Instagram", lastUnlockedSkin.header);
		UIManager.Instance.ShowPanel (Panel.Type.LockUI, false);
		UM_ShareUtility.InstagramShare (CaptureScreenshot.instance.ScreenshotTexture);
		UIManager.Instance.ReturnToPreviousPanelWithDelay (1.0f);
	}

	/// <summary>
	/// Declining keeps the rate button on and the share button off, saves "No" as the user property
	/// and closes the popup.
	/// </summary>
	public void CloseRatePopup () {
		ratePopUpShowed = false;

		UIManager.Instance.deadPanel.EnableRateButton ();
		UIManager.Instance.deadPanel.DisableShareButton ();
		AnalyticManager.SendEvent ("UI_Button_RateAppPopup_No", false);
		AnalyticManager.LogUI_ButtonEvent ("RateAppPopup", "No", string.Empty);
		FirebaseAnalytics.SetUserProperty ("Rate", "No");
		isRated = false;
		UIManager.Instance.ReturnToPreviousPanel ();
	}

	
	//Skin Selection Panel
	public void GetSkinsScene () {
		eventSystem.pixelDragThreshold = 50;
		
		UIManager.Instance.skinsPanel.ResetSlider ();
		UIManager.Instance.ShowPanel (Panel.Type.Skins, false);
		AnalyticManager.SendEvent ("UI_Button_MainMenu_Skins", false);
		AnalyticManager.LogUI_ButtonEvent ("MainMenu", "Skins", string.Empty);
	}

	public void CloseSkinsScene () {
		eventSystem.pixelDragThreshold = 15;
		UIManager.Instance.ReturnToPreviousPanel ();
	}

	public void SprintTextAnim () {
		skillText.color = whiteTransparent;
		skillText.rectTransform.anchoredPosition = Vector2.zero;
		skillText.gameObject.SetActive (true);

		// Fades the text in over 0.2 s, then over 2 s moves it up by half the canvas height while
		// fading out, and hides it at the end.
		ultimateTextSequence = DG.Tweening.DOTween.Sequence ().Append (skillText.DOFade (1.0f, .2f)).Append (skillText.rectTransform.DOAnchorPos (new Vector2 (0, canvas.sizeDelta.y / 2), 2.0f)).Join (skillText.DOFade (0f, 2.0f)).OnComplete (() => { skillText.gameObject.SetActive (false);  });
	}

	//Revive Scripts
	private void GetRevivePopup () {
		AnalyticManager.SendEvent ("UI_Popup_Revive", false);
		AnalyticManager.LogUI_PopupEvent ("Revive", string.Empty);

		reviveScoreText.text = tempPlayerScore.ToString ();
		reviveKillText.text = tempPlayerKill.ToString ();
		reviveComboText.text = tempPlayerMaxCombo.ToString ();

		UIManager.Instance.AddToPreviousPanels (Panel.Type.Revive, false);
	}

	/// <summary>
	/// Stops the countdown so it cannot close the popup a second time, then closes it.
	/// </summary>
	public void CloseGetPreviousLevelPopup () {
		KillReviveCountdownTweens ();
		AnalyticManager.SendEvent ("UI_Button_RevivePopup_No", false);
		AnalyticManager.LogUI_ButtonEvent ("RevivePopup", "No", string.Empty);

		StartCoroutine (CloseRevive (true));
	}

	/// <summary>
	/// Waits one frame, then drops the snapshot and resets the sizes to their minimums so no revive
	/// can reuse it.
	/// </summary>
	private IEnumerator CloseRevive (bool isSuccess = true) {
		yield return null;

		tempPlayerDieTime = 0;
		tempPlayerScore = 0;
		tempPlayerKill = 0;
		tempPlayerMaxCombo = 0;
		tempPlayerHeadSize = minHeadSize;
		tempPlayerHammerSize = minHammerSize;
		isStartBiggerReady = false;

		UIManager.Instance.ReturnToPreviousPanel ();
	}

	/// <summary>
	/// Subscriptions are paired with OnDisable so a disabled manager receives no ad callbacks.
	/// </summary>
	public void OnEnable () {
		AdManager.OnRewardedAdResult += AdManager_OnRewardedAdResult;

		//Revive
		AdManager.OnRewardedAdRemoved += AdManager_OnRewardedAdRemoved;
	}

	public void OnDisable () {
		AdManager.OnRewardedAdResult -= AdManager_OnRewardedAdResult;
		
		//Revive
		AdManager.OnRewardedAdRemoved -= AdManager_OnRewardedAdRemoved;
	}

	/// <summary>
	/// The countdown is killed first so it cannot expire while the ad plays; the rewarded count is
	/// saved and reported.
	/// </summary>
	public void ShowIncentivizedAd () {
		KillReviveCountdownTweens ();
		AnalyticManager.SendEvent ("UI_Button_RevivePopup_Yes", false);
		AnalyticManager.LogUI_ButtonEvent ("RevivePopup", "Yes", string.Empty);
		AdManager.Instance.ShowRewardedAd ();
		SaveManager.Instance.AddRewardedCount ();
		
		AnalyticManager.SetRewardedFirebaseAnalyticUserProperty (SaveManager.Instance.state.rewardedCount);
	}

	public void ShowOutOfFlowIncentivizedAd () {
		if (tempAdSkin != null) {
			// The watch number comes from the AdWatchCount pref for the skin's body name plus one
			// for this watch.
			AnalyticManager.SendEvent ("UI_Button_UnlockedSkinWithAdScreen_WatchAd" + tempAdSkin.adWatchCount + "_Yes_" + (PlayerPrefs.GetInt ("AdWatchCount" + tempAdSkin.bodySkinName) + 1).ToString (), false);
			AnalyticManager.LogUI_ButtonEvent ("UnlockedSkinWithAdScreen", "WatchAd" + tempAdSkin.adWatchCount, "Yes", PlayerPrefs.GetInt ("AdWatchCount" + tempAdSkin.bodySkinName) + 1);
		}
		
		AdManager.Instance.ShowOutOfFlowRewardedAd ();
		
		SaveManager.Instance.AddRewardedCount ();
		AnalyticManager.SetRewardedFirebaseAnalyticUserProperty (SaveManager.Instance.state.rewardedCount);
	}

	/// <summary>
	/// Only acts while the player is inactive: it returns to the Game panel and starts a revive
	/// round, then restores the snapshot. The restore must follow StartGame(true), which resets
	/// these counters.
	/// </summary>
	public void Revive () {
		if (player.gameObject.activeSelf == false) {

			UIManager.Instance.AddToPreviousPanels (Panel.Type.Game, false);
			UIManager.Instance.ReturnToPreviousPanel ();

			playerController.isStartingFromRevive = true;
			StartGame (true);

			playerKillCount = tempPlayerKill;
			playerDieTime = tempPlayerDieTime;
			playerScore = tempPlayerScore;
			playerMaxCombo = tempPlayerMaxCombo;
			playerHammerSize = tempPlayerHammerSize;
			playerHeadSize = tempPlayerHeadSize;
			playerboardComboText.text = tempPlayerMaxCombo.ToString ();
			
			// The controller rebuilds the player's score and sizes from the snapshot, after which
			// the snapshot is cleared.
			playerController.GetPreviousLevel (tempPlayerScore, tempPlayerHeadSize, tempPlayerHammerSize);

			tempPlayerScore = 0;
			tempPlayerKill = 0;
			tempPlayerDieTime = 0;
			tempPlayerMaxCombo = 0;
			tempPlayerHeadSize = minHeadSize;
			tempPlayerHammerSize = minHammerSize;
		}
	}

	/// <summary>
	/// A finished ad revives the player; any other result marks the revive as interrupted and
	/// closes the popup. Both only apply when no ad skin is pending.
	/// </summary>
	private void AdManager_OnRewardedAdResult (string placementId, FyberPlugin.AdStatus status, AdManager.RewardedVideoResult result) {
		KillReviveCountdownTweens ();

		if (result == AdManager.RewardedVideoResult.CLOSE_FINISHED) {
			if (tempAdSkin == null) {
				Revive ();
				AnalyticManager.SendEvent ("BU_Revive_Complete", true);
				Facebook.Unity.FB.LogAppEvent ("BU_Revive_Complete");
			}
		} else {
			if (tempAdSkin == null) {
				isInterruptedRevive = true;
				StartCoroutine (CloseRevive (false));

				AnalyticManager.SendEvent ("BU_Revive_Incomplete", true);
				Facebook.Unity.FB.LogAppEvent ("BU_Revive_Incomplete");
			}
		}
	}

	/// <summary>
	/// If the Revive popup is on screen it is declined; otherwise any queued Revive entry is
	/// dropped from the history.
	/// </summary>
	private void AdManager_OnRewardedAdRemoved () {
		if (UIManager.Instance.GetCurrentPanelType () == Panel.Type.Revive) {
			CloseGetPreviousLevelPopup ();
		} else {
			UIManager.Instance.RemoveFromPreviousPanels (Panel.Type.Revive);
		}
	}

	//Print Scores In Leaderboard
	public void PrintScores () {
		ids.Clear ();
		scores.Clear ();
		names.Clear ();

		for (int i = 0; i < humans.Count; i++) {
			scores.Add (humans [i].score);
			ids.Add (humans [i].humanId);
			names.Add (humans [i].humanName);
		}

		// Selection sort in descending order over the three parallel lists; the inner loop starts
		// at i and only a strictly higher score replaces the max, so ties keep their earlier
		// order.
		for (int i = 0; i < scores.Count; i++) {
			max = scores [i];
			maxIndex = i;
			for (int j = i; j < scores.Count; j++) {
				if (scores [j] > max) {
					max = scores [j];
					maxIndex = j;
				}
			}
			tempScore = scores [i];
			scores [i] = scores [maxIndex];
			scores [maxIndex] = tempScore;
			tempId = ids [i];
			ids [i] = ids [maxIndex];
			ids [maxIndex] = tempId;

			tempName = names [i];
			names [i] = names [maxIndex];
			names [maxIndex] = tempName;

			// A nonzero score sets the player's real rank; the cursor shows only at rank 1.
			if (ids [i] == player.humanId) {
				if (playerScore != 0) {
					playerRank = i + 1;
				}

				if (playerRank != 1) {
					player.firstRankCursor.SetActive (false);
				} else {
					player.firstRankCursor.SetActive (true);
				}
			}
		}

		// With no score yet, a rank of 20 to 25 is drawn once per round so the player is not shown
		// at the top.
		if (playerScore == 0 && !firstRankFlag) {
			firstRankFlag = true;
			playerRank = UnityEngine.Random.Range (NUMBER_OF_HUMANS - 5, NUMBER_OF_HUMANS + 1);
		}

		// Four rows are filled in rank order if the player is in the top three; otherwise the top
		// three are filled and row 3 shows the player with playerRank.
		playerCount = 3;
		for (int i = 0; i < 3; i++) {
			if (ids [i] == player.humanId) {
				playerCount = 4;
			}
		}

		for (int i = 0; i < playerCount; i++) {
			//Leaderboard should show up only first human
			if (i == 0) {
				// Only the top-ranked human shows the first-rank cursor.
				for (int j = 0; j < humans.Count; j++) {
					if (ids [0] == humans [j].humanId) {
						humans [j].firstRankCursor.SetActive (true);
					} else {
						humans [j].firstRankCursor.SetActive (false);
					}
				}
			}
			if (playerCount == 4) {
				if (ids [i] == player.humanId) {
					leaderBoard.GetChild (i).GetChild (0).gameObject.SetActive (true);
				} else {
					leaderBoard.GetChild (i).GetChild (0).gameObject.SetActive (false);
				}

				// Sums glyph advance times 0.02 and stops once it passes 4.1, keeping k characters
				// plus a dot; e.g. advances of 40 add 0.8 each, reach 4.8 at k = 5, so five
				// characters are kept.
				nameWidth = 0f;
				for (int k = 0; k < names [i].Length; k++) {
					
					CharacterInfo ci;
					if (leaderboardNames [i].font.GetCharacterInfo (names [i] [k], out ci, leaderboardNames [i].fontSize, leaderboardNames [i].fontStyle)) {
						nameWidth += ci.advance * 0.02f;
						if (nameWidth > nameWidthLimit) {
							leaderboardNames [i].text = (i + 1) + ". " + names [i].Substring (0, k) + ".";
							break;
						}
					}
				}

				// The full name is used only if the width never passed the limit.
				if (nameWidth <= nameWidthLimit) {
					leaderboardNames [i].text = (i + 1) + ". " + names [i];
				}

				leaderboardScores [i].text = string.Empty + scores [i];

			} else {
				leaderBoard.GetChild (i).GetChild (0).gameObject.SetActive (false);

				nameWidth = 0f;
				for (int k = 0; k < names [i].Length; k++) {
					
					CharacterInfo ci;
					if (leaderboardNames [i].font.GetCharacterInfo (names [i] [k], out ci, leaderboardNames [i].fontSize, leaderboardNames [i].fontStyle)) {
						nameWidth += ci.advance * 0.02f;
						if (nameWidth > nameWidthLimit) {
							leaderboardNames [i].text = (i + 1) + ". " + names [i].Substring (0, k) + ".";
							break;
						}
					}
				}

				if (nameWidth <= nameWidthLimit) {
					leaderboardNames [i].text = (i + 1) + ". " + names [i];
				}
				
				leaderboardScores [i].text = string.Empty + scores [i];

				// Row 3 is always the player's own row here, so its highlight is on.
				leaderBoard.GetChild (3).GetChild (0).gameObject.SetActive (true);

				nameWidth = 0f;
				for (int k = 0; k < player.humanName.Length; k++) {
					
					CharacterInfo ci;
					if (leaderboardNames [3].font.GetCharacterInfo (player.humanName [k], out ci, leaderboardNames [3].fontSize, leaderboardNames [3].fontStyle)) {
						nameWidth += ci.advance * 0.02f;
						if (nameWidth > nameWidthLimit) {
							leaderboardNames [3].text = playerRank + ". " + player.humanName.Substring (0, k) + ".";
							break;
						}
					}
				}

				if (nameWidth <= nameWidthLimit) {
					leaderboardNames [3].text = playerRank + ". " + player.humanName;
				}

				leaderboardScores [3].text = string.Empty + playerScore;
			}
		}

		playerboardKillText.text = playerKillCount.ToString ();
		playerboardTimeText.text = ((int)playerDieTime).ToString ();
	}

	/// <summary>
	/// Returns the first entry whose body skin name equals skinName, or null when none matches.
	/// </summary>
	SkinRefList GetSkin (string skinName) {
		for (int i = 0; i < skinRefList.Count; i++) {
			if (skinRefList [i].BodySkinName.Equals (skinName)) {
				return skinRefList [i];
			}
		}
		return null;
	}

}
