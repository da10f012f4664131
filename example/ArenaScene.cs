// The scene the engine would load, made in code: the managers in their execution order, the camera rig,
// the player, the pooled prefabs, the canvas with every panel and button, and placeholder art (blank
// sprites, a placeholder font, placeholder skeleton data). The tests build the same scene.
using System;
using System.Reflection;
using CnControls;
using DalraVo;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityStandardAssets._2D;

/// <summary>
/// All state is static, so Build can run more than once: each run replaces the three skeleton
/// assets, while the one font is shared by every label and text mesh from every run.
/// </summary>
public static class ArenaScene {
    static readonly Font font = new Font("Placeholder");
    /// <summary>
    /// Filled by MakeSkeletonData; Skeleton and Graphic copy whichever reference is current when
    /// they run, so these must be set before any human, mole or card is built.
    /// </summary>
    static SkeletonDataAsset characterData, effectData, warningData;

    /// <summary>
    /// The same ten names in the same order as the cards in BuildSkinCards; MakeSkeletonData
    /// registers each name plus a "Hammer" variant, giving 20 skins, and each card asks for its
    /// name and name + "Hammer".
    /// </summary>
    static readonly string[] skinNames = { "defaultSkin", "laundryMan", "illusionist", "cook", "metalHead", "viking", "pirate", "cowboy", "knight", "wizard" };

    /// <summary>
    /// The steps run in a fixed order: skeleton data first, then managers, the camera and player,
    /// the pooled prefabs, and the canvas last, because the canvas wires buttons to the
    /// GameManager, UIManager and PlayerController made earlier.
    /// </summary>
    public static void Build() {
        // Paired with EndScene at the end of Build; every node here is created between the two
        // calls.
        EngineLoop.BeginScene();
        // Must precede BuildHuman and BuildCanvas, which read the static skeleton references;
        // before this call they are null or still hold the previous run's assets.
        MakeSkeletonData();

        // Managers, in the scene's script execution order.
        Node("SaveManager", null).AddComponent<SaveManager>();
        var utils = Node("Utils", null).AddComponent<Utils>();
        utils.facebookPageURL = "https://facebook.example/arena";
        utils.twitterPageURL = "https://twitter.example/arena";
        utils.youtubePageURL = "https://youtube.example/arena";
        utils.instagramPageURL = "https://instagram.example/arena";
        // These ad settings are non-public fields, so they go through Set by reflection; a
        // misspelt field name makes GetField return null and the build stops with a
        // NullReferenceException.
        var ads = Node("AdManager", null).AddComponent<AdManager>();
        // Field names are built by appending the platform, so the loop sets four fields:
        // interstitialWaitTimeAndroid, interstitialMinPlayTimeAndroid, interstitialWaitTimeIOS and
        // interstitialMinPlayTimeIOS.
        foreach (var platform in new[] { "Android", "IOS" }) {
            Set(ads, "interstitialWaitTime" + platform, 60f);
            Set(ads, "interstitialMinPlayTime" + platform, 20f);
        }
        // The value's runtime type must match the field's declared type; passing int[] where
        // float[] is declared makes SetValue throw an ArgumentException.
        Set(ads, "interstitialAdWaitIntervals", new float[] { 2, 5, 10 });
        Set(ads, "rewardedAdWaitIntervals", new float[] { 2, 5, 10 });
        Set(ads, "rewardedAdShowGaps", new int[] { 1, 2 });
        Set(ads, "showBannerWaitTime", 20f);
        var ui = Node("UIManager", null).AddComponent<UIManager>();
        var pools = Node("PoolManager", null).AddComponent<PoolManager>();
        Node("AIManager", null).AddComponent<AIManager>();
        Node("SocialPlatformsManager", null).AddComponent<SocialPlatformsManager>();
        Node("CaptureScreenshot", null).AddComponent<CaptureScreenshot>().logo = new Texture2D(64, 64) { name = "Logo" };
        var eventSystem = Node("EventSystem", null).AddComponent<EventSystem>();
        // SetArenaValues runs before Walls below, because Walls reads the four bounds it sets.
        var gm = Node("GameManager", null).AddComponent<GameManager>();
        SetArenaValues(gm);
        gm.eventSystem = eventSystem;
        // The component type goes to the GameObject constructor, so each background and border
        // node is created with a SpriteRenderer already on it.
        gm.backgroundSpriteAndroid = Node("BackgroundAndroid", null, typeof(SpriteRenderer));
        gm.borderSpriteAndroid = Node("BorderAndroid", null, typeof(SpriteRenderer));
        gm.backgroundSpriteIOS = Node("BackgroundIOS", null, typeof(SpriteRenderer));
        gm.borderSpriteIOS = Node("BorderIOS", null, typeof(SpriteRenderer));
        // Both borders get their own four wall colliders, so walls exist under the Android border
        // and under the iOS border alike.
        Walls(gm.borderSpriteAndroid.transform, gm);
        Walls(gm.borderSpriteIOS.transform, gm);

        // Camera rig and player.
        var rig = Node("CameraRig", null).AddComponent<Follow2DCamera>();
        // The camera is a child of the rig, so whatever moves the rig moves the camera with it.
        var camObject = Node("MainCamera", rig.transform);
        camObject.tag = "MainCamera";
        var cam = camObject.AddComponent<Camera>();
        cam.orthographicSize = 10f;
        // Ten units back on z puts the camera in front of sprites lying at z 0; orthographicSize
        // 10 shows 10 units above and 10 below the centre.
        camObject.transform.localPosition = new Vector3(0, 0, -10);

        // Passing true gives this human a PlayerController and a DeadText mesh in place of the bot
        // Brain.
        var player = BuildHuman("Player", null, true);
        var controller = player.GetComponent<PlayerController>();
        controller.gameCamera = cam;
        controller.playerHuman = player;
        controller.initialZoomFactor = 10f;
        controller.minZoomValue = 16f;
        controller.lowAlphaWhite = new Color(1, 1, 1, 0.5f);
        // The player is wired completely and then left inactive; nothing in this build activates
        // it.
        player.gameObject.SetActive(false);
        gm.player = player;
        gm.playerController = controller;

        // Prefabs live under an inactive holder, so only their copies wake.
        var prefabs = Node("Prefabs", null);
        prefabs.SetActive(false);
        // Pool arguments are name, prefab, size, respawn and delay: 25 humans that respawn after 3
        // seconds, 200 pieces, 40 diglets and 5 moles, none of which respawn.
        pools.pools.Add(Pool("Human", BuildHuman("Human", prefabs.transform, false).gameObject, 25, true, 3f));
        pools.pools.Add(Pool("Piece", BuildPiece(prefabs.transform), 200, false, 0f));
        pools.pools.Add(Pool("Diglet", BuildDiglet(prefabs.transform), 40, false, 0f));
        pools.pools.Add(Pool("Mole", BuildMole(prefabs.transform), 5, false, 0f));

        // Runs after the player is assigned to gm.player, which the attack and skill button
        // lambdas read at click time.
        BuildCanvas(gm, ui, controller);
        EngineLoop.EndScene();
    }

