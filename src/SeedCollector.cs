/// <summary>
/// Holds up to maxSeedStored seeds as visuals parked on socket transforms and keeps networked
/// copies in step through Photon RPCs. AddSeed fills the lowest empty slot and tells other clients
/// which pickup and slot to mirror. The master can cancel a mirror whose pickup is inactive.
/// GiveSeedTo pops the highest filled slot and flies that visual to a target, and the master tells
/// the others to do the same. seedStored is recomputed from the stored array by CountStored and is
/// never incremented directly.
/// </summary>
public class SeedCollector : UnityEngine.MonoBehaviour
{
    public int maxSeedStored = 9;
    public int seedHealAmount = 10;
	/// <summary>
	/// Count of filled slots, written only by CountStored.
	/// </summary>
	internal int seedStored;
	internal int emptySlots;
	public UnityEngine.Transform[] seedSockets;
	/// <summary>
	/// One visual per socket at the same index, with null marking an empty slot.
	/// </summary>
	private PickupGFX[] stored;
	private SoundController sound;
    internal PhotonView photonView;

    private void Awake()
    {
        this.photonView = base.GetComponent<PhotonView>();
        this.sound = base.GetComponent<SoundController>();
        // Fullness is measured against maxSeedStored, but slots come from the sockets, so the two
        // must match.
        if (this.maxSeedStored != this.seedSockets.Length)
        {
            UnityEngine.Debug.LogError("number of sockets doesn't match maxSeedStored in " + base.name);
        }
        this.stored = new PickupGFX[this.seedSockets.Length];
    }

	public bool isSeedStoreFull
	{
		get
		{
			return this.seedStored >= this.maxSeedStored;
		}
	}

	public PickupGFX GiveSeedTo(UnityEngine.Transform t)
	{
		if (this.seedStored > 0)
		{
			this.sound.Play("dropseed");
			PickupGFX pickupGFX = this.PopGFX();
            if (pickupGFX)
            {
                pickupGFX.transform.parent = null;
                pickupGFX.arc = true;
                pickupGFX.destroyOnCollect = true;
                pickupGFX.planting = true;
                pickupGFX.Collect(t);
            }
            // Only the master broadcasts the drop, sending a position, not the target transform.
            if (NetworkManager.isMaster && NetworkManager.connected)
            {
                this.photonView.RPC("RPCGiveSeedTo", PhotonTargets.Others, new object[] { t.position });
            }
			return pickupGFX;
		}
		return null;
	}

    [UnityEngine.RPC]
    public void RPCGiveSeedTo(UnityEngine.Vector3 pos)
    {
        // A client that owns this view ignores the mirror. Receivers do not set the planting flag
        // that the master's drop sets.
        if (this.photonView.isMine)
            return;
        if (this.seedStored > 0)
        {
            this.sound.Play("dropseed");
            PickupGFX pickupGFX = this.PopGFX();
            if (pickupGFX)
            {
                pickupGFX.transform.parent = null;
                pickupGFX.arc = true;
                pickupGFX.destroyOnCollect = true;
                pickupGFX.Collect(pos);
            }
        }
    }


    /// <summary>
    /// Does the same local drop as GiveSeedTo, but sends no RPC and sets no planting flag.
    /// </summary>
    public void ClientGiveSeedTo(UnityEngine.Transform t)
    {
        if (this.seedStored > 0)
        {
            this.sound.Play("dropseed");
            PickupGFX pickupGFX = this.PopGFX();
            if (pickupGFX)
            {
                pickupGFX.transform.parent = null;
                pickupGFX.arc = true;
                pickupGFX.destroyOnCollect = true;
                pickupGFX.Collect(t);
            }
        }
    }

    public bool AddSeed(Pickup s)
	{
		if (this.isSeedStoreFull)
		{
			return false;
		}
		int emptySlot = this.GetEmptySlot();
		if (NetworkManager.connected && this.photonView)
		{
			PhotonView photonView = s.photonView;
			// The slot index is sent so every client fills the same socket. The view ID is 0 when
			// the pickup has no PhotonView.
			this.photonView.RPC("RPCAddSeed", PhotonTargets.Others, new object[]
			{
				(!photonView) ? 0 : photonView.viewID,
				emptySlot
			});
		}
		this.AddGFXSeed(emptySlot, s);
        
		return true;
	}

