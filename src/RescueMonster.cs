/*
 * On the master, frees a captive soldier once every object in killMeToFree is gone. It then either
 * tethers the soldier to the first player, applying freeFollowRange when that is positive, or
 * clears the tether. After freeing, the check never runs again.
 */
using UnityEngine;

public class RescueMonster : MonoBehaviour {
    public AISoldier soldier;
    public GameObject[] killMeToFree;
    private bool freed = false;
    public float freeFollowRange;
    public bool tetherToPlayerOnFree = true;
	
	// Update is called once per frame
	void Update () {
        if (!NetworkManager.isMaster)
            return;

        if (!freed) {
            bool free = true;
            for (int a=0; a<killMeToFree.Length; a++) {
                // Unity's null comparison treats destroyed objects as null, so destroyed entries
                // count as gone; an empty array frees the soldier at once.
                if (killMeToFree[a] != null) {
                    free = false;
                }
            }
            if (free) {
                freed = true;
                if (tetherToPlayerOnFree) {
                    soldier.tethered = true;
                    soldier.tether = Player.players[0].transform;
                    if (freeFollowRange > 0) {
                        soldier.tetherRange = freeFollowRange;
                    }
                }
                else {
                    soldier.tethered = false;
                    soldier.tether = null;
                }
            }
        }
	}
}