    /// <summary>
    /// Wraps the pool entry so each Add in Build stays on one line.
    /// </summary>
    static PoolManager.Pool Pool(string name, GameObject prefab, int size, bool respawn, float delay) {
        return new PoolManager.Pool { name = name, prefab = prefab, size = size, respawn = respawn, respawnDelay = delay };
    }

    /// <summary>
    /// The bounds run from -50 to 50 on both axes, a span of 100 that matches mapRange.
    /// </summary>
    static void SetArenaValues(GameManager gm) {
        gm.min_x_position = -50; gm.max_x_position = 50; gm.min_y_position = -50; gm.max_y_position = 50;
        gm.mapRange = 100;
        gm.cameraChangeTargetCooldown = 4;
        gm.minHeadSize = 1; gm.maxHeadSize = 2;
        gm.minHammerSize = 1; gm.maxHammerSize = 3;
        gm.minHumanMovementSpeed = 5; gm.maxHumanMovementSpeed = 8;
        gm.rotationSpeedRatio = 10;
        gm.sprintStayTime = 2;
        gm.killCountToReachMax = 10;
        gm.initialComboTimer = 3;
        gm.pushEffectConstant = 6;
        gm.sprintHammerSizeConstant = 1.3f;
        gm.sprintHeadSizeConstant = 1.2f;
        gm.sprintCooldown = 5;
        gm.closeToastText = "Press back again to exit";
        gm.backButtonCooldown = 2;
        // Every list gets the same six hues in the same order, shifted by a different amount, so
        // index i names one hue across all four lists; red (0.9, 0.3, 0.3) becomes (0.6, 0, 0) for
        // the mouth and (1, 0.5, 0.5) for the sprint bar, its first channel clamped from 1.1.
        gm.humanColorList.AddRange(Colors(0f));
        gm.mouthColorList.AddRange(Colors(-0.3f));
        gm.sprintBarColorList.AddRange(Colors(0.2f));
        gm.sprintIconColorList.AddRange(Colors(0.1f));
    }

    /// <summary>The border's four solid walls, 5 units outside the arena's bounds, so bots turn back before them.</summary>
    static void Walls(Transform border, GameManager gm) {
        float x0 = gm.min_x_position - 15, x1 = gm.max_x_position + 15, y0 = gm.min_y_position - 15, y1 = gm.max_y_position + 15;
        foreach (var (name, center, size) in new[] {
            ("WallLeft", new Vector2(x0 + 5, 0), new Vector2(10, y1 - y0)), ("WallRight", new Vector2(x1 - 5, 0), new Vector2(10, y1 - y0)),
            ("WallBottom", new Vector2(0, y0 + 5), new Vector2(x1 - x0, 10)), ("WallTop", new Vector2(0, y1 - 5), new Vector2(x1 - x0, 10)) }) {
            // Offsets are local to the border, so moving or scaling the border sprite carries its
            // walls along.
            var wall = Node(name, border).AddComponent<BoxCollider2D>();
            wall.offset = center;
            wall.size = size;
        }
    }

    /// <summary>
    /// Shifts all three channels of six base colours by the same amount and clamps each to 0..1;
    /// the three-argument Color constructor leaves alpha at 1.
    /// </summary>
    static Color[] Colors(float shift) {
        float[][] rgb = { new[] { 0.9f, 0.3f, 0.3f }, new[] { 0.3f, 0.7f, 0.9f }, new[] { 0.4f, 0.8f, 0.3f }, new[] { 0.9f, 0.8f, 0.2f }, new[] { 0.7f, 0.4f, 0.9f }, new[] { 0.9f, 0.5f, 0.2f } };
        return Array.ConvertAll(rgb, c => new Color(Mathf.Clamp01(c[0] + shift), Mathf.Clamp01(c[1] + shift), Mathf.Clamp01(c[2] + shift)));
    }

