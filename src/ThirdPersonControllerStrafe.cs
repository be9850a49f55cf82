/*
 * Moves a CharacterController character from keyboard, gamepad or click-target input, or, on
 * remote copies, from networked orientation and direction, and plays legacy Animation clips to
 * match. Update buffers jump presses, then UpdateMovement turns input into desiredDirection,
 * desiredOrientation and a smoothed moveSpeed, and ApplyGravity and ApplyJumping set
 * verticalSpeed. These are summed with in-air and kickback velocity into one Move call, and
 * Animate picks a clip from the measured horizontal velocity. UpdateMovement, ApplyGravity and
 * ApplyJumping read the collision flags left by the previous frame's Move. The immobile flag
 * blocks movement until CompleteMobilise, Wakeup or Revive clears it.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))] 

	public class ThirdPersonControllerStrafe : MonoBehaviour {

	public enum CharacterState {
		Idle = 0,
		Walking = 1,
		Trotting = 2,
		Running = 3,
		Jumping = 4,		
	}
	
	// The speed when walking
	public float walkMaxAnimationSpeed = 0.75f;
	/// <summary>
	/// These caps, like walkMaxAnimationSpeed, clamp clip playback speed in Animate after velocity
	/// is scaled by animationFudgeFactor.
	/// </summary>
	public float trotMaxAnimationSpeed = 1.0f;
	public float runMaxAnimationSpeed = 1.0f;
	public float jumpAnimationSpeed = 1.15f;
	public float landAnimationSpeed = 1.0f;

	public float walkSpeed = 2.0f;
	/// <summary>
	/// Animate compares this to the squared horizontal speed, so the default 4 selects the walk cap
	/// below 2 units per second.
	/// </summary>
	public float trotSpeed = 4.0f;
	/// <summary>
	/// Full-input target speed in UpdateMovement; StopMoving spawns its effect only at 90% of it or
	/// more, e.g. 5.4 with the default 6.
	/// </summary>
	public float runSpeed = 6.0f;
	/// <summary>
	/// Squared in Awake: the default 5 gives 25, so the run clip plays above 5 units per second.
	/// </summary>
	public float runTransitionSpeed = 5.0f;
	/// <summary>
	/// Added to inAirVelocity per second while isMoving; the sum is cleared on every grounded
	/// frame.
	/// </summary>
	public float inAirControlAcceleration = 3.0f;

	/// <summary>
	/// CalculateJumpVerticalSpeed turns 0.5 with gravity 20 into a take-off speed of sqrt(20),
	/// about 4.47.
	/// </summary>
	public float jumpHeight = 0.5f;
	// The gravity for the character
	public float gravity = 20.0f;
	/// <summary>
	/// Lerp factor per second for moveSpeed; at 60 fps, 10 closes about a sixth of the remaining
	/// gap each frame.
	/// </summary>
	public float speedSmoothing = 10.0f;
	/// <summary>
	/// Degrees per second that orientation may turn toward desiredOrientation.
	/// </summary>
	public float rotateSpeed = 2000.0f;
	public float trotAfterSeconds = 3.0f;
	public float runAfterSeconds = 5.0f;
	public float fixedCameraRotateSpeed = 400.0f;
	
	public bool canJump = true;
	
	/// <summary>
	/// ApplyJumping ignores input for this long after lastJumpTime.
	/// </summary>
	private float jumpRepeatTime = 0.05f;
	private float jumpTimeout = 0.15f;
	/// <summary>
	/// IsGroundedWithTimeout still reports grounded for this long after the last grounded frame.
	/// </summary>
	private float groundedTimeout = 0.25f;

	// The current move direction in x-z
	private Vector3 direction = Vector3.zero;
	/// <summary>
	/// Starts far in the past so no press is buffered at start; DidJump resets it to consume the
	/// press.
	/// </summary>
	private float lastJumpButtonTime = -10.0f;
	private float lastJumpTime = -1.0f;	
	
	/// <summary>
	/// Result of the last Move, read by IsGrounded.
	/// </summary>
	private CollisionFlags collisionFlags; 

	public  float speedModifier = 1f;
	// The current x-z move speed
	private float moveSpeed = 0.0f;

	// The current vertical speed
	private float verticalSpeed = 0.0f;

	// Are we jumping? (Initiated with jump button and not grounded yet)
	private bool jumping = false;
	/// <summary>
	/// Input-driven drift added to the move velocity; zeroed whenever the controller is grounded
	/// after Move.
	/// </summary>
	private Vector3 inAirVelocity = Vector3.zero;

	private bool jumpingReachedApex = false;

	/// <summary>
	/// Set only in the direct (non click-to-move) branch, with a 0.1 dead zone; gates in-air
	/// acceleration.
	/// </summary>
	private bool isMoving = false;
	private float lastGroundedTime = 0.0f;
		
	internal Transform cameraTransform;
	
	public bool allowStrafe = true;
	/// <summary>
	/// When true, input moves clickTargetPosition and the character walks toward it instead of
	/// taking the direction directly.
	/// </summary>
	public bool clickToMove = true;
	/// <summary>
	/// Starts true so the character stands still and unanimated until mobilised.
	/// </summary>
	internal bool immobile = true;
	internal MouseOrbitAndZoomCamera cam;

	/// <summary>
	/// Targeting clips are limited to this transform and its children via AddMixingTransform.
	/// </summary>
	public Transform turretAnimMixingTransform;

	/// <summary>
	/// The on clip is set to ClampForever in Awake, so its final pose holds until the off clip
	/// plays.
	/// </summary>
	public void AnimateTargetting(bool on)
	{
		if(on)
		{
			_animation.Play(targettingOn.name);
		}
		else
		{
			_animation.Play(targettingOff.name);
		}
	}

	/// <summary>
	/// Needs MouseOrbitAndZoomCamera.instance set beforehand, since its transform is read here, and
	/// configures clip layers by clip name.
	/// </summary>
	void Awake () {
		immobile = true;

		player = GetComponent<Player>();
		photonView = GetComponent<PhotonView>();
		 
		// Facing, target facing and move direction all start on transform.forward so the character
		// doesn't turn on spawn.
		desiredOrientation = orientation = direction = transform.forward;
		
		runTransitionSpeedSq = runTransitionSpeed*runTransitionSpeed;

		if (!_animation)
			Debug.Log("The character you would like to control doesn't have animations. Moving her might look weird.");
		
		if (!idleAnimation) {
			Debug.Log("No idle animation found.");
		}
		if (!walkAnimation) {
			Debug.Log("No walk animation found. Turning off animations.");
		}
		if (!runAnimation) {
			Debug.Log("No run animation found.");
		}
		if (!jumpAnimation && canJump) {
			Debug.Log("No jump animation found and the character has canJump enabled.");
		}

		controller = GetComponent<CharacterController>();

		cam = MouseOrbitAndZoomCamera.instance;
		cameraTransform = cam.transform;

		// In legacy Animation higher layers take precedence, so die and revive (10) override
		// targeting (6), assault (3) and strafing (2).
		_animation[crabLeft.name].layer = 2;
		_animation[crabRight.name].layer = 2;
		
		_animation[assaultOff.name].layer = 3;
		_animation[assaultOff.name].speed = 2;

		_animation[assaultOn.name].layer = 3;
		_animation[assaultOn.name].speed = 2;
		_animation[assaultOn.name].wrapMode = WrapMode.ClampForever;

		_animation[targettingOn.name].AddMixingTransform(turretAnimMixingTransform);
		_animation[targettingOn.name].layer = 6;
		_animation[targettingOn.name].blendMode = AnimationBlendMode.Blend;
		_animation[targettingOn.name].wrapMode = WrapMode.ClampForever;
		_animation[targettingOn.name].speed = 2;
		

		_animation[targettingOff.name].AddMixingTransform(turretAnimMixingTransform);
		_animation[targettingOff.name].layer = 6;
		_animation[targettingOff.name].blendMode = AnimationBlendMode.Blend;
		_animation[targettingOff.name].speed = 2;
		

		_animation[wakeUp.name].layer = 0;
		_animation[dieAnim.name].layer = 10;
		_animation[reviveAnim.name].layer = 10;


		if(allowStrafe)
			cam.Free();

		// Starting the target at the current position gives click-to-move zero distance, so
		// nothing moves until input.
		clickTargetPosition = transform.position;

		// Cached so Update can test it before reading Shop.instance.selectedCategory.
		haveShop = Shop.instance != null;
	}

	public float currentMoveSpeed {
		get { return moveSpeed; }
	}
	public void StopMoving() {
		// A target 0.1 units ahead stays inside the 1.5-unit slowdown radius; the stopping flag
		// forces desired speed to 0 and is also sent to remote copies.
		clickTargetPosition = transform.position + direction.normalized*0.1f;
		stopping = true;
		
		if(currentVelocity.magnitude >= runSpeed*0.9f && IsGroundedWithTimeout())
		{		
			RecycleManager.instance.InstantiateGameObject(stopMovingEffect, stopEffectPosition.transform.position, stopEffectPosition.transform.rotation);
		}
	}

	/// <summary>
	/// Play, Sample, Stop poses the model at the first frame of wakeUp without leaving the clip
	/// running.
	/// </summary>
	public void Die()
	{
		immobile = true;
		StopMoving();

			_animation.Stop();
			_animation.Play(wakeUp.name);
			_animation.Sample();
			_animation.Stop();
		
	}

	/// <summary>
	/// Unlike Mobilise, movement is restored at once rather than after the clip finishes.
	/// </summary>
	public void Revive()
	{
			_animation.Play(wakeUp.name);			
			CompleteMobilise();
	}

	public void Immobilise()
	{
		immobile = true;
		StopMoving();
			_animation.Play(wakeUp.name);
			_animation.Sample();
			_animation.Stop();
	}
	
	/// <summary>
	/// Reads must follow the write order exactly: orientation, stopping, direction. Received
	/// vectors are smoothed toward in UpdateMovement, while stopping applies directly.
	/// </summary>
	public void SerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if(stream.isWriting)
		{
			stream.SendNext(desiredOrientation);
			stream.SendNext(stopping);
			stream.SendNext(desiredDirection);
		}
		else
		{
			networkOrientation = (Vector3)stream.ReceiveNext();
			stopping = (bool)stream.ReceiveNext();
			networkDirection = (Vector3)stream.ReceiveNext();
		}
	}

	public void Mobilise()
	{
			_animation.Play(wakeUp.name);
			// Invoke calls by method name after the wakeUp clip length, so renaming
			// CompleteMobilise would silently stop this.
			Invoke("CompleteMobilise", _animation[wakeUp.name].length);
	}
	
	public void CompleteMobilise()
	{
		immobile = false;
	}
	
	
	/// <summary>
	/// Clears speeds and the target but leaves direction and kickbackVelocity as they are.
	/// </summary>
	public void ResetMovement()
	{
		moveSpeed = 0;
		inAirVelocity = Vector3.zero;
		verticalSpeed = 0;

		desiredOrientation = orientation = transform.forward;
		clickTargetPosition = transform.position;
	}

	public void Wakeup()
	{
		_animation.Play(wakeUp.name);
		immobile = false;
		StopMoving();
	}

	void OnEnable()
	{
		// Resetting the target keeps a re-enabled character from walking back to a stale click
		// position.
		clickTargetPosition = transform.position;
		orientation = transform.forward;

		

		
	}

	void UpdateMovement ()
	{		
		float currentRotateSpeed = rotateSpeed;

		if(!NetworkManager.connected || photonView.isMine) // OWNED PLAYER INPUTS
		{
			// Defaults to last frame's direction so branches that set nothing keep it.
			desiredDirection = direction;
			float v = 0;
			float h = 0;
			if(player.splitScreenPlayer2)
			{
				v = XInput.GetAxis("P2 Gamepad Vertical");
				h = XInput.GetAxis("P2 Gamepad Horizontal");
			}
			else
			{
				if(XInput.inputType == XInput.InputType.MOUSE)
				{
					v = XInput.GetAxis("Vertical");
					h = XInput.GetAxis("Horizontal");
				}
				else if(XInput.inputType == XInput.InputType.GAMEPAD)
				{
					v = XInput.GetAxis("Gamepad Vertical");
					h = XInput.GetAxis("Gamepad Horizontal");
				}

			}

			
			
			// when using fixed camera rotate my character around
			if(player.lockedView)
				currentRotateSpeed = fixedCameraRotateSpeed;
			
			if(immobile)
			{
				desiredDirection = Vector3.zero;
				desiredOrientation = orientation;
			}
			else if(clickToMove)
			{
				if(Mathf.Abs(v) > 0.01f || Mathf.Abs(h) > 0.01f)
				{
					stopping = false;
					
					Vector3 forward = cameraTransform.forward;
					forward.y = 0;
					forward = forward.normalized;
					// Forward rotated 90 degrees clockwise seen from above: forward (0,0,1) gives
					// right (1,0,0).
					Vector3 right = new Vector3(forward.z, 0, -forward.x);

					keyMove = true;
					// Rebuilt every frame up to one unit ahead per axis, so held keys keep the
					// target moving; v=1, h=0 puts it one unit along camera forward.
					clickTargetPosition = transform.position + h*right + v*forward;

				}
				else if(keyMove)
				{
					// Only releasing keys triggers a stop; mouse-set targets are left to run out.
					StopMoving();
					keyMove = false;
				}

				if(stopping == false)
				{
					desiredDirection = clickTargetPosition - transform.position;
					desiredDirection.y = 0;
					// Clamped to unit length, so speed falls inside one unit of the target: 0.5
					// units away gives magnitude 0.5.
					if(desiredDirection.magnitude > 1f) desiredDirection = desiredDirection.normalized;
				
					if(desiredDirection != Vector3.zero)
					{
						if(v < 0 && player.lockedView)
						{
							// In locked view, pulling back faces opposite the movement so the
							// character walks backward.
							desiredOrientation = Quaternion.Euler(new Vector3(0, 180, 0)) * desiredDirection;
						}
						else
						{
							desiredOrientation = desiredDirection;
						}
					}
					else
					{
						// A zero direction keeps the current facing rather than turning toward
						// nothing.
						desiredOrientation = orientation;
					}
				}
			}
			else
			{
				stopping = false;

				Vector3 forward = cameraTransform.forward;
				forward.y = 0;
				forward = forward.normalized;
				Vector3 right = new Vector3(forward.z, 0, -forward.x);
			
				//slow backward movement
				if(slowBackwards && v < -0.1f)
				{
					// Both axes halve, e.g. v=-1, h=0.6 becomes -0.5, 0.3.
					v /= 2f;
					h /= 2f;
				}

				isMoving = Mathf.Abs (h) > 0.1f || Mathf.Abs (v) > 0.1f;

				if(allowStrafe)
				{
					// Diagonal input can exceed length 1; desiredSpeed is clamped to 1 below.
					desiredDirection = h * right + v * forward;
				}
				else
				{
					desiredDirection = v * forward;
				}
			
				if(allowStrafe)
				{
					if(Mathf.Abs(v) > 0.1f || Mathf.Abs(h) > 0.1f)
						desiredOrientation = (Mathf.Abs(v) + Mathf.Abs(h)) * forward; // refocus when moving forwards, backwards or left and right simultaniously
				}
				else
				{
					// Tank-style turn about Y by h*speed*deltaTime degrees from camera forward,
					// e.g. h=1, 2000 and 0.016 s give 32 degrees.
					desiredOrientation = Quaternion.Euler(new Vector3(0, h * currentRotateSpeed * Time.deltaTime)) * forward;
				}
			}
		}
		else // NON OWNED PLAYER INPUTS
		{
			// Closes deltaTime*sendRate of the gap each frame: a sendRate of 20 at 60 fps closes a
			// third.
			desiredOrientation = Vector3.Lerp(desiredOrientation, networkOrientation, Time.deltaTime * PhotonNetwork.sendRate);
			desiredDirection= Vector3.Lerp(desiredDirection, networkDirection, Time.deltaTime * PhotonNetwork.sendRate);

		}
		
		// Turns at most currentRotateSpeed degrees per second; normalising keeps a unit vector for
		// LookRotation.
		orientation = Vector3.RotateTowards(orientation, desiredOrientation, currentRotateSpeed * Mathf.Deg2Rad * Time.deltaTime, 1000).normalized;
		direction = desiredDirection;
		
	
		float dotProduct = Vector3.Dot(orientation, direction);
		// Movement more than 90 degrees from facing plays clips in reverse in Animate.
		if(dotProduct < 0)
			backWalk = true;
		else
			backWalk = false;

		//modified smoothing for animations
		var modifiedSpeedSmoothing = speedSmoothing*Time.deltaTime;

		float desiredSpeed = Mathf.Min(desiredDirection.magnitude, 1.0f);
		
		if(stopping)
			desiredSpeed = 0f;

		_characterState = CharacterState.Idle;	

		
		var distanceVector = (clickTargetPosition - transform.position).magnitude;
		

		
		if(clickToMove && !keyMove)
		{
			// Within 1.5 units of a mouse target, speed halves to ease arrival.
			if (distanceVector < 1.5f) 
			{
				desiredSpeed /= 2;
			
			}
		}

		
		desiredSpeed *= runSpeed;
		// Always Running here; Animate chooses clips from measured velocity, not this state.
		_characterState = CharacterState.Running;

		// Pick speed modifier
		desiredSpeed *= speedModifier;

		// Smooth the speed based on the current target direction
		moveSpeed = Mathf.Lerp(moveSpeed, desiredSpeed, modifiedSpeedSmoothing);
		
		if(isMoving)
		{
			inAirVelocity += (desiredDirection.normalized * Time.deltaTime * inAirControlAcceleration);
		}

		// Downward kickback is dropped on the ground so it doesn't press into the floor.
		if(IsGrounded() && kickbackVelocity.y < 0)
			kickbackVelocity.y = 0;
	}

	void ApplyJumping ()
	{
		// Prevent jumping too fast after each other
		if(NetworkManager.connected && !photonView.isMine)
		{
			return;
		}

		// NetworkManager.time is used for both press and jump timestamps.
		if (lastJumpTime + jumpRepeatTime > NetworkManager.time)
			return;
	
		if (IsGrounded() && !immobile && canJump && NetworkManager.time < lastJumpButtonTime + jumpTimeout) {
			// Jump
			// - Only when pressing the button down
			// - With a timeout so you can press the button slightly before landing
			verticalSpeed = CalculateJumpVerticalSpeed (jumpHeight);
			_animation.Play (jumpAnimation.name);
			// Animate holds off the idle crossfade until this clip length has passed.
			landAnimTime = Time.time + _animation[jumpAnimation.name].length; 
			// Reaches this class's own DidJump, which sets jumping and consumes the buffered
			// press.
			SendMessage("DidJump", SendMessageOptions.DontRequireReceiver);
			
		}
	}
	
	private void ApplyGravity () {

		if (jumping && !jumpingReachedApex && verticalSpeed <= 0.0f) {
			jumpingReachedApex = true;
			SendMessage("DidJumpReachApex", SendMessageOptions.DontRequireReceiver);
		}
		
		if (IsGrounded()) {
			// Landing faster than 5 units per second downward plays the land clip and effect.
			if(verticalSpeed < -5)
			{
				_animation.Play(landAnimation.name);
				landAnimTime = Time.time + _animation[landAnimation.name].length; 

				RecycleManager.instance.InstantiateGameObject(landEffect, landEffectPosition.transform.position, landEffectPosition.transform.rotation);
			}
			verticalSpeed = 0.0f;
				
		}		
		else {
			// At 50 fps, gravity 20 removes 0.4 units per second each frame.
			verticalSpeed -= gravity * Time.deltaTime;
		}
	}

	private float CalculateJumpVerticalSpeed (float targetJumpHeight) {
		// From the jump height and gravity we deduce the upwards speed for the character to reach at the apex.
		return Mathf.Sqrt (2 * targetJumpHeight * gravity);
	}

	private void DidJump () {

		jumping = true;
		jumpingReachedApex = false;
		lastJumpTime = NetworkManager.time;
		lastJumpButtonTime = -10;		
		
		_characterState = CharacterState.Jumping;	
	}

	void Animate ()
	{
		float animTweenDuration = 0.1f;
		// Measured velocity after collisions, so blocked movement reads as standing.
		Vector3 velocity = controller.velocity;
		velocity.y = 0;
		
		if (_animation && !immobile) {
			// Horizontal speed under about 0.32 is treated as standing.
			if (velocity.sqrMagnitude < 0.1f) {
					//leave land animation to play fully (4 seconds quite slow)
					if(Time.time > landAnimTime)
						_animation.CrossFade(idleAnimation.name, animTweenDuration);
			}
			else {			
				// Moving cancels any landing hold.
				landAnimTime = 0;
				
				float backwards = 1.0f;
				if(backWalk)
					backwards = -1.0f;

				if (velocity.sqrMagnitude < 0.1f) {
					_animation[backwalkAnimation.name].speed = backwards * Mathf.Clamp(animationFudgeFactor*velocity.magnitude, 0, walkMaxAnimationSpeed);
					_animation.CrossFade(backwalkAnimation.name, animTweenDuration);
				}
				else if(velocity.sqrMagnitude < trotSpeed) {
					// Clip speed is fudge*speed clamped: 1.5 units per second with fudge 1 gives
					// min(1.5, 0.75) = 0.75.
					_animation[walkAnimation.name].speed = backwards * Mathf.Clamp(animationFudgeFactor*velocity.magnitude , 0, walkMaxAnimationSpeed);
					_animation.CrossFade(walkAnimation.name, animTweenDuration);	
				}
				else if (velocity.sqrMagnitude < runTransitionSpeedSq) {						
						// Between trot and run thresholds, e.g. speed 3 (squared 9, between 4 and
						// 25), walk plays with the trot cap.
						_animation[walkAnimation.name].speed = backwards * Mathf.Clamp(animationFudgeFactor*velocity.magnitude, 0, trotMaxAnimationSpeed);
						_animation.CrossFade(walkAnimation.name, animTweenDuration);						
				}	
				else {
						_animation[runAnimation.name].speed = backwards * Mathf.Clamp(animationFudgeFactor*velocity.magnitude, 0, runMaxAnimationSpeed);
						_animation.CrossFade(runAnimation.name, animTweenDuration);						
				}	
			}	
		}		
	}

	public void KickBack(Vector3 vec)
	{
		// Impulses add up and decay each Update.
		kickbackVelocity += vec;
	}

	public void Update() {
		
		
		if(!NetworkManager.connected || photonView.isMine) // OWNED PLAYER INPUTS
		{

			
			if(player.splitScreenPlayer2)
			{
				if (XInput.GetButtonDown("P2 Jump")) {
					lastJumpButtonTime = NetworkManager.time;
				}
			}
			else //regular single player (2 player non split screen not supported)
			{
				if (XInput.GetButtonDown("Jump")) {
					// A Jump press in the same frame as Shop Purchase, with a shop category
					// selected, is ignored.
					if(XInput.GetButtonDown("Shop Purchase") && haveShop && Shop.instance.selectedCategory != null) //prevent jump from interfering with shop purchase button
						;
					else
						lastJumpButtonTime = NetworkManager.time;
				}
				
			}
		}
		
		UpdateMovement();
		
		ApplyGravity ();
		ApplyJumping ();
		
		var velocity = direction * moveSpeed + new Vector3 (0, verticalSpeed, 0) + inAirVelocity + kickbackVelocity;
		
		currentVelocity = velocity;
 
		// Per-second velocity becomes this frame's displacement; currentVelocity keeps the
		// per-second value for StopMoving.
		velocity *= Time.deltaTime;
		
		collisionFlags = controller.Move(velocity);
		
		Animate();
		
		// LookRotation needs a non-zero vector.
		if(orientation.sqrMagnitude != 0)
			transform.rotation = Quaternion.LookRotation(orientation);
		
		// We are in jump mode but just became grounded
		if (IsGrounded()) {
			lastGroundedTime = NetworkManager.time;
			inAirVelocity = Vector3.zero;		
			if (jumping) {
				jumping = false;
				SendMessage("DidLand", SendMessageOptions.DontRequireReceiver);

				
			}
		}

		// Decays toward zero by deltaTime*kickbackDecaySpeed per frame; Lerp clamps the factor at
		// 1.
		kickbackVelocity = Vector3.Lerp(kickbackVelocity, Vector3.zero, Time.deltaTime * ObjectManager.instance.kickbackDecaySpeed);
	}
			
			
	private void OnControllerColliderHit (ControllerColliderHit hit) {
	if (hit.moveDirection.y > 0.01f) 
		return;
		}
	
	private float GetSpeed () {
			return moveSpeed;
		}
		
	private bool IsJumping () {
			return jumping;
		}
	
	private bool IsGrounded () {
		return (collisionFlags & CollisionFlags.CollidedBelow) != 0;
	}
	
	private Vector3 GetDirection () {
			return direction;
		}
	
	private bool IsMoving () {
			// Reads the main axes only: 0.3 and 0.3 sum to 0.6 and count as moving.
			return Mathf.Abs( XInput.GetAxisRaw("Vertical") ) + Mathf.Abs( XInput.GetAxisRaw("Horizontal") ) > 0.5;
		}
		
	private bool HasJumpReachedApex () {
			return jumpingReachedApex;
		}
	

	private bool IsGroundedWithTimeout () {
			return lastGroundedTime + groundedTimeout > NetworkManager.time;
		}


	
	
	
	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor.
	/// </summary>
	void Reset () {
		gameObject.tag = "Player";
	}

	bool haveShop;

	CharacterController controller;

	Vector3 desiredOrientation;
	/// <summary>
	/// Facing applied to the transform, turned gradually toward desiredOrientation.
	/// </summary>
	Vector3 orientation;

	
	public Transform stopEffectPosition;
	public Transform landEffectPosition;

	PhotonView photonView;

	public AnimationClip idleAnimation;
	public AnimationClip walkAnimation;
	public AnimationClip runAnimation;
	public AnimationClip jumpAnimation;
	public AnimationClip landAnimation;
	public AnimationClip backwalkAnimation;
	public AnimationClip crabLeft;
	public AnimationClip crabRight;
	public AnimationClip assaultOn;
	public AnimationClip assaultOff;
	public AnimationClip targettingOn;
	public AnimationClip targettingOff;
	public AnimationClip targettingActive;
	public AnimationClip wakeUp;
	public AnimationClip dieAnim;
	public AnimationClip reviveAnim;
	
	

	public Animation _animation;

	public CharacterState _characterState;

	
	public bool clickRun = false;
	
	public GameObject stopMovingEffect;
	public GameObject landEffect;
	
	public bool slowBackwards = false;
	
	public Vector3 clickTargetPosition;

	Player player;

	bool backWalk = false;
	
	public bool keyMove = false, stopping = false;
	
	public float animationFudgeFactor = 1.0f;

	

	/// <summary>
	/// Not normalised; its length, capped at 1, is the fraction of runSpeed.
	/// </summary>
	Vector3 desiredDirection;
	
	Vector3 networkOrientation = Vector3.zero;
	Vector3 networkDirection = Vector3.zero;

	float landAnimTime;

	float runTransitionSpeedSq;

	Vector3 kickbackVelocity = Vector3.zero;
	
	internal Vector3 currentVelocity = Vector3.zero;
 	}
