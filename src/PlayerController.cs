/*
 * A single-instance player controller that turns axis input into rigidbody velocity and body
 * rotation each frame while the player lives. It also adds to the game's survival timers and fills
 * the sprint cooldown image. Input and facing are skipped while the Human attacks or plays its
 * push effect.
 */
using UnityEngine;
using UnityEngine.UI;
using CnControls;
public class PlayerController : MonoBehaviour
{
    public static PlayerController Instance;

    public Camera gameCamera;
    public Human playerHuman;
    [SerializeField]
    public float minZoomValue;
    [SerializeField]
    public float initialZoomFactor;
    public float maxDirectionMagnitude;
    public float directionMagnitude;
    private float angle;

    private float horizontalMovement;
    private float verticalMovement;

    public bool isStartingFromRevive;
    public bool isBoosting;
    public Vector3 mouseToWorldPosition;
    public Vector2 velocity;
    public Vector2 direction;
    public Vector2 lastDirection;
    public TextMesh deadText;

    private Vector3 cross;
    public Image sprintCooldownImage;
    public Image sprintIconImage;
    public Color lowAlphaWhite;
    private Rigidbody2D rb2D;

    public int maxComboCount;

    void Awake()
    {
        rb2D = GetComponent<Rigidbody2D>();
        if (Instance == null)
        {
            // The first instance claims the static reference, and later ones remove their own
            // component; the GameObject itself remains.
            Instance = this;
        }
        else Destroy(this);

        // Sorting order 10 draws the dead text above lower-ordered sprites.
        deadText.GetComponent<MeshRenderer>().sortingOrder = 10;
    }
    void OnEnable()
    {
        deadText.gameObject.SetActive(false);
        horizontalMovement = 0;
        verticalMovement = 0;
        // The player faces down whenever the object is enabled.
        lastDirection = Vector2.down;
        cross = Vector3.zero;
        velocity = Vector2.zero;
        angle = 0f;
    }

    void Update()
    {
        if (!playerHuman.isDead)
        {
            GameManager.Instance.playerDieTime += Time.deltaTime;
            GameManager.Instance.lastGameTime += Time.deltaTime;
            if (!playerHuman.isAttacking && !playerHuman.isPlayingPushEffect)
            {
                MovementInput();
                // Vector2.Angle is unsigned (0 to 180), so the sign of the cross product's z
                // selects the lower half. For example, down (0,-1) gives 90, then z = -1 gives
                // 270, and the +90 offset gives 360, which is zero rotation.
                cross = Vector3.Cross(new Vector2(1, 0), lastDirection);
                angle = Vector2.Angle(new Vector2(1, 0), lastDirection);
                if (cross.z < 0)
                    angle = 360 - angle;

                angle += 90;
                if (playerHuman.body.rotation.z != angle)
                    playerHuman.body.rotation = Quaternion.Euler(0, 0, angle);
                rb2D.velocity = velocity;
            }

            // The fill is the remaining cooldown over the full cooldown: 1.5 of 3 fills half.
            sprintCooldownImage.fillAmount = playerHuman.sprintCooldown / GameManager.Instance.sprintCooldown;
        }
    }

    private void MovementInput()
    {
        horizontalMovement = CnInputManager.GetAxisRaw("Horizontal");
        verticalMovement = CnInputManager.GetAxisRaw("Vertical");

        direction = new Vector2(horizontalMovement, verticalMovement);
        // Normalizing keeps diagonal input at unit length, so (1,1) becomes about (0.707,0.707)
        // and moves no faster than a single axis.
        direction.Normalize();

        // The last non-zero direction is kept so the body keeps facing its last heading when input
        // is released.
        if (direction != Vector2.zero)
        {
            lastDirection = direction;
        }
        velocity = direction * playerHuman.movementSpeed;
    }

    /// <summary>
    /// Restores stored score and sizes, then rebuilds the body and hammer from them.
    /// </summary>
    public void GetPreviousLevel(int score, float headSize, float hammerSize)
    {
        playerHuman.score = score;
        playerHuman.headSize = headSize;
        playerHuman.hammerSize = hammerSize;
        playerHuman.UpdateBody();
        playerHuman.UpdateHammer();
    }
}
