/*
 * Base transition that never fires by default; subclasses override Evaluate, and the fields name
 * the target and an optional message.
 */
using UnityEngine;

public class StateMachineTransition : MonoBehaviour {
	
	public StateMachineState targetState;
	
	public string transitionMessage;
	public GameObject transitionObject;
	public string transitionParam;
	
	public virtual bool Evaluate(StateMachineState current) {
		return false;
	}
}
