/// <summary>
/// Draws the local player's minimap and the objects on it. Update stores the camera yaw and player
/// position in shared fields, toggles the large map on the Map button, turns time since that toggle
/// into radarScale, and starts show or hide transitions. DrawRadar, run from GUI code, draws the
/// background, click toggle and north label, and calls DrawRadarGL once no transition is running.
/// DrawRadarGL batches every tracked object into one GL quad pass, and DrawGLPoint places each one
/// in the rotated, player-centred circle.
/// </summary>
public class Radar : UnityEngine.MonoBehaviour {
	public UnityEngine.Texture2D block;
	
	private bool haveShuttle;
	private bool havePlayer;
	
	//limit colour change to this length
	private float underAttackLimit; 
	
	//singleton bits
	private static Radar _instance;
	/// <summary>
	/// Lazily found with FindObjectOfType and cached; stays null when no Radar is in the scene, and
	/// is searched for again on the next access.
	/// </summary>
	public static Radar instance {
		get {
			if (_instance == null)
				_instance = UnityEngine.Object.FindObjectOfType (typeof(Radar)) as Radar;
			return _instance;
		}
	}

	////appearances
	
	private float scaleLength = 1f;
	/// <summary>
	/// Maps seconds since the last map toggle to a size factor for radarPosition; Start stores its
	/// last key time as scaleLength.
	/// </summary>
	public UnityEngine.AnimationCurve radarScaleRamp;
	
	/// <summary>
	/// start scale of the radar (for photos mostly)
	/// </summary>
	private float radarScale = 1.0f;
	internal bool largeMap = false;
	/// <summary>
	/// hide show fields
	/// </summary>
	private float lastChangeTime = -100;
	/// <summary>
	/// Undoes the camera's yaw; set in Update and applied by DrawGLPoint so the camera's facing
	/// points up on the radar.
	/// </summary>
	private UnityEngine.Quaternion cameraRot;
	private bool showing = true;
	private bool lastNN=false;
	public UnityEngine.AnimationCurve radarAppearCurve;
	public UnityEngine.AnimationCurve radarDisappearCurve;
	
	// a bool stating whether we're still in a transition
	private bool transition = false;
	private float transitionTime;
	public UnityEngine.Rect radarPosition;
	
	//side bar
	public UnityEngine.Texture2D radarBG;
	public UnityEngine.Texture2D radarBGUnderAttack;
	public UnityEngine.Texture2D radarBGLarge;

	////radar object colours
	UnityEngine.Vector3 center;
	
	//how long after damage should we flash red on the radar
	public UnityEngine.AnimationCurve underAttackScaleCurve;

	public UnityEngine.Material radarMaterial;

	public UnityEngine.Color fieldColour = UnityEngine.Color.green;
	public UnityEngine.Color plantColour = UnityEngine.Color.green;
	public UnityEngine.Color playerColour = UnityEngine.Color.yellow;
	public UnityEngine.Color shuttleColour = UnityEngine.Color.blue;
	public UnityEngine.Color friendlyColour = UnityEngine.Color.white;
	public UnityEngine.Color enemyColour = UnityEngine.Color.red;
	public UnityEngine.Color enemySpawnerColour = UnityEngine.Color.magenta;
	public UnityEngine.Color turretBaseColour = UnityEngine.Color.grey;
	public UnityEngine.Color otherPlayerColour = UnityEngine.Color.white;
	public UnityEngine.Color researchColour = UnityEngine.Color.cyan;
	public UnityEngine.Color gemColour = UnityEngine.Color.blue;
	public UnityEngine.Color fruitColour = UnityEngine.Color.yellow;
	public UnityEngine.Color seedColour = UnityEngine.Color.yellow;
	public UnityEngine.Color meteorColour = UnityEngine.Color.red;
	
	
	// Use this for initialization
	void Start ()
	{
		useGUILayout = false;
		// Without a local player the component disables itself, so Update stops; DrawRadar still
		// checks havePlayer on its own.
		if (!Player.me) {
			enabled = false;
		}
		
		// Both flags are read only here, so a shuttle or player that appears later is not picked
		// up.
		haveShuttle = (bool)Shuttle.instance;
		havePlayer = (bool)Player.me;

		// Both curves need at least one key, because the last key's time is read directly.
		underAttackLimit = underAttackScaleCurve.keys [underAttackScaleCurve.length - 1].time;
		scaleLength = radarScaleRamp.keys [radarScaleRamp.length - 1].time;
	}