	[UnityEngine.RPC]
	private void RPCAddSeed(int viewID, int num, PhotonMessageInfo info)
	{
		if (num < 0 || num >= this.stored.Length || num >= this.seedSockets.Length)
		{
			return;
		}
		if (!this.isSeedStoreFull)
		{
			PhotonView photonView = PhotonView.Find(viewID);
            if (photonView)
            {
                // On the master, an inactive pickup is treated as already taken. The master then
                // tells the others, including the sender that added the seed locally, to undo this
                // slot.
                if (!photonView.gameObject.activeInHierarchy && NetworkManager.isMaster)
                {
                    UnityEngine.Debug.Log("SEED PICKUP CANCEL!");
                    this.photonView.RPC("RPCAddSeedFail", PhotonTargets.Others, new object[] { num });
                }
                else
                {
                    Pickup component = photonView.GetComponent<Pickup>();
                    if (component)
                    {
                        this.AddGFXSeed(num, component);
                        component.Consume();
                    }
                }
            }
		}
	}

    [UnityEngine.RPC]
    private void RPCAddSeedFail(int pos)
    {
        UnityEngine.Debug.Log("Add seed failed!");
        // Out-of-range indices and empty slots are ignored, so a repeated or late failure does
        // nothing.
        if (pos < 0 || pos >= this.stored.Length || !this.stored[pos])
        {
            return;
        }
        PickupGFX seed = this.RemoveGFXSeed(pos);
        seed.Consume();
    }

	private void AddGFXSeed(int i, Pickup s)
	{
		// An occupied slot is never overwritten. The new seed is dropped with an error log.
		if (this.stored[i])
		{
			UnityEngine.Debug.LogError(string.Concat(new object[]
			{
				"Tried to store: ",
				s,
				" in slot ",
				i,
				" but already got: ",
				this.stored[i]
			}));
			return;
		}
		UnityEngine.Transform transform = this.seedSockets[i];
		PickupGFX pickupGFX = s.CreateGFX();
		pickupGFX.destroyOnCollect = false;
		pickupGFX.Collect(transform);
		this.stored[i] = pickupGFX;
        this.sound.Play("grabfruit");
		// Moving the visual off the SEED layer stops SeedScoop's layer test from grabbing a stored
		// seed again.
		pickupGFX.gameObject.layer = 0;
		pickupGFX.gameObject.tag = "Untagged";
		this.CountStored();
		this.sound.Play("grabseed");
	}

	/// <summary>
	/// Returns -1 when no slot is free. AddSeed checks isSeedStoreFull before calling it.
	/// </summary>
	private int GetEmptySlot()
	{
		for (int i = 0; i < this.stored.Length; i++)
		{
			if (!this.stored[i])
			{
				return i;
			}
		}
		return -1;
	}

	private PickupGFX PopGFX()
	{
		// Searches from the top, so slots fill from the lowest index and empty from the highest.
		// With slots 0 to 2 full, slot 2 goes first.
		for (int i = this.stored.Length - 1; i >= 0; i--)
		{
			if (this.stored[i])
			{
				return this.RemoveGFXSeed(i);
			}
		}
		return null;
	}

	private PickupGFX RemoveGFXSeed(int i)
	{
		PickupGFX pickupGFX = this.stored[i];
		this.stored[i] = null;
		this.CountStored();
		pickupGFX.transform.parent = null;
		return pickupGFX;
	}

	private void CountStored()
	{
		this.seedStored = 0;
		for (int i = 0; i < this.stored.Length; i++)
		{
			if (this.stored[i])
			{
				this.seedStored++;
			}
		}
	}

	private void OnDrawGizmos()
	{
		UnityEngine.Transform[] array = this.seedSockets;
		for (int i = 0; i < array.Length; i++)
		{
			UnityEngine.Transform transform = array[i];
			// Draws each socket's up direction in the editor.
			UnityEngine.Gizmos.DrawRay(transform.position, transform.up);
		}
	}
}
