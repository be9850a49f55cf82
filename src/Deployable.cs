/*
 * Moves an item from its current pose to a point on the NavMesh over deploySpeed seconds; then the
 * master spawns the deployed prefab and recycles the item. Deploy sets the start and end poses and
 * a deployTime taken from NetworkManager.time. The master forwards these through RPCDeploy, so
 * every client runs the same Update animation from the shared clock. When the time is up, the
 * master's CompleteDeploy spawns the prefab, applies the health multiplier and sends
 * RPCCompleteDeploy, whose receivers spawn with the same view ID. Recycling or destroying the item
 * lowers its Shop count for the deploying player.
 */
using UnityEngine;

public class Deployable : Item
{
	public bool manualDeploy = true;
	
	public float scaleFactor = 1f;

    public Vector3 offset = Vector3.zero;
	
	public float deployBlockRadius = 0.1f;

    public LayerMask deployBlockMask;
	
	public GameObject deployed;

    public Texture2D icon;
	
	internal float deployedHealthMultiplier = 1f;
	
	internal bool deploying = false;
	private Vector3 deployPoint;
	private Vector3 deployStartPoint;
	private Quaternion deployRot;
	private Quaternion deployStartRot;
	internal PhotonView photonView;
    private Vector3 baseScale;

	private float deploySpeed = 0.5f;

    internal Player deployingPlayer;
	
	private float deployTime;

    public SkinnedMeshRenderer[] colourMe;

    void Awake()
    {
        photonView = GetComponent<PhotonView>();
    }
	
	public void Deploy(Vector3 point, float yEuler, Player p)
	{
		audio.Play();
		
		NavMeshHit hit;
		
		// Searches within 10 units across all areas. An infinite x on the hit is taken as no point
		// found, and then only the sound plays.
		NavMesh.SamplePosition(point, out hit, 10f, -1);
		
		if(!float.IsInfinity(hit.position.x))
		{
            deployingPlayer = p;

			deployPoint = hit.position;
			deployStartPoint = transform.position;
			deployStartRot = transform.rotation;
            baseScale = transform.localScale;
            // Tilts the up axis onto the surface normal, then turns by yEuler about world Y.
            deployRot = Quaternion.Euler(0f, yEuler, 0f) * Quaternion.FromToRotation(Vector3.up, hit.normal);
			
			deploying = true;
			
			deployTime = NetworkManager.time;
			
			if(NetworkManager.isMaster && NetworkManager.connected)
			{
				photonView.RPC("RPCDeploy", PhotonTargets.Others, deployPoint, deployRot, deployTime);
			}
        }
	}
	
	[RPC]
	public void RPCDeploy(Vector3 pos, Quaternion rot, float t)
	{
		// The owner already set these fields in Deploy, so only other clients apply the message.
		if(!photonView.isMine)
		{
			audio.Play();
			
			deploying = true;
			deployTime = t;
			deployRot = rot;
			deployPoint = pos;
			deployStartPoint = transform.position;
			deployStartRot = transform.rotation;
            baseScale = transform.localScale;
		}
	}
	
	void Update()
	{
		if(deploying)
		{
			// Progress is elapsed time over deploySpeed, clamped by Lerp. At 0.25 s with a
			// deploySpeed of 0.5, progress is 0.5, the halfway pose.
			transform.position = Vector3.Lerp(deployStartPoint, deployPoint, (NetworkManager.time - deployTime) / deploySpeed);
			transform.rotation = Quaternion.Lerp(deployStartRot, deployRot, (NetworkManager.time - deployTime) / deploySpeed);
            transform.localScale = Vector3.Lerp(baseScale, baseScale * scaleFactor, (NetworkManager.time - deployTime) / deploySpeed);
			
			// On clients other than the master, CompleteDeploy does nothing, so the item holds its
			// end pose until RPCCompleteDeploy arrives.
			if(NetworkManager.time - deployTime > deploySpeed)
			{
				CompleteDeploy();
			}
			else
			{
				// Adds a hop that is 0 at both ends and peaks at 2 units halfway, where the sine
				// of pi/2 is reached at 0.25 s.
				float newPos = Mathf.Sin((NetworkManager.time - deployTime) * Mathf.PI / deploySpeed);
				transform.position += 2 * Vector3.up * newPos;
			}
		}
    }
	
