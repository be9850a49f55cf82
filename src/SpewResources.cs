/*
 * Scatters fruit and resource pickups around this object once the level starts, and again at
 * jittered intervals when spewEveryNSeconds is positive. Update starts a one-time coroutine that
 * spews strawberries and then diamonds in sequence before arming the repeat timer; later repeats
 * run both coroutines side by side. Only the network master spawns, and on a connected game each
 * spawn is mirrored through NetworkManager. SetNoScore ends any spew loop at its next item.
 */
using UnityEngine;
using System.Collections;

public class SpewResources : MonoBehaviour {
	private float timer;
	public int strawberries;
	public int diamonds;
	private bool spewing;
	public float probability = 1.0f;
	private bool noScoreThisTime;
	private bool midSpew;
	[Comment("-1 only spews at spawn")]
	public float spewEveryNSeconds = -1;
	
	/// <summary>
	/// Resets the per-life flags, so the next Update spews again and scoring is allowed.
	/// </summary>
	void OnReviveRecycled() {
		spewing = false;
		noScoreThisTime = false;
	}
	
	public void SetNoScore() {
		noScoreThisTime = true;
	}
	
	void OnDestroy() {
		if (midSpew) {
			Debug.LogError(name + " - resource thing destroyed but not finished");
		}
	}

	/// <summary>
	/// Returns -1 for repeating spewers; otherwise it estimates the one-time spew length, e.g. 3
	/// diamonds and 50 strawberries give 0.2 + max(0.6, 1.0) = 1.2 seconds.
	/// </summary>
	public float GetDuration() {
		if (spewEveryNSeconds > 0) {
			return -1;
		} else {
			return 0.2f + Mathf.Max(diamonds*0.2f, strawberries*0.02f);
		}
	}
	
	IEnumerator ScatterOnInstantiate() {
		if (!Level.instance.Started()) {
			yield return null;
		}
		yield return StartCoroutine(ScatterStrawberries(strawberries));
		yield return StartCoroutine(ScatterDiamonds(diamonds));

		if (spewEveryNSeconds > 0) {
			timer = NetworkManager.time + spewEveryNSeconds;
		}
	}
	
	void Update () {
		if (!Level.instance.Started() || Level.instance.Ended()) {
			return;
		}
		if (!spewing) {
			spewing = true;
			// Blocks the periodic spew until ScatterOnInstantiate arms the real timer after the
			// first spew.
			timer = float.MaxValue;
			StartCoroutine(ScatterOnInstantiate());
		}
		if (spewEveryNSeconds > 0 && NetworkManager.isMaster) {
			if (NetworkManager.time > timer) {
				StartCoroutine(ScatterDiamonds(diamonds));
				StartCoroutine(ScatterStrawberries(strawberries));
				// The next spew comes after spewEveryNSeconds plus up to ±15% jitter; e.g. 10
				// seconds gives 8.5 to 11.5 seconds.
				timer = NetworkManager.time + spewEveryNSeconds + (Random.value-0.5f)*spewEveryNSeconds*0.3f;
			}	
		}
	}
		
	IEnumerator ScatterStrawberries(int _s) {
		// A failed probability roll halves the count (5 gives 2), and the count never drops below
		// one.
		int s = Mathf.Max(1, Random.value <= probability ? _s : (int)(_s * 0.5f));
		if (NetworkManager.isMaster && _s > 0) {
			// Repeating spewers stay quiet while fields are frozen; one-time spews still run.
			if (Level.instance.fieldsFrozen == true && spewEveryNSeconds > 0f) {
				yield break;
			}
			for (int i=0; i<s; i++) {
				if (noScoreThisTime) {
					yield break;
				}
				// Picks a random horizontal direction, with degrees converted to radians for Sin
				// and Cos.
				float angle = Random.value*360.0f*Mathf.PI/180.0f;
				float x = Mathf.Sin(angle);
				float z = Mathf.Cos(angle);
				
				// After the 2x scale below, the launch velocity is 4 upward and 2 outward.
				Vector3 force = new Vector3(x, 2, z);
				GameObject go = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.fruitPrefab.gameObject, transform.position + Vector3.up, Quaternion.identity);
				go.rigidbody.isKinematic = false;
				go.rigidbody.useGravity = true;
				go.rigidbody.AddForce(2 * force, ForceMode.VelocityChange);
				Pickup pickup = go.GetComponent<Pickup>();
				if (NetworkManager.connected) {
					NetworkManager.instance.NetworkScatterFruit(transform.position + Vector3.up, pickup.photonView.viewID, force, -1);
				}
				
				AudioSource.PlayClipAtPoint(SoundManager.instance.dropSeed, transform.position);
				GameEventManager.instance.OnSpawnFruit(pickup);

				yield return new WaitForSeconds(0.02f);
			}
		}
	}
	
	IEnumerator ScatterDiamonds(int _s) {
		if (NetworkManager.isMaster && _s > 0) {
			// A failed probability roll leaves a single diamond.
			int s = Random.value <= probability ? _s : 1;
			if (Level.instance.fieldsFrozen == true && spewEveryNSeconds > 0f) {
				yield break;
			}
			// OnDestroy reads this flag to report a diamond loop that has not finished.
			midSpew = true;
			// The jackpot sound plays only for one-time spewers, with the value exactly -1.
			if (spewEveryNSeconds == -1f) {
				AudioSource.PlayClipAtPoint(GameGUIManager.instance.corpseWinJackpot, transform.position);
			}
			for (int i=0; i<s; i++) {
				if (noScoreThisTime) {
					yield break;
				}
				Pickup pickup = ObjectManager.instance.resourcePickup;
				Vector3 pos = transform.position + McTools.OnUnitCircle();
				GameObject go = RecycleManager.instance.InstantiateGameObject(pickup.gameObject, pos, Quaternion.identity);
				Pickup p = go.GetComponent<Pickup>();
				GameEventManager.instance.OnSpawnResource(p);
				
				if (NetworkManager.connected) {
					PhotonView view = go.GetComponent<PhotonView>();
					// Sends view ID 0 when the spawned object has no PhotonView.
					int viewID = 0;
					if (view) {
						viewID = view.viewID;
					}
					NetworkManager.instance.NetworkScatterResource(pos, viewID);
				}
				yield return new WaitForSeconds(0.2f);
			}
			midSpew = false;
		}
	}
}
