/*
 * Trigger volume nested under an AISoldier's rigidbody that lets the soldier make an attack of
 * opportunity on solid bodies entering it, on the master client only. The collider is switched off
 * for one frame each weapon attack delay, so bodies still inside can raise OnTriggerEnter again.
 */
using UnityEngine;

public class GetOutOfMyWayTrigger : MonoBehaviour {
    AISoldier _ai;
    /// <summary>
    /// Resolves the soldier from the rigidbody the collider is attached to on first use and caches
    /// it; when absent it logs an error, returns null and retries on the next access.
    /// </summary>
    internal AISoldier ai {
        get {
            if (!_ai && collider && collider.attachedRigidbody) {
                _ai = collider.attachedRigidbody.GetComponent<AISoldier>();
                if (!_ai) Debug.LogError(base.transform.GetFullPath() + " is not inside an AISoldier, or there's a rigidbody between it and the AISoldier.");
            }
            return _ai;
        }
        set {
            _ai = value;
        }
    }

    void Start() {
        gameObject.layer = LayerMask.NameToLayer("Default");
        collider.isTrigger = true;
        // The pulse period matches the weapon's attack delay; with no soldier or weapon it stays
        // at 1 second.
        if (ai && ai.weapon) toggleTime = toggleDelay = ai.weapon.attackDelay;
    }

    bool toggling;
    float toggleDelay = 1f;
    float toggleTime = 1f;
    /// <summary>
    /// When the timer runs out the collider is disabled and toggling set; the next frame finds it
    /// disabled and turns it back on.
    /// </summary>
    void Update() {
        if (collider.enabled) {
            toggleTime -= Time.deltaTime;
            if (toggleTime <= 0f) {
                toggleTime = toggleDelay;
                collider.enabled = false;
                toggling = true;
            }
        } else {
            if (toggling) {
                toggling = false;
                collider.enabled = true;
            }
        }
    }
    public void OnTriggerEnter(Collider coll) {
        // Only solid colliders count, and only while the weapon is idle and ready to attack.
        if (NetworkManager.isMaster && coll && !coll.isTrigger && ai && !ai.weapon.isAttacking && ai.weapon.CanAttack()) {
            var rb = coll.rigidbody;
            if (!rb) rb = coll.attachedRigidbody;
            if (rb) {
                ai.AttackOfOpportunity(coll);
            }
        }
    }
}