    /// <summary>
    /// Each call creates fresh assets; the character asset holds five slot names, twenty skins and
    /// six animations whose lengths are in seconds.
    /// </summary>
    static void MakeSkeletonData() {
        characterData = new SkeletonDataAsset();
        characterData.slotNames.AddRange(new[] { "body", "attack_mouth_f0", "idle_skill_effect/idle_skill_f0", "attack_skill_effect/attack_skill_f0", "attack_skill_effect/attack_skill_f1" });
        foreach (var s in skinNames) { characterData.skinNames.Add(s); characterData.skinNames.Add(s + "Hammer"); }
        foreach (var (name, length) in new[] { ("idle", 1f), ("run", 0.6f), ("attack", 0.6f), ("attack_withSkill", 0.6f), ("idle_withSkill", 1f), ("skill_start", 0.4f) })
            characterData.animations.Add(new Spine.Animation(name, length));
        effectData = new SkeletonDataAsset();
        effectData.animations.Add(new Spine.Animation("animation", 0.5f));
        warningData = new SkeletonDataAsset();
        warningData.animations.Add(new Spine.Animation("yellow_sign", 0.5f));
        warningData.animations.Add(new Spine.Animation("red_sign", 0.5f));
    }

    // ---- world objects ----

    static Human BuildHuman(string name, Transform parent, bool isPlayer) {
        // Builds both the player and the pooled bot prefab; isPlayer decides between
        // PlayerController and Brain and whether a DeadText mesh is added.
        var root = Node(name, parent);
        var human = root.AddComponent<Human>();
        root.AddComponent<Rigidbody2D>();
        // A bot decides a new movement every 1.5 seconds, going by the field name.
        if (isPlayer) root.AddComponent<PlayerController>(); else root.AddComponent<Brain>().movementDecisionRate = 1.5f;

        human.body = Node("Body", root.transform).transform;
        // HeadScale sits between Body and the head skeleton, so scaling it resizes only the head,
        // not the hammer that hangs from Body.
        human.headScaleParent = Node("HeadScale", human.body).transform;
        human.headAnimation = Skeleton("Head", human.headScaleParent, characterData);
        // Head and hammer share the character data, where each skin has a matching "Hammer"
        // variant.
        human.hammerAnimation = Skeleton("Hammer", human.body, characterData);
        human.hammerAnimation.gameObject.AddComponent<Animator>();
        human.hammerTransform = human.hammerAnimation.transform;
        human.hammerTransform.localPosition = new Vector3(0.6f, -0.8f, 0);
        human.hammerEffectTransform = Node("HammerEffect", human.body).transform;
        human.hammerEffectTransform.localPosition = new Vector3(0.6f, -0.8f, 0);
        var hammerParent = Node("HammerParent", human.body).transform;
        // The hammer's collider and hit-box sprite both hang from this parent, 1.6 units below the
        // body.
        hammerParent.localPosition = new Vector3(0, -1.6f, 0);
        var hammerCollider = Node("HammerCollider", hammerParent);
        hammerCollider.AddComponent<Hammer>();
        var capsule = hammerCollider.AddComponent<CapsuleCollider2D>();
        capsule.isTrigger = true;
        // Equal width and height make the capsule a 2.2-unit circle; being a trigger, it reports
        // overlaps without pushing.
        capsule.size = new Vector2(2.2f, 2.2f);
        human.hammerCollider = hammerCollider;
        human.hammerHitBox = Node("HammerHitBox", hammerParent).AddComponent<SpriteRenderer>();

        var bodyCollider = Node("BodyCollider", root.transform);
        // The Human tag is on the BodyCollider child, not on the root, so a collision reports that
        // child object.
        bodyCollider.tag = "Human";
        human.bodyCollider = bodyCollider.AddComponent<BoxCollider2D>();
        human.bodyCollider.size = new Vector2(1.6f, 1.6f);
        human.hitEffectAnimation = Skeleton("HitEffect", root.transform, effectData);
        human.firstRankCursor = Node("FirstRankCursor", root.transform);
        human.firstRankCursor.AddComponent<SpriteRenderer>();
        // The rank cursor sits at the same height as the name text below.
        human.firstRankCursor.transform.localPosition = new Vector3(0, 2.2f, 0);
        human.playerName = Mesh("Name", root.transform, new Vector3(0, 2.2f, 0));
        human.bonusScoreText = Mesh("BonusScore", root.transform, new Vector3(0, 1f, 0));
        human.dieEffect = Node("DieEffect", root.transform);
        human.stunAnimObject = Node("Stun", root.transform);
        human.nameColor = Color.white;
        // Only the player gets a DeadText mesh; bots never have one.
        if (isPlayer) root.GetComponent<PlayerController>().deadText = Mesh("DeadText", root.transform, new Vector3(0, 3f, 0));
        return human;
    }

    static GameObject BuildPiece(Transform parent) {
        var piece = Node("Piece", parent);
        piece.AddComponent<Piece>();
        piece.AddComponent<SpriteRenderer>();
        // A drag of 3 makes any velocity given to a piece die away over time.
        piece.AddComponent<Rigidbody2D>().drag = 3f;
        var box = piece.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(0.8f, 0.8f);
        return piece;
    }

    static GameObject BuildDiglet(Transform parent) {
        var root = Node("Diglet", parent);
        // The Diglet tag is on the root here, while a mole carries its tag on its head node only.
        root.tag = "Diglet";
        var diglet = root.AddComponent<Diglet>();
        // A kinematic body is moved only by code, not by physics forces, yet its trigger still
        // reports overlaps.
        root.AddComponent<Rigidbody2D>().isKinematic = true;
        var box = root.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(1.5f, 1.5f);
        var animator = root.AddComponent<Animator>();
        // Both clips last 0.3 seconds.
        animator.AddState("In", 0.3f);
        animator.AddState("Out", 0.3f);
        animator.AddTransition(null, "Out", "Out");
        diglet.head = Node("Head", root.transform);
        diglet.head.AddComponent<SpriteRenderer>();
        diglet.hitEffectAnimation = Skeleton("HitEffect", root.transform, effectData);
        diglet.digletColor = new Color(0.8f, 0.6f, 0.4f);
        return root;
    }

