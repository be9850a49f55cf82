/*
 * Turns mouse, gamepad and touch input into player commands each frame and draws the interaction
 * prompts and tooltip for one scene-wide instance. Update sorts touch fingers into move, fire and
 * look slots, or flags GUI hover for the mouse. LateUpdate then recomputes the GUI scale and calls
 * exactly one of TouchLateUpdate, GamepadLateUpdate or MouseLateUpdate, switching XInput's device
 * type instead when the other device shows activity. Those passes raycast from the main camera,
 * send XOnMouseDown and XOnMouseUp to hit rigidbodies, and drive Player.me through attack and
 * navigation calls. The receivers may call back into CommandAttack or set interactLock, and the
 * passes read those fields right after sending. Entries from AddInteractable only count for the
 * gamepad or mouse pass that follows, because those passes replace the lists after choosing the
 * nearest entry, and InteractionGUI draws from what the passes leave behind.
 */
using UnityEngine;
using System.Collections.Generic;
public class Interaction : MonoBehaviour
{
	
	/// <summary>
	/// Base radius for CullUI (from the player) and GUIFade (from the camera); both multiply it by
	/// a size factor.
	/// </summary>
	public float UICullDistance = 7;
	/// <summary>
	/// Straight-line range from the player used by CanInteract and by AddInteractable when anyRange
	/// is false.
	/// </summary>
	public float UIInteractDistance = 4;
	public float repairDistance = 4;
	
	/// <summary>
	/// Cached once in Awake; every shop access also checks Shop.instance, so a shop destroyed later
	/// is skipped.
	/// </summary>
	bool haveShop;

	public Color glowColour;
	public Color nearestGlowColour;
	public Color fieldGlowColour;
	public Color nearestFieldGlowColour;
	public Color enemyGlowColour;
	
	/// <summary>
	/// Backing field for the lazy singleton; Unity's overloaded null test makes a destroyed
	/// instance read as null, so the getter searches the scene again.
	/// </summary>
	public static Interaction _instance;
	/// <summary>
	/// Returns the first Interaction found in the scene on first use and caches it; if none exists
	/// the result stays null and the search repeats on each access.
	/// </summary>
	public static Interaction instance
	{
		get
		{
			if( _instance == null )
			{
				_instance = FindObjectOfType( typeof( Interaction ) ) as Interaction;
			}
			
			return _instance;
		}
	}
	
	public AnimationCurve touchInputCurve;
	
	public enum Mode{ Default, Move, DragCamera, WheelCamera, OverUI, Sell, Shop, Action, Any, Mixer, Bag }
	
	/// <summary>
	/// Current mode; write it through the mode property so oldMode is kept.
	/// </summary>
	Mode _mode;
	public Mode oldMode;
	/// <summary>
	/// Set by Update while the mouse hovers a UICamera object; each late-update pass copies it into
	/// wasInGUI and clears it, so it only lasts one frame. Frames in which LateUpdate switches
	/// device type run no pass and do not clear it.
	/// </summary>
	public static bool isInGUI;
	public static bool wasInGUI;
	
	public bool CullUI( Transform t )
	{
		// Uses size 1, so the cull radius is UICullDistance itself.
		return CullUI( t, 1 );
	}

