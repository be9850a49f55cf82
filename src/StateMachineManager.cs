/*
 * Runs a state machine made of child StateMachineState components. On the network master, Update
 * takes the target from the current state and, when it differs, leaves the old state and then
 * enters the new one. Other clients follow through RPCs that carry the state's index.
 */
using UnityEngine;

public class StateMachineManager : MonoBehaviour {
	StateMachineState[] states;
	public StateMachineState startState;
	public StateMachineState currentState;
	public bool paused;
	private PhotonView photonView;
	
	void Awake() {
		photonView = GetComponent<PhotonView>();
		states = GetComponentsInChildren<StateMachineState>();
		currentState = startState;
	}
	
	void Start() {
		if (currentState) {
			// SendMessage reaches only the start state's own object, not its children.
			currentState.SendMessage("OnStateEnter", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	StateMachineState pendingState;
	
	void Update () {
		if (NetworkManager.isMaster) {
			if (currentState && !paused) {
				StateMachineState s = currentState.Evaluate();
				if (s != currentState) {
					// Entry is deferred through pendingState, so if paused is set before the enter
					// step below, entry waits until it clears.
					pendingState = s;
					currentState.BroadcastMessage("OnStateLeave", SendMessageOptions.DontRequireReceiver);
					if (NetworkManager.connected) {
						for (int i=0; i<states.Length; i++) {
							if (states[i] == currentState) {
								// Peers resolve this index against their own states array, so
								// child order must match everywhere.
								photonView.RPC("RPCLeaveState", PhotonTargets.Others, i);
								break;
							}
						}
					}
					currentState = null;
				}
			}
			if (pendingState && !paused) {
				currentState = pendingState;
				pendingState.BroadcastMessage("OnStateEnter", SendMessageOptions.DontRequireReceiver);
				if (NetworkManager.connected) {
					for (int i=0; i<states.Length; i++) {
						if (states[i] == pendingState) {
							photonView.RPC("RPCEnterState", PhotonTargets.Others, i);
							break;
						}
					}
				}
				pendingState = null;
			}
		}
	}
	
	[RPC]
	public void RPCLeaveState(int i) {
		states[i].BroadcastMessage("OnStateLeave", SendMessageOptions.DontRequireReceiver);
	}
	
	[RPC]
	public void RPCEnterState(int i) {
		states[i].BroadcastMessage("OnStateEnter", SendMessageOptions.DontRequireReceiver);
	}
}
