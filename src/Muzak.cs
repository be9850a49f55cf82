/*
 * Plays layered music that follows the level's threat. Each frame the threat count is mapped, with
 * hysteresis, to ambient, soft, normal or hard; that layer's fader rises while the others fall.
 * Faders run from 0 to the last key time of crossFade, are shaped by that curve and multiplied by
 * the GUI volume settings. Sources are paused at zero volume and resumed above it, so each layer
 * keeps its place. Level end swaps the layers for a game-over or win track, and credits mode for
 * the credits track. All timing uses real time.
 */
using UnityEngine;
using System.Collections;

public class Muzak : MonoBehaviour {
	
	/// <summary>
	/// Same lazy lookup as other singletons, though Awake replaces the cache with each new
	/// instance.
	/// </summary>
	public static Muzak instance {
		get {
			if(_instance == null) {
				_instance = FindObjectOfType(typeof(Muzak)) as Muzak;
			}
			return _instance;
		}
	}
	private static Muzak _instance;
	/// <summary>
	/// Last threat count read from the level, refreshed every Update.
	/// </summary>
	public float threat;

	[System.Serializable()]
	public class ZikCombo {
		public AudioClip soft;
		public AudioClip normal;
		public AudioClip hard;
	}

	public ZikCombo[] zikCombo;

	public AudioSource sourceSoft;
	public AudioSource sourceNormal;
	public AudioSource sourceHard;
	public AudioSource creditSource;
	public AudioSource sourceGameOver;
	public AudioSource sourceGameOverWin;
	public bool useAmbient = true;

	/// <summary>
	/// Indexed by ThreatLevel; initially only the ambient layer is set to rise.
	/// </summary>
	bool[] fadingOut = new bool[] {false, true, true, true};
	float[] fader = new float[4];

	/// <summary>
	/// Thresholds: soft from 0.1, normal above 3, hard above 20; leaving a tier requires dropping
	/// below 75% of its threshold.
	/// </summary>
	private float[] threatLevels = new float[] { 0.1f, 3, 20 };
	
	public AnimationCurve crossFade;
	
	float maxFade = 1;

	void Awake() {
		_instance = this;
	}

