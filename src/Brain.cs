/*
 * Drives a computer-controlled Human. Each frame Update turns the body toward the current heading,
 * pushes the stored velocity into the Rigidbody2D and keeps it inside the arena, and every 0.2
 * seconds it runs the decision routine for the current AIState. The decision routines (MovementAI,
 * TargetAI, HuntingAI, HitDiglet) only set newDirection and may start a turner coroutine. Update
 * then eases direction toward newDirection and rebuilds velocity from it. Turner coroutines raise
 * isRotating for their aim time, which pauses further decisions, and afterwards call Attack if the
 * target is still in reach.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class Brain : MonoBehaviour
{
    // movement and attack variables
    public float angle;
    /// <summary>
    /// Seconds between random wander headings; MovementAI only picks a new one once
    /// movementDecisionTimer has reached this value.
    /// </summary>
    public float movementDecisionRate;
    private float movementDecisionTimer;
    private float randomRun;
    private float stateTimer;
    private float horizontalMovement;
    private float verticalMovement;
    /// <summary>
    /// turningBack and isOnEdge are only cleared in this class, but while either is true Update
    /// skips the decision step.
    /// </summary>
    public bool turningBack;
    public bool isOnEdge;
    /// <summary>
    /// Raised by the turner coroutines for their aim time, so no new decision overwrites
    /// newDirection while the body turns toward it.
    /// </summary>
    public bool isRotating;
    private Vector2 right = new Vector2(1f, 0f);
    private Vector2 left = new Vector2(-1f, 0f);
    private Vector2 up = new Vector2(0f, 1f);
    private Vector2 down = new Vector2(0f, -1f);
    /// <summary>
    /// direction is the eased, normalized heading that drives velocity and rotation, newDirection
    /// is the goal it eases toward, and lastDirection keeps the last nonzero heading.
    /// </summary>
    public Vector2 direction;
    public Vector2 newDirection;
    public Vector2 lastDirection;
    private Vector2 lineDirection;
    /// <summary>
    /// Written to the Rigidbody2D near the start of the next Update, so applied movement lags the
    /// computed heading by one frame.
    /// </summary>
    public Vector2 velocity;
    private Rigidbody2D rb2D;
    private Vector3 cross;
    private Human ownerHuman;
    public float boostTimer;
    public float boostCoolDown;

    // state variables
    public enum AIDifficulty
    {
        Dumb, Easy, Normal, Hard, Hunter
    }
    public enum AIState
    {
        Idle, Farming, Targetting, Hunting
    }
    public AIDifficulty difficulty;
    public AIState state;

    private void Awake()
    {
        ownerHuman = GetComponent<Human>();
        rb2D = GetComponent<Rigidbody2D>();
        velocity = Vector2.zero;
        direction = Vector2.zero;
        lastDirection = Vector2.up;
    }
    private void Start()
    {
        MovementAI();
    }
    private void OnEnable()
    {
        isOnEdge = false;
        turningBack = false;
        isRotating = false;
        state = AIState.Idle;
        lastDirection = Vector2.up;
        cross = Vector3.zero;
        velocity = Vector2.zero;
        angle = 0;
        boostTimer = 0;
        // Integer Random.Range excludes its maximum, so the first sprint comes after 5 or 6
        // seconds.
        boostCoolDown = Random.Range(5, 7);
        // Starting the timer at the full rate makes the MovementAI call below pick a random
        // heading at once.
        movementDecisionTimer = movementDecisionRate;
        MovementAI();
    }
    private void Update()
    {
        if (!ownerHuman.isDead)
        {
            // set the look direction
            cross = Vector3.Cross(right, direction);
            angle = Vector2.Angle(right, direction);
            if (cross.z < 0)
            {
                angle = 360f - angle;
            }
            angle += 90f;
            if (angle > 360)
            {
                angle -= 360;
            }
            // The body keeps its current rotation while attacking or during the push effect.
            if (ownerHuman.body.rotation.z != angle && !ownerHuman.isAttacking && !ownerHuman.isPlayingPushEffect)
            {
                ownerHuman.body.rotation = Quaternion.Euler(0f, 0f, angle);
            }

            // While attacking, the Rigidbody2D keeps whatever velocity it already has; velocity
            // itself is zeroed further down for later frames.
            if (!ownerHuman.isAttacking)
            {
                rb2D.velocity = velocity;
            }
            // Runs before the decision step: a boundary hit sets stateTimer to 1, which makes the
            // 0.2 second check below pass on this same frame.
            CheckBoundries();
            if (!isOnEdge && !turningBack && !isRotating)
            {
                stateTimer += Time.deltaTime;
                movementDecisionTimer += Time.deltaTime;
                // Decisions run at most every 0.2 seconds, and only while no rotating,
                // turning-back or edge flag is raised.
                if (stateTimer > 0.2f)
                {
                    stateTimer = 0;
                    switch (state)
                    {
                        case AIState.Idle:
                            MovementAI();
                            break;
                        case AIState.Farming:
                            if (ownerHuman.nearestDiglet != null)
                            {
                                HitDiglet(ownerHuman.nearestDiglet.transform.position - transform.position);
                            }
                            break;
                        case AIState.Targetting:
                            if (ownerHuman.nearestHuman != null)
                            {
                                TargetAI(ownerHuman.nearestHuman.transform.position - transform.position);
                            }
                            break;
                        case AIState.Hunting:
                            if (ownerHuman.nearestMole != null)
                            {
                                HuntingAI(ownerHuman.nearestMole.transform.position - transform.position);
                            }
                            break;
                    }
                    if (state == AIState.Idle && direction == Vector2.zero)
                    {
                        // IDLE: a timer at the full rate makes MovementAI pick a fresh heading at once.
                        movementDecisionTimer = movementDecisionRate;
                        MovementAI();
                    }
                }
            }
            // Eases the heading toward newDirection at a rate of 5 per second. lastDirection is
            // saved before normalizing, and a zero heading stays zero.
            direction = Vector2.Lerp(direction, newDirection, Time.deltaTime * 5f);
            if (direction != Vector2.zero)
            {
                lastDirection = direction;
            }
            direction.Normalize();

            boostTimer += Time.deltaTime;
            // Sprints on a cooldown redrawn as 3 or 4 seconds each time it fires; TargetAI can
            // also spend this cooldown early.
            if (boostTimer >= boostCoolDown)
            {
                boostTimer = 0;
                ownerHuman.Sprint();
                boostCoolDown = Random.Range(3, 5);
            }

            if (!ownerHuman.isAttacking && !ownerHuman.isPlayingPushEffect)
            {
                velocity = direction * ownerHuman.movementSpeed;
            }
            else
            {
                velocity = Vector2.zero;
            }
        }
    }
    /* AI Decisions */
    public void TargetAI(Vector2 targetdirection)
    {
        // Acts only when the nearest Human is within 12 units and this Human can attack. randomRun
        // is an integer 0 to 9, so "<= 4" is a 5 in 10 chance and "<= 2" a 3 in 10 chance.
        if (ownerHuman.nearestHuman!=null && Vector2.Distance(ownerHuman.nearestHuman.transform.position, transform.position) < 12f && ownerHuman.canAttack)
        {
            // Flees from the player while the player's immunity timer is still below the immunity
            // cooldown.
            if (ownerHuman.nearestHuman == GameManager.Instance.player && GameManager.Instance.player.immunityTimer < GameManager.Instance.immunityCooldown)
            {
                newDirection = -targetdirection;
                newDirection.Normalize();
            }
            else if (ownerHuman.hammerSize <= ownerHuman.nearestHuman.hammerSize)
            {
                // With an equal or smaller hammer, half the time (and only if the target is not
                // attacking) it closes in and aims for 0.3 to 0.8 s before trying to hit.
                // Otherwise it turns away for 0.4 to 1 s without attacking.
                randomRun = Random.Range(0, 10);
                if (randomRun <= 4f && !ownerHuman.nearestHuman.isAttacking)
                {
                    if (!ownerHuman.nearestHuman.isDead)
                    {
                        newDirection = targetdirection;
                        newDirection.Normalize();
                        StartCoroutine(AttackTurner(Random.Range(0.3f, 0.8f), true));
                    }
                    else
                    {
                        // When the target is dead, it backs off 3 in 10 times and otherwise still
                        // advances.
                        randomRun = Random.Range(0, 10);
                        if (randomRun <= 2f)
                        {
                            newDirection = -targetdirection;
                            newDirection.Normalize();
                            StartCoroutine(AttackTurner(Random.Range(0.4f, 1f), false));
                        }
                        else
                        {
                            newDirection = targetdirection;
                            newDirection.Normalize();
                            StartCoroutine(AttackTurner(Random.Range(0.3f, 0.8f), true));
                        }
                    }
                }
                else
                {
                    newDirection = -targetdirection;
                    newDirection.Normalize();
                    StartCoroutine(AttackTurner(Random.Range(0.4f, 1f), false));
                }
            }
            else if (ownerHuman.hammerSize > ownerHuman.nearestHuman.hammerSize)
            {
                // With a bigger hammer it always advances on a living target and aims longer, 0.6
                // to 1.2 s.
                if (!ownerHuman.nearestHuman.isDead)
                {
                    newDirection = targetdirection;
                    newDirection.Normalize();
                    StartCoroutine(AttackTurner(Random.Range(0.6f, 1.2f), true));
                }
                else
                {
                    randomRun = Random.Range(0, 10);
                    // Against a dead target, half the time it spends a ready sprint instead,
                    // leaving newDirection unchanged.
                    if (randomRun <= 4f && boostTimer >= boostCoolDown)
                    {
                        boostTimer = 0;
                        boostCoolDown = Random.Range(3, 5);
                        ownerHuman.Sprint();
                    }
                    else
                    {
                        newDirection = targetdirection;
                        newDirection.Normalize();
                        StartCoroutine(AttackTurner(Random.Range(0.6f, 1.2f), true));
                    }
                }
            }
        }
    }
    public void HuntingAI(Vector2 targetdirection)
    {
        // Acts only on a mole within 10 units while this Human can attack. Inside 4 units it
        // always closes in. Beyond that it closes in 9 in 10 times (randomRun 0 to 8) and
        // otherwise turns away for 0.1 to 0.2 s.
        if (ownerHuman.nearestMole != null && Vector2.Distance(ownerHuman.nearestMole.transform.position, transform.position) < 10f && ownerHuman.canAttack)
        {
            if (Vector2.Distance(ownerHuman.nearestMole.transform.position, transform.position) < 4f)
            {
                newDirection = targetdirection;
                newDirection.Normalize();
                StartCoroutine(HuntingTurner(Random.Range(0.1f, 0.15f), true));
            }
            else
            {
                randomRun = Random.Range(0, 10);
                if (randomRun <= 8f)
                {
                    newDirection = targetdirection;
                    newDirection.Normalize();
                    StartCoroutine(HuntingTurner(Random.Range(0.1f, 0.15f), true));
                }
                else
                {
                    newDirection = -targetdirection;
                    newDirection.Normalize();
                    StartCoroutine(HuntingTurner(Random.Range(0.1f, 0.2f), false));
                }
            }
        }
    }
    /// <summary>
    /// Holds isRotating for the aim time so the heading eases toward the mole. It then attacks only
    /// if asked to, still alive, attacking is allowed, and the mole is within 5.5 units and
    /// stopped.
    /// </summary>
    IEnumerator HuntingTurner(float aimTime, bool isAttacking)
    {
        isRotating = true;
        yield return new WaitForSeconds(aimTime);
        isRotating = false;
        if (isAttacking && !ownerHuman.isDead && ownerHuman.nearestMole != null && Vector2.Distance(ownerHuman.nearestMole.transform.position, transform.position) < 5.5f && ownerHuman.nearestMole.isStopped && ownerHuman.canAttack)
        {
            ownerHuman.Attack(false);
        }
    }
    public void HitDiglet(Vector2 targetdirection)
    {
        // Aims only at a diglet within 5 units; a diglet between 5 and 10 units away produces no
        // action.
        if (ownerHuman.nearestDiglet != null && Vector2.Distance(ownerHuman.nearestDiglet.transform.position, transform.position) < 10f && ownerHuman.canAttack)
        {
            if (Vector2.Distance(ownerHuman.nearestDiglet.transform.position, transform.position) < 5f)
            {
                newDirection = targetdirection;
                newDirection.Normalize();
                StartCoroutine(HitDigletTurner(Random.Range(0.1f, 0.15f)));
            }
        }
    }
    /// <summary>
    /// Pauses decisions for the aim time, then re-checks death, the 5 unit range and canAttack
    /// before attacking, since a diglet relocates after hiding.
    /// </summary>
    IEnumerator HitDigletTurner(float aimTime)
    {
        isRotating = true;
        yield return new WaitForSeconds(aimTime);
        isRotating = false;
        if (!ownerHuman.isDead && ownerHuman.nearestDiglet != null && Vector2.Distance(ownerHuman.nearestDiglet.transform.position, transform.position) < 5f && ownerHuman.canAttack)
        {
            ownerHuman.Attack(false);
        }
    }
    public void MovementAI()
    {
        // A fresh random heading is picked only once movementDecisionTimer has reached
        // movementDecisionRate; otherwise the current goal is kept.
        if (movementDecisionTimer >= movementDecisionRate)
        {
            GetNewPosition(false);
        }
        // A Human within 10 units overrides the wander heading with one pointing away from it. In
        // 3 of 10 cases the flight is also locked for 1 to 1.5 s through a non-attacking
        // AttackTurner.
        if (ownerHuman.nearestHuman != null && Vector2.Distance(ownerHuman.nearestHuman.transform.position, transform.position) < 10f)
        {
            newDirection = -(ownerHuman.nearestHuman.transform.position - ownerHuman.transform.position);
            newDirection.Normalize();
            randomRun = Random.Range(0, 10);
            if (randomRun <= 2f)
            {
                StartCoroutine(AttackTurner(Random.Range(1f, 1.5f), false));
            }
        }
    }
    public void GetNewPosition(bool turnBack)
    {
        // Random components in -1 to 1 are normalized into a unit heading, while turnBack instead
        // reverses the current direction. Either way the decision timer restarts.
        if (!turnBack)
        {
            horizontalMovement = Random.Range(-1f, 1f);
            verticalMovement = Random.Range(-1f, 1f);
            newDirection = new Vector2(horizontalMovement, verticalMovement);
        }
        else
        {
            newDirection = -direction;
        }
        newDirection.Normalize();
        movementDecisionTimer = 0;
    }
    /* External Commands */
    public void RunToPieces(Vector2 pieceDirection)
    {
        // Sets direction directly, skipping the easing. newDirection is untouched, so Update eases
        // back toward it unless a decision changes it. Resetting the timer defers the next random
        // wander heading.
        movementDecisionTimer = 0;
        direction = pieceDirection;
        direction.Normalize();
    }

    /* Private Commands */
    private void CheckBoundries()
    {
        // Only one bound is handled per frame, x before y, so a position out on both axes is
        // steered along x first.
        if (transform.position.x > GameManager.Instance.max_x_position)
        {
            newDirection = left;
            stateTimer = 1f;
        }
        else if (transform.position.x < GameManager.Instance.min_x_position)
        {
            newDirection = right;
            stateTimer = 1f;
        }
        else if (transform.position.y > GameManager.Instance.max_y_position)
        {
            newDirection = down;
            stateTimer = 1f;
        }
        else if (transform.position.y < GameManager.Instance.min_y_position)
        {
            newDirection = up;
            stateTimer = 1f;
        }
    }
    /// <summary>
    /// Locks decisions for the aim time, then attacks only if asked to, still alive, able to
    /// attack, and the nearest Human is within a reach that grows by 3 units per hammer size above
    /// the minimum. For example, with hammerSize one above minHammerSize the reach is 5.5 + 3 = 8.5
    /// units.
    /// </summary>
    IEnumerator AttackTurner(float aimTime, bool isAttacking)
    {
        isRotating = true;
        yield return new WaitForSeconds(aimTime);
        isRotating = false;
        if (isAttacking && !ownerHuman.isDead && ownerHuman.nearestHuman != null && Vector2.Distance(ownerHuman.nearestHuman.transform.position, transform.position) < (5.5f + (ownerHuman.hammerSize - GameManager.Instance.minHammerSize) * 3f) && ownerHuman.canAttack)
        {
            ownerHuman.Attack(false);
        }
    }
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // On bumping a Human it swings after 0.15 to 0.3 s if it can attack. Otherwise it turns
        // away from its nearest Human, which need not be the one it collided with.
        if (collision.gameObject.CompareTag("Human"))
        {
            if (ownerHuman.canAttack)
            {
                StartCoroutine(AttackHammer(Random.Range(0.15f, 0.3f)));
            }
            else if (ownerHuman.nearestHuman != null)
            {
                newDirection = -(ownerHuman.nearestHuman.transform.position - ownerHuman.transform.position);
                newDirection.Normalize();
                StartCoroutine(AttackTurner(Random.Range(0.15f, 0.3f), false));
            }
        }
    }
    /// <summary>
    /// Calls Attack after the delay without re-checking death or canAttack.
    /// </summary>
    IEnumerator AttackHammer(float time)
    {
        yield return new WaitForSeconds(time);
        ownerHuman.Attack(false);
    }
}
