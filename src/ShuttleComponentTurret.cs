/*
 * Once the local player carries this turret within 7 units of the shuttle, it is dropped and flown
 * over collectSpeed seconds to the shuttle's fruit collection point. On arrival it plays its
 * sound, grants its nonzero upgrade levels through the Shop, raises a collect event and destroys
 * itself.
 */
using UnityEngine;

public class ShuttleComponentTurret : Item {

	private TurretAI turret;
	
	public int repairArm = 0;
	public int armour = 0;
	public int booster = 0;
	public AudioClip collectSound;
	
	private Transform collecting = null;
	private Vector3 collectStartPoint;
	private float collectTime;
	private float collectSpeed = 0.5f;
	
	void Start () {
		turret = GetComponent<TurretAI>();
	}
	
	// Update is called once per frame
	void Update () {
		if(collecting == null){
			if((transform.position - Shuttle.instance.transform.position).magnitude < 7 && turret && turret == Player.me.currentTurret){
				// flick client side, let networkvehicle tell it not to if network says something different
				Debug.LogError("NOT SORTED FOR NETWORKING");
				Player.me.Drop(turret, null);
				
				collecting = Shuttle.instance.fruitCollectionPoint.transform;
				collectStartPoint = transform.position;
				collectTime = NetworkManager.time;
			}
		}else{
			// collecting
			
			// move towards point
			transform.position = Vector3.Lerp(collectStartPoint, collecting.position, (NetworkManager.time - collectTime) / collectSpeed);
			
			if(NetworkManager.time - collectTime > collectSpeed){
				// attempt to execute now
				if(collectSound){
					AudioSource.PlayClipAtPoint(collectSound, transform.position);
				}
				
				if(repairArm > 0){
					Shop.instance.CollectRepair(repairArm);
				}
				if(booster > 0){
					Shop.instance.CollectShuttleBooster(booster);
				}
				if(armour > 0){
					Shop.instance.CollectShuttleArmour(armour);
				}
				GameEventManager.instance.OnShuttleCollect(this, Shuttle.instance.transform);
				
				Destroy(gameObject);
			}else{
				// The sine rises from 0 to 1 at half time and back to 0, so the turret hops up to
				// 2 units above the lerped path; at 0.25 s of 0.5 s, v is 1 and the turret sits 2
				// units up.
				float v = Mathf.Sin((NetworkManager.time - collectTime) * Mathf.PI / collectSpeed);
				
				// and also hop along a bit
				transform.position = transform.position + 2 * Vector3.up  * v;
			}
			
			
		}
	}
}
