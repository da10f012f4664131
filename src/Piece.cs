/*
 * Drives a pooled pickup. Each frame it is stopped outside the arena bounds and, after 10 s,
 * returned to the pool once off screen. A living Human that touches it gains score and the piece
 * is despawned at once.
 */
using UnityEngine;

public class Piece : MonoBehaviour
{
    private float timer;
    private SpriteRenderer sprt;
    private Human collidedHuman;
    private Rigidbody2D rgbd;

    void Awake()
    {
        sprt = GetComponent<SpriteRenderer>();
        rgbd = GetComponent<Rigidbody2D>();
    }

    void Update()
    {
        timer += Time.deltaTime;
        // Despawning needs both conditions, so a piece still on screen after 10 s keeps counting
        // and goes on the first frame it is invisible.
        if (timer > 10f)
            if (!sprt.isVisible)
            {
                // The timer is cleared before despawning because the pooled object keeps its field
                // values when it is reused.
                timer = 0f;
                PoolManager.Instance.Despawn(this.gameObject);
            }
        if (isHitBorder())
        {
            // Only velocity is cleared; the piece is not moved back inside the bounds.
            rgbd.velocity = Vector2.zero;
        }
    }


    private bool isHitBorder()
    {
        if (transform.position.x < GameManager.Instance.min_x_position)
        {
            return true;
        }
        if (transform.position.x > GameManager.Instance.max_x_position)
        {
            return true;
        }
        if (transform.position.y < GameManager.Instance.min_y_position)
        {
            return true;
        }
        if (transform.position.y > GameManager.Instance.max_y_position)
        {
            return true;
        }
        return false;
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Human"))
        {
            // The tagged collider sits on a child, and the Human component is taken from its
            // parent.
            collidedHuman = other.transform.parent.GetComponent<Human>();
            if (!collidedHuman.isDead)
            {
                timer = 0f;
                // The score gained is a tenth of minHammerSize; for example, 5 gives 0.5.
                collidedHuman.GainScore(GameManager.Instance.minHammerSize * 0.1f, false, false);
                collidedHuman = null;
                PoolManager.Instance.Despawn(this.gameObject);
            }
        }

    }

}
