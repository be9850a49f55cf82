/*
 * Plays named groups of audio clips on one AudioSource, picking a random clip from the group,
 * holding off repeats and letting more important sounds block less important ones. The string
 * overloads look up a ControlledClip in a name-keyed dictionary filled by Initialise and pass it
 * to the full Play overload, where the playback rules live. That overload writes pitch, priority,
 * loop and volume onto the shared source, so each call replaces whatever the source last held. It
 * also remembers the group and its priority for later Stop and priority checks. A static counter
 * is bumped by plays and Initialise calls and reset every five seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;


[ExecuteInEditMode]
public class SoundController : MonoBehaviour {

	public AudioSource source;
	public string idleSound;
	public bool playFirstClipOnEnable;

	/// <summary>
	/// Group most recently started here; Stop(name) only acts when its name matches.
	/// </summary>
	ControlledClip lastClip;

	[System.Serializable]
	public class ControlledClip{

		/// <summary>
		/// Runtime timing state written by Play after a clip starts; the repeat rule waits until
		/// the last clip should have ended.
		/// </summary>
		internal float lastPlay;
		internal float lastClipLength;
		public string name = string.Empty;
		public bool onlyRepeatAfterFinished = true;
		[Comment("Sets this priority on the audiosource before playing")]
		public int audioPriority = 128;
		/// <summary>
		/// Set through SetPriority; halves audioPriority when playing, e.g. 128 becomes 64, which
		/// Unity treats as more important since lower numbers win.
		/// </summary>
		internal bool extraPriority;
		
		[Comment("Multiply the original volume of the audiosource by this before playing")]
		public float volumeMultiplier = 1f;
		public AudioClip[] sounds;
		/// <summary>
		/// Multiplies playRate to give the pitch; 0 is treated as 1.
		/// </summary>
		public float pitchModifier = 1f;
		public bool randomizePitch = true;

	}

	public ControlledClip[] clips;

	/// <summary>
	/// Name to group; when names repeat, the later entry in clips wins.
	/// </summary>
	IDictionary<string, ControlledClip> lookup = new Dictionary<string, ControlledClip>();
	bool initialised = false;
	/// <summary>
	/// -1 marks unset, so the source's volume is captured once and Play's later volume writes don't
	/// compound.
	/// </summary>
	float baseVolume = -1;

	public static int count = 0;

	/// <summary>
	/// In play mode makes sure the lookup is built; in the editor, where ExecuteInEditMode also
	/// runs Start, it only logs null groups or null clips so they show up before play.
	/// </summary>
	public void Start(){
		
		if (Application.isPlaying) {
			if(!initialised){
				Initialise();
			}
		}else{
			for(int i =0; i < clips.Length; i++){
				ControlledClip clip = clips[i];
				if(clip == null){
					Debug.Log(name + " SoundController has null controlledClip index "+i);
				}else{
					for(int j = 0; j < clip.sounds.Length; j++){
						if(clip.sounds[j] == null){
							Debug.Log(name + " SoundController has null sound in "+clip.name+" index: "+j);
						}
					}
				}
			}
		}
	}

	void LateUpdate(){

		// Keeps the idle sound going: whenever nothing is playing it restarts at rate 1 with
		// looping on.
		if (Application.isPlaying && !string.IsNullOrEmpty (idleSound)) {
			if(!audio.isPlaying){
				Play (idleSound, 1, true);
			}
		}
	}

	/// <summary>
	/// Falls back to this object's AudioSource when none is assigned, captures the base volume once
	/// and fills the lookup; repeating it overwrites entries by name rather than adding more.
	/// </summary>
	public void Initialise(){
		count ++;
		if (source == null) {
			source = GetComponent <AudioSource>();
		}
		if (baseVolume < 0) {
			baseVolume = source.volume;
		}
		foreach (ControlledClip clip in clips) {
			lookup[clip.name] = clip;
		}
	}

	public void OnDestroy(){
		if(initialised){
			count --;
		}
	}

	private static float[] randoms;
	private static int rval;

	/// <summary>
	/// Cheap random in [0,1]: 100 Random.value samples are taken on first use and then read in
	/// turn; table and cursor are static, so all controllers share one sequence that repeats every
	/// 100 calls.
	/// </summary>
	private float QuickRandom(){
		if (randoms == null) {
			randoms = new float[100];
			for(int i =0; i < randoms.Length; i ++){
				randoms[i] = Random.value;
			}
		}

		rval = (rval + 1) % randoms.Length;
		return randoms[rval];
	}

    /// <summary>
    /// Unknown names are ignored.
    /// </summary>
    public void SetPriority(string nom, bool priority){
        if (!initialised) {
            Initialise();
        }

        if (lookup.ContainsKey(nom)) {
            lookup[nom].extraPriority = priority;
        }
    }

	public void DisambiguedPlay(string nom){
		Play(nom);
	}

	/// <summary>
	/// Returns the started clip's length, the stored length when held off by the repeat rule, or 0
	/// for an unknown name or a priority block.
	/// </summary>
	public float Play(string nom){

		if (!initialised) {
			Initialise();
		}

		if (lookup.ContainsKey (nom)) {
			ControlledClip c = lookup[nom];
			return Play(c, 1);
		}
		return 0;
	}

	public float PlayVolume(string nom, float volume){
		if (!initialised) {
			Initialise();
		}
		
		if (lookup.ContainsKey (nom)) {
			ControlledClip c = lookup[nom];
			return Play(c, 1, false, volume);
		}
		return 0;
	}

	/// <summary>
	/// Expects Initialise to have run already; with an empty lookup it returns 0.
	/// </summary>
	public float Play(string nom, float playRate){
		if (lookup.ContainsKey (nom)) {
			ControlledClip c = lookup[nom];
			return Play(c, playRate);
		}
		return 0;
	}
    public float Play(string nom, float playRate, bool looping)
    {
        if (lookup.ContainsKey(nom))
        {
            ControlledClip c = lookup[nom];
            return Play(c, playRate, looping, 1);
        }
        return 0;
    }
	/// <summary>
	/// Only stops when the name matches the group last started, so stopping one group doesn't cut
	/// another's sound.
	/// </summary>
	public void Stop(string name){
		if (lastClip != null && lastClip.name == name) {
			Stop();
		}
	}

	public void Stop(){
		if (!initialised) {
			Initialise();
		}
		source.Stop();
		source.clip = null;
	}
	/// <summary>
	/// Stopping first makes source.isPlaying false, so the priority check in Play can't reject the
	/// new sound.
	/// </summary>
	public float StopAndPlay(string nom){
		if (!initialised) {
			Initialise();
		}
		
		if (lookup.ContainsKey (nom)) {
			source.Stop();
			source.clip = null;
			return Play(lookup[nom], 1);
		}
		return 0;
	}

	/// <summary>
	/// Needs at least one entry in clips.
	/// </summary>
	public void OnEnable(){
		if (playFirstClipOnEnable) {
			Play(clips[0].name);
		}
	}

	public void Loop(string nom){
		Play(nom, 1, true);
	}

	float lastReset;
	int lastPriority;
	
	/// <summary>
	/// Seconds of NetworkManager.time between resets of the static count.
	/// </summary>
	float resetTime = 5f;

	public float Play(ControlledClip c, float playRate){
		return Play (c,playRate, false);
	}

	public float Play(ControlledClip c, float playRate, bool looping, float volume = 1){

		// Each instance resets the shared count once more than resetTime has passed since its own
		// last reset.
		if (NetworkManager.time - lastReset > resetTime) {
			SoundController.count = 0;
			lastReset = NetworkManager.time;
		}

		// Zero or negative rates play nothing; rates above 1 are clamped, so playRate can slow
		// sounds but never speed them up.
		if (playRate <= 0)
			return 0;
		if (playRate > 1)
			playRate = 1;
		int traitPriority = Mathf.Min (c.audioPriority / (c.extraPriority ? 2 : 1));
		// If the sound still playing had a lower priority number than this one, the request is
		// dropped and 0 returned.
		if (source.isPlaying) {
			if(lastPriority < traitPriority){
				return 0;
			}
		}
		// Repeat rule: e.g. a 2 s clip last started at t=10 with playRate 0.5 can't restart before
		// t=14; groups with onlyRepeatAfterFinished off skip the wait.
		if (!c.onlyRepeatAfterFinished || NetworkManager.time > c.lastPlay + c.lastClipLength / playRate) {
			if(!source.enabled){
				source.enabled = true;
			}
			count ++;
			if (c.sounds.Length > 0) {
				// Picks one clip of the group, e.g. 0.7 with 3 clips gives index 2.
				int index = Mathf.FloorToInt(QuickRandom() * c.sounds.Length);

				AudioClip clip = c.sounds [index];

				if (clip != null) {
					lastClip = c;
					float multiplier = c.pitchModifier;
					if(multiplier == 0)
						multiplier = 1;
					// Pitch is playRate times pitchModifier, optionally jittered by up to
					// SoundManager's pitchWiggle either way; rate 1, modifier 1.2 and wiggle 0.1
					// give 1.08 to 1.32.
					source.pitch = (playRate * multiplier) * (c.randomizePitch ? Random.Range(1 - SoundManager.instance.pitchWiggle, 1 + SoundManager.instance.pitchWiggle) : 1);
					source.priority = traitPriority;
					source.clip = clip;
					source.loop = looping;
					multiplier = c.volumeMultiplier;
					if(multiplier == 0)
						multiplier = 1;
					// Rebuilt from baseVolume each time, e.g. base 0.8, volume 0.5, multiplier 1.5
					// give 0.6.
					source.volume = baseVolume * volume * multiplier;
					source.Play();
					if(c == null || clip == null)
						Debug.LogError(name);
					// Stored after starting so the repeat rule and later return values use this
					// clip's length.
					c.lastClipLength = clip.length;
					c.lastPlay = NetworkManager.time;
					
					lastPriority = traitPriority;
					return c.lastClipLength;
				}else{
					Debug.LogError(name + " tried to play a null sound: "+c.name+" index "+index);	
				}
			}
		}
		
		// Reached when held off by the repeat rule or when no clip could be played; returns the
		// length stored by the last successful play, 0 if none yet.
		return c.lastClipLength;
	}

	/// <summary>
	/// Halts playback when the object is recycled.
	/// </summary>
	public void OnRecycling(){
		source.Stop ();
	}

}
