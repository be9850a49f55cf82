/*
 * Shows a newly collected research blueprint full screen, then shrinks it toward its shop
 * category. OnShuttleCollect marks unresearched research as done and calls
 * ShowFullScreenBlueprint, which pauses dialogue, sets NetworkManager.timeScale to zero, records
 * where the blueprint came from and where it will fly to, and may start the voice-over coroutine.
 * OnGUI draws the zoom-in while showBlueprintFullScreen is set. HideBlueprint clears that flag and
 * sets animating, so OnGUI then plays the shrink-and-move animation until animationLength has
 * passed on NetworkManager.time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResearchBlueprintUnlockListener : GameEventListener 
{
    public bool debug = false;

    /// <summary>
    /// Set in AwakeListener; the last listener to wake is the one other code reaches.
    /// </summary>
    public static ResearchBlueprintUnlockListener instance;
    public AnimationCurve blueprintFullScreenCurve;
    public AnimationCurve blueprintBlackoutAlphaCurve;
    /// <summary>
    /// While true, OnGUI draws the full-screen view; HideBlueprint clears it and starts the shrink
    /// animation.
    /// </summary>
    internal bool showBlueprintFullScreen = false;
    Research fullScreenBlueprint;
    Vector3 blueprintSpawnPoint;
    /// <summary>
    /// Real-time stamp from ShowFullScreenBlueprint; the zoom and blackout curves are evaluated
    /// against it.
    /// </summary>
    internal float blueprintFullScreenStartTime;
    /// <summary>
    /// Voice-over object spawned by PlayAudioDescription; HideBlueprint stops it, and the coroutine
    /// waits for it to finish before starting the next one.
    /// </summary>
    GameObject audioPlaying = null;
    public GameObject blueprintSoundOb;
    public GameObject blueprintVoiceOb;
    public Rect blueprintFullScreenRect;
    public Rect blueprintNameRect;
    public Rect blueprintDescriptionRect;
    public Rect blueprintResearchRect;

    /// <summary>
    /// Longest end time of the shrink and move curves, worked out in Start.
    /// </summary>
    float animationLength = 0;
    float animationStartTime;
    Texture2D picture;
    string text;

    public AnimationCurve blueprintShrinkCurve;
    public AnimationCurve blueprintMoveCurve;
    /// <summary>
    /// True from HideBlueprint until OnGUI finds the shrink animation over or the texture missing.
    /// </summary>
    bool animating = false;
    bool animatingOut = false;
    string cost;
    Shop.Purchaseable product;
    /// <summary>
    /// Screen position of the shop category button that the shrinking blueprint moves toward.
    /// </summary>
    Vector2 targetCoords;
    Vector2 last;
    /// <summary>
    /// While animating, this category's hideMe is true so its button is hidden until the blueprint
    /// has landed on it.
    /// </summary>
    Shop.ProductCategory category;

    public override void AwakeListener()
    {
        instance = this;
        base.AwakeListener();
    }

    void Start()
    {
        if(debug)
        {
            ShowFullScreenBlueprint(ResearchResourceManager.instance.GetResearch("laser mk1"), Shuttle.instance.transform.position);
        }
        // animationLength takes the later of the two curves' last key times. For example, a shrink
        // curve ending at 0.8 and a move curve ending at 1.2 give 1.2.
        animationLength = blueprintShrinkCurve.keys[blueprintShrinkCurve.length - 1].time;
        float t = blueprintMoveCurve.keys[blueprintMoveCurve.length - 1].time;
        if(t > animationLength)
        {
            animationLength = t;
        }
    }

    public override void OnShuttleCollect(Item item, Transform transform) {
        // Only items with this base name are handled; every other collected item is ignored.
        if(item.baseName == "research blueprint")
        {
            var pickupBlueprint = item.GetComponent<PickupResearchBlueprint>();
            
            if(pickupBlueprint)
            {
                Research blueprint = ResearchResourceManager.instance.GetResearch(pickupBlueprint.researchName);
                // Blueprints naming unknown research are logged and dropped.
                if(blueprint == null)
                {
                    Debug.LogError("No research found for: '" + pickupBlueprint.researchName + "'");
                    return;
                }
                Debug.Log("R: " + blueprint.name);
                // Research that is already done is not reported again, so a second blueprint for
                // the same research shows nothing.
                if(!ResearchResourceManager.instance.IsResearched(blueprint.name))
                {
                    // Level is told first, then the research is marked done for both the current
                    // game and the campaign before CheckResearch runs and the blueprint is shown.
                    Level.instance.OnBlueprintFound(blueprint);
                    ResearchResourceManager.instance.SetResearched(blueprint.name);
                    ResearchResourceManager.instance.SetResearchedCampaign(blueprint.name);
                    ResearchResourceManager.instance.CheckResearch();
                    ShowFullScreenBlueprint(blueprint, item.transform.position);
                    // Update you pets!
                    Player.me.CreatePets();
                }
            }
        }
    }

    public void ShowFullScreenBlueprint(Research r, Vector3 spawnPoint)
    {
        // Research without a blueprint texture shows nothing and leaves time and dialogue running.
        if(r.blueprint)
        {
            DialogueManager.instance.Pause();
            Debug.Log("PAUSING");
            fullScreenBlueprint = r;
            showBlueprintFullScreen = true;
            blueprintSpawnPoint = spawnPoint;
            // Game time stops here and starts again in HideBlueprint, so the animations that must
            // run meanwhile use Time.realtimeSinceStartup.
            NetworkManager.timeScale = 0;
            product = Shop.instance.FindProduct(r);
            // If a new blueprint arrives during the previous shrink, the previous category's
            // button is shown again before category is replaced.
            if(animating && category != null) category.hideMe = false;
            category = Shop.instance.GetCategory(product);
            targetCoords = Shop.instance.GetCategoryPosition(category);
            GameGUIManager.instance.hideGUI = true;
            blueprintFullScreenStartTime = Time.realtimeSinceStartup;
            if(r.descriptionAudio)
            {
                StartCoroutine(PlayAudioDescription(r, spawnPoint));
            }
            else
            {
                // Without a voice-over, a one-shot sound object is spawned at the player instead.
                RecycleManager.instance.InstantiateGameObject(blueprintSoundOb, Player.me.transform.position, Player.me.transform.rotation);
            }
        }
    }

    IEnumerator PlayAudioDescription(Research r, Vector3 playPoint)
    {
        // Waits for any earlier voice-over to finish, then for any running shrink animation, so
        // that clips never overlap.
        while(audioPlaying && audioPlaying.audio.isPlaying)
        {
            yield return null;
        }
        DialogueManager.instance.Pause();
        while(animating)
        {
            yield return null;
        }
        // Other audio is muted here; HideBlueprint unmutes it only when no dialogue is playing.
        GameGUIManager.instance.MuteNonDialogue();
        audioPlaying = RecycleManager.instance.InstantiateGameObject(blueprintVoiceOb, playPoint, Quaternion.identity);
        audioPlaying.audio.clip = r.descriptionAudio;
        audioPlaying.audio.volume = GameGUIManager.instance.GetDialogueVolume();
        audioPlaying.audio.Play();
    }

    void OnGUI()
    {
        if(showBlueprintFullScreen)
        {
            GUI.skin = ObjectManager.instance.skin;
            Texture2D tex = fullScreenBlueprint.blueprint;
            // If the texture has gone, the pause ends and the GUI comes back without running the
            // shrink animation.
            if(!tex)
            {
                NetworkManager.timeScale = 1;
                showBlueprintFullScreen = false;
                GameGUIManager.instance.hideGUI = false;
                return;
            }

            // Alpha comes from the blackout curve, measured in seconds of real time since the
            // blueprint appeared.
            Color blackoutColor = new Color(1,1,1, blueprintBlackoutAlphaCurve.Evaluate(Time.realtimeSinceStartup - blueprintFullScreenStartTime));
            GUI.color = blackoutColor;
            GUI.DrawTexture(new Rect(0,0,Screen.width, Screen.height), GameGUIManager.instance.pauseBlackOutTex);
            GUI.color = Color.white;
            
            Rect r = XGUI.GScale(blueprintFullScreenRect, true);
            // Height keeps the texture's aspect ratio. A scaled width of 800 with a 1024×512
            // texture gives a height of 400.
            r.height = r.width * tex.height / tex.width;
            r.center = new Vector2(Screen.width / 2, Screen.height / 2);

            // The curve value sets the zoom. At 0 the blueprint sits at its world spawn point and
            // is not drawn; at 1 it is centred at full size.
            float curveVal = blueprintFullScreenCurve.Evaluate(Time.realtimeSinceStartup - blueprintFullScreenStartTime);
            var savedMatrix = GUI.matrix;
            // This seems a bit silly but it helps to stop last zoom
            // from accidentally firing to close the blueprint.
            GameGUIManager.instance.lastZoomFinished = Time.time;
            // Below 1, the centre is lerped from the spawn point's screen position to the screen
            // centre. A value of 0.5 puts it halfway between them.
            if(curveVal < 1)
            {
                Rect sp = McTools.WorldToGUIRect(blueprintSpawnPoint, 32, 32);
                Vector2 v = r.center;
                v.x = Mathf.Lerp(sp.center.x, v.x, curveVal);
                v.y = Mathf.Lerp(sp.center.y, v.y, curveVal);
                r.center = v;
            }
            
            if(curveVal > 0)
            {
                SetCameraFX.blurEffect = true;
                // ScaleAroundPivot changes GUI.matrix, so everything drawn after it in this block
                // scales with the blueprint until the matrix is restored below.
                GUIUtility.ScaleAroundPivot(new Vector2(curveVal, curveVal), r.center);
                Rect mr = r;
                mr.height = 50 * XGUI.gscale;
                // The title sits 50 scaled units tall just above the blueprint. It is drawn first
                // in black, 5 units up and to the left, then in white at its true place, which
                // gives a shadow.
                mr.y -= mr.height;
                mr.y -= 5 * XGUI.gscale;
                mr.x -= 5 * XGUI.gscale;
                GUI.color = Color.black;
                GUI.Label(mr, Localization.instance.Get("NEW TECHNOLOGY UNLOCKED"), GUI.skin.GetStyle("blueprint fullscreen title"));
                GUI.color = Color.white;
                mr.y += 5 * XGUI.gscale;
                mr.x += 5 * XGUI.gscale;
                GUI.Label(mr, Localization.instance.Get("NEW TECHNOLOGY UNLOCKED"), GUI.skin.GetStyle("blueprint fullscreen title"));
                GUI.DrawTexture(r, tex);

                Rect nr = XGUI.GScale(blueprintNameRect);
                nr.x += r.x;
                nr.y += r.y;
                GUI.Label(nr, fullScreenBlueprint.friendlyName, GUI.skin.GetStyle("blueprint fullscreen name"));

                Rect dr = XGUI.GScale(blueprintDescriptionRect);
                dr.x += r.x;
                dr.y += r.y;
                // Description text is looked up under the key "D" followed by the research name.
                GUI.Label(dr, Localization.instance.Get("D" + fullScreenBlueprint.name), GUI.skin.GetStyle("blueprint fullscreen description"));

                // Prepare draw close
                Rect c;
                // With a gamepad, the close prompt is centred horizontally relative to the screen
                // bottom; with a mouse, it is placed relative to the blueprint.
                if(XInput.inputType == XInput.InputType.GAMEPAD)
                {
                    c = XGUI.GScale(GameGUIManager.instance.infoZoomCloseRectGamepad);
                    c.x += Screen.width/2f - c.width/2f;
                    c.y += Screen.height;
                }
                else
                {
                    c = XGUI.GScale(GameGUIManager.instance.infoZoomCloseRect);
                    c.x += r.x;
                    c.y += r.y;
                }

                // Draw close button
                if(XInput.inputType == XInput.InputType.GAMEPAD)
                {
                    Rect gamepadCloseRect = c;
                    // The gamepad branch draws a 64-unit icon with the text label to its right and
                    // does not act on the button's result. Only the mouse branch calls
                    // HideBlueprint from here.
                    gamepadCloseRect.height = gamepadCloseRect.width = XGUI.gscale * 64;
                    c.x += gamepadCloseRect.width;
                    c.y -= c.height / 2;
                    gamepadCloseRect.y -= gamepadCloseRect.height;
                    XGUI.Button(gamepadCloseRect, string.Empty, GUI.skin.GetStyle("zoom close button gamepad"));
                    GUI.Label(c, Localization.Localize(", to close"));
                }
                else if(XGUI.Button(c, string.Empty, GUI.skin.GetStyle("zoom close button")))
                {
                    GameGUIManager.instance.ClickSound();
                    HideBlueprint();
                }

                Rect researchRect = XGUI.GScale(blueprintResearchRect);
                researchRect.x += r.x;
                researchRect.y += r.y + r.height;


                // Restores the matrix saved before scaling. It is only changed when curveVal is
                // above 0.
                GUI.matrix = savedMatrix;
            }
        }
        else if(animating)
        {
            // This seems a bit silly but it helps to stop last zoom
            // from accidentally firing to close the blueprint.
            GameGUIManager.instance.lastZoomFinished = Time.time;
            GUI.skin = ObjectManager.instance.skin;

            // The shrink runs on NetworkManager.time from the moment HideBlueprint set
            // animationStartTime.
            float t = NetworkManager.time - animationStartTime;
            if(t > animationLength)
            {
                // Once the animation is over, the category button it was covering is shown again.
                animating = false;
                if(category != null) category.hideMe = false;
                GameGUIManager.instance.infoZoomClosing = false;
            }
            else
            {
                Texture2D tex = fullScreenBlueprint.blueprint;
                if(!tex)
                {
                    animating = false;
                    GameGUIManager.instance.infoZoomClosing = false;
                    return;
                }

                float blueprintScale = blueprintShrinkCurve.Evaluate(t);
                float moveIt = blueprintMoveCurve.Evaluate(t);

                Rect r = XGUI.GScale(blueprintFullScreenRect, true);
                r.height = r.width * tex.height / tex.width;
                r.center = new Vector2(Screen.width / 2, Screen.height / 2);
                if(blueprintScale > 0)
                {
                    Matrix4x4 savedMatrix = GUI.matrix;
                    // The move curve carries the centre from the screen centre (0) to the category
                    // button (1) while the shrink curve scales it.
                    r.center = Vector2.Lerp(r.center, targetCoords, moveIt);
                    GUIUtility.ScaleAroundPivot(new Vector2(blueprintScale, blueprintScale), r.center);
                    GUI.DrawTexture(r, tex);

                    Rect nr = XGUI.GScale(blueprintNameRect);
                    nr.x += r.x;
                    nr.y += r.y;
                    GUI.Label(nr, fullScreenBlueprint.friendlyName, GUI.skin.GetStyle("blueprint fullscreen name"));

                    Rect dr = XGUI.GScale(blueprintDescriptionRect);
                    dr.x += r.x;
                    dr.y += r.y;
                    GUI.Label(dr, Localization.instance.Get("D" + fullScreenBlueprint.name), GUI.skin.GetStyle("blueprint fullscreen description"));


                    GUI.matrix = savedMatrix;
                }
                if(category != null && Shop.instance.shopShortcutShowOffset > 0)
                {
                    GUI.color = new Color(1,1,1, 0.5f);
                    float offset = 0;
                    // The category button slides in over the first 0.25 seconds and out over the
                    // last 0.25. For example, at t = 0.1 the offset is (0.25 − 0.1) × 4 = 0.6, and
                    // at t = animationLength it is 1. The result is capped at
                    // shopShortcutShowOffset.
                    if(t < 0.25f) offset = (0.25f - t) * (1/0.25f);
                    if(t > animationLength - 0.25f) offset = (0.25f - animationLength + t) * (1/0.25f);
                    if(offset > Shop.instance.shopShortcutShowOffset) offset = Shop.instance.shopShortcutShowOffset;
                    Shop.instance.DrawCategoryButton(category, offset);
                }
            }
        }
    }

    public void HideBlueprint()
    {
        SetCameraFX.blurEffect = false;
        // Undoes the pause from ShowFullScreenBlueprint and hands drawing over to the shrink
        // animation in OnGUI.
        NetworkManager.timeScale = 1;
        showBlueprintFullScreen = false;
        GameGUIManager.instance.hideGUI = false;
        GameGUIManager.instance.infoZoomClosing = true;
        animating = true;
        animationStartTime = NetworkManager.time;

        if(category != null) category.hideMe = true;
        // Stop sound and bring sound back up if no dialogue playing
        if(audioPlaying)
        {
            // Stopping all coroutines also drops any PlayAudioDescription that is still waiting.
            // This branch runs only once a voice object exists.
            StopAllCoroutines();
            audioPlaying.audio.Stop();
            if(!DialogueManager.instance.playing)
            {
                GameGUIManager.instance.UnMuteNonDialogue();
            }
        }
        DialogueManager.instance.UnPause();
    }
}
