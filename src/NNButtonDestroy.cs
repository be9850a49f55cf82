/*
 * Destroys the configured object when this one is clicked.
 */
using UnityEngine;

public class NNButtonDestroy : MonoBehaviour {

    public GameObject toDestroy;
    private void OnClick()
    {
        Destroy(toDestroy);
    }
}
