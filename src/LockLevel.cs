using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Adding this component blacks out the hierarchy; destroying it restores the materials and plays
/// the unlock animation.
/// </summary>
public class LockLevel : MonoBehaviour
{
	[Comment("LockLevel usage: from control script, add this script to lock the hierarchy, destroy to unlock")]
	
    public Material blackOut;

    public GameObject padlockPrefab;
    private GameObject padlockInstance;

    Renderer[] renderers;
    private Queue<Material> materials = new Queue<Material> ();

	// Use this for initialization
	void OnEnable ()
	{
        renderers = GetComponentsInChildren<Renderer> ();
        // Original materials are queued in renderer and slot order, and OnDisable dequeues them in
        // the same order.
        for (int r = 0; r < renderers.Length; r++) {
            for (int m = 0; m < renderers[r].materials.Length; m++) {
                materials.Enqueue (renderers[r].materials[m]);
                // Sets each slot to blackOut so every slot of the renderer is blacked out.
                Material[] blackMats = renderers[r].materials;
                blackMats[m] = blackOut;
                renderers[r].materials = blackMats;
            }
        }

        padlockInstance = Instantiate(padlockPrefab) as GameObject;
        padlockInstance.transform.parent = transform;
        // The padlock position is set in local space, so it goes onto this object.
        padlockInstance.transform.localPosition = Vector3.zero;
	}

    void OnDisable()
    {
        for (int r = 0; r < renderers.Length; r++) {
            for (int m = 0; m < renderers[r].materials.Length; m++) {
                Material[] restoredMats = renderers[r].materials;
                restoredMats[m] = materials.Dequeue();
                renderers[r].materials = restoredMats;
            }
        }

        padlockInstance.GetComponent<Animator>().SetTrigger("unlock");
    }
}
