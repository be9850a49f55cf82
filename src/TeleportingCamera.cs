/*
 * Covers the screen with a blackout texture whose opacity follows alphaCurve evaluated at a
 * running fade time, and survives scene loads. Start waits a frame, asks LevelSpecifics to disable
 * its cameras, sets fade running forward and copies the player's pose. Update advances fade, OnGUI
 * draws it, and LevelLoaded removes the object.
 */
using UnityEngine;
using System.Collections;

public class TeleportingCamera : MonoBehaviour
{
	static TeleportingCamera _instance;
	public static TeleportingCamera instance {
		get
		{
			if(!_instance)
			{
				_instance = FindObjectOfType(typeof(TeleportingCamera)) as TeleportingCamera;
			}
			return _instance;
		}
	}
	
	float fade;
	int fadeDirection;
	public Vector3 spin;

	bool fading = true;
	
	public Texture2D blackout;
	public AnimationCurve alphaCurve;

	IEnumerator Start()
	{
		DontDestroyOnLoad(this);
		// for some reason need to frame delay here before the levelspecifics can do any fading
		yield return null;
		LevelSpecifics.instance.SendMessage("DisableAllCameras");
		fadeDirection = 1;

		transform.position = Player.me.transform.position;
		transform.rotation = Player.me.transform.rotation;
	}

	/// <summary>
	/// Time of alphaCurve's last key, the fade value at which the curve ends.
	/// </summary>
	public float timeToBlack { get { return alphaCurve.keys[alphaCurve.keys.Length-1].time; } }
	
	void Update()
	{
		if(fading)
		{
			fade += Time.deltaTime * fadeDirection;
			if(fade < 0 && fadeDirection < 0)
			{
				Destroy(gameObject);
			}
		}
	}
	
	public void LevelLoaded()
	{
		Destroy(gameObject);
	}
	
	public void OnGUI()
	{
		GUI.color = new Color(1,1,1,alphaCurve.Evaluate(fade));
		GUI.DrawTexture(new Rect(0,0,Screen.width, Screen.height), blackout);
	}
}
