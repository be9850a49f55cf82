/*
 * Runs a pulsing flame attack through a set of trigger colliders. Startup disables the colliders
 * and points each WeaponTrigger back at this weapon, so hits arrive in WeaponTriggerHit. DoAttack
 * waits out a wind-up, then shows the flame, enables the colliders and starts the pulse. Update
 * flips the colliders on and off each half period and clears the hit set each time they come back
 * on, so a target can be damaged once per pulse. StopAttack turns colliders and flame off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FlamethrowerAttack : Weapon
{
    public bool areaOfEffect = true;
    public Collider[] weaponTriggers;
    public GameObject hitEffect;
    public float delayBeforeLethal = 0.5f;
    public float pulseSpeed = 1.0f;
    public GameObject flameOn;
            bool triggersActive;
            float switchTime;
            /// <summary>
            /// Transforms already damaged in the current on phase; recreated at attack start and
            /// each time the colliders turn back on.
            /// </summary>
            HashSet<Transform> hitTargets;

    public override void Startup()
    {
        base.Startup();
        // Colliders start disabled and are forced to be triggers; every entry needs a
        // WeaponTrigger component for the weapon assignment to succeed.
        for (int i = 0; i < weaponTriggers.Length; ++i) {
            weaponTriggers[i].enabled = false;
            weaponTriggers[i].isTrigger = true;
            WeaponTrigger wt = weaponTriggers[i].GetComponent<WeaponTrigger>();
            wt.weapon = this;
        }
        if (flameOn)
            flameOn.SetActive(false);
    }

    public override void WeaponTriggerHit(Transform t, Vector3 location, Collider c)
    {
        if (isAttacking && (1 << t.gameObject.layer & affect) != 0) {
            // Single-target mode: the first hit on an affected layer ends the attack by disabling
            // the colliders and stopping coroutines, then still falls through to deal damage
            // below. Unity's object check skips StopAllCoroutines once this component is
            // destroyed.
            if (!areaOfEffect) {
                isAttacking = false;
                for (int i = 0; i < weaponTriggers.Length; ++i) {
                    weaponTriggers[i].enabled = false;
                }

                if (this)
                    StopAllCoroutines();
            }
            else
            {
                // Area mode counts each target once per on phase; a TurretBase and its turret are
                // both recorded, so a hit through either transform counts once.
                if (hitTargets.Contains(t))
                    return;

                hitTargets.Add(t);
                TurretBase tb = t.GetComponent<TurretBase>();
                if (tb != null && tb.turret)
                {
                    if (hitTargets.Contains(tb.turret.transform))
                        return;

                    hitTargets.Add(tb.turret.transform);
                }
            }
            Damageable d = t.GetComponent<Damageable>();
            if (d != null) {
				// A Stats target is damaged only by the client that owns it, and any other
				// Damageable only on the master.
				if (d is Stats) {
					if (!(d as Stats).isMyNetworkObject)
						return;
				}
				else if (!NetworkManager.isMaster)
					return;
				
                lastHitTime = NetworkManager.time;
                if (statsEffectDuration > 0.0f)
                    d.ApplyStatsEffect(statsEffectType, (ownerTransform ? ownerTransform : transform), statsEffectDuration);
                int damage = hitDamage;
                // Unboosted attacks scale by the target's boostMultiplier with a floor of 1:
                // hitDamage 10 at 0.05 gives FloorToInt(0.5) = 0, raised to 1, then multiplied by
                // specialisationDamageMultiplier.
                if (!attackSpeedBoosted && damage > 0)
                {
                    damage = Mathf.FloorToInt(damage * d.boostMultiplier);
                    if (damage < 1)
                        damage = 1;
                }
                if (damage > 0)
                    d.Damage(ownerTransform ? ownerTransform : transform, damage * specialisationDamageMultiplier, location, damageType, c, transform.position);

                if (hitEffect)
                    RecycleManager.instance.InstantiateGameObject(hitEffect, d.transform.position, d.transform.rotation);
            }
        }
    }

    public void Update()
    {
        // Half-period toggle: with pulseSpeed 1 and speed modifier 1 the colliders stay on 0.5 s
        // and off 0.5 s; a modifier of 2 halves each phase to 0.25 s.
        if (isAttacking && NetworkManager.time > switchTime)
        {
            if (triggersActive)
            {
                for (int i = 0; i < weaponTriggers.Length; ++i)
                {
                    if (weaponTriggers[i])
                        weaponTriggers[i].enabled = false;
                }
            }
            else
            {
                for (int i = 0; i < weaponTriggers.Length; ++i)
                {
                    if (weaponTriggers[i])
                        weaponTriggers[i].enabled = true;
                }
                hitTargets = new HashSet<Transform>();
            }
            float speedmod = GetSpeedModifier();
            triggersActive = !triggersActive;
            switchTime = NetworkManager.time + pulseSpeed / (speedmod * 2);
        }
    }

    public override IEnumerator DoAttack(Vector3 pos, Collider c, bool manual)
    {
        // Sound and animation start at once; the colliders turn lethal only after
        // delayBeforeLethal divided by the speed modifier, e.g. 0.5 s at modifier 1, 0.25 s at 2.
        if (!isAttacking) {
            float speedmod = GetSpeedModifier();
            if (sound)
                sound.Play("attack");
            if (animQueue)
                animQueue.Play("attack", speedmod);
            yield return new WaitForSeconds(delayBeforeLethal / speedmod);
            if (flameOn)
                flameOn.SetActive(true);
            isAttacking = true;
            for (int i = 0; i < weaponTriggers.Length; ++i) {
                if (weaponTriggers[i])
                    weaponTriggers[i].enabled = true;
            }
            triggersActive = true;
            hitTargets = new HashSet<Transform>();
            switchTime = NetworkManager.time + pulseSpeed / (speedmod * 2);
        }
    }

    public override void StopAttack()
    {
        base.StopAttack();

        // Clearing isAttacking also halts Update's toggling and makes WeaponTriggerHit ignore
        // further hits.
        isAttacking = false;
        for (int i = 0; i < weaponTriggers.Length; ++i)
        {
            if (weaponTriggers[i])
                weaponTriggers[i].enabled = false;
        }
        if (flameOn)
            flameOn.SetActive(false);
        triggersActive = false;
    }

    void OnDrawGizmosSelected()
    {
        if (isAttacking)
        {
            Gizmos.color = Color.red;
            for (int i = 0; i < weaponTriggers.Length; ++i)
            {
                Gizmos.DrawWireSphere(weaponTriggers[i].transform.position, weaponTriggers[i].bounds.size.y / 2f);
            }
        }
    }
}
