/*
 * On each enable, replaces any NNTypewriterEffect with a fresh one running at charPerSeconds so
 * the text types again, and removes it on disable.
 */
using UnityEngine;

public class NNTypewriterRegen : MonoBehaviour {

	public int charPerSeconds = 20;

	void OnEnable () {
		Reset ();
	}
	
	void Reset () {
		DestroyTypeWriter();
		gameObject.AddComponent <NNTypewriterEffect>().charsPerSecond = charPerSeconds;
	}
	
	void OnDisable () {
		DestroyTypeWriter();
	}
	
	void DestroyTypeWriter () {
		NNTypewriterEffect h = gameObject.GetComponent <NNTypewriterEffect>();
		
		if (h) {
			Destroy (h);
		}
	}
	
	
}
