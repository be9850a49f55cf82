/*
 * Builds up meteor points over time in challenge, nightmare and arena levels and, on the master
 * client, occasionally launches a shower that rains meteors around the players. Update accumulates
 * points after a per-level delay. DoMeteorShower shows a warning, waits, turns the accumulated
 * points into a meteor size and spawns meteors one by one. Spawns run locally and are mirrored to
 * other clients by RPC, while RPCMeteorShower resets the remote buildup.
 */
using UnityEngine;
using System.Collections;

public class MeteorShowers : MonoBehaviour {
	
	static MeteorShowers _instance;
	
	public static MeteorShowers instance{
		get {
			if (_instance == null){
				_instance = FindObjectOfType(typeof(MeteorShowers)) as MeteorShowers;
			}
			
			return _instance;
		}
	}

	bool meteorsActive = false;
	int pointsPerSecondPerPlayer = 1;
	float chance = 0.1f;
	float meteorPoints = 0;
	int pointsPerMeteor = 100;
	public LayerMask layerGround;
	
	[Comment ("Base buildup speed - number of points per player per second. Once over 100 points => chance of meteor")]
	public float baseBuildupSpeed = 0.5f;
	[Comment ("Speed of meteor build up for challenge")]
	public float challengeBuildupSpeedModifier = 1f;
	[Comment ("Speed of meteor build up for nightmare")]
	public float nightmareBuildupSpeedModifier = 2f;
	[Comment ("Speed of meteor build up for arena")]
	public float arenaBuildupSpeedModifier = 1f;
	[Comment ("Amount of extra buildup per extra player past the first")]
	public float extraBuildupPerPlayer = 0.33f;
	
	[Comment ("Number of seconds to wait before starting to build up meteors")]
	public float delayBeforeBuildupChallenge;
	public float delayBeforeBuildupNightmare;
	public float delayBeforeBuildupArena;
	float delayTillBuildup = 0;
	
	float minimumShowerDelay = 30f;
	float warningTime = 4f;
	
	bool incoming;
	float meteorStartTime;
	public AudioClip meteorWarning;


