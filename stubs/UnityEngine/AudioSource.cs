// Stand-in for UnityEngine.AudioSource (Unity 4): nothing is heard, but it keeps its settings and play state on
// the game clock (Time.time): after Play it is playing until Stop, or until its clip's length (divided by pitch)
// has passed for a clip that does not loop; Pause keeps the position for the next Play.
namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public int priority = 128;
		public float dopplerLevel = 1f;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public float pan;
		public float panLevel = 1f;
		public float spread;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		public bool bypassEffects;
		public bool ignoreListenerPause;
		public bool ignoreListenerVolume;

		bool playing;
		bool paused;
		float startTime;	// the Time.time at which the clip position was 0
		float pausedPosition;
		float oneShotEnd = float.NegativeInfinity;

		float Rate { get { return pitch == 0f ? 0f : System.Math.Abs(pitch); } }

		// Seconds the clip has played at the current pitch (or the position kept by Pause).
		float Position
		{
			get
			{
				if (paused) return pausedPosition;
				return System.Math.Max(0f, Time.time - startTime) * Rate;
			}
		}

		void Settle()
		{
			if (!playing || paused || loop) return;
			float length = clip != null ? clip.length : 0f;
			if (Time.time >= startTime && Position >= length) playing = false;
		}

		public bool isPlaying
		{
			get
			{
				Settle();
				return (playing && !paused) || Time.time < oneShotEnd;
			}
		}

		internal float time
		{
			get
			{
				Settle();
				if (!playing && !paused) return 0f;
				float p = Position;
				float length = clip != null ? clip.length : 0f;
				return loop && length > 0f ? p % length : System.Math.Min(p, length);
			}
			set
			{
				if (paused) pausedPosition = value;
				else startTime = Time.time - (Rate > 0f ? value / Rate : 0f);
			}
		}

		public int timeSamples
		{
			get { return (int)(time * (clip != null ? clip.frequency : 44100)); }
			set { time = value / (float)(clip != null ? clip.frequency : 44100); }
		}

		public void Play()
		{
			if (paused)
			{
				startTime = Time.time - (Rate > 0f ? pausedPosition / Rate : 0f);
				paused = false;
			}
			else
			{
				startTime = Time.time;
			}
			playing = clip != null;
		}

		// Starts at the given time of the audio clock (AudioSettings.dspTime).
		public void PlayScheduled(double time)
		{
			paused = false;
			startTime = (float)time;
			playing = clip != null;
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (clip == null) return;
			float end = Time.time + (Rate > 0f ? clip.length / Rate : 0f);
			if (end > oneShotEnd) oneShotEnd = end;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			oneShotEnd = float.NegativeInfinity;
		}

		public void Pause()
		{
			Settle();
			if (!playing || paused) return;
			pausedPosition = Position;
			paused = true;
		}

		// For the engine loop: the source became enabled on an active object (added, instantiated, built with a
		// scene, activated or enabled); it starts its clip when it plays on awake.
		internal void EngineEnable()
		{
			if (playOnAwake && clip != null) Play();
		}

		// For the engine loop: the source was disabled or its object deactivated; the sound stops.
		internal void EngineDisable() { Stop(); }

		// Makes a "One shot audio" object at the position that plays the clip and is destroyed when it ends.
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			if (clip == null) return;
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.Play();
			Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
		}
	}
}
