// Stand-in for PUN classic's extension methods: GameObject.GetPhotonView() and IDictionary.Merge (the game merges
// a Dictionary<string, string>; PUN uses it for Hashtables).
using System.Collections;
using UnityEngine;

public static class PhotonExtensions
{
	public static PhotonView GetPhotonView(this GameObject go)
	{
		return go.GetComponent<PhotonView>();
	}

	/// <summary>Copies every entry of addHash into target, replacing the values of keys both have.</summary>
	public static void Merge(this IDictionary target, IDictionary addHash)
	{
		if (addHash == null || ReferenceEquals(target, addHash)) return;
		foreach (DictionaryEntry entry in addHash)
			target[entry.Key] = entry.Value;
	}
}