    static GameObject BuildMole(Transform parent) {
        var root = Node("Mole", parent);
        var mole = root.AddComponent<Mole>();
        root.AddComponent<Rigidbody2D>().isKinematic = true;
        var box = root.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        // The root trigger is 3 units square, larger than the 2-unit head trigger below, so a mole
        // reports two different overlap areas.
        box.size = new Vector2(3f, 3f);
        // The clip-end events of InAnim and OutAnim call MoleAnimatorOutAnim_Complete with their names.
        var animator = root.AddComponent<Animator>();
        // Both clip ends call the same handler by name; renaming it means changing both strings
        // and the handler together.
        animator.AddState("InAnim", 0.5f, false, "MoleAnimatorOutAnim_Complete", "InAnim");
        animator.AddState("OutAnim", 0.5f, false, "MoleAnimatorOutAnim_Complete", "OutAnim");
        animator.AddTransition(null, "OutAnim", "Out");
        mole.body = Node("Body", root.transform).transform;
        mole.head = Node("Head", root.transform);
        mole.head.tag = "Mole";
        mole.head.AddComponent<SpriteRenderer>();
        var headBox = mole.head.AddComponent<BoxCollider2D>();
        headBox.isTrigger = true;
        headBox.size = new Vector2(2f, 2f);
        // The warning uses its own data, which holds only the yellow_sign and red_sign animations.
        mole.warning = Skeleton("Warning", root.transform, warningData).gameObject;
        // The hole has its own Animator on a child node, separate from the mole's root Animator.
        var hole = Node("Hole", root.transform).AddComponent<Animator>();
        hole.AddState("Open", 0.4f);
        hole.AddState("Close", 0.4f);
        hole.AddTransition(null, "Open", "Open");
        hole.AddTransition(null, "Close", "Close");
        mole.holeAnimator = hole;
        mole.hitText = Mesh("HitText", root.transform, new Vector3(0, 2.5f, 0));
        // The hit text starts hidden.
        mole.hitText.gameObject.SetActive(false);
        mole.sandParticle = Node("Sand", root.transform).AddComponent<ParticleSystem>();
        mole.moleParticle = Node("MoleTrail", root.transform).AddComponent<ParticleSystem>();
        mole.moleShadowParticle = Node("Shadow", root.transform).AddComponent<ParticleSystem>();
        mole.flyingDirtStoppedParticle = Node("FlyingDirt", root.transform).AddComponent<ParticleSystem>();
        mole.movementSpeed = 3f;
        mole.rotateSpeed = 2f;
        return root;
    }

    // ---- canvas ----

