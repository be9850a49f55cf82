/*
 * Shows an incoming invite with the sender's avatar, name and lobby ID. Joining or cancelling
 * closes the popup. OnJoin passes the stored lobby ID to SteamManager, choosing an in-game or a
 * main-menu join based on the loaded level index.
 */
using UnityEngine;

public class NNSteamInvite : MonoBehaviour {
    public static NNSteamInvite instance;

    public UITexture picture;

    public UILabel _name;
    public UILabel testLobbyID;

    public Animation anim;

    public AudioClip sound;

    private string inviteLobbyID;

    void Awake() {
        instance = this;
        HideNow();
    }

    public void Show() {
        // Plays the alert sound at the main camera's position, so it is heard at full volume
        // whatever the listener's position.
        AudioSource.PlayClipAtPoint(sound, Camera.main.transform.position);

        ActiveAnimation.Play(anim, anim.clip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);

        gameObject.SetActive(true);
    }

    public void Hide() {
        ActiveAnimation.Play(anim, anim.clip.name, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);

        gameObject.SetActive(false);
    }

    public void HideNow() {
        gameObject.SetActive(false);
    }

    public void OnCancel() {
        Hide();
    }

    public void OnJoin() {
        // Level indices 0 and 1 count as the main menu here; any higher index uses the in-game
        // join.
        if (Application.loadedLevel > 1) {
            // in-game
            SteamManager.instance.InGameJoin(inviteLobbyID);
        }
        else {
            // main menu
            SteamManager.instance.MenuJoin(inviteLobbyID);
        }

        Hide();
    }

    /// <summary>
    /// Stores lobbyID for OnJoin. The name label is optional and left unchanged if it is not
    /// assigned.
    /// </summary>
    public void ShowInvite(
        string lobbyID,
        SteamPlayerInfo sender
        ) {
        inviteLobbyID = lobbyID;
        picture.mainTexture = sender.avatar;
        if (_name)
            _name.text = sender.name;

        testLobbyID.text = lobbyID;

        Show();
    }
}
