/*
 * A plantable field in the world. It tracks the plant on it, switches between good and bad bliss
 * looks from the BlissManager boost at its position, and offers itself as an interactable while
 * empty. Planting is a seed handoff: StartPlant asks the master, directly or by RPC, to send a
 * seed toward the field. The master's Update waits until that seed object is gone, then Plant
 * spawns the first plantable prefab and tells other clients through RPCPlant to create it under
 * the same view ID. Assigning the plant property parents and positions the plant, raises OnPlant
 * and opens the field. Update closes the field again once the plant transform is gone.
 */
using System.Collections.Generic;

using UnityEngine;

public class Field : Damageable
{
    /// <summary>
    /// Filled by OnEnable and emptied by OnDisable, so it holds only the fields that are currently
    /// enabled.
    /// </summary>
    public static List<Field> allFields = new List<Field>();

    public Transform outplugTransform;

    private AnimationQueue animQueue;

    [SerializeField]
    private Plant _plant;

    [SerializeField]
    public Transform plantTransform;

    public GameObject plantEffect;

    private bool open;

    public bool canPlantTurret;

    public GameObject[] plantable;

    private bool interactable;

    public ParticleSystem badBlissSystem;

    private AudioSource badAudio;

    public ParticleSystem goodBlissSystem;

    private float lastBlissDamageCheck;

    internal PhotonView photonView;

    private bool badBliss;

    public GameObject goodBlissGeom;

    public GameObject badBlissGeom;

    public int x;

    public int y;

    /// <summary>
    /// Changed by Boost and UnBoost. The local named boost in Update is a separate value read from
    /// BlissManager.
    /// </summary>
    public int boost;

    /// <summary>
    /// The seed pickup sent toward this field. While waitForSeed is set on the master, this object
    /// going missing or inactive triggers Plant.
    /// </summary>
    private PickupGFX plantingSeed;

    private bool waitForSeed;

    private GameObject planting;
    
    public Plant plant
    {
        get
        {
            return _plant;
        }
        set
        {
            _plant = value;
            // A non-null plant is linked back to this field and announced through OnPlant. It is
            // then reparented under outplugTransform, or under the field itself, and the open
            // animation and plant effect are played.
            if (_plant != null)
            {
                _plant.field = this;

                GameEventManager.instance.OnPlant(this, _plant);

                plantTransform = _plant.transform;
                if (outplugTransform != null)
                {
                    plantTransform.parent = outplugTransform;
                }
                else
                {
                    plantTransform.parent = transform;
                }
                // Without a baseTransform, the plant sits exactly on its new parent's origin.
                if (_plant.baseTransform != null)
                {
                    plantTransform.localPosition = plantTransform.position - _plant.baseTransform.position;
                }
                else
                {
                    plantTransform.localPosition = Vector3.zero;
                }
                plantTransform.localRotation = Quaternion.identity;
                // The open check keeps the open animation from replaying when a plant is assigned
                // to a field that is already open.
                if (animQueue != null && !open)
                {
                    animQueue.Play("open");
                }
                if ((bool)plantEffect)
                {
                    if (outplugTransform != null)
                    {
                        RecycleManager.instance.InstantiateGameObject(plantEffect, outplugTransform.position, outplugTransform.rotation);
                    }
                    else
                    {
                        RecycleManager.instance.InstantiateGameObject(plantEffect, transform.position, transform.rotation);
                    }
                }
                open = true;
            }
            else
            {
                // Clearing the plant also clears plantTransform. Update then sees an open field
                // with no plant and plays close.
                plantTransform = null;
            }
        }
    }