    static void BuildCanvas(GameManager gm, UIManager ui, PlayerController controller) {
        // 1920 by 1080 is the size the anchored positions below are measured against; the
        // screenshot button's x of 960, for example, is half that width.
        var canvas = UINode("Canvas", null).GetComponent<RectTransform>();
        canvas.sizeDelta = new Vector2(1920, 1080);
        gm.canvas = canvas;

        // First launch
        var first = MakePanel<Panel>("FirstPanel", canvas, Panel.Type.First, false, ui);
        // MakePanel has already made this panel inactive and added it to ui.panels, in the order
        // the panels are created.
        Label("Title", first.transform, "Arena");
        // Each of the two name fields, here and on the results panel, calls SavePlayerName when
        // editing ends.
        gm.mainSceneInputField = Field("NameField", first.transform, gm);
        // The first panel discards the play button MenuButtons returns; only the results panel
        // keeps it.
        MenuButtons(first.transform, gm);

        // Results
        var dead = MakePanel<DeadPanel>("DeadPanel", canvas, Panel.Type.Dead, false, ui);
        ui.deadPanel = dead;
        dead.deadPanelTitle = Label("Title", dead.transform, "Results").gameObject;
        gm.deadSceneInputField = Field("NameField", dead.transform, gm);
        dead.defaultPlayButton = MenuButtons(dead.transform, gm);
        // Named finds the SkinsButton that MenuButtons made just above, so it must come after that
        // call; if the button is missing, Find returns null and Node leaves the new label at the
        // scene root without an error.
        dead.skinsButtonNewIcon = Label("NewIcon", Named("SkinsButton", dead.transform), "New").gameObject;
        dead.skinButtonAnimation = Graphic("SkinPreview", Named("SkinsButton", dead.transform));
        // The results panel passes true to RateGame, while the rate popup's Yes button passes
        // false.
        dead.rateButton = Btn("RateButton", dead.transform, () => gm.RateGame(true)).gameObject;
        dead.shareGameButton = Btn("ShareGameButton", dead.transform, gm.ShareGame).gameObject;
        dead.shareGameButton.SetActive(false);
        dead.facebookLikeButton = Btn("FacebookButton", dead.transform, () => gm.LikeFacebook(1)).gameObject;
        dead.twitterLikeButton = Btn("TwitterButton", dead.transform, () => gm.FollowTwitter(1)).gameObject;
        dead.youtubeButton = Btn("YoutubeButton", dead.transform, () => gm.SubscribeToYoutube(1)).gameObject;
        dead.instagramButton = Btn("InstagramButton", dead.transform, () => gm.FollowInstagram(1)).gameObject;
        // Runs only after all four social buttons are assigned.
        dead.SwitchToFacebookButton();
        dead.socialLeaderboardButton = Btn("LeaderboardButton", dead.transform, gm.GetLeaderboard).gameObject;
        // The panel and the GameManager hold the same leaderboard button object.
        gm.socialLeaderboardButton = dead.socialLeaderboardButton;
        dead.settingsButton = UINode("SettingsButton", dead.transform);
        dead.crossPromotionPanel = UINode("CrossPromotion", dead.transform);
        dead.matchResults = UINode("MatchResults", dead.transform);
        dead.matchResultsWeb = UINode("MatchResultsWeb", dead.transform);
        dead.matchResultsWeb.SetActive(false);
        // Two sets of eight labels with the same names, one under each results node; the web set
        // starts hidden with its parent.
        var r = dead.matchResults.transform;
        dead.lastKillText = Label("LastKills", r); dead.lastPlayerScoreText = Label("LastScore", r);
        dead.lastSurviveTimeText = Label("LastTime", r); dead.lastMaxComboText = Label("LastCombo", r);
        dead.bestKillText = Label("BestKills", r); dead.bestPlayerScoreText = Label("BestScore", r);
        dead.bestSurviveTimeText = Label("BestTime", r); dead.bestMaxComboText = Label("BestCombo", r);
        r = dead.matchResultsWeb.transform;
        dead.lastKillTextWeb = Label("LastKills", r); dead.lastPlayerScoreTextWeb = Label("LastScore", r);
        dead.lastSurviveTimeTextWeb = Label("LastTime", r); dead.lastMaxComboTextWeb = Label("LastCombo", r);
        dead.bestKillTextWeb = Label("BestKills", r); dead.bestPlayerScoreTextWeb = Label("BestScore", r);
        dead.bestSurviveTimeTextWeb = Label("BestTime", r); dead.bestMaxComboTextWeb = Label("BestCombo", r);

        // Match HUD
        var game = MakePanel<GamePanel>("GamePanel", canvas, Panel.Type.Game, false, ui);
        ui.gamePanel = game;
        game.canvas = canvas;
        game.joystick = UINode("Joystick", game.transform).AddComponent<SimpleJoystick>();
        // The lambda reads gm.player when clicked, not when built, so it follows whichever human
        // gm.player names at that time.
        game.attackButton = Btn("AttackButton", game.transform, () => { gm.player.Attack(false); game.ExpandAttackButtonForTutorial(); });
        game.attackButtonRectTransform = game.attackButton.GetComponent<RectTransform>();
        game.attackButtonRectTransform.sizeDelta = new Vector2(200, 200);
        var skill = Btn("SkillButton", game.transform, () => { gm.player.Sprint(); game.ExpandSkillButtonForTutorial(); });
        game.skillButtonObject = skill.gameObject;
        game.skillButtonRectTransform = skill.GetComponent<RectTransform>();
        // The skill button is 160 square, smaller than the 200-square attack button.
        game.skillButtonRectTransform.sizeDelta = new Vector2(160, 160);
        // The GameManager and the panel share the skill button's RectTransform.
        gm.skillButton = game.skillButtonRectTransform;
        // Both sprint images are children of the skill button but are held by the player
        // controller.
        controller.sprintCooldownImage = Img("SprintCooldown", skill.transform);
        controller.sprintIconImage = Img("SprintIcon", skill.transform);
        // The screenshot type enum value is cast to int for TakeScreenshot.
        game.takeScreenshotButtonComponent = Btn("TakeScreenshotButton", game.transform, () => gm.TakeScreenshot((int)CaptureScreenshot.ScreenshotType.IN_GAME));
        game.takeScreenshotButton = game.takeScreenshotButtonComponent.GetComponent<RectTransform>();
        game.takeScreenshotButton.anchoredPosition = new Vector2(960, 300);
        game.screenshotTitleObject = Label("ScreenshotTitle", game.transform, "Smile!").gameObject;
        game.screenshotTitleObject.SetActive(false);
        game.screenshotFlashImage = Img("ScreenshotFlash", game.transform);
        game.screenshotFlashImage.gameObject.SetActive(false);
        game.tempScreenshotParent = UINode("ScreenshotPreview", game.transform).GetComponent<RectTransform>();
        game.screenshotTempImage = UINode("PreviewImage", game.tempScreenshotParent).AddComponent<RawImage>();
        // Hiding the preview parent also hides the RawImage inside it.
        game.tempScreenshotParent.gameObject.SetActive(false);
        var board = UINode("Leaderboard", game.transform).GetComponent<RectTransform>();
        board.anchoredPosition = new Vector2(-760, 400);
        // Makes Row1 to Row4, each with a highlight image and then a Score and a Name label, in
        // that child order.
        for (int i = 1; i <= 4; i++) {
            var row = UINode("Row" + i, board);
            UINode("Highlight", row.transform).AddComponent<Image>();
            Label("Score", row.transform);
            Label("Name", row.transform);
        }
        game.leaderBoard = board;
        gm.leaderBoard = board;
        game.playerBoard = UINode("PlayerBoard", game.transform).GetComponent<RectTransform>();
        // Same x as the leaderboard and 250 units lower.
        game.playerBoard.anchoredPosition = new Vector2(-760, 150);
        gm.playerboard = game.playerBoard;
        // The player board's counters start as the text "0".
        gm.playerboardKillText = Label("Kills", game.playerBoard, "0");
        gm.playerboardTimeText = Label("Time", game.playerBoard, "0");
        gm.playerboardComboText = Label("Combo", game.playerBoard, "0");
        game.comboIndicatorText = Label("ComboText", game.transform);
        game.gameOverIndicatorText = Label("GameOverText", game.transform, "Game Over");
        gm.skillText = Label("SkillText", game.transform, "Sprint!");
        gm.skillText.gameObject.SetActive(false);
        game.comboAnimStartTime = 0.3f;
        game.tutorialWebSpaceImage = Img("WebSpaceHint", game.transform);
        game.tutorialWebWKeyImage = Img("WebWKeyHint", game.transform);
        game.tutorialWebMouseImage = Img("WebMouseHint", game.transform);
        // Each hint has a default sprite and a pressed sprite; the mouse hint has one sprite for
        // each button.
        game.tutorialWebSpaceDefault = new Sprite("SpaceKey"); game.tutorialWebSpacePressed = new Sprite("SpaceKeyPressed");
        game.tutorialWebWKeyDefault = new Sprite("WKey"); game.tutorialWebWKeyPressed = new Sprite("WKeyPressed");
        game.tutorialWebMouseDefault = new Sprite("Mouse"); game.tutorialWebMouseLeftClick = new Sprite("MouseLeft");
        game.tutorialWebMouseRightClick = new Sprite("MouseRight");

        // Tutorial
        var tutorial = MakePanel<TutorialPanel>("TutorialPanel", canvas, Panel.Type.Tutorial, false, ui);
        ui.tutorialPanel = tutorial;
        tutorial.tutorialPlayer = UINode("Video", tutorial.transform).AddComponent<VideoPlayer>();
        // The video player starts hidden.
        tutorial.tutorialPlayer.gameObject.SetActive(false);
        tutorial.tutorialText = Label("TutorialText", tutorial.transform);
        tutorial.attackString = "Tap the hammer to smack whoever stands in front of you";
        tutorial.sprintString = "Tap sprint to grow and run faster for a while";
        Btn("CloseButton", tutorial.transform, gm.CloseTutorial);

        // Revive popup
        var revive = MakePanel<Panel>("RevivePanel", canvas, Panel.Type.Revive, true, ui);
        // The revive, rate, screenshot and skin-unlock popups are the only panels built with
        // isAlwaysPopup set to true.
        Label("Question", revive.transform, "Revive and keep your score?");
        gm.reviveScoreText = Label("Score", revive.transform);
        gm.reviveKillText = Label("Kills", revive.transform);
        gm.reviveComboText = Label("Combo", revive.transform);
        // The heart fill image is a child of the heart node.
        gm.reviveHeartParent = UINode("Heart", revive.transform).transform;
        gm.reviveHeartImage = Img("HeartFill", gm.reviveHeartParent);
        // Yes asks for the incentivized ad; No closes the popup.
        Btn("YesButton", revive.transform, gm.ShowIncentivizedAd);
        Btn("NoButton", revive.transform, gm.CloseGetPreviousLevelPopup);

        // Rate popup
        var rate = MakePanel<Panel>("RatePanel", canvas, Panel.Type.Rate, true, ui);
        Label("Question", rate.transform, "Enjoying the game? Rate it!");
        Btn("YesButton", rate.transform, () => gm.RateGame(false));
        Btn("NoButton", rate.transform, gm.CloseRatePopup);

        // Screenshot popup
        var shot = MakePanel<ScreenshotPanel>("ScreenshotPanel", canvas, Panel.Type.Screenshot, true, ui);
        shot.screenshotRawImage = UINode("Screenshot", shot.transform).AddComponent<RawImage>();
        // The screenshot panel and the GameManager share one RawImage.
        gm.screenshotImage = shot.screenshotRawImage;
        Btn("FacebookButton", shot.transform, gm.ShareScreenShotFacebook);
        Btn("TwitterButton", shot.transform, gm.ShareScreenShotTwitter);
        Btn("InstagramButton", shot.transform, gm.ShareScreenShotInstagram);
        Btn("CloseButton", shot.transform, gm.CloseScreenShotScreen);

        // Skins shop
        var skins = MakePanel<SkinsPanel>("SkinsPanel", canvas, Panel.Type.Skins, false, ui);
        ui.skinsPanel = skins;
        skins.canvas = canvas;
        // The next and previous arrows are bare nodes with no Button and start hidden.
        skins.skinsNextButton = UINode("NextButton", skins.transform);
        skins.skinsPrevButton = UINode("PrevButton", skins.transform);
        skins.skinsNextButton.SetActive(false);
        skins.skinsPrevButton.SetActive(false);
        skins.skinsExitButton = Btn("CloseButton", skins.transform, gm.CloseSkinsScene).gameObject;
        skins.skinsSlider = UINode("Slider", skins.transform).GetComponent<RectTransform>();
        // The GameManager's skinsParent is the slider, so the skin cards built next are its
        // children.
        gm.skinsParent = skins.skinsSlider;
        BuildSkinCards(gm, skins.skinsSlider);

        // Unlocked skin popup
        var unlock = MakePanel<SkinUnlockPanel>("SkinUnlockPanel", canvas, Panel.Type.SkinUnlock, true, ui);
        ui.skinUnlockPanel = unlock;
        Label("Title", unlock.transform, "New skin unlocked!");
        unlock.unlockedSkinBackgroundImage = Img("Background", unlock.transform);
        unlock.unlockedSkinNameText = Label("SkinName", unlock.transform);
        unlock.unlockedSkinAnimation = Graphic("Body", unlock.transform);
        unlock.unlockedHammerAnimation = Graphic("Hammer", unlock.transform);
        Btn("FacebookButton", unlock.transform, gm.ShareSkinOnFacebook);
        unlock.twitterButton = Btn("TwitterButton", unlock.transform, gm.ShareSkinOnTwitter).gameObject;
        unlock.instagramButton = Btn("InstagramButton", unlock.transform, gm.ShareSkinOnInstagram).gameObject;
        Btn("CloseButton", unlock.transform, gm.CloseSkinUnlockedScreen);

        // The lock panel has only its hidden filter, but it is still registered in ui.panels like
        // the others.
        MakePanel<Panel>("LockPanel", canvas, Panel.Type.LockUI, false, ui);

        // The pose that the unlocked-skin screenshot is taken of, shown with the SkinUnlock popup.
        var shotRig = UINode("UnlockShotRig", unlock.transform);
        // The rig is a child of the unlock popup, so activating the popup shows it too.
        gm.unlockedSkinScreenshotSkin = Graphic("Body", shotRig.transform);
        gm.unlockedSkinScreenshotHammer = Graphic("Hammer", shotRig.transform);
        gm.unlockedSkinScreenshotBackground = Img("Background", shotRig.transform);
        gm.unlockedSkinScreenshotSkinName = Label("UnlockShotName", shotRig.transform);

        // Frame-rate readouts
        var fps = UINode("FPSCounter", canvas);
        Label("FpsText", fps.transform);
        var counter = fps.AddComponent<FPSCounter>();
        // The method group binds to this counter instance, so the button resets only this counter.
        Btn("ResetButton", fps.transform, counter.ResetCounter);
        // MobileUtils is a root node outside the canvas, created last.
        Node("MobileUtils", null).AddComponent<MobileUtilsScript>();
    }

