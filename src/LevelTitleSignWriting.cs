/*
 * Fills a level sign's texts and stars from the campaign pin of the parent LevelSelector, for the
 * difficulty of the parent LaunchLevel. It shows the level label, the soul score and the title,
 * and lights one star renderer per earned star, hiding stars on coop stages.
 */
using UnityEngine;
using LevelType = LevelSpecifics.LevelType;

public class LevelTitleSignWriting : MonoBehaviour
{
    public TextMesh levelNumber;
    public TextMesh levelStats;
    public TextMesh title;
	public TextMesh score;
	public GameObject starGroup;
	public Renderer[] stars;
		
	private LevelSelector selector;
	private LaunchLevel launcher;
	
    private void Start()
	{
		selector = McTools.GetComponentInParent<LevelSelector>(transform);
		launcher = McTools.GetComponentInParent<LaunchLevel>(transform);
		CampaignMap.LevelPin pin = CampaignMap.instance.FindLevel(selector.stageName);
		
		// The locals score and stars shadow the fields, which are reached below through this.
		int score = CampaignMap.instance.GetScore(pin, launcher.type);
        
		int stars = CampaignMap.instance.GetLevelStars(pin, launcher.type, -1);

        // The number is shown 1-based: pin.number 0 reads "Level 1", or "Arena 1" on coop pins.
        string levelName = (pin.coop ? "Arena ": "Level ") + (pin.number + 1);
        if (launcher.type == LevelType.CHALLENGE) {
            levelName += " Challenge";
        }
        if (launcher.type == LevelType.NIGHTMARE) {
            levelName += " Nightmare";
        }

        levelNumber.text = levelName;

        levelStats.text = Localization.instance.Get("Souls:")+" "+score;

		if (pin.coop) {
			starGroup.SetActive(false);
		} else {
			// Enables the first earned-star renderers: 2 stars with 3 renderers lights indices 0
			// and 1.
			for (int i = 0; i < this.stars.Length; ++i) {
				if (i < stars) {
					this.stars[i].enabled = true;
				} else {
					this.stars[i].enabled = false;
				}
			}
		}
		
	    title.text = pin.name;
    }
}
