/*
 * Creates the UI container prefab on Awake unless an NNManager instance exists.
 */
using UnityEngine;

public class NGUILoader : MonoBehaviour {
	
	public GameObject UIContainerPrefab;

	void Awake() {
		if(!NNManager.instance) {
			Instantiate(UIContainerPrefab);
		}
	}
}
