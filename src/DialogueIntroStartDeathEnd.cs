/*
 * Turns level events into dialogue objects being activated, each after a two-second Invoke delay
 * except crystalize, which shows immediately. On start, the intro appears after the delay unless
 * the level-start script has already finished. Finishing that script hides the intro, then
 * activates the start dialogue and shows the start mission. A loss picks the shuttle-explosion
 * dialogue when shuttle health is zero or less, otherwise the spider one.
 */
using UnityEngine;

public class DialogueIntroStartDeathEnd : GameEventListener
{
	public GameObject	dialogueIntro;
	public GameObject	dialogueStart;
	public GameObject	dialogueVictory;
    public GameObject dialogueDefeatShuttleExplodes;
    public GameObject dialogueDefeatSpiderExplodes;
    public GameObject dialogueCrystalize;
	const float		delay			=	2.0f;
    public Mission missionStart;
    bool introFinished;
	public override void OnLevelStartScriptFinished()
	{
		base.OnLevelStartScriptFinished();
        introFinished = true;
		if(dialogueIntro)
			dialogueIntro.SetActive(false);
		Invoke("DialogueStart", delay);
	}
	
	void DialogueStart()
	{
		if(dialogueStart)
			dialogueStart.SetActive(true);
        if (missionStart)
            missionStart.Show();
	}
	
	void OnStartLevel()
	{
		if(dialogueIntro)
            Invoke("OnStartDialogue", delay);
	}

    void OnStartDialogue()
    {
        // Checked again when the Invoke fires, because the start script may have finished during
        // the delay.
        if (!introFinished && dialogueIntro)
            dialogueIntro.SetActive(true);
    }

	public override void OnLevelLose()
	{
		base.OnLevelLose();
		
		Invoke("LevelLoseDialogue", delay);
	}

	void LevelLoseDialogue()
	{
		if (Shuttle.instance.stats.health <= 0)
        {
            if (dialogueDefeatShuttleExplodes)
				dialogueDefeatShuttleExplodes.SetActive(true);
        }
		else
        {
            if (dialogueDefeatSpiderExplodes)
                dialogueDefeatSpiderExplodes.SetActive(true);
        }
	}

	public override void OnLevelWinCondition()
	{
		base.OnLevelWinCondition();
		
		Invoke("LevelWinDialogue", delay);
	}
	
	void LevelWinDialogue()
	{
		if(dialogueVictory)
			dialogueVictory.SetActive(true);
	}

    public override void OnCrystalize()
    {
        base.OnCrystalize();
        if (dialogueCrystalize)
            dialogueCrystalize.SetActive(true);
    }
}
