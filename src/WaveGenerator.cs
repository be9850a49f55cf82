/*
 * Runs a scripted series of enemy waves as a scene singleton and keeps other networked clients in
 * step through Photon RPCs. Start builds a spawner object under each configured spawn point and
 * starts wave 0 at once. After that, the master's Update walks each wave through a fixed cycle:
 * PrepareWave places hidden spawn bubbles on the navmesh, DoPrepareWave reveals them on a
 * schedule, the wave starts once nextWaveTime passes, ContinueWave spawns its entries, and
 * completion sets the next nextWaveTime and scatters any configured pickups. The shared field
 * level counts started waves, so the running wave is waves[level - 1] and waves[level] is the one
 * being prepared. Clients mirror each step through the RPC methods and receive nextWaveTime
 * through OnPhotonSerializeView, and SendWaveState catches up a player who joins late.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WaveGenerator : MonoBehaviour {

    /// <summary>
    /// Besides any other use, this value is set as GUI.depth at the top of IncomingWaveGUI.
    /// </summary>
    public const int SKIP_BONUS_MULTIPLIER = 10;

    [System.Serializable]
    public class Wave {
        public string name;
        /// <summary>
        /// A disabled wave gets no bubbles, klaxons or emerging spawners, and Update moves straight
        /// on to preparing the next wave while the current one is disabled.
        /// </summary>
        public bool disabled = false;
        /// <summary>
        /// Seconds after this wave completes before the next may start; ContinueWave raises it to
        /// the next wave's bubble time when that is longer.
        /// </summary>
        public float delayTillNextWave = 60f;
        public List<Spawn> spawns;
        public GameObject[] enableThis;
        public string message;
        public GameObject messageDestination;

        internal bool completed = false;
        internal bool prepared = false;
        internal bool preparing = false;
        /// <summary>
        /// Cached result of NextWaveBubbleTime; a negative value means not yet computed.
        /// </summary>
        internal float bubbleTime = -1f;
    }

    [System.Serializable]
    public class Spawn {
        public string name;
        /// <summary>
        /// Objects are placed a random distance between minimumRadius and spawnRadius from
        /// spawnPoint; spawnRadius is also floored into the spawner's range, so 5.7 becomes 5.
        /// </summary>
        public float spawnRadius = 5f, minimumRadius = 1f;
        /// <summary>
        /// Only spawns with this set and a spawnPoint get a WaveSpawnPointMonster from
        /// CreateSpawnMonsters.
        /// </summary>
        public bool createWaveSpawnerMother = true;
        public float spawnDelay = 0f;
        public List<GameObject> spawnThis;
        public Transform spawnPoint;
        /// <summary>
        /// Scheduled time of the last release, advanced by spawnDelay per release in ContinueWave;
        /// DoPrepareWave seeds it so the first entry is due once spawnStartTime passes.
        /// </summary>
        internal float lastSpawnedTime;
        internal int spawnCount = 0;
        internal WaveSpawnPointMonster spawner = null;
        /// <summary>
        /// Parallel to spawnThis; a slot stays null for null or Cocoon entries and where no navmesh
        /// point was found, and ContinueWave then places that entry directly.
        /// </summary>
        internal SpawnBubble[] spawnBubbles;
        /// <summary>
        /// Number of resource pickups scattered at spawnPoint when this wave completes.
        /// </summary>
        public int diamonds = 0;
    }

    private static WaveGenerator _instance;
    public static WaveGenerator instance{
        get{
            // Falls back to a scene search when the field is unset; Awake assigns it directly.
            if(!_instance) _instance = FindObjectOfType(typeof(WaveGenerator)) as WaveGenerator;
            return _instance;
        }
    }
    
    public WaveSpawnPointMonster waveSpawnerPrefab;
    public List<Wave> waves;
    /// <summary>
    /// Number of waves started so far: the index of the next wave to start and one past the running
    /// wave. It reaches waves.Count once the last wave has started.
    /// </summary>
    internal int level = 0;
    public float waveStartTime = 0f;
    public float endSpawnTime = 0f;
    /// <summary>
    /// NetworkManager.time at which the next wave may start. Zero means unset for the paused branch
    /// of Update; the value is streamed from the owner in OnPhotonSerializeView.
    /// </summary>
    internal float nextWaveTime = 0f;

    private Wave currentWave = null;
    private List<WaveSpawnPointMonster> spawnMonsters;
    private bool haveShuttle = false;
    /// <summary>
    /// True from PrepareNextWave (or RPCPrepareWave) until DoPrepareWave finishes closing the
    /// spawners; it blocks a second preparation and KickstartWave.
    /// </summary>
    private bool preparingWave = false;
    internal bool klaxonsPlayed = false;
    private bool spawnersEmerged = false;

    private bool isSpawning = true;
    public bool IsSpawning(){ return isSpawning; }
    /// <summary>
    /// -1 marks GetTotalSpawns as not yet computed.
    /// </summary>
    private int totalSpawns = -1;
    public SpawnBubble spawnBubblePrefab;
    /// <summary>
    /// True while DoPrepareWave is revealing bubbles; Update returns before any master logic while
    /// it is set.
    /// </summary>
    private bool waveStarting = false;
    /// <summary>
    /// spawnStartTime of the latest preparation, resent by SendWaveState so a late joiner gets the
    /// same schedule.
    /// </summary>
    private float wavePreparedTime;
    /// <summary>
    /// Positions and Photon view IDs of the current wave's bubbles in creation order. The master
    /// drops the first entry of each on every networked pop, so the lists hold what SendWaveState
    /// still sends.
    /// </summary>
    private List<Vector3> bubblePositions;
    private List<int> bubbleViewIDs;
    internal PhotonView photonView;
    private Texture[] incoming;
    private Texture incomingBG;
    /// <summary>
    /// Time the incoming-wave indicator first appeared, driving its fade and scale curves; zero
    /// means it is hidden.
    /// </summary>
    private float waveIncomingStartTime;
    /// <summary>
    /// Distinct spawn points of waves[level], refreshed one second after each wave starts;
    /// IncomingWaveGUI draws its markers at these points.
    /// </summary>
    public List<Transform> nextSpawns = new List<Transform>();

    /// <summary>
    /// Seconds before the final wave is due at which Update starts calling
    /// Level.instance.FreezeFields.
    /// </summary>
    float drmSecondsBeforeLastWave = 30;

    /// <summary>
    /// Counts non-null entries of every spawn list in every wave, Cocoons included; two waves each
    /// holding one spawn of [a, null, b] give 4. The result is cached on the first call, so later
    /// edits to waves are not reflected.
    /// </summary>
    public int GetTotalSpawns() {
        if (totalSpawns < 0) {
            totalSpawns = 0;

            for (int j = 0; j < waves.Count; j++)
                for (int k = 0; k < waves[j].spawns.Count; k++)
                    for (int i = 0; i < waves[j].spawns[k].spawnThis.Count; i++)
                        if (waves[j].spawns[k].spawnThis[i])
                            totalSpawns++;
        }
        return totalSpawns;
    }

    /// <summary>
    /// Because level counts started waves, this is the index of the running wave; it returns 0 both
    /// before any wave and during the first.
    /// </summary>
    public int GetWaveNumber() {
        if (level > 0)
            return level - 1;
        return 0;
    }

    public int GetMaxWaveNumber() {
        return waves.Count - 1;
    }

    /// <summary>
    /// CreateSpawnMonsters runs while level is still 0, so it hides the enableThis objects of every
    /// wave. StartNextWave then starts wave 0 straight away, before it is prepared and without a
    /// warning sound, and turns its objects back on; Update prepares it afterwards. Whether a
    /// shuttle exists is read only here.
    /// </summary>
    public void Start() {
        if (!Application.isPlaying)
            return;

        CreateSpawnMonsters();

        StartNextWave();

        haveShuttle = Shuttle.instance ? true : false;
    }

    public Transform GetRandomSpawnPoint() {
        if (spawnMonsters.Count == 0)
        {
            Debug.LogError("Tried to get a random spawn point but no spawn points...");
            return transform;
        }
        // Picks one of the spawners this component created; with none, logs an error and falls
        // back to its own transform.
        return spawnMonsters[Mathf.FloorToInt(Random.value * spawnMonsters.Count)].transform;
    }

    /// <summary>
    /// With isSpawning false, Update skips all wave logic and pushes nextWaveTime forward each
    /// frame, so the countdown holds where it was.
    /// </summary>
    public void Pause() {
        isSpawning = false;
        if (NNWaveCounter.instance)
            NNWaveCounter.instance.spawning = false;
    }

    public void Resume() {
        isSpawning = true;
        if (NNWaveCounter.instance)
            NNWaveCounter.instance.spawning = true;
    }

    /// <summary>
    /// Gives each spawn that has a spawnPoint and createWaveSpawnerMother a WaveSpawnPointMonster
    /// parented under that point. A child already named after the prefab is reused, so spawns
    /// sharing a spawn point share one spawner. Only newly instantiated spawners go into
    /// spawnMonsters, which GetRandomSpawnPoint and WavesCompleted use.
    /// </summary>
    public void CreateSpawnMonsters() {
        spawnMonsters = new List<WaveSpawnPointMonster>();
        for (int i = 0; i < waves.Count; i++) {
            Wave wave = waves[i];
            for (int j = 0; j < wave.spawns.Count; j++) {
                Spawn spawn = wave.spawns[j];
                if (spawn.spawnPoint && spawn.createWaveSpawnerMother) {
                    Transform existingSpawnMonster = spawn.spawnPoint.transform.FindChild(waveSpawnerPrefab.name);
                    if (existingSpawnMonster == null) {
                        spawn.spawner = Instantiate(waveSpawnerPrefab, spawn.spawnPoint.transform.position, spawn.spawnPoint.transform.rotation) as WaveSpawnPointMonster;
                        spawn.spawner.transform.parent = spawn.spawnPoint.transform;
                        spawn.spawner.name = waveSpawnerPrefab.name;
                        Booster range = spawn.spawner.GetComponent<Booster>();
                        // Booster range is spawnRadius rounded down, so 4.9 gives 4.
                        range.range = Mathf.FloorToInt(spawn.spawnRadius);
                        spawnMonsters.Add(spawn.spawner);
                        // Spawners of the first wave appear at once; later ones emerge through
                        // EmergeSpawners or the start RPCs.
                        if (i == 0)
                            spawn.spawner.Emerge();
                    } else {
                        spawn.spawner = existingSpawnMonster.GetComponent<WaveSpawnPointMonster>();
                    }
                }
            }

            // Hides the objects of waves not yet started; StartNextWave and RPCStartWave turn them
            // on when their wave begins.
            if (i >= level) {
                foreach (GameObject go in wave.enableThis)
                    if (go)
                        go.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The order of the checks matters: the shuttle and pause branches only adjust the timer, the
    /// warnings run on every client, and everything after the master check drives the waves. The
    /// final if-chain picks one action per frame: start a prepared wave that is due, prepare the
    /// next wave (or finish), wait after a completed wave, prepare a running wave that was started
    /// unprepared, or keep spawning.
    /// </summary>
    public void Update() {
        if (!Application.isPlaying)
            return;

        if (Level.instance.Ended())
            return;

        if (!Level.instance.Started())
            return;

        // syncronize wave time with shuttle movement
        if (haveShuttle && Shuttle.instance.moving && NetworkManager.isMaster) {
            // While the shuttle moves, the master keeps resetting the timer to a full delay, so
            // the countdown only starts once the shuttle stops; clients receive the value through
            // serialization.
            nextWaveTime = NetworkManager.time + (currentWave != null ? currentWave.delayTillNextWave : 0);
            return;
        }

        if (!isSpawning) {
            // On the first paused frame with no timer, a full delay is set; after that the timer
            // shifts by the frame time so the remaining wait stays the same.
            if (nextWaveTime == 0)
                nextWaveTime = NetworkManager.time + (currentWave != null ? currentWave.delayTillNextWave : 0);
            else
                nextWaveTime += Time.deltaTime;
            return;
        }

        if (GameGUIManager.instance.paused ||
            CampaignMap.instance.enabled ||
            (haveShuttle && Shuttle.instance.moving) ||
            Level.instance.Ended())
            return;

        // Time the next wave needs to reveal its bubbles. Warnings count back from the moment
        // preparation may start, nextWaveTime - bubbleTime. With nextWaveTime 100 and 20 bubbles
        // (2.4 s), klaxons sound after 87.6, spawners emerge after 92.6 and preparation may begin
        // after 97.6.
        float bubbleTime = NextWaveBubbleTime();

        if (nextWaveTime > 0 && !klaxonsPlayed && currentWave != null &&
            currentWave.completed && NetworkManager.time > nextWaveTime - bubbleTime - 10)
            IncomingWaveWarning();

        if (nextWaveTime > 0 && !spawnersEmerged && currentWave != null &&
            currentWave.completed && NetworkManager.time > nextWaveTime - bubbleTime - 5)
            EmergeSpawners();

        if (waveStarting)
            return;

        if (!NetworkManager.isMaster)
            return;

        // Called every frame once the second-to-last wave has completed and the clock is within 30
        // seconds of nextWaveTime.
        if (currentWave.completed && level >= waves.Count - 1 &&
            NetworkManager.time > nextWaveTime - drmSecondsBeforeLastWave)
            Level.instance.FreezeFields();

        // The next wave starts only after DoPrepareWave has marked it prepared and its time has
        // passed.
        if (level < waves.Count && waves[level].prepared && NetworkManager.time > nextWaveTime) {
            waveStartTime = NetworkManager.time;
            StartNextWave();

            if (!NNWaveCounter.instance.visible)
                GameGUIManager.instance.EnableWaveGUI();
        } else if (!preparingWave
                   && ((currentWave == null  || currentWave.disabled) || (currentWave.completed && NetworkManager.time > nextWaveTime - bubbleTime && Level.instance.GetEnemyCount() < 100))) {
            // Reached when no preparation is running and there is no running wave, the running
            // wave is disabled, or it has completed with its bubble window open and fewer than 100
            // enemies. The enemy cap can hold the next wave back past nextWaveTime.
            if (level < waves.Count)
                PrepareNextWave();
            else
                WavesCompleted();

        } else if (currentWave.completed) {
            // level equals waves.Count once the last wave has started, so the completion of that
            // wave ends the sequence here.
            if (level == waves.Count)
                WavesCompleted();

            // Shows the wave counter two seconds before the next wave is due.
            if (NetworkManager.time > nextWaveTime - 2 && level > 0 && !NNWaveCounter.instance.visible)
                GameGUIManager.instance.EnableWaveGUI();
        } else if (!currentWave.prepared && level > 0) {
            // A running wave that was never prepared, such as wave 0 started by Start, is prepared
            // in place; its preparing flag stops the coroutine from starting twice.
            if (!currentWave.preparing)
                StartCoroutine(PrepareWave(level - 1));
        } else {
            ContinueWave(currentWave);
        }
    }

    /// <summary>
    /// Tells each created spawner that the sequence is over, mirrors this to other clients, and
    /// disables the component so Update stops.
    /// </summary>
    private void WavesCompleted() {
        for (int j = 0; j < spawnMonsters.Count; j++)
            spawnMonsters[j].EndOfAllWaves();

        if (NetworkManager.connected)
            photonView.RPC("RPCWavesCompleted", PhotonTargets.Others);
        enabled = false;
    }

    [RPC]
    public void RPCWavesCompleted() {
        for (int j = 0; j < spawnMonsters.Count; j++)
            spawnMonsters[j].EndOfAllWaves();
        enabled = false;
    }

    /// <summary>
    /// Only advances level, so this call runs none of the start steps in StartNextWave for the
    /// skipped wave.
    /// </summary>
    public void SkipWave() {
        Debug.Log("SKIPPING WAVE FROM :" + level);
        level++;
    }

    /// <summary>
    /// Making the wave due now lets the next Update start it as soon as it is prepared; the call is
    /// ignored while a preparation is running.
    /// </summary>
    public void KickstartWave() {
        if (!preparingWave)
            nextWaveTime = NetworkManager.time;
    }

    /// <summary>
    /// Sums 0.12 s for every non-null, non-Cocoon entry of waves[level] and caches the total on
    /// that wave; 10 monsters and 2 cocoons give 1.2 s. Returns 0 once every wave has started.
    /// </summary>
    public float NextWaveBubbleTime() {
        int i = level;
        float max = 0;
        if (i < waves.Count) {

            if (waves[i].bubbleTime >= 0)
                return waves[i].bubbleTime;

            for (int j = 0; j < waves[i].spawns.Count; j++) {
                Spawn spawn = waves[i].spawns[j];
                for (int k = 0; k < spawn.spawnThis.Count; k++) {
                    GameObject m = spawn.spawnThis[k];
                    if (m && !m.GetComponent<Cocoon>())
                        max += 0.12f;
                }
            }

            waves[i].bubbleTime = max;
            return max;
        }
        return 0f;
    }

    private void PrepareNextWave() {
        if (!preparingWave && !waves[level].prepared) {
            preparingWave = true;
            StartCoroutine(PrepareWave(level));
        }
    }

    /// <summary>
    /// Bounds check for wave and spawn indexes received over the network.
    /// </summary>
    private bool IsValidSpawn(int wave, int si) {
        return wave >= 0 && wave < waves.Count && si >= 0 && si < waves[wave].spawns.Count;
    }

    [RPC]
    private void RPCStartWave(int l, float nt) {
        if (l < 0 || l >= waves.Count)
            return;

        klaxonsPlayed = false;
        spawnersEmerged = false;

        nextWaveTime = nt;
        waveStartTime = NetworkManager.time;
        level = l;
        currentWave = waves[l];

        // level - 1 is l - 1 here, the same value StartNextWave passes before it increments level.
        GameEventManager.instance.OnWaveStarted(level - 1, waves.Count);

        //play warning sound if waves are hostile
        if (level > 0)
            for (int i = 0; i < currentWave.spawns.Count; i++)
                PlayWarning(currentWave.spawns[i].spawnPoint.position);

        Wave w = currentWave;
        for (int i = 0; i < waves[l].spawns.Count; i++) {
            if (waves[l].spawns[i].spawner) {
                Spawn spawn = waves[level].spawns[i];
                spawn.spawner.Emerge();
                spawn.spawner.StartOfWave(Mathf.FloorToInt(spawn.spawnRadius));
            }
        }

        if (w.messageDestination)
            w.messageDestination.SendMessage(w.message);

        foreach (GameObject go in w.enableThis)
            if (go) {
            LevelManager.instance.RecordSpeciesEncountered(go);
            GameEventManager.instance.OnEnableThis(go);
            go.SetActive(true);
        }

        level++;
        // Invoke calls the method by name one second later to refresh nextSpawns for the wave
        // after this one.
        Invoke("CalculateNextSpawns", 1);
    }


    private void PlayWarning(Vector3 pos) {
        Instantiate(SoundManager.instance.waveWarningSound, pos, Quaternion.identity);
    }

    /// <summary>
    /// Starts waves[level]: sends its message when one is set, records and enables its enableThis
    /// objects, raises events, then advances level. Nothing happens once all waves have started.
    /// </summary>
    private void StartNextWave() {
        if (level < waves.Count) {
            currentWave = waves[level];
            klaxonsPlayed = false;
            spawnersEmerged = false;

            GameEventManager.instance.OnWaveStarted(level - 1, waves.Count);

            //play warning sound if waves are hostile
            if (level > 0)
                for (int i = 0; i < currentWave.spawns.Count; i++)
                    PlayWarning(currentWave.spawns[i].spawnPoint.position);

            Wave w = currentWave;

            if (w.messageDestination && !string.IsNullOrEmpty(w.message))
                w.messageDestination.SendMessage(w.message);

            foreach (GameObject go in w.enableThis)
                if (go) {
                LevelManager.instance.RecordSpeciesEncountered(go);
                GameEventManager.instance.OnEnableThis(go);
                go.SetActive(true);
            }

            level++;
            // DoPrepareWave marks a wave prepared before it closes the spawners, so the wave can
            // start while that tail still runs; the flag is cleared here as well.
            preparingWave = false;

            if (NetworkManager.connected && NetworkManager.isMaster)
                photonView.RPC("RPCStartWave", PhotonTargets.Others, level - 1, nextWaveTime);

            Invoke("CalculateNextSpawns", 1);
        }
    }

    /// <summary>
    /// Collects each distinct spawn point of the upcoming wave; the list is empty after the last
    /// wave has started.
    /// </summary>
    void CalculateNextSpawns() {
        nextSpawns = new List<Transform>();
        if (level < waves.Count) {
            Wave w = waves[level];
            for (int i = 0; i < w.spawns.Count; i++) {
                Transform spawnPoint = w.spawns[i].spawnPoint;
                if (!nextSpawns.Contains(spawnPoint))
                    nextSpawns.Add(spawnPoint);
            }
        }
    }

    /// <summary>
    /// The flag is set even for a disabled or missing wave, so Update calls this once per wave. One
    /// klaxon plays for each spawn with a spawner, so spawns sharing a spawner play several klaxons
    /// at one place.
    /// </summary>
    public void IncomingWaveWarning() {
        klaxonsPlayed = true;
        if (level < waves.Count) {
            Wave w = waves[level];
            if (w.disabled)
                Debug.Log("INCOMING WAVE WARNINGS, DISABLED WAVE: " + level);
            else {
                for (int i = 0; i < w.spawns.Count; i++) {
                    if (w.spawns[i].spawner) {
                        GameObject klaxon = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.klaxon, w.spawns[i].spawner.transform.position, Quaternion.identity);
                        klaxon.audio.Play();
                    }
                }
            }
        }
    }

    //this is called some number of seconds before the next wave in order to give the player a warning.
    public void EmergeSpawners() {
        // Set first so Update calls this once per wave whatever the outcome.
        spawnersEmerged = true;
        if (level < waves.Count) {
            Wave w = waves[level];
            if (w.disabled)
                Debug.Log("EMERGING SPAWNERS, DISABLED WAVE: " + level);
            else {
                for (int i = 0; i < w.spawns.Count; i++) {
                    if (w.spawns[i].spawner && !w.spawns[i].spawner.emerged)
                        w.spawns[i].spawner.Emerge();
                }
            }
        }
    }

    [RPC]
    public void RPCActivateSpawner(int level, int si) {
        if (!IsValidSpawn(level, si))
            return;

        if (waves[level].spawns[si].spawner) {
            Spawn spawn = waves[level].spawns[si];
            spawn.spawner.StartOfWave(Mathf.FloorToInt(spawn.spawnRadius));
            spawn.spawner.Emerge();
        }
    }

    [RPC]
    public void RPCDeactivateSpawner(int level, int si) {
        if (!IsValidSpawn(level, si))
            return;

        if (waves[level].spawns[si].spawner)
            waves[level].spawns[si].spawner.EndOfWave();
    }

    /// <summary>
    /// Master-side preparation of wave l: places one hidden bubble for each non-null, non-Cocoon
    /// entry, records the positions and view IDs, sends them to other clients, then runs
    /// DoPrepareWave with no entries skipped. Nothing happens for a disabled wave.
    /// </summary>
    public IEnumerator PrepareWave(int l) {
        Wave w = waves[l];

        if (!w.disabled) {
            w.preparing = true;

            bubbleViewIDs = new List<int>();
            bubblePositions = new List<Vector3>();

            // spawnStartTime adds 0.12 s for every entry, null and Cocoon entries included; spawn
            // lists of 5 and 3 entries give now + 0.96.
            float spawnStartTime = NetworkManager.time;
            for (int i = 0; i < w.spawns.Count; i++)
                spawnStartTime += w.spawns[i].spawnThis.Count * 0.12f;

            for (int i = 0; i < w.spawns.Count; i++) {
                Spawn spawn = w.spawns[i];
                spawn.spawnBubbles = new SpawnBubble[spawn.spawnThis.Count];

                spawn.spawnCount = 0;

                for (int si = 0; si < spawn.spawnThis.Count; si++) {
                    GameObject spawnMe = spawn.spawnThis[si];

                    // if this spawn has a monster, else spawn a cocoon then we don't need a bubble hera
                    if (spawnMe && spawnMe.GetComponent<Cocoon>() == null) {
                        Vector3 offset = McTools.OnUnitCircle();
                        // The distance is minimumRadius plus a random share of the gap to
                        // spawnRadius; with radii 1 and 5 and Random.value 0.5, the point lies 3
                        // units out.
                        offset = offset * (spawn.minimumRadius + (spawn.spawnRadius - spawn.minimumRadius) * Random.value);

                        // spawn bubble position will be wrong if the navmesh below it is different than the mesh where the monster will be spawned
                        NavMeshHit hit;
                        // The result is judged by position: an infinite x is taken to mean no
                        // navmesh within 10 units, and that slot gets no bubble.
                        NavMesh.SamplePosition(offset + spawn.spawnPoint.position, out hit, 10, -1);
                        if (float.IsInfinity(hit.position.x)) {
                            Debug.LogError("UNABLE TO SPAWN, NO NAVMESH: " + (offset + spawn.spawnPoint.position) + " hit: " + hit.position);
                        } else {
                            Quaternion rot = spawn.spawnPoint.rotation;
                            rot *= Quaternion.AngleAxis(Random.value * 360f, spawn.spawnPoint.up);

                            GameObject bgo = RecycleManager.instance.InstantiateGameObject(spawnBubblePrefab.gameObject, hit.position, rot);
                            if (NetworkManager.connected) {
                                PhotonView view = bgo.GetComponent<PhotonView>();
                                // View IDs are only collected when connected, while positions
                                // always are, so both lists follow bubble creation order.
                                bubbleViewIDs.Add(view.viewID);
                            }

                            SpawnBubble bubble = bgo.GetComponent<SpawnBubble>();
                            bubble.waveDebug = "Wave: " + l + " spawn: " + i + " monster: " + si;
                            bubble.waveSpawn = true;
                            spawn.spawnBubbles[si] = bubble;
                            bubblePositions.Add(hit.position);

                            // Delay in seconds from now until this bubble's spawn time; with
                            // spawnStartTime now + 0.96, spawnDelay 2 and si 3 it is 6.96.
                            bubble.SetSpawn(spawnMe, spawnStartTime + si * spawn.spawnDelay - NetworkManager.time);

                            // Kept inactive until DoPrepareWave reveals it.
                            bgo.SetActive(false);
                        }
                    }
                }
            }

            if (NetworkManager.connected)
                photonView.RPC("RPCPrepareWave", PhotonTargets.Others, l, spawnStartTime, bubbleViewIDs.ToArray(), bubblePositions.ToArray(), -1);

            yield return StartCoroutine(DoPrepareWave(l, spawnStartTime, 0));
        }
    }

    [RPC]
    public void RPCPrepareWave(int level, float spawnStartTime, int[] viewIDs, Vector3[] positions, int offset) {
        if (level < 0 || level >= waves.Count || viewIDs == null || positions == null)
            return;

        Wave w = waves[level];
        int m = 0;
        for (int i = 0; i < w.spawns.Count; i++)
            m += w.spawns[i].spawnThis.Count;

        if (offset > m)
            offset = m;

        bubbleViewIDs = new List<int>(viewIDs);
        bubblePositions = new List<Vector3>(positions);

        if (!w.disabled) {
            int bubbleCounter = 0;
            int[] bubbleStartPos = new int[w.spawns.Count];
            for (int i = 0; i < offset; i++) {
                bubbleStartPos[i % bubbleStartPos.Length]++;
            }

            for (int i = 0; i < w.spawns.Count; i++) {
                Spawn spawn = w.spawns[i];
                spawn.spawnBubbles = new SpawnBubble[spawn.spawnThis.Count];

                for (int si = 0; si < spawn.spawnThis.Count; si++) {
                    if (si < bubbleStartPos[i])
                        continue;

                    GameObject spawnMe = spawn.spawnThis[si];

                    // if this spawn has a monster, else spawn a cocoon then we don't need a bubble hera
                    if (spawnMe && spawnMe.GetComponent<Cocoon>() == null) {
                        // Stops this spawn once the received arrays are used up; later spawns stop
                        // at their first bubble for the same reason.
                        if (bubbleCounter >= positions.Length || bubbleCounter >= viewIDs.Length)
                            break;

                        // The rotation is chosen locally, so only the position matches the master.
                        Quaternion rot = spawn.spawnPoint.rotation;
                        rot *= Quaternion.AngleAxis(Random.value * 360f, spawn.spawnPoint.up);

                        GameObject bgo = RecycleManager.instance.InstantiateGameObject(spawnBubblePrefab.gameObject,
                                                                                       positions[bubbleCounter],
                                                                                       rot,
                                                                                       viewIDs[bubbleCounter]);

                        SpawnBubble bubble = bgo.GetComponent<SpawnBubble>();
                        bubble.waveSpawn = true;
                        spawn.spawnBubbles[si] = bubble;
                        bubble.SetSpawn(spawnMe, spawnStartTime + si * spawn.spawnDelay - NetworkManager.time);
                        bgo.SetActive(false);
                        bubbleCounter++;
                    }
                }
            }

            preparingWave = true;
            StartCoroutine(DoPrepareWave(level, spawnStartTime, offset));
        }
    }

    /// <summary>
    /// Shared by master and clients. Starts each spawn's spawner, seeds lastSpawnedTime, then
    /// reveals its bubbles in order, waiting at most 0.1 s per entry that is not yet due, so
    /// revealing is staggered but never waits out a whole delay. It then marks the wave prepared,
    /// closes each distinct spawner after half a second with 0.1 s between them, and clears
    /// preparingWave. A disabled wave only goes through the closing and clearing steps.
    /// </summary>
    private IEnumerator DoPrepareWave(int l, float spawnStartTime, int offset) {
        wavePreparedTime = spawnStartTime;
        Wave w = waves[l];
        if (!w.disabled) {
            waveStarting = true;

            // Same round-robin skip as RPCPrepareWave; an offset of 0 skips nothing.
            int[] bubbleStartPos = new int[w.spawns.Count];
            for (int x = 0; x < offset; x++) {
                bubbleStartPos[x % bubbleStartPos.Length]++;
            }

            for (int i = 0; i < w.spawns.Count; i++) {
                // 0) Move into Position
                Spawn spawn = w.spawns[i];

                if (spawn.spawner != null) {
                    spawn.spawner.StartOfWave(Mathf.FloorToInt(spawn.spawnRadius));
                    yield return new WaitForSeconds(0.1f);
                }

                // Lets ContinueWave find the first entry due once NetworkManager.time passes
                // spawnStartTime.
                spawn.lastSpawnedTime = spawnStartTime - spawn.spawnDelay;

                for (int si = 0; si < spawn.spawnThis.Count; si++) {
                    GameObject spawnMe = spawn.spawnThis[si];
                    if (!spawnMe)
                        continue;

                    // if this spawn has a monster, else spawn a cocoon then we don't need a bubble hera
                    if (spawnMe.GetComponent<Cocoon>() != null)
                        continue;

                    if (si < bubbleStartPos[i])
                        continue;

                    SpawnBubble bubble = spawn.spawnBubbles[si];
                    if (bubble) {
                        bubble.gameObject.SetActive(true);
                        // The bubble is shown with the seconds left until its own
                        // networkSpawnTime.
                        bubble.ShowBubble(bubble.networkSpawnTime - NetworkManager.time);
                    }

                    // delay in this Anomole until it becomes it's turn
                    if (NetworkManager.time < spawnStartTime + si * spawn.spawnDelay) {
                        yield return new WaitForSeconds(Mathf.Min(0.1f, (spawnStartTime + si * spawn.spawnDelay) - NetworkManager.time));
                    }
                }
            }

            // Once prepared is set, the master's Update may start the wave while the spawner
            // closing below is still pending.
            w.prepared = true;
            w.preparing = false;

            waveStarting = false;
        }

        List<WaveSpawnPointMonster> opened = new List<WaveSpawnPointMonster>();
        for (int i = 0; i < w.spawns.Count; i++) {
            if (w.spawns[i].spawner && !opened.Contains(w.spawns[i].spawner))
                opened.Add(w.spawns[i].spawner);
        }

        if (opened.Count > 0) {
            yield return new WaitForSeconds(0.5f);

            for (int i = 0; i < opened.Count; i++) {
                opened[i].EndOfWave();
                yield return new WaitForSeconds(0.1f);
            }
        }

        preparingWave = false;
    }



    //called from update when a wave is occurring.
    public void ContinueWave(Wave w) {
        if (w.completed)
            return;

        bool completed = true;

        for (int i = 0; i < w.spawns.Count; i++) {
            Spawn spawn = w.spawns[i];
            if (spawn.spawnCount < spawn.spawnThis.Count) {

                if (NetworkManager.time - spawn.lastSpawnedTime > spawn.spawnDelay) {
                    SpawnBubble bubble = spawn.spawnBubbles[spawn.spawnCount];
                    if (bubble) {
                        if (LevelManager.instance) LevelManager.instance.RecordSpeciesEncountered(bubble.spawnMe);
                        GameObject newSpawn = bubble.Pop(0);
                        if (NetworkManager.isMaster && NetworkManager.connected && newSpawn) {
                            // Drops the oldest entry of each list on every networked pop, so
                            // SendWaveState later sends only the rest.
                            bubbleViewIDs.RemoveAt(0);
                            bubblePositions.RemoveAt(0);
                            PhotonView view = newSpawn.GetComponent<PhotonView>();
                            // Sends the running wave's index (level - 1), the spawn index and the
                            // entry index before it is incremented.
                            photonView.RPC("RPCPopWaveBubble", PhotonTargets.Others, view.viewID, level - 1, i, spawn.spawnCount);
                        }
                    } else {
                        GameObject spawnMe = spawn.spawnThis[spawn.spawnCount];

                        //spawn the thing.  If the spawnThis list has null slots for this spawn, no enemy is spawned.
                        if (spawnMe && spawn.spawnPoint) {
                            Vector3 offset = McTools.OnUnitCircle();
                            offset = offset * (spawn.minimumRadius + (spawn.spawnRadius - spawn.minimumRadius) * Random.value);
                            NavMeshHit hit;
                            // The sample only decides whether to spawn; the object is placed at
                            // the unsnapped point.
                            if (!NavMesh.SamplePosition(offset + spawn.spawnPoint.position, out hit, 10f, -1)) {
                                Debug.LogError("UNABLE TO SPAWN, NO NAVMESH: " + (offset + spawn.spawnPoint.position));
                            } else {
                                GameObject go = RecycleManager.instance.InstantiateGameObject(spawn.spawnThis[spawn.spawnCount], offset + spawn.spawnPoint.position, spawn.spawnPoint.rotation);

                                Cocoon c = go.GetComponent<Cocoon>();
                                // Cocoons get a small upward push when the spawn has a spawner, or
                                // are lifted 10 units when it has none.
                                if (c != null) {
                                    if (spawn.spawner) {
                                        Vector3 rndForce = new Vector3(Random.value, 5, Random.value);
                                        go.rigidbody.AddForce(rndForce);
                                    } else {
                                        go.transform.position += Vector3.up * 10;
                                    }

                                    c.waveSpawn = true;
                                    LevelManager.instance.RecordSpeciesEncountered(c.monster);
                                }

                                if (NetworkManager.connected) {
                                    PhotonView view = go.GetComponent<PhotonView>();
                                    // 0 is sent when the spawned object has no PhotonView.
                                    photonView.RPC("RPCSpawn", PhotonTargets.Others, level - 1, i, spawn.spawnCount, offset + spawn.spawnPoint.position, spawn.spawnPoint.rotation, view ? view.viewID : 0);
                                }
                            }
                        }
                    }

                    // Advancing by spawnDelay, not to the current time, keeps a fixed schedule and
                    // lets late entries catch up: with delay 2, last 10 and time 14.5, one entry
                    // goes and last becomes 12; on the next call 2.5 > 2, so another goes and last
                    // becomes 14.
                    spawn.lastSpawnedTime += spawn.spawnDelay;
                    spawn.spawnCount++;
                }

                completed = false;
            }
        }

        if (completed) {
            w.completed = true;

            // level is already one past this wave here, which RPCWaveCompleted reproduces with l +
            // 1.
            GameEventManager.instance.OnWaveCompleted(level, waves.Count);

            if (NetworkManager.connected)
                photonView.RPC("RPCWaveCompleted", PhotonTargets.Others, level - 1);

            // The wait is at least the next wave's bubble time, so a 1 s delay before a wave of 20
            // bubbled monsters becomes 2.4 s.
            float waveTimeBonus = w.delayTillNextWave;
            if (waveTimeBonus < NextWaveBubbleTime())
                waveTimeBonus = NextWaveBubbleTime();

            nextWaveTime = NetworkManager.time + waveTimeBonus;

            // --- scatter resources ---
            for (int i = 0; i < w.spawns.Count; i++) {
                if (w.spawns[i].diamonds > 0)
                    ScatterResources(w.spawns[i].diamonds, w.spawns[i].spawnPoint);
            }
        }
    }

    [RPC]
    private void RPCWaveCompleted(int l) {
        if (l < 0 || l >= waves.Count)
            return;

        Debug.Log("WAVE COMPLETED: " + l);
        waves[l].completed = true;
        GameEventManager.instance.OnWaveCompleted(l + 1, waves.Count);
    }

    [RPC]
    private void RPCPopWaveBubble(int viewID, int wave, int si, int monster) {
        if (!IsValidSpawn(wave, si))
            return;

        Spawn spawn = waves[wave].spawns[si];
        if (spawn.spawnBubbles == null || monster < 0 || monster >= spawn.spawnBubbles.Length)
            return;
        if (spawn.spawnBubbles[monster]) {
            spawn.spawnBubbles[monster].Pop(viewID);
        } else {
            Debug.Log("NO SPAWN BUBBLE TO POP!");
        }
        spawn.spawnCount = monster + 1;
        spawn.lastSpawnedTime = NetworkManager.time;
    }

    [RPC]
    private void RPCSpawn(int wave, int si, int monster, Vector3 pos, Quaternion rot, int id) {
        if (!IsValidSpawn(wave, si))
            return;

        Spawn spawn = waves[wave].spawns[si];
        if (monster < 0 || monster >= spawn.spawnThis.Count)
            return;

        GameObject go = RecycleManager.instance.InstantiateGameObject(spawn.spawnThis[monster], pos, rot, id);
        Cocoon c = go.GetComponent<Cocoon>();

        if (c != null) {
            if (spawn.spawner) {
                Vector3 rndForce = new Vector3(Random.value, 5, Random.value);
                go.rigidbody.AddForce(rndForce);
            } else {
                go.transform.position += Vector3.up * 10;
            }

            c.waveSpawn = true;
        }

        spawn.spawnCount = monster + 1;
        spawn.lastSpawnedTime = NetworkManager.time;
    }

    /// <summary>
    /// Scatters s pickups within one unit of point, each snapped to the navmesh and raised 2 units.
    /// A failed sample drops that pickup, so fewer than s can appear. Each pickup is mirrored to
    /// other clients when connected.
    /// </summary>
    public void ScatterResources(int s, Transform point) {
        for (int i = 0; i < s; i++) {
            Pickup go = ObjectManager.instance.resourcePickup;
            NavMeshHit hit;
            Vector3 lpos = point.transform.position + McTools.OnUnitCircle() * Random.value;
            NavMesh.SamplePosition(lpos, out hit, 10f, -1);
            if (!float.IsInfinity(hit.position.x)) {
                lpos = hit.position + Vector3.up * 2;
                GameObject newResource = RecycleManager.instance.InstantiateGameObject(go.gameObject, lpos, Quaternion.identity);
                Pickup r = newResource.GetComponent<Pickup>();
                GameEventManager.instance.OnSpawnResource(r);
                if (NetworkManager.connected) {
                    PhotonView view = newResource.GetComponent<PhotonView>();
                    photonView.RPC("RPCScatterResource", PhotonTargets.Others, lpos, view.viewID);
                }
            }
        }
    }

    [RPC]
    private void RPCScatterResource(Vector3 pos, int viewID) {
        GameObject go = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.resourcePickup.gameObject, pos, Quaternion.identity, viewID);
        Pickup r = go.GetComponent<Pickup>();
        GameEventManager.instance.OnSpawnResource(r);
    }

    /// <summary>
    /// Brings the next wave forward by the damage rounded down to whole seconds; 3.7 damage makes
    /// it due 3 s sooner.
    /// </summary>
    public void SpawnerUnderAttack(float damage) {
        nextWaveTime -= Mathf.FloorToInt(damage);
    }

    /// <summary>
    /// Registers this component as the observed one so that OnPhotonSerializeView streams
    /// nextWaveTime. It then snaps each direct child onto the GROUND layer: the ray starts 2 units
    /// above and reaches 10 units down, so ground more than 8 units below a child is not found.
    /// </summary>
    void Awake() {
        _instance = this;
        photonView = GetComponent<PhotonView>();
        photonView.observed = this;

        useGUILayout = false;

        // snap objects to the ground
        LayerMask lm = (LayerMask)(1 << LayerMask.NameToLayer("GROUND"));
        foreach (Transform t in transform) {
            RaycastHit hit;
            if (Physics.Raycast(t.transform.position + Vector3.up * 2, -Vector3.up, out hit, 10f, lm))
                t.transform.position = hit.point;
            else
                Debug.LogError(t.name + " is not on the ground!");
        }

        waveStarting = false;
    }

    /// <summary>
    /// The writing side sends nextWaveTime on each serialization; readers overwrite their own value
    /// with it.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        if (stream.isWriting)
            stream.SendNext(nextWaveTime);
        else
            nextWaveTime = (float)stream.ReceiveNext();
    }

    /// <summary>
    /// For each spawn point used by any wave, draws the largest spawnRadius in the default color
    /// and the smallest minimumRadius in yellow.
    /// </summary>
    public void OnDrawGizmosSelected() {
        Dictionary<Transform, float> rads = new Dictionary<Transform, float>();
        Dictionary<Transform, float> minrads = new Dictionary<Transform, float>();

        foreach (Wave w in waves)
            foreach (Spawn s in w.spawns) {
            float nrad = 0f;
            // Starts high so any minimumRadius under 1000 is recorded.
            float nminrad = 1000f;

            if (!s.spawnPoint)
                Debug.Log("null spawnpoint in " + w.name);

            if (rads.ContainsKey(s.spawnPoint))
                nrad = rads[s.spawnPoint];

            if (minrads.ContainsKey(s.spawnPoint))
                nminrad = minrads[s.spawnPoint];

            if (nrad < s.spawnRadius)
                rads[s.spawnPoint] = s.spawnRadius;

            if (nminrad > s.minimumRadius)
                minrads[s.spawnPoint] = s.minimumRadius;
        }

        foreach (KeyValuePair<Transform, float> kv in rads) {
            Gizmos.DrawWireSphere(kv.Key.transform.position, kv.Value);
        }

        Gizmos.color = Color.yellow;
        foreach (KeyValuePair<Transform, float> kv in minrads) {
            if (kv.Key) Gizmos.DrawWireSphere(kv.Key.transform.position, kv.Value);
        }
    }

    public void OnNewMaster() {

    }

    /// <summary>
    /// Catches up a joining player. A running wave is resent as a start; otherwise the spawning
    /// flag and level are sent. Then the bubbles still held for the relevant wave go out, with the
    /// number of entries already released as offset, followed by the view IDs of each living,
    /// active enableThis object of the started waves.
    /// </summary>
    public void SendWaveState(PhotonPlayer otherPlayer) {
        if (level > 0 && !currentWave.completed) {
            photonView.RPC("RPCStartWave", otherPlayer, level - 1, nextWaveTime);
        } else {
            photonView.RPC("RPCSetSpawning", otherPlayer, isSpawning, level);
        }


        int wavei;

        if (level > 0) {
            int prepWave = level;
            // While a preparation runs, the bubbles belong to waves[level]; otherwise they belong
            // to the running wave.
            if (!preparingWave) prepWave = level - 1;
            Wave wave = waves[prepWave];
            int spawnCount = 0;
            // Only a running wave's released entries count; for a wave being prepared the offset
            // stays 0.
            if (!preparingWave && wave != null && !wave.completed) {
                for (int j = 0; j < wave.spawns.Count; j++) {
                    spawnCount += wave.spawns[j].spawnCount;
                }
            }
            Debug.Log("LEVEL: " + prepWave + " WAVE: " + wave + " completed: " + wave.completed + " ids: " + bubbleViewIDs);
            if (bubbleViewIDs != null && !wave.completed) {
                // wavePreparedTime carries the same schedule the master used.
                photonView.RPC("RPCPrepareWave", otherPlayer, prepWave, wavePreparedTime, bubbleViewIDs.ToArray(), bubblePositions.ToArray(), spawnCount);
            }

            List<int> loadEmRohp = new List<int>();
            for (wavei = 0; wavei < level && wavei < waves.Count; wavei++) {

                foreach (GameObject go in waves[wavei].enableThis) {
                    // Objects whose Stats report dead are left out.
                    if (go && go.gameObject.activeInHierarchy) {
                        Stats s = go.GetComponent<Stats>();
                        if (s && s.dead)
                            continue;

                        PhotonView view = go.GetComponent<PhotonView>();

                        if (view) {
                            loadEmRohp.Add(view.viewID);
                        }
                    }
                }
            }
            if (loadEmRohp.Count > 0)
                photonView.RPC("RPCActivateWave", otherPlayer, loadEmRohp.ToArray());
        }
    }

    [RPC]
    public void RPCActivateWave(int[] viewIDs) {
        Debug.Log("ACTIVATE WAVE: " + viewIDs.Length);
        for (int i = 0; i < viewIDs.Length; i++) {
            PhotonView view = PhotonView.Find(viewIDs[i]);
            if (view && view.gameObject) {
                Debug.Log("ACTRIVATING: " + view);
                LevelManager.instance.RecordSpeciesEncountered(view.gameObject);
                view.gameObject.SetActive(true);
            }
        }
    }

    [RPC]
    public void RPCSetSpawning(bool spawning, int wave) {
        if (wave < 0 || wave > waves.Count)
            return;

        Debug.Log("RPC IS SPAWNING: " + spawning);
        isSpawning = spawning;
        level = wave;

        if (level > 0)
            for (int i = 0; i < waves[level - 1].spawns.Count; i++) {
                if (waves[level - 1].spawns[i].spawner) {
                    Spawn spawn = waves[level - 1].spawns[i];
                    spawn.spawner.SetBoosterRange(Mathf.FloorToInt(spawn.spawnRadius));
                }
            }
    }

    /// <summary>
    /// Draws a background and a tick texture above each upcoming spawn point. The indicator shows
    /// while the next wave is due in under 45 s (up to 1 s late), or further ahead once the current
    /// wave has completed and either no wave enemies remain or fewer than two waves have started.
    /// </summary>
    public void IncomingWaveGUI() {
        GUI.depth = SKIP_BONUS_MULTIPLIER;

        if (GameGUIManager.instance.HideObjectGUI())
            return;

        int timeTillSpawns = Mathf.RoundToInt(nextWaveTime - NetworkManager.time);
        if (level < waves.Count && timeTillSpawns >= -1 && (timeTillSpawns < 45 || (currentWave.completed && 
            (Level.instance.GetWaveEnemyCount() <= 0 || level < 2)))) {
            if (waveIncomingStartTime == 0)
                waveIncomingStartTime = NetworkManager.time;

            float graphicWidth = XGUI.gscale * 48;
            Texture waveIncomingBG = GameGUIManager.instance.incomingWaveBG;
            Texture[] waveIncomingTicks = GameGUIManager.instance.incomingWaveTicks;

            // Keeps the background texture's aspect ratio.
            float graphicHeight = graphicWidth * waveIncomingBG.height / waveIncomingBG.width;
            int maxTime = 45;
            if (timeTillSpawns > maxTime)
                timeTillSpawns = maxTime;

            // Maps the clamped seconds onto the tick textures with integer division: with 12
            // ticks, 30 s gives 30 * 12 / 45 = 8, -1 s truncates to 0, and 45 s gives 12, clamped
            // to 11.
            int ft = (timeTillSpawns) * waveIncomingTicks.Length / maxTime;
            if (ft >= waveIncomingTicks.Length)
                ft = waveIncomingTicks.Length - 1;

            Color col;
            // Green only above two thirds of the ticks; with 12 ticks, index 8 is not above 8 and
            // shows yellow.
            if (ft > 2 * waveIncomingTicks.Length / 3)
                col = Color.green;
            else
                col = Color.yellow;


            // Alpha and scale each combine a curve over time since the indicator appeared with a
            // pulse curve over time remaining; the scale is then squared.
            col.a = GameGUIManager.instance.waveSpawnIndicatorAlphaCurve.Evaluate(NetworkManager.time - waveIncomingStartTime);
            col.a = col.a * GameGUIManager.instance.waveSpawnIndicatorPulseAlphaCurve.Evaluate(nextWaveTime - NetworkManager.time);

            Matrix4x4 mtrx = GUI.matrix;
            float scale = GameGUIManager.instance.waveSpawnIndicatorScaleCurve.Evaluate(NetworkManager.time - waveIncomingStartTime);
            scale *= GameGUIManager.instance.waveSpawnIndicatorPulseCurve.Evaluate(nextWaveTime - NetworkManager.time);
            scale *= scale;

            Color bgCol = new Color(1, 1, 1, col.a);

            for (int i = 0; i < nextSpawns.Count; i++) {
                Vector3 pos = nextSpawns[i].position;
                Rect gsp = McTools.WorldToGUIRectAnchored(pos, graphicWidth, graphicHeight, AnchorPosition.Center);

                // Scales about the rectangle's bottom centre; restoring the matrix after each
                // marker keeps the scaling from compounding.
                GUIUtility.ScaleAroundPivot(new Vector3(scale, scale), new Vector2(gsp.center.x, gsp.y + gsp.height));
                GUI.color = bgCol;
                GUI.DrawTexture(gsp, waveIncomingBG);
                GUI.color = col;
                GUI.DrawTexture(gsp, waveIncomingTicks[ft]);
                GUI.matrix = mtrx;
            }
        } else if (level < waves.Count) {
            // Reset so the fade-in restarts the next time the indicator appears.
            waveIncomingStartTime = 0f;
        }
    }
}
