/*
 * Wraps Unity's Input in one static facade that answers differently for mouse, touch and gamepad
 * modes. In touch mode, axes and Fire1 come from the static input, scroll, fireDown and fireHeld
 * fields, and pointer positions come from Interaction's tracked touches. In mouse mode, axes, keys
 * and buttons read as idle while UICamera has input focus. In mouse and gamepad modes, the trigger
 * flags are merged into Fire1 and Deploy. The menu direction properties turn analog axes into
 * one-shot presses using latches. Each read of them changes their state, so they should be read
 * once per frame. disableGamepad overrides every mode check and forces mouse behaviour.
 */
using UnityEngine;

public class XInput
{
	public enum InputType { MOUSE, TOUCH, GAMEPAD }
	
	public const float DEAD_ZONE = .2f;
	public const float PINCH_SCALE = -5f;
	
	/// <summary>
	/// Nothing in this class assigns these fields; they are only read here as the touch-mode and
	/// trigger sources.
	/// </summary>
	public static bool jumpDown;
	public static bool jumpHeld;
	public static bool fireDown;
	public static bool fireHeld;
	public static bool mouseLook;
	public static bool mouseLookToggle;
	public static float scroll;
	
	public static bool triggerDown;
	public static bool triggerUp;
	public static bool triggerHeld;
	
	public static bool trigger2Down;
	public static bool trigger2Up;
	public static bool trigger2Held;
	
	private static Vector3 _mousePositionFire;
	private static Vector3 _mousePositionOther;
	public static Vector3 mousePosition
	{
		get
		{
			// Gamepad and mouse-look aim at a reticle point; on a 1080-pixel-high screen with
			// reticleOffset 0.2 the point is at height 864.
			if( inputType == InputType.GAMEPAD || mouseLook )
			{
				if( MouseOrbitAndZoomCamera.instance )
					return new Vector3( Screen.width/2f, Screen.height*( 1f - MouseOrbitAndZoomCamera.instance.reticleOffset ), 0 );
				return new Vector3( Screen.width/2f, Screen.height*.8f, 0 );
			}
		
			if( Player.me && Player.me.lockedView )
				return new Vector3( Screen.width/2f, Screen.height*.8f, 0 );
		
			return Input.mousePosition;
		}
	}
	
	public static Vector3 mousePositionFire
	{
		get
		{
			// When the fire touch is not set, the last stored position is returned, so aiming
			// holds where the finger lifted.
			if( inputType == InputType.TOUCH )
			{
				if( Interaction.instance.fireTouchSet )
					_mousePositionFire = Interaction.instance.fireTouch.position;
				return _mousePositionFire;
			}
			return Input.mousePosition;
		}
	}
	
	public static Vector3 mousePositionOther
	{
		get
		{
			if( inputType == InputType.TOUCH )
			{
				if( Interaction.instance.moveTouchSet )
					_mousePositionOther = Interaction.instance.moveTouch.position;
				return _mousePositionOther;
			}
			return Input.mousePosition;
		}
	}
	public static Vector3 input;
	
	public static float GetAxisRaw( string name )
	{
		// In touch mode, only Horizontal and Vertical are answered, clamped to ±1; every other
		// axis name returns 0.
		if( inputType == InputType.TOUCH )
		{
			switch( name )
			{
				case "Horizontal": return Mathf.Clamp( input.x, -1f, 1f );
				case "Vertical": return Mathf.Clamp( input.y, -1f, 1f );
			}
			return 0;
		}
		
		if( inputType == InputType.MOUSE && UICamera.inputHasFocus )
			return 0;
		return Input.GetAxisRaw(name);
	}
	
	public static int touchCount
	{
		get{ return Input.touchCount; }
	}
	
	public static Touch[] touches
	{
		get{ return Input.touches; }
	}
	
	public static bool GetMouseButtonDown( int num )
	{
		// In touch mode the button number is ignored and only a lone finger counts, so a
		// two-finger gesture never reads as a click; gamepad mode always returns false.
		return
			( inputType == InputType.TOUCH && Input.touchCount == 1 && Input.touches[0].phase == TouchPhase.Began ) ||
			(inputType == InputType.MOUSE && Input.GetMouseButtonDown(num));
	}
	public static bool GetMouseButtonUp( int num )
	{
		return
			( inputType == InputType.TOUCH && Input.touchCount == 1 && Input.touches[0].phase == TouchPhase.Ended ) ||
			(inputType == InputType.MOUSE && Input.GetMouseButtonUp(num));
	}
	public static bool GetMouseButton( int num )
	{
		return
			( inputType == InputType.TOUCH && Input.touchCount == 1 && ( Input.touches[0].phase == TouchPhase.Moved || Input.touches[0].phase == TouchPhase.Stationary ) ) ||
			(inputType == InputType.MOUSE && Input.GetMouseButton(num));
	}
	