	void Start() {
		if(zikCombo.Length > 0) {
			// Picks one combo at random and assigns its clips to the three layer sources.
			int combo = Mathf.FloorToInt(zikCombo.Length * Random.value);
			ZikCombo c = zikCombo[combo];
			sourceSoft.clip = c.soft;
			sourceNormal.clip = c.normal;
			sourceHard.clip = c.hard;

			// All three layers start together, and two are paused straight away; Update pauses or
			// resumes each by volume.
			sourceSoft.Play();
			sourceNormal.Play();
			sourceHard.Play();
			
			sourceNormal.Pause();
			sourceHard.Pause();
		}

		if(sourceHard) {
			sourceHard.volume = 0;
			// Volume is computed from the GUI settings in Update, so the listener volume must not
			// scale it a second time.
			sourceHard.ignoreListenerVolume = true;
		}

		if (sourceNormal) {
			sourceNormal.volume = 0;
			sourceNormal.ignoreListenerVolume = true;
		}

		if (sourceSoft) {
			sourceSoft.volume = 0;
			sourceSoft.ignoreListenerVolume = true;
		}

		// Credits keep playing while AudioListener.pause is set.
		creditSource.ignoreListenerPause = true;
		creditSource.ignoreListenerVolume = true;
		creditSource.volume = 0;

		fader[0] = maxFade;

		// Fader values share the curve's time range, so a full fade ends at the last key; this
		// needs at least one key.
		maxFade = crossFade.keys[crossFade.length - 1].time;

		lastDelta = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Hysteresis example: at HARD, threat 18 stays HARD (18 ≥ 15) and 14 drops to NORMAL, but only
	/// one step per call; with useAmbient false the result is never AMBIENT.
	/// </summary>
	ThreatLevel GetThreatLevel(float threat) {
		if (threat > threatLevels[2])
			return ThreatLevel.HARD;
		else if (threatLevel == ThreatLevel.HARD) {
			if (threat < threatLevels[2] * 0.75f)
				return ThreatLevel.NORMAL;
			else
				return ThreatLevel.HARD;
		}

		if (threat > threatLevels[1])
			return ThreatLevel.NORMAL;
		else if (threatLevel == ThreatLevel.NORMAL) {
			if (threat < threatLevels[1] * 0.75f)
				return ThreatLevel.SOFT;
			else
				return ThreatLevel.NORMAL;
		}

		if (useAmbient) {
			if (threat >= threatLevels[0])
				return ThreatLevel.SOFT;
			else if (threatLevel == ThreatLevel.SOFT) {
				if (threat < threatLevels[0] * 0.75f)
					return ThreatLevel.AMBIENT;
				else
					return ThreatLevel.SOFT;
			} else
				return ThreatLevel.AMBIENT;
		} else
			return ThreatLevel.SOFT;
	}

	public void OnPause() {
		// Pausing the listener stops every source except credits; the flag also stops Update from
		// toggling playback and freezes the end-of-level faders.
		AudioListener.pause = true;
		paused = true;

		AmbientSoundManager.instance.OnPause();
	}

	public void OnUnPause() {
		AudioListener.pause = false;
		paused = false;
		AmbientSoundManager.instance.OnUnPause();
	}

	/// <summary>
	/// Values index fader and fadingOut, with 0 as the ambient layer.
	/// </summary>
	public enum ThreatLevel { AMBIENT = 0, SOFT = 1, NORMAL = 2, HARD = 3 };
	public float baseVolumeSoft = 0.7f;
	public float baseVolumeMedium = 0.8f;
	public float baseVolumeHard = 0.9f;
	public float baseVolumeGameOver = 0.8f;
	public float baseVolumeGameOverWin = 0.8f;
	private float baseMuzakVolume = 0.8f;
	public float muzakVolume = 1f;
	ThreatLevel threatLevel;

    /// <summary>
    /// Fader units per real second: at 0.5, a curve one unit long takes two seconds to cross.
    /// </summary>
    public float crossFadeSpeed = 0.5f;
	float lastDelta = 0;
	float fadeMultiplier = 1;
	void Update() {
		// After FadeOutSound, the curve is read at 1 - 2 * elapsed seconds, so the value at 0.25 s
		// is the curve at 0.5 and it reaches the curve at 0 after half a second.
		if (fadeOutSound)
			fadeMultiplier = crossFade.Evaluate(1 - (Time.realtimeSinceStartup - fadeOutStart)*2);
		
		threat = Level.instance.GetThreatCount();
		ThreatLevel newThreatLevel = GetThreatLevel(threat);

		// Missing sources push the level down a tier, so a scene without a hard source stays at
		// normal.
		if (newThreatLevel == ThreatLevel.HARD && !sourceHard)
			newThreatLevel = ThreatLevel.NORMAL;
		
		if (newThreatLevel == ThreatLevel.NORMAL && !sourceNormal)
			newThreatLevel = ThreatLevel.SOFT;
		
		if (newThreatLevel == ThreatLevel.SOFT && !sourceSoft)
			newThreatLevel = ThreatLevel.AMBIENT;


		// On a change the old layer starts falling and the new one rising; partly faded layers
		// continue from their current values.
		if(newThreatLevel != threatLevel) {
			fadingOut[(int)threatLevel] = true;
			fadingOut[(int)newThreatLevel] = false;
			threatLevel = newThreatLevel;
		}

		float delta = (Time.realtimeSinceStartup - lastDelta) * crossFadeSpeed;
		lastDelta = Time.realtimeSinceStartup;

		// At level end, unless paused, every layer and the credits fall while the loss or win
		// track rises.
		if (Level.instance && Level.instance.Ended()) {
			if (!paused) {
				for (int i = 0; i < fader.Length; i++) {
					fader[i] = Mathf.Clamp(fader[i] - delta, 0, maxFade);
				}

				creditsFader = Mathf.Clamp(creditsFader - delta, 0, maxFade);

				if (Level.instance.failed) {
					gameOverFader = Mathf.Clamp(gameOverFader + delta, 0, maxFade);
					gameOverWinFader = Mathf.Clamp(gameOverWinFader - delta, 0, maxFade);
				} else {
					gameOverWinFader = Mathf.Clamp(gameOverWinFader + delta, 0, maxFade);
					gameOverFader = Mathf.Clamp(gameOverFader - delta, 0, maxFade);
				}

			}
		} else {
			// Credits mode fades out every layer and end track while raising credits.
			if (creditMusic) {
				for (int i = 0; i < fader.Length; i++) {
					fader[i] = Mathf.Clamp(fader[i] - delta, 0, maxFade);
				}

				creditsFader = Mathf.Clamp(creditsFader + delta, 0, maxFade);
				gameOverFader = Mathf.Clamp(gameOverFader - delta, 0, maxFade);
				gameOverWinFader = Mathf.Clamp(gameOverWinFader - delta, 0, maxFade);
			} else {
				for (int i = 0; i < fader.Length; i++) {
					if (fadingOut[i]) {
						fader[i] = Mathf.Clamp(fader[i] - delta, 0, maxFade);
					} else {
						fader[i] = Mathf.Clamp(fader[i] + delta, 0, maxFade);
					}
				}
				
				creditsFader = Mathf.Clamp(creditsFader - delta, 0, maxFade);
				
				gameOverFader = Mathf.Clamp(gameOverFader - delta, 0, maxFade);
				gameOverWinFader = Mathf.Clamp(gameOverWinFader - delta, 0, maxFade);
			}
		}

		// Shared volume product applied to every music source, including dialogue ducking and the
		// global fade.
		float total = fadeMultiplier * baseMuzakVolume * muzakVolume * GameGUIManager.instance.musicVolume * GameGUIManager.instance.masterVolume * GameGUIManager.instance.duckingFromDialogue;

		if(sourceSoft) {
			// The curve maps the linear fader to a volume.
			sourceSoft.volume = crossFade.Evaluate(fader[1]) * total * baseVolumeSoft;

			if (!paused) {
				// Pausing at zero keeps the playback position, so a layer resumes where it
				// stopped.
				if(sourceSoft.volume <= 0 && sourceSoft.isPlaying)
					sourceSoft.Pause();
				else if(sourceSoft.volume > 0 && !sourceSoft.isPlaying)
					sourceSoft.Play();
			}
		}

		if(sourceNormal) {
			sourceNormal.volume = crossFade.Evaluate(fader[2]) * total * baseVolumeMedium;

			if (!paused) {
				if(sourceNormal.volume <= 0 && sourceNormal.isPlaying)
					sourceNormal.Pause();
				else if(sourceNormal.volume > 0 && !sourceNormal.isPlaying)
					sourceNormal.Play();
			}
		}

		if(sourceHard) {
			sourceHard.volume = crossFade.Evaluate(fader[3]) * total * baseVolumeHard;

			if (!paused) {
				if(sourceHard.volume <= 0 && sourceHard.isPlaying)
					sourceHard.Pause();
				else if(sourceHard.volume > 0 && !sourceHard.isPlaying)
					sourceHard.Play();
			}
		}

		// The ambient layer receives only the curve value of fader[0] times fadeMultiplier,
		// without the volume product.
		if(AmbientSoundManager.instance)
			AmbientSoundManager.instance.SetFadeVolume(crossFade.Evaluate(fader[0] * fadeMultiplier));
        
		if (sourceGameOver) {
			sourceGameOver.volume = crossFade.Evaluate(gameOverFader) * total * baseVolumeGameOver;

			if (!paused) {
				if(sourceGameOver.volume <= 0 && sourceGameOver.isPlaying)
					sourceGameOver.Pause();
				else if(sourceGameOver.volume > 0 && !sourceGameOver.isPlaying)
					sourceGameOver.Play();
			}
		}

		if (sourceGameOverWin) {
			sourceGameOverWin.volume = crossFade.Evaluate(gameOverWinFader) * total * baseVolumeGameOverWin;

			if (!paused) {
				if(sourceGameOverWin.volume <= 0 && sourceGameOverWin.isPlaying)
					sourceGameOverWin.Pause();
				else if(sourceGameOverWin.volume > 0 && !sourceGameOverWin.isPlaying)
					sourceGameOverWin.Play();
			}
		}
		
		
		if (creditSource) {
			// Toggled even while paused, matching its ignoreListenerPause setting.
			creditSource.volume = crossFade.Evaluate(creditsFader) * total;

			if(creditSource.volume <= 0 && creditSource.isPlaying)
				creditSource.Pause();
			else if(creditSource.volume > 0 && !creditSource.isPlaying)
				creditSource.Play();
		}
	}

	/// <summary>
	/// Zeroes Doppler on the music sources and the shuttle voice, then restores it after 0.5 s of
	/// scaled time; the restore is scheduled only while the object is active.
	/// </summary>
	public void DisableDoppler() {
		if(sourceSoft) {
			sourceSoft.dopplerLevel = 0;
		}
		
		if(sourceNormal) {
			sourceNormal.dopplerLevel = 0;
		}
		
		if(sourceHard) {
			sourceHard.dopplerLevel = 0;
		}

		if(sourceGameOver) {
			sourceGameOver.dopplerLevel = 0;
		}

		if(Shuttle.instance && Shuttle.instance.stats)
			Shuttle.instance.stats.voiceAudio.dopplerLevel = 0;


		if(gameObject && gameObject.activeInHierarchy)
			StartCoroutine(FixDoppler());
	}

	/// <summary>
	/// Sets Doppler back to 1 on the same sources, regardless of their earlier level.
	/// </summary>
	IEnumerator FixDoppler() {
		yield return new WaitForSeconds(0.5f);
		if(sourceSoft) {
			sourceSoft.dopplerLevel = 1;
		}
		
		if(sourceNormal) {
			sourceNormal.dopplerLevel = 1;
		}
		
		if(sourceHard) {
			sourceHard.dopplerLevel = 1;
		}
		
		if(sourceGameOver) {
			sourceGameOver.dopplerLevel = 1;
		}
		
		if(Shuttle.instance && Shuttle.instance.stats)
			Shuttle.instance.stats.voiceAudio.dopplerLevel = 1;

	}

	/// <summary>
	/// End-track and credits faders share the 0 to maxFade range of the layer faders.
	/// </summary>
	bool creditMusic;
	float creditsFader;
	float gameOverFader;
	float gameOverWinFader;

	public void PlayCreditsMusic() {
		// Update switches to credit fades from the next frame onwards.
		creditMusic = true;
	}

	public void StopCreditsMusic() {
		creditMusic = false;
	}

	bool paused;
	/// <summary>
	/// Starts the global fade that Update applies through fadeMultiplier.
	/// </summary>
	public void FadeOutSound() {
		fadeOutSound = true;
		fadeOutStart = Time.realtimeSinceStartup;
	}
	float fadeOutStart;
	bool fadeOutSound;
}
