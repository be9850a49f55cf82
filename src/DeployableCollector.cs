/*
 * Holds up to maxDeployables Deployable items as a stack, each parented to the socket at its slot
 * index. AddDeployable pushes onto the slot given by deployablesStored, while DetachDeployable,
 * Deploy and nextDeployable take or peek at the last filled slot. The collector's renderers show
 * when the stack goes from empty to one item, flying in from the shop's last transform back to the
 * collector's normal parent. They hide again when the stack empties. CheckGeometry compacts the
 * slots after items leave by other means.
 */
using UnityEngine;

public class DeployableCollector : MonoBehaviour 
{
	public int maxDeployables = 4;
	
	public int deployablesStored;

    public Transform[] sockets;

    Deployable[] deployables;
    Renderer[] renderers;
	
	public Transform deployPoint;
	
	public GameObject hideEffect;
	
	public GameObject showEffect;
	
	Transform normalParent;
	
	bool pickingUp = false;
	
	float pickupSpeed = 0.5f;
    Vector3 pickupStartPoint;
    Quaternion pickupStartRot;
	float pickupStartTime;

    void Awake() 
	{
        deployables = new Deployable[maxDeployables];
        // Passing true includes inactive children, and all renderers stay hidden until the first
        // item is added.
        renderers = GetComponentsInChildren<Renderer>(true);
		
		foreach(Renderer r in renderers)
			r.enabled = false;
		
		normalParent = transform.parent;

        // Sockets are indexed by slot, so the two counts must match; a mismatch is only logged.
        if(maxDeployables != sockets.Length)
            Debug.LogError("number of sockets doesn't match maxDeployables in "+name);
	}

    public Texture2D GetIcon()
    {
        if (deployablesStored > 0)
        {
            // Reports slot 0, the oldest stored item, not the next one to deploy. An item without
            // an icon gets the missing texture.
            return deployables[0].icon ? deployables[0].icon : ObjectManager.instance.missing;
        }
        return null;
    }

    public System.Collections.Generic.List<Deployable> GetAllDeployables()
    {
        System.Collections.Generic.List<Deployable> ret = new System.Collections.Generic.List<Deployable>();
        for (int i = 0; i < deployablesStored; i++)
        {
            ret.Add(deployables[i]);
        }
        return ret;
    }

    public Deployable DetachDeployable()
    {
        if (deployablesStored > 0)
        {
            // Pops the top slot: with 3 items stored, it returns slot 2 and leaves the count at 2.
            Deployable ret = deployables[--deployablesStored];
            deployables[deployablesStored] = null;

            if (deployablesStored == 0)
            {
                HideGeometry();
            }

            // Unparenting frees the item from its socket before it is deployed.
            ret.transform.parent = null;

            return ret;
        }
        return null;
    }

    public void CheckGeometry()
    {
        int tempNum = 0;
        // Keeps non-null, active, non-deploying items in their order. For example, [A, null, C
        // deploying, D] becomes [A, D, null, null] with a count of 2.
        Deployable[] temp = new Deployable[deployables.Length];
        for (int i = 0; i < deployables.Length; i++)
        {
            if (deployables[i] != null && deployables[i].gameObject.activeInHierarchy && !deployables[i].deploying)
            {
                temp[tempNum] = deployables[i];
                tempNum++;
            }
        }
        deployables = temp;
        deployablesStored = tempNum;


        if (deployablesStored == 0)
        {
            HideGeometry();
        }
    }
    public Deployable nextDeployable
    {
        get
        {
            if(deployablesStored > 0 && deployables.Length >= deployablesStored)
                return deployables[deployablesStored - 1];
            return null;
        }
    }

    public Deployable Deploy(Player p)
    {
        // Only the yaw of deployPoint is used; the surface normal sets the tilt.
        return Deploy(p, deployPoint.position, deployPoint.rotation.eulerAngles.y);
    }
	
	public Deployable Deploy(Player p, Vector3 pos, float yEuler)
	{
		Deployable ret = DetachDeployable();
		// Returns null when the store is empty, and then nothing is deployed.
		if(ret)
			ret.Deploy(pos, yEuler, p);
		
		return ret;
	}
	
	public bool isStoreFull
	{
		get
		{
			return deployablesStored >= maxDeployables;
		}
	}
	
	public bool AddDeployable(Deployable d)
	{
		if(isStoreFull)
			return false;

        // Showing before storing makes the show effect run only on the change from empty to one
        // item.
        if (deployablesStored == 0)
            ShowGeometry();

        deployables[deployablesStored] = d;
        // The item sits at its own offset within the socket, unrotated.
        d.transform.parent = sockets[deployablesStored];
        d.transform.localPosition = d.offset;
        d.transform.localRotation = Quaternion.identity;
        deployablesStored++;
		
		return true;
	}
	
	void OnDrawGizmos()
	{
        foreach (Transform t in sockets)
        {
            Gizmos.DrawRay(t.position, t.up);
        }
    }
	
	void OnDestroy()
	{
        for (int i = 0; i < deployables.Length; i++)
        {
            if (deployables[i])
                Destroy(deployables[i].gameObject);
        }
    }
	
	private void HideGeometry()
	{
		if(hideEffect)
			RecycleManager.instance.InstantiateGameObject(hideEffect, transform.position, transform.rotation);

        foreach (Renderer r in renderers)
            r.enabled = false;
	}
	
	void Update()
	{
		if(pickingUp)
		{
			// Flies toward the normal parent's current pose, using the same clamped lerp and
			// 2-unit sine hop as Deployable.
			transform.position = Vector3.Lerp(pickupStartPoint, normalParent.position, (NetworkManager.time - pickupStartTime) / pickupSpeed);
            transform.rotation = Quaternion.Lerp(pickupStartRot, normalParent.rotation, (NetworkManager.time - pickupStartTime) / pickupSpeed);
			
			if(NetworkManager.time - pickupStartTime > pickupSpeed)
			{
				pickingUp = false;
				// Reparents only after the flight, so the parent's motion cannot move the
				// collector during the flight.
				transform.parent = normalParent;
			}
			else
			{
				float newPos = Mathf.Sin((NetworkManager.time - pickupStartTime) * Mathf.PI / pickupSpeed);
				transform.position += 2 * Vector3.up * newPos;
			}
		}
	}
	
	private void ShowGeometry()
	{
		// Without a shop transform, the geometry simply appears where it is.
		if(Shop.instance.lastShopTransform)
		{
			pickingUp			= true;
			transform.position 	= Shop.instance.lastShopTransform.position;
			transform.rotation 	= Shop.instance.lastShopTransform.rotation;
			pickupStartTime 	= NetworkManager.time;
			pickupStartRot 		= transform.rotation;
			pickupStartPoint 	= transform.position;
			transform.parent 	= null;
		}
		
		if(showEffect)
		{
			RecycleManager.instance.InstantiateGameObject(showEffect, transform.position, transform.rotation);
		}

        foreach (Renderer r in renderers)
            r.enabled = true;
    }
}
