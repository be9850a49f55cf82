/*
 * Post-game panel that shows a win, lose or client layout, then after a delay plays the score
 * reveal and counts the level score up from zero, with ticking sounds and star animations at the
 * given thresholds. Callers fill in the stats through the Set methods before calling Show. Show
 * starts DoShowScore, which waits, plays the score clip, waits again and then starts the counter
 * and Bing. Bing reads the counter's label every frame, so the tween and the sound loop stay in
 * step. The button handlers hide the panel and then raise the matching event.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class NNAfterGame : NNPanel
{

    public static NNAfterGame instance;

    public bool test = false;


    [Comment("the child you can deactivate to hide the widget without breaking the script")]
    public GameObject childToHide;
    public UILabel statsLabel;
    public UILabel loseMessage;

    public AnimationClip afterGameClip;
    public AnimationClip ShowScoreClip;
    public AnimationClip HideClip;

    public bool win;
    private const float defaultShowScoreDelay = 4f;
    public GameObject WinPanel, LosePanel, clientPanel;
    public GameObject scoresPanel, invite;
    /// <summary>
    /// Seconds to wait before the score reveal; zero or less falls back to four seconds.
    /// </summary>
    internal float showScoreDelay;
    private bool scoreShowing = false;

    public GameObject blueprintContainer;
    private int bpCount = 0;
    public UITexture[] blueprintIcons;
    public UILabel[] blueprintLabels;
    public UILabel turretsBuiltLabel;
    public UILabel levelScoreLabel;
    public UILabel totalScoreLabel;
    public UILabel rankLabel;
    public UILabel diamondsGatheredLabel;
    public UILabel strawberriesHarvestedLabel;

    private int score = 0;

    public GameObject scoreSound;
    public Animation[] stars;

    /// <summary>
    /// Expected in ascending order, because Bing only ever tests the next threshold.
    /// </summary>
    private int[] starScoreThresholds;
    public UILabel[] starScoreThresholdsLabel;

    public UILabel loseLabel;

    public GameObject[] buttonsToHide;

    /// <summary>
    /// Set by SetIsClient; in an online game it selects the client layout.
    /// </summary>
    private bool isClient = false;


    [System.Serializable]
    public class IntStringPair
    {
        public int number;
        public string name;
    }

    public delegate void ClickCallback();

    public event ClickCallback continueAction;
    public event ClickCallback retryAction;
    public event ClickCallback inviteAction;


    void Awake()
    {
        instance = this;
        // The label starts at zero so that Bing can parse it.
        levelScoreLabel.text = "0";
        HideNow();
    }

    public override void Show()
    {
        scoreShowing = false;
        // Stops any reveal or count still running from an earlier Show.
        StopAllCoroutines();
        childToHide.SetActive(true);
        // Online clients get the client panel with no animation and no score reveal, and invite
        // appears only on a loss.
        if (NNManager.instance.isOnline && isClient)
        {
            clientPanel.SetActive(true);
            WinPanel.SetActive(false);
            LosePanel.SetActive(false);
            invite.SetActive(!win);
        }
        else
        {
            clientPanel.SetActive(false);
            if (win)
            {
                WinPanel.SetActive(true);
                LosePanel.SetActive(false);
                invite.SetActive(false);

                // A win leaves showScoreDelay as it was already set.
                ActiveAnimation.Play(
                        childToHide.animation,
                        afterGameClip.name,
                        AnimationOrTween.Direction.Forward,
                        AnimationOrTween.EnableCondition.EnableThenPlay,
                        AnimationOrTween.DisableCondition.DoNotDisable);

                StartCoroutine(DoShowScore());
            }
            else
            {
                WinPanel.SetActive(false);
                LosePanel.SetActive(true);
                invite.SetActive(true);
                ActiveAnimation.Play(
                        childToHide.animation,
                        afterGameClip.name,
                        AnimationOrTween.Direction.Forward,
                        AnimationOrTween.EnableCondition.EnableThenPlay,
                        AnimationOrTween.DisableCondition.DoNotDisable);

                // A loss waits for the after-game clip plus a tenth of a second.
                showScoreDelay = afterGameClip.length + .1f;
                StartCoroutine(DoShowScore());
            }
        }
    }


    private IEnumerator DoShowScore()
    {
        Debug.Log("SHOW SCORE DELAY: " + showScoreDelay);
        // One frame passes before the snapshot is hidden.
        yield return null;
        if (win == false)
        {
            NNSnapshot.instance.Hide();
        }

        if (showScoreDelay > 0)
        {
            yield return new WaitForSeconds(showScoreDelay);
        }
        else
        {
            yield return new WaitForSeconds(defaultShowScoreDelay);
        }

        ShowScore();
        // A fixed four seconds separate the score clip from the count-up.
        yield return new WaitForSeconds(defaultShowScoreDelay);
        DisplayScoreNow();
    }

    public void ShowScore()
    {
        scoreShowing = true;
        ActiveAnimation.Play(childToHide.animation, ShowScoreClip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
    }

    public override void Hide()
    {
        if (visible)
        {
            // Stopping the coroutines cancels a pending reveal, so a quick hide never shows the
            // score.
            StopAllCoroutines();
            if (scoreShowing)
            {
                ActiveAnimation.Play(
                            childToHide.animation,
                            HideClip.name,
                            AnimationOrTween.Direction.Forward,
                            AnimationOrTween.EnableCondition.DoNothing,
                            AnimationOrTween.DisableCondition.DisableAfterForward);
            }
            else
            {
                ActiveAnimation.Play(
                            childToHide.animation,
                            HideClip.name,
                            AnimationOrTween.Direction.Forward,
                            AnimationOrTween.EnableCondition.DoNothing,
                            AnimationOrTween.DisableCondition.DisableAfterForward);
            }
            scoreShowing = false;
        }
    }

    public override void HideNow()
    {
        childToHide.SetActive(false);
    }

    public void ClearCallbacks()
    {
        continueAction = null;
        retryAction = null;
        inviteAction = null;
    }

    public void ClearScore()
    {
        bpCount = 0;
        blueprintContainer.gameObject.SetActive(false);
        // Assumes blueprintLabels is at least as long as blueprintIcons.
        for (int i = 0; i < blueprintIcons.Length; ++i)
        {
            blueprintIcons[i].gameObject.SetActive(false);
            blueprintLabels[i].gameObject.SetActive(false);
        }

        rankLabel.enabled = false;
        totalScoreLabel.enabled = false;

    }

    public void SetBlueprintUnlocked(Research r)
    {
        // Slots fill in call order, and unlocks beyond the icon count are dropped.
        if (bpCount < blueprintIcons.Length)
        {
            blueprintContainer.gameObject.SetActive(true);
            blueprintIcons[bpCount].mainTexture = r.icon;
            blueprintIcons[bpCount].gameObject.SetActive(true);
            blueprintLabels[bpCount].text = r.friendlyName;
            blueprintLabels[bpCount].gameObject.SetActive(true);
            ++bpCount;
        }
    }

    public void SetTurretsBuilt(int count)
    {
        turretsBuiltLabel.text = count.ToString();
    }

    public void SetLevelScore(int count)
    {
        // Only stored here; the label shows it once the count-up starts.
        score = count;
    }

    private void DisplayScoreNow()
    {

        TweenCounter t = levelScoreLabel.gameObject.GetComponent<TweenCounter>();
        if (t)
        {
            // Resetting an existing counter makes each run start from zero instead of from the
            // last value.
            t.counter = 0;
        }

        // Counts up to score over three seconds.
        TweenCounter.Begin(levelScoreLabel.gameObject, 3f, score);
        StartCoroutine(Bing());
    }

    private IEnumerator Bing()
    {
        int currentVal = 0;
        float pitchMod = 0f;
        Camera cam = null;
        int guiLayer = LayerMask.NameToLayer("GUI");
        // Picks the first enabled camera that is not on the GUI layer, and sounds are spawned
        // relative to it.
        for (int i = 0; i < Camera.allCameras.Length; ++i)
        {
            if (Camera.allCameras[i].enabled && Camera.allCameras[i].gameObject.layer != guiLayer)
            {
                cam = Camera.allCameras[i];
                break;
            }
        }

        // The tick interval is 10, or score/30 when that exceeds 10: a score of 200 gives 10 and a
        // score of 900 gives 30, so long counts tick about 30 times.
        int denom = 10;
        if (score / 30 > 10)
        {
            denom = score / 30;
        }

        int starShown = -1;
        // Ends once the label reaches score; int.Parse needs the label to hold a plain integer.
        while (currentVal < score)
        {
            yield return null;

            int s = int.Parse(levelScoreLabel.text);

            // At most one star is shown per frame, and only while both stars and thresholds still
            // have a next entry.
            if (stars.Length > starShown + 1 && starScoreThresholds.Length > starShown + 1)
            {
                if (s >= starScoreThresholds[starShown + 1])
                {
                    ++starShown;
                    // clang!
                    stars[starShown].Play();
                    // Spawned half a unit behind the camera along its forward axis.
                    GameObject ob = Instantiate(scoreSound, cam.transform.position - cam.transform.forward * .5f, Quaternion.identity) as GameObject;
                    ob.audio.volume = 1;
                    // Each sound raises the pitch by 1/48 plus up to 1/24 at random, capped so the
                    // pitch never exceeds 2.0.
                    pitchMod += 1 / 48f + Random.value / 24f;
                    if (pitchMod > 1.5f)
                    {
                        pitchMod = 1.5f;
                    }
                    ob.audio.pitch = .5f + pitchMod;
                }
            }



            // Ticks when the value crosses a multiple of denom: with denom 30, going from 55 to 65
            // crosses 60 and plays one tick.
            if (s / denom > currentVal / denom)
            {
                GameObject ob = Instantiate(scoreSound, cam.transform.position - cam.transform.forward * .5f, Quaternion.identity) as GameObject;
                // Ticks are quieter than the full-volume star sounds.
                ob.audio.volume = .7f;
                pitchMod += 1 / 48f + Random.value / 24f;
                if (pitchMod > 1.5f)
                {
                    pitchMod = 1.5f;
                }
                ob.audio.pitch = .5f + pitchMod;
            }
            currentVal = s;
        }
    }

    public void SetTotalScore(int count)
    {
        // Enabling the label undoes the hiding done by ClearScore.
        totalScoreLabel.enabled = true;
        totalScoreLabel.text = count.ToString();
    }

    public void SetRank(int rank)
    {
        rankLabel.enabled = true;
        rankLabel.text = rank.ToString();
    }

    public void SetDiamondsGathered(int count)
    {
        diamondsGatheredLabel.text = count.ToString();
    }

    public void SetStrawberriesHarvested(int count)
    {
        strawberriesHarvestedLabel.text = count.ToString();
    }

    public void SetStarsScoreThresholds(int[] thresholds)
    {
        starScoreThresholds = thresholds;
        // Fills only as many labels as both arrays allow.
        for (int i = 0; i < Mathf.Min(starScoreThresholds.Length, starScoreThresholdsLabel.Length); ++i)
        {
            starScoreThresholdsLabel[i].text = starScoreThresholds[i].ToString();
        }
    }

    public void SetLoseMessage(string str)
    {
        loseLabel.text = str;
        loseLabel.Update();
    }

    public void SetIsClient(bool b)
    {
        isClient = b;
        // Clients lose these buttons, and SetIsClient(false) restores them.
        for (int i = 0; i < buttonsToHide.Length; ++i)
        {
            buttonsToHide[i].SetActive(!b);
        }
    }

    public bool visible
    {
        // True only when both this object and childToHide are active in the hierarchy; Hide does
        // nothing otherwise.
        get { return gameObject.activeInHierarchy && childToHide.activeInHierarchy; }
    }

    public void OnClickContinue()
    {
        // Hides before invoking, so a callback that shows the panel again runs after the hide has
        // started.
        Hide();
        if (continueAction != null)
        {
            continueAction();
        }
    }

    public void OnClickRetry()
    {
        Hide();
        if (retryAction != null)
        {
            retryAction();
        }
    }

    public void OnClickInvite()
    {
        Debug.Log("INVITE: " + inviteAction);
        Hide();
        if (inviteAction != null)
        {
            inviteAction();
        }
    }
}
