/*
 * A bubble grows over a given delay, then pops into a monster prefab, keeping a level's enemy
 * tally and network peers in step. SetSpawn sets the prefab and size, ShowBubble times the
 * initiate and grow animations, and Grow scales the collider and, with autopop, schedules Pop. On
 * the master, Pop spawns the monster and sends its view id to other clients, whose RPC calls
 * Pop(viewID) to spawn a copy with that id. enemyCounted matches each LogSpawn with Level to at
 * most one LogDisabled, and OnRecycling and OnReviveRecycled reset and re-register a pooled
 * bubble.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpawnBubble : Item {

	public Animation anim;
	internal GameObject spawnMe;
	
	internal bool autopop;
	
	bool enemyCounted;
	
	internal PhotonView photonView;

	internal float networkSpawnTime;

	public bool isEnemy = true;
	
	public Collider bubbleCollider;
	
	public void Awake(){
		photonView = GetComponent<PhotonView>();
	}
	
	public void Start(){
		// Appends a random number so bubble names differ in the hierarchy.
		name += " - " +Mathf.FloorToInt(Random.value * 100);

		if(isEnemy && Level.instance){
			enemyCounted = true;
			Level.instance.LogSpawn(this);
		}
		// In the intro scene at scene index below 2 the PhotonView is removed, so Pop skips its
		// RPC.
		if(IntroScene.instance && Application.loadedLevel < 2){
			Destroy(photonView);
		}
	}
	
	public void OnDisable(){
		if(enemyCounted){
			if(Level.instance){
					Level.instance.LogDisabled(this);
			}
			enemyCounted = false;
		}
	}

	internal bool noScore;
	
	public void SetSpawn(GameObject prefab, float delay){
		spawnMe = prefab;
		networkSpawnTime = NetworkManager.time + delay;

		// Size follows monsterSize, square-rooted above 1, e.g. 4 gives scale 2 while 0.5 stays
		// 0.5; prefabs without Stats get 1.
		float scale = 1;
		Stats stats = prefab.GetComponent<Stats>();
		if(stats != null){
			scale = stats.monsterSize;
			if(scale > 1){
				scale = Mathf.Sqrt(scale);
			}
		}
		
		transform.localScale = Vector3.one * scale;
	}

	internal bool waveSpawn = true;
	public string waveDebug = "STUFF HERE ABOUT WHAT SPAWNED ME";

	/// <summary>
	/// Total delay covers initiate plus grow; if under 0.1 s remains after initiate, the bubble
	/// pops at once (with autopop) or waits for an explicit Pop.
	/// </summary>
	public void ShowBubble(float delay){
		anim.Play("initiate");
		delay -= anim["initiate"].length;
		
		if(delay < 0.1f){
			if(autopop){
				Pop();
			}
			return;
		}
		
		float waiter = 0;
		
		// Grow is capped at 30 s; any extra becomes a wait before it starts.
		if(delay > 30){
			waiter = delay - 30;
			delay = 30;
		}
		
		// E.g. delay 45 with a 1 s initiate leaves 44: waiter 14, grow stretched to 30 s, Grow
		// invoked after 15 s, so it ends at 45.
		float speed = anim["grow"].length / delay;
		anim["grow"].speed = speed;

		Invoke("Grow", anim["initiate"].length + waiter);
	}

	void Grow(){
		// Skipped if the bubble was deactivated while waiting.
		if (gameObject.activeInHierarchy) {
			anim.Play("grow", PlayMode.StopAll);
			float totalLength = anim ["grow"].length / (anim ["grow"].speed);
			StartCoroutine("GrowCollider", totalLength);
			if(autopop)
				Invoke ("Pop", totalLength);
		}
	}

	/// <summary>
	/// Scales the collider's transform from zero to full size over the grow duration, one step per
	/// frame.
	/// </summary>
	IEnumerator GrowCollider(float duration){
		float t = 0;
		while (t < duration) {
			bubbleCollider.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t/ duration);
			yield return null;
			t+= Time.deltaTime;
		}
	}
	public GameObject popFX;
		
	public GameObject Pop(){
		bubbleCollider.enabled = false;

		// Only the master spawns the monster; other clients spawn through RPCPopBubble.
		if(NetworkManager.isMaster){
			// Stays 0 when the spawned object has no PhotonView.
			int viewID = 0;
			GameObject go = RecycleManager.instance.InstantiateGameObject(spawnMe, transform.position, transform.rotation);
			AI ai = go.GetComponent<AI>();
			if(NetworkManager.connected && photonView){

				PhotonView ourView = go.GetComponent<PhotonView>();
				if(ourView){
					viewID = ourView.viewID;
				}		
				photonView.RPC("RPCPopBubble", PhotonTargets.Others, viewID);		
			}

			if(spawnedBy){
				spawnedBy.SendMessage("OnSpawnBubblePop", go, SendMessageOptions.DontRequireReceiver);
			}
			// The spawned prefab needs an AI component.
			ai.spawnedBy = spawnedBy;

			if(noScore){
				ai.noScoreThisTime = true;
			}

			anim.Play("burst");
			// The bubble is recycled once the burst animation ends.
			Invoke ("Consume", anim ["burst"].length);

			RecycleManager.instance.InstantiateGameObject(popFX, transform.position, transform.rotation);
			return go;
		}
		return null;
	}

	

	/// <summary>
	/// Client side of a pop: spawns the prefab with the master's view id so both sides refer to one
	/// networked object, and releases this bubble's enemy count.
	/// </summary>
	public GameObject Pop(int viewID){
		
		bubbleCollider.enabled = false;
		
		GameObject go = RecycleManager.instance.InstantiateGameObject(spawnMe, transform.position, transform.rotation, viewID);
		AI ai = go.GetComponent<AI>();
		if(spawnedBy){
			spawnedBy.SendMessage("OnSpawnBubblePop", go, SendMessageOptions.DontRequireReceiver);
		}
		ai.spawnedBy = spawnedBy;
		
		
		anim.Play("burst");
		Invoke ("Consume", anim ["burst"].length);
		
		RecycleManager.instance.InstantiateGameObject(popFX, transform.position, transform.rotation);
		
		if(noScore){
			ai.noScoreThisTime = true;
		}
		
		if(enemyCounted){
			if(Level.instance){
				Level.instance.LogDisabled(this);
			}
			enemyCounted = false;
		}		
		
		return go;
	}
	
	[RPC]
	void RPCPopBubble(int viewID){
		Pop (viewID);
	}
	
	public void Consume(){
		RecycleManager.instance.Recycle (gameObject);
	}
	
	/// <summary>
	/// Returns the bubble to a fresh state for reuse: releases the enemy count, rewinds animations
	/// and clears pop settings and spawner.
	/// </summary>
	public void OnRecycling(){
		if(enemyCounted){
			if(Level.instance)
				Level.instance.LogDisabled(this);
			enemyCounted = false;
		}
		
		anim.Stop ();
		anim.Rewind ("initiate");
		anim.Rewind ("grow");
		autopop = false;
		noScore = false;
		spawnedBy = null;
	}
	
	/// <summary>
	/// Re-registers a reused enemy bubble with Level unless already counted.
	/// </summary>
	public void OnReviveRecycled(){
		if(isEnemy && Level.instance && !enemyCounted){
			enemyCounted = true;
			Level.instance.LogSpawn(this);
		}
	}

	/// <summary>
	/// Told of each pop through OnSpawnBubblePop and passed on to the spawned AI.
	/// </summary>
	public GameObject spawnedBy;

	
}