	void Update ()
	{
		if (havePlayer) {
			// get the rotation from the camera
			if (!GameGUIManager.instance.hideGUI) {
				if (UnityEngine.Camera.main && Player.me) {
					// Only the negated yaw is kept, so camera pitch and roll never tilt the radar.
					cameraRot = UnityEngine.Quaternion.Euler (new UnityEngine.Vector3 (0, -UnityEngine.Camera.main.transform.rotation.eulerAngles.y, 0));
					center = Player.me.transform.position;
				}
				if (XInput.GetButtonDown ("Map")) {
					// Resetting the timer replays radarScaleRamp from its start in the new
					// direction.
					lastChangeTime = NetworkManager.time;
					largeMap=!largeMap;
				}
				
				//update the scale
				if (largeMap) {
					radarScale = radarScaleRamp.Evaluate (NetworkManager.time - lastChangeTime);
				} else {
					// Shrinking plays the ramp backwards: with scaleLength 0.5, 0.2 seconds after
					// switching to small the curve is read at 0.3.
					radarScale = radarScaleRamp.Evaluate (scaleLength - (NetworkManager.time - lastChangeTime));
				}
			} else {
				largeMap=false;
			}
			
			//turn on automatically with tutorial
			if (!Level.instance.Started ()) {
				showing = true;
				transition=true;
				transitionTime = NetworkManager.time;
			}
			
			//NN
			if (NNManager.hideRadar && !lastNN) { 
				lastNN=true;
				Hide ();
			} else if (!NNManager.hideRadar && lastNN) {
				lastNN=false;
				Show ();
			}
		}
	}

	/// <summary>
	/// Starts the disappear animation; DrawRadar stops drawing once radarDisappearCurve has run
	/// past its last key.
	/// </summary>
	public void Hide(){
		transition = true;
		showing=false;
		transitionTime=NetworkManager.time;
	}
	
	public void Show(){
		showing=true;
		transition=true;
		transitionTime=NetworkManager.time;
	}

