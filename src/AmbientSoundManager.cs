/*
 * Drives one ambient audio source from a fade level set elsewhere. Awake and SetSoundSource store
 * the source's authored volume as baseVolume and mute it. Update, unless paused, eases toward the
 * fade level and scales the result by baseVolume and the GUI music and master volumes.
 */
using UnityEngine;

public class AmbientSoundManager : MonoBehaviour
{
    public static AmbientSoundManager instance;

    AudioSource source;
    bool paused = false;
	void Awake()
	{
		instance = this;
		if(!source)
		{
			source = audio;
		}
		baseVolume = source.volume;
		source.volume = 0;
	}

	public void SetSoundSource(AudioSource source)
	{
		baseVolume = source.volume;
		source.volume = 0;

		if(this.source)
		{
			this.source.enabled = false;
		}
		this.source = source;
		source.enabled = true;
	}

	public void OnPause()
	{
		paused = true;
	}

	public void OnUnPause()
	{
		paused = false;
	}

	float baseVolume;

	float fadeVolume;
	public void SetFadeVolume(float f)
	{
		fadeVolume = f;

	}

	float actualVolume;
	public void Update()
	{
		if(!paused)
		{
			if (fadeVolume > 0)
			{
				// Rises are eased, since each frame covers deltaTime of the gap (0 toward 1 at
				// deltaTime 0.02 reaches 0.02), while drops apply at once.
				if (fadeVolume > actualVolume)
				{
					actualVolume = Mathf.Lerp(actualVolume, fadeVolume, Time.deltaTime);
				}
				else
				{
					actualVolume = fadeVolume;
				}

				
				if (!source.isPlaying)
				{
					source.Play();
				}
				source.volume = baseVolume * actualVolume * GameGUIManager.instance.musicVolume * GameGUIManager.instance.masterVolume;
			}
			else
			{
				if (source.isPlaying)
				{
					source.Stop();
				}
			}
		}
	}

}
