/*
 * Click-to-move test helper. A left click raycasts up to 100 units against the "GROUND" layer and
 * sends the NavMeshAgent to the hit point.
 */
using UnityEngine;

public class AIClick : MonoBehaviour {
	NavMeshAgent agent;
	// Use this for initialization
	void Start () {
		agent = GetComponent<NavMeshAgent>();
	}
	
	// Update is called once per frame
	void Update () {
		if (XInput.GetMouseButtonDown(0)) {
			RaycastHit hit;
			if (Physics.Raycast(Camera.main.ScreenPointToRay(XInput.mousePosition), out hit, 100.0f, 1 << LayerMask.NameToLayer("GROUND"))) {
				agent.destination = hit.point;
			}
		}
	}

	/// <summary>
	/// Draws the agent's path corners joined from the current position, plus a magenta sphere for a
	/// nonzero stopping distance.
	/// </summary>
	void OnDrawGizmos() {
		if (agent != null && agent.path != null) {
			Gizmos.color = Color.black;
			Vector3 last = transform.position;
			for (int i=0; i<agent.path.corners.Length; i++) {
				Gizmos.DrawWireSphere(agent.path.corners[i], 0.1f);
				Gizmos.DrawLine(last, agent.path.corners[i]);
				last = agent.path.corners[i];
			}
			Gizmos.color = Color.magenta;
			if (agent.stoppingDistance > 0) {
				Gizmos.DrawWireSphere(transform.position, agent.stoppingDistance);
			}
		}
	}
}