    /// <summary>
    /// Adds four buttons to a panel and returns the play button's object; the play lambda captures
    /// the panel, so it passes "FirstPanel" or "DeadPanel".
    /// </summary>
    static GameObject MenuButtons(Transform panel, GameManager gm) {
        var play = Btn("PlayButton", panel, () => gm.ClickedPlayButton(panel.name)).gameObject;
        Btn("RandomSkinButton", panel, gm.PlayWithRandomSkin);
        Btn("SkinsButton", panel, gm.GetSkinsScene);
        Btn("TutorialButton", panel, () => gm.GetTutorialScene(false));
        return play;
    }

    /// <summary>
    /// Each card sets at most one unlock goal; every other field keeps its default of 0 or false,
    /// and the default skin's colour stays (0, 0, 0, 0), alpha included.
    /// </summary>
    struct Card {
        public string name, header, goal;
        public int kills, oneGameKills, score, time, combo;
        public bool facebook, twitter, youtube, instagram;
        public Color color;
    }

    static void BuildSkinCards(GameManager gm, Transform slider) {
        // The cards follow the order of skinNames, and each name must match a skin in the
        // character data.
        var cards = new[] {
            new Card { name = "defaultSkin", header = "Classic", goal = "Pick your colour" },
            new Card { name = "laundryMan", header = "Laundry Man", kills = 20, goal = "Kill 20 in total", color = new Color(0.3f, 0.6f, 0.9f) },
            new Card { name = "illusionist", header = "Illusionist", oneGameKills = 5, goal = "Kill 5 in one game", color = new Color(0.5f, 0.2f, 0.7f) },
            new Card { name = "cook", header = "Cook", score = 1500, goal = "Score 1500", color = new Color(0.95f, 0.95f, 0.9f) },
            new Card { name = "metalHead", header = "Metal Head", time = 120, goal = "Survive over 120 s", color = new Color(0.2f, 0.2f, 0.2f) },
            new Card { name = "viking", header = "Viking", combo = 2, goal = "Combo over x2", color = new Color(0.8f, 0.5f, 0.2f) },
            new Card { name = "pirate", header = "Pirate", facebook = true, goal = "Like us", color = new Color(0.6f, 0.1f, 0.1f) },
            new Card { name = "cowboy", header = "Cowboy", twitter = true, goal = "Follow us", color = new Color(0.7f, 0.5f, 0.3f) },
            new Card { name = "knight", header = "Knight", youtube = true, goal = "Subscribe", color = new Color(0.7f, 0.7f, 0.75f) },
            new Card { name = "wizard", header = "Wizard", instagram = true, goal = "Follow us", color = new Color(0.2f, 0.3f, 0.8f) },
        };
        foreach (var c in cards) {
            var card = UINode(c.name, slider);
            var sc = card.AddComponent<SkinController>();
            sc.bodySkinName = c.name;
            sc.hammerSkinName = c.name + "Hammer";
            sc.header = c.header;
            // Only the default skin starts unlocked; every other card starts locked.
            sc.isDefaultSkin = c.name == "defaultSkin";
            sc.isLocked = !sc.isDefaultSkin;
            sc.killProgressCount = c.kills; sc.oneGameKillCount = c.oneGameKills; sc.scoreCount = c.score;
            sc.surviveTime = c.time; sc.maxComboCount = c.combo;
            sc.isLikeFacebookSkin = c.facebook; sc.isFollowTwitterSkin = c.twitter;
            sc.isYoutubeSkin = c.youtube; sc.isInstagramSkin = c.instagram;
            // Every card gets the same mouth colour.
            sc.skinColor = c.color; sc.hammerColor = c.color; sc.mouthColor = new Color(0.9f, 0.3f, 0.4f);
            sc.skillBarColor = c.color; sc.skillIconColor = Color.white;
            sc.background = Img("Background", card.transform);
            // Replaces the sprite that Img named "Background" with one named after the card, such
            // as "laundryManBackground".
            sc.background.sprite = new Sprite(c.name + "Background");
            sc.nameText = Label("Name", card.transform, c.header);
            Label("Goal", card.transform, c.goal);
            sc.bodyAnimation = Graphic("Body", card.transform);
            sc.body = sc.bodyAnimation.gameObject;
            sc.hammer = Graphic("Hammer", card.transform).gameObject;
            // The locked panel is the "Locked" label's own object, so the progress panel and
            // unlock buttons below become children of a text node.
            sc.lockedPanel = Label("Locked", card.transform, "Locked").gameObject;
            sc.lockedPanelWeb = UINode("LockedWeb", card.transform);
            sc.lockedPanelWeb.SetActive(false);
            // Bound to this card's controller, so each equip button acts on its own card.
            sc.equipButton = Btn("EquipButton", card.transform, sc.equipSkin).gameObject;
            sc.equippedArea = UINode("EquippedArea", card.transform);
            sc.equippedTextImage = Label("Equipped", card.transform, "Equipped").gameObject;
            // The progress and the unlock buttons sit inside the locked panel, which hides them all.
            var locked = sc.lockedPanel.transform;
            sc.progressPanel = UINode("Progress", locked);
            sc.progressText = Label("ProgressText", sc.progressPanel.transform);
            // All five unlock buttons call the same doSkinAction and all start hidden.
            sc.facebookButton = Btn("FacebookButton", locked, sc.doSkinAction).gameObject;
            sc.twitterButton = Btn("TwitterButton", locked, sc.doSkinAction).gameObject;
            sc.youtubeButton = Btn("YoutubeButton", locked, sc.doSkinAction).gameObject;
            sc.instagramButton = Btn("InstagramButton", locked, sc.doSkinAction).gameObject;
            sc.adWatchButton = Btn("AdButton", locked, sc.doSkinAction).gameObject;
            foreach (var b in new[] { sc.facebookButton, sc.twitterButton, sc.youtubeButton, sc.instagramButton, sc.adWatchButton }) b.SetActive(false);
            sc.chooseColorPanel = UINode("ColorPanel", card.transform);
            sc.chooseColorPanel.SetActive(false);
            // Only the default card gets a ColorSelector with next and previous colour buttons;
            // its panel starts hidden like the others.
            if (sc.isDefaultSkin) {
                var selector = sc.chooseColorPanel.AddComponent<ColorSelector>();
                selector.bodyColor = Img("Color", sc.chooseColorPanel.transform);
                selector.skinAnimation = sc.bodyAnimation;
                // The hammer's SkeletonGraphic is taken back from the object stored just above.
                selector.hammerAnimation = sc.hammer.GetComponent<SkeletonGraphic>();
                Btn("NextColorButton", sc.chooseColorPanel.transform, selector.GetNextColor);
                Btn("PrevColorButton", sc.chooseColorPanel.transform, selector.GetPrevColor);
            }
        }
    }

