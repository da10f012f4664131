using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Knows every human, diglet and mole of the arena and answers the bots' nearest-target queries
/// with the nearest active one, measured on the ground plane (x, y), or null when there is none.
/// </summary>
public class AIManager : MonoBehaviour {
	public static AIManager Instance;

	public List<Human> humans = new List<Human> ();
	public List<Diglet> diglets = new List<Diglet> ();
	public List<Mole> moles = new List<Mole> ();

	void Awake () {
		if (Instance == null) {
			Instance = this;
		} else {
			Destroy (this);
		}
	}

	/// <summary>
	/// Skips the human named requesterName (the one asking) and, with onlyAlive, dead ones.
	/// </summary>
	public Human RequestClosestHuman (Vector3 position, string requesterName, bool onlyAlive) {
		return Closest (humans, position, x => x.humanName != requesterName && !(onlyAlive && x.isDead));
	}

	public Transform RequestClosestDiglet (Vector3 position) {
		Diglet diglet = Closest (diglets, position, null);
		return diglet != null ? diglet.transform : null;
	}

	public Mole RequestClosestMole (Vector3 position) {
		return Closest (moles, position, null);
	}

	private static T Closest<T> (List<T> candidates, Vector3 position, Predicate<T> isWanted) where T : Component {
		T closest = null;
		float closestDistance = float.MaxValue;

		foreach (T candidate in candidates) {
			if (candidate == null || !candidate.gameObject.activeInHierarchy || (isWanted != null && !isWanted (candidate))) {
				continue;
			}
			float dx = candidate.transform.position.x - position.x;
			float dy = candidate.transform.position.y - position.y;
			if (dx * dx + dy * dy < closestDistance) {
				closestDistance = dx * dx + dy * dy;
				closest = candidate;
			}
		}
		return closest;
	}
}
