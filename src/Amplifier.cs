/*
 * Links lightning weapons into a chain of amplifiers, each drawing a beam toward the one that
 * recruited it. GetAmplifier recursively recruits nearby amplifiers on the same layer. It marks
 * each as amplifying so none joins twice, and stores the transform each one aims at. StartEffect
 * turns drawing on. LateUpdate then redraws a jagged beam from the barrel to that target every
 * frame. EndEffect cascades down the recruited list to switch the beams off.
 */
using UnityEngine;
using System.Collections.Generic;

public class Amplifier : MonoBehaviour
{
	LightningAttack weapon;
	
	public LineRenderer amplifyLine;
	public int amplifyDamage = 5;
	public float amplifyRange = 8;
	
	public AnimationQueue animQueue;
	
	bool amplifying;
	
	int intermediatePoints = 7;
	public float sparkWobble = 0.3f;
	public float baseWidth = 0.2f;
	float lightningRollSpeed = 5;
	/// <summary>
	/// Seconds between full re-randomisations of the beam; the frames in between only drift the
	/// existing points.
	/// </summary>
	float calculationDelay = 1;
	
	internal PhotonView photonView;
	
	bool amplifyEffect;
	float nextCalc;
	
	Vector3[] positions;
	Vector3[] velocities;
	
	Transform amplifyTarget;
	Vector3 amplifyPoint;
	
	int amplifyCount;
	
	float scaleModifier = 1;
	
	List<Amplifier> amping;
	
	void Awake()
	{	
		photonView = GetComponent<PhotonView>();
		animQueue = GetComponent<AnimationQueue>();
		weapon = GetComponent<LightningAttack>();
		amplifyLine.enabled = false;
		amplifyEffect = false;
	}

	void LateUpdate()
	{
		if (amplifyEffect)
		{
			// The buffers are created on the first drawn frame and reused after that, holding
			// intermediatePoints+2 vertices.
			if (positions == null)
			{
				positions = new Vector3[intermediatePoints+2];
				velocities = new Vector3[positions.Length];
			}
			
			bool calc = false;
			nextCalc -= Time.deltaTime;
			if (nextCalc <= 0)
			{
				nextCalc = calculationDelay;
				calc = true;
			}
			
			Vector3 start = weapon && weapon.endOfBarrel ? weapon.endOfBarrel.position : transform.position;
			// Endpoint motion since the last frame is measured before the ends are overwritten, so
			// the middle points can be shifted along with them.
			Vector3 deltaStart = start - positions[0];
			
			// Width grows 20% per chained amplifier: with amplifyCount 3, baseWidth 0.2 and
			// scaleModifier 1 it is 1.6 × 0.2 = 0.32.
			amplifyLine.SetWidth((1+amplifyCount*0.2f)*baseWidth*scaleModifier, (1+amplifyCount*0.2f)*baseWidth*scaleModifier);
			amplifyLine.SetVertexCount(intermediatePoints+2);
			
			amplifyLine.SetPosition(0, start);
			positions[0] = start;
			
			// Losing the target ends this beam and, through EndEffect, every beam recruited after
			// it.
			if (amplifyTarget && amplifyTarget.gameObject.activeInHierarchy)
				amplifyPoint = amplifyTarget.transform.position;
			else
			{
				Debug.Log(name + " chain broken, ending effect");
				EndEffect();
				return;
			}
			
			Vector3 deltaEnd = amplifyPoint - positions[intermediatePoints+1];
			amplifyLine.SetPosition(intermediatePoints+1, amplifyPoint);
			positions[intermediatePoints+1] = amplifyPoint;
			
			Vector3 curr = start;
			Vector3 end = amplifyPoint;
			
			Vector3 delta = (end - start) / intermediatePoints;
			
			Vector3 rolling = 0.3f * Vector3.up * Random.value * lightningRollSpeed;
			
		
			for(int i = 0; i < intermediatePoints; i++)
			{
				if (calc)
				{
					var mag = delta.magnitude * sparkWobble * intermediatePoints * scaleModifier;
					// The offset is vertical and grows with the square of mag, so longer beams jag
					// much harder.
					var randomish = mag * (0.3f * mag) * (0.5f - Random.value) * Vector3.up;
					curr = curr + delta + randomish;
					positions[i+1] = curr;
					velocities[i+1] = rolling + 0.3f*Vector3.up*Random.value;	//rolling
					
					amplifyLine.SetPosition(i+1, curr);
					// Each step aims from the newly placed point toward the end, which keeps the
					// jagged path homing in on the target.
					delta = (end - curr) / intermediatePoints;
				}
				else
				{
					positions[i+1] += velocities[i+1] * Time.deltaTime;
					// Endpoint shifts are blended by position: with 7 points, point i=0 moves with
					// the full deltaStart, and point i=6 moves 6/7 of deltaEnd plus 1/7 of
					// deltaStart.
					positions[i+1] += deltaEnd*i/intermediatePoints + deltaStart*(intermediatePoints-i)/intermediatePoints;
					amplifyLine.SetPosition(i+1, positions[i+1]);
				}
			}
			
			amplifyLine.enabled = true;
		}
	}
	
	public void EndEffect()
	{
		// Clearing the flag before cascading stops the recursion if the recruited list leads back
		// to this amplifier.
		if (amplifying)
		{
			amplifying = false;
		
			foreach (Amplifier a in amping)
			{
				if (a)
					a.EndEffect();
			}
		}
		
		amplifyLine.enabled = false;
		amplifyEffect = false;
	}
	
	public void StartEffect(float mod)
	{
		amplifyEffect = true;
		scaleModifier = mod;
	}
	
	public List<Amplifier> GetAmplifier(Transform target)
	{
		List<Amplifier> ret = new List<Amplifier>();
		
		// An amplifier already in a chain returns an empty list, so the recursive search never
		// revisits it or loops.
		if (!amplifying)
		{			
			amplifying = true;
		
			amplifyTarget = target;
			
			ret.Add(this);
			
			amping = GetAmplifiers();
			
			ret.AddRange(amping);
		}
		
		return ret;
	}
	
	List<Amplifier> GetAmplifiers()
	{		
		Transform source = transform;
		if (weapon)
			source = weapon.endOfBarrel;
		
		List<Amplifier> ret = new List<Amplifier>();
		
		if (weapon && weapon.canBeAmplified)
		{
			// The search is centred on this object, reaches the weapon's attack range and only
			// sees colliders on this object's own layer.
			Collider[] amplifiers = Physics.OverlapSphere(transform.position, weapon.attackRange, 1 << gameObject.layer);
			
			// The set removes duplicates when one body has several colliders in range; this
			// amplifier's own colliders add nothing because its flag is already set.
			HashSet<Amplifier> amplifierSet = new HashSet<Amplifier>();
			
			foreach (Collider c in amplifiers)
			{
				if (c.attachedRigidbody)
				{
					Amplifier a = c.attachedRigidbody.GetComponent<Amplifier>();
					
					if (a)
					{
						List<Amplifier> r = a.GetAmplifier(source);
						
						for (int i = 0; i < r.Count; i++)
						{
							amplifierSet.Add(r[i]);
						}
					}
				}
			}
			
			ret = new List<Amplifier>(amplifierSet);
		}
		
		// This is zero when the weapon is missing or cannot be amplified, and it drives the beam
		// width in LateUpdate.
		amplifyCount = ret.Count;
		
		return ret;
	}
}
