/*
 * Drops a newly spawned creature under physics with its AI and navmesh agent switched off. Control
 * goes back to them half a second after the creature touches ground, or after four seconds by
 * snapping it onto a nearby navmesh point.
 */
using UnityEngine;

public class Birth : MonoBehaviour {

	AI ai;
	NavMeshAgent agent;
	
	void Start () {
		agent = GetComponent<NavMeshAgent>();
		ai = GetComponent<AI>();
		
		if(ai)
			ai.enabled = false;
			
		if(agent)
			agent.enabled = false;
			
		if(rigidbody)
		{
			rigidbody.isKinematic = false;
			rigidbody.useGravity = true;
		}		

        // This is the fallback if ground contact has not activated the AI; if no navmesh point
        // lies within 10 units, the creature stays inactive.
        Invoke("SnapToNavmesh", 4);
	}
	
	void OnCollisionEnter(Collision c)
	{
		// Only contact with the GROUND layer counts; other collisions leave physics in control.
		if(LayerMask.LayerToName(c.collider.gameObject.layer)=="GROUND")
		{
			Invoke("ActivateAI",0.5f);
		}
	}
	
	void SnapToNavmesh()
	{
        if (agent)
        {
            NavMeshHit myNavHit;
            bool found = NavMesh.SamplePosition(transform.position, out myNavHit, 10f, agent.walkableMask);

            // The sample reports success, so the creature is moved only when a navmesh point
            // within 10 units was found.
            if (found)
            {
                transform.position = myNavHit.position;
                ActivateAI();
            }
        }
        else
        {
            ActivateAI();
        }
	}

	void ActivateAI () {
		if(ai)
			ai.enabled = true;
			
		if(agent)
			agent.enabled = true;
			
		// The rigidbody becomes kinematic so the agent, not physics, moves the creature, and this
		// component is then removed.
		if(rigidbody)
			rigidbody.isKinematic = true;
			
		Destroy(this);
	}
}
