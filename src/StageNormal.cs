/*
 * Pauses waves in Start and resumes them when the start script finishes. At that point it also
 * records each assigned initial encounter as a species met, skipping null entries.
 */
using UnityEngine;

public class StageNormal : GameEventListener {
	public GameObject[] initialEncounters;
	
	void Start () {
		WaveGenerator.instance.Pause();
	}
	public override void OnLevelStartScriptFinished ()
	{
		WaveGenerator.instance.Resume();
		
		if (initialEncounters != null)
		{
			for (int i =0; i < initialEncounters.Length; i++) {
				if (initialEncounters[i])
				{
					LevelManager.instance.RecordSpeciesEncountered(initialEncounters[i]);
				}
			}
		}
	}
	bool startedIntro;
	bool doneIntro;
	bool startedCountdown;
	bool doneCountdown;
	
	public override void OnMutate (Item itemFrom, Item itemTo)
	{
	}
}
