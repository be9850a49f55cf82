/*
 * Keeps the achievement catalogue and queries completion and claiming through WebSocial. When
 * Steam is not enabled, it also draws a slide-in, slide-out popup for newly awarded achievements.
 * Awake publishes the singleton. Start derives the popup timings from the two curves and logs
 * achievements that existing research or level progress already earns. AwardAchievement logs the
 * key and, on a first award, queues the entry on the displaying list. Update ages each entry and
 * drops it after MAX_ANIMATION_TIME, while OnGUI offsets each box along the curves and draws it
 * through DrawAchievementGUI.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

public class AchievementManager : MonoBehaviour {


	public static AchievementManager instance;


	/// <summary>
	/// Seconds a popup stays in displaying: the end of scroll-in, plus waitTime, plus the end of
	/// scroll-out. Set in Start.
	/// </summary>
	private float MAX_ANIMATION_TIME;
	/// <summary>
	/// Time at which the scroll-out curve starts being sampled from zero.
	/// </summary>
	private float OUT_OFFSET;

	[Serializable]
	public class Achievement{

        public string name;
        public string friendlyName;
        public string description;
        public Texture icon;
        public Color color = Color.white;
		public int rewardAmount;
		/// <summary>
		/// Seconds this entry has been on screen; reset to 0 when queued and advanced in Update.
		/// </summary>
		internal float animationState = 0;

	}


	public Achievement[] achievements;

	public AnimationCurve achievementScrollIn;
	public AnimationCurve achievementScrollOut;
	private List<Achievement> displaying = new List<Achievement>();

	public float waitTime;

	public Rect achievementBoxRect;
    public Rect achievementIconRect;
    public Rect achievementNameRect;
    public Rect achievementDescriptionRect;

	void Awake()
	{

		AchievementManager.instance = this;

	}

	void Start()
	{
	    // Both curves must have at least one key. Example: a scroll-in ending at 0.5 s, waitTime 3
	    // and a scroll-out ending at 0.5 s give OUT_OFFSET 3.5 and MAX_ANIMATION_TIME 4.
	    OUT_OFFSET = achievementScrollIn.keys[achievementScrollIn.length-1].time + waitTime;
		MAX_ANIMATION_TIME =OUT_OFFSET+ achievementScrollOut.keys[achievementScrollOut.length-1].time;

        // Logs achievements whose condition saved research or level progress already meets but
        // which WebSocial does not yet report as done.
        if (ResearchResourceManager.instance.IsResearchedCampaign("deployable mutagel vat") && !IsAchievementDone("mutagel"))
        {
            WebSocial.instance.LogAchievement("mutagel");
        }

        if (ResearchResourceManager.instance.IsResearchedCampaign("deployable sentry gun") && !IsAchievementDone("escape"))
        {
            WebSocial.instance.LogAchievement("escape");
        }

        if (LevelManager.IsLevelCompleted("_stageSECRET1spiral") && !IsAchievementDone("spiralsecret"))
        {
            WebSocial.instance.LogAchievement("spiralsecret");
        }

	}


	void Update()
	{
        // Popups are animated only without Steam; OnGUI uses the same check.
        if (!SteamManager.STEAM_ENABLED)
        {
            if (displaying.Count > 0)
            {
                // Finished entries are collected first and removed afterwards, so removal does not
                // disturb the index loop.
                List<Achievement> removeThese = new List<Achievement>();
                for (int i = 0; i < displaying.Count; i++)
                {
                    displaying[i].animationState += Time.deltaTime;
                    if (displaying[i].animationState >= MAX_ANIMATION_TIME)
                    {
                        removeThese.Add(displaying[i]);
                    }

                }

                foreach (Achievement a in removeThese)
                {
                    displaying.Remove(a);
                }
            }
        }
		

	}



	public List<Achievement> GetAchievements()
	{
		List<Achievement> achs = new List<Achievement>();
		for (int i =0; i < achievements.Length; i++)
		{


			// Returns only the achievements WebSocial reports as done, in catalogue order.
			if (IsAchievementDone(achievements[i].name))
			{
				achs.Add(achievements[i]);
			}
		}
		
		
		return achs;
	}

	public bool IsAchievementDone(string name)
	{
		return WebSocial.instance.IsAchievementDone(name);
	}

    public bool IsAchievementClaimed(string name)
    {
        return WebSocial.instance.IsAchievementClaimed(name);
    }

	public void ClaimAchivement(string name)
	{

        // Looked up by friendlyName, while the claim is logged under the internal name; an unknown
        // name does nothing.
        Achievement ach = FindAchievementByFriendlyName(name);
		if (ach != null)
		{

            GameGUIManager.instance.PlayGUISound(GameGUIManager.instance.diamondCollectSound, 1f);
            ResearchResourceManager.instance.AddResource(ach.rewardAmount);

            WebSocial.instance.LogAchievementClaimed(ach.name);

            CampaignMap.instance.ReloadAchievements();
		}



	}

    public Achievement FindAchievement(string name)
    {
        for (int i = 0; i < achievements.Length; i++)
        {

            if (achievements[i].name == name)
            {
                return achievements[i];
            }
        }
        return null;
    }



    public Achievement FindAchievementByFriendlyName(string name)
   	{
   		for (int i =0; i < achievements.Length; i++)
   		{
   
   			if (achievements[i].friendlyName == name)
   			{
   				return achievements[i];
   			}
   		}
   		return null;
   	}

	public void AwardAchievement(string name)
	{
        // wasDone is read before logging, so only a first award shows a popup. Contains keeps an
        // entry from being queued twice while it is still animating.
        bool wasDone = IsAchievementDone(name);
        WebSocial.instance.LogAchievement(name);
        Achievement ach = FindAchievement(name);
        if (!SteamManager.STEAM_ENABLED && !wasDone && ach != null && !displaying.Contains(ach))
        {
            ach.animationState = 0;
            displaying.Add(ach);
        }
	}


	#region Drawing

	void OnGUI()
	{
        if (!SteamManager.STEAM_ENABLED)
        {
            if (displaying.Count > 0)
            {
                GUI.skin = ObjectManager.instance.skin;
                GUI.depth = 0;

                Rect baseBox = XGUI.GScale(achievementBoxRect);

                for (int i = 0; i < displaying.Count; i++)
                {

                    Achievement a = displaying[i];

                    Rect boxRect = baseBox;
                    // The horizontal offset follows the scroll-in curve as a fraction of screen
                    // width. The vertical offset samples the scroll-out curve at animationState
                    // minus OUT_OFFSET, so that curve is read at negative times until the wait
                    // ends.
                    float widthOffset = achievementScrollIn.Evaluate(a.animationState) * Screen.width;
                    float heightOffset = achievementScrollOut.Evaluate(a.animationState - OUT_OFFSET) * Screen.height;


                    boxRect.x += widthOffset;
                    boxRect.y += heightOffset;

                    DrawAchievementGUI(a, boxRect);



                }
            }
        }

	}

    public void DrawAchievementGUI(Achievement a, Rect r)
    {

        // Child rects are offsets inside the box: each is passed through XGUI.GScale, then moved
        // by the box position r.
        Rect iconRect = XGUI.GScale(achievementIconRect);
        Rect nameRect = XGUI.GScale(achievementNameRect);
        Rect descriptionRect = XGUI.GScale(achievementDescriptionRect);

        GUI.Label(r, string.Empty, GUI.skin.GetStyle("achievement container"));



        Rect iconRectAbsolute = iconRect;
        iconRectAbsolute.x += r.x;
        iconRectAbsolute.y += r.y;
        GUI.DrawTexture(iconRectAbsolute, a.icon);



        Rect nameRectAbsolute = nameRect;
        nameRectAbsolute.x += r.x;
        nameRectAbsolute.y += r.y;
        GUI.Label(nameRectAbsolute, a.friendlyName, GUI.skin.GetStyle("achievement name"));

        Rect descriptionRectAbsolute = descriptionRect;
        descriptionRectAbsolute.x += r.x;
        descriptionRectAbsolute.y += r.y;
        GUI.Label(descriptionRectAbsolute, a.description, GUI.skin.GetStyle("achievement description"));
    	
    }



	#endregion

}
