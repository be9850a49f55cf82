/*
 * Keeps a boost area around this object in sync with BlissManager by queueing boost recalculations
 * over x–z rectangles whenever the area appears, moves, changes size or amount, or goes away.
 * Start registers the component with BlissManager. Update compares the floored position, range and
 * boostAmount with the values last sent, and queues a rectangle spanning both the old and new
 * areas. Enable and Disable switch the visuals and queue the full square around the object, and
 * Enable also sends OnBoosted to rigidbodies inside the range sphere. LateUpdate keeps the ground
 * effect resting on the ground below.
 */
using UnityEngine;

public class Booster : MonoBehaviour
{
    public GameObject effects;
    public Animation anim;
    public Renderer boostGroundEffect;
    /// <summary>
    /// Bit mask built in Awake from the layer named GROUND; LateUpdate's ground raycast hits only
    /// that layer.
    /// </summary>
    LayerMask groundLayer;
    public Transform checkTransform;

    float lastBoostCheck;

    Vector3 lastBoostPosition = Vector3.zero;
    public bool boostEnabled = true;
    [HideInInspector]
    public bool boostingPlayer;
    public int range = 10;

    float lastRange;
    float lastBoostAmount;
    public float expansionSpeed = 20;
    bool quitting;

    public int boostAmount = 1;

    /// <summary>
    /// -1 means SetBoostRangeMultiplier has not run, so OnRecycling leaves range as it is.
    /// </summary>
    int initialRange = -1;

    Vector3 lastGroundPos;
    Vector3 initialLocalPos;

    public void Awake()
    {
        if (Application.isPlaying)
        {
            groundLayer = 1 << LayerMask.NameToLayer("GROUND");

            if (!boostEnabled)
            {
                if (effects)
                    effects.SetActive(false);

                if (anim)
                    anim.Stop();

                if (boostGroundEffect)
                    boostGroundEffect.enabled = false;
            }

            if (boostGroundEffect)
            {
                // Remembered so LateUpdate can reset the effect to its rest offset before each
                // ground raycast.
                initialLocalPos = boostGroundEffect.transform.localPosition;
            }
        }

        // -1 never equals a real range or amount, so the first Update check after Awake always
        // queues a recalculation.
        lastRange = -1;
        lastBoostAmount = -1;
        lastBoostCheck = NetworkManager.time - 1f;
    }

    /// <summary>
    /// Floors x and z to whole cells and keeps y. The small epsilon stops float error from losing a
    /// cell: 4.99995 becomes 5, not 4.
    /// </summary>
    public Vector3 GetIntPosition()
    {
        Vector3 v3 = checkTransform ? checkTransform.position : transform.position;
        v3.x = Mathf.FloorToInt(v3.x + 0.0001f);
        v3.z = Mathf.FloorToInt(v3.z + 0.0001f);
        return v3;
    }

    public void Update()
    {
        if (!Application.isPlaying)
            return;

        if (boostEnabled)
        {
            if (NetworkManager.time - lastBoostCheck > 1f)
            {
                Vector3 pos = GetIntPosition();

                Vector3 direction = pos - lastBoostPosition;
                direction.y = 0;

                // Positions are whole cells, so moving one cell on either axis exceeds 0.5.
                if (direction.magnitude > 0.5f || lastRange != range || lastBoostAmount != boostAmount)
                {
                    // The Rect is x, z, width, height, covering the old and new areas padded by
                    // range + 1. Example: old x 0, new x 3 and range 10 give x from -11 with width
                    // 3 + 11 + 11 = 25, reaching 14.
                    float low = (Mathf.Min(lastBoostPosition.x, pos.x)) - (range + 1);
                    float low2 = (Mathf.Min(lastBoostPosition.z, pos.z) - (range + 1));
                    float high = (Mathf.Max(lastBoostPosition.x, pos.x)) - low + (range + 1);
                    float high2 = (Mathf.Max(lastBoostPosition.z, pos.z)) - low2 + (range + 1);
                    BlissManager.instance.QueueRecalculateBoost(new Rect(low, low2, high, high2));
                    lastBoostPosition = pos;
                    lastRange = range;
                    lastBoostAmount = boostAmount;
                }
            }
        }
    }

    private void SetBoostRangeMultiplier(float rm)
    {
        // Stores the unscaled range for OnRecycling. The product is truncated, so 1.5 times range
        // 7 gives 10.
        initialRange = range;
        range = (int)(rm * range);
    }

    public void BoostPlayer()
    {
        // A zero boostAmount leaves the booster inert: no player boost, and Enable only clears
        // boostingPlayer.
        if (boostAmount == 0)
            return;

        if (!boostingPlayer)
        {
            boostingPlayer = true;
            if (effects)
                effects.SetActive(true);
        }
    }