	/// <summary>
	/// All markers go into one GL.QUADS batch; each GL.Color call applies to the quads after it,
	/// and later groups draw over earlier ones, which puts the local player on top.
	/// </summary>
	public void DrawRadarGL ()
	{
		float scale = 1f;
		UnityEngine.Rect releventRadarPos = XGUI.GScale (radarPosition);
		releventRadarPos.width *= radarScale;
		releventRadarPos.height *= radarScale;
		// Flips y to a bottom-left origin: on a 1080-pixel screen a rect at y 20 with height 200
		// moves to y 860.
		releventRadarPos.y = UnityEngine.Screen.height - releventRadarPos.y - releventRadarPos.height;
		UnityEngine.GL.PushMatrix ();
		UnityEngine.GL.LoadOrtho ();
		radarMaterial.SetPass (0);
		UnityEngine.GL.Begin (UnityEngine.GL.QUADS);

		//fields
		UnityEngine.GL.Color (fieldColour);
		// Fields are walked twice, empty ones first and then planted ones, so each group gets its
		// own colour.
		for (int i=0; i<Field.allFields.Count; i++) {
			Field f = Field.allFields [i];
			if (f && !f.plant)
				DrawGLPoint (releventRadarPos, f.transform.position, .5f);
		}
		//plants
		UnityEngine.GL.Color (plantColour);
		for (int i=0; i<Field.allFields.Count; i++) {
			Field f = Field.allFields [i];
			if (f && f.plant)
				DrawGLPoint (releventRadarPos, f.transform.position, .5f);
		}

		//turret bases
		UnityEngine.GL.Color (turretBaseColour);
		for (int i=0; i<TurretBase.allBases.Count; i++) {
			TurretBase tb = TurretBase.allBases [i];
			if (tb && !tb.turret)
				DrawGLPoint (releventRadarPos, tb.transform.position, .5f);
		}
		
		//research items
		UnityEngine.GL.Color (researchColour);
		for (int i=0; i<ResearchItem.allItems.Count; i++) {
			ResearchItem item = ResearchItem.allItems [i];
			if (item)
				DrawGLPoint (releventRadarPos, item.transform.position, .5f);
		}
		
		//gems
		UnityEngine.GL.Color (gemColour);
		for (int i=0; i<Pickup.allGems.Count; i++) {
			Pickup p = Pickup.allGems [i];
			// Inactive pickups, such as ones parked by RecycleManager, are skipped.
			if (p && p.gameObject && p.gameObject.activeInHierarchy)
				DrawGLPoint (releventRadarPos, p.transform.position, .25f);
		}
		
		//icons
		UnityEngine.GL.Color (fruitColour);
		// A pickup flagged as both fruit and seed is drawn twice, with the seed colour ending on
		// top.
		for (int i=0; i<Pickup.allPickups.Count; i++) {
			Pickup p = Pickup.allPickups [i];
			if (p && p.gameObject && p.gameObject.activeInHierarchy)
			if (p.isFruit)
				DrawGLPoint (releventRadarPos, p.transform.position, .25f);
		}
		UnityEngine.GL.Color (seedColour);
		for (int i=0; i<Pickup.allPickups.Count; i++) {
			Pickup p = Pickup.allPickups [i];
			if (p && p.gameObject && p.gameObject.activeInHierarchy)
			if (p.isSeed) 
				DrawGLPoint (releventRadarPos, p.transform.position, .25f);
		}
		
		//enemies
		UnityEngine.GL.Color (enemyColour);
		// AI that fail the enemy test, including destroyed ones, are kept in temp; the live ones
		// are drawn as friendlies after the spawners.
		System.Collections.Generic.IEnumerator<AI> enumerator = AI.allAI.GetEnumerator ();
		
		System.Collections.Generic.List<AI> temp = new System.Collections.Generic.List<AI> ();
		while (enumerator.MoveNext ()) {
			
			if (enumerator.Current && enumerator.Current.isEnemy)
				DrawGLPoint (releventRadarPos, enumerator.Current.transform.position, .5f);
			else {
				temp.Add (enumerator.Current);
			}
				
		}
		UnityEngine.GL.Color (enemySpawnerColour);
		System.Collections.Generic.IEnumerator<Spawner> spawn = Spawner.allSpawners.GetEnumerator ();
		while (spawn.MoveNext ()) {
			
			if (spawn.Current && spawn.Current.isEnemy)
				DrawGLPoint (releventRadarPos, spawn.Current.transform.position, .75f);			
				
		}
		

		//friendlies (this will not draw enemies)
		UnityEngine.GL.Color (friendlyColour);
		for (int i=0; i<temp.Count; i++) {
			AI ai = temp [i];
			if (!ai)
				continue;
			TurretAI tai = ai as TurretAI;
			if (tai && tai.playerMounted)
				continue;
			scale = 1f;
			// Units hit within underAttackLimit seconds pulse: 0.3 seconds after damage the size
			// factor is underAttackScaleCurve at 0.3; otherwise it stays 1.
			if (NetworkManager.time - ai.lastDamageTime <= underAttackLimit)
				scale = underAttackScaleCurve.Evaluate (NetworkManager.time - ai.lastDamageTime);
			DrawGLPoint (releventRadarPos, ai.transform.position, scale * .5f);
		}
		
		if (haveShuttle) {
			UnityEngine.GL.Color (shuttleColour);
			scale = 1f;
			if (NetworkManager.time - Shuttle.instance.stats.lastDamageTime <= underAttackLimit)
				scale = underAttackScaleCurve.Evaluate (NetworkManager.time - Shuttle.instance.stats.lastDamageTime);
			DrawGLPoint (releventRadarPos, Shuttle.instance.transform.position, scale);
		}
		
		if (NetworkManager.connected) {
			//other players
			for (int i=0; i<Player.players.Count; i++) {
				Player p = Player.players [i];
				if (p != Player.me) {
					scale = 1f;
					if (NetworkManager.time - p.lastDamageTime <= underAttackLimit)
						scale = underAttackScaleCurve.Evaluate (NetworkManager.time - p.lastDamageTime);
					// Other players get a two-layer marker: a half-size ring, grey behind light
					// skins and white behind darker ones, under a quarter-size dot in their skin
					// colour.
					if (p.skinColour.grayscale > .7f) {
						UnityEngine.GL.Color (UnityEngine.Color.gray);
					} else {
						UnityEngine.GL.Color (UnityEngine.Color.white);
					}
					DrawGLPoint (releventRadarPos, p.transform.position, scale * .5f);						
					UnityEngine.GL.Color (p.skinColour);
					DrawGLPoint (releventRadarPos, p.transform.position, scale * .25f);
				}
			}
		}
		//meteors
		UnityEngine.GL.Color (meteorColour);
		foreach (Meteor m in Meteor.meteors) {
			if (m) {
				// Meteors shrink as they rise: size 1 at height 16 gives 4 / 4 = 1, and the result
				// is clamped to 0.25..4.
				scale = 4 * m.size / UnityEngine.Mathf.Sqrt (m.transform.position.y);
				if (scale < 0.25f)
					scale = 0.25f;
				if (scale > 4f)
					scale = 4f;
				DrawGLPoint (releventRadarPos, m.transform.position, scale * .5f);
			}
		}
		UnityEngine.GL.Color (playerColour);
		//player (center of the radar)
		scale = 1f;
		
		if (NetworkManager.time - Player.me.lastDamageTime <= underAttackLimit)
			scale = underAttackScaleCurve.Evaluate (NetworkManager.time - Player.me.lastDamageTime);
		
		DrawGLPoint (releventRadarPos, center, scale);
		
		UnityEngine.GL.End ();
		UnityEngine.GL.PopMatrix ();
	}
	
