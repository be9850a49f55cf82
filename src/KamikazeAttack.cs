/*
 * Makes a unit blow itself up when something on an affected layer comes near. Wakeup builds a
 * child trigger sphere whose KamikazeAttackTrigger calls TriggerMe; a match sets boom, and Update
 * then starts Explode, which DoAttack can also start. Explode halts AI and navigation, plays the
 * animations, spawns effects, applies AreaDamage after a short delay, sends RPCExplodeKamikaze to
 * other clients, waits for the animations and recycles the object. StopAttack clears the flags so
 * a recycled instance can explode again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KamikazeAttack : Weapon
{
    public GameObject explosionEffects;
    public float windUpTime = 0.5f;
    public float explosionEffectRadius = 2;
    public float delayBetweenBoomAndDamage = 0.1f;
    /// <summary>
    /// Earliest time the object may be recycled; raised to cover whichever animation ends last.
    /// </summary>
    float endFireTime;
    public GameObject scorchEffects;
    bool exploded;
    SphereCollider sphereCollider;
    bool boom;

    public override IEnumerator DoAttack(Vector3 pos, Collider c, bool manual)
    {
        if (!exploded)
            yield return StartCoroutine(Explode());
    }

    public override void Wakeup()
    {
        base.Wakeup();

        GameObject go = new GameObject();
        go.transform.position = transform.position;
        go.transform.parent = transform;
        go.name = "boom trigger";
        sphereCollider = go.AddComponent<SphereCollider>();
        // Sized once from attackRange; later changes to attackRange do not resize the sphere.
        sphereCollider.radius = attackRange;
        sphereCollider.isTrigger = true;
        KamikazeAttackTrigger kat = go.AddComponent<KamikazeAttackTrigger>();
        kat.attack = this;
    }

    public IEnumerator Explode()
    {
        // exploded is set before any yield, so Update and DoAttack cannot start a second run
        // during the wind-up.
        if (!exploded)
        {
            exploded = true;
            AI ai = GetComponent<AI>();
            if (ai)
                ai.Think(10);
            NavMeshAgent agent = GetComponent<NavMeshAgent>();
            agent.Stop(true);
            float speedmod = GetSpeedModifier();
            if (animQueue)
            {
                endFireTime = NetworkManager.time + animQueue.GetLength("attack") / speedmod;    // We'll extend the end fire time if other processes take longer, but this is the minimum
                animQueue.Play("attack", speedmod, false);
            }
            yield return new WaitForSeconds(windUpTime / speedmod);
            if (animQueue)
            {
                animQueue.Play("boom", speedmod, false);
                // Example: attack animation 1.2 s, boom 1.0 s, modifier 1; the boom starts after
                // the 0.5 s wind-up and ends at 1.5 s, past 1.2 s, so endFireTime moves to it.
                float t = NetworkManager.time + animQueue.GetLength("boom") / speedmod;
                if (t > endFireTime)
                    endFireTime = t;
            }
            stats.noKillDeath = true;
            float damage = hitDamage;
            // The boosted value also sizes the local screen shake, while remote clients shake by
            // raw hitDamage in the RPC.
            if (!attackSpeedBoosted && damage > 0)
            {
                damage = Mathf.FloorToInt(damage * stats.boostMultiplier);
                if (damage < 1)
                    damage = 1;
            }
            // Screen shake
            CameraShakeManager.instance.DamageShake(damage, transform.position);

            exploded = true;
            RaycastHit hit;
            Physics.Raycast(transform.position, -Vector3.up, out hit, 1, LayerMask.NameToLayer("GROUND"));
            Vector3 pos = transform.position;
            Quaternion rot = Quaternion.AngleAxis(0, hit.normal);
            RecycleManager.instance.InstantiateGameObject(explosionEffects, pos, rot);
            if (scorchEffects)
                RecycleManager.instance.InstantiateGameObject(scorchEffects, pos, rot);
            // This delay is not scaled by the speed modifier.
            yield return new WaitForSeconds(delayBetweenBoomAndDamage);
            AreaDamage(explosionEffectRadius, damage);
            if (NetworkManager.connected && photonView)
                photonView.RPC("RPCExplodeKamikaze", PhotonTargets.Others, pos, rot);
            if (endFireTime > NetworkManager.time)
                yield return new WaitForSeconds(endFireTime - NetworkManager.time);
            RecycleManager.instance.Recycle(gameObject);
        }
    }

    /// <summary>
    /// Remote copies do nothing here; they see the explosion only through RPCExplodeKamikaze.
    /// </summary>
    public override IEnumerator NetworkDoAttack(Vector3 pos, int viewID, int index, bool manual)
    {
        yield return null;
    }

    [RPC]
    public void RPCExplodeKamikaze(Vector3 pos, Quaternion rot)
    {
        // Screen shake
        CameraShakeManager.instance.DamageShake(hitDamage, pos);

        RecycleManager.instance.InstantiateGameObject(explosionEffects, pos, rot);
    }

    public void AreaDamage(float radius, float damage)
    {
        // Hits are gathered first and applied once per Damageable, so a target with several
        // colliders in the sphere is hit once.
        Collider[] colliders = Physics.OverlapSphere(transform.position, radius, affect);
        IDictionary<Damageable, Projectile.DamageEffect> damagePerDamageable = new Dictionary<Damageable, Projectile.DamageEffect>();
        foreach (Collider c in colliders)
        {
            // Figure out the damage bias
            float adjDamage = damage;
            float adjDuration = statsEffectDuration;
            // Distance is to the collider's transform. Example: radius 2, damage 40 gives 40
            // within 1 unit, 20 beyond.
            float dist = (c.transform.position - transform.position).magnitude;
            if (dist > radius / 2) // Beyond half the radius, damage and duration are halved.
            {
                adjDamage /= 2;
                adjDuration /= 2;
            }

            // Now create a new entry or update entry with the same Damageable
            if (adjDamage > 0.0f || adjDuration > 0.0f)
            {
                Rigidbody b = c.attachedRigidbody;
                if (b != null)
                {
                    int collidermask = 1 << b.gameObject.layer;
                    if ((affect & collidermask) != 0)
                    {
                        Damageable d = b.GetComponent<Damageable>();
                        lastHitTime = NetworkManager.time;
                        if (d != null)
                        {
                            // OK, store it according to the Damageable so we can compare it, later
                            if (!damagePerDamageable.ContainsKey(d) || damagePerDamageable[d].damage < adjDamage || damagePerDamageable[d].duration < adjDuration)
                            {
                                Projectile.DamageEffect newDamage = new Projectile.DamageEffect();
                                newDamage.damage = adjDamage;
                                newDamage.duration = adjDuration;
                                newDamage.collider = c;
                                damagePerDamageable[d] = newDamage;
                            }
                        }
                    }
                }
            }
        }

        // Now we apply all the damage in the dictionary
        foreach (Damageable d in damagePerDamageable.Keys)
        {
            Projectile.DamageEffect damageEffect = damagePerDamageable[d];
            if (damageEffect.duration > 0.0f)
                d.ApplyStatsEffect(statsEffectType, (ownerTransform ? ownerTransform : transform), damageEffect.duration);
            if (damageEffect.damage > 0.0f)
                d.Damage(ownerTransform ? ownerTransform : transform, damageEffect.damage, damageEffect.collider.ClosestPointOnBounds(transform.position), damageType, damageEffect.collider, transform.position);
        }
    }

    public void TriggerMe(Collider coll)
    {
        // Only records the trigger; Update starts Explode on the next frame. Colliders with no
        // rigidbody are ignored.
        if (!boom)
        {
            Rigidbody r = coll.attachedRigidbody;
            if (!r)
                r = coll.rigidbody;
            if (r)
            {
                int collidermask = 1 << r.gameObject.layer;
                if ((affect & collidermask) != 0)
                {
                    boom = true;
                }
            }
        }
    }

    void Update()
    {
        if (boom && !exploded)
        {
            StartCoroutine(Explode());
        }
    }

    public override void StopAttack()
    {
        base.StopAttack();

        // boom must be cleared too, or Update would restart Explode at once.
        boom = false;
        exploded = false;
    }
}
