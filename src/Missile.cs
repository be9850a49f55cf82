/*
 * A homing missile that flies unpowered at first, then steers and thrusts toward a target until
 * something makes it explode. After startSeekTime it turns on its trail effects. From then on,
 * each FixedUpdate pushes it forward and adds a sinusoidal wobble that fades over time. Update
 * aims it at the target collider's bounds centre or the stored targetPosition. Collision with
 * anything other than the owner's rigidbody, the fuse timer, or the Update checks all call
 * Explode. Explode deals area damage, spawns effects, may spawn a critter on the NavMesh on
 * master, and recycles with a one-second delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Missile : Projectile {
  private bool boom = false;
  public GameObject explosionEffects;
  public GameObject scorchEffects;
  public float radius = 1f;
  public float fuseTime = 10f;
  private float startTime;
  public GameObject model;
  public TrailRenderer trail;
  private bool hadTarget = false;
  public float turnSpeed = 5f;
  public float thrust = 10f;
  public float startSeekTime = 1f;
  public List<ParticleSystem> trailParticles = new List<ParticleSystem>();
  private float offsetTime;
  private float offsetTime2;
  private bool seeking = false;
  public Stats spawnCritterOnImpact;
  private Transform trailParent;
  public Renderer[] missileRenderers;
  private float currentAccuracy;
  public float accuracyMod = 4f;

  public void Start() {
    if (sound) {
      // The value returned by sound.Play("launch") is used as the delay before the cruising sound
      // starts.
      Invoke("CruisingSound", sound.Play("launch"));
    }
    name = name + "-" + Mathf.FloorToInt(Random.value*999f);
    startTime = NetworkManager.time;
    if (fuseTime > 0f) {
      Invoke("Explode", fuseTime);
    }
    if (trail) {
      trail.enabled = false;
    }

    if (trailParticles.Count > 0) {
      trailParticles.ForEach(tp => tp.enableEmission = false);
    }
    currentAccuracy = accuracyMod;

    // Each missile gets a wobble frequency between 1 and 2, so missiles fired together do not
    // wobble in step.
    offsetTime = Random.value + 1f;
    offsetTime2 = Random.value + 1f;
  }
  public override void Reset() {
    base.Reset();
    currentAccuracy = accuracyMod;
    foreach (Renderer r in missileRenderers) {
      if (r) {
        r.enabled = true;
      }
    }
    startTime = NetworkManager.time;
    if (fuseTime > 0f) {
      Invoke("Explode", fuseTime);
    }
    if (trail) {
      trail.enabled = false;
    }
    if (trailParticles.Count > 0) {
      trailParticles.ForEach(tp => tp.enableEmission = false);
    }
    offsetTime = Random.value + 1f;
    offsetTime2 = Random.value + 1f;

    // Recycle made the body kinematic, so a reused missile must be made dynamic again before it
    // can fly.
    rigidbody.isKinematic = false;
    seeking = false;
    boom = false;
    hadTarget = false;
    if (sound) {
      Invoke("CruisingSound", sound.Play("launch"));
    }
  }

  private void CruisingSound() {
    if (sound) {
      sound.Play("cruising");
    }
  }

  public void OnCollisionEnter(Collision coll) {
    if (!boom) {
      Rigidbody rb = coll.collider.attachedRigidbody;
      // Collisions with the rigidbody that launched the missile are ignored.
      if (rb != null && rb.transform == owner) {
        return;
      }
      boom = true;
      Explode();

    }
  }
  void Explode() {
    // Stops the pending fuse and cruising-sound calls, so an early impact is not followed by a
    // second fuse explosion.
    CancelInvoke();

    AreaDamage(radius);

    RecycleManager.instance.InstantiateGameObject(explosionEffects, this.transform.position, Quaternion.identity);
    if (scorchEffects) {
      RecycleManager.instance.InstantiateGameObject(scorchEffects, this.transform.position, Quaternion.identity);
    }
    BroadcastMessage("OnRecycling");
    // This Recycle override only hides the missile and starts a delayed coroutine, so the object
    // is still active here and the critter spawn below still runs.
    Recycle();
    if (NetworkManager.isMaster && spawnCritterOnImpact) {
      NavMeshHit hit;
      // Looks for the nearest NavMesh point within 10 units, across all areas.
      NavMesh.SamplePosition(transform.position, out hit, 10f, -1);
      // A failed sample is detected by checking for an infinite x coordinate.
      if (float.IsInfinity(hit.position.x)) {
        Debug.LogError("UNABLE TO SPAWN, NO NAVMESH: " + transform.position + " hit: " + hit.position);
      } else {
        GameObject newCritter = RecycleManager.instance.InstantiateGameObject(spawnCritterOnImpact.gameObject, hit.position, Quaternion.identity);
        Stats newStats = newCritter.GetComponent<Stats>();
        if (newStats && newStats.photonView && NetworkManager.connected) {
          // The spawn is relayed to other clients only when there is no IntroScene instance or the
          // loaded level index is above 2.
          if (!IntroScene.instance || Application.loadedLevel > 2) {
            NetworkManager.instance.photonView.RPC("RPCInstantiateStats", PhotonTargets.Others, hit.position, Quaternion.identity, newStats.baseName, newStats.photonView.viewID);
          }
        }
        if (owner) {
          owner.SendMessage("OnMissileSpawn", newCritter, SendMessageOptions.DontRequireReceiver);
        }
      }
    }
  }
  public override void Recycle() {
    // Setting boom stops steering in Update and FixedUpdate, and the kinematic body freezes in
    // place. Renderers are turned back on after one second, just before the base Recycle
    // deactivates the object.
    boom = true;
    rigidbody.isKinematic = true;
    StartCoroutine(DoRecycle());
    foreach (Renderer r in missileRenderers) {
      if (r) {
        r.enabled = false;
      }
    }
    // Setting bliss through its setter also restores the original scale.
    bliss = 0;
  }

  private IEnumerator DoRecycle() {
    yield return new WaitForSeconds(1f);
    foreach (Renderer r in missileRenderers) {
      if (r) {
        r.enabled = true;
      }
    }
    base.Recycle();
  }

  void TurnToAngles(Vector3 eulers) {
    Vector3 localRot = transform.rotation.eulerAngles;
    // Only pitch and yaw are turned toward the target, and the roll angle is kept.
    localRot.x += ShortestTurn(localRot.x, eulers.x, turnSpeed);
    localRot.y += ShortestTurn(localRot.y, eulers.y, turnSpeed);
    transform.localRotation = Quaternion.Euler(localRot);
  }

  /// <summary>
  /// Returns a step of at most turnSpeed in the shorter direction. For example, current 350 and
  /// target 10 give -340, which wraps to 20, so the step is +5 at speed 5. A remaining gap of 2
  /// gives a step of 2, so the turn never overshoots.
  /// </summary>
  private static float ShortestTurn(float currentAngle, float targetAngle, float turnSpeed) {
    float turnAngle = WrapAngle(targetAngle - currentAngle);
    float absTurnAngle = Mathf.Abs(turnAngle);
    if (turnSpeed > absTurnAngle) {
      turnSpeed = absTurnAngle;
    }
    return turnSpeed * Mathf.Sign(turnAngle);
  }

  /// Wrap an angle between -180 and 180 degrees.
  ///
  /// angle - the angle to wrap
  private static float WrapAngle(float angle) {

    // In C#, % keeps the sign of the dividend, so the result lies between -360 and 360 before
    // folding. For example, -340 becomes 20.
    angle %= 360;
    if (angle > 180) {
      angle -= 360;
    } else if (angle < -180) {
      angle += 360;
    }
    return angle;
  }

  private Vector3 eulers;

  public void Update() {
    ShowBlissIndicator();
    if (boom) {
      return;
    }
    if (targetCollider != null && targetCollider.gameObject.activeInHierarchy) {
      targetPosition = targetCollider.bounds.center;
      hadTarget = true;
    } else {
      // Once a target has been tracked, losing it to destruction or deactivation detonates the
      // missile instead of sending it to a stale point.
      if (hadTarget) {

        if (!targetCollider || !targetCollider.gameObject.activeInHierarchy) {
          Explode();
          return;
        }
      }

    }
    Vector3 diff = (targetPosition - transform.position);
    // Proximity detonation applies only when no target collider was ever tracked. With radius 1,
    // the missile explodes within 0.5 units of targetPosition.
    if (!hadTarget && diff.magnitude < radius / 2f) {
      Explode();
      return;
    }
    Quaternion newRotation = Quaternion.LookRotation(diff);
    eulers = newRotation.eulerAngles;

    // The nose is first pointed along the velocity, then nudged toward the target, and FixedUpdate
    // applies thrust along that forward axis.
    this.transform.LookAt(transform.position + this.rigidbody.velocity);
    if (seeking) {
      TurnToAngles(eulers);
      if (currentAccuracy > 0) {
        // Wobble strength decays by 0.1 per second, so the default 4 reaches zero after about 40
        // seconds and then stays at zero.
        currentAccuracy -= Time.deltaTime * 0.1f;
      } else {
        currentAccuracy = 0;
      }
    }
  }
  public void FixedUpdate() {
    if (boom) {
      return;
    }
    if (seeking) {
      this.rigidbody.AddForce(transform.forward * thrust);
      // The sideways and vertical push each swing between plus and minus currentAccuracy, at the
      // missile's own two frequencies.
      Vector3 noise = currentAccuracy * transform.right * Mathf.Sin(NetworkManager.time * offsetTime) + currentAccuracy * transform.up * Mathf.Sin(NetworkManager.time * offsetTime2);
      this.rigidbody.AddForce(noise);
    } else {
      // Seeking and the trail effects begin once more than startSeekTime (1 second by default) has
      // passed since launch or reset.
      if (NetworkManager.time - startTime > startSeekTime) {
        if (trail) {
          trail.enabled = true;
        }
        if (trailParticles.Count > 0) {
          trailParticles.ForEach(tp => tp.enableEmission = true);
        }
        seeking = true;
      }

    }
  }
  public void OnDrawGizmos() {
    Gizmos.color = Color.red;
    Gizmos.DrawLine(transform.position, targetPosition);
    Gizmos.color = Color.yellow;
    Gizmos.DrawRay(transform.position, transform.forward * 3f);
    Gizmos.color = Color.blue;
    Gizmos.DrawRay(transform.position, transform.forward * 3f);
  }
}
