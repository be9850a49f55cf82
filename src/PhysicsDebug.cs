/*
 * Each GUI pass, draws a magenta label over every non-kinematic rigidbody in the scene showing
 * whether it sleeps, its speed and its angular speed.
 */
using UnityEngine;

public class PhysicsDebug : MonoBehaviour
{
	public PhysicsDebug ()
	{
	}
	
	void OnGUI() {
		GUI.color = Color.magenta;
		
		Rigidbody[] rbs = FindObjectsOfType(typeof(Rigidbody)) as Rigidbody[];
		
		foreach (Rigidbody rb in rbs) {
			if (rb.isKinematic) continue;
			
			Rect rect = McTools.WorldToGUIRect(rb.transform.position, 150, 20);
			GUI.Label(rect, rb.IsSleeping() + " " + rb.velocity.magnitude + " " + rb.angularVelocity.magnitude);
		}
			
	}
}
