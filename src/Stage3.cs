/*
 * Holds the wave generator and hides the listed objects at Start. When the intro script finishes,
 * the objects are shown and waves are paused again. AwakeListener resumes waves.
 * ShuttleSpawnWarningDialogue turns on the warning dialogue object.
 */
using UnityEngine;

public class Stage3 : GameEventListener
{
	public GameObject[] activateWhenIntroOver;
	public Dialogue spawnWarningDialogue;

	bool won;
	
	public override void OnLevelStartScriptFinished()
	{
		foreach (GameObject go in activateWhenIntroOver)
		{
			go.SetActive(true);
		}
		
		WaveGenerator.instance.Pause();
	}

	public override void AwakeListener()
	{
		base.AwakeListener();
		
		WaveGenerator.instance.Resume();
	}
	
	void Start()
	{
		WaveGenerator.instance.Pause();
		
		foreach (GameObject go in activateWhenIntroOver)
		{
			go.SetActive(false);
		}
	}

	void ShuttleSpawnWarningDialogue()
	{
		spawnWarningDialogue.gameObject.SetActive(true);
	}
}
