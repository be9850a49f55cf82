/*
 * Runs a one-time level event when a rigidbody on an allowed layer enters the trigger and the
 * player's carried-turret conditions pass. Entry or a direct Fire call records the start time;
 * LateUpdate waits triggerTime on NetworkManager.time, then deactivates, activates, opens and
 * closes the listed objects and gates, plays a sound and sends an optional message.
 */
using UnityEngine;

public class TriggerEvent : MonoBehaviour 
{
	public GameObject[] destroyMe;
	public GameObject[] activateMe;
	public Gate[] openMe;
	public Gate[] closeMe;
	public LayerMask affectedBy;
	public float triggerTime;
	public bool triggerWin;
	private bool triggered;
	private bool fired;
	public GameObject messageMe;
	public string messageFunction;
	public string messageValue;
	public AudioClip playSound;
	public Transform playSoundWhere;
    public bool shuttleSpeech;
    public bool mustBeCarryingSomething;
    public bool mustNotBeCarryingSomething;
    public string mustCarryTurret = string.Empty;
    public string mustNotCarryTurret = string.Empty;
	float triggerStart;
	
	/// <summary>
	/// Objects to be activated start hidden so the trigger can reveal them.
	/// </summary>
	void Start () 
	{
		foreach (GameObject g in activateMe)
		{
			g.SetActive(false);
		}
	}
	
	public void OnTriggerEnter(Collider col)
	{
		if (!fired && !triggered && col.attachedRigidbody)
		{
			// Builds a one-bit mask from the rigidbody's layer; for layer 8 that is 256, which
			// passes only if bit 8 is set in affectedBy.
			LayerMask colliderLayer = (LayerMask) (1 << col.attachedRigidbody.gameObject.layer);
			if ((colliderLayer & affectedBy) != 0)
			{
				if (mustBeCarryingSomething && !Player.me.currentTurret)
                    return;
                if (mustNotBeCarryingSomething && Player.me.currentTurret)
                    return;
                // A named turret requirement needs the player to carry a turret whose researchName
                // matches exactly.
                if (mustCarryTurret != null && mustCarryTurret != string.Empty)
                {
                    if (Player.me.currentTurret == null || Player.me.currentTurret.researchName != mustCarryTurret)
                        return;
                }
                if (mustNotCarryTurret != null && mustNotCarryTurret != string.Empty && Player.me.currentTurret != null && Player.me.currentTurret.researchName == mustNotCarryTurret)
                    return;
				Fire();
			}
		}
	}
	
	/// <summary>
	/// Callable directly, which skips the layer and carrying checks.
	/// </summary>
	public void Fire()
	{		
		triggered = true;
		
		triggerStart = NetworkManager.time;
		
		Debug.Log("triggered");
	}
	
	public void LateUpdate()
	{
		if (triggered && !fired)
		{				
			// Strict comparison: with triggerTime 0 the event runs on the first LateUpdate whose
			// time is past the start.
			if (NetworkManager.time > triggerStart + triggerTime)
			{
				fired = true;
				
				foreach (GameObject g in destroyMe)
				{
					g.SetActive(false);
				}
				foreach (GameObject g in activateMe)
				{
					g.SetActive(true);
				}	
				foreach (Gate g in openMe)
				{
					g.Open();
				}	
				foreach (Gate g in closeMe)
				{
					g.Close();
				}
				
				if (playSound)
				{
                    // Shuttle speech takes precedence over a placed sound; without playSoundWhere
                    // the clip plays at this trigger.
                    if (shuttleSpeech)
                    {
                        Shuttle.instance.SaySomething(playSound);
                    }
		            else if (playSoundWhere)
					{						
                        AudioSource.PlayClipAtPoint(playSound, playSoundWhere.position);
					}
					else
					{
                        AudioSource.PlayClipAtPoint(playSound, transform.position);						
					}
				}
				
				if (messageMe != null && messageFunction != null && messageFunction != string.Empty)
				{					
					messageMe.SendMessage(messageFunction, messageValue);
				}
			}			
		}
	}
	
	/// <summary>
	/// Editor markers: red for objects removed or gates opened, green for objects activated or
	/// gates closed.
	/// </summary>
	void OnDrawGizmosSelected() 
	{
		Gizmos.color = Color.red;
		foreach (GameObject g in destroyMe)
		{	
			if (g)
			{
				Gizmos.DrawCube(g.transform.position, Vector3.one);
			}
		}
		foreach (Gate g in openMe)
		{	
			if (g)
			{
				Gizmos.DrawCube(g.transform.position, Vector3.one);
			}
		}
		
		Gizmos.color = Color.green;
		foreach (GameObject g in activateMe)
		{	
			if (g)
			{
				Gizmos.DrawCube(g.transform.position, Vector3.one);
			}
		}	
		foreach (Gate g in closeMe)
		{	
			if (g)
			{
				Gizmos.DrawCube(g.transform.position, Vector3.one);
			}
		}
	}
}
