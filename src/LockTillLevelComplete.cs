/*
 * Destroys this object at Start unless the campaign level named by stageName has been completed.
 */
using UnityEngine;

public class LockTillLevelComplete : MonoBehaviour {

	public string stageName;
	
	void Start () {
        var level = CampaignMap.instance.FindLevel(stageName);
        if (!CampaignMap.instance.IsLevelCompleted(level))
		{
			Destroy(gameObject);
		}
	}
}
