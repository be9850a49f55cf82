/*
 * Polls once per checkInterval second, measured with NetworkManager.time, and declares the level
 * won once every assigned research item reports researchDone. Null entries are ignored, and an
 * empty array never wins.
 */
using UnityEngine;

public class ResearchWinCondition : MonoBehaviour {

    public ResearchItem[] research;

    private float checkTime = 0;
    private float checkInterval = 1;


    // Update is called once per frame
    public void Update() {
        if (research.Length > 0 && NetworkManager.time - checkTime > checkInterval) {
            checkTime = NetworkManager.time;
            bool complete = true;

            for (int i = 0; i < research.Length; i++) {
                if (research[i] && !research[i].researchDone) {
                    complete = false;
                }
            }

            // Destroying the object stops later checks, so the win is reported only once.
            if (complete) {
                Level.instance.WinConditionAchieved();
                Destroy(this.gameObject);
                this.enabled = false;
            }
        }
    }
}
