/*
 * On state entry, pauses the owning state machine, fades the screen from transparent to the chosen
 * colour over fadeTime seconds, then unpauses. Clear fades back out.
 */
using UnityEngine;
using System.Collections;

public class FadeToColourEvent : StateMachineEvent {

	public float fadeTime = 0.5f;
	float fadeStart;
	public Color colour;
	
	public IEnumerator OnStateEnter() {
		manager.paused = true;
		
		Color start = new Color(colour.r, colour.g, colour.b, 0);
		NNFadeToColor.instance.SetupFade(start, colour, fadeTime);
		NNFadeToColor.instance.FadeIn();
		
		fadeStart = Time.realtimeSinceStartup;
		// The wait uses real time, so it does not depend on Time.timeScale.
		while (Time.realtimeSinceStartup - fadeStart < fadeTime) {
			yield return null;
		}
		manager.paused = false;
	}
	
	public void Clear() {
		NNFadeToColor.instance.FadeOut();
	}
}
