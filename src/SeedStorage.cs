/// <summary>
/// Turns an object's health into seeds at one per 100 health with integer division, so 350 gives 3.
/// It spawns them at the object's position when the object is destroyed.
/// </summary>
public class SeedStorage : UnityEngine.MonoBehaviour
{

    public int seeds;
	private UnityEngine.Object seed;


    private void Start()
    {
        this.seed = ObjectManager.instance.seedObject.gameObject;
        this.seeds = base.GetComponent<Health>().health / 100;
    }

    private void ReleaseSeed(int seedsToRelease)
    {
        // Spawns no more than the stored count, so the 9000 passed by OnDestroy releases every
        // stored seed.
        for (int i = 0; i < UnityEngine.Mathf.Min(seedsToRelease, this.seeds); i++)
        {
            RecycleManager.instance.InstantiateGameObject(this.seed as UnityEngine.GameObject, base.transform.position, UnityEngine.Quaternion.identity);
        }
        this.seeds -= seedsToRelease;
    }


    private void OnDestroy()
    {
        this.ReleaseSeed(9000);
    }
}
