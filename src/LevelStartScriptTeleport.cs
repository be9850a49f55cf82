using System.Collections;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Drives the camera and player sequence at the start and end of a level: optional intro camera,
/// teleport entrance, then players placed at the entrance.
/// </summary>
public class LevelStartScriptTeleport : MonoBehaviour
{

    public Camera cameraIntro;		// view of planet related stuff
    public Camera cameraMAIN;		// free view 
    public Camera cameraLevelLoad;	// for when we aren't using the intro cameraIntro but still want to freeze the game

    public RestartPoint teleportEntrance;

    bool skipIntro;
    Teletyper teletyper;
    private bool mainIntro = false;
    /// <summary>
    /// Exactly one of the three cameras stays active; a null camera is skipped. If the loader and
    /// intro cameras are the same object, the later SetActive call wins and the intro camera ends
    /// up hidden.
    /// </summary>
    private void SwitchCamera(CameraSequence sequence)
    {
        if (cameraLevelLoad == cameraIntro)
        {
            Debug.LogError("CAMERA intro = loader, it will break things");
        }

        if (cameraIntro)
        {
            cameraIntro.gameObject.SetActive(sequence == CameraSequence.INTRO);
        }
        if (cameraMAIN)
        {
            cameraMAIN.gameObject.SetActive(sequence == CameraSequence.MAIN);
        }
        if (cameraLevelLoad)
        {
            cameraLevelLoad.gameObject.SetActive(sequence == CameraSequence.LEVELLOAD);
        }

        Muzak.instance.DisableDoppler();

    }
    /// <summary>
    /// Despite the name, the main camera is left active; only the intro and loader cameras are
    /// turned off. Unlike SwitchCamera, this assumes cameraMAIN is set.
    /// </summary>
    public void DisableAllCameras()
    {
        if (cameraIntro)
        {
            cameraIntro.gameObject.SetActive(false);
        }
        cameraMAIN.gameObject.SetActive(true);
        if (cameraLevelLoad)
        {
            cameraLevelLoad.gameObject.SetActive(false);
        }
    }
    void Awake()
    {
        teletyper = GetComponent<Teletyper>();
        if (teletyper)
        {
            teletyper.enabled = false;
        }
    }
    IEnumerator OnStartLevel()
    {
        yield return StartCoroutine(OnRestartLevel());
    }

    /// <summary>
    /// Hides players and stops waves so nothing moves while the level-load camera freezes the view.
    /// </summary>
    void OnLevelReady()
    {
        for (int i = 0; i < Player.players.Count; i++)
        {
            if (Player.players[i])
            {
                Player.players[i].gameObject.SetActive(false);
            }
        }

        if (cameraLevelLoad)
        {
            SwitchCamera(CameraSequence.LEVELLOAD);
        }



        // Assumes teleportEntrance is set; OnRestartLevel shows it again later.
        teleportEntrance.gameObject.SetActive(false);
        if (WaveGenerator.instance)
        {
            WaveGenerator.instance.enabled = false;
        }
    }
    /// <summary>
    /// Also run again from SkipIntro, so every step here has to stay safe to repeat.
    /// </summary>
    IEnumerator OnRestartLevel()
    {
        // Waits one frame before reading singletons and changing cameras.
        yield return null;

        if (TeleportingCamera.instance)
        {
            TeleportingCamera.instance.LevelLoaded();
        }

        if (WaveGenerator.instance)
        {
            WaveGenerator.instance.enabled = true;
        }


        teleportEntrance.gameObject.SetActive(true);


        Shuttle.instance.stats.showHealthBarAtFull = false;
        Shuttle.instance.stats.healthIcon = null;
        if (cameraIntro)
        {
            SwitchCamera(CameraSequence.INTRO);
            if (cameraIntro.animation)
            {
                cameraIntro.animation.Play();
            }
            // With no animation it waits a fixed 2 seconds. With an animation but no clip,
            // clip.length throws.
            yield return new WaitForSeconds(cameraIntro.animation ? cameraIntro.animation.clip.length : 2f);
        }

        if (teletyper)
        {
            teletyper.enabled = false;
        }


        SwitchCamera(CameraSequence.MAIN);

        // Set here so a late Skip press after the intro has played does nothing.
        skipIntro = true;


        if (teleportEntrance)
        {
            teleportEntrance.Expand();
        }

        // Players are hidden while the entrance expands and shown again after 0.5 s, so they
        // appear to come out of the teleport.
        for (int i = 0; i < Player.players.Count; i++)
        {
            if (Player.players[i])
            {
                Player.players[i].gameObject.SetActive(false);
            }
        }

        yield return new WaitForSeconds(teleportEntrance ? 0.5f : 0f);


        for (int i = 0; i < Player.players.Count; i++)
        {
            if (Player.players[i])
            {
                Player.players[i].gameObject.SetActive(true);
                Player.players[i].thirdPerson.Wakeup();
                // This dereferences teleportEntrance even though the wait above allows for it
                // being null.
                Player.players[i].transform.position = teleportEntrance.transform.position;
            }
        }
        MouseOrbitAndZoomCamera.instance.Snap();

        Shuttle.instance.moving = false;
        GameEventManager.instance.OnLevelStartScriptFinished();
    }

