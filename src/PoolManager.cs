using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named pools of prefab copies. A copy is active while in use and inactive while in its pool.
/// </summary>
public class PoolManager : MonoBehaviour {
	public static PoolManager Instance;

	[Serializable]
	public class Pool {
		public string name;
		public GameObject prefab;
		public int size;
		/// <summary>
		/// A respawning pool activates each despawned copy again after respawnDelay seconds, at
		/// the place where it was despawned; the copy's OnEnable chooses its new place.
		/// </summary>
		public bool respawn;
		public float respawnDelay;

		[NonSerialized]
		public List<GameObject> objects = new List<GameObject> ();
	}

	public List<Pool> pools;

	private Dictionary<GameObject, Pool> poolOfObject = new Dictionary<GameObject, Pool> ();
	private Dictionary<GameObject, Coroutine> pendingRespawns = new Dictionary<GameObject, Coroutine> ();

	void Awake () {
		if (Instance == null) {
			Instance = this;
		} else {
			Destroy (this);
		}
	}

	void Start () {
		foreach (Pool pool in pools) {
			for (int i = 0; i < pool.size; i++) {
				CreateObject (pool);
			}
		}
	}

	/// <summary>
	/// The copy is enabled once, as a new prefab instance is, then put away inactive.
	/// </summary>
	private GameObject CreateObject (Pool pool) {
		GameObject copy = Instantiate (pool.prefab);
		copy.SetActive (true);
		copy.SetActive (false);
		pool.objects.Add (copy);
		poolOfObject [copy] = pool;
		return copy;
	}

	public GameObject Spawn (string poolName) {
		Pool pool = GetPool (poolName);
		return Spawn (poolName, pool.prefab.transform.position, pool.prefab.transform.rotation);
	}

	/// <summary>
	/// Activates a free copy at the given place, making a new one when the pool has none free.
	/// </summary>
	public GameObject Spawn (string poolName, Vector3 position, Quaternion rotation) {
		Pool pool = GetPool (poolName);
		GameObject spawned = pool.objects.Find (x => !x.activeSelf && !pendingRespawns.ContainsKey (x));
		if (spawned == null) {
			spawned = CreateObject (pool);
		}

		spawned.transform.position = position;
		spawned.transform.rotation = rotation;
		spawned.SetActive (true);
		return spawned;
	}

	public void Despawn (GameObject pooledObject) {
		pooledObject.SetActive (false);

		Pool pool;
		if (poolOfObject.TryGetValue (pooledObject, out pool) && pool.respawn && !pendingRespawns.ContainsKey (pooledObject)) {
			pendingRespawns [pooledObject] = StartCoroutine (RespawnWithDelay (pooledObject, pool.respawnDelay));
		}
	}

	private IEnumerator RespawnWithDelay (GameObject pooledObject, float delay) {
		yield return new WaitForSeconds (delay);

		pendingRespawns.Remove (pooledObject);
		if (pooledObject != null && !pooledObject.activeSelf) {
			pooledObject.SetActive (true);
		}
	}

	private Pool GetPool (string poolName) {
		return pools.Find (x => x.name == poolName);
	}
}
