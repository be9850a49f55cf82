/*
 * Base for state machine actions. The manager property finds the nearest StateMachineManager on
 * this object or an ancestor and caches it; it returns null if none is found.
 */
using UnityEngine;

public class StateMachineEvent : MonoBehaviour {
	StateMachineManager _manager;
	public StateMachineManager manager {
		get {
			if (_manager) {
				return _manager;
			}
			Transform t = transform;
			while (t) {
				StateMachineManager manager;
				if ((manager = t.GetComponent<StateMachineManager>())){
					_manager = manager;
					break;
				}
				t = t.parent;
			}
			return _manager;
		}
	}
}