	public static bool GetKeyUp( KeyCode code )
	{
		if( inputType == InputType.MOUSE && UICamera.inputHasFocus ) return false;
		return Input.GetKeyUp(code);
	}
	public static bool GetKeyDown( KeyCode code )
	{
		if( inputType == InputType.MOUSE && UICamera.inputHasFocus ) return false;
		return Input.GetKeyDown(code);
	}
	public static bool GetKey( KeyCode code )
	{
		if( inputType == InputType.MOUSE && UICamera.inputHasFocus ) return false;
		return Input.GetKey(code);
	}
	
	/// <summary>
	/// The dead zone is removed and the rest is rescaled to the full range: 0.6 becomes
	/// (0.6−0.2)/0.8 = 0.5, ±0.1 becomes 0, and 1 stays 1.
	/// </summary>
	private static float DeadZone( float f )
	{
		if( Mathf.Abs( f ) < DEAD_ZONE )
			return 0;
		return Mathf.Lerp( 0, Mathf.Sign(f), (Mathf.Abs(f)-DEAD_ZONE)/(1f-DEAD_ZONE) );
	}
	
	public static bool PressAnywhere()
	{
		if( inputType == InputType.MOUSE )
		{
			if( UICamera.inputHasFocus )
				return false;
			
			// Presses of the Horizontal and Vertical buttons are excluded so movement keys don't
			// count as pressing anywhere.
			bool press = Input.GetMouseButtonUp( 0 ) ||
				( Input.anyKeyDown && !Input.GetButtonDown( "Horizontal" ) && !Input.GetButtonDown( "Vertical" ) );
			return press;
		}
		else
		{
			// A touch already used by the GUI this frame does not count.
			if( McTools.guiTouchConsumed == Time.frameCount )
				return false;
			return fireDown;
		}
	}
	
	public static float GetAxis( string name )
	{
		float f = 0;

		if( inputType == InputType.TOUCH )
		{
			switch( name )
			{
				case "Horizontal": f = DeadZone( input.x ); break;
				case "Vertical": f = DeadZone( input.y ); break;
				// Pinch scroll is inverted and amplified, so a scroll of 0.1 gives −0.5, clamped
				// to ±1.
				case "Mouse ScrollWheel": f = Mathf.Clamp( scroll * PINCH_SCALE, -1, 1 ); break;
			}
		}
		else
		{
			if( inputType == InputType.MOUSE && UICamera.inputHasFocus ) return 0;
			
			if( name == "Mouse ScrollWheel" )
			{
				// Zoom buttons return ±5, well outside the usual ±1 wheel range, to give a
				// stronger zoom step.
				if( Input.GetButtonDown( "Zoom In" ) )
					return 5;
				else if( Input.GetButtonDown( "Zoom Out" ) )
					return -5;
			}
			return Input.GetAxis(name);
		}
		return f;
	}
	
	public static bool GetButton( string name )
	{
		if( inputType == InputType.TOUCH )
		{
			switch( name )
			{
				case "Fire1": return fireHeld;
				default: return false;
			}
		}
		if( inputType == InputType.MOUSE && UICamera.inputHasFocus ) return false;
		
		// Trigger flags let an analog trigger act as Fire1 and the second trigger as Deploy, in
		// addition to the mapped buttons.
		if( name == "Fire1" && triggerHeld )
			return true;
		
		if( name == "Deploy" && trigger2Held )
			return true;
		
		return Input.GetButton(name);
	}
	
	public static bool GetButtonDown( string name )
	{
		if( inputType == InputType.TOUCH )
		{
			switch( name )
			{
				case "Fire1": return fireDown;
				default: return false;
			}
		}
		if( inputType == InputType.MOUSE && UICamera.inputHasFocus ) return false;
		
		if( name == "Fire1" && triggerDown )
			return true;
			
		if( name == "Deploy" && trigger2Down )
			return true;
		
		return Input.GetButtonDown(name);
	}
	