    public void Enable()
    {
        boostingPlayer = false;
        if (boostAmount == 0)
            return;

        // Only a disabled booster is switched on; calling this while enabled just clears
        // boostingPlayer.
        if (!boostEnabled)
        {
            if (boostGroundEffect)
            {
                boostGroundEffect.enabled = true;
            }
            if (anim)
            {
                anim.Play();
            }

            boostEnabled = true;
            if (effects)
                effects.SetActive(true);
            lastBoostPosition = base.transform.position;
            Vector3 pos = base.transform.position;
            lastRange = range;
            lastBoostAmount = boostAmount;
            // Square centred on the unfloored position, 2 * range + 2 wide. Example: range 10 at x
            // 5 covers x -6 to 16.
            BlissManager.instance.QueueRecalculateBoost(new Rect(pos.x - (range + 1), pos.z - (range + 1), range * 2 + 2, range * 2 + 2));

            // Each collider's attached rigidbody, or else its own rigidbody property, gets
            // OnBoosted. DontRequireReceiver lets bodies without that method pass silently. A body
            // with several colliders receives the message once per collider.
            Collider[] hit = Physics.OverlapSphere(base.transform.position, range);
            for (int i = 0; i < hit.Length; i++)
            {
                Rigidbody b = hit[i].attachedRigidbody;
                if (!b)
                {
                    b = hit[i].rigidbody;
                }

                if (b)
                {
                    b.SendMessage("OnBoosted", SendMessageOptions.DontRequireReceiver);
                }
            }

            // Clearing these again makes the next Update queue a recalculation from the floored
            // position, because lastBoostPosition was just set from the raw one.
            lastRange = -1;
            lastBoostAmount = -1;
            lastBoostCheck = NetworkManager.time - 1f;
        }
    }

    public void Disable()
    {
        Disable(false);
    }

    public void Disable(bool destroy)
    {
        boostingPlayer = false;
        if (boostEnabled)
        {
            if (boostGroundEffect)
            {
                boostGroundEffect.enabled = false;
            }
            if (anim)
            {
                anim.Stop();
            }

            boostEnabled = false;
            if (effects)
                effects.SetActive(false);
            // Uses the area last queued, which Update tracks, rather than the current position.
            Vector3 pos = lastBoostPosition;
            // The instance check lets this run during teardown, since OnDestroy calls it.
            if (BlissManager.instance)
                BlissManager.instance.QueueRecalculateBoost(new Rect(pos.x - (range + 1), pos.z - (range + 1), range * 2 + 2, range * 2 + 2));
        }
    }

    void Start()
    {
        BlissManager.instance.RegisterBooster(this);
    }

    void OnApplicationQuit()
    {
        quitting = true;
    }

    /// <summary>
    /// Skipped while the application quits, after OnApplicationQuit has run, so no recalculation is
    /// queued during shutdown.
    /// </summary>
    void OnDestroy()
    {
        if (!quitting)
        {
            Disable(true);
        }
    }

    void OnDisable()
    {
        // Queues the current square without changing boostEnabled; OnEnable does the same when the
        // object becomes active again.
        if (boostEnabled)
        {
            Vector3 pos = GetIntPosition();
            if (BlissManager.instance)
                BlissManager.instance.QueueRecalculateBoost(new Rect(pos.x - (range + 1), pos.z - (range + 1), range * 2 + 2, range * 2 + 2));
        }
    }

    void OnEnable()
    {
        if (boostEnabled)
        {
            Vector3 pos = GetIntPosition();
            if (BlissManager.instance)
                BlissManager.instance.QueueRecalculateBoost(new Rect(pos.x - (range + 1), pos.z - (range + 1), range * 2 + 2, range * 2 + 2));
        }
    }

    /// <summary>
    /// Turns the booster off and undoes any range scaling from SetBoostRangeMultiplier.
    /// </summary>
    void OnRecycling()
    {
        Disable(false);

        if (initialRange != -1)
            range = initialRange;
    }

    void OnReviveRecycled()
    {
        if (boostAmount != 0)
            Enable();
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, range);
    }

    public void LateUpdate()
    {
        // Runs only when the object has moved since the last placement.
        if (boostGroundEffect && lastGroundPos != transform.position)
        {
            lastGroundPos = transform.position;
            boostGroundEffect.transform.localPosition = initialLocalPos;
            // Casts from one unit above the effect straight down, up to 10 units, against the
            // ground layer only. On a miss the effect keeps its rest offset.
            Ray ray = new Ray(boostGroundEffect.transform.position + Vector3.up, -Vector3.up);
            RaycastHit hit = new RaycastHit();
            if (Physics.Raycast(ray, out hit, 10f, groundLayer))
            {
                // Lifted 0.025 above the hit so it sits just over the surface. Forward is right ×
                // normal, which lies in the surface: on flat ground right × up is forward, so
                // there is no rotation.
                boostGroundEffect.transform.position = hit.point + Vector3.up * 0.025f;
                boostGroundEffect.transform.rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.right, hit.normal));
            }
        }
    }
}
