/*
 * On state entry, pauses the machine and lerps Time.timeScale to endScale over changeTime real
 * seconds, then sets endScale exactly and unpauses.
 */
using UnityEngine;
using System.Collections;

public class TimeScaleChangeEvent : StateMachineEvent {

	public float endScale;
	public float changeTime = 0.5f;
	float startScale = 1;
	float pauseStart;
	
	public IEnumerator OnStateEnter() {
		manager.paused = true;
		startScale = Time.timeScale;
		pauseStart = Time.realtimeSinceStartup;
		if (changeTime > 0) {
			// The loop stops early once the scale is near endScale; real time keeps the ramp
			// length independent of the scale.
			while (!Mathf.Approximately(Time.timeScale, endScale) && Time.realtimeSinceStartup - pauseStart < changeTime) {
				Debug.Log ("Changing time: " + Time.timeScale  + " end: " + endScale);
				Time.timeScale = Mathf.Lerp(startScale, endScale, (Time.realtimeSinceStartup - pauseStart) / changeTime);
				yield return null;
			}
			Time.timeScale = endScale;
		} else {
			Time.timeScale = endScale;
		}
		manager.paused = false;
	}
}
