/*
 * Makes a sign in the world clickable: when the player is near or clicks it, it opens an info zoom
 * through GameGUIManager and sends "Open" to linked objects. If the object also has a LaunchLevel
 * and a score mesh, it loads that level's leaderboard once and unfolds a score panel showing the
 * results. Update detects when the zoom closes, sends "Close" and folds the panel back.
 */
using UnityEngine;

public class SignClick : Item {
    [Comment("Where to anchor the interact button UI")]
    public Transform interactionTransform;
    [Comment("Where to zoom (optional)")]
    public Transform zoomTransform;
    [Comment("Where to anchor the close button when zoomed in")]
    public Transform closeTransform;
    public Renderer textureRenderer;
    public Texture2D sign;
    public GameObject[] targetOpenCloseMessage;
    public Animation scoreAnim;
    public TextMesh scoreMesh;
    public bool interactable = true;
    public bool slowTime = true;

    private LaunchLevel launchLevel;

    private bool scoresLoading;
    private bool scoresLoaded;

    private WebSocialLeaderboard leaderBoard;

    /// <summary>
    /// Set up only in play mode; the LaunchLevel component decides whether scores are shown.
    /// </summary>
    void Awake() {
        if (Application.isPlaying) {
            if (sign) {
                SetWorldTexture(sign);
            }

            launchLevel = GetComponent<LaunchLevel>();

            if (scoreMesh) {
                scoreMesh.text = string.Empty;
            }
        }
    }


    public void SetWorldTexture(Texture2D tex) {
        textureRenderer.material.mainTexture = tex;
    }

    /// <summary>
    /// Clicks are ignored while another info zoom is open; active dialogue is cleared so the sign
    /// shows at once.
    /// </summary>
    public void XOnMouseUp() {
        if (interactable && !GameGUIManager.instance.infoZoomActive) {
            if (DialogueManager.instance.playing) {
                DialogueManager.instance.ForceClearQueue();
            }
            ShowSign();
            Interaction.instance.interactLock = true;
        }
    }

    /// <summary>
    /// Copies this sign's texture onto a spawned object that also has a SignClick.
    /// </summary>
    private void OnCreatedExplosion(GameObject ob) {
        SignClick s = ob.GetComponent<SignClick>();
        if (s) {

            s.SetWorldTexture(sign);
        }
    }

    private void ShowSign() {

        // Zooms to zoomTransform when set, otherwise to interactionTransform, with a size scaled
        // by the sign's world scale.
        GameGUIManager.instance.PressInfoButton(
            GameGUIManager.instance.AddInfoButton(
                zoomTransform ? zoomTransform : interactionTransform,
                Vector3.zero,
                null,
                2 * transform.lossyScale.x,
                null,
                true,
                closeTransform,
                slowTime
            )
        );

        this.zoomed = true;
        for (int i = 0; i < targetOpenCloseMessage.Length; i++) {
            if (targetOpenCloseMessage[i]) {
                targetOpenCloseMessage[i].SendMessage("Open");
            }
        }

        // The first open starts loading scores; later opens replay the unfold only after the
        // scores have arrived.
        if (launchLevel && scoreMesh) {
            if (!scoresLoading) {
                scoresLoading = true;
                if (leaderBoard == null) {
                    leaderBoard = WebSocial.instance.GetLeaderboard(launchLevel.GetLeaderboardName());
                }
                WebSocial.instance.LoadScores(leaderBoard, ScoresLoaded);
            } else if (scoresLoaded) {
                scoresOpen = true;
                scoreAnim.Play("score sign unfold");
            }
        }
    }

    public void ScoresLoaded(bool found) {
        // On failure scoresLoading is cleared so the next ShowSign tries again; on success it
        // stays set so scores are not fetched twice.
        scoresLoading = found;
        if (found) {
            scoresLoaded = true;
            string formattedScores = string.Empty;
            if (leaderBoard.localUserScore != null) {
                formattedScores = "     RANK " + leaderBoard.localUserScore.rank + "\n\n";
            } else {
                formattedScores = "\n\n";
            }

            for (int i = 0; i < leaderBoard.scores.Length; i++) {
                formattedScores += "   " + leaderBoard.scores[i].formattedValue + "\n";
            }

            //if leaderboard empty, no one has beaten the level yet
            if (scoreMesh) {
                if (leaderBoard.scores.Length == 0) { 
                    scoreMesh.text = "    None of your\n    friends have\n    beaten this\n    one yet.";
                } else {
                    scoreMesh.text = formattedScores;
                }
            }

            // Unfolds only if the sign is still zoomed when the scores arrive.
            if (zoomed && scoreAnim) {
                scoresOpen = true;
                scoreAnim.Play("score sign unfold");
            }
        }
    }

    void Update() {
        if (LevelManager.instance.loadingLevelIntro) return;

        if (interactable && !GameGUIManager.instance.infoZoomActive) {
            if (!DialogueManager.instance.playing || Level.instance.isNonGameLevel) {
                // Distance is measured from the player's arm to the sign and compared with the
                // shared UI interaction range.
                inRange = (Player.me.armPosition.position - this.transform.position).magnitude < Interaction.instance.UIInteractDistance;

                if (inRange) {
                    Interaction.instance.AddInteractable(this, interactionTransform, false, false);
                }

                bool mouseOver = Interaction.instance.mouseOverTarget == rigidbody;
                if (mouseOver) {
                    CustomCursor.instance.Interact(inRange);
                }
            }
        }

        if (zoomed) {
            // Treats the zoom as closed as soon as it starts closing, so linked objects close
            // together with it.
            if (!GameGUIManager.instance.infoZoomActive || GameGUIManager.instance.infoZoomClosing) {
                zoomed = false;
                for (int i = 0; i < targetOpenCloseMessage.Length; i++) {
                    if (targetOpenCloseMessage[i]) {
                        targetOpenCloseMessage[i].SendMessage("Close");
                    }
                }
                if (scoreAnim && scoresOpen) {
                    scoreAnim.Play("score sign fold back");
                    scoresOpen = false;
                }
            }
        }
    }
    /// <summary>
    /// Tracks whether the unfold animation played, so the fold-back plays only after it.
    /// </summary>
    bool scoresOpen;
    bool inRange;
    bool zoomed;

    /// <summary>
    /// Closes the linked objects without touching the zoom or the score panel.
    /// </summary>
    public void OnSignButtonClick() {
        for (int i = 0; i < targetOpenCloseMessage.Length; i++) {
            if (targetOpenCloseMessage[i]) {
                targetOpenCloseMessage[i].SendMessage("Close");
            }
        }
    }
}
