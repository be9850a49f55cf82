/*
 * Triggers a one-time golem-dead loss, or reports the win condition each frame the shuttle is
 * within 8 units of the golem.
 */
using UnityEngine;

public class GolemWinCondition : MonoBehaviour {
	bool triggered;

	public void Update () {
		if (!triggered) {
			if (!Golem.instance || Golem.instance.stats.dead) {
				triggered = true;
				Level.instance.TriggerGameOver(Level.LossReason.GOLEM_DEAD);
			} else {
				if ((Shuttle.instance.transform.position - Golem.instance.transform.position).magnitude < 8) {
					Level.instance.WinConditionAchieved();
				}
			}	
		}
	}
}
