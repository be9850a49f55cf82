/*
 * Holds one dialogue's settings and hands itself to DialogueManager each time its object is
 * enabled. Awake deactivates the object and its follow-up objects, so the dialogue plays only when
 * something activates it later. On enable it is queued, unless hideIfLevelAlreadyCompleted is set
 * and the level is already completed; then its missions and objects are revealed directly.
 * Disabling it while queued asks the manager to skip it, except during application quit.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Dialogue : MonoBehaviour
{
	[Serializable]
	public class Speech
	{
		public DialoguePersonage	personage;
		[Multiline]
		public string				text;
		public string				name;
		public string				clipFileName;
	}
	public string	dialogueID;
	public bool		highPriority;
	/// <summary>
	/// Filled by DialogueManager from the language file; being internal, it is not serialized by
	/// Unity.
	/// </summary>
	internal List<Speech>	translatedConversation;
	public bool slomo = true;
	public bool hideIfLevelAlreadyCompleted;
	
	public	List<Mission>		showMissionsAfterDialogue			=	new List<Mission>();
	public	List<GameObject>		activateObjectsAfterDialogue		=	new List<GameObject>();
	
	[Comment("Zoom the camera to this transform while this dialogue plays")]
	public Transform zoomTransform;
	[Comment("Time it takes for camera to zoom to the target")]
	public float zoomTime = 0.5f;
	[Comment("Use the default view angle instead of the target's forward rotation")]
	public bool defaultZoomAngle = false;
	[Comment("How far from the target the camera stays when zooming")]
	public float zoomDistance = 5;
	
	/// <summary>
	/// Set on quit so OnDisable does not call the manager while objects are torn down.
	/// </summary>
	bool	quitting = false;
	public bool doNotUnpauseWaves = false;
	
	public void Awake()
	{
		gameObject.SetActive(false);
		activateObjectsAfterDialogue.ForEach(o => {
			
			if(o)
				o.SetActive(false);
			else
				Debug.LogError("Missing object in " + gameObject.name);
		});
	}

	void OnEnable() 
	{
		bool hide = false;
		if(hideIfLevelAlreadyCompleted && LevelManager.IsLevelCompleted(Application.loadedLevelName))
			hide = true;
		
		if(hide)
		{
			showMissionsAfterDialogue.ForEach(m => {
				
				if(m)
					MissionManager.instance.SetVisible(m);
				else
					Debug.LogError("Missing mission in " + gameObject.name);
			});
			
			activateObjectsAfterDialogue.ForEach(o => { 
				o.SetActive(true);
				});
			
			return;	
		}
		
		StopAllCoroutines();
		DialogueManager.instance.QueueDialogue(this);
	}
	
	void OnApplicationQuit()
	{
		quitting	=	true;
	}
	
	void OnDisable()
	{
		if(!quitting && DialogueManager.instance)
			DialogueManager.instance.SkipDialogue(this);
	}
}
