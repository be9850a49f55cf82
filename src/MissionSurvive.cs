/*
 * Completes once the target wave has completed and no wave enemies have remained for over three
 * seconds. It can stay hidden until a chosen wave starts.
 */
using UnityEngine;
 
public class MissionSurvive : Mission
{
    public int hideTillStartWave;
    bool allWavesComplete;
    [Comment("this optional item must survive")]
    public Stats thisMustSurvive;
    public int wavesToSurvive = -1;
    float victoryTime = -1;
 
    public override void OnWaveStarted(int current, int total)
    {
        Debug.Log("WAVE STARTED: " + current);
        if (hideTillStartWave > 0)
        {
            // Shown one wave early; for example, hideTillStartWave 4 makes it visible when wave 3
            // starts.
            if (current >= hideTillStartWave - 1)
            {
                if (hideOnStart)
                {
                    Debug.Log("VISIBLE!");
                    MissionManager.instance.SetVisible(this);
                }
            }
        }
    }
 
    public override void OnWaveCompleted(int current, int total)
    {
        // A wavesToSurvive above zero replaces the level total; the default of -1 means all waves.
        if (current == (wavesToSurvive > 0 ? wavesToSurvive : total))
        {
            allWavesComplete = true;
        }
    }
 
    public void Update()
    {
        if (!won)
        {
            // When thisMustSurvive is set, this Update never completes the mission.
            if (!thisMustSurvive)
            {
                if (allWavesComplete)
                {
                    if (Level.instance.GetWaveEnemyCount() == 0)
                    {
                        // The first quiet frame starts the timer, and the timer is not reset if
                        // enemies appear again.
                        if (victoryTime < 0)
                        {
                            victoryTime = Time.time;
                        }
                        else if (Time.time - victoryTime > 3.0f) // hang on 3 seconds, just in case
                        {
                            MissionManager.instance.SetCompleted(this);
                            won = true;
                        }
                    }
                }
            }
        }
    }
}
