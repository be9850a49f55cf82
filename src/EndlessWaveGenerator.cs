/*
 * The master client builds each wave of enemy troops, either from a point budget or from a wave
 * event's fixed troop list, and then moves it through three phases in Update. In the bubbling
 * phase it places spawn bubbles shortly before nextWaveTime. In the spawning phase it pops those
 * bubbles as their times pass. On completion it scatters resource pickups, schedules the next wave
 * and generates it. Other clients mirror each step through RPCs, and SendWaveState with RPCSetWave
 * catches up a late joiner. The flags bubbling, bubbled and spawning gate the phases, and nothing
 * runs in Update until Initialise has been called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EndlessWaveGenerator : MonoBehaviour {
	/// <summary>
	/// Pool for budget waves; waveTroops stores indices into this array.
	/// </summary>
	public EndlessWaveGenerator.Troop[] troops;

	/// <summary>
	/// Troop i of a wave is placed at spawnPoints[(spawnPointOffset + i) % Length], so with 3
	/// points and offset 2 the troops go to points 2, 0, 1, 2 and so on.
	/// </summary>
	public EndlessWaveGenerator.SpawnPoint[] spawnPoints;

	private static EndlessWaveGenerator _instance;

	public WaveSpawnPointMonster waveSpawnerPrefab;

	internal float nextWaveTime;

	/// <summary>
	/// Filled in Awake as the largest troop cost, starting from 0; GenerateWave never asks for a
	/// single troop above it.
	/// </summary>
	private int highestCostTroop;

	public int startingPoints;

	public int pointsPerWave;

	/// <summary>
	/// Budget above this is passed to MeteorShowers instead of being spent on troops.
	/// </summary>
	public int maxPoints;

	/// <summary>
	/// GenerateWave doubles the budget on every wave that is a positive multiple of this value,
	/// before the maxPoints cap is applied.
	/// </summary>
	[Comment("Sudden increase of wave strength every N waves")]
	public int waveHiccup;

	public float delayBetweenWaves;

	public float delayBeforeFirstWave;

	private PhotonView photonView;

	/// <summary>
	/// Awake indexes these by their wave number into eventHash; when two entries share a wave the
	/// later one is the one looked up.
	/// </summary>
	public EndlessWaveGenerator.WaveEvent[] waveEvents;

	private IDictionary<int, EndlessWaveGenerator.WaveEvent> eventHash;

	internal int wave;

	/// <summary>
	/// For budget waves these are indices into troops; for static waves the list holds zeros, and
	/// only its length is used, matching spawns.
	/// </summary>
	private List<int> waveTroops;

	private int spawnPointOffset;

	private int wavePoints;

	/// <summary>
	/// bubbling is set when bubble creation starts, bubbled once DoBubble has shown every bubble,
	/// and spawning runs from Spawn until the wave completes.
	/// </summary>
	private bool bubbling;

	private bool bubbled;

	internal bool spawning;

	private bool paused;

	/// <summary>
	/// The three bubble lists are flat, one entry per monster in troop order, so troop i's bubbles
	/// start after the spawnMe counts of all earlier troops. The ID and position lists are filled
	/// on the master only when connected.
	/// </summary>
	private List<SpawnBubble> waveBubbles;

	private List<int> bubbleViewIDs;

	private List<Vector3> bubblePositions;

	public GameObject spawnBubblePrefab;

	/// <summary>
	/// Per troop, the number of its monsters already popped or passed over.
	/// </summary>
	private int[] spawnProgress;

	/// <summary>
	/// A value of 0 or less means the waves never end; a positive value ends play after that wave
	/// completes.
	/// </summary>
	public int waveLimit;

	internal float waveStartTime;

	/// <summary>
	/// Zero means the incoming indicator is not showing; otherwise this is the time it first
	/// appeared, which drives its fade and scale curves.
	/// </summary>
	private float waveIncomingStartTime;

	internal bool initialised;

	/// <summary>
	/// Seconds before nextWaveTime at which bubbling starts, at 0.1 s per monster in the wave.
	/// </summary>
	private float bubbleTime;

	public int extraPointsPerPlayerPerWave;

	public EndlessWaveGenerator()
	{
		this.startingPoints = 5;
		this.pointsPerWave = 5;
		this.maxPoints = 300;
		this.waveHiccup = 10;
		this.delayBetweenWaves = 60f;
		this.delayBeforeFirstWave = 30f;
		this.waveLimit = -1;
		this.extraPointsPerPlayerPerWave = 1;
		this.bubbleTime = 1f;
	}

	public Transform GetRandomSpawnPoint()
	{
		// Scales Random.value by the spawn point count and floors it to pick an index.
		return this.spawnPoints[Mathf.FloorToInt(UnityEngine.Random.value * (float)((int)this.spawnPoints.Length))].transform;
	}

	public static EndlessWaveGenerator instance
	{
		// Looks up the first EndlessWaveGenerator in the scene on first use and caches it; if
		// there is none, it gives null.
		get
		{
			if (_instance == null)
			{
				_instance = UnityEngine.Object.FindObjectOfType(typeof(EndlessWaveGenerator)) as EndlessWaveGenerator;
			}
			return _instance;
		}
	}

	/// <summary>
	/// Only nextWaveTime is streamed: the owner writes it and every other client overwrites its own
	/// copy.
	/// </summary>
	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			stream.SendNext(this.nextWaveTime);
		}
		else
		{
			this.nextWaveTime = (float)stream.ReceiveNext();
		}
	}

	/// <summary>
	/// Registers this component as the one the PhotonView observes, records the highest troop cost,
	/// and indexes the wave events. It hides every event object so it only appears when its wave
	/// spawns, then snaps each child transform onto the ground.
	/// </summary>
	private void Awake()
	{
		this.photonView = base.GetComponent<PhotonView>();
		this.photonView.observed = this;
		for (int i = 0; i < (int)this.troops.Length; i++)
		{
			if (this.highestCostTroop < this.troops[i].cost)
			{
				this.highestCostTroop = this.troops[i].cost;
			}
		}
		this.eventHash = new Dictionary<int, EndlessWaveGenerator.WaveEvent>();
		for (int j = 0; j < (int)this.waveEvents.Length; j++)
		{
			this.eventHash[this.waveEvents[j].wave] = this.waveEvents[j];
			for (int k = 0; k < (int)this.waveEvents[j].enable.Length; k++)
			{
				this.waveEvents[j].enable[k].SetActive(false);
			}
		}
		LayerMask layerMask = 1 << LayerMask.NameToLayer("GROUND");
		foreach (Transform child in base.gameObject.transform)
		{
			RaycastHit hit;
			// The ray starts 2 units above the child and is 10 units long, so it finds ground from
			// 2 above to 8 below the child; a child with no ground in that span is logged and left
			// where it is.
			if (Physics.Raycast(child.transform.position + Vector3.up * 2f, -Vector3.up, out hit, 10f, layerMask))
			{
				child.transform.position = hit.point;
			}
			else
			{
				Debug.LogError(string.Concat(child.name, " is not on the ground!"));
			}
		}
	}

	public void SkipWave()
	{
		// Only acts between waves; waveTroops and nextWaveTime are left unchanged.
		if (!this.spawning && !this.bubbling && !this.bubbled)
		{
			this.wave++;
		}
	}

	public void KickstartWave()
	{
		if (!this.spawning && !this.bubbling && !this.bubbled)
		{
			// Once the countdown reads zero, the master's next Update starts bubbling at once, and
			// DoBubble then shows the bubbles without its 0.1 s waits.
			this.nextWaveTime = NetworkManager.time;
		}
	}

	public void Initialise()
	{
		// Runs only once per instance. Every client sets the first countdown, but only the master
		// moves wave from 0 to 1 and generates it, and clients receive that through
		// RPCWaveGenerated.
		if (!this.initialised)
		{
			this.initialised = true;
			this.nextWaveTime = NetworkManager.time + this.delayBeforeFirstWave;
			if (NetworkManager.isMaster)
			{
				this.wave++;
				this.GenerateWave(this.wave);
			}
		}
	}

	public void GenerateWave(int wave)
	{
		// A static wave event replaces the budget with its own spawns list.
		if (this.eventHash.ContainsKey(wave) && this.eventHash[wave].staticWave)
		{
			this.waveTroops = new List<int>(new int[(int)this.eventHash[wave].spawns.Length]);
			this.spawnPointOffset = Mathf.FloorToInt(UnityEngine.Random.value * (float)((int)this.spawnPoints.Length));
			float totalBubbleTime = 0f;
			for (int i = 0; i < (int)this.eventHash[wave].spawns.Length; i++)
			{
				// Each monster adds 0.1 s, matching the delay DoBubble waits between bubbles.
				totalBubbleTime = totalBubbleTime + (float)this.eventHash[wave].spawns[i].spawnMe.Length * 0.1f;
			}
			this.bubbleTime = totalBubbleTime;
			if (NetworkManager.connected && this.photonView)
			{
				// The master's own state is already set here; other clients apply the same values
				// in RPCWaveGenerated.
				this.photonView.RPC("RPCWaveGenerated", PhotonTargets.Others, new object[] { this.waveTroops.ToArray(), this.spawnPointOffset, wave, this.bubbleTime });
			}
		}
		else
		{
			// Worked example: startingPoints 5, pointsPerWave 5, wave 10, 3 players and 1 extra
			// point give 5 + 50 + 2*10*1 = 75.
			this.wavePoints = this.startingPoints + wave * this.pointsPerWave + Mathf.FloorToInt((float)((Player.players.Count - 1) * wave * this.extraPointsPerPlayerPerWave));
			if (wave > 0 && wave % this.waveHiccup == 0)
			{
				// Continuing the example, with waveHiccup 10 wave 10 doubles to 150.
				this.wavePoints *= 2;
			}
			if (this.wavePoints > this.maxPoints)
			{
				// For example, a budget of 350 sends 50 to meteor showers and keeps 300.
				MeteorShowers.instance.AddPoints(this.wavePoints - this.maxPoints);
				this.wavePoints = this.maxPoints;
			}
			List<int> candidates = new List<int>();
			int previousMaxCost = 0;
			this.waveTroops = new List<int>();
			float totalBubbleTime = 0f;
			int pointsLeft = this.wavePoints;
			bool fallback = false;
			// Troops are picked greedily at random until the budget is spent or nothing affordable
			// remains, so the final pick can take pointsLeft below zero.
			while (pointsLeft > 0)
			{
				// A single troop may use at most half the wave budget, the points still left and
				// the highest troop cost; with a budget of 150 and a highest cost of 40, this
				// gives 40.
				int maxCost = this.wavePoints / 2;
				if (maxCost > pointsLeft)
				{
					maxCost = pointsLeft;
				}
				if (maxCost > this.highestCostTroop)
				{
					maxCost = this.highestCostTroop;
				}
				// Picks normally come from the upper half of that range, 20 to 40 in the example.
				int minCost = maxCost / 2;
				if (fallback)
				{
					// Fallback widens the range to anything up to the points left and stays on for
					// the rest of this wave.
					minCost = 0;
					maxCost = pointsLeft;
				}
				if (maxCost != previousMaxCost)
				{
					candidates = new List<int>();
					for (int t = 0; t < (int)this.troops.Length; t++)
					{
						if (this.troops[t].cost >= minCost && this.troops[t].cost <= maxCost)
						{
							candidates.Add(t);
						}
					}
				}
				if (candidates.Count <= 0)
				{
					Debug.Log(string.Concat("No troops found in range: ", minCost, " to ", maxCost));
					// If even the widened range is empty, the loop ends and the remaining points
					// go unspent.
					if (fallback)
					{
						break;
					}
					else
					{
						fallback = true;
					}
				}
				else
				{
					int pick = Mathf.FloorToInt(UnityEngine.Random.value * (float)candidates.Count);
					EndlessWaveGenerator.Troop troop = this.troops[candidates[pick]];
					totalBubbleTime = totalBubbleTime + (float)troop.spawnMe.Length * 0.1f;
					this.waveTroops.Add(candidates[pick]);
					pointsLeft = pointsLeft - troop.cost;
				}
			}
			// The same offset rotates every troop's spawn point assignment for this wave.
			this.spawnPointOffset = Mathf.FloorToInt(UnityEngine.Random.value * (float)((int)this.spawnPoints.Length));
			this.bubbleTime = totalBubbleTime;
			if (NetworkManager.connected && this.photonView)
			{
				this.photonView.RPC("RPCWaveGenerated", PhotonTargets.Others, new object[] { this.waveTroops.ToArray(), this.spawnPointOffset, wave, this.bubbleTime });
			}
		}
	}

	[RPC]
	public void RPCSetWave(int w, float waveTime, bool isBubbling, int[] troops, int[] viewIDs, Vector3[] positions, int[] progress)
	{
		this.wave = w;
		this.nextWaveTime = waveTime;
		this.spawnProgress = progress;
		if (troops != null && this.TroopsInRange(troops, w))
		{
			this.waveTroops = new List<int>(troops);
		}
		if (isBubbling)
		{
			this.bubbling = true;
			this.RPCBubble(viewIDs, positions);
		}
	}

	[RPC]
	public void RPCSpawnEvent(int w)
	{
		GameEventManager.instance.OnWaveStarted(w, (this.waveLimit > 0 ? this.waveLimit : -1));
		this.spawning = true;
		this.spawnProgress = new int[this.waveTroops.Count];
		if (this.eventHash.ContainsKey(w))
		{
			EndlessWaveGenerator.WaveEvent item = this.eventHash[w];
			for (int i = 0; i < (int)item.enable.Length; i++)
			{
				item.enable[i].SetActive(true);
			}
			if (item.disableFarming)
			{
				Level.instance.FreezeFields();
			}
		}
	}

	[RPC]
	public void RPCWaveGenerated(int[] troopNumbers, int offset, int w, float bt)
	{
		GameEventManager.instance.OnWaveCompleted(w - 1, (this.waveLimit > 0 ? this.waveLimit : -1));
		this.wave = w;
		int spawnPointCount = (int)this.spawnPoints.Length;
		// Brings the offset into range even if it is negative: with 4 spawn points, -1 becomes 3
		// and 9 becomes 1.
		this.spawnPointOffset = (spawnPointCount > 0 ? ((offset % spawnPointCount) + spawnPointCount) % spawnPointCount : 0);
		// A list that fails the range check becomes empty rather than being used.
		this.waveTroops = (this.TroopsInRange(troopNumbers, w) ? new List<int>(troopNumbers) : new List<int>());
		this.bubbleTime = bt;
		// Clearing all three flags lets the next bubble and spawn cycle start from the beginning.
		this.spawning = false;
		this.bubbled = false;
		this.bubbling = false;
	}

	private bool TroopsInRange(int[] troopNumbers, int w)
	{
		if (troopNumbers == null)
		{
			return false;
		}
		// Static waves use list positions as indices into spawns, so only the count has to fit
		// there.
		if (this.eventHash.ContainsKey(w) && this.eventHash[w].staticWave)
		{
			return troopNumbers.Length <= (int)this.eventHash[w].spawns.Length;
		}
		for (int i = 0; i < troopNumbers.Length; i++)
		{
			if (troopNumbers[i] < 0 || troopNumbers[i] >= (int)this.troops.Length)
			{
				return false;
			}
		}
		return true;
	}

	private void Update()
	{
		// Only the master drives waves, and only after Initialise. Pause, a level that has not
		// started and a level that has ended all stop progress for that frame.
		if (this.initialised && NetworkManager.isMaster)
		{
			if (this.paused)
			{
				return;
			}
			else if (Level.instance && !Level.instance.Started())
			{
				return;
			}
			else if (Level.instance && Level.instance.Ended())
			{
				return;
			}
			else if (this.spawning)
			{
				this.ContinueSpawn();
			}
			else
			{
				if (Level.instance.GetEnemyCount() > 100)
				{
					// Pushing the deadline forward by the frame time holds the countdown still
					// while more than 100 enemies are alive.
					this.nextWaveTime = this.nextWaveTime + Time.deltaTime;
				}
				// For example, with 12 monsters bubbleTime is 1.2 s, so bubbling starts 1.2 s
				// before the wave is due.
				if (this.nextWaveTime - NetworkManager.time < this.bubbleTime && !this.bubbling)
				{
					this.Bubble();
				}
				// Spawn also waits for DoBubble to finish, even if the countdown has already
				// passed.
				if (this.nextWaveTime - NetworkManager.time <= 0f && this.bubbled)
				{
					this.Spawn();
				}
				if (this.nextWaveTime - NetworkManager.time <= 2f && !NNWaveCounter.instance.visible)
				{
					GameGUIManager.instance.EnableEndlessWaveGUI();
				}
			}
		}
	}

	public void Pause()
	{
		// nextWaveTime is not moved while paused, so a wave that came due meanwhile starts
		// bubbling on the first frame after Resume.
		this.paused = true;
		if (NNWaveCounter.instance)
		{
			NNWaveCounter.instance.spawning = false;
		}
	}

	public void Resume()
	{
		this.paused = false;
		if (NNWaveCounter.instance)
		{
			NNWaveCounter.instance.spawning = true;
		}
	}

	private void Bubble()
	{
		this.bubbling = true;
		this.waveBubbles = new List<SpawnBubble>();
		this.bubbleViewIDs = new List<int>();
		this.bubblePositions = new List<Vector3>();
		EndlessWaveGenerator.WaveEvent item = null;
		if (this.eventHash.ContainsKey(this.wave) && this.eventHash[this.wave].staticWave)
		{
			item = this.eventHash[this.wave];
		}
		for (int i = 0; i < this.waveTroops.Count; i++)
		{
			EndlessWaveGenerator.Troop troop = null;
			if (item != null)
			{
				troop = item.spawns[i];
			}
			else
			{
				troop = this.troops[this.waveTroops[i]];
			}
			EndlessWaveGenerator.SpawnPoint spawnPoint = this.spawnPoints[(this.spawnPointOffset + i) % (int)this.spawnPoints.Length];
			for (int j = 0; j < (int)troop.spawnMe.Length; j++)
			{
				GameObject prefab = troop.spawnMe[j];
				Vector3 offset = McTools.OnUnitCircle();
				// For example, minRadius 1, radius 4 and Random.value 0.5 give a distance of 2.5.
				offset = offset * (spawnPoint.minRadius + (spawnPoint.radius - spawnPoint.minRadius) * UnityEngine.Random.value);
				NavMeshHit navMeshHit;
				// The result is read through the infinite x coordinate tested next, which marks a
				// sample that found no navmesh within 10 units.
				NavMesh.SamplePosition(offset + spawnPoint.transform.position, out navMeshHit, 10f, -1);
				if (float.IsInfinity(navMeshHit.position.x))
				{
					Debug.LogError(string.Concat(new object[] { "UNABLE TO SPAWN, NO NAVMESH: ", offset + spawnPoint.transform.position, " hit: ", navMeshHit.position }));
					this.waveBubbles.Add(null);
					if (NetworkManager.connected)
					{
						this.bubbleViewIDs.Add(0);
						this.bubblePositions.Add(Vector3.zero);
					}
				}
				else
				{
					Quaternion rotation = spawnPoint.transform.rotation;
					// Adds a random turn about the spawn point's up axis.
					rotation = rotation * Quaternion.AngleAxis(UnityEngine.Random.value * 360f, spawnPoint.transform.up);
					GameObject bubbleObject = RecycleManager.instance.InstantiateGameObject(this.spawnBubblePrefab.gameObject, navMeshHit.position, rotation);
					// A failed navmesh sample records a view ID of 0, so these lists stay aligned
					// with waveBubbles.
					if (NetworkManager.connected)
					{
						PhotonView bubbleView = bubbleObject.GetComponent<PhotonView>();
						this.bubbleViewIDs.Add(bubbleView.viewID);
						this.bubblePositions.Add(navMeshHit.position);
					}
					SpawnBubble component = bubbleObject.GetComponent<SpawnBubble>();
					component.waveDebug = string.Concat(new object[] { "Wave: ", this.wave, " spawn: ", i, " monster: ", j });
					component.waveSpawn = true;
					this.waveBubbles.Add(component);
					// The delay is the time left until the wave plus j spawnDelays; with 1 s left
					// and spawnDelay 0.5, monster j = 2 gets 2 s.
					component.SetSpawn(prefab, this.nextWaveTime - NetworkManager.time + (float)j * troop.spawnDelay);
					// Kept hidden until DoBubble reveals it.
					bubbleObject.SetActive(false);
				}
			}
		}
		if (NetworkManager.connected)
		{
			this.photonView.RPC("RPCBubble", PhotonTargets.Others, new object[] { this.bubbleViewIDs.ToArray(), this.bubblePositions.ToArray() });
		}
		base.StartCoroutine(this.DoBubble());
	}

	[RPC]
	private void RPCBubble(int[] viewIDs, Vector3[] positions)
	{
		if (viewIDs == null)
		{
			viewIDs = new int[0];
		}
		if (positions == null)
		{
			positions = new Vector3[0];
		}
		int bubbleIndex = 0;
		this.waveBubbles = new List<SpawnBubble>();
		this.bubbling = true;
		this.bubbleViewIDs = new List<int>(viewIDs);
		this.bubblePositions = new List<Vector3>(positions);
		EndlessWaveGenerator.WaveEvent item = null;
		if (this.eventHash.ContainsKey(this.wave) && this.eventHash[this.wave].staticWave)
		{
			item = this.eventHash[this.wave];
		}
		for (int i = 0; i < this.waveTroops.Count; i++)
		{
			EndlessWaveGenerator.Troop troop = null;
			if (item != null)
			{
				troop = item.spawns[i];
			}
			else
			{
				troop = this.troops[this.waveTroops[i]];
			}
			EndlessWaveGenerator.SpawnPoint spawnPoint = this.spawnPoints[(this.spawnPointOffset + i) % (int)this.spawnPoints.Length];
			for (int j = 0; j < (int)troop.spawnMe.Length; j++)
			{
				if (bubbleIndex < viewIDs.Length && bubbleIndex < positions.Length && viewIDs[bubbleIndex] > 0)
				{
					GameObject prefab = troop.spawnMe[j];
					Quaternion rotation = spawnPoint.transform.rotation;
					rotation = rotation * Quaternion.AngleAxis(UnityEngine.Random.value * 360f, spawnPoint.transform.up);
					if (!RecycleManager.instance)
					{
						Debug.LogError("UHOH NO RECYCLE MANAGER!");
					}
					GameObject bubbleObject = RecycleManager.instance.InstantiateGameObject(this.spawnBubblePrefab.gameObject, positions[bubbleIndex], rotation, viewIDs[bubbleIndex]);
					SpawnBubble component = bubbleObject.GetComponent<SpawnBubble>();
					component.waveDebug = string.Concat(new object[] { "Wave: ", this.wave, " spawn: ", i, " monster: ", j });
					component.waveSpawn = true;
					this.waveBubbles.Add(component);
					component.SetSpawn(prefab, this.nextWaveTime - NetworkManager.time + (float)j * troop.spawnDelay);
					bubbleObject.SetActive(false);
				}
				// The index advances for every monster, skipped or not, so later entries stay
				// aligned with the master's order.
				bubbleIndex++;
			}
		}
		base.StartCoroutine(this.DoBubble());
	}

	private IEnumerator DoBubble()
	{
		for (int i = 0; i < this.waveTroops.Count; i++)
		{
			EndlessWaveGenerator.SpawnPoint item = this.spawnPoints[(this.spawnPointOffset + i) % (int)this.spawnPoints.Length];
			if (!item.spawner)
			{
				// A spawner left as a child of the spawn point, named after the prefab, is reused
				// instead of creating a new one.
				Transform transforms = item.transform.FindChild(this.waveSpawnerPrefab.name);
				if (transforms != null)
				{
					item.spawner = transforms.GetComponent<WaveSpawnPointMonster>();
				}
				else
				{
					item.spawner = UnityEngine.Object.Instantiate(this.waveSpawnerPrefab, item.transform.position, item.transform.rotation) as WaveSpawnPointMonster;
					item.spawner.transform.parent = item.transform;
					item.spawner.name = this.waveSpawnerPrefab.name;
					Booster component = item.spawner.GetComponent<Booster>();
					// A newly created spawner's Booster range is the spawn radius rounded down,
					// for example 4 for a radius of 4.7.
					component.range = Mathf.FloorToInt(item.radius);
					component.Enable();
				}
			}
			else
			{
				item.spawner.StartOfWave(Mathf.FloorToInt(item.radius));
			}
			GameObject gameObject = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.klaxon, item.transform.position, Quaternion.identity);
			gameObject.audio.Play();
		}
		foreach (SpawnBubble waveBubble in this.waveBubbles)
		{
			// Null entries come from failed navmesh samples.
			if (!waveBubble)
			{
				continue;
			}
			waveBubble.gameObject.SetActive(true);
			// The bubble receives the seconds remaining until its own spawn time.
			waveBubble.ShowBubble(waveBubble.networkSpawnTime - NetworkManager.time);
			// Once the wave is due within 0.1 s, the remaining bubbles are shown in the same
			// frame.
			if (this.nextWaveTime <= NetworkManager.time + 0.1f)
			{
				continue;
			}
			yield return new WaitForSeconds(0.1f);
		}
		for (int j = 0; j < this.waveTroops.Count; j++)
		{
			this.spawnPoints[(this.spawnPointOffset + j) % (int)this.spawnPoints.Length].spawner.EndOfWave();
		}
		this.bubbled = true;
	}

	private void Spawn()
	{
		GameEventManager.instance.OnWaveStarted(this.wave, (this.waveLimit > 0 ? this.waveLimit : -1));
		this.spawning = true;
		this.waveStartTime = NetworkManager.time;
		if (this.eventHash.ContainsKey(this.wave))
		{
			EndlessWaveGenerator.WaveEvent item = this.eventHash[this.wave];
			for (int i = 0; i < (int)item.enable.Length; i++)
			{
				item.enable[i].SetActive(true);
			}
			if (item.disableFarming)
			{
				Level.instance.FreezeFields();
			}
		}
		if (NetworkManager.connected)
		{
			this.photonView.RPC("RPCSpawnEvent", PhotonTargets.Others, new object[] { this.wave });
		}
		// The progress array must match the troop count that ContinueSpawn indexes.
		this.spawnProgress = new int[this.waveTroops.Count];
	}

	private void ContinueSpawn()
	{
		int bubbleOffset = 0;
		bool allSpawned = true;
		EndlessWaveGenerator.WaveEvent item = null;
		if (this.eventHash.ContainsKey(this.wave) && this.eventHash[this.wave].staticWave)
		{
			item = this.eventHash[this.wave];
		}
		for (int i = 0; i < this.waveTroops.Count; i++)
		{
			EndlessWaveGenerator.Troop troop = null;
			if (item != null)
			{
				troop = item.spawns[i];
			}
			else
			{
				troop = this.troops[this.waveTroops[i]];
			}
			if (this.spawnProgress[i] < (int)troop.spawnMe.Length)
			{
				allSpawned = false;
				SpawnBubble spawnBubble = this.waveBubbles[this.spawnProgress[i] + bubbleOffset];
				// A null placeholder, left by a failed navmesh sample, is passed over so the wave
				// can still complete.
				if (!spawnBubble)
				{
					this.spawnProgress[i]++;
				}
				else if (spawnBubble.networkSpawnTime < NetworkManager.time)
				{
					spawnBubble.Pop();
					if (NetworkManager.connected)
					{
						// Zeroing the ID makes a player who joins later skip this bubble in
						// RPCBubble instead of recreating it.
						this.bubbleViewIDs[this.spawnProgress[i] + bubbleOffset] = 0;
					}
					this.waveBubbles[this.spawnProgress[i] + bubbleOffset] = null;
					this.spawnProgress[i]++;
				}
			}
			bubbleOffset = bubbleOffset + (int)troop.spawnMe.Length;
		}
		if (!allSpawned)
		{
			return;
		}
		else
		{
			List<Vector3> resourcePositions = new List<Vector3>();
			List<int> resourceViewIDs = new List<int>();
			for (int j = 0; j < this.waveTroops.Count; j++)
			{
				EndlessWaveGenerator.Troop troop = null;
				EndlessWaveGenerator.SpawnPoint spawnPoint = this.spawnPoints[(this.spawnPointOffset + j) % (int)this.spawnPoints.Length];
				if (item != null)
				{
					troop = item.spawns[j];
				}
				else
				{
					troop = this.troops[this.waveTroops[j]];
				}
				// For example, cost 16 gives 2 pickups, while cost 3 gives 0 because sqrt(3)/2 is
				// about 0.87.
				int resourceCount = Mathf.FloorToInt(Mathf.Sqrt((float)troop.cost) / 2f);
				if (resourceCount > 0)
				{
					for (int k = 0; k < resourceCount; k++)
					{
						NavMeshHit navMeshHit;
						Vector3 position = spawnPoint.transform.position + McTools.OnUnitCircle() * UnityEngine.Random.value;
						NavMesh.SamplePosition(position, out navMeshHit, 10f, -1);
						if (!float.IsInfinity(navMeshHit.position.x))
						{
							// Positions are raised 2 units above the navmesh point, and samples
							// that fail are dropped.
							position = navMeshHit.position + Vector3.up * 2f;
							resourcePositions.Add(position);
							GameObject resourceObject = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.resourcePickup.gameObject, position, Quaternion.identity);
							Pickup pickup = resourceObject.GetComponent<Pickup>();
							GameEventManager.instance.OnSpawnResource(pickup);
							if (NetworkManager.connected)
							{
								resourceViewIDs.Add(pickup.photonView.viewID);
							}
						}
					}
				}
			}
			if (NetworkManager.connected && resourceViewIDs.Count > 0)
			{
				// Positions and IDs line up here because both are added together whenever the game
				// is connected.
				NetworkManager.instance.NetworkScatterResources(resourcePositions.ToArray(), resourceViewIDs.ToArray());
			}
			this.spawning = false;
			this.bubbled = false;
			this.bubbling = false;
			// item is only set for static waves, so only a static wave event's delayTillNextWave
			// is consulted; a negative value falls back to delayBetweenWaves.
			if (item != null && item.delayTillNextWave >= 0f)
			{
				this.nextWaveTime = NetworkManager.time + item.delayTillNextWave;
			}
			else
			{
				this.nextWaveTime = NetworkManager.time + this.delayBetweenWaves;
			}
			GameEventManager.instance.OnWaveCompleted(this.wave, (this.waveLimit > 0 ? this.waveLimit : -1));
			this.wave++;
			// For example, with waveLimit 20, completing wave 20 moves wave to 21 and ends play
			// instead of generating another wave.
			if (this.waveLimit > 0 && this.wave > this.waveLimit)
			{
				this.WavesCompleted();
			}
			else
			{
				this.GenerateWave(this.wave);
			}
			return;
		}
	}

	private void WavesCompleted()
	{
		for (int i = 0; i < (int)this.spawnPoints.Length; i++)
		{
			if (this.spawnPoints[i] != null && this.spawnPoints[i].spawner)
			{
				this.spawnPoints[i].spawner.EndOfAllWaves();
			}
		}
		Level.instance.FreezeFields();
		if (NetworkManager.connected && NetworkManager.isMaster)
		{
			this.photonView.RPC("RPCWavesCompleted", PhotonTargets.Others, new object[0]);
		}
		base.enabled = false;
	}

	[RPC]
	private void RPCWavesCompleted()
	{
		this.WavesCompleted();
	}

	public void SendWaveState(PhotonPlayer otherPlayer)
	{
		int[] troopArray = null;
		if (this.waveTroops != null)
		{
			troopArray = this.waveTroops.ToArray();
		}
		int[] viewIDArray = null;
		if (this.bubbleViewIDs != null)
		{
			viewIDArray = this.bubbleViewIDs.ToArray();
		}
		Vector3[] positionArray = null;
		if (this.bubblePositions != null)
		{
			positionArray = this.bubblePositions.ToArray();
		}
		this.photonView.RPC("RPCSetWave", otherPlayer, new object[] { this.wave, this.nextWaveTime, this.bubbling, troopArray, viewIDArray, positionArray, this.spawnProgress });
		bool disableFarming = false;
		string enableMe = string.Empty;
		for (int i = 0; i < (int)this.waveEvents.Length; i++)
		{
			if (this.waveEvents[i].wave <= this.wave)
			{
				for (int j = 0; j < (int)this.waveEvents[i].enable.Length; j++)
				{
					if (this.waveEvents[i].enable[j] && this.waveEvents[i].enable[j].activeInHierarchy)
					{
						// Each entry is an array index pair plus a newline, for example event 2,
						// object 0 becomes "2:0\n"; the first number is the position in
						// waveEvents, not a wave number.
						enableMe = string.Concat(new string[] { enableMe, i.ToString(), ":", j.ToString(), "\n" });
					}
				}
				if (this.waveEvents[i].disableFarming)
				{
					disableFarming = true;
				}
			}
		}
		this.photonView.RPC("RPCPastWaveEvents", otherPlayer, new object[] { disableFarming, enableMe });
	}

	[RPC]
	public void RPCPastWaveEvents(bool disableFarming, string enableMe)
	{
		if (disableFarming)
		{
			Level.instance.FreezeFields();
		}
		if (enableMe == null)
		{
			return;
		}
		// The empty piece after the final newline has a single part and is skipped by the length
		// check.
		string[] entries = enableMe.Split(new char[] { '\n' });
		for (int i = 0; i < (int)entries.Length; i++)
		{
			string[] parts = entries[i].Split(new char[] { ':' });
			if (parts.Length > 1)
			{
				int eventIndex;
				int objectIndex;
				if (!int.TryParse(parts[0], out eventIndex) || !int.TryParse(parts[1], out objectIndex))
				{
					continue;
				}
				// Indices that do not parse or lie out of range are skipped.
				if (eventIndex >= 0 && objectIndex >= 0 && this.waveEvents.Length > eventIndex && this.waveEvents[eventIndex].enable.Length > objectIndex)
				{
					this.waveEvents[eventIndex].enable[objectIndex].SetActive(true);
				}
			}
		}
	}

	public void IncomingWaveGUI()
	{
		GUI.depth = 10;
		if (GameGUIManager.instance.HideObjectGUI())
		{
			return;
		}
		else if (this.waveTroops == null)
		{
			return;
		}
		else
		{
			float timeLeft = this.nextWaveTime - NetworkManager.time;
			int secondsLeft = Mathf.RoundToInt(timeLeft);
			if (secondsLeft >= -1)
			{
				if (secondsLeft < 45)
				{
					if (this.waveLimit <= 0 || this.wave <= this.waveLimit)
					{
						if (this.waveIncomingStartTime == 0f)
						{
							this.waveIncomingStartTime = NetworkManager.time;
						}
						float iconWidth = XGUI.gscale * 48f;
						Texture texture = GameGUIManager.instance.incomingWaveBG;
						Texture[] textureArray = GameGUIManager.instance.incomingWaveTicks;
						float iconHeight = iconWidth * (float)texture.height / (float)texture.width;
						int maxSeconds = 45;
						if (secondsLeft > maxSeconds)
						{
							secondsLeft = maxSeconds;
						}
						// For example, with 10 tick textures and 30 s left the tick is 6; since 6
						// is not above 2*10/3 = 6, it is drawn yellow, and higher ticks are green.
						int tick = secondsLeft * (int)textureArray.Length / maxSeconds;
						if (tick >= (int)textureArray.Length)
						{
							tick = (int)textureArray.Length - 1;
						}
						Color tickColor = Color.green;
						if (tick <= 2 * (int)textureArray.Length / 3)
						{
							tickColor = Color.yellow;
						}
						tickColor.a = GameGUIManager.instance.waveSpawnIndicatorAlphaCurve.Evaluate(NetworkManager.time - this.waveIncomingStartTime);
						tickColor.a = tickColor.a * GameGUIManager.instance.waveSpawnIndicatorPulseAlphaCurve.Evaluate(timeLeft);
						Matrix4x4 oldMatrix = GUI.matrix;
						float scale = GameGUIManager.instance.waveSpawnIndicatorScaleCurve.Evaluate(NetworkManager.time - this.waveIncomingStartTime);
						scale = scale * GameGUIManager.instance.waveSpawnIndicatorPulseCurve.Evaluate(timeLeft);
						// The combined scale is squared before it is applied.
						scale = scale * scale;
						Color backgroundColor = new Color(1f, 1f, 1f, tickColor.a);
						for (int i = 0; i < this.waveTroops.Count; i++)
						{
							Vector3 position = this.spawnPoints[(this.spawnPointOffset + i) % (int)this.spawnPoints.Length].transform.position;
							Rect rect = McTools.WorldToGUIRectAnchored(position, iconWidth, iconHeight, AnchorPosition.Center);
							GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), new Vector2(rect.center.x, rect.y + rect.height));
							GUI.color = backgroundColor;
							GUI.DrawTexture(rect, texture);
							GUI.color = tickColor;
							GUI.DrawTexture(rect, textureArray[tick]);
							// ScaleAroundPivot changes GUI.matrix, so the matrix is restored after
							// each icon.
							GUI.matrix = oldMatrix;
						}
						return;
					}
				}
			}
			this.waveIncomingStartTime = 0f;
			return;
		}
	}

	public int GetWaveNumber()
	{
		// Between waves, wave already holds the upcoming number, so this reports the last wave
		// reached: after wave 3 completes it returns 3 until wave 4 starts spawning.
		if (!this.spawning)
		{
			return (this.wave > 0 ? this.wave - 1 : 0);
		}
		else
		{
			return this.wave;
		}
	}

	[Serializable]
	public class Troop
	{
		public string name;

		public int cost;

		public GameObject[] spawnMe;

		public float spawnDelay;

		public Troop()
		{
			this.spawnDelay = 0.5f;
		}
	}

	[Serializable]
	public class WaveEvent
	{
		public string name;

		public int wave;

		public GameObject[] enable;

		public bool staticWave;

		public EndlessWaveGenerator.Troop[] spawns;

		public bool disableFarming;

		public float delayTillNextWave;

		public WaveEvent()
		{
			this.delayTillNextWave = -1f;
		}
	}

	[Serializable]
	public class SpawnPoint
	{
		public Transform transform;

		internal WaveSpawnPointMonster spawner;

		public float radius;

		public float minRadius;

		public SpawnPoint()
		{
			this.radius = 4f;
			this.minRadius = 1f;
		}
	}
}
