/*
 * A single state: its child transitions are checked in order, and its activateThis objects stay
 * active only while the state is active.
 */
using UnityEngine;

public class StateMachineState : MonoBehaviour {

	StateMachineTransition[] events;
	[Comment("SetActive these objects when in this state.")]
	public GameObject[] activateThis;
	
	public virtual void OnStateEnter() {
		for (int i=0; i<activateThis.Length; i++) {
			if (activateThis[i]) {
				activateThis[i].SetActive(true);
			}
		}
	}
	
	public virtual void OnStateLeave() {
		for (int i=0; i<activateThis.Length; i++) {
			if (activateThis[i]) {
				activateThis[i].SetActive(false);
			}
		}
	}
	
	public StateMachineState Evaluate() {
	
		// The first transition that fires wins; it may send transitionMessage to transitionObject
		// with transitionParam, or with this state when the parameter is empty.
		for (int i=0; i<events.Length; i++) {
			if (events[i].Evaluate(this)) {
				StateMachineState targetState = events[i].targetState;
				if (events[i].transitionObject) {
					if (!string.IsNullOrEmpty(events[i].transitionParam)) {
						events[i].transitionObject.SendMessage(events[i].transitionMessage, events[i].transitionParam);
					} else {
						events[i].transitionObject.SendMessage(events[i].transitionMessage, this);
					}
				}
				return targetState;
			}
		}
		
		// Returning this tells the manager that no change is needed.
		return this;
	}
	
	void Awake() {
		// Transitions come from this object and its children; the listed objects start inactive
		// until the state is entered.
		events = GetComponentsInChildren<StateMachineTransition>();
		for (int i=0; i<activateThis.Length; i++) {
			if (activateThis[i]) {
				activateThis[i].SetActive(false);
			}
		}
	}
}
