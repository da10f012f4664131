/*
 * Drives one fighter in a hammer arena, either the local player (when a PlayerController sits on
 * the same object) or a bot steered by a Brain component. OnEnable resets state each time the
 * object is enabled, picks a spawn point away from others, and applies a skin and colors to the
 * Spine skeletons. Update then copies movement from the controller or brain, keeps head and hammer
 * animations matched to movement, and ticks the sprint, immunity and combo timers. Attack, Sprint,
 * GainScore and PushEffect run timed coroutines and DOTween tweens that share the isAttacking,
 * isSprinting, canAttack and isPlayingPushEffect flags, while headSize and hammerSize drive visual
 * scale through UpdateBody and UpdateHammer. For bots, three polling coroutines started after a
 * random delay set the brain's state from the nearest player, mole and diglet.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Spine.Unity;
using DG.Tweening;

/// <summary>
/// Awake fetches Brain, PlayerController, Rigidbody2D and the hammer's Animator with GetComponent,
/// so these are expected on the same objects; pController being null is the test used everywhere to
/// tell a bot from the player.
/// </summary>
public class Human : MonoBehaviour {

    #region References

    // Body
    public PlayerController pController;
    /// <summary>
    /// Scaled uniformly to headSize by UpdateBody and reset to scale one by ResetValues.
    /// </summary>
    public Transform body;
    /// <summary>
    /// Tinted with humanColor whenever OnEnable applies a skin.
    /// </summary>
    public SpriteRenderer hammerHitBox;

    // Hammer
    CapsuleCollider2D hammerCapsuleCollider;
    /// <summary>
    /// Scaled by hammerSize / headSize and shifted left as the hammer grows, in UpdateHammer.
    /// </summary>
    public Transform hammerTransform;
    /// <summary>
    /// Parent of hammerCollider, taken in Awake; it gets the same scale and offset as the visual
    /// hammer so the hit area follows it.
    /// </summary>
    Transform hammerParentTransform;
    public Transform hammerEffectTransform;
    /// <summary>
    /// Kept inactive except for the short hit window opened by HammerColliderEnabler.
    /// </summary>
    public GameObject hammerCollider;
    public Transform headScaleParent;
    /// <summary>
    /// Set every 0.1 s for bots by GetNearestDiglet; the player never sets it here.
    /// </summary>
    public Transform nearestDiglet;
    /// <summary>
    /// Set every 0.1 s for bots by GetNearestMole.
    /// </summary>
    public Mole nearestMole;
    public Vector3 nearestPiece;

    // Sprites
    public SkeletonAnimation headAnimation;
    /// <summary>
    /// Plays "idle", "idle_withSkill", "attack", "attack_withSkill" and "skill_start"; its
    /// timeScale is raised during attacks and reset to 1 afterwards.
    /// </summary>
    public SkeletonAnimation hammerAnimation;
    /// <summary>
    /// Shown on death with its "animation" track and scaled together with the body.
    /// </summary>
    public SkeletonAnimation hitEffectAnimation;

    Transform hitEffectTransform;

    /// <summary>
    /// Made kinematic during a normal attack so the body cannot move, and unsimulated on death.
    /// </summary>
    Rigidbody2D rgbd;
    /// <summary>
    /// For bots, copied from the brain each Update; the player only copies velocity and
    /// lastDirection.
    /// </summary>
    public Vector2 direction;
    public Vector2 lastDirection;
    public Vector2 velocity;

    /// <summary>
    /// Bots treat this as their chase target; it is either the player or whatever AIManager returns
    /// as closest.
    /// </summary>
    public Human nearestHuman;
    /// <summary>
    /// Written by FindClosestHuman; spawning decides only on the shared dist value, not on this
    /// transform.
    /// </summary>
    Transform closestHumanToSpawn;
    Transform closestMoleToSpawn;

    /// <summary>
    /// Found on the parent of the player camera in Awake; stays null for bots.
    /// </summary>
    UnityStandardAssets._2D.Follow2DCamera follow2DCamera;
    /// <summary>
    /// Positioned to the left of the name text in OnEnable from the width of the name's first half.
    /// </summary>
    public GameObject firstRankCursor;
    public BoxCollider2D bodyCollider;
    #endregion

    #region Move Parameters

    /// <summary>
    /// Set from GameManager.rotationSpeedRatio in ResetValues.
    /// </summary>
    public float rotationSpeed;
    /// <summary>
    /// Set to 0.8 while SprintStopper's sprint is running and back to 1 when it ends.
    /// </summary>
    float speedFactor = 1f;
    /// <summary>
    /// Recomputed from hammerSize every Update unless sprinting, so the sprint boost from
    /// SprintStopper holds only for the sprint.
    /// </summary>
    public float movementSpeed;
    public float idleSpeed;

    #endregion

    #region Hammer Power Up Parameters
    /// <summary>
    /// Grows through GrowBody, stays between minHeadSize and the cap there, and is multiplied or
    /// divided by sprintHeadSizeConstant by the sprint tweens.
    /// </summary>
    public float headSize;
    /// <summary>
    /// Grows through GrowHammer on the same scheme as headSize; it also sets movementSpeed, so a
    /// bigger hammer means a slower human.
    /// </summary>
    public float hammerSize;
    /// <summary>
    /// Reset to 10 by ResetValues.
    /// </summary>
    public float boostPoint;

    #endregion
    #region Sprint Parameters
    /// <summary>
    /// Counts up from 0 after a sprint; reaching GameManager.sprintCooldown clamps it and allows
    /// the next sprint. ResetValues starts it full.
    /// </summary>
    public float sprintCooldown;
    #endregion

    #region Other Parameters

    /// <summary>
    /// Shared scratch written by FindClosestHuman and then FindClosestMole; when moles exist the
    /// mole distance overwrites the human one before OnEnable reads it.
    /// </summary>
    float dist;

    /// <summary>
    /// Seconds left for the current kill combo; when it runs out comboHitCount returns to 0.
    /// </summary>
    public float comboTimer;

    /// <summary>
    /// Counts up for the player only, stopping at GameManager.immunityCooldown; OnEnable zeroes it
    /// on spawn.
    /// </summary>
    public float immunityTimer;

    public TextMesh playerName;

    public GameObject dieEffect;
    public GameObject stunAnimObject;

    /// <summary>
    /// Raised by GainScore; DivideIntoPieces reads it to decide how many pieces to spawn.
    /// </summary>
    public int score;

    /// <summary>
    /// Random roll 0..76 in SetRandomSkin that picks the skin bucket.
    /// </summary>
    public int skinId;
    public int humanId;
    /// <summary>
    /// Incremented on every successful Sprint call.
    /// </summary>
    public int skillClickCount;

    #endregion

    #region States & Bools & Defaults

    /// <summary>
    /// True from Attack until AttackComplete; while set, Update leaves the head and hammer tracks
    /// to the attack animations.
    /// </summary>
    public bool isAttacking;
    public bool isDead;
    /// <summary>
    /// Set true by ResetValues; nothing in this class sets it false.
    /// </summary>
    public bool canTakeDamage;
    /// <summary>
    /// Cleared during an attack and during the sprint start animation, so Attack ignores calls
    /// then.
    /// </summary>
    public bool canAttack;
    /// <summary>
    /// When true, OnEnable skips reapplying the skin and colors.
    /// </summary>
    public bool isReviving;
    public bool isSprinting;
    public bool canUseSprint;
    /// <summary>
    /// True while PushEffect moves the body; it blocks attacks and makes Update show the stun
    /// object.
    /// </summary>
    public bool isPlayingPushEffect;
    /// <summary>
    /// True while a sprint grow or shrink tween runs, cleared by the hammer tween's OnComplete.
    /// </summary>
    public bool isGrowingHammerInSprint;

    float initialHammerCircleColliderRadius;

    /// <summary>
    /// Head animation time scale captured in Awake and restored after attacks and on reset.
    /// </summary>
    float initialHeadAnimTime;

    /// <summary>
    /// Number of spawn attempts made by the player's spawn search in OnEnable.
    /// </summary>
    int tryCount;
    /// <summary>
    /// Kills in the current combo; each kill resets comboTimer.
    /// </summary>
    int comboHitCount;
    /// <summary>
    /// Index into GameManager's human, mouth, sprint bar and sprint icon color lists; used only
    /// with the default skin.
    /// </summary>
    int colorId;

    bool canSpawn;

    #endregion

    #region Default Skin & Colors

    /// <summary>
    /// Body tint; also used for the hit box, hit effect and the pieces spawned by DivideIntoPieces.
    /// </summary>
    public Color humanColor;
    public Color hammerColor;
    /// <summary>
    /// Name text color restored on reset; FadeOutCourutine fades a copy of it.
    /// </summary>
    public Color nameColor;
    Color tempNameColor;
    Color mouthColor;

    #endregion

    #region Bonus ScoreText Parameters

    public TextMesh bonusScoreText;
    /// <summary>
    /// Kept so a new kill can stop the running popup before starting it again.
    /// </summary>
    Coroutine bonusScoreTextRoutine;
    Vector3 tempBonusTextPos;
    Color tempBonusTextColor;

    #endregion

    #region Skin Parameters

    /// <summary>
    /// One-shot switch: the next player enable uses a random skin and then clears it.
    /// </summary>
    public bool playWithRandomSkin;

    /// <summary>
    /// Looked up again on every enable as the first entry in skinsList with isDefaultSkin set.
    /// </summary>
    private SkinController defaultSkin;
    public SkinController equippedSkin;

    Renderer bodyAnimationRenderer;
    Renderer hammerAnimationRenderer;
    Renderer hitEffectRenderer;

    /// <summary>
    /// Spine slots looked up by name in Awake; the skeletons must contain these slot names.
    /// </summary>
    Spine.Slot mouthSlot;

    Spine.Slot bodySlot;

    Spine.Slot skillIdleEffect;
    Spine.Slot skillAttackEffect0;
    Spine.Slot skillAttackEffect1;

    /// <summary>
    /// Animator on the hammer object; its "Constant" bool is held true during attacks and it is
    /// disabled while a push plays.
    /// </summary>
    Animator hammerAnimator;

    #endregion    

    #region Temp Values

    Vector3 tempCursorPosition;
    Vector3 tempHeadScale;
    Vector3 tempHammerScale;

    #endregion

    #region Divide Parameters

    /// <summary>
    /// Piece count and work values for DivideIntoPieces.
    /// </summary>
    int numberOfPieces;
    GameObject[] pieceList;
    float baseDegree;
    float degree;
    Vector3 dragPositionVector;
    Vector3 tempPiecePosition;

    #endregion

    #region Push Effect Parameters

    /// <summary>
    /// Work values for PushEffect; the push target is stored in targetPosition.
    /// </summary>
    Vector3 pushEffectDirection;
    Vector3 targetPosition;
    Vector3 tempHumanPosition;
    Vector3 firstPosition;
    float pushDistance;

    #endregion

    // Human Brain
    private Brain brain;
    /// <summary>
    /// Kept equal to the GameObject name and name text by SetName.
    /// </summary>
    public string humanName;
    Vector2 newPosition;

    /// <summary>
    /// Local positions recorded in Awake; UpdateHammer always offsets from these, so repeated calls
    /// do not drift.
    /// </summary>
    Vector2 initialHammerLocalPosition;
    Vector2 initialHammerColliderLocalPosition;
    Vector2 initialHammerEffectLocalPosition;

    // Resetted Values !! Not Awake !! 

    bool isFirstEnablePassed;
    bool isFirstUpdate;

    /// <summary>
    /// Only caches components, slots and initial transforms; per-spawn state is set in OnEnable and
    /// ResetValues.
    /// </summary>
    void Awake() {
        score = 0;
        // Draws the name text above the other sprites.
        playerName.GetComponent<MeshRenderer>().sortingOrder = 10;
        brain = GetComponent<Brain>();
        pController = GetComponent<PlayerController>();
        rgbd = GetComponent<Rigidbody2D>();
        hammerAnimator = hammerAnimation.GetComponent<Animator>();

        if(pController != null) {
            // Follow2DCamera is expected on the parent of the player's game camera.
            follow2DCamera = pController.gameCamera.transform.parent.GetComponent<UnityStandardAssets._2D.Follow2DCamera>();
        }

        bodyAnimationRenderer = headAnimation.GetComponent<Renderer>();
        hammerAnimationRenderer = hammerAnimation.GetComponent<Renderer>();
        hitEffectRenderer = hitEffectAnimation.GetComponent<Renderer>();
        

        hitEffectTransform = hitEffectAnimation.transform;

        hammerParentTransform = hammerCollider.transform.parent;

        initialHammerLocalPosition = hammerTransform.localPosition;
        initialHammerEffectLocalPosition = hammerEffectTransform.localPosition;
        initialHammerColliderLocalPosition = hammerParentTransform.localPosition;

        // Stored so the head animation speed can be restored after attacks change it.
        initialHeadAnimTime = headAnimation.timeScale;

        mouthSlot = headAnimation.Skeleton.FindSlot("attack_mouth_f0");
        bodySlot = headAnimation.Skeleton.FindSlot("body");

        skillIdleEffect = hammerAnimation.Skeleton.FindSlot("idle_skill_effect/idle_skill_f0");
        skillAttackEffect0 = hammerAnimation.Skeleton.FindSlot("attack_skill_effect/attack_skill_f0");
        skillAttackEffect1 = hammerAnimation.Skeleton.FindSlot("attack_skill_effect/attack_skill_f1");

        // The player always gets humanId 0; bots roll a skin here so one is set before their first
        // real spawn.
        if(pController != null) {
            humanId = 0;
        }
        else {
            SetRandomSkin();
        }
    }

    public void OnEnable() {
        // A bot's first enable, right after Awake, does nothing; every later enable, and every
        // enable of the player, runs the full spawn setup.
        if(isFirstEnablePassed || pController != null) {
            ResetValues();

            // Found again on each enable; the skin comparisons below rely on this reference.
            defaultSkin = GameManager.Instance.skinsList.Find(x => x.isDefaultSkin == true);

            if(pController == null) {
                // Exit from humanName list
                if(Random.Range(0,100) < 5) {
                    // Random.Range(0,100) gives 0..99, so values below 5 make a 5% chance of a new
                    // name and skin; SetRandomName also removes the chosen name from the pool.
                    SetRandomName();
                    SetRandomSkin();
                }

                isFirstUpdate = true;

                // give starter score with %40 chance
                if(Random.Range(0,10) <= 3) {
                    // Random.Range(0,10) gives 0..9 and values up to 3 pass, a 40% chance. The
                    // starting size lies between minHammerSize*5 and
                    // minHammerSize*killCountToReachMax*2 and is fed to GainScore like a kill:
                    // with minHammerSize 1 and killCountToReachMax 10 that is 5..20, worth
                    // 375..1500 score plus growth.
                    GainScore(Random.Range(GameManager.Instance.minHammerSize * 5f,GameManager.Instance.minHammerSize * GameManager.Instance.killCountToReachMax * 2f),false,false);
                }

                // With the player active, the bot rerolls while it is within 15 units of the
                // player on both axes; a point 15 or more units away on either axis is accepted.
                // There is no cap on attempts.
                if(GameManager.Instance.player.gameObject.activeSelf) {
                    // Spawn points are kept 10 units inside each map border.
                    newPosition.x = Random.Range(GameManager.Instance.min_x_position + 10f , GameManager.Instance.max_x_position - 10f);
                    newPosition.y = Random.Range(GameManager.Instance.min_y_position + 10f, GameManager.Instance.max_y_position - 10f);

                    while(Mathf.Abs(GameManager.Instance.player.transform.position.x - newPosition.x) < 15f && Mathf.Abs(GameManager.Instance.player.transform.position.y - newPosition.y) < 15f){
                        newPosition.x = Random.Range(GameManager.Instance.min_x_position + 10f , GameManager.Instance.max_x_position - 10f);
                        newPosition.y = Random.Range(GameManager.Instance.min_y_position + 10f, GameManager.Instance.max_y_position - 10f);
                    }
                }
                else {
                    newPosition.x = Random.Range(GameManager.Instance.min_x_position + 10f , GameManager.Instance.max_x_position - 10f);
                    newPosition.y = Random.Range(GameManager.Instance.min_y_position + 10f, GameManager.Instance.max_y_position - 10f);
                }
                
                transform.position = newPosition;
            }

            else {
                // The player's color and skin come from the save state; a missing or default saved
                // skin name means the default skin.
                colorId = SaveManager.Instance.state.defaultSkinColorId;
                if(SaveManager.Instance.state.equippedSkinName == null || SaveManager.Instance.state.equippedSkinName == defaultSkin.bodySkinName) {
                    equippedSkin = defaultSkin;
                }
                else {
                    // List.Find returns null when no skin has the saved name.
                    equippedSkin = GameManager.Instance.skinsList.Find(x => x.bodySkinName == SaveManager.Instance.state.equippedSkinName);
                }

                if(playWithRandomSkin) {
                    SetRandomSkin();
                    playWithRandomSkin = false;
                }

                newPosition.x = Random.Range(GameManager.Instance.min_x_position + 10f , GameManager.Instance.max_x_position - 10f);
                newPosition.y = Random.Range(GameManager.Instance.min_y_position + 10f, GameManager.Instance.max_y_position - 10f);

                // Search with relaxing limits. The first 75 tries need dist of at least 14. From
                // try 76 a second check also accepts dist of 9 or more, and after 150 tries the
                // current point is taken. Because FindClosestMole runs second, dist is the nearest
                // mole's distance whenever moles exist.
                tryCount = 0;
                FindClosestHuman(newPosition);
                FindClosestMole(newPosition);

                canSpawn = false;

                while(!canSpawn){
                    tryCount++;

                    // Example: on try 80 a point with dist 11 fails here and is rerolled; if the
                    // new point has dist 11 too, the check below accepts it because 11 is not
                    // below 9.
                    if(dist < 14f) { // 14f
                        newPosition.x = Random.Range(GameManager.Instance.min_x_position + 10f , GameManager.Instance.max_x_position - 10f);
                        newPosition.y = Random.Range(GameManager.Instance.min_y_position + 10f, GameManager.Instance.max_y_position - 10f);

                        FindClosestHuman(newPosition);
                        FindClosestMole(newPosition);
                    }
                    else {
                        canSpawn = true;
                    }

                    if(tryCount > 75) {
                        if(dist < 9f) {
                            newPosition.x = Random.Range(GameManager.Instance.min_x_position + 10f , GameManager.Instance.max_x_position - 10f);
                            newPosition.y = Random.Range(GameManager.Instance.min_y_position + 10f, GameManager.Instance.max_y_position - 10f);

                            FindClosestHuman(newPosition);
                            FindClosestMole(newPosition);
                        }
                        else {
                            canSpawn = true;
                        }
                    }

                    if(tryCount > 150) {
                        canSpawn = true;
                    }
                }
                transform.position = newPosition;

                // Any other active human within 17 units of the chosen point is returned to the
                // pool, clearing room around the player.
                for(int i = 0; i < GameManager.Instance.humans.Count; i++) {

                    if(this != GameManager.Instance.humans[i] && GameManager.Instance.humans[i].gameObject.activeSelf && Vector2.Distance(newPosition,GameManager.Instance.humans[i].transform.position) < 17f) {
                        
                        PoolManager.Instance.Despawn(GameManager.Instance.humans[i].gameObject);
                    }
                }

                immunityTimer = 0f;
            }

            // A reviving human keeps its current look; otherwise skins are set on both skeletons
            // and tinted.
            if(!isReviving) {
                #region Default skin & Colors 

                headAnimation.Skeleton.SetSkin(equippedSkin.bodySkinName);
                hammerAnimation.Skeleton.SetSkin(equippedSkin.hammerSkinName);

                // Resets slot attachments and colors to the new skin's setup pose before the tints
                // below are applied.
                headAnimation.Skeleton.SetSlotsToSetupPose();
                hammerAnimation.Skeleton.SetSlotsToSetupPose();

                // The default skin is tinted from the colorId entries of four parallel lists, so
                // colorId must be a valid index in each of them.
                if(equippedSkin == defaultSkin) {
                    humanColor = GameManager.Instance.humanColorList[colorId];
                    mouthColor = GameManager.Instance.mouthColorList[colorId];

                    mouthSlot.SetColor(mouthColor);
                    bodySlot.SetColor(humanColor);

                    hammerColor = humanColor;
                    hammerAnimation.Skeleton.SetColor(hammerColor);

                    if(pController != null) { 
                        pController.sprintCooldownImage.color = GameManager.Instance.sprintBarColorList[colorId];
                        pController.sprintIconImage.color = GameManager.Instance.sprintIconColorList[colorId];
                    }
                }
                else {
                    humanColor = equippedSkin.skinColor; // skin color
                    mouthSlot.SetColor(equippedSkin.mouthColor);
                    bodySlot.SetColor(equippedSkin.skinColor);

                    // Only the "cowboy" and "pirate" hammers get the skin's hammer color; all
                    // other skins draw the hammer untinted with white.
                    if(equippedSkin.bodySkinName == "cowboy" || equippedSkin.bodySkinName == "pirate") {
                        hammerAnimation.Skeleton.SetColor(equippedSkin.hammerColor);
                    }
                    else {
                        hammerAnimation.Skeleton.SetColor(Color.white);
                    }

                    // The sprint skill effect slots always take the skin's hammer color.
                    skillIdleEffect.SetColor(equippedSkin.hammerColor);
                    skillAttackEffect0.SetColor(equippedSkin.hammerColor);
                    skillAttackEffect1.SetColor(equippedSkin.hammerColor);

                    if(pController != null) { 
                        pController.sprintCooldownImage.color = equippedSkin.skillBarColor;
                        pController.sprintIconImage.color = equippedSkin.skillIconColor;
                    }
                }

                hammerHitBox.color = humanColor;
                hitEffectAnimation.Skeleton.SetColor(humanColor);
                #endregion
            }

            // A random delay of 0 to 2 s spreads out the polling loops of humans enabled in the
            // same frame.
            StartCoroutine(CourutineStarter(Random.Range(0f,2f)));

            // First Rank Cursor Pos
            tempCursorPosition = firstRankCursor.transform.localPosition;
            // The cursor sits left of the name by the width of the name's first half, since the
            // name text is centered. Each glyph's advance is scaled by 0.02 and a 0.4 gap is
            // added. Example: first-half advances of 30 and 20 give 1.0, so x becomes -1.4.
            // Characters the font lacks add nothing.
            float halfNameWidth = 0f;
            string halfName = humanName.Substring(0,humanName.Length / 2);

            for (int i = 0; i < halfName.Length; i++){
                CharacterInfo ci;
                if(playerName.font.GetCharacterInfo(halfName[i], out ci, playerName.fontSize, playerName.fontStyle))
                {
                    halfNameWidth += ci.advance * 0.02f;
                }
            }

            tempCursorPosition.x = -halfNameWidth - 0.4f;
            firstRankCursor.transform.localPosition = tempCursorPosition;
            
        }
        // Set after the first pass so a bot's later enables run the setup above.
        isFirstEnablePassed = true;
    }

    /// <summary>
    /// Empty; setup runs in Awake and OnEnable.
    /// </summary>
    void Start () {

    }

    /// <summary>
    /// Does nothing once dead; otherwise runs per frame in the order input, animations, sprint
    /// cooldown, speed, combo.
    /// </summary>
    void Update() {

        if(!isDead) {

            if(pController != null) {
                velocity = pController.velocity;
                lastDirection = pController.lastDirection;

                // Counts immunity up to the cooldown and then stops adding.
                if(immunityTimer < GameManager.Instance.immunityCooldown) {
                    immunityTimer += Time.deltaTime;
                }
            }
            else {
                // Bots take their movement from the brain instead of from a controller.
                direction = brain.newDirection;
                lastDirection = brain.lastDirection;
                velocity = brain.velocity;
            }

            // Head Animations
            if(bodyAnimationRenderer.isVisible) {
                // Renderer.isVisible is true while any camera renders the head. Off-screen, the
                // tracks are cleared and the SkeletonAnimation disabled so no animation updates
                // run.
                headAnimation.enabled = true;

                if(!isAttacking) {
                    if(!isPlayingPushEffect) {
                        // Idle versus run is chosen from the physics velocity. SetAnimation is
                        // only called when the name changes, so a looping track is not restarted
                        // every frame.
                        if(rgbd.velocity == Vector2.zero) {
                            if(headAnimation.AnimationName != "idle"){
                                headAnimation.state.SetAnimation(0,"idle",true);
                            }
                        } // Idle Animation Check
                        else {
                            if(headAnimation.AnimationName != "run") {
                                headAnimation.state.SetAnimation(0,"run",true);
                            }
                        }

                        // Outside a sprint the head plays at speed 1; SprintStopper raises it to
                        // 1.5 during a sprint.
                        if(!isSprinting && headAnimation.timeScale != 1f) {
                            headAnimation.timeScale = 1f;
                        }
                        
                        if(stunAnimObject.activeSelf) {
                            stunAnimObject.SetActive(false);
                        }
                    }
                    else {
                        // During a push, run and idle are cleared so the head holds still under
                        // the stun object.
                        if(headAnimation.AnimationName == "run" 
                        || headAnimation.AnimationName == "idle") {

                            headAnimation.state.ClearTracks();
                        }

                        if(!stunAnimObject.activeSelf) {
                            stunAnimObject.SetActive(true);
                        }

                    }
                }
            } // Head Animation Renderer Kapalıysa animation pause'la
            else {
                headAnimation.state.ClearTracks();
                headAnimation.enabled = false;
            }

            // Hammer & Hit Effect Animations
            if(hammerAnimationRenderer.isVisible || hitEffectRenderer.isVisible) {
                // Kept running while either the hammer or the hit effect is on screen.
                hammerAnimation.enabled = true;

                if(!isAttacking) {
                    if(!isPlayingPushEffect) {
                        if(!isSprinting) {
                            // Non-looping "idle"; during a sprint the looping "idle_withSkill" is
                            // used instead.
                            if(hammerAnimation.AnimationName != "idle") {
                                hammerAnimation.state.SetAnimation(0,"idle",false);
                            }
                        }
                        else {
                            if(hammerAnimation.AnimationName != "idle_withSkill") {
                                hammerAnimation.state.SetAnimation(0,"idle_withSkill",true);
                            }
                        }
                    }
                    else {
                        // Clears the idle tracks while a push plays.
                        if(hammerAnimation.AnimationName == "idle" || hammerAnimation.AnimationName == "idle_withSkill") {
                            hammerAnimation.state.ClearTracks();
                        }
                    }
                }
            } // Hammer Animation Renderer Kapalıysa animation pause'la
            else {
                hammerAnimation.state.ClearTracks();
                hammerAnimation.enabled = false;
            }

            // Recharges sprint; Sprint zeroes sprintCooldown and clears canUseSprint.
            if(!canUseSprint) {
                sprintCooldown += Time.deltaTime;

                if(sprintCooldown >= GameManager.Instance.sprintCooldown) {
                    sprintCooldown = GameManager.Instance.sprintCooldown;
                    canUseSprint = true;
                }
            }

            if(!isSprinting) {
                // Linear map from hammer size to speed: min hammer gives max speed and max hammer
                // gives min speed. Example: speeds 5..10, hammer 1..3, hammerSize 2 gives 5 + 5 *
                // (1/2) = 7.5.
                movementSpeed = (GameManager.Instance.minHumanMovementSpeed) + ((GameManager.Instance.maxHumanMovementSpeed - GameManager.Instance.minHumanMovementSpeed) * ((GameManager.Instance.maxHammerSize - hammerSize) / (GameManager.Instance.maxHammerSize - GameManager.Instance.minHammerSize)));
            }

            // The combo ends once comboTimer counts down through zero.
            if(comboTimer > 0f) {
                comboTimer -= Time.deltaTime;

                if(comboTimer <= 0f) {
                    comboTimer = 0f;
                    comboHitCount = 0;
                }
            }
        }
    }

    #region Find Closest Human & Mole & Diglet
    // SPAWNLARKEN KULLANILIYOR
    void FindClosestHuman(Vector2 tempPosition) {
        // Scans every entry of humans, active or not, and leaves the smallest distance in dist. If
        // the list is empty, dist keeps its previous value. The transform is only replaced when an
        // entry after index 0 is closer, with index 0 as the fallback while it is still null.
        if(GameManager.Instance.humans.Count > 0)
        {
            dist = Vector2.Distance(GameManager.Instance.humans[0].transform.position, tempPosition);
            for(int i = 1; i < GameManager.Instance.humans.Count; i++){
                if(Vector2.Distance(GameManager.Instance.humans[i].transform.position, tempPosition) < dist){
                    dist = Vector2.Distance(GameManager.Instance.humans[i].transform.position, tempPosition);
                    closestHumanToSpawn = GameManager.Instance.humans[i].transform;
                }
            }

            if(closestHumanToSpawn == null) {
                closestHumanToSpawn = GameManager.Instance.humans[0].transform;
            }
        }
    } 

    // SPAWNLARKEN KULLANILIYOR
    void FindClosestMole(Vector2 tempPosition) {
        // Same scan over AIManager's moles; it overwrites dist, so calling it after
        // FindClosestHuman makes the mole distance win when any mole exists.
        if(AIManager.Instance.moles.Count > 0)
        {
            dist = Vector2.Distance(AIManager.Instance.moles[0].transform.position, tempPosition);
            for(int i = 1; i < AIManager.Instance.moles.Count; i++){
                if(Vector2.Distance(AIManager.Instance.moles[i].transform.position, tempPosition) < dist){
                    dist = Vector2.Distance(AIManager.Instance.moles[i].transform.position, tempPosition);
                    closestMoleToSpawn = AIManager.Instance.moles[i].transform;
                }
            }

            if(closestMoleToSpawn == null) {
                closestMoleToSpawn = AIManager.Instance.moles[0].transform;
            }
        }
    }
    #endregion

    /// <summary>
    /// The three polls start 0.1 s apart so they fall on different frames; each loops until the
    /// object is disabled, which stops its coroutines.
    /// </summary>
    IEnumerator CourutineStarter(float time) {
        yield return new WaitForSeconds(time);
        StartCoroutine(GetNearestHuman());

        yield return new WaitForSeconds(.1f);
        StartCoroutine(GetNearestMole());

        yield return new WaitForSeconds(.1f);
        StartCoroutine(GetNearestDiglet());
    }

    /// <summary>
    /// Every 0.1 s. For bots, a live player within 10 units always forces Targetting. Otherwise the
    /// closest human from AIManager within 10 units means Targetting, and anything else drops to
    /// Idle unless the bot is Farming. The player only records nearestHuman.
    /// </summary>
    IEnumerator GetNearestHuman() {
        while (true) {
            yield return new WaitForSeconds(.1f);

            if(pController == null) {

                // Oyuncuya 10 birim mesafedeyse hedefe al. Oyuncu dead degilse
                if(PlayerController.Instance != null && PlayerController.Instance.gameObject.activeSelf && !PlayerController.Instance.playerHuman.isDead && Vector2.Distance(PlayerController.Instance.transform.position, transform.position) <= 10f) {
                    nearestHuman = PlayerController.Instance.playerHuman; // Register player to brain
                    brain.state = Brain.AIState.Targetting;
                }
                else {
                    nearestHuman = AIManager.Instance.RequestClosestHuman(transform.position,humanName,true);

                    if(nearestHuman != null) {
                        if(nearestHuman.gameObject.activeSelf){
                            if(Vector2.Distance(nearestHuman.transform.position, transform.position) < 10f){
                                brain.state = Brain.AIState.Targetting;
                            }
                            else if(brain.state != Brain.AIState.Farming) {
                                brain.state = Brain.AIState.Idle;
                            }
                        }
                        else if(brain.state != Brain.AIState.Farming) {
                            brain.state = Brain.AIState.Idle;
                        }
                    }
                    else if(brain.state != Brain.AIState.Farming) {
                        brain.state = Brain.AIState.Idle;
                    }  
                }
            }
            else {
                nearestHuman = AIManager.Instance.RequestClosestHuman(transform.position,humanName,true);
            }
        }
    }

    /// <summary>
    /// Every 0.1 s for bots; when no active diglet is returned, the state is left unchanged.
    /// </summary>
    IEnumerator GetNearestDiglet() {
        while (true) {
            yield return new WaitForSeconds(.1f);
            if(pController == null) {

                nearestDiglet = AIManager.Instance.RequestClosestDiglet(transform.position);

                if(nearestDiglet != null && nearestDiglet.gameObject.activeSelf){
                    // Farming starts only from Idle and is kept while the diglet stays near, so a
                    // bot that is chasing something never switches to a diglet.
                    if(Vector2.Distance(nearestDiglet.position, transform.position) < 6f && (brain.state == Brain.AIState.Idle || brain.state == Brain.AIState.Farming)){
                        // Within 6 units. Beyond that the state falls back to Idle unless it is
                        // Hunting or Targetting.
                        brain.state = Brain.AIState.Farming;
                    }
                    else if(brain.state != Brain.AIState.Hunting && brain.state != Brain.AIState.Targetting) {
                        brain.state = Brain.AIState.Idle;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every 0.1 s for bots. An active mole within 8 units switches to Hunting unless Targetting,
    /// so a near mole can pull a bot out of Farming. Because GetNearestHuman can drop Hunting to
    /// Idle, this poll sets it again on its own tick.
    /// </summary>
    IEnumerator GetNearestMole() {
        while (true) {
            yield return new WaitForSeconds(.1f);

            if(pController == null) { // pController varsa sadece playerdir
                nearestMole = AIManager.Instance.RequestClosestMole(transform.position);

                if(nearestMole != null && nearestMole.gameObject.activeSelf){
                    if(Vector2.Distance(nearestMole.transform.position, transform.position) < 8f && brain.state != Brain.AIState.Targetting){
                        brain.state = Brain.AIState.Hunting;
                    }
                    else if(brain.state != Brain.AIState.Farming && brain.state != Brain.AIState.Targetting) {
                        brain.state = Brain.AIState.Idle;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the GameObject name as well as the stored and displayed name.
    /// </summary>
    public void SetName(string newName) {
        name = newName;
        humanName = newName;
        playerName.text = newName;
    }

    private void SetRandomName() {
        // Random.Range with int bounds excludes the upper bound, so any index of pNames can be
        // picked. Removing the name stops other bots from drawing it.
        SetName(GameManager.Instance.pNames[Random.Range(0,GameManager.Instance.pNames.Count)]);
        GameManager.Instance.pNames.Remove(humanName);
    }

    // Botlarda çağırılıyor playerda playerprefs'ten alınıyor
    private void SetRandomSkin() {
        // Random.Range(0,77) gives 0..76. Buckets: 0..10 default with a random colorId (11
        // values), then laundryMan, illusionist, cook and metalHead with 10 values each, viking 8,
        // pirate 9 and cowboy 9. Example: 55 picks viking. Non-default skins leave colorId
        // unchanged.
        skinId = Random.Range(0,77); // max 77

        if(skinId <= 10) { // 11 Adet
            equippedSkin = GameManager.Instance.skinsList.Find(x => x.isDefaultSkin == true);
            colorId = GameManager.Instance.GetRandomColorId();
        }
        else if(skinId > 10 && skinId <= 20) { 
            equippedSkin = GameManager.Instance.skinsList.Find(x => x.bodySkinName == "laundryMan");
        }
        else if (skinId > 20 && skinId <= 30) {
            equippedSkin = GameManager.Instance.skinsList.Find(x => x.bodySkinName == "illusionist");
        }
        else if (skinId > 30 && skinId <= 40) {
            equippedSkin = GameManager.Instance.skinsList.Find(x => x.bodySkinName == "cook");
        }
        else if (skinId > 40 && skinId <= 50) {
            equippedSkin = GameManager.Instance.skinsList.Find(x => x.bodySkinName == "metalHead");
        }
        else if (skinId > 50 && skinId <= 58) {
            equippedSkin = GameManager.Instance.skinsList.Find(x => x.bodySkinName == "viking");
        }
        else if (skinId > 58 && skinId <= 67) {
            equippedSkin = GameManager.Instance.skinsList.Find(x => x.bodySkinName == "pirate");
        }
        else if (skinId > 67 && skinId <= 76) {
            equippedSkin = GameManager.Instance.skinsList.Find(x => x.bodySkinName == "cowboy");
        }
    }

    /// <summary>
    /// Returns the human to its fresh-spawn state: sizes at minimum, full sprint, attack allowed,
    /// physics on, effects hidden. The order matters in that the sizes are set before UpdateHammer
    /// applies them.
    /// </summary>
    void ResetValues () {
        score = 0;

        comboTimer = 0f;
        comboHitCount = 0;

        boostPoint = 10f;

        sprintCooldown = GameManager.Instance.sprintCooldown;

        isDead = false;
        isAttacking = false;

        canAttack = true;
        canTakeDamage = true;
        canUseSprint = true;

        isSprinting = false;
        rgbd.isKinematic = false;

        isGrowingHammerInSprint = false;

        hammerAnimator.enabled = true;
        headAnimation.timeScale = initialHeadAnimTime;
        hammerAnimation.timeScale = 1f;

        // Spine's state can be null before the SkeletonAnimation initializes, so the idle reset
        // waits for it in a coroutine.
        StartCoroutine(ResetHammerAnimations());

        isPlayingPushEffect = false;

        playerName.color = nameColor;
        // Starting speed is the maximum, which matches the minimum hammer size under Update's
        // speed formula.
        idleSpeed = GameManager.Instance.maxHumanMovementSpeed;
        movementSpeed = idleSpeed;
        rotationSpeed = GameManager.Instance.rotationSpeedRatio;

        body.localScale = Vector3.one;
        headScaleParent.localScale = Vector3.one;

        hammerSize = GameManager.Instance.minHammerSize;
        headSize = GameManager.Instance.minHeadSize;

        bodyCollider.gameObject.SetActive(true);
        bodyCollider.enabled = true;

        rgbd.simulated = true;

        dieEffect.SetActive(false);
        hitEffectAnimation.gameObject.SetActive(false);

        hammerCollider.SetActive(false);
        stunAnimObject.SetActive(false);

        UpdateHammer();

        if(pController != null) {
            bonusScoreText.gameObject.SetActive(false);

            // For the player, follow damping is set to 0 and the camera's local offset is reset to
            // the configured first position.
            follow2DCamera.damping = 0f;
            pController.gameCamera.transform.localPosition = GameManager.Instance.cameraFirstPosition;
        }
    }

    /// <summary>
    /// Waits until the hammer's Spine state exists, then sets the non-looping idle.
    /// </summary>
    private IEnumerator ResetHammerAnimations() {
        yield return new WaitWhile(() => hammerAnimation.state == null);
        hammerAnimation.state.SetAnimation(0,"idle",false);
    }

    /// <summary>
    /// Ignored while an attack, a push or death is in progress. A normal attack freezes the body by
    /// making it kinematic; a sprint attack keeps its motion. The head plays at 1.2 times the
    /// hammer speed, 2.04 at 1.7. Both follow-up coroutines divide their delays by
    /// hammerAnimation.timeScale.
    /// </summary>
    public void Attack(bool isSprintAttack) {
        if(canAttack && !isPlayingPushEffect && !isDead) {

            canAttack = false;
            isAttacking = true;

            if(!isSprintAttack) {
                rgbd.isKinematic = true; // Atak yaparken hareket hakkını elinden al
                rgbd.velocity = Vector2.zero;
            }

            hammerAnimation.timeScale = 1.7f;

            if(isSprinting) {
                hammerAnimation.state.SetAnimation(0, "attack_withSkill", false);
            }
            else {
                hammerAnimation.state.SetAnimation(0, "attack", false);
            }

            headAnimation.timeScale = 1.2f * hammerAnimation.timeScale;
            headAnimation.state.SetAnimation(0, "attack", false);

            if(!isDead) {
                // The Animator's "Constant" bool stays true until AttackComplete clears it.
                hammerAnimator.SetBool("Constant", true);
            }

            StartCoroutine(HammerColliderEnabler());
            StartCoroutine(AttackComplete());
        }
    }

    IEnumerator HammerColliderEnabler() {
        // At timeScale 1.7 the collider turns on after about 0.157 s and stays on for two frames'
        // worth of the current deltaTime, about 0.033 s at 60 fps.
        yield return new WaitForSeconds(0.26666668f / hammerAnimation.timeScale);
        hammerCollider.SetActive(true);

        if(pController != null) {
            // The player's camera shakes for 0.4 s with strength 0.4, vibrato 10, randomness 90
            // and snapping on.
            pController.gameCamera.DOShakePosition(0.4f, 0.4f, 10 , 90f, true);
        }
        yield return new WaitForSeconds(Time.deltaTime * 2f);
        hammerCollider.SetActive(false);
    }

    /// <summary>
    /// Ends the attack after 0.6 / timeScale seconds, about 0.353 s at 1.7. It checks isSprinting
    /// at that moment, because the sprint may have started or ended during the attack.
    /// </summary>
    IEnumerator AttackComplete() {

        yield return new WaitForSeconds(0.600f / hammerAnimation.timeScale);

        canAttack = true;
        isAttacking = false;
        headAnimation.timeScale = initialHeadAnimTime;

        rgbd.isKinematic = false;

        if(isSprinting) {
            hammerAnimation.state.SetAnimation(0,"idle_withSkill",true);
        }
        else {
            hammerAnimation.state.SetAnimation(0,"idle",false);
        }

        hammerAnimation.timeScale = 1f;

        if(!isDead) {
            hammerAnimator.SetBool("Constant", false);
        }
    }

    /// <summary>
    /// Starts the popup at local y 1 with full alpha, then each frame lowers alpha by 0.8 per
    /// second and raises y by 4 per second. It lasts about 1.25 s and rises about 5 units, then is
    /// hidden and moved back to y 0.
    /// </summary>
    private IEnumerator BonusScoreTextAnim() {

        tempBonusTextPos = bonusScoreText.transform.localPosition;
        tempBonusTextPos.y = 1f;
        bonusScoreText.transform.localPosition = tempBonusTextPos;

        tempBonusTextColor = bonusScoreText.color;
        tempBonusTextColor.a = 1f;
        bonusScoreText.color = tempBonusTextColor;

        bonusScoreText.gameObject.SetActive(true);

        while(tempBonusTextColor.a > 0f) {
            tempBonusTextColor.a -= 0.8f * Time.deltaTime;
            bonusScoreText.color = tempBonusTextColor;

            tempBonusTextPos.y += 4f * Time.deltaTime;
            bonusScoreText.transform.localPosition = tempBonusTextPos;

            yield return null;
        }

        bonusScoreText.gameObject.SetActive(false);
        tempBonusTextColor.a = 0f;
        bonusScoreText.color = tempBonusTextColor;
        tempBonusTextPos.y = 0f;
        bonusScoreText.transform.localPosition = tempBonusTextPos;
    }

    /// <summary>
    /// Base score is enemySize * 75, truncated: 2.5 gives 187. Every gain also grows the head and
    /// hammer. A kill extends the combo; player kills from the second in a chain add 10 * combo,
    /// and every player kill adds (combo - 1) * 20. Example: third kill with enemySize 2 gives 150
    /// + 30 + 40 = 220, while the popup shows +190. Bots get only the base score.
    /// </summary>
    public void GainScore(float enemySize, bool killScore, bool canShowGainedScore) {
        score += (int)(enemySize * 75);

        if(canShowGainedScore && pController != null) {
        }

        GrowBody(enemySize);
        GrowHammer(enemySize);

        if(killScore) {
            comboHitCount++;
            comboTimer = GameManager.Instance.initialComboTimer;

            if(pController != null && comboHitCount > 1) {
                // Tracks the player's best combo in the controller, GameManager and the scoreboard
                // text.
                if(comboHitCount > pController.maxComboCount) {
                    pController.maxComboCount = comboHitCount;
                    GameManager.Instance.playerMaxCombo = comboHitCount;
                    GameManager.Instance.playerboardComboText.text = comboHitCount.ToString();
                }

                score += 10 * comboHitCount;
                UIManager.Instance.gamePanel.ComboIndicatorAnim(comboHitCount);
            }
        }

        if(pController != null) {
            if(killScore) {
                GameManager.Instance.playerKillCount++;
                SaveManager.Instance.AddTotalKillCount(1);

                // The popup shows the chain bonus capped at 10*20 = 200. The score below adds
                // (comboHitCount - 1) * 20 without that cap.
                if(comboHitCount > 10) {
                    bonusScoreText.text = "+" + (int)(enemySize * 75 + 10 * 20);
                }
                else {
                    bonusScoreText.text = "+" + (int)(enemySize * 75 + ((comboHitCount - 1) * 20));
                }
                score += (comboHitCount - 1) * 20;
                // Restarts the popup so rapid kills do not leave two animations driving the same
                // text.
                if(bonusScoreTextRoutine != null) {
                    StopCoroutine(bonusScoreTextRoutine);
                }
                bonusScoreTextRoutine = StartCoroutine(BonusScoreTextAnim());
            }
            // Keeps GameManager's copy of the player score current.
            GameManager.Instance.playerScore = score;
        }
    }

    /// <summary>
    /// Adds enemySize * (maxHead - minHead) / killCountToReachMax, so killCountToReachMax gains of
    /// size 1 take the head from min to max. Example: head 1..2 and 10 kills gives +0.1 per size-1
    /// gain. During a sprint the cap is raised by sprintHeadSizeConstant to match the sprint
    /// growth.
    /// </summary>
    public void GrowBody(float gainedEnemySize) {
        headSize += gainedEnemySize * (GameManager.Instance.maxHeadSize - GameManager.Instance.minHeadSize) / GameManager.Instance.killCountToReachMax;
 
        if(!isSprinting) {
            if(headSize > GameManager.Instance.maxHeadSize) {
                headSize = GameManager.Instance.maxHeadSize;
            }
        }
        else {
            if(headSize > GameManager.Instance.maxHeadSize * GameManager.Instance.sprintHeadSizeConstant) {
                headSize = GameManager.Instance.maxHeadSize * GameManager.Instance.sprintHeadSizeConstant;
            }
        }

        if(pController != null) {
            GameManager.Instance.playerHeadSize = headSize;
        }

        UpdateBody();
    }

    /// <summary>
    /// Scales the body and the hit effect uniformly to headSize.
    /// </summary>
    public void UpdateBody() {
        tempHeadScale = Vector3.one;
        tempHeadScale *= headSize;

        body.localScale = tempHeadScale;

        hitEffectTransform.localScale = tempHeadScale;
    }

    /// <summary>
    /// Same growth rule as GrowBody, applied to the hammer range with sprintHammerSizeConstant as
    /// the sprint cap factor.
    /// </summary>
    public void GrowHammer(float gainedEnemySize) {
        hammerSize += gainedEnemySize * (GameManager.Instance.maxHammerSize - GameManager.Instance.minHammerSize) / GameManager.Instance.killCountToReachMax;

        if(!isSprinting) {
            if(hammerSize > GameManager.Instance.maxHammerSize) {
                hammerSize = GameManager.Instance.maxHammerSize;
            }
        }
        else {
            if(hammerSize > GameManager.Instance.maxHammerSize * GameManager.Instance.sprintHammerSizeConstant) {
                hammerSize = GameManager.Instance.maxHammerSize * GameManager.Instance.sprintHammerSizeConstant;
            }
        }

        if(pController != null) {
            GameManager.Instance.playerHammerSize = hammerSize;
        }

        UpdateHammer();
    }

    /// <summary>
    /// The hammer scale is hammerSize relative to headSize: hammer 3 with head 1.5 gives 2. All
    /// three hammer transforms move 0.2 left for every unit above size 1, so at size 3 they sit 0.4
    /// left of their initial x. This keeps the visual, the effect and the collider aligned.
    /// </summary>
    public void UpdateHammer() {

        tempHammerScale = Vector3.one;
        tempHammerScale *= hammerSize / headSize;

        hammerTransform.localScale = tempHammerScale;
        hammerEffectTransform.localScale = tempHammerScale;
        hammerParentTransform.localScale = tempHammerScale;

        hammerTransform.localPosition = new Vector2(initialHammerLocalPosition.x - 0.2f * (hammerSize - 1f), initialHammerLocalPosition.y);
        hammerEffectTransform.localPosition = new Vector2(initialHammerEffectLocalPosition.x - 0.2f * (hammerSize - 1f), initialHammerEffectLocalPosition.y);
        hammerParentTransform.localPosition = new Vector2(initialHammerColliderLocalPosition.x - 0.2f * (hammerSize - 1f), initialHammerColliderLocalPosition.y);
    }

    /// <summary>
    /// Tests the full map bounds, not the 10-unit inset used for spawning.
    /// </summary>
    private bool IsHitBorder() {
        if(transform.position.x < GameManager.Instance.min_x_position) {
            return true;
        }
        if(transform.position.x > GameManager.Instance.max_x_position) {
            return true;
        }
        if(transform.position.y < GameManager.Instance.min_y_position) {
            return true;
        }
        if(transform.position.y > GameManager.Instance.max_y_position) {
            return true;
        }
        return false;
    }

    #region Die & Respawn Methods

    /// <summary>
    /// Removes the human at once with no effect, score change or pool return; the isDead guard
    /// makes repeated calls harmless.
    /// </summary>
    public void ConnectionLost() {
        if(!isDead) {
            isDead = true;

            movementSpeed = 0f;
            rgbd.velocity = Vector2.zero;
            
            bodyCollider.enabled = false;
            bodyCollider.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Stops movement and physics, hides the body collider, restarts the death effect, fades the
    /// name over 1 s and plays the hit effect once. Cleanup runs in DieEffectCourutine.
    /// </summary>
    public void Die(Vector3 killerPosition, string killerName) {
        isDead = true;

        movementSpeed = 0f;
        rgbd.velocity = Vector2.zero;
        rgbd.simulated = false;

        // Collider Kapat
        bodyCollider.enabled = false;
        bodyCollider.gameObject.SetActive(false);

        // Exit Effect
        dieEffect.SetActive(false);
        // Turning the effect off and on restarts it even if it was already active.
        dieEffect.SetActive(true);

        // Dead Scene
        StartCoroutine(DieEffectCourutine(killerPosition, killerName));

        FadePlayerName(true,1f);

        hitEffectAnimation.gameObject.SetActive(true);
        hitEffectAnimation.state.SetAnimation(0,"animation",false);
    }

    /// <summary>
    /// For the player, shows the killer's name, cut to its first 14 characters with a trailing "."
    /// when longer, then waits 1.7 s in total before GameManager's dead-scene coroutine. Bots wait
    /// 0.7 s and go back to the pool.
    /// </summary>
    IEnumerator DieEffectCourutine(Vector3 killerPosition, string killerName) {

        if(pController != null) {

            UIManager.Instance.gamePanel.GameOverIndicatorAnim();

            if(killerName.Length > 14) {
                pController.deadText.text = "Killed by '" + killerName.Substring(0,14) + ".'";
            }
            else {
                pController.deadText.text = "Killed by '" + killerName + "'";
            }
            
            pController.deadText.gameObject.SetActive(true);
            yield return new WaitForSeconds(1f);
        }

        yield return new WaitForSeconds(0.7f);

        if(pController != null) {
            StartCoroutine(GameManager.Instance.GetDeadSceneCourutine());
        }
        else {
            PoolManager.Instance.Despawn(gameObject);
        }
    }

    #endregion

    #region Other Panels & Images

    /// <summary>
    /// Fading out starts a coroutine; otherwise the name color is restored at once.
    /// </summary>
    void FadePlayerName(bool fadeOut, float time) {
        if(fadeOut) {
            StartCoroutine(FadeOutCourutine(time));
        }
        else {
            playerName.color = nameColor;
        }
    }

    #endregion

    // Skills
    public void Sprint(){
        // Needs a ready sprint and no attack, sprint in progress or death. Head and hammer tween
        // up by their sprint constants over 0.6 s from their current sizes, applying scale each
        // update unless dead. SprintStopper then runs the sprint and its shrink.
        if(canUseSprint && !isAttacking && !isSprinting && !isDead) {

            sprintCooldown = 0f;
            canUseSprint = false;

            isGrowingHammerInSprint = true;

            skillClickCount++;

            DOTween.To(() => headSize, (headNewValue) => headSize = headNewValue, headSize * GameManager.Instance.sprintHeadSizeConstant, 0.6f)
            .SetEase(Ease.InOutCubic).OnUpdate(() => {
                if(!isDead) {
                    UpdateBody();
                }
            });
            
            DOTween.To(() => hammerSize, (hammerNewValue) => hammerSize = hammerNewValue, hammerSize * GameManager.Instance.sprintHammerSizeConstant, 0.6f)
            .SetEase(Ease.InOutCubic).OnUpdate(() => {
                if(!isDead) {
                    UpdateHammer();
                }
            })
            .OnComplete(() => {
                isGrowingHammerInSprint = false;
            });
            
            StartCoroutine(SprintStopper());

            if(pController != null) {
                GameManager.Instance.SprintTextAnim();
            }
            // Anim
            hammerAnimation.state.SetAnimation(0, "skill_start" ,false);
            // The non-looping "skill_start" plays first; the coroutine switches to the looping
            // sprint idle.
            StartCoroutine(HammerAnimationIdleWithSkillStarter());
        }
    }

    IEnumerator HammerAnimationIdleWithSkillStarter() {
        // Attacks are blocked until "skill_start" hands over to "idle_withSkill"; the wait is
        // divided by the track time scale.
        canAttack = false;
        yield return new WaitForSeconds(0.16666667f / hammerAnimation.state.TimeScale);// Cool.Anim start frame
        hammerAnimation.state.SetAnimation(0, "idle_withSkill", true);
        canAttack = true;
    }

    /// <summary>
    /// Sets isSprinting first, so Update stops recomputing movementSpeed and the 1.55 boost holds:
    /// 8 becomes 12.4.
    /// </summary>
    IEnumerator SprintStopper() {

        isSprinting = true;
        movementSpeed *= 1.55f;
        headAnimation.timeScale = 1.5f;

        speedFactor = 0.8f;

        // After the stay time, both sizes are divided by the same constants. Growth gained during
        // the sprint therefore carries over: head 1.2 with constant 1.5 reaches 1.8, a kill adds
        // 0.1 for 1.9, and the shrink ends near 1.267.
        yield return new WaitForSeconds(GameManager.Instance.sprintStayTime);

        isGrowingHammerInSprint = true;

        DOTween.To(() => headSize, (headNewValue) => headSize = headNewValue, headSize / GameManager.Instance.sprintHeadSizeConstant, 0.6f)
        .SetEase(Ease.InOutCubic).OnUpdate(() => {
            if(!isDead) {
                UpdateBody();
            }
        });
        
        DOTween.To(() => hammerSize, (hammerNewValue) => hammerSize = hammerNewValue, hammerSize / GameManager.Instance.sprintHammerSizeConstant, 0.6f)
        .SetEase(Ease.InOutCubic).OnUpdate(() => {
            if(!isDead) {
                UpdateHammer();
            }
        })
        .OnComplete(() => {
            isGrowingHammerInSprint = false;
        });

        // isSprinting clears while the shrink tweens are still running, so from here GrowBody and
        // GrowHammer use the normal caps again.
        speedFactor = 1f;
        isSprinting = false;

        if(!isAttacking) {
            hammerAnimation.state.SetAnimation(0, "idle" , false);
        }
    }

    /// <summary>
    /// Each step lowers alpha by deltaTime and counts time down by the same amount, so a 1-second
    /// fade from an opaque name ends near alpha 0. Each step waits deltaTime seconds, not one
    /// frame.
    /// </summary>
    private IEnumerator FadeOutCourutine(float time) {
        
        tempNameColor = nameColor;
        
        while(time > 0f) {
            time -= Time.deltaTime;

            tempNameColor.a -= Time.deltaTime;
            playerName.color = tempNameColor;

            yield return new WaitForSeconds(Time.deltaTime);
        }
    }

    // Divide Methods

    public void DivideIntoPieces(Vector3 divideDirection) {

        // Seçenekler fazla ama yutkunulamayan bir oyun olacagı icin bunu 8 olarak birakacagim.
        if(score > 3000) {
            // Above 3000 the count is 8; otherwise integer division gives 1 + score / 500.
            // Example: 1200 gives 3, 3000 gives 7.
            numberOfPieces = 8;
        }
        else {
            numberOfPieces = 1 + (score / 500); // [1,2,3,4,5,6,7,8]
        }
        pieceList = new GameObject[numberOfPieces];

        // Integer division: 3 pieces give 100 / 4 = 25.
        baseDegree = 100 / (numberOfPieces + 1);
        tempPiecePosition = transform.position;
        for(int i = 0; i < numberOfPieces; i++) {
            pieceList[i] = PoolManager.Instance.Spawn("Piece",tempPiecePosition,Quaternion.identity);

            degree = baseDegree * i;

            pieceList[i].transform.GetComponent<SpriteRenderer>().color = humanColor;
            // Mathf.Pow(-1,i) alternates the sign, so with base 25 the pieces fly at 0, -25 and
            // +50 degrees from divideDirection.
            dragPositionVector = Quaternion.Euler(0f,0f,degree * Mathf.Pow(-1,i)) * divideDirection;

            // The force scales with the length of divideDirection times 500 times a random 1.5..2.
            pieceList[i].GetComponent<Rigidbody2D>().AddForce(dragPositionVector * 500 * Random.Range(1.5f, 2f));
        }
    }

    /// <summary>
    /// Starts a push away from molePosition.
    /// </summary>
    public void KnockBack(Vector3 molePosition) {
        StartCoroutine(PushEffect(molePosition));
    }

    /// <summary>
    /// Pushes the human away from enemyPosition by pushEffectConstant units. The hammer Animator is
    /// off and the stun object is shown only if the body is on screen. When enemyPosition equals
    /// the current position, the direction normalizes to zero and no movement happens.
    /// </summary>
    public IEnumerator PushEffect(Vector3 enemyPosition) {
        isPlayingPushEffect = true;

        pushEffectDirection = transform.position - enemyPosition;
        pushEffectDirection.Normalize();
        pushEffectDirection *= GameManager.Instance.pushEffectConstant;

        // Anim
        hammerAnimator.enabled = false;
        hammerAnimation.state.SetAnimation(0, "idle" , false);

        if(bodyAnimationRenderer.isVisible) {
            stunAnimObject.SetActive(true);
        }

        targetPosition = transform.position + pushEffectDirection;
        firstPosition = transform.position;
        pushDistance = Vector3.Distance(transform.position, targetPosition);

        tempHumanPosition = transform.position;
        rgbd.velocity = Vector2.zero;

        // Each frame it moves 3 * deltaTime of the remaining way, so it slows near the target. It
        // stops within 1 unit or once outside the map: a constant of 5 moves about 4 units.
        while(Vector3.Distance(transform.position, targetPosition) > 1f) {

            if(IsHitBorder()) {
                break;
            }

            tempHumanPosition = Vector3.Lerp(tempHumanPosition, targetPosition, Time.deltaTime * 3f);
            rgbd.MovePosition(tempHumanPosition);

            yield return null;
        }
        // The stun state lasts one more second after moving; then attacks and the hammer Animator
        // resume.
        yield return new WaitForSeconds(1f);
        if(stunAnimObject.activeSelf) {
            stunAnimObject.SetActive(false);
        }
        isPlayingPushEffect = false;

        hammerAnimator.enabled = true;
        hammerAnimation.timeScale = 1f;
    }
}
