/*
 * Transition that fires once real time passes a deadline set in Start, delayBeforeTransition
 * seconds later, so the delay counts from Start rather than from entering the state.
 */
using UnityEngine;

public class AutomaticTransition : StateMachineTransition {
	
	float timer;
	public float delayBeforeTransition = 10;
	
	void Start() {
		timer = Time.realtimeSinceStartup + delayBeforeTransition;
		Debug.Log("SETUP: " + Time.realtimeSinceStartup + " timer: " + timer);
	}
	
	public override bool Evaluate (StateMachineState current) {
		Debug.Log ("EVALUATE: " + Time.realtimeSinceStartup + " timer: " + timer);
		if (Time.realtimeSinceStartup > timer) {
			return true;
		}
		return false;
	}
}