	/// <summary>
	/// Takes the offset from center, turns it by cameraRot, uses the forward axis as screen
	/// vertical and scales it by 2 × XGUI.gscale pixels per unit. Anything not closer than half the
	/// radar width is dropped. With gscale 1, a point 10 units away sits 20 pixels from the centre,
	/// and size 0.5 gives a 2.5-pixel square.
	/// </summary>
	void DrawGLPoint (UnityEngine.Rect r, UnityEngine.Vector3 pos, float size)
	{
		float scale = 2 * XGUI.gscale;
		UnityEngine.Vector3 temp = pos - center;
		temp = cameraRot * temp;
		temp.y = temp.z;
		temp.z = 0;
		temp *= scale;
		
		//trim off anything outside the bounds
		if (temp.magnitude < r.width / 2) {
			float radarSize = 5 * size * XGUI.gscale;
			// Pixel values are divided by the screen size because GL.LoadOrtho maps the screen to
			// 0..1.
			UnityEngine.Rect releventRadarPos = new UnityEngine.Rect ((r.center.x + temp.x - radarSize / 2) / UnityEngine.Screen.width, (1f - (r.center.y - temp.y + radarSize / 2) / UnityEngine.Screen.height), radarSize / UnityEngine.Screen.width, radarSize / UnityEngine.Screen.height);

			UnityEngine.GL.Vertex3 (releventRadarPos.xMin, releventRadarPos.yMin, 0);
			UnityEngine.GL.Vertex3 (releventRadarPos.xMax, releventRadarPos.yMin, 0);
			UnityEngine.GL.Vertex3 (releventRadarPos.xMax, releventRadarPos.yMax, 0);
			UnityEngine.GL.Vertex3 (releventRadarPos.xMin, releventRadarPos.yMax, 0);
		}
	}

	
	/// <summary>
	/// Uses GUI calls, so it must run during OnGUI; it draws nothing without a player, or when the
	/// radar is hidden with no transition running.
	/// </summary>
	public void DrawRadar ()
	{
		if (!havePlayer)
			return;
		//don't draw the radar if we can't have one
		if (!showing && !transition)
			return;
		UnityEngine.Rect releventRadarPos = XGUI.GScale (radarPosition);
		releventRadarPos.width *= radarScale;
		releventRadarPos.height *= radarScale;
		releventRadarPos.y = UnityEngine.Screen.height - releventRadarPos.y - releventRadarPos.height;
		
		UnityEngine.Color c = UnityEngine.Color.white;
		// Bigger maps are more see-through: alpha is 1 at scale 1 and 0.75 at scale 2.
		c.a = 0.5f + 0.5f / radarScale;
		// Saved because the pivot scale and rotation below change GUI.matrix; it is put back at
		// the end.
		UnityEngine.Matrix4x4 temp = UnityEngine.GUI.matrix;
		//are we transitioning visibility
		//increase alpha if big?
		if (transition) {
			float time = NetworkManager.time - transitionTime;
			//bounce away if we're showing
			if (showing) {
				if (time > radarAppearCurve.keys [radarAppearCurve.keys.Length - 1].time) {
					transition = false;
				} else {
					// The floor of 0.01 keeps the scale from reaching zero or going negative.
					time = UnityEngine.Mathf.Max (0.01f, radarAppearCurve.Evaluate (time));
					UnityEngine.GUIUtility.ScaleAroundPivot (new UnityEngine.Vector3 (time, time), releventRadarPos.center);
				}
			} else {
				//hide if we're not showing
				if (time > radarDisappearCurve.keys [radarDisappearCurve.keys.Length - 1].time) {
					transition = false;
					// Leaves before anything is drawn, so the radar stays gone once the hide
					// animation ends.
					return;
				} else {
					time = UnityEngine.Mathf.Max (0.01f, radarDisappearCurve.Evaluate (time));
					UnityEngine.GUIUtility.ScaleAroundPivot (new UnityEngine.Vector3 (time, time), releventRadarPos.center);
				}
			}
		}
		
		UnityEngine.GUI.color = c;
		//click to hide/show
		if (XGUI.Button (releventRadarPos, string.Empty, UnityEngine.GUI.skin.GetStyle ("no background button"))) {
			//hide and show
			largeMap=!largeMap;
			// Clicking the invisible button over the radar toggles its size the same way as the
			// Map button.
			lastChangeTime = NetworkManager.time;
		}
		
		if (radarScale > 1) {
			// Crossfades the backgrounds as the map grows: alpha is (scale - 1) / 3 clamped to
			// 0..1, so at scale 2.5 each texture gets half, and from scale 4 only radarBGLarge
			// shows.
			float alpha = UnityEngine.Mathf.Clamp (radarScale / 3 - 1f / 3f, 0, 1);
			float a2 = 1 - alpha;
			if (a2 > 0) {
				UnityEngine.GUI.color = new UnityEngine.Color (1, 1, 1, a2 * c.a);
				UnityEngine.GUI.DrawTexture (releventRadarPos, radarBG);
			}
			if (alpha > 0) {
				UnityEngine.GUI.color = new UnityEngine.Color (1, 1, 1, alpha * c.a);
				UnityEngine.GUI.DrawTexture (releventRadarPos, radarBGLarge);
			}
			
		} else {
			UnityEngine.GUI.DrawTexture (releventRadarPos, radarBG);
		}

		
		// Markers are drawn only after a transition finishes, so they never scale with the pop
		// animation.
		if (!transition) {
			//draw objects in GL in the foreground (2d gui draws last - this is basically not working right now)
			DrawRadarGL ();
		}
		
		UnityEngine.Vector3 cameraForward = cameraRot * UnityEngine.Vector3.right;
		//eh pretty lazy, do a rotation matrix thing
		UnityEngine.Vector2 n = releventRadarPos.center;
		n.y -= releventRadarPos.height / 2 + 10;
		
		// This is the yaw of the camera's right vector, in degrees. Rotating the label by its
		// negative around the radar centre keeps N pointing north as the camera turns. With
		// cameraRot at identity the angle is 0 and the label is not rotated.
		float angle = UnityEngine.Mathf.Atan2 (cameraForward.z, cameraForward.x);
		angle *= 180 / UnityEngine.Mathf.PI;
		UnityEngine.Matrix4x4 p = UnityEngine.GUI.matrix;
		UnityEngine.GUIUtility.RotateAroundPivot (-angle, releventRadarPos.center);
		UnityEngine.GUI.Label (new UnityEngine.Rect (n.x, n.y, 16 * XGUI.gscale, 16 * XGUI.gscale), "N");
		UnityEngine.GUI.matrix = p;
		
		//reset all
		UnityEngine.GUI.matrix = temp;

	}
	
}
