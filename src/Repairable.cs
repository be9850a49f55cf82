/*
 * Each frame, once a local player exists, checks whether this enabled, damaged Stats is within the
 * player's repair distance. If so, it asks the player for a repair arm, keeping that arm until it
 * becomes inactive.
 */
using UnityEngine;

public class Repairable : MonoBehaviour {
    Stats stats;
    RepairArm repairArm;

    void Awake() {
        stats = GetComponent<Stats>();       
        useGUILayout = false;
    }

    void Update() {
        if (!Player.me)
            return;

        //if you're repairing
        if (repairArm && !repairArm.gameObject.activeInHierarchy) {
            repairArm = null;
        }
        if (!repairArm && stats.enabled && stats.health < stats.maxHealth) {
            //find if a player isrepairing this
            if ((transform.position-Player.me.transform.position).magnitude < Interaction.instance.repairDistance) {
                repairArm = Player.me.Repairing(stats);
            }
        }
    }
}
