/*
 * Drives the in-world launch button of a level. Open and Close store the open state on every
 * client, but only the master client animates it and enables interaction. Once interaction has
 * been open for over a second, Update registers the button with Interaction and OnGUI draws the
 * prompt. A mouse-up while interacting plays the press, notifies SignClick, waits a second and
 * then starts the level through the parent LaunchLevel.
 */
using UnityEngine;
using System.Collections;

public class LaunchButton : MonoBehaviour {
    public AudioClip sound;
    public Animator anim;

    private bool open;
    public GameObject masterLock;
    private float openTime;
    private bool interacting;

    /// <summary>
    /// Interaction places its icon at interactionTransform, so it must be assigned.
    /// </summary>
    [Comment("Where to anchor the interaction icon")]
    public Transform interactionTransform;

    /// <summary>
    /// Both references are found in parents in Awake, and PressButton uses both.
    /// </summary>
    private LaunchLevel launcher;
    private SignClick signClick;

    private void Open() {
        open = true;
        if (NetworkManager.isMaster) {
            anim.SetTrigger("show");
            interacting = true;
            openTime = Time.time;
        }
    }

    private void Close() {
        open = false;
        if (NetworkManager.isMaster) {
            anim.SetTrigger("hide");
            interacting = false;
        }
    }

	/// <summary>
	/// When this client becomes master, it replays Open or Close from the stored flag so the
	/// animator and interaction state match. masterLock is shown only to non-masters.
	/// </summary>
	public void OnMasterClientSwitched(PhotonPlayer newMaster) {
		if (newMaster == PhotonNetwork.player) {
			if (open) {
				Open();
			} else {
				Close();
			}
		}
		if (masterLock) {
			masterLock.SetActive(!NetworkManager.isMaster);
		}
	}

	void Awake()
	{
		launcher = McTools.GetComponentInParent<LaunchLevel>(transform);
		signClick = McTools.GetComponentInParent<SignClick>(transform);
		
		if( masterLock )
		{
			masterLock.SetActive(!NetworkManager.isMaster);
		}
	}
    // Update is called once per frame
	public void Update () {
        if (LevelManager.instance.loadingLevelIntro) {
            return;
        }
        if (interacting) {
            // The one-second delay after opening matches the check in OnGUI, so the icon and its
            // GUI appear together.
            if (Time.time - openTime > 1.0f) {
                Interaction.instance.AddInteractable(this, interactionTransform, false, true);
                // Hover is detected by comparing Interaction's target with this object's
                // rigidbody.
                bool hit = Interaction.instance.mouseOverTarget == rigidbody;
                if (hit) {
                    CustomCursor.instance.Interact(true);
                }
            }
        }
	}

	public void XOnMouseUp()
	{
        if (interacting) {
            StartCoroutine(PressButton());
        }
	}

    private IEnumerator PressButton() {
        AudioSource.PlayClipAtPoint(sound, transform.position);
        anim.SetTrigger("press");
        signClick.OnSignButtonClick();
        // The launch is delayed one second after the sound and press animation start.
        yield return new WaitForSeconds(1.0f);
        launcher.StartLevel();
    }

    public void OnGUI()
	{
		if (interacting) {
            if (Time.time - openTime > 1.0f) {
                Interaction.instance.InteractionGUI();
            }
        }
	}
}
