/*
 * Drives an enemy that tunnels across the arena and surfaces at intervals. While moving, its
 * Rigidbody2D is pushed along the body's up axis, which turns toward a random direction. Update
 * counts stopTimer down: at 4 s it reroutes, from 3 s it shows a yellow warning, from 1 s a red
 * one, and at 0 it starts Stop. Stop opens the hole, briefly uses the body trigger to knock back
 * humans, and later sets Out. MoleAnimatorOutAnim_Complete, given the finished animation name,
 * makes the head hittable and later resumes movement. The isStopped flag is shared by both phases.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using Spine.Unity;

public class Mole : MonoBehaviour {
    //anim instance
    public GameObject head;
    public GameObject warning;
    public ParticleSystem sandParticle;
    public ParticleSystem moleParticle;
    public ParticleSystem moleShadowParticle;
    public ParticleSystem flyingDirtStoppedParticle;
    public Transform body;
    public Animator holeAnimator;
    public TextMesh hitText;

    public float movementSpeed;
    public float rotateSpeed;

    /// <summary>
    /// While true, Update and Movement do nothing; Stop sets it and the OutAnim branch of
    /// MoleAnimatorOutAnim_Complete clears it.
    /// </summary>
    public bool isStopped;

    private GameObject hitTextObject;
    private Transform hitTextTransform;

    private Animator       moleAnimator;

    private BoxCollider2D  thisCollider;
    private BoxCollider2D  headCollider;

    private Rigidbody2D rgbd;

    private Human collidedHuman;

    private float horizontalMovement;
    private float verticalMovement;
    /// <summary>
    /// Seconds left until the next surfacing, drawn from 6 to 10 by Movement(true).
    /// </summary>
    private float stopTimer;
    private float angle;
    private Vector2 direction = new Vector2();
    private Vector2 newDirection = new Vector2();

    private Vector2 hitTextPos;

    private Coroutine stopCoroutine;
    private Coroutine hitTextCoroutine;

    private Vector3 cross;

    private Color hitTextColor, hitTextTransparentColor;

    /// <summary>
    /// Lets the first Update snap the body straight to the current angle instead of lerping to it.
    /// </summary>
    private bool firstEnabled;
    /// <summary>
    /// Makes the reroute at the 4 s mark happen once per cycle; OnEnable and Stop reset it.
    /// </summary>
    private bool changedDirection;

    private ParticleSystem.MainModule mainMoleModule;
    private ParticleSystem.MainModule mainSandModule;
    private ParticleSystem.MainModule mainShadowModule;

    /// <summary>
    /// Counts the player's hits during the current surfacing; Stop resets it and it feeds the "x"
    /// label.
    /// </summary>
    private int hitCount;

    SkeletonAnimation warningAnim;


    private Tweener tweener;


    private int       numberOfPieces;
    private GameObject[] pieceList;
    private float     baseDegree;
    private float     degree;
    private Vector3   dragPositionVector;
    private Vector3   tempPiecePosition;


    private void Awake() {
        rgbd = GetComponent<Rigidbody2D>();
        thisCollider = GetComponent<BoxCollider2D>();
        headCollider = head.GetComponent<BoxCollider2D>();
        warningAnim = warning.GetComponent<SkeletonAnimation>();
        moleAnimator = GetComponent<Animator>();
        hitTextObject = hitText.gameObject;
        hitTextTransform = hitText.transform;

        // Both colliders stay off while tunnelling; only Stop and MoleAnimatorOutAnim_Complete
        // turn them on.
        thisCollider.enabled = false;
        headCollider.enabled = false;

        mainMoleModule = moleParticle.main;
        mainSandModule = sandParticle.main;
        mainShadowModule = moleShadowParticle.main;

        // Holds the label colour with zero alpha and is used as the target of the fade-out tween.
        hitTextTransparentColor = hitText.color;
        hitTextTransparentColor.a = 0;

        hitText.GetComponent<MeshRenderer>().sortingOrder = 10;
    }



    private void OnEnable() {
        changedDirection = false;
        isStopped = false;
    }

    private void Start() {
        // Spawns two bursts of pieces at the start position, both pushed along the normalised
        // (1,1,1) direction.
        for (int i = 0; i < 2; i++) {
            DivideIntoPieces(Vector3.one.normalized);
        }
        Movement(true);
        warning.SetActive(false);

    }


    private void Update() {
        if (!firstEnabled) {
            firstEnabled = true;
            body.rotation = Quaternion.Euler(0, 0, angle);
        }

        if (!isStopped) {
            stopTimer = stopTimer - Time.deltaTime;

            // The checks go from the smallest threshold up, so only one branch runs per frame. For
            // example, at 3.5 s it reroutes once and at 2.0 s it shows yellow. StartCoroutine runs
            // Stop up to its first yield at once, and that sets isStopped, so Stop is not started
            // twice.
            if (stopTimer <= 0) {
                stopCoroutine = StartCoroutine(Stop());
            } else if (stopTimer <= 1f) {
                if (warningAnim.AnimationName != "red_sign") {
                    warningAnim.state.SetAnimation(0, "red_sign", true);
                    warningAnim.state.TimeScale = 1.5f;
                }
            } else if (stopTimer <= 3f) {
                if (!warning.activeSelf) {
                    warning.SetActive(true);
                }
                if (warningAnim.AnimationName != "yellow_sign") {
                    warningAnim.state.SetAnimation(0, "yellow_sign", true);
                    warningAnim.state.TimeScale = 1;
                }
            } else if (stopTimer <= 4f && !changedDirection) {
                changedDirection = true;
                GetNewPosition();
            }

            CheckBoundries();
            Movement(false);
        }
    }


    IEnumerator Stop() {
        hitCount = 0;
        isStopped = true;
        rgbd.velocity = Vector2.zero;
        mainSandModule.simulationSpeed = 2;
        moleParticle.Stop();

        holeAnimator.SetTrigger("Open");
        // Waits for the hole to open before the dirt burst and the head appear.
        yield return new WaitForSeconds(0.4f);
        flyingDirtStoppedParticle.Play();
        mainMoleModule.simulationSpeed = 2;
        mainShadowModule.simulationSpeed = 2;
        warning.SetActive(false);
        head.SetActive(true);
        moleAnimator.enabled = true;
        moleAnimator.ResetTrigger("Hit");
        moleAnimator.SetBool("Out",false);

        moleAnimator.Play("InAnim");
        // The body trigger is on for 0.1 s only, so just the humans overlapping at the moment of
        // surfacing get knocked back through OnTriggerEnter2D.
        thisCollider.enabled = true;
        changedDirection = false;
        yield return new WaitForSeconds(0.1f);
        thisCollider.enabled = false;

        yield return new WaitForSeconds(3f);
        // The head stops taking hits after 3 s. The extra frame passes before Out is set and the
        // hole closes.
        headCollider.enabled = false;
        yield return null;
        moleAnimator.SetBool("Out", true);
        holeAnimator.SetTrigger("Close");
    }

    /// <summary>
    /// Takes the name of the animation that finished. "InAnim" makes the head hittable. "OutAnim"
    /// ends the surfacing: it restores the particle speeds, fades out the hit label and resumes
    /// tunnelling.
    /// </summary>
    public void MoleAnimatorOutAnim_Complete(string animationName) {
        if (animationName == "InAnim") {
            headCollider.enabled = true;
        } else if (animationName == "OutAnim") {
            isStopped = false;
            mainMoleModule.simulationSpeed = 1;
            mainSandModule.simulationSpeed = 1;
            mainShadowModule.simulationSpeed = 1;

            if (hitTextObject.activeSelf) {
                DOTween.To(() => hitText.color, x => hitText.color = x, hitTextTransparentColor, 0.3f).SetEase(Ease.Linear).OnComplete(() => {
                    hitTextObject.SetActive(false);
                });
            }

            moleAnimator.SetBool("Out", false);
            moleAnimator.enabled = false;
            // Works only because isStopped was cleared above; it draws a new timer and direction.
            Movement(true);
        }
    }



    /// <summary>
    /// Draws a random heading. Within 3 units of an edge, the component toward that edge is limited
    /// to point away from it; for example, x above max_x - 3 gives a horizontal value in [-1, 0].
    /// The result is normalised.
    /// </summary>
    private void GetNewPosition() {
        if (transform.position.x > GameManager.Instance.max_x_position - 3f) {
            horizontalMovement = UnityEngine.Random.Range(-1f, 0);
        } else if (transform.position.x < GameManager.Instance.min_x_position + 3f) {
            horizontalMovement = UnityEngine.Random.Range(0f, 1f);
        } else {
            horizontalMovement = UnityEngine.Random.Range(-1f, 1f);
        }
        if (transform.position.y > GameManager.Instance.max_y_position - 3f) {
            verticalMovement = UnityEngine.Random.Range(-1f, 0);
        } else if (transform.position.y < GameManager.Instance.min_y_position + 3f) {
            verticalMovement = UnityEngine.Random.Range(0f, 1f);
        } else {
            verticalMovement = UnityEngine.Random.Range(-1f, 1f);
        }
        newDirection = new Vector2(horizontalMovement, verticalMovement);
        newDirection.Normalize();
    }

    private void Movement(bool getNewPosition) {
        if (!isStopped) {
            if (getNewPosition) {
                head.SetActive(false);
                moleParticle.Play();
                stopTimer = UnityEngine.Random.Range(6f, 10f);
                GetNewPosition();
            }
            // Velocity follows the body's current up axis, not the direction vector, so the mole
            // moves where its body already faces.
            rgbd.velocity = body.rotation * Vector2.up * movementSpeed;
            // Vector2.Angle gives 0 to 180, and a negative cross z marks a clockwise heading,
            // which is mapped to 180 to 360. Adding 270 turns a heading measured from +x into a
            // rotation of the up axis. For example, (1,0) gives 0 + 270 = 270, which rotates up
            // onto +x; (0,1) gives 90 + 270 = 360, so up stays on +y.
            cross = Vector3.Cross(new Vector2(1, 0), direction);
            angle = Vector2.Angle(new Vector2(1, 0), direction);
            if (cross.z < 0) {
                angle = 360 - angle;
            }
            angle = angle + 270;
            if (angle > 360) {
                angle = angle - 360;
            }

            if (body.rotation.z != angle) {
                body.rotation = Quaternion.Lerp(body.rotation, Quaternion.Euler(0, 0, angle), Time.deltaTime * rotateSpeed);
            }

            // The heading eases toward newDirection by deltaTime each frame, so turns are gradual,
            // and the body rotation lerps after it.
            direction = Vector2.Lerp(direction, newDirection, Time.deltaTime);
        }
    }

    /// <summary>
    /// Every hitter gains score, but only the player's hits are counted and shown in the label.
    /// </summary>
    public void TakeDamage(Human killingHuman) {
        killingHuman.GainScore(GameManager.Instance.minHammerSize * 0.7f, false, true);
        if (killingHuman == GameManager.Instance.player) {
            hitCount++;
            HitTextAnim();
        }
        moleAnimator.SetTrigger("Hit");
    }

    private void HitTextAnim() {
        // Kills the previous size tween so that only one tween drives the font size.
        if (tweener != null) {
            tweener.Kill();
        }

        hitText.fontSize = 30;
        hitTextColor = hitText.color;
        hitTextColor.a = 1;
        hitText.color = hitTextColor;

        hitText.text = "x" + hitCount; 
        hitTextObject.SetActive(true);
        
        // The font grows from 30 to 60 over 0.7 s with a bounce.
        tweener = DOTween.To(() => hitText.fontSize, x => hitText.fontSize = x, 60, 0.7f).SetEase(Ease.OutBounce);
    }

    /// <summary>
    /// Within 5 units of an edge, the offending component of newDirection is flipped to point
    /// inward. For example, with x above max_x - 5, (0.6, 0.8) becomes (-0.6, 0.8).
    /// </summary>
    private void CheckBoundries() {
        if (transform.position.x > GameManager.Instance.max_x_position - 5f || transform.position.x < GameManager.Instance.min_x_position + 5f || transform.position.y > GameManager.Instance.max_y_position - 5f || transform.position.y < GameManager.Instance.min_y_position + 5f) {

            if (transform.position.x > GameManager.Instance.max_x_position - 5f) {
                newDirection = new Vector2(-Mathf.Abs(newDirection.x), newDirection.y);
            }
            if (transform.position.x < GameManager.Instance.min_x_position + 5f) {
                newDirection = new Vector2(Mathf.Abs(newDirection.x), newDirection.y);
            }
            if (transform.position.y > GameManager.Instance.max_y_position - 5f) {
                newDirection = new Vector2(newDirection.x, -Mathf.Abs(newDirection.y));
            }
            if (transform.position.y < GameManager.Instance.min_y_position + 5f) {
                newDirection = new Vector2(newDirection.x, Mathf.Abs(newDirection.y));
            }

            Movement(false);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision) {
        if (collision.CompareTag("Human")) {

            // The Human component sits on the parent of the collider that entered.
            collidedHuman = collision.transform.parent.GetComponent<Human>();
            if (collidedHuman != null && !collidedHuman.isDead) {
                collidedHuman.KnockBack(transform.position);
            }
        }
    }

    /// <summary>
    /// Spawns 6 or 7 pieces, since the int Range excludes 7. baseDegree uses integer division: 180
    /// / 7 = 25 and 180 / 8 = 22. Piece i is rotated by baseDegree * i with a sign that alternates,
    /// giving 0, -25, +50, -75 and so on. Each is pushed with a force of 500 times a factor from
    /// 1.5 to 2.
    /// </summary>
    public void DivideIntoPieces(Vector3 divideDirection) {
        numberOfPieces = UnityEngine.Random.Range(6, 8);
        pieceList = new GameObject[numberOfPieces];
        baseDegree = 180 / (numberOfPieces + 1);
        tempPiecePosition = transform.position;

        for (int i = 0; i < numberOfPieces; i++) {
            pieceList[i] = PoolManager.Instance.Spawn("Piece", tempPiecePosition, Quaternion.identity);
            degree = baseDegree * i;
            pieceList[i].transform.GetComponent<SpriteRenderer>().color = GameManager.Instance.GetRandomColor();
            dragPositionVector = Quaternion.Euler(0, 0, degree * Mathf.Pow(-1, i)) * divideDirection;
            pieceList[i].GetComponent<Rigidbody2D>().AddForce(dragPositionVector * 500 * UnityEngine.Random.Range(1.5f, 2f));
        }
    }
}
