/*
 * Runs a research chest. In Awake the chest is placed 2 units below its scene position, registered
 * in allItems and may create a mission; Start then raises it, or hides it if its research is
 * already done. The player opens it by clicking when in range, or through the repair arm, whose
 * ContinueResearch calls add to timer until researchDuration is reached. DoResearch then plays the
 * open effects. On the master it scatters resource pickups, which are mirrored to other clients by
 * RPC. It also spawns and immediately collects a blueprint pickup, completes the mission, and
 * drops the chest out of the world.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResearchItem : Item
{
    public string researchThing = null;
    float researchDuration = 1;
    public Transform spawnPoint;
    public Transform blueprintSpawnPoint;
    [Comment("Where to anchor the interact button UI")]
    public Transform interactionTransform;
    AnimationQueue animQueue;
    internal bool researching;
    float timer = 0;
    public int resourceCount = 0;
    internal bool researchDone = false;
    /// <summary>
    /// Seconds between the open effects and the blueprint spawn.
    /// </summary>
    float delayBetweenOpenAndSpawn = 1;
    internal Renderer[] renderers;
    bool inRange = false;
    /// <summary>
    /// Static registry of chests not yet opened; entries are removed when a chest opens or is
    /// marked already opened.
    /// </summary>
    public static List<ResearchItem> allItems = new List<ResearchItem>();
    /// <summary>
    /// A nonzero value is the NetworkManager.time at which the highlight ends; until then Update
    /// skips interaction registration.
    /// </summary>
    float flickerTime;
    SoundController sound;
    [Comment("Add this bit of research as a secondary mission to the mission manager")]
    public bool createMission = true;
    [Comment("Show and arrow that points at the chest - verify that no other mission uses show arrow")]
    public bool showArrow = false;
    [Comment("Activate this on completing the secondary mission")]
    public GameObject missionCompleteActivate;

    Vector3 initialPosition;
    bool falling = false;
    bool rising = false;
    MissionResearchItem mission;

    internal PhotonView photonView;

    RepairArm arm;

    public void Highlight()
    {
        // Each call starts a new 0.5-second highlight window.
        flickerTime = NetworkManager.time + 0.5f;
    }

    void Awake()
    {
        initialPosition = transform.position;
        // The chest starts 2 units low; Start sets rising, and at 1 unit per second it reaches its
        // place in about 2 seconds.
        transform.position = initialPosition - 2 * Vector3.up;
        allItems.Add(this);
        animQueue = GetComponent<AnimationQueue>();
        photonView = GetComponent<PhotonView>();
        sound = GetComponent<SoundController>();
        if(!string.IsNullOrEmpty(researchThing))
        {
            Research r = ResearchResourceManager.instance.GetResearch(researchThing);
            if(r == null)
            {
                Debug.LogError(name + " has research of '" + researchThing + "' which doesn't exist.");
            }
            else
            {
                if(createMission)
                {
                    mission = gameObject.AddComponent<MissionResearchItem>();
                    mission.mustComplete = true;
                    mission.hideOnStart = false;
                    mission.onCompleteActivate = missionCompleteActivate;
                    // Mission name is "research-" plus the research name.
                    mission.internalName = "research-" + researchThing;
                    mission.friendlyName = "Grab " + r.friendlyName + " blueprints";
                    mission.showArrow = showArrow;
                }
            }
        }
    }

    void Update()
    {
        if(falling)
        {
            // Falls at 1 unit per second and deactivates once below y = −10.
            if(transform.position.y < -10)
            {
                gameObject.SetActive(false);
            }
            else
            {
                transform.position -= Time.deltaTime * Vector3.up;
            }
        }
        if(rising)
        {
            if(transform.position.y >= initialPosition.y)
            {
                rising = false;
            }
            else
            {
                transform.position += Time.deltaTime * Vector3.up;
            }
        }
        // After opening, only the rise and fall movement above still runs.
        if (researchDone) return;
        // A deactivated arm is dropped so that range falls back to the player's arm distance.
        if(arm && !arm.gameObject.activeInHierarchy)
        {
            arm = null;
        }
        if (!arm)
        {
            inRange = ((Player.me.armPosition.position - transform.position).magnitude < Interaction.instance.UIInteractDistance);
        }
        else
        {
            inRange = arm.IsInRange();
        }
        if (flickerTime != 0)
        {
            if (NetworkManager.time > flickerTime)
            {
                flickerTime = 0;
            }
        }
        else if (arm == null || inRange == false)
        {
            // Interaction registration and cursor updates happen only when no arm is attached or
            // the player is out of range.
            bool overMe = (Interaction.instance.mouseOverTarget == rigidbody);

            if (inRange && arm == null)
            {
                Interaction.instance.AddInteractable(this);
            }
                
            if (overMe)
            {
                CustomCursor.instance.Interact(inRange);
            }
        }
        // A positive timer means progress has started, for example from ContinueResearch or from a
        // value received in OnPhotonSerializeView.
        if (timer > 0)
        {
            // Sometimes last continue happens after we started using the arm again?!
            if (researching == false || arm == null)
            {
                if (inRange)
                {
                    StartUpgrade();
                }
            }
        }
    }

    public void ContinueResearch(float multiplier)
    {
        if (!researchDone)
        {
            researching = true;
            // With researchDuration at 1, a multiplier of 0.25 per call opens the chest on the
            // fourth call. DoResearch sets researchDone before its first yield, so later calls do
            // nothing.
            timer += multiplier;
            if (timer >= researchDuration)
            {
                StartCoroutine(DoResearch(false));
            }
        }
    }
    
    public void XOnMouseUp()
    {
        // A click opens the chest at once, but only before any timed progress exists and only when
        // in range.
        if (timer == 0)
        {
            if (researching == false || arm == null)
            {
                if (inRange)
                {
                    StartCoroutine(DoResearch(false));
                    Interaction.instance.interactLock = true;
                }
            }
        }
    }

    public void StartUpgrade()
    {
        // The arm returned for this chest gets the same reach as the UI interaction distance.
        arm = Player.me.Researching(this);
        arm.repairRange = Interaction.instance.UIInteractDistance;
        researching = true;
        if (animQueue)
        {
            animQueue.Play("research");
        }
    }

    IEnumerator Start()
    {
        yield return null;
        if (!string.IsNullOrEmpty(researchThing) && ResearchResourceManager.instance.IsResearched(researchThing))
        {
            // An already-researched chest counts as done and has its mission completed and hidden
            // without firing its activation object.
            researchDone = true;
            if (mission)
            {
                mission.onCompleteActivate = null;
                MissionManager.instance.SetCompleted(mission, false);
                MissionManager.instance.SetHidden(mission);
            }
            gameObject.SetActive(false);
        }
        else
        {
            rising = true;
        }
    }

    /// <summary>
    /// Each pickup spawns within one unit of spawnPoint, or of the chest if there is no spawnPoint,
    /// in a random direction. When connected, every spawn is announced to other clients with its
    /// view ID.
    /// </summary>
    public void ScatterResources(int s)
    {
        for (int i = 0; i < s; i++)
        {
            Pickup pickupPrefab = ObjectManager.instance.resourcePickup;
            Vector3 spawnPoint = (this.spawnPoint ? this.spawnPoint.position : transform.position) + UnityEngine.Random.onUnitSphere;
            GameObject resourceOb = RecycleManager.instance.InstantiateGameObject(pickupPrefab.gameObject, spawnPoint, Quaternion.identity);
            Pickup newPickup = resourceOb.GetComponent<Pickup>();
            GameEventManager.instance.OnSpawnResource(newPickup);
            if (NetworkManager.connected)
            {
                PhotonView childPV = resourceOb.GetComponent<PhotonView>();
                photonView.RPC("RPCResearchScatterResource", PhotonTargets.Others, spawnPoint, childPV.viewID);
            }
        }
    }

    [RPC]
    void RPCResearchScatterResource(Vector3 pos, int viewID)
    {
        // Remote clients create the pickup with the sender's view ID so that both sides refer to
        // the same networked object.
        GameObject resourceOb = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.resourcePickup.gameObject, transform.position, Quaternion.identity, viewID);
        Pickup newPickup = resourceOb.GetComponent<Pickup>();
        GameEventManager.instance.OnSpawnResource(newPickup);
    }
    
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Write and read order must match: timer first, then researching.
        if (stream.isWriting)
        {
            stream.SendNext(timer);
            stream.SendNext(researching);
        }
        else
        {
            timer = (float)stream.ReceiveNext();
            researching = (bool)stream.ReceiveNext();
        }
    }
    
    IEnumerator DoResearch(bool networked)
    {
        // Set before the first yield so that Update, XOnMouseUp and ContinueResearch stop acting
        // on this chest straight away.
        researchDone = true;
        if(showArrow)
        {
            GameGUIManager.instance.Highlight(null);
        }
        if (animQueue)
        {
            animQueue.Play("research done");
        }
        if (sound)
        {
            sound.Play("open");
        }
        SendMessage("OnOpened", SendMessageOptions.DontRequireReceiver);

        // Only the master scatters resources; other clients get them through
        // RPCResearchScatterResource.
        if (NetworkManager.isMaster)
        {
            ScatterResources(resourceCount);
        }
        
        // A null researchThing still waits the delay here, but the inner check spawns nothing for
        // it.
        if (researchThing != string.Empty)
        {
            yield return new WaitForSeconds(delayBetweenOpenAndSpawn);
            
            Transform t = spawnPoint;
            if (!t)
            {
                t = transform;
            }
            
            if (researchThing != null && researchThing != string.Empty)
            {
                t = blueprintSpawnPoint;
                if (!t)
                {
                    t = transform;
                }

                PickupResearchBlueprint blueprint = Instantiate(ObjectManager.instance.researchBlueprintPickupPrefab, t.position, t.rotation) as PickupResearchBlueprint;
                blueprint.SetResearch(researchThing);

                PickupGFX gfx = blueprint.GetComponent<PickupGFX>();
                gfx.CollectImmediately();

                if (animQueue)
                {
                    animQueue.Play("research done", -1);
                }
                if(sound)
                {
                    sound.Play("close");
                }
                if (animQueue)
                {
                    // The chest starts falling only after the closing animation's length has
                    // passed.
                    yield return new WaitForSeconds(animQueue.GetLength("research done"));
                }
                falling = true;
                // Kinematic, so physics does not fight the scripted fall.
                rigidbody.isKinematic = true;
                allItems.Remove(this);

                if(mission)
                {
                    MissionManager.instance.SetCompleted(mission);
                }
            }
        }
        researchDone = true;
        // The chest-open event fires whether or not a blueprint was spawned.
        GameEventManager.instance.OnChestOpen(this);
    }

    /// <summary>
    /// Removes and hides the chest without effects, mission updates or events.
    /// </summary>
    public void SetAlreadyOpened()
    {
        allItems.Remove(this);
        gameObject.SetActive(false);
    }
}
