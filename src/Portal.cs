/*
 * A paired teleporter between an entrance and an exit. The two find each other through lazily
 * cached static lookups. Each owner carries a movable portal object that Target places within
 * tether range and LateUpdate drops onto the ground. When PortalTrigger reports an entry, Update
 * waits out the cooldown, checks for controllables near the entrance, and starts the Teleport
 * coroutine. Teleport expands the entrance, waits for the animation, triggers the exit's incoming
 * animation, and moves each distinct rigidbody found to the exit one at a time. LateUpdate also
 * drives a sine-shaped expand pulse on expandTransform.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Portal : MonoBehaviour {
  public bool isExit;
  private static Portal _entrance;
  private static Portal _exit;

  public static Portal entrance {
    get {
      if (_entrance == null) {
        // With several matching portals, the last one in the array wins. With none, the cache
        // stays null and the scene is searched again on every access.
        Portal[] portals = FindObjectsOfType(typeof(Portal)) as Portal[];
        for (int i = 0; i < portals.Length; i++) {
          if (!portals[i].isExit) {
            _entrance = portals[i];
          }
        }
      }
      return _entrance;
    }
  }
  public static Portal exit {
    get {
      if (_exit == null) {
        Portal[] portals = FindObjectsOfType(typeof(Portal)) as Portal[];
        for (int i = 0; i < portals.Length; i++) {
          if (portals[i].isExit) {
            _exit = portals[i];
          }
        }
      }
      return _exit;
    }
  }

  private float animationDelay = 1.2f;
  public float grabRadius = 2f;
  public float tetherRange = 5f;
  public bool portalActive = false;
  public GameObject portal;
  public Portal portalExit;
  public float timeBetweenPortals = 4f;
  private float lastPortalTime;
  public GameObject activeEffect;
  public LayerMask affected;
  public LayerMask triggered;
  public LayerMask layerGround;
  private Stats stats;

  private bool effectActive = false;

  private TurretAI turret;
  private TurretGimbal gimbal;

  /// <summary>
  /// Starting far in the past puts the expand curve past its end, so the scale rests at minScale
  /// until Expand is called.
  /// </summary>
  private float expandStart = -10f;
  private float baseScale = 5f;
  private float minScale = 1f;
  float effectSpeed = 2f;
  public bool activateMe = false;

  public Transform expandTransform;

  void Start() {
    stats = GetComponent<Stats>();
    turret = GetComponent<TurretAI>();
    gimbal = GetComponent<TurretGimbal>();
    lastPortalTime = NetworkManager.time;
    // This only seeds the fallback position; lastGroundedSet stays false until a ground raycast
    // succeeds, so the fallback is not used before then.
    lastGrounded = portal.transform.position;
    // The entrance links to the exit, and the exit fills in the entrance's link if it is empty, so
    // the pair connects whichever Start runs first.
    if (!isExit && !portalExit) {
      portalExit = exit;
    }
    if (isExit && entrance != null && entrance.portalExit == null) {
      entrance.portalExit = this;
    }

    if (!portalActive) {
      Disable();
    }
  }

  public void Enable() {
    if (!portalActive) {
      portalActive = true;
      portal.SetActive(true);
      // Clearing grounded makes the next LateUpdate raycast the portal onto the ground again.
      grounded = false;
      lastPortalTime = NetworkManager.time;
    }
  }

  public void Disable() {
    portalActive = false;
    DisableEffect();
    portal.SetActive(false);
  }

  public void EnableEffect() {
    if (!effectActive) {
      effectActive = true;
      activeEffect.SetActive(true);
    }
  }

  public void DisableEffect() {
    if (effectActive) {
      effectActive = false;
      activeEffect.SetActive(false);
    }
  }

  public void TriggerHit(Transform t) {
    // Only sets a flag; the passed transform is not used, and Update does the actual check.
    activateMe = true;
  }

  private bool teleporting = false;

  private bool grounded = false;

  void Update() {
    if (!isExit) {
      if (portalActive && portalExit != null && portalExit.portalActive && portalExit.isExit) {
        EnableEffect();
      } else {
        DisableEffect();
      }
    } else {
      if (portalActive) {
        EnableEffect();
      } else {
        DisableEffect();
      }
    }

    if (!isExit && portalActive && activateMe && !teleporting && portalExit != null && portalExit.portalActive && portalExit.isExit) {
      if (NetworkManager.time > lastPortalTime + timeBetweenPortals) {
        // The flag stays set while the cooldown runs, so an entry during the cooldown is handled
        // as soon as the cooldown ends.
        activateMe = false;

        LayerMask triggeredMask = triggered;
        LayerMask affectedMask = affected;
        if (turret.playerMounted) {
          Debug.Log("mounted turret... ignore player");
          // While a player rides the turret, the player layer is removed from both masks, so the
          // player neither triggers nor gets teleported.
          triggeredMask &= ~(1 << Player.playerLayer);
          affectedMask &= ~(1 << Player.playerLayer);
        }
        var found = Controllable.FindAllNearby(portal.transform, triggeredMask, grabRadius);
        if (found.Count > 0) {
          StartCoroutine(Teleport(affectedMask));
          // The cooldown restarts only when something was actually found near the entrance.
          lastPortalTime = NetworkManager.time;
        }
      }


    }

  }

  private bool lastGroundedSet;
  private Vector3 lastGrounded;

  public IEnumerator Teleport(LayerMask aff) {
    Expand();
    teleporting = true;
    yield return new WaitForSeconds(animationDelay);

    portalExit.AnimateIncoming();

    var found = Controllable.FindAllNearby(portal.transform, aff, grabRadius);
    // One rigidbody can own several colliders, so each rigidbody's transform is moved only once.
    HashSet<Transform> processed = new HashSet<Transform>();
    for (int i = 0; i < found.Count; i++) {
      if (found[i]) {
        Rigidbody r = found[i].rigidbody;
        if (!r) {
          r = found[i].attachedRigidbody;
        }
        if (r) {
          Transform ft = r.transform;
          if (!processed.Contains(ft)) {
            processed.Add(ft);
            TurretAI turret = ft.GetComponent<TurretAI>();

            if (turret && (turret.playerMounted || turret.turretBase)) {
              continue;
            }

            ft.position = portalExit.portal.transform.position;
            if (ft.gameObject.GetComponent<NavMeshAgent>() != null) {
              ft.gameObject.AddComponent<Birth>();
            }
            // Arrivals are staggered by 0.1 seconds. teleporting stays true for the whole loop,
            // which blocks Target and any new teleport.
            yield return new WaitForSeconds(0.1f);
          }
        }
      }
    }
    teleporting = false;
  }


  public void Target(Vector3 position) {
    if (portal && !teleporting) {
      grounded = false;
      // Half the boosted tether range is the limit. With tetherRange 5 and multiplier 1 the limit
      // is 2.5, so a point 4 units away is placed 2.5 units along the same direction.
      float range = tetherRange * stats.boostMultiplier / 2f;
      Vector3 offset = position - this.transform.position;
      if (offset.magnitude < range) {
        portal.transform.position = position;
      } else {
        portal.transform.position = transform.position + offset.normalized * range;
      }
      if (gimbal) {
        gimbal.TargetTransform(portal.transform);
      }
    }
  }
  private void LateUpdate() {
    if (!grounded) {
      Ray ray = new Ray(portal.transform.position + Vector3.up, -Vector3.up);
      RaycastHit hit = new RaycastHit();
      if (Physics.Raycast(ray, out hit, 10f, layerGround)) {
        // The portal is lifted 0.02 units above the hit point, and the exit portal another 4 units
        // above that.
        portal.transform.position = hit.point + Vector3.up * 0.02f;
        if (isExit) {
          portal.transform.position += Vector3.up * 4;
        }
        grounded = true;
        lastGrounded = portal.transform.position;
        lastGroundedSet = true;
        // The first successful grounding is what switches an inactive portal on.
        if (!portalActive) {
          Enable();
        }

      } else {
        // Without ground below, the portal returns to its last grounded spot. If it was never
        // grounded, it is disabled.
        if (lastGroundedSet) {
          portal.transform.position = lastGrounded;
          grounded = true;
        } else {
          if (portalActive) {
            Disable();
          }
        }

      }
    }

    if (expandTransform) {
      // The angle is clamp(2 * elapsed, 0, PI) and the scale is 1 + 4 * sin(angle). The portal
      // grows from 1 to 5 at about 0.79 s and shrinks back to 1 at about 1.57 s.
      expandTransform.localScale = (minScale + (baseScale - minScale) * Mathf.Sin(Mathf.Clamp(effectSpeed * (NetworkManager.time - expandStart), 0f, Mathf.PI))) * Vector3.one;
    }
  }

  public void AnimateIncoming() {
    // This sends Expand to components on the portal object and its children, rather than calling
    // Expand on this Portal.
    portal.BroadcastMessage("Expand");
  }

  void OnDrawGizmosSelected() {
    Gizmos.color = Color.white;
    Gizmos.DrawWireSphere(portal ? portal.transform.position : transform.position, grabRadius);
  }

  public void Expand() {
    expandStart = NetworkManager.time;
  }
}
