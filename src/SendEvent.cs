/*
 * Each time it is enabled, it checks every frame until the intro or game phase matches its flags,
 * then sends eventName once through GameEventManager.
 */
using UnityEngine;
using System.Collections;

public class SendEvent : MonoBehaviour {

	public string eventName;
	public bool duringIntro;
	public bool duringGame;

	void OnEnable() {
		StopAllCoroutines();
		StartCoroutine(SendingDaMessage());
	}

	IEnumerator SendingDaMessage() {
		// The loop ends when the object is deactivated or when the event has been sent.
		while (gameObject.activeSelf) {
			if ((duringIntro && LevelManager.instance.introStarted && !Level.instance.Started()) ||
				(duringGame && Level.instance.InProgress())) {

				GameEventManager.instance.OnEvent(eventName);
				break;
			}

			yield return null;
		}
	}
}