    // ---- small builders ----

    static GameObject Node(string name, Transform parent, params Type[] components) {
        var go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Passing RectTransform makes the node a UI element, since it takes the place of the plain
    /// Transform.
    /// </summary>
    static GameObject UINode(string name, Transform parent) => Node(name, parent, typeof(RectTransform));

    /// <summary>
    /// Transform.Find searches the parent's children by name and returns null when none matches.
    /// </summary>
    static Transform Named(string name, Transform parent) => parent.Find(name);

    /// <summary>
    /// The filter and the panel are made inactive before the panel is added to ui.panels, so every
    /// registered panel starts hidden.
    /// </summary>
    static T MakePanel<T>(string name, Transform canvas, Panel.Type type, bool popup, UIManager ui) where T : Panel {
        var go = UINode(name, canvas);
        var panel = go.AddComponent<T>();
        panel.panelType = type;
        panel.isAlwaysPopup = popup;
        panel.filterImage = UINode("Filter", go.transform);
        panel.filterImage.SetActive(false);
        go.SetActive(false);
        ui.panels.Add(panel);
        return panel;
    }

    /// <summary>
    /// Every label shares the font and size 30; the text defaults to empty.
    /// </summary>
    static Text Label(string name, Transform parent, string text = "") {
        var label = UINode(name, parent).AddComponent<Text>();
        label.text = text;
        label.font = font;
        label.fontSize = 30;
        return label;
    }

    static Image Img(string name, Transform parent) {
        var image = UINode(name, parent).AddComponent<Image>();
        // The sprite takes the node's name, so each image has its own sprite.
        image.sprite = new Sprite(name);
        return image;
    }

    static Button Btn(string name, Transform parent, UnityAction action) {
        var button = UINode(name, parent).AddComponent<Button>();
        // The returned button already has its one click listener, so callers need not touch
        // onClick.
        button.onClick.AddListener(action);
        return button;
    }

    static InputField Field(string name, Transform parent, GameManager gm) {
        var field = UINode(name, parent).AddComponent<InputField>();
        // The entered string is ignored; the listener only calls SavePlayerName.
        field.onEndEdit.AddListener(_ => gm.SavePlayerName());
        return field;
    }

    static SkeletonAnimation Skeleton(string name, Transform parent, SkeletonDataAsset data) {
        var go = Node(name, parent);
        // The MeshRenderer is added before the SkeletonAnimation, in the same order as on every
        // skeleton node built here.
        go.AddComponent<MeshRenderer>();
        var anim = go.AddComponent<SkeletonAnimation>();
        anim.skeletonDataAsset = data;
        return anim;
    }

    static SkeletonGraphic Graphic(string name, Transform parent) {
        var graphic = UINode(name, parent).AddComponent<SkeletonGraphic>();
        // Every UI skeleton uses the character data, whether it shows a body or a hammer.
        graphic.skeletonDataAsset = characterData;
        return graphic;
    }

    static TextMesh Mesh(string name, Transform parent, Vector3 localPosition) {
        var go = Node(name, parent);
        go.AddComponent<MeshRenderer>();
        // The text floats at a fixed offset from its parent, such as 2.2 units above a human for
        // its name.
        go.transform.localPosition = localPosition;
        var mesh = go.AddComponent<TextMesh>();
        mesh.font = font;
        mesh.fontSize = 30;
        return mesh;
    }

    /// <summary>Sets a private serialized field, as the inspector does.</summary>
    static void Set(object target, string field, object value) {
        // Public and non-public instance fields are both searched; a missing name makes GetField
        // return null, so SetValue throws a NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