    private void Awake()
    {
        useGUILayout = false;
        animQueue = GetComponent<AnimationQueue>();

        photonView = GetComponent<PhotonView>();

        // Random.Range with int bounds returns 1 to 999, which gives each field's name a numeric
        // suffix.
        name += "-" + Random.Range(1, 1000);

        if ((bool)badBlissSystem)
        {
            // Both bliss systems start with emission off and no particles, and the bad-bliss audio
            // starts disabled. Update switches them on later.
            badBlissSystem.enableEmission = false;
            badBlissSystem.SetParticles(new ParticleSystem.Particle[0], 0);
            badAudio = badBlissSystem.GetComponent<AudioSource>();
            badAudio.priority = 255;
            badAudio.enabled = false;
        }

        if ((bool)goodBlissSystem)
        {
            goodBlissSystem.enableEmission = false;
            goodBlissSystem.SetParticles(new ParticleSystem.Particle[0], 0);
        }
    }

    /// <summary>
    /// The field takes no damage itself. Positive damage goes to the plant's Damageable at half
    /// strength, capped at 1: 6 becomes 1, and 1 becomes 0.5. With no plant, or a zero or negative
    /// amount, it returns 0.
    /// </summary>
    public override float Damage(Transform attacker, float amount, Vector3 location, DamageType type, Collider colliderHit, Vector3? origin)
    {
        if ((bool)plantTransform && (bool)_plant && amount > 0f)
        {
            Damageable damageable = plantTransform.GetComponent<Damageable>();
            if ((bool)damageable)
            {
                return damageable.Damage(attacker, Mathf.Min(1f, amount / 2f), location, type, colliderHit, origin);
            }
        }
        return 0f;
    }

    private void Plant(Plant _plant)
    {
        plant = _plant;
    }

    private void Update()
    {
        // Catches a plant whose transform has gone and closes the field. Assigning null through
        // the setter resets plantTransform again.
        if (open && plantTransform == null)
        {
            if (animQueue != null)
            {
                animQueue.Play("close");
            }
            plant = null;
            plantTransform = null;
            open = false;
        }

        interactable = (bool)Interaction.instance && Interaction.instance.CanInteract(transform);

        // Only the master finishes planting. Once the seed it sent is null or inactive, it clears
        // the pending state and spawns the plant.
        if (waitForSeed && NetworkManager.isMaster)
        {
            if (!plantingSeed || !plantingSeed.gameObject.activeInHierarchy)
            {
                plantingSeed = null;
                waitForSeed = false;
                Plant();
            }
        }

        // badBliss flips only when the boost changes sign, so UpdateLook runs on changes rather
        // than every frame. A boost of exactly 0 counts as good.
        float boost = BlissManager.instance.GetBoost(transform.position);
        if (badBliss && boost >= 0f)
        {
            badBliss = false;
            UpdateLook();
        }
        else if (!badBliss && boost < 0f)
        {
            badBliss = true;
            UpdateLook();
        }
        // The field is offered as an interactable only while it has plantable types, no plant and
        // no pending seed, and the local player is not known to hold zero seeds. If Player.me or
        // its seeds component is missing, this check passes.
        if (plantable.Length > 0 && plantTransform == null && !waitForSeed && !((bool)Player.me && (bool)Player.me.seeds && Player.me.seeds.seedStored < 1))
        {
            // Hovering over this field's rigidbody sets the cursor to its interact style, passing
            // whether interaction is allowed right now.
            bool flag = Interaction.instance.mouseOverTarget == rigidbody;
            if (flag)
            {
                CustomCursor.instance.Interact(interactable);
            }
            Interaction.instance.AddInteractable(this);
        }
        // Effect toggling runs at most once per badBlissDamageFrequency seconds and is skipped
        // during the first 0.1 s of network time.
        if (NetworkManager.time > 0.1f && NetworkManager.time - lastBlissDamageCheck > ObjectManager.instance.badBlissDamageFrequency)
        {
            lastBlissDamageCheck = NetworkManager.time;

            // Bad bliss particles and audio run while boostAmount is negative, and good particles
            // while it is positive. At zero, both are off.
            if (boostAmount < 0)
            {
                if ((bool)badBlissSystem && !badBlissSystem.enableEmission)
                {
                    badBlissSystem.enableEmission = badAudio.enabled = true;
                }
            }
            else if ((bool)badBlissSystem && badBlissSystem.enableEmission)
            {
                badBlissSystem.enableEmission = badAudio.enabled = false;
            }

            if (boostAmount > 0)
            {
                if ((bool)goodBlissSystem && !goodBlissSystem.enableEmission)
                {
                    goodBlissSystem.enableEmission = true;
                }
            }
            else if ((bool)goodBlissSystem && goodBlissSystem.enableEmission)
            {
                goodBlissSystem.enableEmission = false;
            }
        }
    }

