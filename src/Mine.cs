/*
 * A mine that drops onto the ground, arms itself after an animation, and explodes when a
 * qualifying rigidbody enters its trigger. Each LateUpdate casts a ray downward until it hits the
 * ground layer. It then snaps the mine to the hit point, shows the grounded renderers and plays
 * "arm". Its colliders switch on only once that clip's length has passed. On the master client, an
 * armed trigger hit by a non-trigger collider whose rigidbody layer is in the affect mask starts
 * "detonate" and relays it to other clients by RPC. Update explodes after the clip length, and
 * Reset reruns the whole sequence for a pooled mine.
 */
using UnityEngine;

public class Mine : Projectile {
  private bool boom = false;
  public GameObject explosionEffects;
  public float radius = 5f;
  public int mineDamage = 50;
  private float boomTime;
  public GameObject model;
  private bool grounded = false;
  private bool armed;
  public Renderer[] groundedRenderers;
  private AnimationQueue animQueue;
  private PhotonView photonView;
  public LayerMask layerGround;
  public Collider bumper;
  public GameObject groundEffect;

  public void Awake() {
    animQueue = GetComponent<AnimationQueue>();
    photonView = GetComponent<PhotonView>();
  }

  public void Start() {
    if (bumper) {
      bumper.enabled = false;
    }
    this.collider.enabled = false;
    name = name + "-" + Mathf.FloorToInt(Random.value*999f);
    foreach (Renderer r in groundedRenderers) {
      r.enabled = false;
    }

  }
  private void LateUpdate() {
    if (!grounded) {
      // The ray starts one unit above the mine and is 10 long, so it finds ground from 1 unit
      // above down to 9 units below.
      Ray ray = new Ray(transform.position + Vector3.up, -Vector3.up);
      RaycastHit hit = new RaycastHit();
      if (Physics.Raycast(ray, out hit, 10f, layerGround)) {
        transform.position = hit.point;
        // Keeps the current forward direction but tilts the mine so its up axis matches the
        // surface normal.
        transform.rotation = Quaternion.LookRotation(transform.forward, hit.normal);
        grounded = true;
        if (groundEffect) {
          RecycleManager.instance.InstantiateGameObject(groundEffect, this.transform.position, transform.rotation);
        }
        foreach (Renderer r in groundedRenderers) {
          r.enabled = true;
        }
        animQueue.Play("arm");
        // Colliders stay disabled until Arm runs, so nothing can trigger the mine during the
        // arming clip.
        Invoke("Arm", animQueue.GetLength("arm"));
      }
    }
  }

  public override void Reset() {
    base.Reset();
    armed = false;
    boom = false;
    grounded = false;
    exploding = false;
    Start();
  }

  public void Arm() {
    armed = true;
    collider.enabled = true;
    if (bumper) {
      bumper.enabled = true;
    }
  }

  public void OnTriggerEnter(Collider coll) {
    if (!armed) {
      return;
    }
    if (coll.isTrigger) {
      return;
    }
    if (!NetworkManager.isMaster) {
      return;
    }
    if (!boom) {
      Rigidbody rb = coll.attachedRigidbody;
      if (!rb) {
        rb = coll.rigidbody;
      }

      if (rb) {
        // Shift binds tighter than &, so this is (1 << layer) & mask. It is nonzero only when the
        // rigidbody's layer is in affect.
        int layerMask = 1 << rb.gameObject.layer & affect.value;
        if (layerMask != 0) {
          boom = true;
          // Master and the RPC receivers each add the clip length to their own
          // NetworkManager.time, so all clients explode when their local animation ends.
          boomTime = NetworkManager.time + animQueue.GetLength("detonate");
          animQueue.Play("detonate");
          if (NetworkManager.connected) {
            photonView.RPC("RPCDetonate", PhotonTargets.Others);
          }
        }

      }
    }
  }

  [RPC]
  private void RPCDetonate() {
    boom = true;
    boomTime = NetworkManager.time + animQueue.GetLength("detonate");
    animQueue.Play("detonate");
  }

  void Update() {
    ShowBlissIndicator();
    if (boom && NetworkManager.time > boomTime) {
      Explode();
    }
  }

  /// <summary>
  /// Update keeps seeing boom true after the deadline, so this guard stops a second explosion
  /// before the object is recycled.
  /// </summary>
  private bool exploding = false;

  void Explode() {
    if (exploding) {
      return;
    }
    exploding = true;

    // Cancels a pending Arm call if the mine explodes before arming finishes.
    CancelInvoke();
    if (NetworkManager.isMaster) {
      // AreaDamage reads the inherited damage field, so the mine's own value must be copied in
      // first.
      damage = mineDamage;
      AreaDamage(radius);
    }

    RecycleManager.instance.InstantiateGameObject(explosionEffects, this.transform.position, Quaternion.identity);
    BroadcastMessage("OnRecycling", SendMessageOptions.DontRequireReceiver);
    Recycle();
  }

  void OnDrawGizmosSelected() {
    Color color = Color.red;
    Gizmos.color = color;
    // The inner sphere marks the full-damage zone of AreaDamage; targets between it and the outer
    // sphere take half damage.
    Gizmos.DrawWireSphere(transform.position, radius / 2f);
    color.a = 0.5f;
    Gizmos.color = color;
    Gizmos.DrawWireSphere(transform.position, radius);
  }

  void OnDeployBy(Player p) {
    owner = p.transform;
  }
}
