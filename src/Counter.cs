using UnityEngine;

/// <summary>
/// Counts the live items of a kind in the scene, for missions that end when none are left.
/// Items of one kind share a baseName (instances of one prefab keep the prefab's).
/// </summary>
public class Counter : MonoBehaviour {

	static Counter _instance;

	public static Counter instance {
		get {
			if (!_instance) {
				_instance = FindObjectOfType(typeof(Counter)) as Counter;
				if (!_instance) _instance = new GameObject("Counter").AddComponent<Counter>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// How many active items in the scene are of the same kind as item. A killed item is not
	/// counted: it is dead, or recycled and inactive.
	/// </summary>
	public int HowMany(Item item) {
		if (item == null) return 0;
		int count = 0;
		Object[] all = FindObjectsOfType(typeof(Item));
		for (int i = 0; i < all.Length; i++) {
			Item it = all[i] as Item;
			if (!it || !it.gameObject.activeInHierarchy) continue;
			if (!SameKind(it, item)) continue;
			Stats stats = it as Stats;
			if (stats && stats.dead) continue;
			count++;
		}
		return count;
	}

	static bool SameKind(Item a, Item b) {
		if (!string.IsNullOrEmpty(b.baseName)) return a.baseName == b.baseName;
		return a.GetType() == b.GetType();
	}
}
