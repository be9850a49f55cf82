/*
 * Base class for pooled projectiles that holds owner, target, damage and bliss state. It also
 * provides area damage and the Reset/Recycle hooks that subclasses extend. AreaDamage collects
 * colliders in a sphere and halves damage and effect duration beyond half the radius. It keeps one
 * entry per Damageable and applies all effects and damage only after the scan. Recycle hands the
 * object to RecycleManager and deactivates it. Reset reactivates it and broadcasts
 * OnReviveRecycled.
 */
using UnityEngine;
using System.Collections.Generic;

public class Projectile : MonoBehaviour {

  public SoundController sound;
  public AudioSource loopSound;
  [HideInInspector]
  public string prefabName = string.Empty;

  internal float baseVolume = 1;

  internal float damage = 10;

  internal float boostMultiplier = 1f;
  public bool boostedByPositiveBliss;
  private int _bliss;

  public int bliss {
    get { return _bliss; }
    set {
      _bliss = value;
      // The original scale is captured on the first set, while initialScale is still zero, so
      // later sets scale from it instead of compounding. Positive bliss doubles the size; zero or
      // negative bliss restores it.
      if (initialScale.x == 0) {
        initialScale = transform.localScale;
      }
      transform.localScale = initialScale * (value > 0 ? 2 : 1);
    }
  }
  private Vector3 initialScale;
  private float birthTime;

  void Awake() {
    birthTime = NetworkManager.time;
    sound = GetComponent<SoundController>();
    if (sound && sound.audio) {
      baseVolume = sound.audio.volume;
    }
    Wakeup();
  }

  public virtual void Wakeup() {

  }

  public Transform blissIndicatorTransform;
  internal void ShowBlissIndicator() {

    if (bliss != 0) {
      // The indicator shows only when the sign of bliss matches boostedByPositiveBliss.
      if (boostedByPositiveBliss && bliss > 0 || !boostedByPositiveBliss && bliss < 0) {
        // The amount pulses between 1.5 and 4.5 times bliss. For example, bliss 1 gives 1.5 to
        // 4.5, and the pulse speeds up as bliss grows.
        IndicatorManager.instance.ShowBlissIndicator(3 * bliss * (1f + 0.5f * Mathf.Sin((NetworkManager.time + birthTime) * bliss * 5f)), blissIndicatorTransform ? blissIndicatorTransform : transform, bliss > 0 ? true : false);
      }
    }
  }

  internal Transform sourcePoint;
  internal Transform owner;
  public LayerMask affect;
  public LayerMask ignore;
  public Damageable.DamageType damageType;
  internal Vector3 targetPosition;
  internal Collider targetCollider;
  public float statsEffectDuration;
  public Damageable.StatsEffect statsEffectType;

  internal Weapon weapon;



  public void AreaDamage(float radius) {
    CameraShakeManager.instance.DamageShake(damage, transform.position);
    Collider[] hits = Physics.OverlapSphere(transform.position, radius, affect);
    IDictionary<Damageable, DamageEffect> processed = new Dictionary<Damageable, DamageEffect>();
    foreach (Collider hit in hits) {
      float currentDamage = damage;
      float currentEffectDuration = statsEffectDuration;
      float d = (hit.transform.position - transform.position).magnitude;
      // Distance is measured to the collider's transform position. With radius 5, a target 3 units
      // away takes half damage and half duration.
      if (d > radius / 2f) {
        currentDamage /= 2f;
        currentEffectDuration /= 2f;
      }

      if (currentDamage > 0f || currentEffectDuration > 0f) {
        Rigidbody rgd = hit.attachedRigidbody;
        if (rgd != null) {
          int layerMask = 1 << rgd.gameObject.layer & affect.value;
          if (layerMask != 0) {
            Damageable olddam = rgd.GetComponent<Damageable>();
            // Stats objects are damaged only on the client that owns them. Every other Damageable
            // is damaged only on the master.
            if (olddam is Stats) {
              if (!(olddam as Stats).isMyNetworkObject) {
                continue;
              }
            } else {
              if (!NetworkManager.isMaster) {
                continue;
              }
            }
            if (weapon) {
              weapon.lastHitTime = NetworkManager.time;
            }
            if (olddam != null) {
              // The whole entry is replaced if either value is larger. For example, an old entry
              // (10 damage, 2 s) is replaced by a new one (5 damage, 4 s).
              if (!processed.ContainsKey(olddam) || processed[olddam].damage < currentDamage || processed[olddam].duration < currentEffectDuration) {
                DamageEffect effect = new DamageEffect();
                effect.damage = currentDamage;
                effect.duration = currentEffectDuration;
                effect.collider = hit;
                processed[olddam] = effect;
              }
            }
          }
        }
      }
    }
    // Applying after the scan means each Damageable is hit once, even when several of its
    // colliders are inside the sphere.
    foreach (Damageable olddam in processed.Keys) {
      DamageEffect effect = processed[olddam];
      if (effect.duration > 0f) {
        olddam.ApplyStatsEffect(statsEffectType, owner, effect.duration);
      }
      if (effect.damage > 0) {
        Vector3 hitPoint = effect.collider.bounds.center;
        olddam.Damage(owner, effect.damage, hitPoint, damageType, effect.collider, transform.position);
      }
    }
  }

  public class DamageEffect {
    public float damage;
    public float duration;
    public Collider collider;
  }

  public virtual void Reset() {
    if (sound) {
      sound.OnEnable();
    }
    birthTime = NetworkManager.time;
    this.gameObject.SetActive(true);
    this.BroadcastMessage("OnReviveRecycled", SendMessageOptions.DontRequireReceiver);
  }

  public virtual void Recycle() {
    if (sound) {
      sound.source.Stop();
    }
    RecycleManager.instance.Recycle(this);
    this.gameObject.SetActive(false);
  }
  public virtual void Hit(Vector3 point, Transform t) {

  }
}
