using UnityEngine;

public class TestAI : MonoBehaviour 
{
	enum TestType
	{
		SHOOT,
	}
	
	public Transform player;

	TestType testType;
	Transform actor;
	NavMeshAgent agent;
	
	void Awake()
	{
		// Disables the layout pass; this OnGUI only uses fixed Rects.
		useGUILayout = false;
	}
	
	void OnGUI()
	{
		Rect button = new Rect(0,0,100,50);
		
		if (GUI.Button(button, "shoot"))
		{
			testType = TestType.SHOOT;
			actor = null;
		}
		button.y += 50;
		
		if (actor == null)
		{
			GUI.Label(button, "Chose actor");
		}
		else
		{
			GUI.Label(button, "Chose target");
		}
	}
	
	void Update()
	{
		if (XInput.GetMouseButtonDown(0))
		{
			// clicked on screen
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			RaycastHit hit;
			
			if (Physics.Raycast(ray.origin, ray.direction, out hit))
			{
				Transform t = null;
				
				// Clicks on colliders without a rigidbody are ignored.
				if (hit.collider.attachedRigidbody)
				{
					// use the rigidbody as the transform of the object, i want the root of the object hit
					t = hit.collider.attachedRigidbody.transform;
					
					// we did click on an object
					switch(testType)
					{
					case TestType.SHOOT:
						{
							actor = t;
							// The player transform is passed as the damage argument; objects
							// without a Damage receiver are ignored.
							actor.SendMessage("Damage", player, SendMessageOptions.DontRequireReceiver);
						}
						break;
					}
				}
			}
		}
	}
}