    public RestartPoint exitTeleport;
    /// <summary>
    /// Players teleport out one by one, 0.5 s apart, all through the same exitTeleport moved onto
    /// each player in turn.
    /// </summary>
    IEnumerator OnEndLevel()
    {
        Shuttle.instance.moving = true;
        for (int i = 0; i < Player.players.Count; i++)
        {
            if (Player.players[i])
            {
                Player.players[i].Immobilise();
                exitTeleport.transform.position = Player.players[i].transform.position;
                exitTeleport.gameObject.SetActive(true);
                exitTeleport.Expand();
                yield return new WaitForSeconds(0.5f);
                Player.players[i].gameObject.SetActive(false);
            }
        }
        Debug.Log("land script end level finish");
    }

    void OnGUI()
    {
        if (mainIntro)
        {
            if (NetworkManager.isMaster)
            {
                if (!GameGUIManager.instance.paused && !GameGUIManager.instance.hideGUI)
                {
                    GUI.skin = ObjectManager.instance.skin;
                    if (GUI.Button(GameGUIManager.BottomRightMinusRect(GameGUIManager.instance.skipIntroRect), GameGUIManager.instance.skipIntroIcon))
                    {
                        GameGUIManager.instance.ClickSound(cameraMAIN.transform.position);
                        SkipIntro();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the master gets the button and key, and the skip is passed on through NetworkManager
    /// when connected. The skipIntro flag makes repeat calls do nothing.
    /// </summary>
    public void SkipIntro()
    {
        if (!skipIntro)
        {
            if (teletyper)
            {
                teletyper.enabled = false;
            }

            // Stops the running intro coroutine before starting OnRestartLevel again, so two
            // copies never run at once.
            StopAllCoroutines();
            mainIntro = false;
            skipIntro = true;
            SwitchCamera(CameraSequence.MAIN);
            // Play, Sample, then Stop snaps the shuttle to the first pose of "idle" and holds it
            // there.
            Shuttle.instance.anim.Play("idle");
            Shuttle.instance.anim.Sample();
            Shuttle.instance.anim.Stop();
            Shuttle.instance.rocketSounds.Stop();
            Shuttle.instance.StopJets();
            Muzak.instance.DisableDoppler();

            StartCoroutine(OnRestartLevel());





            DialogueManager.instance.SkipDialogue();

            if (NetworkManager.isMaster && NetworkManager.connected)
            {
                NetworkManager.instance.SkipIntro();
            }
        }
    }
    void Update()
    {
        if (!skipIntro)
        {
            if (mainIntro)
            {
                if (NetworkManager.isMaster)
                {
                    if (!GameGUIManager.instance.paused && !GameGUIManager.instance.hideGUI)
                    {
                        // "Skip Dialogue" only skips the intro when no dialogue is playing, so it
                        // does not also skip a dialogue line.
                        if (XInput.GetButtonDown("Jump") || (XInput.GetButtonDown("Skip Dialogue") && !DialogueManager.instance.playing))
                        {
                            SkipIntro();
                        }
                    }
                }
            }
        }
    }

    public void StopIntro()
    {
        StopAllCoroutines();
    }

    enum CameraSequence
    {
        INTRO,
        MAIN,
        LEVELLOAD,
    }
}
