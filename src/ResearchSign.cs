using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills a sign's text meshes with research counts once, at Start. A brief sign shows how many
/// researches in its category are available and how many the current resource can pay for. A full
/// sign shows the overall available count, optional researched and blueprint totals and the
/// resource amount. If research is available and the research level is completed, it also starts a
/// coroutine that later opens a dialogue and highlights highlightTarget.
/// </summary>
public class ResearchSign : MonoBehaviour {
    public TextMesh available;
    public TextMesh affordable;
    public TextMesh stats;
    public TextMesh diamonds;
    public Research.Category category;
    public bool brief;
    public Transform highlightTarget;
    public Dialogue[] dialogues;

    void Start() {
        if(brief) {

            var available = ResearchResourceManager.instance.ResearchesAvailable(category);

            var aCount = available.Count;
            var researchResource = ResearchResourceManager.instance.resource;
            // A research counts as affordable when its cost is no greater than the resource. With
            // resource 5, costs 3, 5 and 8 give 2 affordable out of 3.
            var aforadable = available.FindAll(a=>a.cost <= researchResource);
            var afordableCount = aforadable.Count;


            this.available.text = aCount.ToString();
            this.affordable.text = afordableCount.ToString();

        } else {
            var available = ResearchResourceManager.instance.ResearchesAvailable().Count;

            this.available.text = available == 0? string.Empty : Localization.instance.Get("Available") + " " + available.ToString();
            if(stats) {
                int researchable = 0;
                // Only researches not marked disabled count toward the denominator of the
                // researched total.
                for(int i = 0; i < ResearchResourceManager.instance.researchable.Length; i++) {
                    if(!ResearchResourceManager.instance.researchable[i].disabled) {
                        researchable++;
                    }
                }
                stats.text = Localization.instance.Get("Researched") + " " + ResearchResourceManager.instance.GetResearchDone().Count.ToString() + "/" + researchable.ToString() + "\n" + Localization.instance.Get("Blueprints") + " " + ResearchResourceManager.instance.GetBlueprintsFound().Count.ToString() + "/" + ResearchResourceManager.instance.GetAllBlueprints().Count.ToString();
            }
            if(diamonds) {
                diamonds.text = ResearchResourceManager.instance.resource.ToString();
            }
            Debug.Log("AVAILABLE: " + available);
            Debug.Log("COMPLETED: " + CampaignMap.instance.IsLevelCompleted(CampaignMap.instance.GetResearchLevel()));
            if(available > 0 && CampaignMap.instance.IsLevelCompleted(CampaignMap.instance.GetResearchLevel())) {
                StartCoroutine(SomeResearchAvailable());
            }
        }
    }

    IEnumerator SomeResearchAvailable() {
        yield return new WaitForSeconds(1);
        // Waits, checking once per frame, until no info zoom is open and the last level's
        // first-completion state has cleared.
        while(GameGUIManager.instance.infoZoomActive) {
            yield return null;
        }
        while(LevelManager.instance.lastLevelFirstTimeCompleted) {
            yield return null;
        }
        yield return new WaitForSeconds(1);
        // The cast applies before the modulo, so 7.9 seconds with 3 dialogues gives 7 % 3, index
        // 1. Dialogues must not be empty.
        var d = dialogues[(int)Time.realtimeSinceStartup%(dialogues.Length)];
        d.gameObject.SetActive(true);

        GameGUIManager.instance.Highlight(highlightTarget);
        
    }
}
