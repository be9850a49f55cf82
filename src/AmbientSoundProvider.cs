/*
 * Hands this object's audio source to the ambient manager at Start.
 */
using UnityEngine;

public class AmbientSoundProvider : MonoBehaviour {
	
	void Start () {
		AmbientSoundManager.instance.SetSoundSource(audio);
	}
}
