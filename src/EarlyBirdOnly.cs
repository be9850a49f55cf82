/*
 * Removes its game object on start unless bought before purchasedBefore.
 */
using UnityEngine;

public class EarlyBirdOnly : MonoBehaviour {
	public SteamManager.ReleaseDate purchasedBefore;

	void Start () {
		if (!SteamManager.IsPurchasedBefore(purchasedBefore)) {
			Destroy(gameObject);	
		}
	}
}
