/*
 * Central audio helper found through a lazily cached singleton. It plays one-shot clips from
 * temporary objects placed in the world, and gives any transform a child voice AudioSource whose
 * settings are copied from the voiceAudioSettings template.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour 
{		 
    private static SoundManager _instance;
   public AudioSource voiceAudioSettings;
   
   public AudioClip noduleHealedSound;
   public AudioClip grabSeed;
   public AudioClip dropSeed;
   public AudioClip sellFruitSound;
   public AudioClip pickupFruitSound;
   public AudioClip plantSeedSound;
   public GameObject waveWarningSound;
	
   public float pitchWiggle = 0.05f; 
   public float dialogueDucking = 0.75f;
   
   public static SoundManager instance
    {
        get
        {
            // The scene is searched only while the cache is empty. A destroyed instance also
            // compares equal to null in Unity, so it triggers a new search. If no SoundManager
            // exists, null is returned.
            if (_instance == null)
			{
				_instance = GameObject.FindObjectOfType(typeof(SoundManager)) as SoundManager ;
			}

			return _instance;
        }
    }
   
    public AudioSource PlayClipAtPoint(AudioClip clip, Vector3 pos, int priotity)
   {
       GameObject tempGO = new GameObject("TempAudio"); // create the temp object
       tempGO.transform.position = pos; // set its position
       AudioSource aSource = tempGO.AddComponent<AudioSource>(); // add an audio source
       aSource.clip = clip; // define the clip
       aSource.priority = priotity;
       aSource.Play(); // start the sound
       // Because the object is destroyed after clip.length seconds, the returned AudioSource is
       // only usable while the clip plays.
       Destroy(tempGO, clip.length); // destroy object after clip duration
       return aSource; // return the AudioSource reference
   }
   
   public AudioSource UpdateVoiceAudio(Transform t)
   {
  	 // An existing child named VoiceAudio is reused, so repeated calls on the same transform do
  	 // not stack duplicate voice objects.
  	 Transform current_transform = t.FindChild("VoiceAudio");
  	 AudioSource voiceAudioPlayer;
  	 if (!current_transform)
  	 {
  	 	// With zero local position and identity rotation, the new source moves with t.
  	 	voiceAudioPlayer = (new GameObject {name = "VoiceAudio",transform = {parent = t, localPosition = Vector3.zero, localRotation = Quaternion.identity}}).AddComponent<AudioSource> ();
  	 }
  	 else
  	 {
  	 	voiceAudioPlayer = current_transform.GetComponent<AudioSource> ();
  	 	if (!voiceAudioPlayer)
  	 	{
  	 		voiceAudioPlayer = current_transform.gameObject.AddComponent<AudioSource>(); 
  	 	}
  	 }
  	 
  	 // These settings are copied again on every call, so changes to the template take effect the
  	 // next time this runs.
  	 voiceAudioPlayer.volume = voiceAudioSettings.volume;
  	 voiceAudioPlayer.panLevel = voiceAudioSettings.panLevel;
  	 voiceAudioPlayer.ignoreListenerVolume = voiceAudioSettings.ignoreListenerVolume;
  	 voiceAudioPlayer.bypassEffects = voiceAudioSettings.bypassEffects;
  	 voiceAudioPlayer.dopplerLevel = voiceAudioSettings.dopplerLevel;
  	 voiceAudioPlayer.spread = voiceAudioSettings.spread;
  	 voiceAudioPlayer.priority = voiceAudioSettings.priority;
  	 voiceAudioPlayer.minDistance = voiceAudioSettings.minDistance;
  	 voiceAudioPlayer.maxDistance = voiceAudioSettings.maxDistance;
  	 voiceAudioPlayer.pan = voiceAudioSettings.pan;
  	 voiceAudioPlayer.rolloffMode = voiceAudioSettings.rolloffMode;
  	 return voiceAudioPlayer;
   }
}
