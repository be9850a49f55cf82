/*
 * On the master only, once the barrel has taken any damage it starts burning, and after timeToLive
 * plus up to randomTime seconds it deals its full maxHealth to itself as heat damage.
 */
using UnityEngine;

public class Barrel : MonoBehaviour {


	Stats stats;
	bool onFire;
	
	public float timeToLive = 1f;
	public float randomTime = 2;
	
	void Start () {
		stats = GetComponent<Stats>();
	}
	
	void Update () {
		if(NetworkManager.isMaster && !onFire && stats.health < stats.maxHealth)
		{
			onFire = true;
			// onFire ensures that only one delayed kill is scheduled.
			Invoke("KillMe",timeToLive + Random.value*randomTime);
		}
	}
	
	void KillMe()
	{
		stats.Damage(null,stats.maxHealth,Damageable.DamageType.HEAT);
	}
}
