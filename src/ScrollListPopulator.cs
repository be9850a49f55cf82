using UnityEngine;

/// <summary>
/// Holds no state and does nothing at runtime.
/// </summary>
public class ScrollListPopulator : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
