using UnityEngine;

/// <summary>
/// Un effet sonore devrait ĂŞtre lu quand on actionne l'objet
/// </summary>
public class PlayOnEnable : MonoBehaviour
{
    public AudioClip sound;

    void OnEnable()
    {
        // Plays every time the object is enabled, from a temporary source here.
        AudioSource.PlayClipAtPoint(sound, transform.position);
    }
}
