/*
 * Counts every planting, even before the mission starts, and completes once numberOfSeedsToPlant
 * is reached while started.
 */
using UnityEngine;
 
public class MissionPlant : Mission
{
    int seedsPlanted = 0;
    public int numberOfSeedsToPlant = 1;
 
    public override void OnPlant(Field field, Plant plant)
    {
        seedsPlanted++;
        if (seedsPlanted >= numberOfSeedsToPlant)
        {
            if (!completed && started)
            {
                MissionManager.instance.SetCompleted(this);
            }
        }
    }
}
