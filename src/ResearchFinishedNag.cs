/*
 * Once per second, checks whether no research is available now and the campaign has "laser mk2"
 * researched. If so, it activates the next nag dialogue, the first after about 50 seconds and then
 * every 20. When the dialogues run out, the component disables itself.
 */
using UnityEngine;

public class ResearchFinishedNag : MonoBehaviour 
{
    public GameObject[] dialogues;
    private float lastNagTime = -10;
    private float checkTime;
    int nagCount = 0;

    void Start()
    {
        // True when the number of finished research entries reaches the total.
        if(ResearchResourceManager.instance.GetAllResearch().Length <= ResearchResourceManager.instance.GetResearchDone().Count)
        {
            nagCount = 2; // Skips the first two nags
        }
    }

    public void Update()
    {
        if(NetworkManager.time - checkTime > 1)
        {
            checkTime = NetworkManager.time;
            bool researchAvailable = ResearchResourceManager.instance.ResearchAvailable(false);
            if(!researchAvailable && ResearchResourceManager.instance.IsResearchedCampaign("laser mk2"))
            {
                // If we finished all research don't bother.
                if(!ResearchResourceManager.instance.ResearchAvailable(true) && nagCount < 2)
                {
                    nagCount = 2;
                }

                // A negative lastNagTime means the condition has just started to hold, so it is
                // pushed 30 seconds ahead. The first nag then fires 20 seconds after that.
                if(lastNagTime < 0)
                {
                    lastNagTime = NetworkManager.time + 30;
                }
                if(NetworkManager.time - lastNagTime > 20)
                {
                    lastNagTime = NetworkManager.time;
                    PlayNag();
                }
            }
        }
    }

    public void PlayNag()
    {
        if(nagCount < dialogues.Length)
        {
            // Activates the dialogue at nagCount, then advances the index.
            dialogues[nagCount++].gameObject.SetActive(true);
            lastNagTime = NetworkManager.time;
        }
        else
        {
            enabled = false;
        }
    }
}
