/*
 * Plays the attached AudioSource one frame after each enable and cancels a pending start on
 * disable. On game pause it pauses the sound, and on unpause it resumes only what it paused.
 */
using UnityEngine;
using System.Collections;

public class PlaySoundAwakeDelayed : GameEventListener
{
	private bool paused;
	private void OnEnable()
	{
		StartCoroutine(PlaySound());
	}
	
	private void OnDisable()
	{
		StopAllCoroutines();
	}
	
	IEnumerator PlaySound()
	{
		yield return null;
		audio.Play();
	}
	
	#region implemented abstract members of GameEventListener
	public override void OnPause ()
	{
		if(audio.isPlaying)
		{
			// The flag keeps OnUnPause from starting a sound that was not playing when the game
			// paused.
			paused = true;
			audio.Pause();
		}
	}
	
	public override void OnUnPause ()
	{
		if(paused)
		{
			paused = false;
			audio.Play();
		}
	}
	#endregion
}
