/*
 * Chooses what the loading screen shows, either a random localized hint or a random intro profile
 * filtered by research state, and draws it with IMGUI. The result is kept in introProfile, which
 * SetHint can also overwrite directly. DrawHintGUI draws only when a profile is set and has an
 * icon.
 */
using UnityEngine;

public class HintManager : MonoBehaviour {

	[System.Serializable]
	public class IntroProfile {
		public string name;
		public Texture2D icon;
		public string description;
		public string researchRequired = string.Empty;
		public string removeIfResearched = string.Empty;
	}
	
	public static HintManager instance;

	public string[] hints;
	public Texture2D hintIcon;

	public IntroProfile[] introProfiles;
	internal IntroProfile introProfile;

	public Rect loadingProfileContainerRect;
	public Rect loadingProfileTitleRect;
	public Rect loadingProfileIconRect;
	public Rect loadingProfileDescriptionRect;

	void Awake(){
		instance = this;
	}

	public void GenerateLoadingHint(LevelSpecifics.LevelType type){
		// Half the time a plain hint is shown, otherwise an intro profile.
		if(Random.value<0.5f){ //Even chance to have actual intro profile, or just a hint
			// Indexes by flooring length times Random.value; for example, with 4 hints and a value
			// of 0.6, index 2 is chosen.
			string hintKey = hints[Mathf.FloorToInt(hints.Length*Random.value)];
			introProfile = new IntroProfile();
			introProfile.description = Localization.instance.Get (hintKey);
			introProfile.name = Localization.instance.Get ("HINT");
			introProfile.icon = hintIcon;
		}else{
			//Choose only from intro profiles which apply:
			System.Collections.Generic.List<IntroProfile> available = new System.Collections.Generic.List<IntroProfile>();
			foreach(IntroProfile profile in introProfiles){
				if(profile!=null){
					// A profile qualifies when its required research is empty, null or researched,
					// and its removal research is empty, null or not yet researched.
					if(profile.researchRequired == string.Empty || profile.researchRequired == null || ResearchResourceManager.instance.IsResearched(profile.researchRequired)){
						if(profile.removeIfResearched == string.Empty || profile.removeIfResearched == null || !ResearchResourceManager.instance.IsResearched(profile.removeIfResearched)){
								available.Add (profile);
						}
					}
				}
			}
			// Assumes at least one profile qualified; the pick uses the same flooring as the hint
			// index.
			IntroProfile selected = available[Mathf.FloorToInt(available.Count * Random.value)];
			// A new object is built so the localized text does not overwrite the configured
			// profile's keys.
			introProfile = new IntroProfile();
			introProfile.icon = selected.icon;
			introProfile.name = Localization.instance.Get (selected.name);
			introProfile.description = Localization.instance.Get(selected.description);
		}
	}

	public void SetHint(string name, string description, Texture2D icon){
		introProfile = new IntroProfile();
		introProfile.icon = icon;
		introProfile.name = name;
		introProfile.description = description;
	}

	public void DrawHintGUI(){
		GUI.color = Color.white;
		// A profile without an icon, including a hint when hintIcon is unset, is not drawn at all.
		if(introProfile != null && introProfile.icon)
		{
			GUI.color = Color.white;
			
			Rect rect = XGUI.GScale (loadingProfileContainerRect, true);
			GUI.Label (rect, string.Empty, GUI.skin.GetStyle ("level loading profile container"));
			
			// Child rects are scaled and then offset by the container's position, so they are
			// defined relative to the container.
			Rect newRect = XGUI.GScale (loadingProfileTitleRect);
			newRect.x += rect.x;
			newRect.y += rect.y;
			GUI.Label (newRect, introProfile.name, GUI.skin.GetStyle ("level loading profile title"));
			
			newRect = XGUI.GScale (loadingProfileIconRect);
			newRect.x += rect.x;
			newRect.y += rect.y;
			GUI.Label (newRect, introProfile.icon, GUI.skin.GetStyle ("level loading profile icon"));
			
			newRect = XGUI.GScale (loadingProfileDescriptionRect);
			newRect.x += rect.x;
			newRect.y += rect.y;
			GUI.Label (newRect, introProfile.description, GUI.skin.GetStyle ("level loading profile description"));
			
		}
	}
}
