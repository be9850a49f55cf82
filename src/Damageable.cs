/*
 * Base class for items that can take damage. It offers empty virtual Damage and ApplyStatsEffect
 * hooks for subclasses and reads boost values from BlissManager at boostPosition.
 */
using UnityEngine;

public class Damageable : Item {

    public enum DamageType { PHYSICAL, ELECTRICAL, HEAT, NONE};
    public enum StatsEffect { SLOW }

    public bool negativeBoost;

    /// <summary>
    /// One slot per StatsEffect value; SLOW is index 0.
    /// </summary>
    internal bool[] effects = new bool[1];
    internal float[] effectTimes = new float[1];

    public float Damage(Transform attacker, float amount, DamageType type)
    {
        // The short form hits at the object's own position with no collider and an origin 1000
        // units below the world origin.
        return Damage(attacker, amount, transform.position, type, null, new Vector3(0f, -1000f, 0f));
    }

    public virtual float Damage(Transform attacker, float amount, Vector3 location, DamageType type, Collider colliderHit, Vector3? origin)
    {

        return 0f;
    }

    public virtual void ApplyStatsEffect(StatsEffect effect, Transform attacker, float time)
    {
        
    }

    public virtual Vector3 boostPosition
    {
        get { return transform.position; }
    }
	
	public float boostMultiplier
	{
		get 
        {
			// Returns 0 when no BlissManager exists.
			return BlissManager.instance ? BlissManager.instance.GetBoostMultiplier(boostPosition, negativeBoost) : 0f;
		}
	}
	
	public int boostAmount
	{
		get
        {
			return BlissManager.instance ? BlissManager.instance.GetBoost(boostPosition) : 0;
		}
	}

    void ScaleToBoost()
    {
    }
}
