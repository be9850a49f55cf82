/*
 * Marks the golem object and caches its Stats on Awake, and is found through a lazily searched
 * static instance.
 */
using UnityEngine;

public class Golem : MonoBehaviour {
	public static Golem _instance;
	public static Golem instance {
		get {
			if (!_instance) {
				_instance = FindObjectOfType(typeof(Golem)) as Golem;
			}
			return _instance;
		}
	}
	
	[System.NonSerialized]
	public Stats stats;
	
	void Awake () {
		stats = GetComponent<Stats>();
		useGUILayout = false;
	}
}
