/*
 * Moves an object along a WaypointTravel route, using either a nav mesh agent or straight steps
 * for each leg. The master drives movement and sends each new waypoint index to the other clients
 * by RPC. Those clients only apply the agent speed and the waypoint event. Pause and Resume act
 * only on the master, and a change of master client resumes movement.
 */
using UnityEngine;

public class WaypointNavigator : MonoBehaviour
{
	int oldMaster = -1;
	
	NavMeshAgent agent;
	internal int WPIndex;
	
	public WaypointTravel travel;
    bool running;
	PhotonView photonView;
	
	float agentSpeed;
	float pauseTime;
	Transform target;
	Waypoint.MoveType moveType;
	float moveSpeed;
	
    /// <summary>
    /// A negative time pauses until Resume is called, since Update only counts down positive pause
    /// times.
    /// </summary>
    public void Pause(float t)
    {
		if (NetworkManager.isMaster)
		{
			if (moveType == Waypoint.MoveType.NAVMESH)
			{
				agent.destination = transform.position;
				agent.Stop();
			}
			running = false;
			pauseTime = t;
		}
    }
	
	public void Pause()
	{
		Pause(-1f);
	}
	
	public void Resume()
	{
		if (NetworkManager.isMaster)
		{
			if (moveType == Waypoint.MoveType.NAVMESH)
			{
				if (target)
				{
					agent.enabled = true;
					agent.destination = target.transform.position;
					agent.Resume();
				}
			}
			running = true;
   			pauseTime = 0;
		}
	}
	
	void Awake()
	{
		agent = GetComponent<NavMeshAgent>();
		agentSpeed = agent.speed;
		photonView = GetComponent<PhotonView>();

		// Remembered so Update can notice when the master client changes.
		if (NetworkManager.connected)
			oldMaster = PhotonNetwork.masterClient.ID;
	}
	
	void Start()
	{
		if (!NetworkManager.isMaster && agent)
			agent.enabled = false;
		
		// Starting at -1 makes the first trigger select waypoint 0.
		WPIndex = -1;

		if (NetworkManager.isMaster)
		{
			running = true;
			
			TriggerWaypoint(WPIndex+1);
		}
	}
	
	[RPC]
	public void RPCTriggerWaypoint(int w)
	{
		Debug.Log("TRIGGERING WAYPOINT: " + w);
		
		if (w >= 0)
		{
			running = true;
			TriggerWaypoint(w);
		}
	}
	
	void TriggerWaypoint(int w)
	{
		WPIndex = w;
		
		// Only the master broadcasts, so a client receiving the RPC does not send it on.
		if (NetworkManager.connected && NetworkManager.isMaster)
			photonView.RPC("RPCTriggerWaypoint", PhotonTargets.Others, WPIndex);
		
		if (WPIndex < travel.waypoints.Length)
		{
			moveSpeed = travel.waypoints[WPIndex].moveSpeed;
			
			
			// If speed is 0, no preset really, set to default
			if (moveSpeed <= 0)
				moveSpeed = agentSpeed;
			
			// The waypoint event is sent as a message with moveSpeed as its argument.
			if (travel.waypoints[WPIndex].waypointEvent != string.Empty)
				SendMessage(travel.waypoints[WPIndex].waypointEvent, moveSpeed);
			
			moveType = travel.waypoints[WPIndex].moveType;
			
			// At the last waypoint target keeps pointing at it, so the next arrival check passes
			// and the index moves past the end, completing the route.
			if (WPIndex < travel.waypoints.Length-1)
				target = travel.waypoints[WPIndex+1].transform;
			
			if (NetworkManager.isMaster)
			{
				if (moveType == Waypoint.MoveType.NAVMESH)
				{
					agent.enabled = true;
					
					if (target)
						agent.destination = target.position;
					agent.speed = moveSpeed;
				}
				else
				{
					agent.enabled = false;
				}
				
				if (travel.waypoints[WPIndex].pauseTime != 0)
					Pause(travel.waypoints[WPIndex].pauseTime);
			}
			else
			{
				if (moveType == Waypoint.MoveType.NAVMESH)
				{
					agent.speed = moveSpeed;
				}
			}
		}
		else
		{
			target = null;
			running = false;
			SendMessage("OnWaypointsCompleted", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void Update()
	{
		if (NetworkManager.isMaster)
		{
			if (NetworkManager.connected)
			{
				// When the master client changes, movement resumes and any pause is cleared.
				if (oldMaster != PhotonNetwork.masterClient.ID)
				{
					oldMaster = PhotonNetwork.masterClient.ID;
					Resume();
				}
			}
			
			if (pauseTime > 0)
			{
				pauseTime -= Time.deltaTime;
				
				if (pauseTime <= 0)
					Resume();
			}
			else if (running && target)
			{
				Vector3 diff = target.position - transform.position;
				
				if (moveType == Waypoint.MoveType.LERP)
				{
					// Snaps onto the target when one more step would overshoot it.
					if (diff.magnitude < moveSpeed*Time.deltaTime)
					{
						transform.position = target.position;
					}
					else
					{
						transform.position = transform.position + diff.normalized*moveSpeed*Time.deltaTime;
					}
				}
			
				// Arrival ignores height: a squared horizontal distance under 0.5, about 0.71
				// units, triggers the next waypoint.
				diff.y = 0;
				if (diff.sqrMagnitude < 0.5f)
					TriggerWaypoint(WPIndex+1);
			}
		}
	}
	
	void OnDrawGizmos()
	{		
		Vector3 start = transform.position;
		
		Gizmos.color = Color.blue;
	
		// Draws the route from the object's current position through every waypoint in order.
		foreach (Waypoint w in travel.waypoints)
		{
			Gizmos.DrawLine(start, w.transform.position);
			start = w.transform.position;
		}
		
		if (target)
		{
			Gizmos.color = Color.black;
			Gizmos.DrawLine(transform.position, target.position);
		}
	}
}
