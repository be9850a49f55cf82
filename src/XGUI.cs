/*
 * Static wrappers around Unity's immediate-mode GUI that adapt controls to mouse, touch and
 * gamepad input. With the mouse, hovering over a drawn button sets Interaction.isInGUI, and with
 * touch the press comes from McTools.GUITouchBegan. For the gamepad, drawing numbered controls
 * raises maxIndex, GamepadUp and GamepadDown move selectIndex within 0..maxIndex, and menuSelect
 * carries a pending press to the selected control. GScale and the Flip helpers map design-space
 * rects to screen space.
 */
using UnityEngine;

public class XGUI : MonoBehaviour {

	/// <summary>
	/// Multiplier that GScale applies to every rect coordinate and size.
	/// </summary>
	public static float gscale = 1;

	internal static float selectIndex = 0;
	internal static float maxIndex = 0;
	/// <summary>
	/// Pending gamepad confirm; the selected Toggle or indexed Button that is drawn consumes it.
	/// </summary>
	internal static bool menuSelect = false;

	public static float xoffset;

	// new: screen adaptive gui scaling. The width for which all the gui elements were designed
	public static float targetWidth = 1024;
	
	// normal controls
	
	public static bool Button( Rect rect, string text ) {
		CheckInGUI( rect );
		bool v = GUI.Button( rect, text );
		// On touch, the press comes from the touch check on rect instead of GUI.Button, though the
		// button is still drawn.
		if( XInput.inputType == XInput.InputType.TOUCH ) return McTools.GUITouchBegan( rect ); else return v;
	}

	public static void CheckInGUI(Rect rect){
		if(XInput.inputType == XInput.InputType.MOUSE ){
			if(rect.Contains(Event.current.mousePosition)) Interaction.isInGUI = true;
		}
	}


	public static bool Button( Rect rect, Texture image ) {
		CheckInGUI( rect );
		bool v = GUI.Button( rect, image );
		if( XInput.inputType == XInput.InputType.TOUCH ) return McTools.GUITouchBegan( rect ); else return v;
	}

	public static bool Button( Rect rect, Texture image, GUIStyle style ) {
		return Button( rect, new GUIContent(image), style );
		}
	
	public static bool Button( Rect rect, string text, GUIStyle style ) {
		return Button( rect, new GUIContent(text), style );
	}
	
	public static bool Button( Rect rect, GUIContent content, GUIStyle style ) {
		bool returnValue = GUI.Button( rect, content, style );
		CheckInGUI( rect );
		if( XInput.inputType == XInput.InputType.TOUCH ) return McTools.GUITouchBegan( rect );
		return returnValue;
	}
	
	// gamepad controls

	public static bool Toggle( Rect rect, bool previous, string text, int index ) {
		if(index > maxIndex) maxIndex = index;
		// A pending confirm on the selected toggle flips its value before drawing; the highlight
		// icon is drawn only in gamepad mode.
		if( index == selectIndex && menuSelect ) {
			previous = !previous;
			menuSelect = false;
		}
		bool result = GUI.Toggle( rect, previous, text );
		if( index == selectIndex && XInput.inputType == XInput.InputType.GAMEPAD && GameGUIManager.instance ) {
			Rect r = GScale( GameGUIManager.instance.gamepadToggleSelectRect );
			r.x += rect.x;
			r.y += rect.y;
			GUI.DrawTexture( r, GameGUIManager.instance.gamepadSelectIcon );
		}
		return result;
	}
	
	public static float HorizontalSlider( Rect rect, float previous, float leftVal, float rightVal, int index ) {
		if(index > maxIndex) maxIndex = index;
		if( index == selectIndex ) {
			if( XInput.menuLeft ) {
				// Each left or right step moves by a tenth of the range and is clamped: for a
				// range of 0 to 1, a value of 0.95 plus 0.1 gives 1.
				previous = Mathf.Clamp( previous - ( ( rightVal - leftVal ) / 10 ), leftVal, rightVal );
			}
			if( XInput.menuRight ) {
				previous = Mathf.Clamp( previous + ( ( rightVal - leftVal ) / 10 ), leftVal, rightVal );
			}
		}
		float result = GUI.HorizontalSlider( rect, previous, leftVal, rightVal );
		if( index == selectIndex && GameGUIManager.instance ) {
			Rect r = GScale( GameGUIManager.instance.gamepadSelectRect );
			r.x += rect.x;
			r.y += rect.y;
			GUI.DrawTexture( r, GameGUIManager.instance.gamepadMoveIcon );
		}
		return result;
	}

	public static void ResetGamepad() {
		// Resets only maxIndex, so the controls drawn next rebuild it while selectIndex is kept.
		maxIndex = 0;
	}
	
	public static void GamepadUp() {
		selectIndex--;
		if(selectIndex<0){
			selectIndex = 0;
		}
	}

	public static void GamepadDown() {
		selectIndex++;
		if(selectIndex>maxIndex){
			selectIndex = maxIndex;
		}
	}
	
	public static bool Button( Rect rect, Texture content, GUIStyle style, GUIStyle selectedStyle, int index ) {
		return Button( rect, new GUIContent( content ), style, selectedStyle, index );
	}

	public static bool Button( Rect rect, string content, GUIStyle style, GUIStyle selectedStyle, int index ) {
		return Button( rect, new GUIContent( content ), style, selectedStyle, index );
	}

	public static bool Button( Rect rect, GUIContent content, GUIStyle style, GUIStyle selectedStyle, int index ) {
		if( XInput.inputType == XInput.InputType.GAMEPAD ) {
			if(index > maxIndex) maxIndex = index;
			if( index == selectIndex ) {
				// The selected button uses selectedStyle and also fires on a pending confirm; a
				// press sets skipInputThisFrame to the current frame.
				bool result = Button( rect, content, selectedStyle ) || menuSelect;
				menuSelect = false;
				if(result){
					UICamera.skipInputThisFrame = Time.frameCount;
				}
				if( GameGUIManager.instance ) {
					Rect r = GScale( GameGUIManager.instance.gamepadSelectRect );
					r.x += rect.x;
					r.y += rect.y;
					GUI.DrawTexture( r, GameGUIManager.instance.gamepadSelectIcon );
				}
				return result;
			}
		} else {
			CheckInGUI( rect );
		}
		// Unselected gamepad buttons and all other input types fall through to the plain styled
		// button.
		return Button( rect, content, style );
	}
	
	public static Rect FlipY( Rect r ) {
		// Mirrors vertically: with a screen height of 600, a rect at y 10 that is 50 tall moves to
		// y 540.
		return new Rect( r.x, Screen.height - r.y - r.height, r.width, r.height );
	}
	
	public static Rect FlipX( Rect r ) {
		return new Rect( Screen.width - ( r.width + r.x ) , r.y, r.width, r.height );
	}
	
	public static Rect GScale( Rect r, bool absolute ) {
		// xoffset is added to x only for absolute rects.
		return new Rect( r.x * gscale +  (absolute ? xoffset : 0f), r.y * gscale, r.width * gscale, r.height * gscale  );
	}

	public static Rect GScale( Rect r ) {
		return GScale( r, false );
	}
	
}
