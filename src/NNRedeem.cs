/*
 * Drives a referral-code panel: it shows or hides itself by guest status, types messages into a
 * speech bubble and reports referral bonuses. The Say coroutine is the single output path, and
 * Error, Valid, Summary, CollectDiamonds, IntroDialogue and RedeemCode all start it with their own
 * text. Button handlers pass work out through two delegates that other code installs with
 * SetRedeemCallback and SetRefererCallback. Valid and CollectDiamonds schedule RedoRedeemCode,
 * which replays the code stored in lastCode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NNRedeem : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one others reach.
    /// </summary>
    public static NNRedeem instance;

    public GameObject DialogueBubble;
    public UITweener dialogueTween;
    public UILabel dialogueLabel;

    public GameObject redeemForm; 

    public UILabel redeemCodeText;
    public GameObject otherThingToShowWhenThisIsHidden;

    public GameObject collectButton;

    /// <summary>
    /// Written by RedeemCode and read by RedoRedeemCode, which runs a few seconds after a success
    /// or collection message.
    /// </summary>
    string lastCode = string.Empty;
    /// <summary>
    /// Replaced wholesale by SetRefererBonusNames, not copied, so later changes to the caller's
    /// list show up here.
    /// </summary>
    List<string> refererNames = new List<string>();

    public bool showCode = true;

    public delegate void CollectRefererBonusDelegate();
    public delegate void RedeemCodeDelegate(string str);
    public event CollectRefererBonusDelegate collectRefererBonusAction;
    public event RedeemCodeDelegate redeemCodeAction;

    void Awake() {
        instance = this;
    }

    void Start() {
        dialogueLabel.text = string.Empty;
        // If logged in as not guest
        if (!string.IsNullOrEmpty(NNManager.instance.loggedInName)) {
            IntroDialogue();
        }
    }

    public void Show() {
        // Guests get the other object instead of this panel.
        if (!NNManager.instance.isGuest) {
            gameObject.SetActive(true);
            if (otherThingToShowWhenThisIsHidden) {
                otherThingToShowWhenThisIsHidden.SetActive(false);
            }

            // A stored code takes priority over the intro line, but only while showCode is set.
            if (!string.IsNullOrEmpty(NNManager.instance.diamondCode) && showCode) {
                RedeemCode(NNManager.instance.diamondCode);
            } else {
                IntroDialogue();
            }

            if (!string.IsNullOrEmpty(NNManager.instance.redeemedCode)) {
                redeemForm.SetActive(false);
            } else {
                redeemForm.SetActive(true);
            }

            // Each referrer pays 250 to the player and 500 in total to the referees, so three
            // names give Summary "750" and "1500".
            if (refererNames.Count > 0) {
                collectButton.SetActive(true);
                Summary(refererNames.Count, refererNames.ToArray(), (refererNames.Count * 250).ToString(), (refererNames.Count * 500).ToString());
            } else {
                collectButton.SetActive(false);
            }
        } else {
            gameObject.SetActive(false);
            if (otherThingToShowWhenThisIsHidden) {
                otherThingToShowWhenThisIsHidden.SetActive(true);
            }
        }
    }

    /// <summary>
    /// An empty or null text only hides the bubble; otherwise the bubble opens first and the text
    /// appears after the tween finishes.
    /// </summary>
    IEnumerator Say( string text ) {
        if( string.IsNullOrEmpty( text ) ) {
            DialogueBubble.SetActive( false );
        } else {
            dialogueLabel.text = string.Empty;
            DialogueBubble.SetActive( true );
            dialogueTween.Play( true );

            // The extra 0.1 seconds lets the opening tween end before the text is set.
            yield return new WaitForSeconds( dialogueTween.duration + 0.1f );

            dialogueLabel.text = text;
            // Deactivating and reactivating the label's object re-runs its enable callbacks before
            // the typewriter restarts.
            dialogueLabel.gameObject.SetActive(false);
            dialogueLabel.gameObject.SetActive(true);
            NNTypewriterEffect typewriter = dialogueLabel.GetComponent<NNTypewriterEffect>();
            typewriter.UpdateType();
            // Unity reports a destroyed component as false, so the coroutine keeps running until
            // the typewriter component is destroyed.
            while (typewriter) {
                yield return null;
            };
        }
    }

    public void Error() {
        this.StartCoroutine( Say( "[aa0000]Wrong McDiamond Code![-] Check that it's correctly entered, not yours or that you did not already redeem it." ) );
        Analytics.instance.Event("Redeem", "WrongCode");
    }

    public void Valid( string referrer, string diamondPlayer, string diamondReferrer ) {
        this.StartCoroutine(Say("[00aa00]McDiamond Code Valid![-] You won " + diamondPlayer + " McDiamonds and you gifted " + referrer + " " + diamondReferrer + " McDiamonds!"));
        // Ten seconds later RedoRedeemCode replays the message for lastCode.
        Invoke("RedoRedeemCode", 10f);
        Analytics.instance.Event("Redeem", "OK");
    }

    public void Summary( int nReferees, string[] referees, string totalDiamondPlayer, string totalDiamondReferees ) {
        // The count shown is never below the number of names given, so (1, five names) reports 5.
        if (referees.Length > nReferees)
        {
            nReferees = referees.Length;
        }

        string names = string.Empty;
        // At most three names are listed, comma separated; the count still reflects every referee.
        for( int i = 0; i < Mathf.Min( 3, referees.Length ); i++ ) {
            if( i > 0 ) {
                names += ", ";
            }
            names += referees[i];
        }
        this.StartCoroutine( Say(
            nReferees.ToString() + " new player" + ( nReferees > 1 ? "s" : string.Empty ) + " redeemed your code: [aaaa00]" +
            names + "[-] ... and won a total of " + totalDiamondReferees + " McDiamonds. You won " + totalDiamondPlayer + " McDiamonds!"
        ) );
    }

    public void CollectDiamonds(int amount) {
        this.StartCoroutine(Say("Om nom nom, [00aaff]" + amount + "[-] McDiamonds! Excellent"));
        Invoke("RedoRedeemCode", 5f);
    }

    void RedoRedeemCode() {
        RedeemCode(lastCode);
    }

    /// <summary>
    /// Fixed amounts of 250 and 500 are passed for the player and the referrer.
    /// </summary>
    public void RedeemCode( string code ) {
        RedeemCode(code, "250", "500");
    }

    public void IntroDialogue()
    {
        // An inactive object cannot run a coroutine, so the bubble is only hidden.
        if (gameObject.activeInHierarchy)
        {
            List<Dialogue.Speech> conversation = DialogueManager.instance.GetConversation("furry worm title default");
            // Only the first speech of the conversation is used.
            Dialogue.Speech speech = conversation[0];

            // Insert any in-game variables
            string text = speech.text.Replace("[PLAYERNAME]", WebSocial.instance.localUser.userName);

            this.StartCoroutine(Say(text));
        }
        else
        {
            DialogueBubble.SetActive(false);
        }
    }

    /// <summary>
    /// Records code for RedoRedeemCode and then shows the same first speech that IntroDialogue
    /// shows, with the player name filled in.
    /// </summary>
    public void RedeemCode(string code, string diamondSelf, string diamondReferree) {
        if (gameObject.activeInHierarchy)
        {
            lastCode = code;
            List<Dialogue.Speech> conversation = DialogueManager.instance.GetConversation("furry worm title default");
            Dialogue.Speech speech = conversation[0];

            // Insert any in-game variables
            string text = speech.text.Replace("[PLAYERNAME]", WebSocial.instance.localUser.userName);

            this.StartCoroutine(Say(text));
        }
        else
        {
            DialogueBubble.SetActive(false);
        }
    }

    public void SetRefererBonusNames(List<string> names)
    {
        // A null list leaves the current names and button state unchanged.
        if (names == null) return;
        this.refererNames = names;

        if (names.Count > 0)
        {
            collectButton.SetActive(true);
            Summary(names.Count, names.ToArray(), (names.Count * 250).ToString(), (names.Count * 500).ToString());
        }
        else
        {
            collectButton.SetActive(false);
        }
    }

    public void SetRefererCallback(CollectRefererBonusDelegate del)
    {
        // Assignment replaces any handler already attached instead of adding another one.
        collectRefererBonusAction = del;
    }

    public void OnClickCollect()
    {
        if (collectRefererBonusAction != null)
        {
            collectRefererBonusAction();
        }
    }

    public void HideRedeemForm()
    {
        this.redeemForm.SetActive(false);

        // Plays the TweenPosition on this object forward.
        this.GetComponent<TweenPosition>().Play(true);
    }

    public void OnSubmitRedeem()
    {
        if (redeemCodeAction != null)
        {
            redeemCodeAction(redeemCodeText.text);
        }
    }

    public void SetRedeemCallback(RedeemCodeDelegate del)
    {
        // Like SetRefererCallback, this replaces any earlier handler.
        redeemCodeAction = del;
    }

}
