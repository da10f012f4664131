/*
 * Runs a mole that pops up at random spots. ChangePosition places it inside the arena bounds and
 * Reveal shows the head and enables its trigger. GetLost then hides it after 1.5 to 2.5 s, and
 * ChangePositionWithDelay relocates it 0.3 s later, restarting the cycle. A Human entering the
 * trigger cuts the wait short through the same hide-and-relocate path, while Die awards score and
 * plays a colored hit effect that hides itself when it completes. The Animator runs only while the
 * head is on screen.
 */
using UnityEngine;
using Spine.Unity;
using System.Collections;
using Spine;

public class Diglet : MonoBehaviour
{
    public Color digletColor;
    float firstPosZ = 3f;
    float outPosZ = 1.5f;
    float speedFactor = 2f;
    [SerializeField]
    public GameObject head;
    private Animator animator;
    public SkeletonAnimation hitEffectAnimation;
    private GameObject hitEffect;
    private BoxCollider2D thisCollider;
    private Vector3 firstRotation = new Vector3(-90, 0f, 0);
    private Vector3 outRotation = new Vector3(-60, 0f, 0);
    private float timer;
    private float waitTime;
    private Vector3 spawnPosition;
    private Rigidbody2D rgbd;
    private Coroutine getLostCoroutine;
    private WaitForSeconds wfs = new WaitForSeconds(0.3f);
    private Renderer headRenderer;
    private int numberOfPieces;
    private GameObject[] pieceList;
    private float baseDegree, degree;
    private Vector3 dragPositionVector;
    private Vector3 tempPiecePosition;
    private void Awake()
    {
        rgbd = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        headRenderer = head.GetComponent<Renderer>();
        hitEffect = hitEffectAnimation.gameObject;
        thisCollider = GetComponent<BoxCollider2D>();
        // The collider stays off until Reveal, so nothing can trigger it before the head appears.
        thisCollider.enabled = false;
    }
    private void Start()
    {
        // Integer range 0 to 9, so 7 in 10 diglets scatter pieces when they start.
        if (Random.Range(0, 10) < 7)
        {
            DivideIntoPieces(Vector3.one.normalized);
        }
        hitEffectAnimation.state.Complete += HitEffectState_Complete;
        hitEffectAnimation.Skeleton.SetColor(digletColor);
        hitEffect.SetActive(false);
        ChangePosition();
    }
    private void Update()
    {
        // The Animator runs only while the head is visible, and Reveal and GetLost likewise
        // trigger animations only when visible.
        if (headRenderer.isVisible)
        {
            if (!animator.enabled)
            {
                animator.enabled = true;
            }
        }
        else
        {
            if (animator.enabled)
            {
                animator.enabled = false;
            }
        }
    }
    private void HitEffectState_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.name == "animation")
        {
            hitEffect.SetActive(false);
        }
    }
    private void Reveal()
    {
        head.SetActive(true);
        thisCollider.enabled = true;
        // Clears any Out trigger still pending from the last hide before In plays.
        animator.ResetTrigger("Out");
        if (headRenderer.isVisible)
        {
            animator.Play("In");
        }
        waitTime = Random.Range(1.5f, 2.5f);
        getLostCoroutine = StartCoroutine(GetLost());
    }
    IEnumerator GetLost()
    {
        yield return new WaitForSeconds(waitTime);
        // The trigger is turned off a frame before Out is set, so a Human can no longer hit it
        // while it goes down.
        thisCollider.enabled = false;
        yield return null;
        if (headRenderer.isVisible)
        {
            animator.SetTrigger("Out");
        }
        StartCoroutine(ChangePositionWithDelay());
    }
    IEnumerator ChangePositionWithDelay()
    {
        yield return wfs;
        ChangePosition();
    }
    public void Die(Human killingHuman)
    {
        // Awards a quarter of minHammerSize. The head hides and the hit effect plays once, and
        // HitEffectState_Complete turns the effect off when it ends.
        killingHuman.GainScore(GameManager.Instance.minHammerSize * 0.25f, false, true);
        thisCollider.enabled = false;
        head.SetActive(false);
        hitEffect.SetActive(true);
        hitEffectAnimation.state.SetAnimation(0, "animation", false);
    }
    private void ChangePosition()
    {
        // Keeps spawn points 7 units inside each arena bound, at depth firstPosZ.
        spawnPosition = new Vector3(Random.Range(GameManager.Instance.min_x_position + 7f, GameManager.Instance.max_x_position - 7f),
                                Random.Range(GameManager.Instance.min_y_position + 7f, GameManager.Instance.max_y_position - 7f), firstPosZ);
        transform.position = spawnPosition;
        Reveal();
    }
    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Human"))
        {
            // Stops the pending GetLost so it cannot hide and relocate the diglet a second time.
            if (getLostCoroutine != null)
            {
                StopCoroutine(getLostCoroutine);
            }
            thisCollider.enabled = false;
            if (headRenderer.isVisible)
            {
                animator.SetTrigger("Out");
            }
            StartCoroutine(ChangePositionWithDelay());
        }
    }
    // dig crushing animation
    public void DivideIntoPieces(Vector3 divideDirection)
    {
        // Integer Random.Range gives 4 or 5 pieces, and integer division makes baseDegree 36 or
        // 30.
        numberOfPieces = Random.Range(4, 6);
        pieceList = new GameObject[numberOfPieces];
        baseDegree = 180 / (numberOfPieces + 1);
        tempPiecePosition = transform.position;
        for (int i = 0; i < numberOfPieces; i++)
        {
            pieceList[i] = PoolManager.Instance.Spawn("Piece", tempPiecePosition, Quaternion.identity);
            degree = baseDegree * i;
            pieceList[i].transform.GetComponent<SpriteRenderer>().color = GameManager.Instance.GetRandomColor();
            // The sign flips each piece, so pieces alternate sides; with 4 pieces the angles from
            // divideDirection are 0, -36, 72 and -108 degrees.
            dragPositionVector = Quaternion.Euler(0f, 0f, degree * Mathf.Pow(-1, i)) * divideDirection;
            pieceList[i].GetComponent<Rigidbody2D>().AddForce(dragPositionVector * 500f * Random.Range(1.5f, 2f));
        }
    }
}
