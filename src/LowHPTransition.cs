/*
 * Transition that fires when the player's or the shuttle's assigned health drops below its ratio
 * of max health; for example, 0.1 of 200 fires below 20.
 */
using UnityEngine;

public class LowHPTransition : StateMachineTransition {
	public float playerHealthRatio = 0.1f;
	public float shuttleHealthRatio = 0.1f;
	public override bool Evaluate (StateMachineState current) {
		return (Player.me.healthAssigned && Player.me.health < Player.me.maxHealth*playerHealthRatio || Shuttle.instance.stats.healthAssigned && Shuttle.instance.stats.health < Shuttle.instance.stats.maxHealth*shuttleHealthRatio);
	}
}