	// Use this for initialization
	void Start () {
		// Meteors stay inactive when no LevelSpecifics exists or the level is of another type.
		if (LevelSpecifics.instance){
			if (LevelSpecifics.instance.levelType == LevelSpecifics.LevelType.CHALLENGE || 
			    LevelSpecifics.instance.levelType == LevelSpecifics.LevelType.NIGHTMARE ||
			   	LevelSpecifics.instance.levelType == LevelSpecifics.LevelType.ARENA) {
				meteorsActive = true;
				if (LevelSpecifics.instance.levelType == LevelSpecifics.LevelType.CHALLENGE){
					delayTillBuildup = delayBeforeBuildupChallenge;	
				} else if (LevelSpecifics.instance.levelType == LevelSpecifics.LevelType.NIGHTMARE){
					delayTillBuildup = delayBeforeBuildupNightmare;
				} else if (LevelSpecifics.instance.levelType == LevelSpecifics.LevelType.ARENA){
					delayTillBuildup = delayBeforeBuildupArena;
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (Application.isPlaying){
			if (Level.instance.InProgress() && !Level.instance.victoryAchieved && meteorsActive){
				if (delayTillBuildup > 0){
					delayTillBuildup -= Time.deltaTime;
				} else {
					// Points scale with player count: with base 0.5 and extra 0.33, two players
					// build 0.5 × 1.33 = 0.665 points per second before the mode modifier.
					float p = baseBuildupSpeed * Time.deltaTime * pointsPerSecondPerPlayer * (1 + (Player.players.Count-1) * extraBuildupPerPlayer);
					if (LevelSpecifics.instance.levelType == LevelSpecifics.LevelType.CHALLENGE){
						p *= challengeBuildupSpeedModifier;
					} else if (LevelSpecifics.instance.levelType == LevelSpecifics.LevelType.NIGHTMARE){
						p *= nightmareBuildupSpeedModifier;
					} else if (LevelSpecifics.instance.levelType == LevelSpecifics.LevelType.ARENA){
						p *= arenaBuildupSpeedModifier;
					}
					
					meteorPoints += p;
					
					// A shower starts only when none is running, at least 30 seconds have passed
					// since the last start, points exceed 100 and this client is master. It also
					// needs a per-frame roll of chance × deltaTime, which averages 0.1 showers per
					// second.
					if (incoming == false && NetworkManager.time - meteorStartTime > minimumShowerDelay && meteorPoints > pointsPerMeteor && Random.value < chance * Time.deltaTime && NetworkManager.isMaster){
						StartCoroutine(DoMeteorShower());
					}
				}
			}
		}
	}
	
	IEnumerator DoMeteorShower(){
		incoming = true;
		meteorStartTime = NetworkManager.time;
		if (NetworkManager.connected){
			photonView.RPC ("RPCMeteorShower", PhotonTargets.Others);
		}
		
		NNMeteor.instance.Show();

		// The warning runs for four seconds before any meteor falls.
		yield return new WaitForSeconds(warningTime);

		int meteors = 5 + Mathf.FloorToInt(Random.value * 15);
		// Size spreads the points across the meteors: 600 points over 10 meteors gives 5 × 600 /
		// 1000 = 3, with a floor of 0.5.
		float size = 5f * meteorPoints / (pointsPerMeteor * meteors);
		if (size < 0.5f){
			size = 0.5f;
		}
		meteorPoints = 0;

		// Each meteor targets the next player in turn, starting from a random one; CreateMeteor
		// wraps the index with a modulo.
		int firstPlayer = Mathf.FloorToInt(Player.players.Count * Random.value);
		for (int i = 0; i < meteors; i++){
			if (Level.instance.Ended()){
				break;
			}
			CreateMeteor(size * (1 + Random.value * 0.5f), i + firstPlayer);
			// Meteors are staggered by up to one second each.
			yield return new WaitForSeconds(Random.value * 1f);
		}
		
		incoming = false;
	}
	
	[RPC]
	public void RPCMeteorShower(){
		NNMeteor.instance.Show();
		// Clears the delay and points on other clients to match the master's reset.
		delayTillBuildup = 0;
		meteorPoints = 0;
	}
	
	public void DebugMeteor(){
		DebugMeteor(1);
	}
	
	public void DebugMeteor(float size){
		if (!incoming){
			// A debug shower sets points to 100 × size, which DoMeteorShower then divides into
			// per-meteor sizes.
			meteorPoints = 100 * size;
			StartCoroutine(DoMeteorShower());
		}
	}
	
	public void AddPoints(int points){
		meteorPoints += points;
	}

	public Meteor meteorPrefab;
	public AnimationCurve meteorIncomingAlpha;
	public AnimationCurve meteorIncomingOffset;

	PhotonView photonView;

	void Awake () {
		photonView = GetComponent<PhotonView>();
	}

	public void CreateMeteor(float size, int num){
		int firstPlayer = num % Player.players.Count;
		// The target lies on a circle of radius 3 + size around the chosen player. It is snapped
		// to the ground hit by a downward ray of length 10 that starts one unit above it.
		Vector3 tPos = Player.players[firstPlayer].transform.position + (McTools.OnUnitCircle() * (3+size));
		Ray r = new Ray(tPos + Vector3.up, -Vector3.up);
		RaycastHit rHit = new RaycastHit();
		if (Physics.Raycast(r, out rHit, 10f, layerGround)){
			tPos = rHit.point + Vector3.up * 0.1f;
		}
		
		// Every meteor starts 40 units straight above its impact point.
		Vector3 randDir = Vector3.up * 40;

		CreateMeteor(tPos, randDir, size);

		if (NetworkManager.connected){
			// Other clients receive the final position, offset and size, so they spawn the same
			// meteor without repeating the random choices.
			photonView.RPC ("RPCCreateMeteor", PhotonTargets.Others, tPos, randDir, size);
		}
	}

	public void CreateMeteor(Vector3 pos, Vector3 offset, float size){
		GameObject meteorInstance;
		meteorInstance = RecycleManager.instance.InstantiateGameObject(meteorPrefab.gameObject, pos + offset, Quaternion.identity);
		Meteor meteor = meteorInstance.GetComponent<Meteor>();
		meteor.SetSize(size);
		meteor.SetImpactPoint(pos);
	}

	[RPC]
	public void RPCCreateMeteor(Vector3 pos, Vector3 offset, float size){
		CreateMeteor (pos, offset, size);
	}
}
