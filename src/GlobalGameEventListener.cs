/*
 * Turns gameplay events into one-time tutorial hints, dialogues and new-species notifications for
 * the current level. Each hint has a bool flag that Start loads from WebSocial global events. The
 * flag is set once the hint fires, and OnLevelWin or OnLevelLose write it back unless networked
 * play is on. Most handlers do nothing until OnLevelStartScriptFinished sets levelStarted. Many
 * hints wait in a coroutine and then recheck that their target still qualifies. Update and OnGUI
 * drive the deploy and tab highlights and a queue that shows species encounters one at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GlobalGameEventListener : GameEventListener {
	static GlobalGameEventListener _instance;
	/// <summary>
	/// Returns the cached listener and searches the scene when it is unset; Unity's overloaded ==
	/// also treats a destroyed listener as null, so a stale reference leads to a fresh search.
	/// </summary>
	public static GlobalGameEventListener instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType(typeof(GlobalGameEventListener)) as GlobalGameEventListener;
			}
			
			return _instance;
		}
	}
	
	/// <summary>
	/// Per-hint flags: true means the hint has been shown and must not repeat. Start loads all of
	/// them except researchTutorialDone, and they are saved at level end.
	/// </summary>
	bool bombReacted;
	bool rotReacted;
	bool resourceReacted;
	bool badBlissTurretReacted;
	bool deadWoofReacted;
	bool deadTurretReacted;
	bool whiteWormReacted;
	bool goodBlissTurretReacted;
	bool challengeReacted;
	bool mineTutorial;
	bool researchTutorialDone;
	bool mineableGoopTutorial;
	bool laserUpgradeReacted;
	/// <summary>
	/// Research entry for "laser mk2"; its cost is the resource threshold at which the research
	/// tutorial may appear.
	/// </summary>
	Research laserResearch;

	/// <summary>
	/// Stays false through the level intro so events fired during the start script raise no hints;
	/// only OnLevelStartScriptFinished sets it.
	/// </summary>
	[System.NonSerialized]
	public bool levelStarted;

	public Dialogue deadWoofDialoguePrefab;

	public override void AwakeListener () {
		_instance = this;
	}
	
	void Start () {
		if (Application.loadedLevelName == "__title") {
			Destroy(gameObject);
		}

		// Some stored keys differ from the field names (bombSpawnReacted, fruitRotReacted);
		// OnLevelWin and OnLevelLose must use the same keys.
		deadWoofReacted = WebSocial.instance.GetGlobalEvent("deadWoofReacted");
		bombReacted = WebSocial.instance.GetGlobalEvent("bombSpawnReacted");
		rotReacted = WebSocial.instance.GetGlobalEvent("fruitRotReacted");
		resourceReacted = WebSocial.instance.GetGlobalEvent("resourceReacted");
		badBlissTurretReacted = WebSocial.instance.GetGlobalEvent("badBlissTurretReacted");
		deadTurretReacted = WebSocial.instance.GetGlobalEvent("deadTurretReacted");
		whiteWormReacted = WebSocial.instance.GetGlobalEvent("whiteWormReacted");
		goodBlissTurretReacted = WebSocial.instance.GetGlobalEvent("goodBlissTurretReacted");
		challengeReacted = WebSocial.instance.GetGlobalEvent("challengeReacted");
		mineTutorial = WebSocial.instance.GetGlobalEvent("mineTutorial");
		mineableGoopTutorial = WebSocial.instance.GetGlobalEvent("mineableGoopTutorial");
		laserResearch = ResearchResourceManager.instance.GetResearch("laser mk2");
		laserUpgradeReacted = WebSocial.instance.GetGlobalEvent("laserUpgradeReacted");
		
		researchTutorialDone = false;
		if (ResearchResourceManager.instance.IsResearched(laserResearch.name)) {
			researchTutorialDone = true;
		}

		// In networked play every hint flag except deadWoofReacted is forced true, so those hints
		// don't appear; OnLevelWin and OnLevelLose skip saving while connected, so the forced
		// values aren't stored.
		if (NetworkManager.connected) {
			laserUpgradeReacted = mineableGoopTutorial = mineTutorial = bombReacted = rotReacted = resourceReacted = badBlissTurretReacted = deadTurretReacted = whiteWormReacted = goodBlissTurretReacted = challengeReacted = researchTutorialDone = true;
		}
	}

	/// <summary>
	/// Marks the end of the intro: it notifies Level, opens the levelStarted gate for the other
	/// handlers and schedules the first tutorial check.
	/// </summary>
	public override void OnLevelStartScriptFinished () {
		Level.instance.LevelIntroFinished();
		levelStarted = true;
		
		StartCoroutine(CheckTutorials());
	}
	
	IEnumerator CheckTutorials () {
		yield return new WaitForSeconds(5);

		if (!researchTutorialDone) {
			laserResearch = ResearchResourceManager.instance.GetResearch("laser mk2");
		}

		// The research tutorial appears only once the player can afford laser mk2; if it was
		// researched in the meantime, only the flag is set.
		if (!researchTutorialDone && !researchTutorialShowing && ResearchResourceManager.instance.resource >= laserResearch.cost) {
			if (ResearchResourceManager.instance.IsResearched(laserResearch.name)) {
				researchTutorialDone = true;
			} else {
				ShowResearchTutorial();
			}
		}
		
		if (!challengeReacted && LevelSpecifics.instance.levelType == LevelSpecifics.LevelType.CHALLENGE) {
			StartCoroutine(ShowChallengeInfo());
		}
	}
	
	/// <summary>
	/// Points first at the player, then a second later at a friendly mounted turret named by its
	/// research entry, or gives a no-turret message instead.
	/// </summary>
	IEnumerator ShowChallengeInfo () {
		yield return new WaitForSeconds(1);
		
		// AddInfoButton attaches a localized hint to a transform, and the result goes straight to
		// PressInfoButton; every info hint in this class uses this pairing.
		GameGUIManager.instance.PressInfoButton(GameGUIManager.instance.AddInfoButton(Player.me.transform, Localization.instance.Get("info challenge"), 10));
		challengeReacted = true;
		
		yield return new WaitForSeconds(1);
		
		// Scene-wide search; the first turret that isn't an enemy, is active and has a turretBase
		// is chosen.
		TurretAI[] ais = FindObjectsOfType(typeof(TurretAI)) as TurretAI[];
		TurretAI ai = null;
		for (int i = 0; i < ais.Length; i++) {
			if (!ais[i].isEnemy && ais[i].gameObject.activeInHierarchy && ais[i].turretBase) {
				ai = ais[i];
				break;
			}
		}
		
		if (ai) {
			// Label used when the turret's researchName has no Research entry; otherwise its
			// friendlyName is spliced between the two localized halves of the message.
			string name = "module";
			Research r = ResearchResourceManager.instance.GetResearch(ai.researchName);
			if (r != null) {
				name = r.friendlyName;
			}
			GameGUIManager.instance.PressInfoButton(GameGUIManager.instance.AddInfoButton(ai.transform, Localization.instance.Get("info challenge turret 1") + " " + name + Localization.instance.Get("challenge info turret 2"), 5));
		} else {
			GameGUIManager.instance.PressInfoButton(GameGUIManager.instance.AddInfoButton(Player.me.transform, Localization.instance.Get("info challenge no turret"), 10));
		}
	}
	
	/// <summary>
	/// Only unmounts of dead turrets count, so removing a living turret doesn't raise the death
	/// hint.
	/// </summary>
	public override void OnUnmount (TurretBase tbase, TurretAI turret) {
		if (levelStarted && !deadTurretReacted && turret.dead) {
			GameGUIManager.instance.PressInfoButton(GameGUIManager.instance.AddInfoButton(tbase.transform, Localization.instance.Get("info turret died"), 5));
			deadTurretReacted = true;
		}
	}
	
	/// <summary>
	/// Writes back each flag that turned true and isn't yet stored, checking GetGlobalEvent first
	/// so a key isn't logged twice.
	/// </summary>
	public override void OnLevelWin () {
		if (!NetworkManager.connected) {
			if (bombReacted && !WebSocial.instance.GetGlobalEvent("bombSpawnReacted")) {
				WebSocial.instance.LogGlobalEvent("bombSpawnReacted");
			}
			if (rotReacted && !WebSocial.instance.GetGlobalEvent("fruitRotReacted")) {
				WebSocial.instance.LogGlobalEvent("fruitRotReacted");
			}
			if (resourceReacted && !WebSocial.instance.GetGlobalEvent("resourceReacted")) {
				WebSocial.instance.LogGlobalEvent("resourceReacted");
			}
			if (badBlissTurretReacted && !WebSocial.instance.GetGlobalEvent("badBlissTurretReacted")) {
				WebSocial.instance.LogGlobalEvent("badBlissTurretReacted");
			}
			if (deadTurretReacted && !WebSocial.instance.GetGlobalEvent("deadTurretReacted")) {
				WebSocial.instance.LogGlobalEvent("deadTurretReacted");
			}
			if (deadWoofReacted && !WebSocial.instance.GetGlobalEvent("deadWoofReacted")) {
				WebSocial.instance.LogGlobalEvent("deadWoofReacted");
			}
			if (whiteWormReacted && !WebSocial.instance.GetGlobalEvent("whiteWormReacted")) {
				WebSocial.instance.LogGlobalEvent("whiteWormReacted");
			}
			if (goodBlissTurretReacted && !WebSocial.instance.GetGlobalEvent("goodBlissTurretReacted")) {
				WebSocial.instance.LogGlobalEvent("goodBlissTurretReacted");
			}
			if (challengeReacted && !WebSocial.instance.GetGlobalEvent("challengeReacted")) {
				WebSocial.instance.LogGlobalEvent("challengeReacted");
			}
			if (mineTutorial && !WebSocial.instance.GetGlobalEvent("mineTutorial")) {
				WebSocial.instance.LogGlobalEvent("mineTutorial");
			}
			if (mineableGoopTutorial && !WebSocial.instance.GetGlobalEvent("mineableGoopTutorial")) {
				WebSocial.instance.LogGlobalEvent("mineableGoopTutorial");
			}
			if (laserUpgradeReacted && !WebSocial.instance.GetGlobalEvent("laserUpgradeReacted")) {
				WebSocial.instance.LogGlobalEvent("laserUpgradeReacted");
			}
		}
	}
	
	/// <summary>
	/// Same write-back as OnLevelWin, so hints seen in a lost level still count as seen.
	/// </summary>
	public override void OnLevelLose () {
		if (!NetworkManager.connected) {
			if (bombReacted && !WebSocial.instance.GetGlobalEvent("bombSpawnReacted")) {
				WebSocial.instance.LogGlobalEvent("bombSpawnReacted");
			}
			if (rotReacted && !WebSocial.instance.GetGlobalEvent("fruitRotReacted")) {
				WebSocial.instance.LogGlobalEvent("fruitRotReacted");
			}
			if (resourceReacted && !WebSocial.instance.GetGlobalEvent("resourceReacted")) {
				WebSocial.instance.LogGlobalEvent("resourceReacted");
			}
			if (badBlissTurretReacted && !WebSocial.instance.GetGlobalEvent("badBlissTurretReacted")) {
				WebSocial.instance.LogGlobalEvent("badBlissTurretReacted");
			}
			if (deadTurretReacted && !WebSocial.instance.GetGlobalEvent("deadTurretReacted")) {
				WebSocial.instance.LogGlobalEvent("deadTurretReacted");
			}
			if (deadWoofReacted && !WebSocial.instance.GetGlobalEvent("deadWoofReacted")) {
				WebSocial.instance.LogGlobalEvent("deadWoofReacted");
			}
			if (whiteWormReacted && !WebSocial.instance.GetGlobalEvent("whiteWormReacted")) {
				WebSocial.instance.LogGlobalEvent("whiteWormReacted");
			}
			if (goodBlissTurretReacted && !WebSocial.instance.GetGlobalEvent("goodBlissTurretReacted")) {
				WebSocial.instance.LogGlobalEvent("goodBlissTurretReacted");
			}
			if (challengeReacted && !WebSocial.instance.GetGlobalEvent("challengeReacted")) {
				WebSocial.instance.LogGlobalEvent("challengeReacted");
			}
			if (mineTutorial && !WebSocial.instance.GetGlobalEvent("mineTutorial")) {
				WebSocial.instance.LogGlobalEvent("mineTutorial");
			}
			if (mineableGoopTutorial && !WebSocial.instance.GetGlobalEvent("mineableGoopTutorial")) {
				WebSocial.instance.LogGlobalEvent("mineableGoopTutorial");
			}
			if (laserUpgradeReacted && !WebSocial.instance.GetGlobalEvent("laserUpgradeReacted")) {
				WebSocial.instance.LogGlobalEvent("laserUpgradeReacted");
			}
		}
	}
	
	public override void OnMutate (Item itemFrom, Item itemTo) {
		if (!levelStarted) {
			return;
		}
		
		if (!LevelSpecifics.instance) {
			return;
		}

		// Any mutation from a Pickup raises the rot hint on the resulting item; a mutation into
		// "Worm Bomb Mini" raises the bomb hint.
		if (itemTo && itemFrom as Pickup && !rotReacted) {
			GameGUIManager.instance.PressInfoButton(GameGUIManager.instance.AddInfoButton(itemTo.transform, Localization.instance.Get("info strawberry rot"), 5));
			rotReacted = true;
		}
		if (itemTo && itemTo.baseName == "Worm Bomb Mini" && !bombReacted) {
			GameGUIManager.instance.PressInfoButton(GameGUIManager.instance.AddInfoButton(itemTo.transform, Localization.instance.Get("info white worm mutate"), 5));
			bombReacted = true;
		}
	}
	
	/// <summary>
	/// Hint button for the first resource spawn; while it is non-null no new DelayedDiamond starts,
	/// and Update sets resourceReacted once the player activates it.
	/// </summary>
	GameGUIManager.InfoButton diamondInfo;

	public override void OnSpawnResource (Pickup p) {
		if (!levelStarted) {
			return;
		}
		
		if (!LevelSpecifics.instance) {
			return;
		}
		
		// Several spawns inside the two-second delay can each start a coroutine, because
		// diamondInfo is assigned only when one finishes; DelayedDiamond rechecks it so only one
		// button appears.
		if (!resourceReacted && diamondInfo == null) {
			StartCoroutine(DelayedDiamond(p));
		}
	}
	
	IEnumerator DelayedDiamond(Pickup p) {
		yield return new WaitForSeconds(2);
		
		// Holds the hint back frame by frame while another zoom hint is open or closing or the GUI
		// is hidden, so hints don't overlap.
		while (GameGUIManager.instance.zoomButton != null || GameGUIManager.instance.infoZoomClosing || GameGUIManager.instance.hideGUI) {
			yield return null;
		}

		// If the pickup was collected or disabled during the wait the hint is dropped, and a later
		// spawn can try again.
		if (diamondInfo == null && p.gameObject.activeInHierarchy) {
			Debug.Log ("TRANSFORM: " + p.transform + " active: " + p.gameObject.activeInHierarchy);
			GameGUIManager.instance.PressInfoButton(diamondInfo = GameGUIManager.instance.AddInfoButton(p.transform, Localization.instance.Get("info collect diamonds"), 5));
		}
	}
	
	public override void OnMount (TurretBase b, TurretAI ai) {
		if (!levelStarted) {
			return;
		}
		
		// Mounting a non-booster turret where BlissManager reports negative boost queues the
		// corrupt-damage hint; each mount before the good-bliss hint has fired also queues a
		// search for a boosted turret.
		if (!badBlissTurretReacted && !ai.booster && BlissManager.instance.GetBoost(b.transform.position) < 0) {
			StartCoroutine(CheckBlissMount(b, ai));
		}
		if (!goodBlissTurretReacted) {
			StartCoroutine(CheckGoodBliss());
		}
	}
	
	IEnumerator CheckGoodBliss () {
		yield return new WaitForSeconds(0.1f);
		
		if (!goodBlissTurretReacted && GameGUIManager.instance) {
			// -1 means no candidate yet, so the first qualifying turret is taken whatever its
			// distance.
			float distance = -1;
			Transform closest = null;
			foreach (AI ai in AI.allAI) {
				if (ai && ai is TurretAI) {
					TurretAI turret = ai as TurretAI;
					// Candidates are live, active, friendly, armed turrets with positive
					// boostAmount; the one nearest the player gets the hint, and if none qualifies
					// a later mount retries.
					if (turret.gameObject && turret.gameObject.activeInHierarchy && !turret.dead && !turret.isEnemy && turret.boostAmount > 0 && turret.weapon) {
						float dist = (turret.transform.position - Player.me.transform.position).magnitude;
						if (distance < 0 || dist < distance) {
							distance = dist;
							closest = turret.transform;
						}
					}
				}
			}
			
			if (closest) {
				goodBlissTurretReacted = true;
				GameGUIManager.instance.PressInfoButton(GameGUIManager.instance.AddInfoButton(closest, Localization.instance.Get("info turret in bliss"), 5));
			}
		}
	}

	public override void OnSpawn (Item item) {
		if (item.baseName.Contains("goop")) {
			if (!levelStarted) {
				return;
			}
			
			if (!LevelSpecifics.instance) {
				return;
			}
			
			if (!mineableGoopTutorial) {
				StartCoroutine(CheckGoopTutorial(item));
			}
		}
	}
	
	IEnumerator CheckGoopTutorial (Item item) {
		// After three seconds the goop must still exist and be active; otherwise this spawn is
		// dropped and a later one may show the hint.
		yield return new WaitForSeconds(3);
		
		if (!mineableGoopTutorial && item && item.gameObject.activeInHierarchy) {
			mineableGoopTutorial = true;
			GameGUIManager.instance.PressInfoButton(GameGUIManager.instance.AddInfoButton(item.transform, Localization.instance.Get("info destroy remains"), 5));
		}
	}
	
	/// <summary>
	/// Fires once for a Mk1-to-Mk2 laser upgrade by spawning a Dialogue on a new GameObject; unlike
	/// most handlers it has no levelStarted gate.
	/// </summary>
	public override void OnUpgrade (Item oldTurret, Item newTurret) {
		if (!laserUpgradeReacted && oldTurret && newTurret && oldTurret.baseName == "Laser Turret Mk1" && newTurret.baseName == "Laser Turret Mk2") {
			laserUpgradeReacted = true;
			GameObject g = new GameObject();
			g.name = "Laser react Dialogue";
			Dialogue d = g.AddComponent<Dialogue>();
			d.dialogueID = "Upgrade laser mk1 first time";
			d.slomo = false;
			g.SetActive(true);
		}
	}

	public override void OnPlayerChange (Player player) {
		if (!levelStarted) {
			return;
		}

		CheckMineTutorial();

		// Besides affordability, this path also requires laser mk1 to be researched; laserResearch
		// is the entry fetched in Start.
		if (!researchTutorialDone && !researchTutorialShowing && ResearchResourceManager.instance.resource >= laserResearch.cost && 
		    ResearchResourceManager.instance.IsResearched("laser mk1")) {
			ShowResearchTutorial();
		}
	}

	public override void OnKill (Item item) {
		if (item.baseName == "Deployable Defence Robot" && !deadWoofReacted) {
			deadWoofReacted = true;
			Dialogue d = Instantiate(deadWoofDialoguePrefab) as Dialogue;
			d.zoomTransform = item.transform;
			d.defaultZoomAngle = true;
			d.slomo = true;
			d.gameObject.SetActive(true);
		}
	}

	public override void OnResearched (Research r) {
		Debug.Log ("ON RESEARCHED: " + r);
		if (r.name == "laser mk2") {
			researchTutorialDone = true;
			researchTutorialShowing = false;
		}
	}
	
	void CheckMineTutorial () {
		// Starts the deploy highlight the first time the player holds deployables and the next one
		// needs manual deployment.
		if (!mineTutorial && Player.me.deployables.deployablesStored > 0 && Player.me.deployables.nextDeployable.manualDeploy) {
			mineTutorial = true;
			ShowDeployHighlight();
		}
	}
	
	IEnumerator CheckBlissMount (TurretBase b, TurretAI ai) {
		yield return new WaitForSeconds(1);
		
		// A second later the same turret must still be active on the same base and in negative
		// bliss, which filters out turrets that were moved on quickly.
		if (!badBlissTurretReacted && ai && ai.gameObject.activeInHierarchy && ai.turretBase == b && BlissManager.instance.GetBoost(b.transform.position) < 0) {
			badBlissTurretReacted = true;
			GameGUIManager.instance.PressInfoButton(GameGUIManager.instance.AddInfoButton(b.transform, Localization.instance.Get("info corrupt damage"), 5));
		}
	}
	
	string mineInfoMessage = "Click to Deploy.";
	string mineGamepadInfoMessage = "Left Trigger to Deploy.";
	
	bool highlightDeploy;
	bool highlightTab;
	float deployHighlightStart;
	public void ShowDeployHighlight () {
		highlightDeploy = true;
		deployHighlightStart = NetworkManager.time;
	}
	
	public void ShowTabHighlight () {
		highlightTab = true;
	}
	
	/// <summary>
	/// researchTutorialShowing stops CheckTutorials and OnPlayerChange from triggering again until
	/// OnResearched clears it.
	/// </summary>
	public void ShowResearchTutorial () {
		researchTutorialShowing = true;
	}

	bool researchTutorialShowing;

	public Texture2D fruitBombLifecycle;
	
	public void ShowResearchBubble () {
	}
	
	public bool testEncounterNotification;
	public Rect encounterRect;
	public AnimationCurve encounterAlphaCurve;
	public AnimationCurve encounterOffsetCurve;


	void Update () {
		if (highlightDeploy || highlightTab) {
			if (Player.me.deployables.deployablesStored == 0) {
				highlightDeploy = false;
				highlightTab = false;
			}
		}

		// The resource hint counts as seen only after the player has activated its button, not
		// merely once it was shown.
		if (diamondInfo != null && diamondInfo.activated) {
			resourceReacted = true;
		}

		// Starts the next queued encounter once none is showing, stamping startTime now. Example:
		// an encounter shown at t=30 expires in the first Update after t=40, and since this check
		// runs before the expiry check, the next one appears a frame later.
		if (currentEncounter == null && encounters.Count > 0) {
			Debug.Log ("NEW SPECIES!");
			currentEncounter = encounters[0];
			encounters.RemoveAt(0);
			currentEncounter.startTime = NetworkManager.time;
			NNNewSpecies.instance.SetSpecies(Localization.instance.Get(currentEncounter.text), currentEncounter.icon);
			NNNewSpecies.instance.Show();
		}
		
		if (currentEncounter != null && NetworkManager.time - currentEncounter.startTime > 10) {
			currentEncounter = null;
		}
	}
	
	public void OnGUI () {
		if (GameGUIManager.instance.hideGUI) {
			return;
		}
		
		if (GameGUIManager.instance.hideIncidentalGUI) {
			return;
		}
		
		if (GameGUIManager.instance.HideObjectGUI()) {
			return;
		}

		// The deploy highlight lasts a single OnGUI pass: it applies the bounce and expand scale
		// around the anchor, hands over to the tab highlight, and restores GUI.matrix so the
		// scaling doesn't reach later GUI drawing.
		if (highlightDeploy) {

			Matrix4x4 storeMatrix = GUI.matrix;

			// The anchor is the shop shortcut rect, raised by shopShortcutShowOffset heights and
			// moved right by four widths; the tab highlight uses the same anchor.
			Rect r = Shop.instance.ShopShortcutRect();
			r.y -= r.height * Shop.instance.shopShortcutShowOffset;
			r.x += r.width * 4;
			r.y -= 0.75f * r.height;

			GUI.skin = ObjectManager.instance.skin;

			r.y -= GameGUIManager.instance.bounceForAttention.Evaluate(NetworkManager.time - deployHighlightStart) * r.height;
			float s = GameGUIManager.instance.infoButtonExpandCurve.Evaluate(NetworkManager.time - deployHighlightStart);
			GUIUtility.ScaleAroundPivot(new Vector2(s, s), r.center);

			highlightDeploy = false;
			ShowTabHighlight();
			GUI.matrix = storeMatrix;
		}

		if (highlightTab) {
			GUI.depth = 0;
			Rect r = Shop.instance.ShopShortcutRect();
			r.y -= r.height * Shop.instance.shopShortcutShowOffset;
			r.x += r.width * 4;

			Rect zoomRect = XGUI.GScale(GameGUIManager.instance.zoomInfoBox);
			
			// Centres the bubble over the anchor and sets it above, leaving room for the tail.
			// Example: anchor x 100 and width 40 with a bubble width of 200 give x = 100 + 20 -
			// 100 = 20.
			zoomRect.x = r.x + r.width / 2 - zoomRect.width / 2;
			zoomRect.y = r.y + r.height / 2 - zoomRect.height - GameGUIManager.instance.zoomInfoTailRect.height * XGUI.gscale;

			if (zoomRect.x < 0) {
				zoomRect.x = 0;
			}

			if (zoomRect.x + zoomRect.width > Screen.width) {
				zoomRect.x = Screen.width - zoomRect.width;
			}

			GUI.skin = ObjectManager.instance.skin;

			GUIStyle style = GUI.skin.GetStyle("zoom info text");
			
			GUI.Label(zoomRect, XInput.inputType == XInput.InputType.GAMEPAD ? mineGamepadInfoMessage : mineInfoMessage, style);
			
			// Vertical distance from the bubble's top to where the tail is drawn, taken from its
			// height and the style's border sizes.
			float yOff = zoomRect.height - style.border.bottom + style.border.top - 4;
			
			Rect triRect = XGUI.GScale(GameGUIManager.instance.zoomInfoTailRect);
			
			triRect.x = r.x + r.width / 2 - triRect.width / 2 + GameGUIManager.instance.zoomInfoTailRect.x;
			triRect.y = zoomRect.y + yOff + GameGUIManager.instance.zoomInfoTailRect.y;
			
			GUI.DrawTexture(triRect, GameGUIManager.instance.zoomInfoBoxTail);
		}
	}
	
	/// <summary>
	/// Shows the encounter at once if nothing is on screen, otherwise queues it for Update; the
	/// icon stays null when the item has no Stats.
	/// </summary>
	public override void OnNewSpeciesEncountered (Item item) {
		EncounterNotification e = new EncounterNotification();
		e.text = item.friendlyName;
		Stats s = item.GetComponent<Stats>();
		if (s) {
			e.icon = s.healthIconBackground;
		}
		if (currentEncounter == null) {
			currentEncounter = e;
			e.startTime = NetworkManager.time;
			NNNewSpecies.instance.SetSpecies(currentEncounter.text, currentEncounter.icon);
			NNNewSpecies.instance.Show();
		} else {
			encounters.Add(e);
		}
	}
	
	EncounterNotification currentEncounter;
	List<EncounterNotification> encounters = new List<EncounterNotification>();
	
	class EncounterNotification {
		public string text;
		public Texture2D icon;
		public float startTime;
	}
}
