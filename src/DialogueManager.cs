/*
 * Keeps one persistent dialogue player that queues Dialogue components, plays their lines through
 * NNDialogue, then reveals each dialogue's missions and activates its follow-up objects.
 * QueueDialogue drops requests in level-select mode, applies effects at once for played or unknown
 * IDs, and otherwise appends and starts PlayDialogue if no routine runs. PlayDialogue slows time,
 * pauses waves, hides the HUD and may start a camera zoom that LateUpdate animates in real time.
 * Conversations come from per-language text files parsed lazily into a lookup keyed by lower-cased
 * ID. Skip and interrupt paths stop coroutines and must reset playRoutineActive themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialogueManager : GameEventListener
{
	/// <summary>
	/// Awake keeps the first manager here and destroys any later copy.
	/// </summary>
	public static DialogueManager instance;
	
	[Comment("Change time scale to this when dialogue is showing")]
	public	float			dialogueSloMo					=	0.5f;
	
	public List<string> noGoDialogues;
	/// <summary>
	/// Starts at -30 so the first no-go collision passes the 30-second gap at any network time
	/// above 0.
	/// </summary>
	float lastNoGoDialogue = -30;
	
	/// <summary>
	/// Plays at most one random no-go line per 30 seconds of network time and removes each used ID,
	/// so every ID plays at most once. The ID and slomo are set before SetActive(true), whose
	/// OnEnable hands the new dialogue to QueueDialogue.
	/// </summary>
	public void NoGoCollision()
	{
		if (noGoDialogues.Count > 0 && NetworkManager.time - lastNoGoDialogue > 30)
		{
			lastNoGoDialogue = NetworkManager.time;
			
			int i = UnityEngine.Random.Range(0, noGoDialogues.Count);
			string dia = noGoDialogues[i];
			noGoDialogues.RemoveAt(i);
			
			GameObject g = new GameObject();
			Dialogue dl = g.AddComponent<Dialogue>();
			dl.name = "no go dialogue - " + dia;
			dl.slomo = false;
			dl.dialogueID = dia;
			
			g.SetActive(true);
		}
	}
	
	/// <summary>
	/// IDs of dialogues played or skipped, keyed as written on the Dialogue; QueueDialogue uses it
	/// to skip straight to follow-up effects.
	/// </summary>
	internal Dictionary<string,bool> playedDialogues = new Dictionary<string,bool>();
	
	/// <summary>
	/// A later duplicate clears the surviving instance's played set before destroying itself, so
	/// all dialogues can play again after it arrives.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		
		if(instance)
		{
			instance.ClearPlayed();
			Destroy(gameObject);
		}
		else
		{
			instance = this;
			// Unparented because DontDestroyOnLoad applies only to root objects.
			transform.parent = null;
			
			DontDestroyOnLoad(gameObject);
		}
	}
	void ClearPlayed()
	{
		playedDialogues = new Dictionary<string, bool>();
	}
	
	/// <summary>
	/// True while a dialogue is current or still waiting in the queue.
	/// </summary>
	public bool playing
	{
		get { return currentDialogue != null || queue.Count > 0; }
	}
	
	List<Dialogue>	queue	=	new List<Dialogue>();
	
	bool	paused	=	false;
	Dialogue	currentDialogue;
	bool	skipping;
	bool	superSkipping;
	bool	playRoutineActive;
	
	void HideOtherUI()
	{
		// Hides the HUD only inside a started game level.
		if (Level.instance.Started() && !Level.instance.isNonGameLevel)
		{
			Radar.instance.Hide();
			NNHealthDashboard.instance.Hide();
			NNWaveCounter.instance.Hide();
			NNMissionListing.instance.Hide();
		}
	}
	
	void ShowOtherUI()
	{
		// Restores the HUD only for a started game level that has neither ended nor been won.
		if (Level.instance && Level.instance.Started() && !Level.instance.Ended() && !Level.instance.victoryAchieved && !Level.instance.isNonGameLevel)
		{
			Radar.instance.Show();
			NNHealthDashboard.instance.Show();
			NNWaveCounter.instance.Show();
			NNMissionListing.instance.Show();
		}
	}

	public	void	QueueDialogue(Dialogue d)
	{
        if (NNManager.instance.mode == NNMODE.LEVELSELECT)
            return;

		// Already played: no playback, but its missions and objects are still revealed so those
		// effects happen.
		if(playedDialogues.ContainsKey(d.dialogueID))
		{
			d.showMissionsAfterDialogue.ForEach(m => {
				
				if(m)
					MissionManager.instance.SetVisible(m);
				else
					Debug.LogError("Missing mission in " + gameObject.name);
			});
			
			d.activateObjectsAfterDialogue.ForEach(o => { if(o) o.SetActive(true); });
				
			return;
		}
		// Looked up here only to reject unknown IDs; PlayDialogue fetches the conversation again
		// when its turn comes.
		d.translatedConversation	=	GetConversation(d.dialogueID);
		
		if(d.translatedConversation == null)
		{
			Debug.LogError("No Dialogue found for '" + d.dialogueID + "' - skipping");
			d.showMissionsAfterDialogue.ForEach(m => {
				
					if(m)
						MissionManager.instance.SetVisible(m);
					else
						Debug.LogError("Missing mission in " + gameObject.name);
			});
			
			d.activateObjectsAfterDialogue.ForEach(o => { if(o) o.SetActive(true); });
			
			return;
		}
		
		// High priority interrupts: the current dialogue's effects are applied, the view is hidden
		// and ClearQueue marks every waiting dialogue played, so the new one plays next on its
		// own.
		if(d.highPriority)
		{
			if(currentDialogue)
			{
				StopAllCoroutines();
				// StopAllCoroutines skips the end of PlayDialogue, so the flag is reset here or no
				// new routine would start.
				playRoutineActive = false;
				
				Dialogue tempDia = currentDialogue;
				tempDia.showMissionsAfterDialogue.ForEach(m => {
					
					if(m)
						MissionManager.instance.SetVisible(m);
					else
						Debug.LogError("Missing mission in " + gameObject.name);
				});
				
				tempDia.activateObjectsAfterDialogue.ForEach(o => { if(o) o.SetActive(true); });
			}
			NNDialogue.instance.Hide();
			ClearQueue();
		}
		
		queue.Add(d);
		
		// Only one PlayDialogue routine runs; a running one picks up the new entry in its while
		// loop.
		if(!playRoutineActive)
			StartCoroutine(PlayDialogue());
	}
	
	/// <summary>
	/// Unlike ClearQueue, drops queued dialogues without applying their effects or marking them
	/// played.
	/// </summary>
	public void ForceClearQueue()
	{
		queue.Clear();
		Debug.Log("STOP THE COROUTINES!");
		StopAllCoroutines();
		NNDialogue.instance.Hide();
		GameGUIManager.instance.UnMuteNonDialogue();
		currentDialogue = null;
		Debug.Log("STOP THE COROUTINES AGAIN!");
		StopAllCoroutines();
		playRoutineActive = false;
	}

	/// <summary>
	/// Applies each queued dialogue's missions and objects and marks it played, then empties the
	/// queue. If a zoom is active, restarting zoomStartTime with currentDialogue cleared makes
	/// LateUpdate run the zoom back out, with focus returned to the player.
	/// </summary>
	public void	ClearQueue()
	{
		foreach(Dialogue d in queue)
		{
			d.showMissionsAfterDialogue.ForEach(m => {				
					if(m)
						MissionManager.instance.SetVisible(m);
					else
						Debug.LogError("Missing mission in " + gameObject.name);
			});
			
			d.activateObjectsAfterDialogue.ForEach(o => {
				o.SetActive(true);
			});
			playedDialogues[d.dialogueID] = true;
		}	
		queue.Clear();
		if (zooming)
		{
			zoomStartTime = Time.realtimeSinceStartup;
			DepthOfFieldScatter dofScatter = Camera.main.GetComponent<DepthOfFieldScatter>();
			if (dofScatter)
				dofScatter.focalTransform = Player.me.transform;
		}
		currentDialogue = null;
		paused = false;
	}
	
	public void	Pause()
	{
		// While paused, PlayDialogue stretches the gap after each line by each frame's deltaTime.
		paused = true;
		
		NNDialogue.instance.Pause();
	}
	
	public void UnPause()
	{
		paused = false;
		
		NNDialogue.instance.UnPause();
	}
	
	/// <summary>
	/// Aborts the current dialogue and everything queued behind it; with nothing current it does
	/// nothing.
	/// </summary>
	public void	SkipDialogue()
	{
		if(currentDialogue)
		{
			Debug.Log("SKIP THE DIALOUGE");
			// Captured first because ClearQueue nulls currentDialogue.
			Dialogue d = currentDialogue;
			StopAllCoroutines();
			playRoutineActive = false;
			
			NNDialogue.instance.Hide();
			ClearQueue();
			GameGUIManager.instance.UnMuteNonDialogue();
			
			if(d && d.showMissionsAfterDialogue != null)
			{
				d.showMissionsAfterDialogue.ForEach(m => {				
					if(m)
						MissionManager.instance.SetVisible(m);
				});
			}
			
			if(d && d.activateObjectsAfterDialogue != null)
			{
				d.activateObjectsAfterDialogue.ForEach(o => {
					o.SetActive(true);
				});
			}
			Debug.Log("STOP THE COROUTINES!");
		}
		
	}
	
	/// <summary>
	/// Acts only on dialogues still in the queue: marks d played and removes it, and if it is the
	/// one playing, resumes waves, stops the routine, applies its effects and restarts playback for
	/// what remains.
	/// </summary>
	public	void	SkipDialogue(Dialogue d)
	{
		// Returns if this manager's object is already destroyed.
		if(!gameObject)
			return;
		
		if(!queue.Contains(d))
			return;
		
		playedDialogues[d.dialogueID] = true;
		queue.Remove(d);
		
		if(d == currentDialogue)
		{
			if(WaveGenerator.instance)
				WaveGenerator.instance.Resume();
			else if(EndlessWaveGenerator.instance)
				EndlessWaveGenerator.instance.Resume();
			
			Dialogue tempDia = currentDialogue;
			
			Debug.Log("STOP THE COROUTINES!");
			StopAllCoroutines();
			playRoutineActive = false;
			
			NNDialogue.instance.Hide();
			ShowOtherUI();
			currentDialogue = null;
			
			tempDia.showMissionsAfterDialogue.ForEach(m => {				
					if(m)
						MissionManager.instance.SetVisible(m);
					else
						Debug.LogError("Missing mission in " + gameObject.name);
			});
			tempDia.activateObjectsAfterDialogue.ForEach(o => {
				o.SetActive(true);
			});
			
			
			// StopAllCoroutines ended the running routine, so a new one is needed for the rest of
			// the queue.
			if(queue.Count>0)
				StartCoroutine(PlayDialogue());
		}
		else
		{
			d.showMissionsAfterDialogue.ForEach(m => {				
					if(m)
						MissionManager.instance.SetVisible(m);
					else
						Debug.LogError("Missing mission in " + gameObject.name);
			});
			
			d.activateObjectsAfterDialogue.ForEach(o => {
				o.SetActive(true);
			});
		}
	}

	/// <summary>
	/// Plays queued dialogues one at a time until the queue is empty, then unmutes other audio and
	/// clears playRoutineActive.
	/// </summary>
	IEnumerator		PlayDialogue()
	{
		playRoutineActive = true;
		// Waiting one frame lets dialogues queued later in the same frame be added before playback
		// begins.
		yield return null;
		
		// Holds off while incidental GUI is hidden, unless no level exists or it has ended.
		while(GameGUIManager.instance.hideIncidentalGUI && Level.instance && !Level.instance.Ended())
		{
			yield return null;
		}
		// Waits for a previous zoom to finish returning.
		while (zooming)
		{
			yield return null;
		}
		
		HideOtherUI();
		
		NNDialogue.instance.Show(showBG);
		while(queue.Count > 0)
		{
			// This per-dialogue frame wait lets a skip or interrupt empty the queue, which the
			// check below catches.
			yield return null;
			
			if(queue.Count == 0)
				break;
			
			currentDialogue	=	queue[0];
			// Slow motion only inside a running level and for dialogues that allow it; otherwise
			// normal speed.
			if (Level.instance && Level.instance.Started() && !Level.instance.Ended() && currentDialogue.slomo)
			  NetworkManager.timeScale	=	dialogueSloMo;
			else
              NetworkManager.timeScale = 1.0f;
              
			queue.RemoveAt(0);
			
			// Fetched again so the language current at play time is used.
			currentDialogue.translatedConversation	=	GetConversation(currentDialogue.dialogueID);
			
			if (currentDialogue.translatedConversation != null)
			{
                if (WaveGenerator.instance)
                    WaveGenerator.instance.Pause();
                else if (EndlessWaveGenerator.instance)
                    EndlessWaveGenerator.instance.Pause();
				
				// Zoom runs only offline; the camera target sits zoomDistance back along the view
				// direction. E.g. transform facing +Z, defaultZoomAngle false, distance 5: the
				// view looks along -Z, so the camera lands 5 units in front of the transform
				// looking back at it.
				if (currentDialogue.zoomTransform && !NetworkManager.connected)
				{
					if (Camera.main)
					{
						DepthOfFieldScatter dofScatter = Camera.main.GetComponent<DepthOfFieldScatter>();
						if (dofScatter)
							dofScatter.focalTransform = currentDialogue.zoomTransform;
					}
					zooming = true;
					zoomStartTime = Time.realtimeSinceStartup;
					zoomStart = Camera.main.transform.position;
					if (currentDialogue.defaultZoomAngle)
					{
						zoomTargetRotation = MouseOrbitAndZoomCamera.instance.startRotation;
					}
					else
					{
						zoomTargetRotation = Quaternion.LookRotation(-currentDialogue.zoomTransform.forward, Vector3.up);
					}
					Vector3 forwards = (zoomTargetRotation * Vector3.forward);
					zoomTarget = currentDialogue.zoomTransform.position - (currentDialogue.zoomDistance * forwards.normalized);
					zoomStartRotation = Camera.main.transform.rotation;
	
					// Clamped to at least 0.1 s so LateUpdate never divides by zero or a negative
					// time.
					zoomTime = Mathf.Max(currentDialogue.zoomTime, 0.1f);
					MouseOrbitAndZoomCamera.instance.enabled = false;
					AI.pauseAllAI = true;
				}
				
				// Skip state is per dialogue: one press skips the current line, a second sets
				// superSkipping and abandons the rest.
				skipping	=	false;
				superSkipping	=	false;
				
				NNManager.hideRadar	=	true;
				
				float waitTime = 0;
				
				// Background blur only for slow-motion dialogues without a camera zoom.
				NNDialogue.instance.Blur(currentDialogue.slomo && !currentDialogue.zoomTransform);
				
				GameGUIManager.instance.MuteNonDialogue();
				
				foreach(Dialogue.Speech s in currentDialogue.translatedConversation)
				{
					if(superSkipping)
						break;
					
					// Say is awaited as a nested coroutine; the 0.3 s real-time gap after each
					// line is cut short by superSkipping.
					yield return StartCoroutine(NNDialogue.instance.Say(s.personage, s.name, s.text, skipping, s.clipFileName));
					
					waitTime = Time.realtimeSinceStartup;
				
					while(!superSkipping && Time.realtimeSinceStartup < waitTime + 0.3f)
					{
						if(paused)
							waitTime	+=	Time.deltaTime;
						yield return null;
					}
					
				}
				
				waitTime = Time.realtimeSinceStartup;
				
				NNDialogue.instance.Blur(false);
				
				while(Time.realtimeSinceStartup < waitTime + 0.1f && !superSkipping)
					yield return null;
				
			}
			else
			{
				Debug.LogError("No convo found for '" + currentDialogue.dialogueID + "'");
			}
			
			// WaitForSeconds counts scaled time, so multiplying by Time.timeScale keeps this near
			// 0.1 real seconds; at timeScale 0.5 it waits 0.05 scaled seconds.
			if(!superSkipping)
				yield return new WaitForSeconds(0.1f * Time.timeScale);
			Dialogue d	=	currentDialogue;
			if (d)
			{
				playedDialogues[currentDialogue.dialogueID] = true;
				d.showMissionsAfterDialogue.ForEach(m => {
					if(m)
						MissionManager.instance.SetVisible(m);
					else
						Debug.LogError("Missing mission in " + d.name);
				});
				
				if(d)
				{
					d.activateObjectsAfterDialogue.ForEach(o => {
						o.SetActive(true);
					});
					// When doNotUnpauseWaves is set, waves stay paused after this dialogue.
					if (!d.doNotUnpauseWaves)
					{
						if (WaveGenerator.instance)
							WaveGenerator.instance.Resume();
						else if (EndlessWaveGenerator.instance)
							EndlessWaveGenerator.instance.Resume();
					}
				}
			}
			
			 
			NNDialogue.instance.Hide();
			ShowOtherUI();
			currentDialogue = null;
			// Starts the zoom back out with focus on the player; the loop below waits for
			// LateUpdate to finish it before normal time is restored.
			if (zooming)
			{
				zoomStartTime = Time.realtimeSinceStartup;
				DepthOfFieldScatter dofScatter = Camera.main.GetComponent<DepthOfFieldScatter>();
				if (dofScatter)
					dofScatter.focalTransform = Player.me.transform;
			}
			while(zooming)
				yield return null;
			NetworkManager.timeScale	=	1.0f;
		}
		GameGUIManager.instance.UnMuteNonDialogue();
		playRoutineActive = false;
	}
	
	float zoomTime = 0.5f;
	bool showBG = true;
	/// <summary>
	/// Reads the skip button and animates the zoom in real time, so slow motion does not slow the
	/// camera. With a current zoom target it moves from zoomStart to zoomTarget; otherwise it
	/// returns over the same duration and then re-enables the orbit camera and AI and clears
	/// zooming. E.g. zoomTime 0.5 s with 0.25 s elapsed gives progress 0.5, halfway.
	/// </summary>
	public void LateUpdate()
	{
		if(XInput.GetButtonDown("Skip Dialogue"))
		{
			NNDialogue.instance.Skip();
			
			if(skipping)
			{
				superSkipping	=	true;
			}
			
			skipping	=	true;
		}
		if (zooming)
		{
			if (currentDialogue != null && currentDialogue.zoomTransform)
			{
				if (Time.realtimeSinceStartup - zoomStartTime < zoomTime)
				{
					float progress = (Time.realtimeSinceStartup - zoomStartTime) / zoomTime;
					Camera.main.transform.position = Vector3.Lerp(zoomStart, zoomTarget, progress);
					Camera.main.transform.rotation = Quaternion.Lerp(zoomStartRotation, zoomTargetRotation, progress);
				}
				else
				{
					Camera.main.transform.position = zoomTarget;
					Camera.main.transform.rotation = zoomTargetRotation;
				}
			}
			else if (Time.realtimeSinceStartup - zoomStartTime < zoomTime)
			{
				float progress = (Time.realtimeSinceStartup - zoomStartTime) / zoomTime;
				Camera.main.transform.position = Vector3.Lerp(zoomTarget, zoomStart, progress);
				Camera.main.transform.rotation = Quaternion.Lerp(zoomTargetRotation, zoomStartRotation, progress);
			}
			else
			{
				Camera.main.transform.position = zoomStart;
				Camera.main.transform.rotation = zoomStartRotation;
				MouseOrbitAndZoomCamera.instance.lerping = false;
				MouseOrbitAndZoomCamera.instance.enabled = true;
				AI.pauseAllAI = false;
				zooming = false;
			}
		}
	}
	
	/// <summary>
	/// Set by PlayDialogue and cleared only by LateUpdate when the return ends; playback waits on
	/// it.
	/// </summary>
	internal bool zooming;
	Quaternion zoomStartRotation, zoomTargetRotation;
	Vector3 zoomStart;
	float zoomStartTime;
	Vector3 zoomTarget;
	
	
	/// <summary>
	/// Language name to lower-cased dialogue ID to speech list, filled once per language by
	/// GetLanguage.
	/// </summary>
	Dictionary<string,Dictionary<string,List<Dialogue.Speech>>> dialogueLookup	=	new Dictionary<string, Dictionary<string, List<Dialogue.Speech>>>();
	/// <summary>
	/// Language last switched to; GetConversation calls GetLanguage only when it differs.
	/// </summary>
	string	currentLanguage;
	/// <summary>
	/// Defaults to the localization language and matches IDs case-insensitively by lower-casing;
	/// returns null for an unknown ID, or when the language has no entry.
	/// </summary>
	public	List<Dialogue.Speech>	GetConversation(string dialogueID, string language = null)
	{
		if(language == null)
			language	=	Localization.instance.currentLanguage;
	
		
		if(currentLanguage != language)
			GetLanguage(language);
		
		if(dialogueLookup.ContainsKey(currentLanguage))
		{
			string dialogueIDLowered = dialogueID.ToLower();
			if( dialogueLookup[currentLanguage].ContainsKey(dialogueIDLowered) )
				return dialogueLookup[currentLanguage][dialogueIDLowered];
			else
				return null;
		}
		else
			return null;
	}
	
	
	/// <summary>
	/// Parsing here switches currentLanguage; GetConversation switches back on its next call,
	/// cheaply because parsed languages stay cached.
	/// </summary>
	public	string[]	GetAllDialogueIDs(string language)
	{
		if(!dialogueLookup.ContainsKey(language))
			GetLanguage(language);
		
		if(dialogueLookup.ContainsKey(language))
			return new List<string>(dialogueLookup[language].Keys).ToArray();
		else
			return null;
	}
	
	/// <summary>
	/// Parses a language's dialogue file once and caches it; an unknown language gets an empty
	/// table so it is not searched for again.
	/// </summary>
	void	GetLanguage(string lang)
	{
		currentLanguage	=	lang;
		
		if(!dialogueLookup.ContainsKey(lang))
		{
			Localization.LanguageFile	langfile	=	null;
			for(int index = 0; index < Localization.instance.languages.Length; index++)
			{
				if(Localization.instance.languages[index].name == lang)
				{
					langfile = Localization.instance.languages[index];
					break;
				}
			}
			
			dialogueLookup[lang]		=	new Dictionary<string, List<Dialogue.Speech>>();
			
			if(langfile == null)
			{
				Debug.LogError("Language not found for dialogue: " + lang);
				return;
			}
			
			// dialogue file format is
			/*
			 * DIALOGUE: convo-id
			 * PERSON: text
			 * PERSON: text
			 * DIALOGUE: convo-id
			 */
			
			string	contents	=	langfile.dialogueFile.text;
			// Split on '\n' only; a '\r' from CRLF files stays at line ends until Trim below
			// removes it.
			string[]	lines		=	contents.Split('\n');
			int indexInConversation = 0;
			List<Dialogue.Speech> conversation = new List<Dialogue.Speech>();
			string dialogueID	=	string.Empty;
			for(int index = 0; index < lines.Length; index++)
			{
				string	line	=	lines[index];
				
				if(string.IsNullOrEmpty(line))
					continue;

				if (line.StartsWith("//")) {//skip commented lines
					continue;
				}

				string chunk	=	string.Empty;
				// Only the first colon splits, so "MCDROID: Hi: there" gives chunk "MCDROID" and
				// text "Hi: there"; lines without a colon are ignored.
				int	colonPosition	=	line.IndexOf(':');
				if(colonPosition >= 0)
				{
					//it's fine to split the string slower because it happens so infrequently
					chunk	=	line.Substring(0,colonPosition);
					line	=	line.Substring(colonPosition+1);
					
					line	=	line.Trim();
					chunk	=	chunk.Trim();
				}
				else
				{
					continue;
				}
				
				string	resultLine	=	null;
				
				// Stores the conversation built so far under the previous ID and starts a new one;
				// a repeated ID overwrites the earlier entry, and speeches before the first
				// DIALOGUE line stay in the list and join the first conversation.
				if(chunk.Equals("DIALOGUE", StringComparison.OrdinalIgnoreCase))
				{
					//store new conversation, finish out old one
					if(!string.IsNullOrEmpty(dialogueID))
					{
						dialogueLookup[lang][dialogueID]	=	conversation;
						
						conversation	=	new List<Dialogue.Speech>();
						
					}

					dialogueID	=	line.ToLower();
					indexInConversation	=	0;

				}
				else
				{
					// Counts every speaker line, including unknown speakers that add no speech, so
					// audio indices start at 1.
					indexInConversation++;
					// Defaults to McDROID; GLACENTO lines map to SOMANTO.
					DialoguePersonage	person	=	DialoguePersonage.McDROID;
					
					if(chunk.Equals("MCDROID", StringComparison.OrdinalIgnoreCase))
						resultLine	=	line;
					else if(chunk.Equals("SHUTTLE", StringComparison.OrdinalIgnoreCase))
					{
						resultLine	=	line;
						person		=	DialoguePersonage.SHUTTLE;
					}
					else if(chunk.Equals("MONSTER", StringComparison.OrdinalIgnoreCase))
					{
						resultLine	=	line;
						person		=	DialoguePersonage.MONSTER;
					}
					else if(chunk.Equals("PLANET", StringComparison.OrdinalIgnoreCase))
					{
						resultLine	=	line;
						person		=	DialoguePersonage.PLANET;
					}
					else if(chunk.Equals("SOMANTO", StringComparison.OrdinalIgnoreCase) || chunk.Equals("GLACENTO", StringComparison.OrdinalIgnoreCase))
					{
						resultLine	=	line;
						person		=	DialoguePersonage.SOMANTO;
					}
					else
						Debug.LogError ("Unknown chunk: " + chunk + " on line" + index);
					
					if(resultLine != null)
					{
						Dialogue.Speech speech		=	new Dialogue.Speech();
						speech.personage			=	person;
						speech.text					=	resultLine.Replace("\\n","\n");//convert "\n" in dialogue file into actual newlines
						
						speech.clipFileName			=	GetAudio(dialogueID, person, indexInConversation);
						
						conversation.Add(speech);
					}
					
				}
				
				
			}
			
			// The last conversation has no following DIALOGUE line, so it is stored after the
			// loop.
			if(!string.IsNullOrEmpty(dialogueID))
				dialogueLookup[lang][dialogueID]	=	conversation;
			
			
		}
	}
	
	/// <summary>
	/// Builds a lower-case id-index-speaker name; e.g. ID "intro", third line, SHUTTLE gives
	/// "intro-3-shuttle".
	/// </summary>
	string	GetAudio(string dialogueID, DialoguePersonage person, int indexInConversation)
	{
		string	fileName	=	dialogueID.ToLower() + "-" + indexInConversation.ToString() + "-" + person.ToString().ToLower();
		
		return fileName;
	}
}