    private void Start()
    {
        badBliss = false;
        UpdateLook();
    }

    /// <summary>
    /// Exactly one of the two geometry objects is active, chosen by badBliss.
    /// </summary>
    private void UpdateLook()
    {
        goodBlissGeom.SetActive(!badBliss);
        badBlissGeom.SetActive(badBliss);
    }

    public void XOnMouseUp()
    {
        // A click starts planting only when the player may interact, the field is empty, no seed
        // is in flight and the local player holds at least one seed.
        if (Interaction.instance.CanInteract(transform) && plantTransform == null && !waitForSeed && Player.me.seeds.seedStored > 0)
        {
            StartPlant(0);
            Interaction.instance.interactLock = true;
        }
    }

    /// <summary>
    /// Boost and UnBoost enforce no bounds, so the counter goes negative if UnBoost is called more
    /// often than Boost.
    /// </summary>
    public void Boost()
    {
        boost++;
    }

    public void UnBoost()
    {
        boost--;
    }

    public void StartPlant(int index)
    {
        // A non-master client sends its player's view ID to the master, marks the seed as pending
        // and runs its own client-side seed handoff. The master, or an unconnected game, hands the
        // seed over directly.
        if (NetworkManager.connected && !NetworkManager.isMaster)
        {
            int viewID = Player.me.photonView.viewID;
            photonView.RPC("RPCStartPlant", PhotonTargets.MasterClient, viewID);
            waitForSeed = true;

            Player.me.seeds.ClientGiveSeedTo(transform);
        }
        else
        {
            DoPlant(Player.me);
        }
    }

    [RPC]
    public void RPCStartPlant(int playerID)
    {
        PhotonView photonView = PhotonView.Find(playerID);
        if ((bool)photonView)
        {
            DoPlant(photonView.GetComponent<Player>());
        }
    }

    private void DoPlant(Player player)
    {
        // Setting waitForSeed here lets the master's Update call Plant once the returned seed
        // object is gone.
        waitForSeed = true;
        plantingSeed = player.seeds.GiveSeedTo(transform);
    }

    /// <summary>
    /// Always spawns the first entry of plantable. When connected, the new plant's view ID goes to
    /// the other clients so they create the matching networked object.
    /// </summary>
    public void Plant()
    {
        GameObject gameObject = RecycleManager.instance.InstantiateGameObject(plantable[0].gameObject);
        Plant component = gameObject.GetComponent<Plant>();
        plant = component;
        if (NetworkManager.connected)
        {
            photonView.RPC("RPCPlant", PhotonTargets.Others, component.photonView.viewID);
        }
    }

    [RPC]
    public void RPCPlant(int viewID)
    {
        // Other clients create the plant at the origin under the master's view ID, and the setter
        // then reparents and positions it. Clearing waitForSeed ends the pending state that
        // StartPlant set on this client.
        GameObject gameObject = RecycleManager.instance.InstantiateGameObject(plantable[0].gameObject, Vector3.zero, Quaternion.identity, viewID);
        Plant component = gameObject.GetComponent<Plant>();
        plant = component;
        waitForSeed = false;
    }

    /// <summary>
    /// Registering here and unregistering in OnDisable keeps allFields in step with the enabled
    /// fields.
    /// </summary>
    public void OnEnable()
    {
        allFields.Add(this);
    }

    public void OnDisable()
    {
        allFields.Remove(this);
    }
}
