/*
 * Applies one burst of damage and push force to Damageable bodies on the affect layers within
 * radius, on Start and again each time the object is revived from the recycler.
 */
using UnityEngine;

public class ExplosionDamaging : MonoBehaviour
{
	public LayerMask affect;

	public float radius;

	public float damage;

	public float pushForce;

	public ExplosionDamaging()
	{
	}

	private void Explode()
	{
		base.CancelInvoke();
		Collider[] colliderArray = Physics.OverlapSphere(base.transform.position, this.radius, this.affect);
		for (int i = 0; i < (int)colliderArray.Length; i++)
		{
			Collider collider = colliderArray[i];
			float hitDamage = this.damage;
			// A collider whose centre is beyond half the radius takes half damage; with damage 100
			// and radius 10, a centre at distance 6 takes 50.
			if ((collider.transform.position - base.transform.position).magnitude > this.radius / 2f)
			{
				hitDamage = hitDamage / 2f;
			}
			Rigidbody attachedRigidbody = collider.attachedRigidbody;
			if (attachedRigidbody != null)
			{
				// The layer of the rigidbody's own object must also match, not just the collider's
				// layer.
				if ((1 << attachedRigidbody.gameObject.layer & this.affect.value) != 0)
				{
					Damageable component = attachedRigidbody.GetComponent<Damageable>();
					if (component != null && hitDamage > 0f)
					{
						Vector3 hitPoint = collider.ClosestPointOnBounds(base.transform.position);
						if (float.IsNaN(hitPoint.x))
						{
							hitPoint = base.transform.position;
						}
						Vector3 offset = base.transform.position - hitPoint;
						float distance = offset.magnitude;
						// The force points away from the centre and falls off with the square of
						// the distance to the nearest bounds point.
						Vector3 force = -this.pushForce * offset / (distance * distance);
						// For example, 50 damage at distance 4 becomes 10.
						hitDamage = hitDamage / (1f + distance);
						// A nearest point exactly at the centre gives zero distance and a NaN
						// force, so that body is skipped entirely.
						if (!float.IsNaN(force.x) && !float.IsNaN(hitPoint.x))
						{
							if (component.rigidbody)
							{
								component.rigidbody.AddForceAtPosition(force, hitPoint);
							}
							component.Damage(null, hitDamage, hitPoint, Damageable.DamageType.NONE, collider, base.transform.position);
						}
					}
				}
			}
		}
	}

	private void OnReviveRecycled()
	{
		this.Explode();
	}

	private void Start()
	{
		this.Explode();
	}
}