	private void CompleteDeploy()
	{
		if(NetworkManager.isMaster)
		{
			transform.position = deployPoint;
			transform.rotation = deployRot;
			
			if(deployed)
			{
				GameObject go = RecycleManager.instance.InstantiateGameObject(deployed, transform.position, transform.rotation);
				
				if(deployedHealthMultiplier != 1f)
				{
					Stats s = go.GetComponent<Stats>();
					
					if(s)
						s.SetHealth(s.maxHealth * deployedHealthMultiplier);
				}
				
				if(NetworkManager.connected)
				{
					PhotonView gopv = go.GetComponent<PhotonView>();
					// Sends 0 when the spawn has no PhotonView or when no deploying player is set.
					photonView.RPC("RPCCompleteDeploy", PhotonTargets.Others, gopv ? gopv.viewID : 0, deployingPlayer ? deployingPlayer.photonView.viewID : 0, deployedHealthMultiplier);
				}

                // Components with an OnDeployBy method, as the defence robot and persistence
                // scripts here have, learn which player deployed the object.
                go.SendMessage("OnDeployBy", deployingPlayer, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				if(NetworkManager.connected)
				{
					photonView.RPC("RPCCompleteDeploy", PhotonTargets.Others, 0, deployingPlayer ? deployingPlayer.photonView.viewID : 0, 0f);
				}
			}
			
			RecycleManager.instance.Recycle(gameObject, true);

            GameEventManager.instance.OnDeploy(deployingPlayer, this);
        }
	}
	
	[RPC]
	private void RPCCompleteDeploy(int viewID, int playerID, float mul)
	{
        transform.position = deployPoint;
        transform.rotation = deployRot;
		
		if(deployed)
		{
			// Passing the master's view ID makes the local copy the same networked object.
			GameObject go = RecycleManager.instance.InstantiateGameObject(deployed, transform.position, transform.rotation, viewID);
			
			PhotonView pv = PhotonView.Find(playerID);
			if(pv)
			{
				deployingPlayer = pv.GetComponent<Player>();
				
				if(deployingPlayer)
					go.SendMessage("OnDeployBy", deployingPlayer, SendMessageOptions.DontRequireReceiver);
			}
			
			if(mul != 1f)
			{
				Stats s = go.GetComponent<Stats>();
				
				if(s)
					s.SetHealth(s.maxHealth * mul);
			}
		}

        GameEventManager.instance.OnDeploy(deployingPlayer, this);

        RecycleManager.instance.Recycle(gameObject, true);
	}
	
	void OnRecycling()
	{
        RemoveMe();

		deploying = false;
        // Undoes the growth from scaleFactor, since baseScale was taken when deploying began.
        transform.localScale = baseScale;
        deployedHealthMultiplier = 1f;
	}

    void OnDestroy()
    {
        RemoveMe();
    }

    void RemoveMe()
    {
        Shop.ReduceDeployableCount(deployingPlayer, baseName);
    }

    public void SetModelColour(Color col)
    {
        for(int i = 0; i < colourMe.Length; i++)
        {
            SkinnedMeshRenderer r = colourMe[i];
            if (r && r.material)
                r.material.SetColor("_Color", col);
        }
    }

    public void SetModelDecal(Texture2D tex)
    {
        for (int i = 0; i < colourMe.Length; i++)
        {
            SkinnedMeshRenderer r = colourMe[i];
            if (r && r.material)
                r.material.SetTexture("_DecalTex", tex);
        }
    }
}
