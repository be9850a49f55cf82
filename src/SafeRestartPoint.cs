/*
 * Keeps itself on the navigation mesh near the local player. At start it snaps to the nearest nav
 * mesh point within 1000 units of the player. After the first second of real time, every frame it
 * follows whenever a nav point lies within 1 unit of the player.
 */
using UnityEngine;

public class SafeRestartPoint : MonoBehaviour {
	
	private float lastCheck = 0;

	void Start () {
		NavMeshHit navHit;
		if (NavMesh.SamplePosition(Player.me.transform.position, out navHit, 1000f, 65535)) {
			transform.position = navHit.position;
		}
	}
	
	void Update () {
		NavMeshHit navHit;
		if (Time.realtimeSinceStartup - lastCheck > 1f && NavMesh.SamplePosition(Player.me.transform.position, out navHit, 1f, 65535)) {
			transform.position = navHit.position;
		}
	}

}
