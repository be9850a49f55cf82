/*
 * Clears the invulnerable flag on the assigned Stats each time this object is enabled, and logs
 * the change.
 */
using UnityEngine;

public class OnEnableSetVulnerable : MonoBehaviour {

	// Stats to remove immunity from
	[Comment("Stats to remove immunity from")]
	public Stats stats;

	void OnEnable () {
		Debug.Log("SETTING: " + stats.name + ".invulnerable TO " + false);
		stats.invulnerable = false;
	}
}