	/// <summary>
	/// Returns true (hide) when there is no player or t is farther than UICullDistance*size from
	/// the player; with the default 7 and size 2, anything beyond 14 units is culled.
	/// </summary>
	public bool CullUI( Transform t, float size )
	{
		if( !Player.me )
		{
			return true;
		}
		
		if( (Vector3.Distance( Player.me.transform.position, t.position ) > (UICullDistance * size) ) )
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// All four checks must pass: a player exists, it is active in the hierarchy, incidental GUI is
	/// not hidden (unless whenPaused), and t is within UIInteractDistance of the player in full 3D
	/// distance.
	/// </summary>
	public bool CanInteract( Transform t, bool whenPaused = false )
	{
		if( !Player.me )
		{
			return false;
		}
		
		if( !Player.me.gameObject.activeInHierarchy )
		{
			return false;
		}
		
		if( GameGUIManager.instance.hideIncidentalGUI && !whenPaused )
		{
			return false;
		}
		
		if( Vector3.Distance( Player.me.transform.position, t.position ) > UIInteractDistance )
		{
			return false;
		}
		
		return true;
	}

	public float GUIFade( Transform t )
	{
		return GUIFade( t, 1 );
	}

	/// <summary>
	/// Fade alpha in 0..1 based on camera distance minus 3. With size 1 and the default 7, a
	/// distance of 10 gives 7/7-0.8 = 0.2, and a distance of 5 gives 3.5-0.8, clamped to 1.
	/// Distances under 3 make the quotient negative, so the result clamps to 0. Sizes below 1 are
	/// raised to 1 so the fade range never shrinks.
	/// </summary>
	public float GUIFade( Transform t, float size )
	{
		if( !Camera.main )
		{
			return 0;
		}
		
		if( size < 1 )
		{
			size = 1;
		}
		
		float f = Mathf.Clamp( (( size * UICullDistance) / ( Vector3.Distance( Camera.main.transform.position, t.position ) - 3 )) - 0.8f, 0, 1 );
		
		return f;
	}

	/// <summary>
	/// Public mode accessor; oldMode is only overwritten when the value actually changes.
	/// </summary>
	public Mode mode
	{
		get
		{
			return _mode;
		}
		set
		{
			// Setting the same mode twice keeps the earlier previous mode. For example, Default to
			// Shop to Shop leaves oldMode at Default.
			if( _mode != value )
			{
				oldMode = _mode;
			}
			_mode = value;
		}
	}
	
	/// <summary>
	/// Restores the previous mode without touching oldMode. After Default to Shop, LastMode returns
	/// to Default and oldMode is still Default, so a second call changes nothing.
	/// </summary>
	public void LastMode()
	{
		_mode = oldMode;
	}

	void Start()
	{
		if( !Application.isPlaying )
		{
			return;
		}
		
		// Layer index used in TouchLateUpdate to tell ground hits from other hits; NameToLayer
		// yields -1 when the layer name does not exist.
		groundLayer = LayerMask.NameToLayer( "GROUND" );
		
		// Pixel spacing for the touch probe offsets, proportional to screen width; a
		// 1000-pixel-wide screen gives 20 pixels, which replaces the field's default.
		touchOffsetSize = Screen.width / 50f;
	}
	
	/// <summary>
	/// controlHit is the hit recorded just before messages are sent to a rigidbody, so receivers
	/// and CommandAttack can read it; targetHit is the hit an attack is aimed at.
	/// </summary>
	public RaycastHit targetHit, controlHit;
	public Rigidbody targetRigidbody;
	public Collider targetCollider;
	public bool targetGround;
	public bool controlTargetGround;
	public bool debug;
	
	public void CommandAttack( Stats stats )
	{
		CommandAttack( stats, true );
	}

	/// <summary>
	/// Commands the player to attack stats, aiming at the solid collider nearest the last
	/// controlHit point. It sets interactStats, which the late-update passes inspect right after
	/// their XOnMouseDown/XOnMouseUp messages. Invulnerable targets are ignored entirely, leaving
	/// interactStats untouched.
	/// </summary>
	public void CommandAttack( Stats stats, bool hit )
	{
		if( stats.invulnerable )
		{
			return;
		}

		interactStats = stats;
		targetHit = controlHit;
		targetRigidbody = stats.rigidbody;

		// Only non-trigger colliders with a rigidbody qualify; starting at 1000 means colliders
		// whose bounds centre is 1000 or more from the hit point are never chosen.
		Collider focusCollider = null;
		Collider[] colliders = stats.GetComponentsInChildren<Collider>();
		float dist = 1000;
		for( int i = 0; i < colliders.Length; i++ )
		{
			if( !colliders[i].isTrigger && colliders[i].attachedRigidbody )
			{

				float testDist = (colliders[i].bounds.center - controlHit.point).magnitude;
				if( testDist < dist )
				{
					focusCollider = colliders[i];
					dist = testDist;
				}
			}
		}

		// With no qualifying collider no command is issued, although interactStats and targetHit
		// have already been updated.
		if( focusCollider == null )
		{
			return;
		}
		
		bool commandSuccess = Player.me.CommandAttack( focusCollider, focusCollider.bounds.center, stats );
		
		if( commandSuccess )
		{
			// The hit flag only controls the highlight marker; commandAttackDown is set on any
			// successful command and stays true until the start of the next LateUpdate.
			if( hit )
			{
				Highlight.instance.Attack( controlHit.point );
			}
			commandAttackDown = true;
		}
	}
	
	Rigidbody lastRigidbody;
	/// <summary>
	/// Reset at the start of every LateUpdate, before the input pass that may set it again through
	/// CommandAttack.
	/// </summary>
	internal bool commandAttackDown;
	
	public LayerMask notPlayerMask, touchInteractionMask, touchMoveMask, uiMask;

	int groundLayer;
	
	public Vector3 targetPoint;
	
	private GameObject turretRange;
	public GameObject turretRangePrefab;
	/// <summary>
	/// Turret being dragged through StartTurretDrag; while set, every pass aims it at the ground
	/// under the pointer instead of doing normal attack handling.
	/// </summary>
	[HideInInspector]
	public TurretAI targetTurret;
	
	public FontReplacement[] fontReplacements;
	
	/// <summary>
	/// lastFontScale is the rawgs value the skin fonts were last sized for.
	/// </summary>
	float lastFontCheck, lastFontScale;
	
	/// <summary>
	/// Unclamped GUI scale, the smaller of width/1024 and height/768, used only for font sizing.
	/// </summary>
	float rawgs = 1;
	
	/// <summary>
	/// Rewrites the live skin's font sizes from the prefab skin scaled by rawgs; a prefab size of
	/// 30 at rawgs 0.5 becomes 15. It pairs custom styles by index, so both skins must list the
	/// same styles in the same order.
	/// </summary>
	public void FontCheck()
	{	
		GUISkin skin = ObjectManager.instance.skin;
		GUISkin prefabSkin = ObjectManager.instance.prefabSkin;
		
		for( int i = 0; i < skin.customStyles.Length; i++ )
		{
			GUIStyle style = skin.customStyles[i];
			GUIStyle prefabStyle = prefabSkin.customStyles[i];

			style.fontSize = Mathf.FloorToInt(CalculateFontSize( prefabStyle, prefabSkin.font )*rawgs);
		}
		
		skin.textField.fontSize = Mathf.FloorToInt(CalculateFontSize( prefabSkin.textField, prefabSkin.font )*rawgs);
		skin.textArea.fontSize = Mathf.FloorToInt(CalculateFontSize( prefabSkin.textArea, prefabSkin.font )*rawgs);
		skin.label.fontSize = Mathf.FloorToInt(CalculateFontSize( prefabSkin.label, prefabSkin.font )*rawgs);
		skin.button.fontSize = Mathf.FloorToInt(CalculateFontSize( prefabSkin.button, prefabSkin.font )*rawgs);
	}
	
	/// <summary>
	/// An explicit style fontSize wins. A size of 0 means Unity's font default, so the size is
	/// parsed from the last space-separated word of the style's font name, or of baseFont when the
	/// style has none. "Foo 30" gives 30.
	/// </summary>
	int CalculateFontSize( GUIStyle style, Font baseFont )
	{
		Font font = baseFont;
		
		if( style.fontSize == 0 )
		{
			if( style.font != null )
			{
				font = style.font;
			}
			string[] names = font.name.Split(' ');

			try
			{
				// A name without a trailing number, such as "Foo", makes the parse throw; the
				// warning is logged and 0 is returned, which leaves the style at its default size
				// once written back.
				return int.Parse( names[names.Length-1] );
			}
			catch( System.Exception e )
			{
				Debug.LogWarning( "FONT name: " + font + " does not end in the font size, should be 'FooFont 30' for auto font scaling.\n" + e );
			}
			return 0;
		}
		
		return style.fontSize;
	}
	
	void LateUpdate()
	{
		if( !Application.isPlaying )
		{
			return;
		}
		
		// GUI layout targets a 1024x768 reference; the smaller axis ratio sets the scale so the
		// layout fits both ways.
		float width = Screen.width/1024.0f;
		float height = Screen.height/768.0f;
		
		XGUI.xoffset = 0;
		
		float maxScale = 1;
		// Touch allows GUI scale up to 2, other inputs cap it at 1.
		if( XInput.inputType == XInput.InputType.TOUCH )
		{
			maxScale *= 2;
		}
		
		if( height < width )
		{
			width = height;
		}
		
		rawgs = width;

		// Worked example at 1920x1080: ratios 1.875 and 1.40625, so rawgs = 1.40625 and width =
		// 1.0547. With a mouse this caps to 1 and xoffset = (1920-1024)/2 = 448. On touch it stays
		// 1.0547 and xoffset = (1920-1080)/2 = 420, which centres the scaled 1024-wide layout.
		width *= 0.75f;

		if( width > maxScale )
		{
			width = maxScale;
		}
		
		XGUI.xoffset = (Screen.width - (1024f*width))/2f;

		XGUI.gscale = width;
		
		// Fonts are only resized when the raw scale changed, and not within a second of
		// lastFontCheck.
		if( rawgs != lastFontScale && Time.realtimeSinceStartup - lastFontCheck > 1 )
		{
			FontCheck();
			lastFontScale = rawgs;
		}
		
		XGUI.targetWidth = 1024;
		
		commandAttackDown = false;
		
		// Per-frame targets are cleared before the device pass runs, so they only describe this
		// frame.
		targetRigidbody = null;
		
		// A missing, dead or inactive player cancels any ground attack state.
		if( !Player.me ||  Player.me.dead || !Player.me.gameObject.activeInHierarchy )
		{
			attackGroundDown = false;
			attackGround = false;
		}
		
		if( XInput.inputType == XInput.InputType.GAMEPAD )
		{
			float horiz = XInput.GetAxis( "Horizontal" );
			float vert = XInput.GetAxis( "Vertical" );
			
			float xLook = XInput.GetAxis( "Mouse X" );
			float yLook = XInput.GetAxis( "Mouse Y" );
			
			// While a UI input field has focus, only the movement axes are ignored; look axes and
			// the mouse button can still switch the device.
			if( UICamera.inputHasFocus )
			{
				horiz = vert = 0;
			}
			
			// Any mouse-button release or axis beyond ±0.001 switches to mouse; that frame runs no
			// input pass at all.
			if( XInput.GetMouseButtonUp( 0 ) || horiz > 0.001f || horiz < -0.001f || vert > 0.001f || vert < -0.001f || xLook > 0.001f || xLook < -0.001f || yLook > 0.001f || yLook < -0.001f )
			{
				XInput.currentInputType = XInput.InputType.MOUSE;
			}
			else
			{
				GamepadLateUpdate();
			}
		}
		else if( XInput.inputType == XInput.InputType.MOUSE )
		{
			float horiz = XInput.GetAxis( "Gamepad Horizontal" );
			float vert = XInput.GetAxis( "Gamepad Vertical" );
			
			float xLook = XInput.GetAxis( "Menu Horizontal" );
			float yLook = XInput.GetAxis( "Menu Vertical" );
			
			// Stays on mouse while gamepad input is disabled, or while the gamepad wake-up button
			// was not released and every gamepad axis is within ±0.001; otherwise it switches to
			// gamepad and skips this frame's pass.
			if( XInput.disableGamepad ||
				( !XInput.GetButtonUp( "Gamepad Wake Up" ) && horiz <= 0.001f && horiz >= -0.001f && vert <= 0.001f && vert >= -0.001f && xLook <= 0.001f && xLook >= -0.001f && yLook <= 0.001f && yLook >= -0.001f ) )
			{	
				MouseLateUpdate();
			}
			else
			{
				XInput.currentInputType = XInput.InputType.GAMEPAD;
			}
		}
		else
		{
			// Any input type other than gamepad or mouse is handled as touch.
			TouchLateUpdate();
		}
	}
	
	Vector2 moveTouchPosition;
	Vector2 fireTouchPosition;
	
	internal Touch moveTouch;
	internal Touch fireTouch;
	internal Touch lookTouch;
	internal bool moveTouchSet;
	internal bool fireTouchSet;
	internal bool lookTouchSet;
	internal bool attackGround;

	/// <summary>
	/// Finger IDs for the three touch slots; -1 means no finger is assigned. Update fills them, and
	/// the touch pass may move the move finger into the fire slot.
	/// </summary>
	int moveTouchID = -1;
	int fireTouchID = -1;
	int lookTouchID = -1;
	
	/// <summary>
	/// Cleared before messages are sent to a tapped or clicked rigidbody; if a receiver sets it,
	/// that press is consumed and no walking or attacking follows.
	/// </summary>
	internal bool interactLock;
	internal Stats interactStats;
	internal bool touchControls;
	internal bool menuOpenTouch;
	internal bool attackGroundDown;
	
	public Vector2[] touchOffsetPoints;
	/// <summary>
	/// Default probe spacing in pixels until Start replaces it from the screen width.
	/// </summary>
	internal float touchOffsetSize = 20;
	
	public float touchZoomSpeed = 1;
	public float camRotSpeed = 500;
	
	/// <summary>
	/// While true, a turret drag follows the pointer without a button held, until the next press
	/// starts the held phase.
	/// </summary>
	private bool targetTillMouseDown;
	
	internal Transform closestInteractableTransform;
	private Transform closestInteractableField;
	
	float fieldShowTime;
	float interactShowTime;
	
	/// <summary>
	/// Empty means no tooltip is drawn.
	/// </summary>
	string tooltipText = string.Empty;
	
	public AnimationCurve interactionBounce;
	
	public Texture2D gamepadInteractIcon, gamepadPlantIcon, keyboardInteractIcon, keyboardPlantIcon;

	/// <summary>
	/// Touch pass. The look finger orbits the camera, the move finger walks or taps interactables,
	/// and the fire finger aims the current turret. A slot flagged set with ID -1 means its finger
	/// lifted this frame, as left by Update.
	/// </summary>
	public void TouchLateUpdate()
	{		
		if( !Camera.main )
		{
			return;
		}
		
		menuOpenTouch = false;
		
		if( !isInGUI )
		{
			attackGroundDown = false;
			
			// The look finger's per-frame delta drives the camera orbit; zero when no look finger
			// is present.
			MouseOrbitAndZoomCamera.instance.touch = lookTouchSet ? lookTouch.deltaPosition : Vector2.zero;

			if( targetTurret )
			{
				if( targetTillMouseDown )
				{
					// A fresh move finger ends the wait; later frames of that finger aim the
					// turret, and lifting it ends the drag.
					if( moveTouch.phase == TouchPhase.Began )
					{
						targetTillMouseDown = false;
					}
				}
				else if( moveTouchSet )
				{
					Ray movePredictRay = Camera.main.ScreenPointToRay( moveTouch.position );
					RaycastHit movePredictHit;
					if( Physics.Raycast( movePredictRay, out movePredictHit, 1000, touchMoveMask ) )
					{
						targetTurret.CommandAttack( null, movePredictHit.point );
					}
					
					if( moveTouchSet && moveTouchID == -1 )
					{
						targetTurret = null;
					}
				}
				else
				{
					targetTurret = null;
				}
			}
			else
			{
				bool fired = false;
				
				// Touch supplies no analogue movement, so XInput.input is zeroed every touch
				// frame.
				XInput.input = Vector2.zero;
				
				
				if( moveTouchSet )
				{
					if( moveTouchID == -1 )
					{
						Player.me.StopMoving();
					}
					else
					{
						// Only the first frame of a move finger probes for interactables; later
						// frames just walk toward the ground under it.
						bool sendTouch = moveTouch.phase == TouchPhase.Began;
						
						Ray moveRay = Camera.main.ScreenPointToRay( moveTouch.position );
						
						RaycastHit hitTemp = new RaycastHit();
						if( !sendTouch )
						{
							// sendTouch is false here, so this ray uses touchMoveMask. The true
							// argument to NavigateTo is passed only on these held frames.
							if( Physics.Raycast( moveRay, out hitTemp, 1000, sendTouch ? touchInteractionMask : touchMoveMask ) )
							{
								Player.me.NavigateTo( hitTemp.point, true );
							}
						}
						else
						{
							bool foundInteractable = false;
							
							// Probes several points around the tap in the order of
							// touchOffsetPoints, each offset scaled by touchOffsetSize. An offset
							// of (1,0) at 20 pixels tests 20 pixels to the right. The first hit of
							// any kind becomes the walking fallback.
							for( int i = 0; i < touchOffsetPoints.Length; i++ )
							{
								Vector2 offset = touchOffsetSize * touchOffsetPoints[i];
								
								Ray newMoveRay = Camera.main.ScreenPointToRay( moveTouch.position + offset );
								
								RaycastHit newHit = new RaycastHit();
								if( Physics.Raycast( newMoveRay, out newHit, 1000, sendTouch ? touchInteractionMask : touchMoveMask ) )
								{
									Rigidbody newTarget = newHit.collider.rigidbody;
									
									if( !newTarget )
									{
										newTarget = newHit.collider.attachedRigidbody;
									}
									
									if( !foundInteractable )
									{
										hitTemp = newHit;
										foundInteractable = true;
										moveRay = newMoveRay;
									}
									
									if( newTarget )
									{
										// Reset before messaging so that only this tap's receivers
										// can set the lock or the attack target.
										interactLock = false;
										interactStats = null;
										controlHit = newHit;
										
										//try to select this rigidbody
										newTarget.SendMessage( "XOnMouseDown", null, SendMessageOptions.DontRequireReceiver );
										newTarget.SendMessage( "XOnMouseUp", null, SendMessageOptions.DontRequireReceiver );
										
										if( interactLock )
										{
											//just block walking on this tap
											moveTouchID = -1;
											moveTouchSet = false;
											break;
										}

										// Weapon affect is a layer mask; a target on layer 9
										// passes when bit 1<<9 (512) is set. When it passes and no
										// fire finger exists, the tapping finger is handed over to
										// the fire slot, so this tap attacks instead of walking.
										if (!fireTouchSet && interactStats != null && 
										    Player.me.currentTurret != null && Player.me.currentTurret.weapon != null && 
										    ( ( Player.me.currentTurret.weapon.affect & (1 << interactStats.gameObject.layer) ) != 0))
										{
											fireTouchID = moveTouchID;
											moveTouchID = -1;
											fireTouch = moveTouch;
											moveTouchSet = false;
											fireTouchSet = true;
											fired = true;
											
											targetHit = newHit;
											targetCollider = newHit.collider;
											targetRigidbody = newTarget;
											
											break;
										}
									}
								}
							}
							
							// Walks only when no receiver consumed the tap and the finger was not
							// handed to the fire slot. A non-ground first hit is re-cast against
							// touchMoveMask along the same ray so the player walks to the ground
							// behind it.
							if( foundInteractable && moveTouchSet )
							{
								controlHit = hitTemp;
								
								if( hitTemp.collider && hitTemp.collider.gameObject.layer != groundLayer )
								{
									if( Physics.Raycast( moveRay, out hitTemp, 1000, touchMoveMask ) )
									{
										Player.me.NavigateTo( hitTemp.point );
									}
								}
								else
								{
									Player.me.NavigateTo( hitTemp.point );
								}
							}
						}
					}
				}
				
				if( fireTouchSet )
				{
					// fired means the fire slot was filled by the hand-over above this frame, so
					// its handling waits until the next frame.
					if( !fired )
					{
						// A lifted fire finger ends a ground attack that was in progress.
						if( fireTouchID == -1 )
						{
							if( attackGround )
							{
								attackGround = false;
								Player.me.StopAttacking();
							}
						}
						else
						{
							if( fireTouch.phase != TouchPhase.Began )
							{
								// Held fire finger: retargets the turret at any attackable
								// rigidbody under it and keeps the ground aim point updated even
								// over plain ground.
								Ray fireRay = Camera.main.ScreenPointToRay( fireTouch.position );
								
								targetCollider = null;
								
								RaycastHit hitTemp;
								
								if( Physics.Raycast( fireRay, out hitTemp, 1000, touchInteractionMask | touchMoveMask ) )
								{
									Rigidbody newTarget = hitTemp.collider.rigidbody;
									
									if( !newTarget )
									{
										newTarget = hitTemp.collider.attachedRigidbody;
									}
									
									if( newTarget )
									{
										if( targetCollider != hitTemp.collider && Player.me.CanAttack( hitTemp.collider.transform) )
										{
											targetCollider = hitTemp.collider;
											Player.me.currentTurret.CommandAttack( targetCollider, hitTemp.point );
											targetRigidbody = newTarget;	
										}	
									}
									
									attackGround = true;
									targetHit = hitTemp;
									Player.me.UpdateAttackGround( targetHit.point );
								}
							}
							else
							{
								// First frame of a fire finger: probes the offset points like the
								// move finger and stops at the first consumed tap or attackable
								// target. It falls back to a ground attack at the centre ray when
								// the probes find no target.
								bool attacking = false;
								
								RaycastHit hitTemp;
								for( int i = 0; i < touchOffsetPoints.Length; i++ )
								{
									Vector2 offset = touchOffsetSize * touchOffsetPoints[i];
									
									Ray fireRay = Camera.main.ScreenPointToRay( fireTouch.position + offset );
						
									if( Physics.Raycast( fireRay, out hitTemp, 1000, touchInteractionMask ) )
									{
										Rigidbody newTarget = hitTemp.collider.rigidbody;
										if( !newTarget )
										{
											newTarget = hitTemp.collider.attachedRigidbody;
										}
										
										if( newTarget )
										{
											interactLock = false;
											interactStats = null;
											controlHit = hitTemp;
											
											//try to select this rigidbody
											newTarget.SendMessage( "XOnMouseDown", null, SendMessageOptions.DontRequireReceiver );
											newTarget.SendMessage( "XOnMouseUp", null, SendMessageOptions.DontRequireReceiver );
											if( interactLock )
											{
												//just block walking on this tap
												fireTouchID = -1;
												fireTouchSet = false;
												attacking = true;
												break;
											}
											else if( interactStats != null && Player.me.currentTurret != null && Player.me.currentTurret.weapon != null && ( (Player.me.currentTurret.weapon.affect & (1 << interactStats.gameObject.layer) ) != 0) )
											{
												targetCollider = hitTemp.collider;
												targetRigidbody = newTarget;
																				
												attackGround = true;
												attackGroundDown = true;
												targetHit = hitTemp;
												Player.me.AttackGround( targetHit.point );
												
												attacking = true;
												break;
											}
										}
									}
								}
								
								if( !attacking )
								{
									targetCollider = null;

									Ray fireRay = Camera.main.ScreenPointToRay( fireTouch.position );
						
									if( Physics.Raycast( fireRay, out hitTemp, 1000, touchInteractionMask ) )
									{
										attackGround = true;
										attackGroundDown = true;
										targetHit = hitTemp;
										Player.me.AttackGround( targetHit.point );
										
										targetCollider = targetHit.collider;
									}
								}
							}
						}
					}
				}
				else
				{
					// With no fire finger this frame, a running ground attack stops.
					if( attackGround )
					{
						attackGround = false;
						Player.me.StopAttacking();
					}
				}
			}
		}
		
		// GUI hover only blocks input for the frame it was flagged in.
		wasInGUI = isInGUI;
		isInGUI = false;
	}
	
	/// <summary>
	/// Parallel lists: index i of interactableTransforms is the prompt anchor for
	/// interactableMBs[i]. The same pairing holds for the field lists, and entries must be added to
	/// both lists of a pair together.
	/// </summary>
	internal System.Collections.Generic.List<Transform> interactableTransforms = new System.Collections.Generic.List<Transform>();
	internal System.Collections.Generic.List<MonoBehaviour> interactableMBs = new System.Collections.Generic.List<MonoBehaviour>();
	internal System.Collections.Generic.List<Transform> interactableFields = new System.Collections.Generic.List<Transform>();
	internal System.Collections.Generic.List<MonoBehaviour> interactableFieldMBs = new System.Collections.Generic.List<MonoBehaviour>();
	System.Collections.Generic.List<Stats> interactableEnemies = new System.Collections.Generic.List<Stats>();
	
	Vector3 moveStartPos;
	Vector3 moveToPos;
	
	Vector3 lookStartPos;
	Vector3 lookStartPoint;
	Vector3 lookToPos;
	Vector3 lookInertia;
	
	private Rigidbody tooltipTarget;
	
	private float tipTimeout;
	
	private LineRenderer targetLine;
	public LineRenderer targetLinePrefab;
	
	/// <summary>
	/// Seconds the pointer must stay on the same rigidbody before DrawTooltip picks text.
	/// </summary>
	float tooltipDelay = 0.5f;
	
	/// <summary>
	/// Gamepad pass; it mirrors MouseLateUpdate but aims with XInput.mousePosition, drives trigger
	/// edge flags and clears interactableEnemies as well.
	/// </summary>
	public void GamepadLateUpdate()
	{
		if( !Camera.main )
		{
			return;
		}
		
		// One trigger axis carries both triggers: negative values are the left trigger, positive
		// the right. A reading of -0.95 gives leftAlt 0.95, past the 0.9 press threshold.
		float triggerFire = XInput.GetAxis( "Gamepad Trigger" );
		
		float leftAlt = 0;
		
		if( triggerFire < 0 )
		{
			leftAlt = -triggerFire;
			triggerFire = 0;
		}
		
		if( leftAlt > 0.9f )
		{
			// Edge detection: the Down flag is true only on the first frame past 0.9 and the Up
			// flag only on the first frame back under it, with Held covering the frames between.
			if( !XInput.triggerHeld )
			{
				XInput.triggerHeld = true;
				XInput.triggerDown = true;
			}
			else
			{
				XInput.triggerDown = false;
			}
		}
		else
		{
			XInput.triggerDown = false;
			
			if( XInput.triggerHeld )
			{
				XInput.triggerUp = true;
				XInput.triggerHeld = false;
			}
			else
			{
				XInput.triggerUp = false;
			}
		}
		
		if( triggerFire > 0.9f )
		{
			if( !XInput.trigger2Held )
			{
				XInput.trigger2Held = true;
				XInput.trigger2Down = true;
			}
			else
			{
				XInput.trigger2Down = false;
			}
		}
		else
		{
			XInput.trigger2Down = false;
			
			if( XInput.trigger2Held )
			{
				XInput.trigger2Up = true;
				XInput.trigger2Held = false;
			}
			else
			{
				XInput.trigger2Up = false;
			}
		}
		
		// Only the left trigger's state is mirrored to the player; the right trigger stays in
		// XInput's trigger2 flags.
		if( Player.me )
		{
			Player.me.triggerHeld = XInput.triggerHeld;
			Player.me.triggerUp = XInput.triggerUp;
			Player.me.triggerDown = XInput.triggerDown;
		}
	
		// Gameplay input is ignored over GUI, while paused and after the level ends; the
		// interactable scan below still runs.
		if( !isInGUI && !GameGUIManager.instance.paused && !Level.instance.Ended() )
		{
			attackGroundDown = false;
			mouseOverTarget = null;
											
			if( targetTurret )
			{
				// Turret drag: the first press ends the wait, aiming continues while the button is
				// held, and release or no input ends the drag.
				if( targetTillMouseDown && XInput.GetButtonDown( "Fire1" ) )
				{
					targetTillMouseDown = false;
				}
				else if( targetTillMouseDown || XInput.GetButton( "Fire1" ) )
				{
					Ray movePredictRay = Camera.main.ScreenPointToRay( XInput.mousePosition );
					RaycastHit movePredictHit;
					if( Physics.Raycast( movePredictRay, out movePredictHit, 1000, touchMoveMask ) )
					{
						targetTurret.CommandAttack( null, movePredictHit.point );
					}
						
					if( XInput.GetButtonUp( "Fire1" ) )
					{
						targetTurret = null;
					}
				}
				else
				{
					targetTurret = null;
				}
			}
			else
			{
				bool mainTap = XInput.GetButton( "Fire1" );
				bool mainRelease = XInput.GetButtonUp( "Fire1" );
				
				if( mainTap )
				{					
					Ray fireRay = Camera.main.ScreenPointToRay( XInput.mousePosition );
						
					RaycastHit hitTemp;
					
					if( Physics.Raycast( fireRay, out hitTemp, 1000, touchInteractionMask | touchMoveMask ) )
					{
						Rigidbody newTarget = hitTemp.collider.rigidbody;
						
						if( !newTarget )
						{
							newTarget = hitTemp.collider.attachedRigidbody;
						}
						
						mouseOverTarget = newTarget;

						// Press frame: starts a ground attack at the hit point. interactStats and
						// interactLock are reset beforehand, so only receivers triggered during
						// this frame can change which target is recorded.
						if( XInput.GetButtonDown( "Fire1" ) )
						{
							if( haveShop && Shop.instance )
							{
								Shop.instance.ClearCategory();
							}
							
							targetCollider = null;
							if( newTarget )
							{	
								interactLock = false;
								interactStats = null;
								controlHit = hitTemp;
								ClearTooltip();
									
								if( !interactLock )
								{
									if( interactStats != null )
									{									
										targetCollider = targetHit.collider;
										targetRigidbody = newTarget;
									}
									
									attackGround = true;
									attackGroundDown = true;
									targetHit = hitTemp;
									Player.me.AttackGround( targetHit.point );
								}
							}
							else
							{
								targetHit = hitTemp;
								
								attackGround = true;
								attackGroundDown = true;
								Player.me.AttackGround( targetHit.point );
							}
						}
						else
						{
							// Held frames: retargets the current turret at any rigidbody whose
							// layer the weapon affects, and keeps moving the ground aim point.
							targetCollider = null;
							
							if( newTarget && targetCollider != hitTemp.collider && Player.me.currentTurret != null && Player.me.currentTurret.weapon != null && ( ( Player.me.currentTurret.weapon.affect & (1 << hitTemp.collider.gameObject.layer) ) != 0) )
							{
								targetCollider = hitTemp.collider;
								Player.me.currentTurret.CommandAttack( targetCollider, hitTemp.point );
								targetRigidbody = newTarget;	
							}
							
							targetHit = hitTemp;
							
							if( attackGround )
							{
								Player.me.UpdateAttackGround( targetHit.point );
							}
						}
					}
				}
				
				// On release, or while nothing is held, a running ground attack releases the
				// turrets. The ray then records the hovered rigidbody.
				if( !mainTap || mainRelease )
				{
					bool attackReleased = false;
					
					if( attackGround )
					{
						Player.me.ReleaseTurrets();
						attackReleased = true;
						attackGround = false;
					}
					
					Ray fireRay = Camera.main.ScreenPointToRay( XInput.mousePosition );
						
					RaycastHit hitTemp;
			
					if( Physics.Raycast( fireRay, out hitTemp, 1000, touchInteractionMask ) )
					{
						Rigidbody newTarget = hitTemp.collider.rigidbody;
						
						if( !newTarget )
						{
							newTarget = hitTemp.collider.attachedRigidbody;
						}
						
						mouseOverTarget = newTarget;

						if( mainRelease )
						{
							// Releasing over no rigidbody issues a point attack with a marker on
							// success. Releasing over a rigidbody after a ground attack attacks it
							// only if it has an enemy Stats, otherwise stops.
							if( !newTarget )
							{
								if( Player.me.CommandAttack( null, hitTemp.point ) )
								{
									Highlight.instance.Attack( hitTemp.point );
								}
								Player.me.AttackReleased();
							}
							else
							{
								if( attackReleased )
								{
									Stats stats = newTarget.GetComponent<Stats>();
									
									if( stats && stats.isEnemy )
									{
										Player.me.CommandAttack( hitTemp.collider, hitTemp.point, stats );
									}
									else
									{
										Player.me.StopAttacking();
									}
								}
								
								Player.me.AttackReleased();
							}
						}
					}
				}
			}
		}
	
		if( Player.me )
		{
			Vector3 playerPos = Player.me.transform.position;
			
			Transform closestTransform = null;
			// Entries 100 or more units away are never chosen, whatever their registration range
			// was.
			float interactDist = 100;
			MonoBehaviour interactMono = null;
			
			// The Interact press activates the nearest registered interactable by sending it
			// XOnMouseUp; without a press the nearest one is only tracked for the prompt icon.
			if( XInput.GetButtonDown( "Interact" ) )
			{
				if( haveShop && Shop.instance )
				{
					Shop.instance.selectedCategory = null;
				}
				
				for( int i = 0; i < interactableTransforms.Count; i++ )
				{
					if( !interactableTransforms[i] )
					{
						continue;
					}
					
					Vector3 dir = (interactableTransforms[i].position - playerPos);

					// Height is ignored unless the target is 10 or more units above the player. A
					// target 3 units below ranks by horizontal distance; one 12 units above ranks
					// by full 3D distance.
					if( dir.y < 10 )
					{
						dir.y = 0;
					}

					float testDist = dir.magnitude;
					if( testDist < interactDist )
					{
						interactMono = interactableMBs[i];
						closestTransform = interactableTransforms[i];
						interactDist = testDist;
					}
				}
				
				if( interactMono )
				{
					interactMono.transform.SendMessage( "XOnMouseUp" );
				}
			}
			else
			{
				Transform oldInteract = closestInteractableTransform;
				closestInteractableTransform = null;
				
				for( int i = 0; i < interactableTransforms.Count; i++ )
				{
					if( !interactableTransforms[i] )
					{
						continue;
					}
					
					Vector3 dir = (interactableTransforms[i].position - playerPos);

					if( dir.y < 10 )
					{
						dir.y = 0;
					}

					float testDist = dir.magnitude;
					if( testDist < interactDist )
					{
						closestTransform = interactableTransforms[i];
						interactDist = testDist;
					}
				}
				
				if( closestTransform )
				{
					if( closestTransform != oldInteract )
					{
						// Restarts the prompt's expand and bounce animation only when the nearest
						// interactable changes.
						interactShowTime = NetworkManager.time;
					}
					closestInteractableTransform = closestTransform;
				}
			}

			// Lists are replaced after every pass, so an interactable must register again before
			// the next pass to stay eligible.
			interactableTransforms = new System.Collections.Generic.List<Transform>();
			interactableMBs = new System.Collections.Generic.List<MonoBehaviour>();
			
			closestTransform = null;
			
			interactMono = null;
			interactDist = 100;
			
			// Fields work like interactables but use the Plant button and full 3D distance with no
			// height rule.
			if( XInput.GetButtonDown( "Plant" ) )
			{
				if( haveShop && Shop.instance )
				{
					Shop.instance.selectedCategory = null;
				}
				
				for( int i = 0; i < interactableFields.Count; i++ )
				{
					if( !interactableFields[i] )
					{
						continue;
					}
					
					float testDist = (interactableFields[i].position - playerPos).magnitude;
					if( testDist < interactDist )
					{
						interactMono = interactableFieldMBs[i];
						closestTransform = interactableFields[i];
						interactDist = testDist;
					}
				}
				
				if( interactMono )
				{
					interactMono.transform.SendMessage( "XOnMouseUp" );
				}
			}
			else
			{
				Transform oldInteract = closestInteractableField;
				closestInteractableField = null;
				
				for( int i = 0; i < interactableFields.Count; i++ )
				{
					if( !interactableFields[i] )
					{
						continue;
					}
					
					float testDist = (interactableFields[i].position - playerPos).magnitude;
					if( testDist < interactDist )
					{
						closestTransform = interactableFields[i];
						interactDist = testDist;
					}
				}
				
				if( closestTransform )
				{
					if( closestTransform != oldInteract )
					{
						fieldShowTime = NetworkManager.time;
					}
					closestInteractableField = closestTransform;
				}
			}

			interactableFields = new System.Collections.Generic.List<Transform>();
			interactableFieldMBs = new System.Collections.Generic.List<MonoBehaviour>();
			// Only this gamepad pass clears the lockable enemies list.
			interactableEnemies = new System.Collections.Generic.List<Stats>();
		}
	
		wasInGUI = isInGUI;
		isInGUI = false;
	}
	
	void ClearTooltip()
	{
		tipTimeout = 0;
		tooltipText = string.Empty;
	}
	
	/// <summary>
	/// Builds the tooltip for mouseOverTarget. Time accumulates only while the same rigidbody stays
	/// hovered and in interact range; after tooltipDelay the text is picked from its components. A
	/// TurretBase, found directly or through a TurretAI, takes priority, then ResearchItem, then
	/// RobotUpgradePickup.
	/// </summary>
	public void DrawTooltip()
	{		
		if( mouseOverTarget )
		{
			if( mouseOverTarget == tooltipTarget && CanInteract( tooltipTarget.transform ) )
			{
				tipTimeout += Time.deltaTime;
				if( tipTimeout > tooltipDelay )
				{
					TurretBase baseTurret = null;
					
					baseTurret = mouseOverTarget.GetComponent<TurretBase>();
					if( !baseTurret )
					{
						TurretAI ai = mouseOverTarget.GetComponent<TurretAI>();
						if( ai )
						{
							baseTurret = ai.turretBase;
						}
					}
					
					if( baseTurret )
					{
						// Carrying a turret means clicking swaps with a loaded base or drops onto
						// an empty one; with empty hands only a loaded base offers pick-up.
						bool haveTurret = Player.me.currentTurret;
						
						if( haveTurret )
						{
							if( baseTurret.turret )
							{
								tooltipText = "Click to Swap";
							}
							else
							{
								tooltipText = "Click to Drop.";
							}
						}
						else
						{
							if( baseTurret.turret )
							{
								tooltipText = "Click to Pick Up.";
							}
						}
					}
					else
					{
						ResearchItem ri = mouseOverTarget.GetComponent<ResearchItem>();
						
						if( ri )
						{
							if( !ri.researchDone )
							{
								tooltipText = "Click to open";
							}
						}
						else
						{
							RobotUpgradePickup pickup = mouseOverTarget.GetComponent<RobotUpgradePickup>();
							
							if( pickup )
							{
								tooltipText = "Walk over to collect";
							}
						}
					}
				}
			}
			else
			{
				// A changed target or one out of range resets the delay and hides the text.
				tipTimeout = 0;
				tooltipText = string.Empty;
			}
			tooltipTarget = mouseOverTarget;
		}
		else
		{
			tooltipTarget = null;
			tipTimeout = 0;
			tooltipText = string.Empty;
		}
	}

	void Awake()
	{
		haveShop = Shop.instance;
	}

	/// <summary>
	/// Starts dragging t. The aim follows the pointer until the next press, then while the button
	/// is held, and release ends it; a null turret is ignored.
	/// </summary>
	public void StartTurretDrag( TurretAI t )
	{
		if( t == null )
		{
			return;
		}
		
		targetTurret = t;
		
		targetTillMouseDown = true;
	}
	
	internal Rigidbody mouseOverTarget;

	/// <summary>
	/// Mouse pass; like the gamepad pass, but it sends selection messages to clicked rigidbodies,
	/// supports free look and updates the tooltip.
	/// </summary>
	public void MouseLateUpdate()
	{		
		if( !Camera.main )
		{
			return;
		}
		
		if( !isInGUI && !GameGUIManager.instance.paused && !Level.instance.Ended() )
		{
			// Holding the free-look button inverts the free-look toggle for as long as it is held.
			XInput.mouseLook = Input.GetButton("Mouse Free Look") ? !XInput.mouseLookToggle : XInput.mouseLookToggle;
			attackGroundDown = false;
			mouseOverTarget = null;
											
			if( targetTurret )
			{
				if( targetTillMouseDown && XInput.GetButtonDown( "Fire1" ) )
				{
					targetTillMouseDown = false;
				}
				else if( targetTillMouseDown || XInput.GetButton( "Fire1" ) )
				{
					Ray movePredictRay = Camera.main.ScreenPointToRay( XInput.mousePosition );
					RaycastHit movePredictHit;
					if( Physics.Raycast( movePredictRay, out movePredictHit, 1000, touchMoveMask ) )
					{
						targetTurret.CommandAttack( null, movePredictHit.point );
					}
						
					if( XInput.GetButtonUp( "Fire1" ) )
					{
						targetTurret = null;
					}
				}
				else
				{
					targetTurret = null;
				}
			}
			else
			{
				bool mainTap = XInput.GetButton( "Fire1" );
				bool mainRelease = XInput.GetButtonUp( "Fire1" );
				
				if( mainTap )
				{					
					Ray fireRay = Camera.main.ScreenPointToRay( XInput.mousePosition );
						
					RaycastHit hitTemp;
					
					if( Physics.Raycast( fireRay, out hitTemp, 1000, touchInteractionMask | touchMoveMask ) )
					{
						Rigidbody newTarget = hitTemp.collider.rigidbody;
						
						if( !newTarget )
						{
							newTarget = hitTemp.collider.attachedRigidbody;
						}
						
						mouseOverTarget = newTarget;

						if( XInput.GetButtonDown( "Fire1" ) )
						{
							if( haveShop && Shop.instance )
							{
								Shop.instance.ClearCategory();
							}
							
							targetCollider = null;
							if( newTarget )
							{	
								// Reset before messaging so that only this click's receivers can
								// set the lock or call CommandAttack, which fills interactStats.
								interactLock = false;
								interactStats = null;
								controlHit = hitTemp;
								//try to select this rigidbody
								if( !XInput.mouseLook )
								{
									newTarget.SendMessage( "XOnMouseDown", null, SendMessageOptions.DontRequireReceiver );
									newTarget.SendMessage( "XOnMouseUp", null, SendMessageOptions.DontRequireReceiver );
								}
								ClearTooltip();
									
								if( !interactLock )
								{
									if( interactStats != null )
									{									
										// If a receiver called CommandAttack, targetHit was
										// already copied from controlHit, so this records the
										// clicked collider.
										targetCollider = targetHit.collider;
										targetRigidbody = newTarget;
									}
									
									attackGround = true;
									attackGroundDown = true;
									targetHit = hitTemp;
									Player.me.AttackGround( targetHit.point );
								}
							}
							else
							{
								targetHit = hitTemp;
								
								attackGround = true;
								attackGroundDown = true;
								Player.me.AttackGround( targetHit.point );
							}
						}
						else
						{
							targetCollider = null;
							
							if( newTarget && targetCollider != hitTemp.collider && Player.me.currentTurret != null && Player.me.currentTurret.weapon != null && ( ( Player.me.currentTurret.weapon.affect & (1 << hitTemp.collider.gameObject.layer) ) != 0) )
							{
								targetCollider = hitTemp.collider;
								Player.me.currentTurret.CommandAttack( targetCollider, hitTemp.point );
								targetRigidbody = newTarget;	
							}
							
							targetHit = hitTemp;
							
							if( attackGround )
							{
								Player.me.UpdateAttackGround( targetHit.point );
							}
						}
					}
				}
				
				if( !mainTap || mainRelease )
				{
					bool attackReleased = false;
					
					if( attackGround )
					{
						Player.me.ReleaseTurrets();
						attackReleased = true;
						attackGround = false;
					}
					
					Ray fireRay = Camera.main.ScreenPointToRay( XInput.mousePosition );
						
					RaycastHit hitTemp;
			
					if( Physics.Raycast( fireRay, out hitTemp, 1000, touchInteractionMask ) )
					{
						Rigidbody newTarget = hitTemp.collider.rigidbody;
						
						if( !newTarget )
						{
							newTarget = hitTemp.collider.attachedRigidbody;
						}
						
						mouseOverTarget = newTarget;

						if( mainRelease )
						{
							if( !newTarget )
							{
								if( Player.me.CommandAttack( null, hitTemp.point ) )
								{
									Highlight.instance.Attack( hitTemp.point );
								}
								Player.me.AttackReleased();
							}
							else
							{
								if( attackReleased )
								{
									Stats stats = newTarget.GetComponent<Stats>();
									
									if( stats && stats.isEnemy )
									{
										Player.me.CommandAttack( hitTemp.collider, hitTemp.point, stats );
									}
									else if( !Player.me.currentTurret || !Player.me.currentTurret.commandTarget )
									{
										Player.me.StopAttacking();
									}
								}
								
								Player.me.AttackReleased();
							}
						}
					}
				}
			}
		}
		else
		{
			// Over GUI, while paused or after the level ends, free look is forced off.
			XInput.mouseLook = false;
		}
	
		if( Player.me )
		{
			Vector3 playerPos = Player.me.transform.position;
			
			Transform closestTransform = null;
			float interactDist = 100;
			MonoBehaviour interactMono = null;
			
			if( XInput.GetButtonDown( "Interact" ) )
			{
				if( haveShop && Shop.instance )
				{
					Shop.instance.selectedCategory = null;
				}
				
				for( int i = 0; i < interactableTransforms.Count; i++ )
				{
					if( !interactableTransforms[i] )
					{
						continue;
					}
					
					Vector3 dir = (interactableTransforms[i].position - playerPos);

					if( dir.y < 10 )
					{
						dir.y = 0;
					}

					float testDist = dir.magnitude;
					if( testDist < interactDist )
					{
						interactMono = interactableMBs[i];
						closestTransform = interactableTransforms[i];
						interactDist = testDist;
					}
				}
				
				if( interactMono )
				{
					interactMono.transform.SendMessage( "XOnMouseUp" );
				}
			}
			else
			{
				Transform oldInteract = closestInteractableTransform;
				closestInteractableTransform = null;
				
				for( int i = 0; i < interactableTransforms.Count; i++ )
				{
					if( !interactableTransforms[i] )
					{
						continue;
					}
					
					Vector3 dir = (interactableTransforms[i].position - playerPos);

					if( dir.y < 10 )
					{
						dir.y = 0;
					}

					float testDist = dir.magnitude;
					if( testDist < interactDist )
					{
						closestTransform = interactableTransforms[i];
						interactDist = testDist;
					}
				}
				
				if( closestTransform )
				{
					if( closestTransform != oldInteract )
					{
						interactShowTime = NetworkManager.time;
					}
					closestInteractableTransform = closestTransform;
				}
			}

			interactableTransforms = new System.Collections.Generic.List<Transform>();
			interactableMBs = new System.Collections.Generic.List<MonoBehaviour>();
			
			closestTransform = null;
			
			interactMono = null;
			interactDist = 100;
			
			if( XInput.GetButtonDown( "Plant" ) )
			{
				if( haveShop && Shop.instance )
				{
					Shop.instance.selectedCategory = null;
				}
				
				for( int i = 0; i < interactableFields.Count; i++ )
				{
					if( !interactableFields[i] )
					{
						continue;
					}
					
					float testDist = (interactableFields[i].position - playerPos).magnitude;
					if( testDist < interactDist )
					{
						interactMono = interactableFieldMBs[i];
						closestTransform = interactableFields[i];
						interactDist = testDist;
					}
				}
				
				if( interactMono )
				{
					interactMono.transform.SendMessage( "XOnMouseUp" );
				}
			}
			else
			{
				Transform oldInteract = closestInteractableField;
				closestInteractableField = null;
				
				for( int i = 0; i < interactableFields.Count; i++ )
				{
					if( !interactableFields[i] )
					{
						continue;
					}
					
					float testDist = (interactableFields[i].position - playerPos).magnitude;
					if( testDist < interactDist )
					{
						closestTransform = interactableFields[i];
						interactDist = testDist;
					}
				}
				
				if( closestTransform )
				{
					if( closestTransform != oldInteract )
					{
						fieldShowTime = NetworkManager.time;
					}
					closestInteractableField = closestTransform;
				}
			}

			interactableFields = new System.Collections.Generic.List<Transform>();
			interactableFieldMBs = new System.Collections.Generic.List<MonoBehaviour>();
			
			// The tooltip only updates in the mouse pass; gamepad and touch passes leave it as it
			// was.
			DrawTooltip();
		}
	
		wasInGUI = isInGUI;
		isInGUI = false;
	}

	/// <summary>
	/// Draws in OnGUI coordinates from the state left by the last pass: the tooltip near the mouse,
	/// then the interact and plant prompt icons above their world anchors.
	/// </summary>
	public void InteractionGUI()
	{
		GUI.color = Color.white;
		
		Matrix4x4 matrix = GUI.matrix;
		
		if( tooltipTarget != null && tooltipText != string.Empty )
		{
			GUI.skin = ObjectManager.instance.skin;
			
			GUIStyle s = GUI.skin.GetStyle( "tooltip" );
			
			float maxwidth;
			
			GUIContent gui = new GUIContent( tooltipText );
				
			float minwidth;
			s.CalcMinMaxWidth( gui, out minwidth, out maxwidth );
			
			float height = s.CalcHeight( gui, maxwidth );
			
			// The tooltip is centred on the mouse horizontally and placed just above it. The y
			// axis is flipped because Input uses a bottom-left origin and GUI a top-left one.
			Rect r = new Rect( Input.mousePosition.x - (maxwidth/2.0f), Screen.height - Input.mousePosition.y - height, maxwidth, height );
			GUI.Label( r, gui, s );
		}
		
		if(closestInteractableTransform)
		{
			// A 64x64 icon scaled by the GUI scale, anchored above the interactable's world
			// position.
			Rect r = McTools.WorldToGUIRectAnchored( closestInteractableTransform.position, 64*XGUI.gscale, 64*XGUI.gscale, AnchorPosition.Above );
			
			float curveEval = GameGUIManager.instance.interactExpandCurve.Evaluate( NetworkManager.time - interactShowTime );
			
			if( curveEval > 0 )
			{
				// The expand curve, evaluated against time since the prompt target changed, scales
				// the icon around its centre. The saved matrix is restored afterwards so the scale
				// does not leak into later GUI calls.
				GUIUtility.ScaleAroundPivot( new Vector2( curveEval, curveEval ), r.center );
					
				// The bounce curve lifts the icon over time, and the texture follows the current
				// device type.
				GUI.DrawTexture( new Rect( r.x, r.y-interactionBounce.Evaluate(NetworkManager.time - interactShowTime), r.width, r.height ), XInput.inputType == XInput.InputType.GAMEPAD ? gamepadInteractIcon : keyboardInteractIcon );
			
				GUI.matrix = matrix;
			}
		}
		
		if(closestInteractableField)
		{
			Rect r = McTools.WorldToGUIRectAnchored( closestInteractableField.position, 64*XGUI.gscale, 64*XGUI.gscale, AnchorPosition.Above );
			
			float curveEval = GameGUIManager.instance.interactExpandCurve.Evaluate( NetworkManager.time - fieldShowTime );
			
			if( curveEval > 0 )
			{
				GUIUtility.ScaleAroundPivot( new Vector2( curveEval, curveEval ), r.center );
				
				GUI.DrawTexture( new Rect( r.x, r.y-interactionBounce.Evaluate(NetworkManager.time - fieldShowTime), r.width, r.height ), XInput.inputType == XInput.InputType.GAMEPAD ? gamepadPlantIcon : keyboardPlantIcon );
			
				GUI.matrix = matrix;
			}			
		}
	}

	public void AddInteractable( MonoBehaviour b )
	{
		AddInteractable( b, null, false, false );
	}

	/// <summary>
	/// Registers b for the next gamepad or mouse pass when its target is within UIInteractDistance
	/// of the player, or anyRange is set. Fields, and anything with forceField, go to the field
	/// lists. TurretBase, Stats and ResearchItem use their own anchor transform for the prompt, so
	/// target only affects their range check. Nothing is added without a player.
	/// </summary>
	public void AddInteractable( MonoBehaviour b, Transform target, bool forceField = false, bool anyRange = false )
	{
		if( target == null )
		{
			target = b.transform;
		}
		
		if( Player.me )
		{
			if( Vector3.Distance( target.position, Player.me.transform.position ) <= UIInteractDistance || anyRange )
			{
				if( b is Field )
				{
					Field f = b as Field;
					
					interactableFields.Add( f.outplugTransform ?
										   	f.outplugTransform	:
										   	f.transform );
					interactableFieldMBs.Add( b );
				}
				else if( forceField )
				{
					interactableFields.Add( target );
					interactableFieldMBs.Add( b );
				}
				else if( b is TurretBase )
				{
					TurretBase t = b as TurretBase;
					
					interactableTransforms.Add( t.interactionGUITransform ?
											   	t.interactionGUITransform	:
											   	t.transform );
					interactableMBs.Add( b );
				}
				else if( b is Stats )
				{
					Stats s = b as Stats;
					
					interactableTransforms.Add( s.healthBarAnchor ?
											   	s.healthBarAnchor	:
											   	s.transform );
					interactableMBs.Add( b );
				}
				else if( b is ResearchItem )
				{
					ResearchItem r = b as ResearchItem;
					
					interactableTransforms.Add( r.interactionTransform );
					interactableMBs.Add( b );
				}
				else
				{
					interactableTransforms.Add( target );
					interactableMBs.Add( b );
				}
			}
		}
	}
	
	/// <summary>
	/// Appended until the next gamepad pass clears the list.
	/// </summary>
	public void AddLockable( Stats s )
	{
		interactableEnemies.Add( s );
	}

	/// <summary>
	/// Fills the touch slots before LateUpdate reads them and flags mouse hover over UICamera
	/// objects. It skips everything when there is no main camera or the level has ended.
	/// </summary>
	void Update()
	{
		if( !Camera.main )
		{
			return;
		}
		
		if( Level.instance && Level.instance.Ended() )
		{
			return;
		}
		
		if( XInput.inputType == XInput.InputType.TOUCH )
		{
			moveTouchSet = false;
			fireTouchSet = false;
			lookTouchSet = false;
			XInput.fireDown = false;
			
			// The first new finger takes the move slot, the second the fire slot, the third the
			// look slot; further fingers are ignored until a slot frees.
			for( int i = 0; i < XInput.touchCount; i++ )
			{
				Touch temp = XInput.touches[i];
				
				if( temp.phase == TouchPhase.Began )
				{
					if( moveTouchID == -1 )
					{
						moveTouchID = temp.fingerId;
						moveTouch = temp;
						moveTouchSet = true;
						XInput.fireDown = true;
					}
					else if( fireTouchID == -1 )
					{
						fireTouchID = temp.fingerId;
						fireTouch = temp;
						fireTouchSet = true;
						XInput.fireDown = true;
					}
					else if( lookTouchID == -1 )
					{
						lookTouchID = temp.fingerId;
						lookTouch = temp;
						lookTouchSet = true;
					}
				}
				else if( temp.phase == TouchPhase.Ended || temp.phase == TouchPhase.Canceled )
				{
					// An ended or cancelled finger still marks its slot set for this frame but
					// frees the ID. The touch pass reads set-with-ID -1 as a finger lifted.
					if( temp.fingerId == moveTouchID )
					{
						moveTouch = temp;
						moveTouchSet = true;
						moveTouchID = -1;
					}
					else if( temp.fingerId == fireTouchID )
					{
						fireTouch = temp;
						fireTouchSet = true;
						fireTouchID = -1;
					}
					else if( temp.fingerId == lookTouchID )
					{
						lookTouch = temp;
						lookTouchSet = true;
						lookTouchID = -1;
					}
				}
				else
				{
					if( temp.fingerId == moveTouchID )
					{
						moveTouch = temp;
						moveTouchSet = true;
					}
					else if( temp.fingerId == fireTouchID )
					{
						fireTouch = temp;
						fireTouchSet = true;
					}
					else if( temp.fingerId == lookTouchID )
					{
						lookTouch = temp;
						lookTouchSet = true;
					}
				}
			}
			
			// A slot whose finger did not appear this frame is freed, so a finger lost without an
			// end event cannot hold the slot.
			if( !moveTouchSet )
			{
				moveTouchID = -1;
			}
			
			if( !fireTouchSet )
			{
				fireTouchID = -1;
			}
			
			if( !lookTouchSet )
			{
				lookTouchID = -1;
			}
		}
		else
		{
			if( XInput.inputType == XInput.InputType.MOUSE && UICamera.hoveredObject != null )
			{
				isInGUI = true;
			}
		}
	}
	
	/// <summary>
	/// Serializable so pairs of large and small fonts can be set in the inspector.
	/// </summary>
	[System.Serializable]
	public class FontReplacement
	{
		public Font largeFont, smallFont;
	}

}
