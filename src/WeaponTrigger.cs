/*
 * Turns a collider into a trigger that reports rigidbodies it touches to its weapon while that
 * weapon is attacking. On clients other than the master the collider is disabled.
 */
using UnityEngine;

public class WeaponTrigger : MonoBehaviour
{
	private Weapon _weapon;
	
	void Start()
	{
		gameObject.layer = LayerMask.NameToLayer("Default");
		
		collider.isTrigger = true;
		if (!NetworkManager.isMaster)
			collider.enabled = false;	// clients don't need to worry about calculating damages
	}
	
	internal Weapon weapon
	{
		get 
		{
			if (_weapon)
				return _weapon;
			
			// The weapon is looked up on the collider's attached rigidbody and cached after the
			// first success.
			if (!_weapon && collider && collider.attachedRigidbody)
			{
				_weapon = collider.attachedRigidbody.GetComponent<Weapon>();
				
				if (!_weapon)
					Debug.LogError(Utils.GetFullPath(transform) + " is not inside a weapon, or there's a rigidbody between it and the weapon.");
			}
			
			return _weapon;
		}
		set { _weapon = value; }
	}
	
	public void OnTriggerEnter(Collider coll)
	{
		if (coll && !coll.isTrigger && weapon && weapon.isAttacking)
		{
			Rigidbody r = coll.rigidbody;
			
			if (!r)
				r = coll.attachedRigidbody;
			
			if (r)
				weapon.WeaponTriggerHit(r.transform, transform.position, coll);
		}
	}
}
