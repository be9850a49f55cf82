using UnityEngine;

public class NNTweenReset : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Rewinds the tween to its starting state when the object first starts.
		GetComponent<UITweener>().Reset();
	}
}
