/*
 * Drives a pooled projectile that explodes when its fuse runs out or on contact, dealing area
 * damage and spawning effects before going back to the pool. A contact only sets a flag, and the
 * explosion itself runs in the following Update. Recycle can hold the hidden, frozen body for a
 * second so an attached trail can finish.
 */
using UnityEngine;
using System.Collections;

public class Bomb : Projectile
{
	private bool boom;
	public float radius = 2;
	public GameObject explosionEffects;
	public GameObject scorchEffects;
	
	public bool volatileBomb;
	
	public bool orientToSpeed;
	
	public float fuseTime = 4;		// > 0 time until the projectile explodes, 0 or < 0, not booms, not timed, only explode on collide
	
	public TrailRenderer trailRenderer;
	public float timeBetweenExplosionAndDestructionOfObject = 5;
	
	public Renderer bombRenderer;
	
	bool recycling;
	
	public bool delayRecycling;
	
	/// <summary>
	/// Readies a reused bomb: clears the recycling lock, shows and unfreezes the body, and restarts
	/// the fuse coroutine.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
	
		recycling = false;
		
		if (bombRenderer)
			bombRenderer.enabled = true;
		
		rigidbody.isKinematic = false;
		
		StartCoroutine(Start());
	}
	
	IEnumerator Start()
	{
		if (sound)
		{
			sound.Play("start");
			if (loopSound)
				loopSound.Play();
		}

		if (fuseTime > 0)
		{
			Invoke ("Explode", fuseTime);
		}
			
		// With the collider off for 0.2 seconds, no trigger contact is registered right after
		// launch.
		if (collider)
		{
			collider.enabled = false;
			
			yield return new WaitForSeconds(0.2f);
			
			collider.enabled = true;
		}
		
		yield return null;
	}
	
	public void OnTriggerEnter(Collider coll)
	{
		if (recycling)
			return;
		
		if (coll.isTrigger)
			return;
		
		if (!boom)
		{
			Rigidbody r = coll.attachedRigidbody;
			
			if (!r)
				r = coll.rigidbody;
			
			if (r && owner && r.transform == owner.transform)
				return;
			
			if (r && ((1 << r.gameObject.layer) & ignore.value) != 0)
				return;
			
			// A volatile bomb goes off on any contact that is not ignored, even one without a
			// rigidbody; otherwise the body must be on an affected layer.
			if (volatileBomb)
			{
				boom = true;
			}
			else if (r)
			{
				var check = (1 << r.gameObject.layer) & affect.value;
				if (check != 0)
				{
					boom = true;
				}
			}
		}
	}
	
	void Update()
	{
		if (recycling)
			return;
		
		if (orientToSpeed)
			transform.LookAt(transform.position + rigidbody.velocity);
		
		ShowBlissIndicator();
		
		if (boom)
		{
			Explode();
		}
	}
	
	void Explode()
	{
		// Cancelling the pending fuse Invoke stops a contact explosion from being followed by a
		// second, timed one.
		CancelInvoke();
		
		AreaDamage(radius);
		
		RecycleManager.instance.InstantiateGameObject(explosionEffects, transform.position, transform.rotation);
		
		if (scorchEffects)
			RecycleManager.instance.InstantiateGameObject(scorchEffects, transform.position, Quaternion.identity);
		
		BroadcastMessage("OnRecycling", SendMessageOptions.DontRequireReceiver);
		
		Recycle();
		
		boom = false;
	}
	
	public override void Recycle()
	{
		// With a trail or delayRecycling set, the bomb is hidden, frozen and locked against Update
		// and triggers for one second before it returns to the pool.
		if (trailRenderer || delayRecycling)
		{
			recycling = true;
			
			rigidbody.isKinematic = true;
			
			StartCoroutine(DoRecycle());
			
			if (bombRenderer)
				bombRenderer.enabled = false;
			
			bliss = 0;
		}
		else
			base.Recycle();
	}
	
	IEnumerator DoRecycle()
	{
		yield return new WaitForSeconds(1);
		
		base.Recycle();
	}
}
