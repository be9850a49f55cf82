/*
 * Damages bodies inside a trigger volume at fixed intervals, and only on the network master.
 * Trigger enter and exit keep a list of colliders whose layer is in the affect mask. Every
 * lavaTickTime seconds, Update cleans that list and deals lavaDamage as HEAT to each Damageable
 * found on a collider's rigidbody. It also spawns damageEffect at the collider's centre, or at the
 * lava plane's height when one is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeadlyGroundTrigger : MonoBehaviour
{
    float lastLavaTick;
    List<Collider> inTheLava = new List<Collider>();

    public GameObject damageEffect;
    public LayerMask affect;
    public float lavaTickTime = 1f;
    public float lavaDamage = 5f;

    public Transform lavaPlane; // if not null then use this height for the lava effect

    public void OnTriggerEnter(Collider col)
    {
        // Layer mask test: a collider on layer 8 passes only if bit 1<<8 is set in affect.
        if (((1 << col.gameObject.layer) & affect) != 0)
        {
            inTheLava.Add(col);
        }
    }

    public void OnTriggerExit(Collider col)
    {
        // Removes one entry, so a collider added twice needs two exits to leave the list.
        inTheLava.Remove(col);
    }

    void Update()
    {
        if (NetworkManager.isMaster)
        {
            if(NetworkManager.time - lastLavaTick > lavaTickTime)
            {
                // The tick time advances only while something is inside, so after an idle stretch
                // the next collider to arrive is hit on the following frame.
                if (inTheLava.Count > 0)
                {
                    // One null entry is dropped here; the loop removes destroyed or disabled
                    // colliders and steps i back so it does not skip the next item.
                    inTheLava.Remove(null);
                    // Tracks bodies already hit, so a rigidbody with several colliders in the lava
                    // takes damage once per tick.
                    HashSet<Damageable> dams = new HashSet<Damageable>();
                    for (int i = 0; i < inTheLava.Count; i++)
                    {
                        Collider col = inTheLava[i];
                        if (!col || !col.enabled)
                        {
                            inTheLava.RemoveAt(i);
                            --i;
                        }
                        else if (col)
                        {
                            // The body on the collider's own object is used first, and otherwise
                            // the body the collider is attached to.
                            Rigidbody r = col.rigidbody;
                            if (!r)
                            {
                                r = col.attachedRigidbody;
                            }
                            if (r)
                            {
                                Damageable d = r.GetComponent<Damageable>();
                                if (d && !dams.Contains(d))
                                {
                                    dams.Add(d);
                                    d.Damage(null, lavaDamage, Damageable.DamageType.HEAT);
                                    Vector3 pos = col.bounds.center;
                                    if (lavaPlane)
                                    {
                                        pos.y = lavaPlane.position.y;
                                    }
                                    RecycleManager.instance.InstantiateGameObject(damageEffect, pos, Quaternion.identity);
                                }
                            }
                        }
                    }
                    lastLavaTick = NetworkManager.time;
                }
            }
        }
    }
}
