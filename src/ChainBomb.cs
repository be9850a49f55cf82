/*
 * Plays a lightning bolt that strikes a point, then leaps from target to target, damaging each one
 * and drawing a jagged line through every stop. GetSparkTargets greedily picks the leap colliders,
 * SetSparks stores them, and Hit starts the Explode coroutine. Explode adds one line block per
 * stop through AddSparkLeap. It applies damage and status effects on the master only, weakening
 * both after each leap, and recycles the bolt after lingerTime. LateUpdate re-randomises every
 * block each frame, keeping block ends on tracked transforms while those are active. EndChain
 * halts further leaps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChainBomb : Projectile
{
	private PhotonView _photonView;
	
	public float radius = 2;
	public float lingerTime = 2;
	
	public GameObject sparkEffects;
	
	public float sparkTime = 0;
	public int maxLeaps = 0;
	
	internal Collider[] sparkColliders;
	
	public LineRenderer line;
    public LineRenderer blissLine;
	
	public float lineStartWidth = 0.2f;
	public float lineEndWidth = 0.2f;
	
	internal float amplifyCount;
	
	Transform boomTransform;
	internal LightningAttack lightningSource;
    
	/// <summary>
	/// Counts the vertices placed so far, which is also the next free slot in positions and
	/// transforms.
	/// </summary>
	int vcount; 
	
	Vector3[] positions;
	/// <summary>
	/// Parallel to positions; a non-null entry is a transform whose position that vertex follows.
	/// </summary>
	Transform[] transforms;
	
	internal float fastFireModifier = 1;
	
	public float sparkWobble = 0.7f;
	int intermediatePoints = 7;
	
	bool breakChain;
	
	public override void Reset()
	{
		base.Reset();

		vcount = 0;

        SetVertexCount(0);
		
		breakChain = false;
	}
    
    public PhotonView photonView
    {
        get {
            if (!_photonView)
                _photonView = GetComponent<PhotonView>();
            
            return _photonView;
        }
    }
	
	public override void Hit(Vector3 point, Transform hit)
	{
		transform.position = point;
		boomTransform = hit;
		
		StartCoroutine(Explode());
	}
	
	public void SetSparks(Collider[] colliders)
	{
		sparkColliders = colliders;
	}
	
	public void LateUpdate()
	{
		if (!sourcePoint)
		{
			StopAllCoroutines();
			Recycle();
		}
		
		// Blocks of intermediatePoints+1 vertices start at index 1, each ending on a stop: with 7
		// points the ends sit at 8, 16, 24 and so on.
		int tot = intermediatePoints+1;
		
		for (int i = 1; i < vcount; i += tot)
		{
			Vector3 p = positions[i-1];
			
			// A block starts at the previous block's end, or at its tracked transform while that
			// is active.
			if (transforms[i-1] && transforms[i-1].gameObject.activeInHierarchy)
				p = transforms[i-1].position;
			
			if (transforms[i+intermediatePoints] && transforms[i+intermediatePoints].gameObject.activeInHierarchy)
				positions[i+intermediatePoints] = transforms[i+intermediatePoints].position;
			
			Vector3 t = positions[i+intermediatePoints];
			
			Vector3 delta = (t - p) / tot;
			Vector3 curr = p;
			
			Vector3 fwd = Quaternion.Euler(new Vector3(0, 90, 0)) * delta.normalized;
			Vector3 ft = Quaternion.Euler(new Vector3(0, 0, 90)) * delta.normalized;
			
			for (int j = 0; j < intermediatePoints; j++)
			{
				float mag = delta.magnitude * sparkWobble * intermediatePoints;
				
				// Jitter runs along the direction turned 90° about Y and 90° about Z, each scaled
				// by mag times a random factor in -0.5..0.5.
				fwd = Quaternion.Euler(new Vector3(0, 90, 0)) * delta.normalized;
				ft = Quaternion.Euler(new Vector3(0, 0, 90)) * delta.normalized;
				
				Vector3 randomish =  mag * fwd * (0.5f - Random.value) + mag * ft * (0.5f- Random.value);
				curr = curr + delta + randomish;
				positions[i+j] = curr;
				
				SetPosition(i+j, curr);
						
				// Recomputing delta from the new point toward the end pulls the path back to the
				// target, so the jitter does not pile up.
				delta = (t - curr) / tot;
			}
			
			SetPosition(i+intermediatePoints, t);
		}	
		
		// The object sits at the end of the first block, the point the bolt first struck.
		transform.position = positions[tot];
		
		if (sourcePoint)
		{
			SetPosition(0, sourcePoint.position);
			positions[0] = sourcePoint.position;
		}
	}
	
	public void EndChain()
	{
		breakChain = true;
	}
	
	void SetPosition(int i, Vector3 vec)
	{
		// The bliss line is only written while enabled, which SetWidth decides.
		if (blissLine.enabled)
		blissLine.SetPosition (i, vec);
    	line.SetPosition(i, vec);
	}
	
    void SetWidth(float start, float end)
    {        
        // The bliss line shows only when boostMultiplier exceeds 1, drawn twice as wide at the
        // start and four times at the end.
        if (boostMultiplier > 1)
        {
            blissLine.enabled = true;
        }
        else
        {
            blissLine.enabled = false;
        }
        
        line.SetWidth(start, end);
        blissLine.SetWidth(start*2, end*4);
    }

    void SetVertexCount(int i)
    {
        line.SetVertexCount(i);
        blissLine.SetVertexCount(i);
    }
	
	// add an entire set of positions between two points, including a transform for object to track
	void AddSparkLeap(Vector3 center, Vector3 pos, Transform t)
	{       
        // Each leap grows the vertex count by one block of intermediatePoints+1.
        SetVertexCount(vcount+intermediatePoints+1);

		Vector3 delta = (pos - center);
		
		Vector3 curr = center;
		
		for (int i = 0; i < intermediatePoints; i++)
		{
			// Middle points are evenly spaced: with 7 points each step covers one eighth of the
			// way, and the eighth vertex is the end itself.
			curr = curr + delta/(intermediatePoints+1);
			positions[vcount] = curr;
			SetPosition(vcount, positions[vcount]);
			vcount++;
		}

		positions[vcount] = pos;
		// Only the end vertex gets a tracked transform, which LateUpdate follows.
		transforms[vcount] = t;
		SetPosition(vcount, positions[vcount]);
		vcount++;
		
		RecycleManager.instance.InstantiateGameObject(sparkEffects, pos, Quaternion.identity);
	}
	
	IEnumerator Explode()
	{
		if (sourcePoint != null)
		{
			if (sound)
			{
				sound.audio.volume = baseVolume * fastFireModifier;
				sound.Play("zap");
			}
			
			// Sized for slot 0, the first strike block and maxLeaps leap blocks: with 7 points and
			// 3 leaps that is 1 + 1 + 7 + 8 × 3 = 33.
			positions = new Vector3[1+1+intermediatePoints+(intermediatePoints+1)*(maxLeaps)];
			transforms = new Transform[positions.Length];
			
			vcount = 1;
			
			positions[0] = sourcePoint.transform.position;
			transforms[0] = sourcePoint.transform;

            // Clamping to at least 1 keeps a bolt with no amplifiers from getting a zero or
            // thinner width.
            if (amplifyCount < 1)
                amplifyCount = 1;

            // boostMultiplier widens only the start of the line.
            SetWidth(fastFireModifier * amplifyCount * lineStartWidth * boostMultiplier, fastFireModifier * amplifyCount * lineEndWidth);
			AddSparkLeap(sourcePoint.position, (boomTransform ? boomTransform.position : transform.position), boomTransform);
			
			Vector3 center = transform.position;
			
			if (boomTransform)
			{
				Rigidbody r = boomTransform.rigidbody;
				
				if (!r && boomTransform.collider)
					r = boomTransform.collider.attachedRigidbody;
				
				if (r)
				{
				    float d = damage;
				    float dur = statsEffectDuration;

			        // Only the master applies damage and status effects; other clients just draw
			        // the bolt.
			        if (NetworkManager.isMaster)
			        {
				        if (d > 0 || dur > 0)
				        {
				            Damageable ad = r.GetComponent<Damageable>();
				
				            weapon.lastHitTime = NetworkManager.time;
				
				            if (ad != null)
				            {
				                if (dur > 0)
				                {
				                    ad.ApplyStatsEffect(statsEffectType, owner, dur);
				                }
				
				                if (d > 0)
				                {
				                    ad.Damage(owner, d, center, damageType, boomTransform ? boomTransform.collider : null, positions[0]);
				                }
				            }
				        }
					}
					
					yield return new WaitForSeconds(sparkTime/2);
				}
			}
			
			int leaps = 0;
			
			// Leaps stop after maxLeaps or once EndChain is called; a null slot is skipped but
			// still uses up a leap.
			while (leaps < maxLeaps && !breakChain)
			{
				// Slot 0 holds the target the bolt struck; its leaps follow.
				Collider c = sparkColliders[++leaps];
				
				if (!c)
					continue;
				
				// Damage falls by 30% per leap but not below 1: 10 becomes 7, then 4.9, then 3.43.
				if (damage > 1)
				{
					damage *= 0.7f;
					
					if (damage < 1)
						damage = 1;
				}
				
				if (statsEffectDuration > 1)
				{
					// Status duration halves per leap but not below 1: 5 becomes 2.5, then 1.25,
					// then 1.
					statsEffectDuration /= 2;
					
					if (statsEffectDuration < 1)
						statsEffectDuration = 1;
				}
				
				AddSparkLeap(center, c.bounds.center, c.transform);
				
				// The previous stop is passed to Damage as the origin of this hit.
				Vector3 lastPos = center;
				center = c.bounds.center;
				
				float d = damage;
				float dur = statsEffectDuration;

				if (NetworkManager.isMaster)
				{
					if (d > 0 || dur > 0)
					{
					    Rigidbody r = c.attachedRigidbody;
					
						if (!r)
							r = c.rigidbody;
					
						if (r)
						{					
						    Damageable ad = r.GetComponent<Damageable>();
						
						    weapon.lastHitTime = NetworkManager.time;
						
						    if (ad != null)
						    {
						        if (dur > 0)
						        {
						            ad.ApplyStatsEffect(statsEffectType, owner, dur);
						        }
						
						        if (d > 0)
						        {
						            ad.Damage(owner, d, center, damageType, c, lastPos);
						        }
						    }
						}
					}
				}
				yield return new WaitForSeconds(sparkTime/2);
			}
		}
		
		yield return new WaitForSeconds(lingerTime);
		
		// A broken chain leaves the source weapon's zapping flag as it is.
		if (lightningSource && !breakChain)
			lightningSource.zapping = false;
		
		BroadcastMessage("OnRecycling", SendMessageOptions.DontRequireReceiver);
		Recycle();
	}
	
	/// <summary>
	/// Greedy hop to the nearest unaffected body inside the radius. The hops are listed in the order
	/// they are made, and empty entries are null.
	/// </summary>
	public Collider[] GetSparkTargets(Vector3 source, HashSet<Rigidbody> affectedBodies, LayerMask affect)
	{		
		Collider[] r = new Collider[maxLeaps];
		
		int leap = maxLeaps;
		
		Vector3 start = source;
		
		while (leap-- > 0)
		{
			Collider[] cols = Physics.OverlapSphere(start, radius, affect);
			
			// Starting the best distance at radius accepts only bodies whose transform is strictly
			// closer than radius.
			float minDistance = radius;
			Rigidbody target = null;
			Collider targetCollider = null;
			
			bool found = false;
			
			foreach (Collider c in cols)
			{
				if (c.attachedRigidbody)
				{
					Rigidbody rb = c.attachedRigidbody;
					
					// affectedBodies is the caller's set and is added to here, so no body is
					// picked twice and the caller learns every body chosen.
					if (affectedBodies.Contains(rb))
						continue;
					
					float d = (c.transform.position - start).magnitude;
					
					if (d < minDistance)
					{
						minDistance = d;
						targetCollider = c;
						target = rb;
						found = true;
					}
				}
			}
			
			if (!found)
				break;
			
			affectedBodies.Add(target);
			
			// The next search is centred on the chosen collider's transform, so each hop starts
			// where the last one landed.
			start = targetCollider.transform.position;
			// On the first pass leap is maxLeaps-1, so the index is 0, then 1, and so on in hop
			// order.
			r[maxLeaps - 1 - leap] = targetCollider;
		}
		
		return r;
	}
}
