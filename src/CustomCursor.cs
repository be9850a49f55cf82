/*
 * Chooses and shows the mouse cursor, either as a hardware cursor set through Cursor.SetCursor or
 * as a software texture drawn in OnGUI. Other code requests a mode during the frame, for instance
 * through Interact. LateUpdate then decides from the input type, mouse look and level state
 * whether the cursor is visible and locked, and applies the mode if it changed. It stores that
 * mode in lastMode and resets mode to NORMAL, so a mode lasts only as long as it is requested
 * every frame. OnGUI draws from lastMode, and in fullscreen Awake confines the pointer to the
 * screen through the Windows ClipCursor call.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class CustomCursor : MonoBehaviour
{
    /// <summary>
    /// Cached single instance, set in Awake or found by the instance getter when unset.
    /// </summary>
    public static CustomCursor _instance;
    public enum CustomCursorMode { NORMAL, INTERACT, ATTACK, INTERACT_INACTIVE, INVISIBLE };

    public Texture2D cursor;
    public Texture2D interact;
    public Texture2D interactInactive;
    public Texture2D attack;

    public Texture2D clearCursor;
    public float width;
    public float height;

    /// <summary>
    /// Mode applied in the previous LateUpdate; the texture is changed only when mode differs from
    /// it, and the software cursor draws from it.
    /// </summary>
    CustomCursorMode lastMode;
    CustomCursorMode _mode;
    public static bool fixedCursor;

    /// <summary>
    /// When false, OnGUI draws the cursor texture itself and the system cursor is hidden.
    /// </summary>
    private bool hardwareCursor = true;

    /// <summary>
    /// Whether the cursor should be visible at all; combined with hardwareCursor to set
    /// Screen.showCursor.
    /// </summary>
    static bool _showCursor = true;

    public static CustomCursor instance
    {
        get
        {
            // Unity's implicit bool test also treats a destroyed instance as missing, so the scene
            // is searched again.
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(CustomCursor)) as CustomCursor;
            }
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;

        //keep the cursor in the window to stop stupid accidental clicking when tabbed out
        if (Screen.fullScreen)
        {
            // The rectangle spans 0,0 to width-1,height-1, for example 1919,1079 on a 1920x1080
            // screen.
            RECT rct;
            rct.Left = 0;
            rct.Top = 0;
            rct.Right = Screen.width - 1;
            rct.Bottom = Screen.height - 1;
            ClipCursor(ref rct);
        }
    }

    public CustomCursorMode mode
    {
        get { return _mode; }
        set {
            _mode = value;
        }
    }

    public void Interact(bool inRange)
    {
        mode = inRange ? CustomCursorMode.INTERACT : CustomCursorMode.INTERACT_INACTIVE;
    }

    /// <summary>
    /// Passing true switches to the software cursor, which hides the system cursor straight away.
    /// </summary>
    public void SoftwareCursor(bool on)
    {
        hardwareCursor = !on;
        ChangeHardwareCursor();
    }

    private static bool showCursor
    {
        get { return _showCursor;}
        set { _showCursor = value; }
    }

    public static bool lockCursor
    {
        get {
            return Screen.lockCursor;
        }
        set
        {
            bool oldValue = Screen.lockCursor;
            Screen.lockCursor = value;
        }
    }

    public void ResetCursor()
    {
        showCursor = true;
        lockCursor = false;

        // The clear texture is set first and the normal one second, so SetCursor runs with NORMAL
        // after visibility has been restored.
        mode = CustomCursorMode.INVISIBLE;
        ChangeHardwareCursor();
        mode = CustomCursorMode.NORMAL;
        ChangeHardwareCursor();
    }

    private void ChangeHardwareCursor()
    {
        // The system cursor shows only when the cursor should be visible and hardware mode is in
        // use.
        Screen.showCursor = _showCursor && hardwareCursor;

        Vector2 hotSpot = Vector2.zero;
        Texture2D tex = cursor;
        // A hidden system cursor gets the clear texture.
        if (!Screen.showCursor)
        {
            tex = clearCursor;
        }
        else if (hardwareCursor)
        {
            // ATTACK centres the hot spot, e.g. a 32x32 texture gives (16,16); NORMAL and
            // INTERACT_INACTIVE keep the default texture with a top-left hot spot.
            switch (mode)
            {
                case CustomCursorMode.ATTACK:
                    tex = attack;
                    hotSpot.x = attack.width / 2;
                    hotSpot.y = attack.height / 2;
                    break;
                case CustomCursorMode.INTERACT:
                    tex = interact;
                    break;
                case CustomCursorMode.INVISIBLE:
                    tex = clearCursor;
                    break;
            }
        }
        Cursor.SetCursor(tex, hotSpot, CursorMode.Auto);
    }

    void LateUpdate()
    {
        // Touch input hides and unlocks the cursor every frame and skips all mode handling.
        if (XInput.inputType == XInput.InputType.TOUCH)
        {
            showCursor = false;
            lockCursor = false;
            ChangeHardwareCursor();
            return;
        }

        bool show = true;

        // The cursor is hidden for non-mouse input, and also for mouse look or a locked player
        // view while a level is in progress, not ended, not paused and without the info zoom.
        if(XInput.inputType != XInput.InputType.MOUSE)
        {
            show = false;
        }
        else if(MouseOrbitAndZoomCamera.instance.useMouseLook || (Player.me && Player.me.lockedView))
        {
            if(!GameGUIManager.instance.paused && !GameGUIManager.instance.infoZoomActive && Level.instance && Level.instance.InProgress() && !Level.instance.Ended())
            {
                show = false;
            }
        }

        if (show)
        {
            // On becoming visible the clear texture goes on first; because mode is reset to NORMAL
            // at the end of the frame, the next frame finds NORMAL differing from lastMode and
            // sets the real texture.
            if (!showCursor)
            {
                showCursor = true;
                mode = CustomCursorMode.INVISIBLE;
                ChangeHardwareCursor();
                lastMode = mode;
            }
            else if (mode == CustomCursorMode.INVISIBLE)
            {
                mode = CustomCursorMode.NORMAL;
                ChangeHardwareCursor();
                lastMode = mode;
            }
            lockCursor = false;
        }
        else
        {
            // Hiding locks the cursor to the screen centre.
            if (showCursor)
            {
                showCursor = false;
                if (XInput.inputType != XInput.InputType.TOUCH)
                {
                    lockCursor = true;
                }
            }
        }

        // Over GUI, or while fixedCursor is set, any requested mode is replaced with NORMAL.
        if (Interaction.wasInGUI || fixedCursor)
        {
            if (mode != CustomCursorMode.NORMAL)
            {
                mode = CustomCursorMode.NORMAL;
            }
        }
        if (mode != lastMode)
        {
            ChangeHardwareCursor();
        }
        // lastMode keeps this frame's mode for the next change test and for OnGUI, which runs
        // after mode has been reset below.
        lastMode = mode;
        mode = CustomCursorMode.NORMAL;
    }

    public void OnApplicationFocus(bool focus)
    {
        // Regaining focus reapplies the normal cursor; repeated focus events without a loss in
        // between do nothing.
        if (focus && focus != lastFocus)
        {
            mode = CustomCursorMode.NORMAL;
            ChangeHardwareCursor();
        }
        lastFocus = focus;
    }

    bool lastFocus = true;

    public void OnGUI()
    {
        if (XInput.inputType == XInput.InputType.MOUSE && !hardwareCursor)
        {
            // Drawing is skipped only when a player with a locked view exists and a GUI manager
            // exists that reports object GUI as not hidden.
            if(!Player.me || !Player.me.lockedView || !GameGUIManager.instance || GameGUIManager.instance.HideObjectGUI())
            {
                // A negative depth draws the cursor above GUI that uses higher depth values.
                GUI.depth = -10;
                Vector3 mousePos = Event.current.mousePosition;
                // The size is scaled by XGUI.gscale, and the rect starts at the pointer, so by
                // default the texture's top-left corner is the hot spot.
                Rect r = new Rect(mousePos.x, mousePos.y, width * XGUI.gscale, height * XGUI.gscale);
                Texture2D tex = cursor;
                switch (lastMode)
                {
                    case CustomCursorMode.INTERACT:
                        // INTERACT shifts up and left by a fifth of its size, for example 20 px
                        // for a 100 px cursor; ATTACK is centred on the pointer.
                        r.x -= r.width * 0.2f;
                        r.y -= r.height * 0.2f;
                        tex = interact;
                        break;
                    case CustomCursorMode.INTERACT_INACTIVE:
                        tex = interactInactive;
                        break;
                    case CustomCursorMode.ATTACK:
                        r.x -= r.width / 2f;
                        r.y -= r.height / 2f;
                        tex = attack;
                        break;
                    case CustomCursorMode.INVISIBLE:
                        tex = clearCursor;
                        break;
                }
                GUI.DrawTexture(r, tex);
            }
        }
    }

    /// <summary>
    /// Matches the Windows RECT layout that is passed by reference to ClipCursor.
    /// </summary>
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [DllImport("user32.dll")]
    static extern bool ClipCursor(ref RECT lpRect);
}