	public static bool GetButtonUp( string name )
	{
		// This has no touch branch, so in touch mode it falls through to the trigger flags and
		// Input.GetButtonUp.
		if( inputType == InputType.MOUSE && UICamera.inputHasFocus ) return false;
		
		if( name == "Fire1" && triggerUp )
			return true;
		
		if( name == "Deploy" && trigger2Up )
			return true;
		
		return Input.GetButtonUp(name);
	}
	
//XGUI controls
	private static bool downRelease=true;
	private static bool leftRelease=true;
	private static bool rightRelease=true;
	private static bool upRelease=true;
	private static float lastMenuDownAxis=0;
	private static float lastMenuUpAxis=0;
	private static float lastMenuLeftAxis=0;
	private static float lastMenuRightAxis=0;
	
	public static void GamepadMenuCheck()
	{
		// Each call reads menuDown and menuUp once, so it advances their latches, and selectIndex
		// is then clamped into [0, maxIndex].
		if( menuDown ) XGUI.GamepadDown();
		if( menuUp ) XGUI.GamepadUp();
		XGUI.menuSelect = GetButtonUp( "Menu Select" );
		
		if( XGUI.selectIndex < 0 ) XGUI.selectIndex = 0;
		if( XGUI.selectIndex > XGUI.maxIndex ) XGUI.selectIndex = XGUI.maxIndex;
	}
	
	/// <summary>
	/// Only the remembered axis values are reset; the release latches keep their state.
	/// </summary>
	public static void ClearGamepad()
	{
		lastMenuDownAxis = 0;
		lastMenuUpAxis = 0;
		lastMenuLeftAxis = 0;
		lastMenuRightAxis=0;
	}
	
	public static bool menuDown
    {
      get {
      	float a = Input.GetAxis("Menu Vertical");
		
		// A down press fires when the axis is negative, lower than the previous read, and the
		// down, left and right latches are all released. For example, −0.3 fires, −0.6 is blocked
		// by the latch, −0.4 releases the latch because it rose, and −0.7 fires again.
		if( a < -.0001f && a < lastMenuDownAxis && downRelease && leftRelease && rightRelease )
		{
			lastMenuDownAxis = a;
			downRelease=false;
			return true;
		}
		else
		{
			if( a > lastMenuDownAxis || a>0 ) downRelease = true;
		}
		lastMenuDownAxis = a;
		return false; }
    }
	
	public static bool menuUp
    {
      get {
      	float a = Input.GetAxis("Menu Vertical");
		
		if( a > .0001f && a > lastMenuUpAxis && upRelease && leftRelease && rightRelease )
		{
			lastMenuUpAxis = a;
			upRelease=false;
			return true;
		}
		else
		{
			if( a < lastMenuUpAxis || a<0 ) upRelease = true;
		}
		lastMenuUpAxis = a;
		return false; }
    }
	
	public static bool menuLeft
    {
      get {
      	float a = Input.GetAxis("Menu Horizontal");
		
		// A held left or right press blocks the vertical directions, and a held up or down press
		// blocks this one, so diagonals give only one direction at a time.
		if( a < -.0001f && a < lastMenuLeftAxis && leftRelease && upRelease && downRelease )
		{
			lastMenuLeftAxis = a;
			leftRelease = false;
			return true;
		}
		else
		{
			if( a > lastMenuLeftAxis || a>0 ) leftRelease = true;
		}
		lastMenuLeftAxis = a;
		return false; }
    }
	
	public static bool menuRight
	{
		get
		{
			float a = Input.GetAxis("Menu Horizontal");
			
			if( a > .0001f && a > lastMenuRightAxis && rightRelease && upRelease && downRelease )
			{
				lastMenuRightAxis = a;
				rightRelease = false;
				return true;
			}
			else
			{
				if( a < lastMenuRightAxis || a<0 ) rightRelease = true;
			}
			lastMenuRightAxis = a;
			return false;
		}
	}

	/// <summary>
	/// Set from outside this class, it forces mouse behaviour everywhere, whatever currentInputType
	/// holds.
	/// </summary>
	internal static bool disableGamepad;
	private static InputType _currentInputType = InputType.MOUSE;
	public static InputType currentInputType
	{
		// The getter is private, so other code reads the effective mode through inputType, which
		// respects disableGamepad.
		private get { return _currentInputType; }
		set
		{
			_currentInputType = value;
		}
	}

	public static InputType inputType
	{
		get
		{
			if( disableGamepad ) return InputType.MOUSE;
			return currentInputType;
		}
	}
}
