/*
 * A level objective that is shown, completed or failed, toggling configured GameObjects at each
 * step and chaining to follow-up Mission components through MissionManager. Show covers both fresh
 * missions and missions completed before. Complete and OnFail activate their follow-ups and make
 * them visible if those are still open. Completion is stored in XPlayerPrefs under a key built
 * from the runtime type, the level name and internalName.
 */
using UnityEngine;

public class Mission : GameEventListener {
	public string internalName = string.Empty;
	public string friendlyName = string.Empty;
	public string achievementName = string.Empty;
	public bool completed = false;
	internal bool failed = false;
	internal bool won = false;
	public int gold = 0;
	public int diamonds = 0;
	public bool mustComplete = true;
	
	public GameObject onShowActivate;
	public GameObject onCompleteActivate;
	public GameObject onAlreadyCompletedActivate;
	public GameObject onShowDeactivate;
	public GameObject onCompleteDeactivate;
	public GameObject onFailActivate;
	public GameObject onFailDeactivate;
	
	public bool hideOnStart = true;
	[Comment ("Hide this mission if it's been completed + level completed")]
	public bool hideIfCompletedBefore;
	[Comment ("Hide this mission if it's been completed before, even if level was subsequently failed")]
	public bool persistCompletionImmediately;
	
	internal bool started = false;
	internal bool showing = false;
	
	public override void Awake(){
		base.Awake();
		if (onShowActivate){
			// Follow-up objects that are not missions start hidden; objects that carry a Mission
			// are left active.
			if (!onShowActivate.GetComponent<Mission>()){
				onShowActivate.SetActive (false);
			}
		}
		if (onCompleteActivate){
			if (!onCompleteActivate.GetComponent<Mission>()){
				onCompleteActivate.SetActive (false);
			}
		}
	}

	void Start () {
		MissionManager.instance.ConfigureOneMission ();
	}
	
	public override void OnLevelStartScriptFinished ()
	{
		started = true;
	}
	
	public virtual void Show(){
		// This guard makes Show run at most once per mission.
		if (showing){
			return;
		}
		showing = true;
		if (IsAlreadyCompleted()){
			if (onShowDeactivate){
				onShowDeactivate.SetActive (false);
			}
			if (onAlreadyCompletedActivate){
				if (!onAlreadyCompletedActivate.activeSelf) onAlreadyCompletedActivate.SetActive (true);
				
				Mission m = onAlreadyCompletedActivate.GetComponent<Mission>();
				if (m){
					MissionManager.instance.SetVisible (m);
				}
			}
			// Clearing onCompleteActivate stops a later Complete from activating that follow-up on
			// the already-completed path.
			onCompleteActivate = null;
			MissionManager.instance.SetCompleted(this, false);
		} else {
			if (onShowActivate){
                Debug.Log("SHOWING THINGS");
				if (!onShowActivate.activeSelf) onShowActivate.SetActive (true);
				
				Mission m = onShowActivate.GetComponent<Mission>();
				if (m){
					MissionManager.instance.SetVisible (m);
				}
			}
		}
	}
	
	public virtual void SetCompleted(){
		
	}
	
	public virtual bool IsAlreadyCompleted(){
		// The mission counts as already completed only when hideIfCompletedBefore is set and the
		// stored flag equals 1; the flag defaults to 0.
		return hideIfCompletedBefore && XPlayerPrefs.GetInt("Mission-" + GetType() + "-" + Application.loadedLevelName + internalName, 0) == 1;
	}
	
	public virtual void SetCompletedPersistence(){
		XPlayerPrefs.SetInt("Mission-" + GetType() + "-" + Application.loadedLevelName + internalName, 1);
	}
	
	public virtual void Complete(){
		completed = true;
		// Completing a mission that has not been shown shows it first, so its show-time objects
		// are toggled.
		if (!showing){
			Show ();
		}
		if (onCompleteActivate){
			Mission m = onCompleteActivate.GetComponent<Mission>();
			if (!onCompleteActivate.activeSelf) onCompleteActivate.SetActive (true);
			if (m)
			if (!m.completed && !m.failed){
				MissionManager.instance.SetVisible(m);
			}
		}
		if (onCompleteDeactivate){
            Debug.Log("HIDING THINGS");
			onCompleteDeactivate.SetActive (false);
		}
				
		// With persistCompletionImmediately set, the flag is saved now, even if the level later
		// fails.
		if (persistCompletionImmediately){
			SetCompletedPersistence();
		}
	}
	
	public virtual void OnFail(){
		failed = true;
		if (onFailActivate){
			Mission m = onFailActivate.GetComponent<Mission>();
			if (!onFailActivate.activeSelf) onFailActivate.SetActive (true);
			// A follow-up mission that is already completed or failed is activated but not made
			// visible again.
			if (m)
			if (!m.completed && !m.failed){
				MissionManager.instance.SetVisible(m);
			}
		}
		if (onFailDeactivate){
			onFailDeactivate.SetActive (false);
		}
	}
}
