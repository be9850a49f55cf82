/*
 * Orbits the camera around a target each LateUpdate. Zoom buttons, scroll, mouse, gamepad or touch
 * input set an orbit distance and a yaw/pitch pair (x, y); when locked, the camera copies the
 * target's rotation instead. A raycast pulls the camera in front of blocking geometry, and the
 * pose is then applied directly or blended from a start pose given to LerpFrom. Awake seeds the
 * angles and zoom target from the starting transform, and Snap places the camera at once at an
 * overhead pitch derived from distance. OnGUI draws a reticle whose height follows the zoom.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Mouse Orbit and Zoom")]
[ExecuteInEditMode]
public class MouseOrbitAndZoomCamera : MonoBehaviour {
    
	/// <summary>
	/// Returns the cached camera, or searches the scene when the cache is null (including a
	/// destroyed object, which Unity compares equal to null); the result is null if no instance
	/// exists.
	/// </summary>
	public static MouseOrbitAndZoomCamera instance {
		get {
			if(_instance == null) {
				_instance = FindObjectOfType(typeof(MouseOrbitAndZoomCamera)) as MouseOrbitAndZoomCamera;
			}
			return _instance;
		}
	}
	private static MouseOrbitAndZoomCamera _instance;

	public bool autoUpdateInEditor = false;
    public Transform target;
    public float distance = 4.5f;
    public float zoomSpeed = 5;
	/// <summary>
	/// Rate for easing back into free orbit after mouse or gamepad look: the blend factor is
	/// seconds since the last look times this, so at 1 the blend takes one second.
	/// </summary>
	private float orbitSpeed = 1;
	public float scrollSpeed = 3;
	/// <summary>
	/// Per-frame rotation smoothing uses t = delta * 50, so any frame longer than 0.02 s reaches
	/// the target angle at once because Quaternion.Lerp clamps t to 1.
	/// </summary>
	internal float lockedOrbitSpeed = 50;
    public float xSpeed = 250;
    public float ySpeed = 120;
    /// <summary>
    /// Pitch limits in degrees, applied through ClampAngle after every input step.
    /// </summary>
    public float yMinLimit = -20;
    public float yMaxLimit = 80;
	/// <summary>
	/// Base pitch for overhead views; Snap and returnToOverheadView use yAngle + 2 * distance, so
	/// 20 + 2 * 4.5 gives 29 degrees.
	/// </summary>
	public float yAngle = 20;
	public float minDistance = 3;
	public float maxDistance = 12;
	/// <summary>
	/// The turret allowance adds Lerp(0, totalTurretSizeDistance * distance / maxDistance,
	/// currentTurretSize / totalTurretSizeMax); with distance 6, max 12 and a size of 6 of 12, that
	/// is Lerp(0, 2, 0.5) = 1 extra unit.
	/// </summary>
	public float totalTurretSizeMax = 12;
	public float totalTurretSizeDistance = 4;
	public OrbitType orbit;

    /// <summary>
    /// Accumulated yaw (x) and pitch (y) in degrees, driven by input and kept between the pitch
    /// limits.
    /// </summary>
    private float x = 0.0f;
    private float y = 0.0f;
	/// <summary>
	/// Yaw that Snap uses, captured from the starting transform in Awake.
	/// </summary>
	public float xAngle = 0;
	public bool workWhenPaused = false;
	/// <summary>
	/// For values other than Always, the value minus one is the Input.GetMouseButton index: 0 left,
	/// 1 right, 2 middle.
	/// </summary>
	public enum OrbitType { Always = 0, OnLeftClick = 1, OnRightClick = 2, OnMiddleClick = 3 };

	public bool lockToTargetRotation = false;
	
	/// <summary>
	/// Degrees added to the target's Euler angles while locked; the z part is dropped because roll
	/// is forced to 0.
	/// </summary>
	public Vector3 lockAngleMod = new Vector3(0, 0, 0);

    [Comment("If ticked, when not mouse looking, return to an overhead view.")]
    public bool returnToOverheadView;

	/// <summary>
	/// Optional component on the same object; while not locked, its aperture moves from
	/// zoomDofAperture at minDistance to normalDofAperture at maxDistance.
	/// </summary>
	DepthOfFieldScatter dofScatter;

	[System.NonSerialized]
	internal Quaternion startRotation;
	
    /// <summary>
    /// NetworkManager.time of the last frame with gamepad or mouse look; free orbit eases back
    /// during the following second.
    /// </summary>
    private float lastLockTime = 0;
    /// <summary>
    /// Layer mask passed to the obstruction raycasts in LateUpdate and Snap; only colliders on
    /// these layers pull the camera in.
    /// </summary>
    public LayerMask cameraDontHitThese;

	/// <summary>
	/// Blend state written by LerpFrom and consumed in LateUpdate until the duration passes.
	/// </summary>
	internal bool lerping = false;
	internal Vector3 lerpStartPosition;
	internal Quaternion lerpStartRotation;
	internal float lerpStartTime;
	internal float lerpDuration;
	
	/// <summary>
	/// SetTotalTurretSize sets the target, and currentTurretSize eases toward it each frame.
	/// </summary>
	int totalTurretSize = 0;
	float currentTurretSize = 0;

	/// <summary>
	/// Distance the zoom buttons jump to and the easing moves toward; scrolling sets it equal to
	/// distance.
	/// </summary>
	float targetDistance = 0;

	/// <summary>
	/// Touch look input read each LateUpdate in touch mode; x is scaled by frame time and y is not.
	/// </summary>
	public Vector2 touch = new Vector2();
	public Vector2 touchSensitivity = new Vector2(0.1f, 0.1f);

	void Start() {
		// Stops physics from turning the camera so only this script sets its rotation.
		if (GetComponent<Rigidbody>()) {
			GetComponent<Rigidbody>().freezeRotation = true;
		}

		// Scales the inspector value once at start, so zoomSpeed read later is six times what was
		// entered. Later calls to Start (editor auto-update, context menu) leave it as it is.
		if(!zoomSpeedScaled) {
			zoomSpeed *= 6;
			zoomSpeedScaled = true;
		}
	}

	private bool zoomSpeedScaled = false;

	void Awake() {
		if(!_instance) {
			// Only the first instance to wake registers itself; later ones leave the cached one in
			// place.
			_instance = this;
		}

		startRotation = transform.rotation;

		var angles = transform.eulerAngles;
		xAngle = x = angles.y;
		// eulerAngles gives 0 to 360, so values above 180 are mapped to negatives for the pitch
		// clamp; for example 350 becomes -10.
		y = angles.x > 180 ? angles.x - 360 : angles.x;

		// Starting the zoom target at the current distance keeps the easing from pulling distance
		// toward 0 on the first frame.
		targetDistance = distance;

		dofScatter = GetComponent<DepthOfFieldScatter>();
	}

	public void Lock() {
		// While locked, LateUpdate copies the target's rotation and ignores look input.
		lockToTargetRotation = true;
	}

	/// <summary>
	/// Reseeds yaw and pitch from the current camera angles so free orbit continues from the locked
	/// view without a jump.
	/// </summary>
	public void Free() {
		var angles = transform.eulerAngles;
		x = angles.y;
		y = angles.x > 180 ? angles.x - 360 : angles.x;

		lockToTargetRotation = false;
	}

	/// <summary>
	/// Blends from the given pose to the computed one over time seconds of real time, so the blend
	/// also runs when the time scale is 0.
	/// </summary>
	public void LerpFrom(Vector3 pos, Quaternion rot, float time) {
		lerping = true;
		
		lerpStartPosition = pos;
		lerpStartRotation = rot;
		lerpStartTime = Time.realtimeSinceStartup;
		lerpDuration = time;
	}

	public void SetTotalTurretSize(int i) {
		totalTurretSize = i;
	}

	/// <summary>
	/// Real time of the previous LateUpdate, used for frame deltas that ignore the time scale.
	/// </summary>
	float lastFrameRealtime = 0;

    public bool useMouseLook {
		get {
			// Same test that enters the mouse-look branch in LateUpdate: fully zoomed in, or mouse
			// look already on.
			return distance <= minDistance || XInput.mouseLook;
		}
	}
	
	private Vector3 focalPosition;
	void LateUpdate() {
		// Capped at one second, so the first frame (lastFrameRealtime 0) or a long stall cannot
		// cause a large jump.
		float delta = Mathf.Min(Time.realtimeSinceStartup - lastFrameRealtime, 1);
		lastFrameRealtime = Time.realtimeSinceStartup;

		// Continues only when a Bestiary exists, or a Level exists and the GUI is neither paused
		// nor in info zoom.
		if((!Bestiary.instance) && (!Level.instance || GameGUIManager.instance.paused || GameGUIManager.instance.infoZoomActive))
			return;

		if(!target) return;
		// In edit mode the camera updates only with autoUpdateInEditor set.
		if(!Application.isPlaying) {
			if(autoUpdateInEditor)
				Start();
			else
				return;
		}

        Quaternion rotation;
        Vector3 lockAngles;
        if (lockToTargetRotation)
        {
            lockAngles = target.rotation.eulerAngles + lockAngleMod;
            rotation = Quaternion.Euler(lockAngles.x, lockAngles.y, 0);
        }
        // Recalculate the rotation if the input state says to
        else
        { 

            // Update DoF
            if (dofScatter)
                dofScatter.aperture = Mathf.Lerp(PerformanceManager.instance.zoomDofAperture, PerformanceManager.instance.normalDofAperture, (distance - minDistance)/(maxDistance - minDistance));

            // Update zoom (with Keyboard/Mouse)
            if (!GameGUIManager.instance || !GameGUIManager.instance.HideObjectGUI())
            {
                // Scrolling moves distance at once, e.g. 0.1 * 30 * (1/60) * 30 = 1.5 units;
                // without scroll, distance eases at t = delta * zoomSpeed * 5, which reaches 1 (an
                // instant jump) for frames over about 6.7 ms at the scaled speed of 30.
                float scroll = XInput.GetAxis("Mouse ScrollWheel");
                // move the target distance to snap the viewport
                if (XInput.GetButtonDown("Zoom In"))
                {
                    // Zoom buttons jump by half the range: with limits 3 and 12 the step is 4.5,
                    // so from 4.5 zoom in gives 3 and zoom out gives 9.
                    targetDistance = Mathf.Clamp(distance - (maxDistance - minDistance) / 2, minDistance, maxDistance);
                }
                else if (XInput.GetButtonDown("Zoom Out"))
                {
                    targetDistance = Mathf.Clamp(distance + (maxDistance - minDistance) / 2, minDistance, maxDistance);
                }
                // immediately respond to changes in the scroll wheel position
                else if (!Mathf.Approximately(scroll, 0))
                    targetDistance = distance = Mathf.Clamp(distance - scroll * zoomSpeed * delta * 30, minDistance, maxDistance);
                // slowly lerp toward the target distance
                else
                    distance = Mathf.Lerp(distance, targetDistance, delta * zoomSpeed * 5);
            }

            // Update view angle (with keyboard/mouse)
            if (workWhenPaused)
            {
                // Always (0) orbits without a button; otherwise the mapped mouse button must be
                // held.
                bool move = (int)orbit == 0 || Input.GetMouseButton((int)orbit - 1);
                if (move)
                {
                    // Mouse and gamepad axes are summed and scaled by a fixed 0.02 per frame, not
                    // by frame time.
                    x += (XInput.GetAxis("Gamepad Look X") + XInput.GetAxis("Mouse X")) * xSpeed * 0.02f;
                    y -= (XInput.GetAxis("Gamepad Look Y") + XInput.GetAxis("Mouse Y")) * ySpeed * 0.02f;
                    y = ClampAngle(y, yMinLimit, yMaxLimit);
                }
                // Set even without movement, so the held angles stay in place.
                rotation = Quaternion.Euler(y, x, 0);
            }

            // Update view angle (with gamepad)
            else if (XInput.inputType == XInput.InputType.GAMEPAD)
            {
                // Gamepad look is scaled by the GUI sensitivity, and the invert setting flips the
                // pitch sign.
                x += XInput.GetAxis("Gamepad Look X") * xSpeed * 0.02f * GameGUIManager.instance.gamepadLookSensitivity;
                y -= XInput.GetAxis("Gamepad Look Y") * ySpeed * 0.02f * GameGUIManager.instance.gamepadLookSensitivity * (GameGUIManager.instance.invertGamepadLook ? -1 : 1);

                y = ClampAngle(y, yMinLimit, yMaxLimit);
                rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(y, x, 0), delta*lockedOrbitSpeed);
                // Recording the look time makes free orbit ease back in afterwards.
                lastLockTime = NetworkManager.time;
            }

            else {
                // Mouse look - with mouse held down by default
				if (XInput.inputType == XInput.InputType.MOUSE && (distance <= minDistance || XInput.mouseLook))
                {
                    // Mouse look locks the cursor and keeps XInput.mouseLook on; the player's
                    // locked view is set only when fully zoomed in.
                    CustomCursor.lockCursor = true;
                    Player.me.lockedView = distance <= minDistance;
                    XInput.mouseLook = true;
                    // Unlike the paused-mode path, mouse deltas here are scaled by frame time and
                    // the GUI sensitivity.
                    x += XInput.GetAxis("Mouse X") * xSpeed * delta * GameGUIManager.instance.mouseSensitivity;
                    y -= XInput.GetAxis("Mouse Y") * ySpeed * delta * GameGUIManager.instance.mouseSensitivity * (GameGUIManager.instance.invertMouseLook ? -1 : 1);
                    y = ClampAngle(y, yMinLimit, yMaxLimit);
                    rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(y, x, 0), delta * lockedOrbitSpeed);
                    
                    lastLockTime = NetworkManager.time;
                }
                else
                {
                    // Outside mouse look, the cursor and the player's locked view are released.
                    CustomCursor.lockCursor = false;
                    Player.me.lockedView = false;

                    // Touch interface view angle (with pad on the screen)
                    if (XInput.inputType == XInput.InputType.TOUCH)
                    {
                        // Touch yaw is scaled by frame time and touch pitch is not.
                        x += touch.x * delta * touchSensitivity.x * GameGUIManager.instance.mouseSensitivity;
                        y -= touch.y * touchSensitivity.y * GameGUIManager.instance.mouseSensitivity * (GameGUIManager.instance.invertMouseLook ? -1 : 1);
                        y = ClampAngle(y, yMinLimit, yMaxLimit);
                    }

                    rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(y, x, 0), delta * lockedOrbitSpeed);
                    // Overhead pitch grows with zoom and is not clamped: at distance 12 it is 20 +
                    // 24 = 44 degrees.
                    if (returnToOverheadView)
                        y = yAngle + 2 * distance;

                    // Within a second of the last look, the rotation blends from the current one
                    // with t rising from 0 to orbitSpeed; after that it takes the exact angles.
                    if (NetworkManager.time - lastLockTime < 1.0f)
                        rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(y, x, 0), (NetworkManager.time - lastLockTime) * orbitSpeed);
                    else
                        rotation = Quaternion.Euler(y, x, 0);
                }
            }
       }

        // Update zoom (with third-person camera rules for obstructions)
        float targetFocalPoint = distance;

		// Pulls the camera back further as turret size grows, scaled by how far out the zoom is.
		targetFocalPoint += Mathf.Lerp(0, totalTurretSizeDistance*distance/maxDistance, currentTurretSize / totalTurretSizeMax);

		RaycastHit hit;
        // Casts from the target backwards along the view direction to find anything between the
        // target and the camera.
        Ray ray = new Ray(target.position, rotation * -Vector3.forward);
		if(Physics.Raycast(ray, out hit, targetFocalPoint, cameraDontHitThese)) {
			// Stops 0.4 short of the hit and never below 0: a hit at 2.0 places the camera at 1.6.
			targetFocalPoint = Mathf.Min(targetFocalPoint, Mathf.Max(0, hit.distance - 0.4f));
		}

        // Update position
        Vector3 position = rotation * new Vector3(0.0f, 0.0f, -targetFocalPoint);
		
		if(target) {
            // The focus point trails the target with t = delta * scrollSpeed, so the camera lags
            // moving targets; it starts at the world origin.
            focalPosition = Vector3.Lerp(focalPosition, target.position, delta*scrollSpeed);
			position += focalPosition;
		}

		if(lerping) {
			
			// The blend ends once the duration passes; on that last frame t exceeds 1, and both
			// Lerp calls clamp it, so the computed pose is reached exactly.
			if(Time.realtimeSinceStartup - lerpStartTime > lerpDuration)
				lerping = false;
			
			float t = (Time.realtimeSinceStartup - lerpStartTime) / lerpDuration;
			transform.rotation = Quaternion.Lerp(lerpStartRotation, rotation, t);
			transform.position = Vector3.Lerp(lerpStartPosition, position, t);
			
		} else {
            transform.rotation = rotation;
            transform.position = position;
        }

		//slowly lerp from the old bit of space we have
		if(!Mathf.Approximately(currentTurretSize, totalTurretSize)) {
			// Turret allowance eases toward its target with t = frame delta.
			currentTurretSize = Mathf.Lerp(currentTurretSize, totalTurretSize, delta);
		}
	}

	/// <summary>
	/// Predicts where the camera would sit for a rotation, using the same distance and turret
	/// allowance as LateUpdate but no obstruction test and no trailing focus.
	/// </summary>
	public Vector3 GetTargetPosition(Quaternion rotation) {
		float targetFocalPoint = distance;
		
		targetFocalPoint += Mathf.Lerp(0, totalTurretSizeDistance*distance/maxDistance, currentTurretSize / totalTurretSizeMax);

		Vector3 position = rotation * new Vector3(0, 0, -targetFocalPoint);
		
		if(target)
			position += target.position;

		return position;
	}

	/// <summary>
	/// Places the camera at once at pitch yAngle + 2 * distance and the Awake yaw, taking the
	/// player's camera target when none is set; unlike LateUpdate, the raycast covers only distance
	/// without the turret allowance.
	/// </summary>
	public void Snap() {
		y = yAngle + 2 * distance;
		
		//Angles
		Quaternion rotation = Quaternion.Euler(y, xAngle, 0);
		
		//Focal point
		float targetFocalPoint = distance;
		
		//If player link, use player parameters
		if(!target) {
			target = Player.me.cameraTarget;
		}
		
		RaycastHit hit;
		Ray ray = new Ray(target.position, rotation * -Vector3.forward);
		if(Physics.Raycast(ray, out hit, distance, cameraDontHitThese)) {
			targetFocalPoint = Mathf.Min(distance, Mathf.Max(0, hit.distance - 0.4f));
		}

		Vector3 position = rotation * new Vector3(0, 0, -targetFocalPoint);

		if(target) {
			position += target.position;
		}

		transform.rotation = rotation;
		transform.position = position;
	}

    /// <summary>
    /// Wraps one turn into range, then clamps: 400 becomes 40, which lies within -20 to 80.
    /// </summary>
    static float ClampAngle (float angle, float min, float max) {
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;			
		return Mathf.Clamp (angle, min, max);
	}

	/// <summary>
	/// Runs Start and one LateUpdate from the inspector; in edit mode LateUpdate only proceeds with
	/// autoUpdateInEditor set and its level checks passing.
	/// </summary>
	[ContextMenu("Set starting point")]
	void applyInEditor() {
		Start();
		LateUpdate();
	}

	public float reticleOffset {
		get {
			// Vertical reticle centre as a fraction of screen height, from 0.2 at minDistance to
			// 0.4 at maxDistance; at 4.5 it is 0.2 + 0.2 * 1.5 / 9 ≈ 0.233.
			return 0.2f + 0.2f * (distance - minDistance) / (maxDistance - minDistance);
		}
	}

	private Player _player;
	/// <summary>
	/// Uses an explicitly assigned player, falling back to Player.me.
	/// </summary>
	public Player player { 
		get { 
			return _player ? _player : Player.me; 
		} 
		set { 
			_player = value; 
		} 
	}
	
	public Rect reticleRect;
	public Texture2D reticleTexture;
	public Texture2D attackReticleTexture;

    /// <summary>
    /// Draws the reticle whenever look is camera-driven (fully zoomed, mouse look or gamepad), but
    /// never in touch mode.
    /// </summary>
    void OnGUI() {
	    if (XInput.inputType == XInput.InputType.TOUCH)
	        return;
        
        // A lower GUI.depth draws on top of OnGUI calls with higher depth values.
        GUI.depth = -10;
		if(distance <= minDistance || XInput.mouseLook || XInput.inputType == XInput.InputType.GAMEPAD) {
            if (!GameGUIManager.instance || !GameGUIManager.instance.HideObjectGUI())
            {
                
                // The scaled rect's x and y act as offsets from a point centred horizontally and
                // at reticleOffset of the screen height.
                Rect r = XGUI.GScale(reticleRect);
                r.x += Screen.width / 2 - r.width / 2;
                r.y += Screen.height * reticleOffset - r.height / 2;

                // when the hovered target can be hit by the current turret's weapon, show the attack reticle
                if (player.interaction.mouseOverTarget && player.currentTurret && player.currentTurret.weapon && (1 << player.interaction.mouseOverTarget.gameObject.layer & (int)player.currentTurret.weapon.affect) != 0)
                    GUI.DrawTexture(r, attackReticleTexture);
                else
                    GUI.DrawTexture(r, reticleTexture);
            }
		}
	}
}
