/*
 * Ramps NetworkManager.timeScale from 1 to 0 over half a second after Slow, timed with
 * realtimeSinceStartup, which game time scaling doesn't affect; 0.25 s gives 0.5. FullSpeed
 * restores 1, including on destroy.
 */
using UnityEngine;

public class TimeManager : MonoBehaviour {

	public static TimeManager instance;

	bool slowTime = false;
	float slowTimeStart = 0;
	float slowTimeLerpDuration = 0.5f;

	public void Awake () {

		instance = this;
	
	}

	public void FullSpeed () {
		slowTime = false;
		NetworkManager.timeScale = 1f;
	}

	public void Slow()
	{
		slowTime = true;
		slowTimeStart = Time.realtimeSinceStartup;
	}

	public void OnDestroy () {
		if(slowTime)
			FullSpeed();
	}
	
	// Update is called once per frame
	public void Update () {
		
		if(slowTime)
		{
			NetworkManager.timeScale = Mathf.Clamp01(1f - ((Time.realtimeSinceStartup-slowTimeStart)/slowTimeLerpDuration));
		}

	}
}
