/*
 * Destroys its game object at start unless SteamManager reports the chosen DLC as available.
 */
using UnityEngine;

public class DLCOnly : MonoBehaviour
{
    public SteamManager.DLCid DLCid;

	// Use this for initialization
	void Start () 
    {
        if(!SteamManager.DLC(DLCid))
        {
            Destroy(gameObject);
        }
	}
}
