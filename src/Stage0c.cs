/*
 * Has the shuttle speak an intro one second after the level-start script. It also plays one line
 * when a wave late in the level begins.
 */
using UnityEngine;

public class Stage0c : GameEventListener
{
	public AudioClip intro;
	public AudioClip seriousCleaning;
	bool seriousCleaningSpoken;

	public override void OnLevelStartScriptFinished()
	{
		StartCoroutine(SpeakIntro());
	}

	System.Collections.IEnumerator SpeakIntro()
	{
		yield return new WaitForSeconds(1f);
		Shuttle.instance.SaySomething(intro);
	}

	public override void OnWaveStarted(int current, int total)
	{
		if (!seriousCleaningSpoken)
		{
			// With 10 waves in total, this fires first at wave 8, since 8 > 10 − 3.
			if (current > total - 3)
			{
				Shuttle.instance.SaySomething(seriousCleaning);
				seriousCleaningSpoken = true;
			}
		}
	}
}
