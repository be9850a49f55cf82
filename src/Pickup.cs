/*
 * Runs a collectable item in the world. It registers itself in static lists and syncs its physics
 * and rot timer over Photon. On the master it counts rot time until it swaps itself for
 * rottedPrefab. Collectors call CreateGFX for a visual copy and Consume to hand the object to
 * RecycleManager, and OnRecycling and OnReviveRecycled reset its state. Jitter plays a scale pulse
 * from ObjectManager's pickupFailCurve, and the body turns kinematic once it has touched the
 * GROUND layer and fallen asleep.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pickup : Item
{
	public enum PickupType { SEED, STRAWBERRY, GRAPE, LEMON, WATERMELON, RESOURCE, SHUTTLECOMPONENT, SCORE };

	public bool isSeed { get { return pickupType == PickupType.SEED; } }
	public bool isFruit { get { return !isSeed && !isResource; } }
	public bool isResource { get { return pickupType == PickupType.RESOURCE; } }
	public bool isScore { get { return pickupType == PickupType.SCORE; } }

	public static int healthRestore = 5;
	
	public bool recycleable = false;
	public GameObject gfxPrefab;

	internal bool consuming = false;
	
	public AudioClip sound;
	
	public bool noRotThisInstance = false;
	
	public int scoreValue;
	public int goldValue;

	public PickupType pickupType;

	internal bool addedToList = false;
	
	public static List<Pickup> allGems = new List<Pickup>();
	public static List<Pickup> allPickups = new List<Pickup>();

	IDictionary<Renderer, Color> baseColours;
	IDictionary<Renderer, float> baseRim;
		
	public float rotTime = 0f;
	public GameObject rottedPrefab;
	
	private int groundLayer;
	private bool hitGround = false;
	
	private Renderer[] renderers;
	
	void OnEnable() {
		if (sound) {
			AudioSource.PlayClipAtPoint(sound, transform.position);
		}
	}
	
	/// <summary>
	/// The write and read orders must match: rot time, kinematic flag, velocity, angular velocity,
	/// position, rotation.
	/// </summary>
	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		if (stream.isWriting) {
			stream.SendNext(rotTime);
			stream.SendNext(rigidbody.isKinematic);
			stream.SendNext(rigidbody.velocity);
			stream.SendNext(rigidbody.angularVelocity);
			stream.SendNext(transform.position);
			stream.SendNext(transform.rotation);
		}
		else {
			rotTime = (float) stream.ReceiveNext();
			rigidbody.isKinematic = (bool) stream.ReceiveNext();
			if (!rigidbody.isKinematic) {
				rigidbody.velocity = (Vector3) stream.ReceiveNext();
				rigidbody.angularVelocity = (Vector3) stream.ReceiveNext();
			}
			else {
				// A kinematic receiver still reads both velocities so the position and rotation
				// that follow line up, but it discards them.
				stream.ReceiveNext();
				stream.ReceiveNext();
			}
			rigidbody.position = (Vector3) stream.ReceiveNext();
			rigidbody.rotation = (Quaternion) stream.ReceiveNext();
		}
	}
	
	internal PhotonView photonView;
	
	public void Awake() {
		jitterStartScale = transform.localScale;
		
		// Appends a random number from 1 to 999, since the int overload excludes the upper bound.
		name = name + "-" + (UnityEngine.Random.Range(1,1000));
		
		photonView = GetComponent<PhotonView>();

		renderers = GetComponentsInChildren<Renderer>(true);
		
		baseColours = new Dictionary<Renderer, Color>();
		baseRim = new Dictionary<Renderer, float>();
		
		for (int i = 0; i < renderers.Length; i++) {
			if (renderers[i].material.HasProperty("_TintColor")) {
				baseColours[renderers[i]] = renderers[i].material.GetColor("_TintColor");
			}
			if (renderers[i].material.HasProperty("_RimPower")) {
				baseRim[renderers[i]] = renderers[i].material.GetFloat("_RimPower");
			}
		}
	
		if (IntroScene.instance) {
			Destroy(photonView);
		}

		// add this item to the "master" list of gems
		if (isResource) {
			 // The list is rebuilt rather than edited in place, dropping entries whose objects are
			 // destroyed, and a new list object then replaces the static reference.
			 List<Pickup> gems = new List<Pickup>();
			foreach (Pickup g in allGems) {
				if (g) gems.Add(g);
			}
			gems.Add(this);
			allGems = gems;
		}

		List<Pickup> pickups = new List<Pickup>();
		foreach (Pickup p in allPickups) {
			if (p) pickups.Add(p);
		}
		pickups.Add(this);
		allPickups = pickups;

		addedToList = true;
	}
	
	public void OnCollisionEnter(Collision c) {
		if (!hitGround && c.collider.gameObject.layer == groundLayer) {
			hitGround = true;
		}
	}
	
	public PickupGFX CreateGFX() {
		GameObject pg = RecycleManager.instance.InstantiateGameObject(gfxPrefab, transform.position, transform.rotation);
		
		PickupGFX pickupGfx = pg.GetComponent<PickupGFX>();
		// The visual copy carries the gold value, which PickupGFX pays out when beamed up or
		// collected immediately.
		pickupGfx.giveGold = goldValue;

		// Lets other components on this object adjust the new graphics, and no receiver is
		// required.
		SendMessage("OnPickupGFXCreated", pickupGfx, SendMessageOptions.DontRequireReceiver);
		
		return pickupGfx;
	}

	public void Consume() {
		RecycleManager.instance.Recycle(gameObject, true);
	}
	
	float lastBlissCheck = 0f;
	
	public void OnRecycling() {
		rotCount = 0f;
		noRotThisInstance = false;
		jittering = false;
		lastBlissCheck = 0;

		// Physics is reset so a revived pickup falls again instead of staying frozen where it last
		// settled.
		rigidbody.isKinematic = false;
		rigidbody.velocity = Vector3.zero;

		hitGround = false;

		if (alpha < 0) {
			alpha = 1f;
			UpdateAlpha();
		}
		
		consuming = false;
		gameObject.SetActive(false);
	}
	
	void UpdateAlpha() {
		for (int i = 0; i < renderers.Length; i++) {
			// Renderers show only when alpha is exactly 1, so the 0 and 1 values from Update's
			// blink toggle visibility rather than fade.
			renderers[i].gameObject.SetActive(alpha == 1f);
		}
	}
	
	public void OnReviveRecycled() {
		gameObject.SetActive(true);
	}		
	
	void Start() {
		groundLayer = LayerMask.NameToLayer("GROUND");
		
		// The jitter lasts as long as the last key time of pickupFailCurve, replacing the 0.5
		// second default.
		float t = ObjectManager.instance.pickupFailCurve.keys[ObjectManager.instance.pickupFailCurve.length - 1].time;
		jitterSpeed = t;
	}

	float rotCount = 0;
	
	public void Update() {
		// The master recycles pickups that fall below y = -20.
		if (transform.position.y < -20f && NetworkManager.isMaster) {
			Consume();
		}

		// While jittering, the scale follows the curve for jitterSpeed seconds, then snaps back to
		// the scale captured in Awake.
		if (jittering && NetworkManager.time - jitterStartTime < jitterSpeed) {
			float t = NetworkManager.time - jitterStartTime;
			transform.localScale = jitterStartScale * ObjectManager.instance.pickupFailCurve.Evaluate(t);
		}
		else if (jittering) {
			transform.localScale = jitterStartScale;
			jittering = false;
		}
		
		if (rotTime > 0f && !noRotThisInstance && NetworkManager.isMaster) {
			
			// Bliss is looked up at most once a second, and the last modifier is reused between
			// checks.
			if (NetworkManager.time - lastBlissCheck > 1f) {
				lastBlissCheck = NetworkManager.time;
				
				int bliss = BlissManager.instance.GetBoost(transform.position);
				
				rotBlissModifier = 1f;
				
				// Positive bliss halves the rot rate and negative bliss doubles it, so rotTime 20
				// takes 40 seconds under positive bliss.
				if (bliss > 0) {
					rotBlissModifier = 0.5f;
				}
				else if (bliss < 0) {
					rotBlissModifier = 2f;
				}
			}
			
			rotCount += rotBlissModifier * Time.deltaTime;
			
			// The blink phase is a fifth of rotTime, kept within 3 to 10 seconds: rotTime 20
			// blinks for its last 4 seconds, and rotTime 100 for its last 10.
			float timeToFlash = Mathf.Clamp(rotTime*0.2f, 3f, 10f);
			
			// The swap waits until rot time is used up and the blink is in its off state (alpha
			// 0), so the pickup vanishes on a hidden frame.
			if (rotCount > rotTime && alpha <= 0.1f) {
				if (rottedPrefab) {
					GameObject rg = RecycleManager.instance.InstantiateGameObject(rottedPrefab, transform.position, transform.rotation);
					
					GameEventManager.instance.OnMutate(this, rg.GetComponent<Item>());

					if (NetworkManager.connected && photonView) {
						PhotonView rotPhotonView = rg.GetComponent<PhotonView>();
						// Other clients build the rotted object with the same view ID, or 0 when
						// it has no PhotonView.
						photonView.RPC("RPCRot", PhotonTargets.Others, rotPhotonView ? rotPhotonView.viewID : 0);
					}
				}

				Consume();
			}
			else {
				if (rotCount > (rotTime-timeToFlash)) {
					// The sign of a sine gives a square wave, so alpha flips between 0 and 1 about
					// every 0.39 seconds (pi/8) of rot time.
					alpha = 0.5f + 0.5f*Mathf.Sign( Mathf.Sin( 8f*( rotCount-(rotTime-timeToFlash) ) ) );
					UpdateAlpha();
				}
				else if (alpha != 1) {
					alpha = 1f;
					UpdateAlpha();
				}
			}
		}

		// Once grounded and asleep the body turns kinematic, and OnRecycling turns physics back
		// on.
		if (hitGround && !rigidbody.isKinematic && (rigidbody.IsSleeping())) {
			rigidbody.isKinematic = true;
		}
	}
			
	[RPC]
	void RPCRot(int viewID) {
		GameObject rg = RecycleManager.instance.InstantiateGameObject(rottedPrefab, transform.position, transform.rotation, viewID);
		GameEventManager.instance.OnMutate(this, rg.GetComponent<Item>());
		Consume();
	}

	float jitterStartTime;
	float jitterSpeed = 0.5f;
	Vector3 jitterStartScale;

	float rotBlissModifier = 1f;
	float alpha = 1f;
	bool jittering = false;

	/// <summary>
	/// Calls made during a running jitter are ignored, so the pulse doesn't restart.
	/// </summary>
	public void Jitter() {
		if (!jittering) {
			jitterStartTime = NetworkManager.time;
			jittering = true;
		}
	}
}
