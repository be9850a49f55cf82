/*
 * Runs the co-op lobby panel: Setup keeps the list of game entries in step with the latest game
 * data, and user actions raise events for an outside handler. Three sub-views, the game list, a
 * connecting notice and a can't-connect notice, are switched through whatToShow so that one of
 * them is active at a time. Choosing or creating a game switches to connecting. CantConnect shows
 * its notice for three seconds, then returns to the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NNListCreateCoop : NNPanel
{
    [Comment("the child you can deactivate to hide the widget without breaking the script")]
    public GameObject childToHide;

    public static NNListCreateCoop instance;

    private bool _test = false;
    public bool test = false;

    [System.Serializable]
    public class CoopGame
    { 
        public string _time;
        public string _ping;
        public string _owner;
        public string _stage;
        public string _nPlayers;
        public string coopID;
        public bool _canJoin;
        public NNCoopGameItem item;
        public int _numPlayers;
    }

    public List<CoopGame> coopGames;

    public delegate bool CheckCallback(string str);
    public event CheckCallback joinPlayerAction;


    public UIInput joinPlayerNameInput;

	public Animation anim;
    public string clipAppear;
    public string clipDisappear;

    public UIGrid grid;

    void Awake()
    {
        instance = this;
        HideNow();
    }
    public NNCoopGameItem coopItemPrefab;
    private List<NNCoopGameItem> currentGames = new List<NNCoopGameItem>();

    public void Setup(List<CoopGame> addMe)
    {
        var newGames = new List<NNCoopGameItem>();

        for (int i = 0; i < addMe.Count; i++)
        {
            CoopGame cg = addMe[i];
            // Entries are matched by coopID; each matched entry is taken out of currentGames, so
            // what remains after the loop is stale.
            var item = currentGames.Find(a => (a.coopID == cg.coopID));
            if (item)
            {
                newGames.Add(item);
                currentGames.Remove(item);
                item.UpdateItem(cg._time, cg._ping, cg._owner, cg._stage, cg._nPlayers, cg._canJoin);

                // The names order joinable games ("00_") before the others ("11_"), and fuller
                // games first within a group: 5 players give "00_994", which sorts before "00_996"
                // for 3.
                item.gameObject.name = (cg._canJoin ? "00_" : "11_") + (999 - cg._numPlayers);
            }
            else
            {
                // An unmatched ID creates a new entry under the grid; a duplicate ID in addMe also
                // ends up here, because its first copy already removed the match.
                GameObject obj = NGUITools.AddChild(grid.gameObject, coopItemPrefab.gameObject);
                item = obj.GetComponent<NNCoopGameItem>();

                obj.name = (cg._canJoin ? "00_" : "11_") + (999 - cg._numPlayers);

                item.Setup(LaunchCoop, cg._time, cg._ping, cg._owner, cg._stage, cg._nPlayers, cg._canJoin, cg.coopID);
                newGames.Add(item);
            }
        }
        // Entries whose ID is no longer listed are destroyed.
        for (int i = 0; i < currentGames.Count; i++)
        {
            Destroy(currentGames[i].transform.gameObject);
        }
        currentGames = newGames;
        // Repositions once, after all additions and removals.
        grid.Reposition();
    }

    public void CantConnect()
    {
        whatToShow = WhatToShow.CANTCONNECT;
        StartCoroutine(ShowListAgain());
    }
    private IEnumerator ShowListAgain()
    {
        // The coroutine stops if this object is deactivated during the wait; Show resets the view
        // to the list in any case.
        yield return new WaitForSeconds(3);
        ShowList();
    }
    public void ShowConnecting()
    {
        whatToShow = WhatToShow.CONNECTING;
    }
    private void ShowList()
    {
        whatToShow = WhatToShow.LIST;
    }
    private enum WhatToShow { LIST, CONNECTING, CANTCONNECT}
    /// <summary>
    /// Write-only; each write activates the matching object and deactivates the other two.
    /// </summary>
    private WhatToShow whatToShow { set { createJoinList.SetActive(value == WhatToShow.LIST); connecting.SetActive(value == WhatToShow.CONNECTING); cantConnect.SetActive(value == WhatToShow.CANTCONNECT); } }

    public override void Show()
    {
        childToHide.SetActive(true);
        // Each opening starts on the list view, whatever was shown when the panel closed.
        ShowList();
        ActiveAnimation.Play(anim, clipAppear,AnimationOrTween.Direction.Forward,
            AnimationOrTween.EnableCondition.EnableThenPlay,
            AnimationOrTween.DisableCondition.DoNotDisable);
    }

    public override void Hide()
    {
        // Plays the disappear clip forward and disables the animated object when it ends;
        // childToHide is left active.
        ActiveAnimation.Play(anim, clipDisappear,
            AnimationOrTween.Direction.Forward,
            AnimationOrTween.EnableCondition.DoNothing,
            AnimationOrTween.DisableCondition.DisableAfterForward);
    }

    public override void HideNow()
    {
        // Instant hide through childToHide, leaving the animation untouched.
        childToHide.SetActive(false);
    }

    public float HideDuration
    {
        get
        {
            // Lets callers wait for Hide to finish before acting.
            return anim.GetClip(clipDisappear).length;
        }
    }

    public GameObject createJoinList;
    public GameObject connecting;
    public GameObject cantConnect;

    /// <summary>
    /// Given to each new entry in Setup as its click callback; the clicked entry's coopID
    /// identifies the chosen game.
    /// </summary>
    private void LaunchCoop(GameObject buttonCoop)
    {
        string coopID = buttonCoop.GetComponent<NNCoopGameItem>().coopID;
        whatToShow = WhatToShow.CONNECTING;
        if (chooseGameAction != null)
        {
            chooseGameAction(coopID);
        }
    }

    private void CreateGame()
    {
        if (createGameAction != null)
        {
            createGameAction();
        }
        
        // Switches to connecting even when no handler is subscribed.
        whatToShow = WhatToShow.CONNECTING;
    }

    private void JoinPlayer()
    {
        Debug.Log("FIND GAME! " + joinPlayerAction);
        // The handler's return value decides: false keeps the current view.
        if (joinPlayerAction != null && joinPlayerAction(joinPlayerNameInput.text))
        {
            whatToShow = WhatToShow.CONNECTING;
        }
    }

    private void Invite()
    {
        // Does nothing unless Steam support is enabled.
        if (SteamManager.STEAM_ENABLED)
        {
            SteamManager.instance.CreateInviteDialogue();
        }
    }

    public delegate void ClickCallback();
    public event ClickCallback closeAction;

    public event ClickCallback createGameAction;

    public delegate void ChooseCallback(string str);
    public event ChooseCallback chooseGameAction;

    public void Close()
    {
        if (closeAction != null)
            closeAction();
    }

    public void ClearCallbacks()
    {
        // Only closeAction is cleared; the create, choose and join handlers stay subscribed.
        closeAction = null;
    }
}
