/*
 * Deals periodic heat damage, with a spawned effect, to every living player below a height
 * threshold.
 */
using UnityEngine;

public class LavaDamage : MonoBehaviour {
	float lastLavaTick;

	public GameObject damageEffect;
	public float lavaTickTime = 1;
	public float lavaDamage = 5;
	public float lavaYThreshold = -2;

	void Update ()
	{
		// Runs at most once per lavaTickTime of network time; with the default of 1, a player in
		// lava takes 5 damage about once a second.
		if (NetworkManager.time - lastLavaTick > lavaTickTime) {
			for (int i = 0; i < Player.players.Count; i ++) {
				Player p = Player.players[i];
				if (p && !p.dead) {
					if (p.transform.position.y < lavaYThreshold) {
						p.Damage ((Transform)null, lavaDamage, Damageable.DamageType.HEAT);
						RecycleManager.instance.InstantiateGameObject(damageEffect, p.transform.position, Quaternion.identity);
					}
				}
			}

			lastLavaTick = NetworkManager.time;
		}
	}
}
