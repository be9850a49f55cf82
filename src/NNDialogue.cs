/*
 * Presents spoken dialogue lines in per-character panels with voice audio and a typewriter reveal.
 * A caller runs Say as a coroutine for each line. Say picks the Personage slot by enum value,
 * animates the panel and bubble in, sets the text and clip, and then waits. Skip and Pause act on
 * the running line through the shared typewriter, skipping and lastAudio fields, while Hide tears
 * everything down. Update swaps the keyboard and gamepad skip prompts when the input type changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NNDialogue : MonoBehaviour
{
	public static NNDialogue instance;

	//------------------------------------------------------------------------------------
	[System.Serializable]
	public class Personage
	{
		public string				defaultName;

		public DialoguePersonage	personage;
		
		internal string				name;
		
		public UILabel				dialogueLabel;
		public UILabel				nameLabel;
		
		public UITweener			tween;
		public UITweener			bubbleTween;

		/// <summary>
		/// transitioning is true while Say animates a slot in, and showing is true once its text is
		/// set; Hide and Update only touch slots with either flag set.
		/// </summary>
		public bool					transitioning;
		public bool					showing;
		
		public GameObject			keySkip;
		public GameObject			gamepadSkip;

		public AudioSource			audio;
	}
	
	public List<Personage>			personages;
	
	public Blur						dialogueBlur;
	public TweenAlpha				bgTween;

	XInput.InputType				lastInputType;

	NNTypewriterEffect				typewriter;
	
	bool		paused;
	bool		skipping;

	AudioSource lastAudio;

	float 	timer;

	public bool isVisible;

	public GameObject blurer;

	//------------------------------------------------------------------------------------
	void Awake () 
	{
		instance = this;
		blurer.SetActive(false);
	}

	//------------------------------------------------
	void OnEnable ()
	{
		personages.ForEach(p => 
		                   {
			if(p.bubbleTween)
			{
				// Shrinks the bubble almost to nothing, so its first forward tween grows it from
				// near zero.
				p.bubbleTween.transform.localScale = Vector3.one * 0.001f;
			}
			
			p.tween.Reset();
			p.tween.gameObject.SetActive(false);
			p.showing = p.transitioning = false;
		});
		
		Hide();
	}

	//------------------------------------------------
	public void Hide()
	{
		blurer.SetActive(false);
		if(typewriter)
		{
			typewriter.Skip();
		}
		KillAudio();
		StopAllCoroutines();
		personages.ForEach(p => 
		                   {
			if(p.showing || p.transitioning)
			{
				Hide(p);
			}
			
		});

		// isVisible stays true for one more second of scaled time after the panels start hiding.
		Invoke("SetHidden", 1);
	}

	void SetHidden()
	{
		isVisible = false;
	}

	public void Show(bool showBG)
	{
	}
	
	//------------------------------------------------
	void Update()
	{
		if(XInput.inputType != lastInputType)
		{
			lastInputType = XInput.inputType;
			personages.ForEach(p => 
			                   {
				if(p.showing || p.transitioning)
				{
					if(p.keySkip)
					{
						p.keySkip.SetActive(XInput.inputType != XInput.InputType.GAMEPAD);
					}
					if(p.gamepadSkip)
					{
						p.gamepadSkip.SetActive(XInput.inputType == XInput.InputType.GAMEPAD);
					}
				}
			});
		}
	}
	
	//------------------------------------------------
	void Hide(Personage p)
	{
		p.tween.Play(false);
		if(p.bubbleTween)
		{
			p.bubbleTween.Play(false);
		}
		p.showing = p.transitioning = false;		
	}
	
	//------------------------------------------------
	public void Pause()
	{
		paused = true;
		if(typewriter)
		{
			typewriter.paused = true;
		}
	}

	
	//------------------------------------------------
	public void UnPause()
	{
		paused = false;
		if(typewriter)
		{
			typewriter.paused = false;
		}
	}

	//------------------------------------------------
	public IEnumerator Say(DialoguePersonage _personage, string _name, string _text, bool _skipping, string clipFileName)
	{
		skipping = _skipping;
		// Pause holds only a line that has not started yet; a running line keeps going, apart from
		// the typewriter.
		while(paused)
		{
			yield return null;
		}

		isVisible = true;
		
		// The enum value is used directly as a list index, so personages must follow the order of
		// DialoguePersonage.
		Personage p = personages[(int) _personage];

		p.transitioning = true;

		// An empty line hides this slot and ends the coroutine.
		if(_text == string.Empty)
		{
			Hide(p);
			yield break;
		}

		if(p.keySkip)
		{
			p.keySkip.SetActive(XInput.inputType != XInput.InputType.GAMEPAD);
		}
		if(p.gamepadSkip)
		{
			p.gamepadSkip.SetActive(XInput.inputType == XInput.InputType.GAMEPAD);
		}

		// The panel is reset and animated in only when the slot is not showing or its name or
		// personage differ; otherwise it stays open.
		if(!p.showing || p.name != _name || p.personage != _personage)
		{
			p.dialogueLabel.text = string.Empty;
			
			if(p.nameLabel)
			{
				p.nameLabel.text = _name == string.Empty ? p.defaultName : _name;
			}

			p.tween.gameObject.SetActive(true);

			if(skipping)
			{
				float oldDur = p.tween.duration;
				// When skipping, the tween is shortened to 0.01 seconds for this play and restored
				// after the wait.
				p.tween.duration = 0.01f;
				p.tween.Play(true);
				// WaitForSeconds counts scaled time, so multiplying by timeScale fixes the delay
				// in real time. At timeScale 0.5 this waits 0.005 scaled seconds, which is 0.01
				// real seconds.
				yield return new WaitForSeconds(0.01f * Time.timeScale);
				p.tween.duration = oldDur;
			}
			else
			{
				p.tween.Play(true);
				yield return new WaitForSeconds(.1f * Time.timeScale);
			}
		}
		
		if(p.bubbleTween)
		{
			if(skipping)
			{
				float oldDur = p.bubbleTween.duration;
				p.bubbleTween.duration = 0.01f;
				p.bubbleTween.Play(true);
				yield return new WaitForSeconds(0.01f * Time.timeScale);
				p.bubbleTween.duration = oldDur;
			}
			else
			{
				yield return new WaitForSeconds(.1f * Time.timeScale);

				p.dialogueLabel.text = string.Empty;
				
				// A bubble already on screen collapses before growing again, so each new line pops
				// a fresh bubble.
				if(p.showing)
				{
					p.bubbleTween.Play(false);
					yield return new WaitForSeconds(p.bubbleTween.duration * Time.timeScale);
				}
				p.bubbleTween.Play(true);
				yield return new WaitForSeconds(p.bubbleTween.duration * Time.timeScale);
			}
		}

		p.showing					= true;
		p.transitioning				= false;
		
		p.dialogueLabel.text		= _text;
		
		lastAudio					= p.audio;
		// The clip ignores the listener volume and follows only the dialogue volume setting.
		p.audio.ignoreListenerVolume = true;
		p.audio.volume 				= GameGUIManager.instance.GetDialogueVolume();
		p.audio.clip				= Resources.Load(clipFileName) as AudioClip;

		// A missing clip only warns; the timed wait below then holds the text on screen.
		if(p.audio.clip == null)
		{
			Debug.LogWarning("DIALOGUE AUDIO FILE MISSING! " + clipFileName);
		}

		p.audio.Play();
		
		// Switching the label off and on makes its components run OnDisable and OnEnable again for
		// the new text.
		p.dialogueLabel.gameObject.SetActive(false);
		p.dialogueLabel.gameObject.SetActive(true);

		typewriter = p.dialogueLabel.GetComponent<NNTypewriterEffect>();
		
		typewriter.UpdateType();
		
		if(skipping)
		{
			typewriter.Skip();
		}
		else
		{
			// Unity's null check makes typewriter false once that component is destroyed, so the
			// loop runs while it exists or the clip plays. Volume is re-read each frame so setting
			// changes apply mid-line.
			while( typewriter || p.audio.isPlaying )
			{
				p.audio.volume = GameGUIManager.instance.GetDialogueVolume();
				yield return null;
			}
		}

		// A line shows for 2 seconds plus 0.05 per character, so 40 characters give 4 seconds.
		timer = Time.time + 2f + ( _text.Length * .05f );
		
		// This waits only when there is no clip and the line is not being skipped; calling Skip
		// sets skipping and ends the wait on the next check.
		while(p.audio.clip == null && ( !skipping && Time.time < timer ))
		{
			yield return null;
		}

		lastAudio = null;
	}
	
	//------------------------------------------------
	public void KillAudio()
	{
		// Only a clip that is still playing is stopped and forgotten.
		if(lastAudio && lastAudio.isPlaying)
		{
			lastAudio.Stop();
			lastAudio = null;
		}
	}
	
	//------------------------------------------------
	public void Skip()
	{
		// With a typewriter, the reveal is finished; without one, the voice is cut. In both cases
		// skipping ends the text-only wait in Say.
		if(typewriter) 
		{
			typewriter.Skip();
		}else{
			KillAudio();
		}
		skipping = true;
	}
	
	//------------------------------------------------
	// BLUR
	
	public void Blur(bool b)
	{
		blurer.SetActive(b);
	}	
}
