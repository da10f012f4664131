/*
 * Resolves what a hammer's trigger hits, checking the tag and then the matching component to pick
 * human, Diglet or Mole handling. The owner is cached on enable, and every hit sends pieces along
 * the normalized direction from the hammer to the target. Hits on Diglets or Moles by the player's
 * hammer also raise GameManager counters.
 */
using UnityEngine;

public class Hammer : MonoBehaviour 
{
	private Human ownerHuman;
	private Human collidedHuman;
	private Vector3 pieceDirection;
	private Mole collidedMole;
	private Diglet collidedDiglet;

	private void OnEnable()
	{
		// The owner must sit exactly three transforms up, or ownerHuman is null and later hits
		// throw.
		ownerHuman = transform.parent.parent.parent.GetComponent<Human>();
	}

	private void OnTriggerEnter2D (Collider2D other) 
	{
		// Matches only Human-tagged colliders without their own Human component; the Human is then
		// read from the parent.
		if (other.CompareTag("Human") && !other.gameObject.GetComponent<Human>())
		{
			collidedHuman = other.transform.parent.GetComponent<Human>();
			// Hits on the owner's own body, or where either human is dead, change nothing.
			if (collidedHuman.isDead || ownerHuman.isDead || collidedHuman == ownerHuman)
				return;
			collidedHuman.hammerCollider.SetActive(false);
			ownerHuman.GainScore(collidedHuman.hammerSize,true,true);
			pieceDirection = collidedHuman.transform.position - transform.position;
			collidedHuman.DivideIntoPieces(pieceDirection.normalized);
			collidedHuman.Die(ownerHuman.transform.position, ownerHuman.name);
		}
		else if (other.CompareTag("Diglet") && other.gameObject.GetComponent<Diglet>())
		{
			if (ownerHuman == GameManager.Instance.player)
			{
				GameManager.Instance.playerLittleWormHitCount += 1;
			}
			collidedDiglet = other.gameObject.GetComponent<Diglet>();
			pieceDirection = collidedDiglet.transform.position - transform.position;
			collidedDiglet.DivideIntoPieces(pieceDirection.normalized);
			collidedDiglet.Die(ownerHuman);
		}
		else if (other.CompareTag("Mole") && other.transform.parent.GetComponent<Mole>())
		{
			if (ownerHuman == GameManager.Instance.player)
			{
				GameManager.Instance.playerBigWormHitCount += 1;
			}
			collidedMole = other.transform.parent.GetComponent<Mole>();
			pieceDirection = collidedMole.transform.position - transform.position;
			// Moles take damage rather than dying outright.
			collidedMole.TakeDamage(ownerHuman);
			collidedMole.DivideIntoPieces(pieceDirection.normalized);
		}
	}
}
