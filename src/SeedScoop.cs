/// <summary>
/// A trigger collider that feeds seed pickups into the SeedCollector on its attached rigidbody.
/// Seeds are taken only offline or by the collector's owner, and a full store makes the pickup
/// jitter instead. After each grab the collider is disabled, and Update turns it back on once the
/// store has room. This means at most one seed is taken before it is re-enabled.
/// </summary>
public class SeedScoop : UnityEngine.MonoBehaviour
{
    private SeedCollector seeds;
    private int seedLayer;
    private bool activated = true;

    private void Start()
    {
        this.seeds = base.collider.attachedRigidbody.GetComponent<SeedCollector>();
        base.gameObject.layer = 0;
        this.seedLayer = UnityEngine.LayerMask.NameToLayer("SEED");
    }

    private void Update()
    {
        if (!this.activated && !this.seeds.isSeedStoreFull)
        {
            base.collider.enabled = true;
            this.activated = true;
        }
	}

	public void OnTriggerEnter(UnityEngine.Collider coll)
    {
         if (!NetworkManager.connected || (this.seeds && this.seeds.photonView && this.seeds.photonView.isMine))
		{
			UnityEngine.GameObject gameObject = null;
			if (coll.attachedRigidbody)
			{
				gameObject = coll.attachedRigidbody.gameObject;
				if (gameObject.layer == this.seedLayer)
				{
					Pickup component = gameObject.GetComponent<Pickup>();
					if (component && !component.consuming && component.isSeed)
					{
						if (!this.seeds.isSeedStoreFull)
						{
							this.seeds.AddSeed(component);
							component.Consume();
							this.activated = false;
							base.collider.enabled = false;
						}
						else
						{
							component.Jitter();
						}
					}
				}
			}
        }
	}
}
