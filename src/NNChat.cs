/*
 * Runs the chat panel for in-game co-op chat and IRC channels, and acts only while co-op is on or
 * the user is logged in. Show plays the show animation, then either calls Open after the clip's
 * length or leaves the closed-state buttons up; DoOpen and DoClose slide the chat in and out and
 * swap the open and close buttons. IRC channels get their tab and text list the first time a
 * message arrives, and selecting a tab swaps the visible text and reports the channel through
 * channelDelegate. Player slots, the local player and the co-op lock checkbox are driven by
 * callers by index, and the lock change goes out through lockDelegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NNChat : NNPanel
{
  /// <summary>
  /// Set in Awake, so the last NNChat to wake is the one reached through this field.
  /// </summary>
  public static NNChat instance;
  private UIInput chatUIInput;
  private bool _chatOnly;
  public GameObject OPENCHATButton;
  private bool coopEnabled;
  private bool loggedIn;
  public GameObject playersList;
  public GameObject COOPButton;
  [SerializeField]
  private bool _ignoreNextEnter;
  public NNCopyMessage ingameHoverChat;
  public Animation anim;
  public GameObject root;
  public AnimationClip chatOnlyClip;
  public AnimationClip coopSlide;
  public AnimationClip show;
  public GameObject OPENButton;
  public GameObject CLOSEButton;
  private bool opened;
  private bool autoOpen;
  public NNPlayer localPlayer;
  public GameObject localCrown;
  public List<NNPlayer> players;
  public IDictionary<string, UITextList> channelText = (IDictionary<string, UITextList>) new Dictionary<string, UITextList>();
  /// <summary>
  /// Pool of user-list entries reused by SetTabUsers. It only grows, and unused entries are hidden
  /// rather than destroyed.
  /// </summary>
  private List<NNIRCPlayer> ircPlayers = new List<NNIRCPlayer>();
  public ChatInput chatInput;
  public UITextList chatTextList;
  public NNIRCTab ingameTab;
  private NNIRCTab activeTab;
  public NNIRCPlayer chatUserPrefab;
  public UIGrid userListParent;
  /// <summary>
  /// Keyed by channel name. AddIRCTab fills it, and logging out while co-op is on empties it.
  /// </summary>
  private IDictionary<string, NNIRCTab> channels = (IDictionary<string, NNIRCTab>) new Dictionary<string, NNIRCTab>();
  /// <summary>
  /// The one text list currently shown. Tab selection hides it before showing the new one.
  /// </summary>
  private UITextList activeText;
  public UIGrid tabListParent;
  public GameObject textListParent;
  public UIImageButton channelTabPrefab;
  public UITextList channelTextPrefab;
  private bool coopLock;
  public UICheckbox checkBoxLock;

  public event NNChat.ChatDelegate chatDelegate;

  public event NNChat.ChannelDelegate channelDelegate;

  public event NNChat.LockDelegate lockDelegate;

  public bool chatOnly
  {
    get => this._chatOnly;
    // The value is always stored, but the chat button only changes while co-op or a login makes
    // chat available.
    set
    {
      this._chatOnly = value;
      if (!this.coopEnabled && !this.loggedIn)
        return;
      this.OPENCHATButton.SetActive(value);
    }
  }

  /// <summary>
  /// HideNow here leaves the root inactive and the panel closed before any other call.
  /// </summary>
  private void Awake()
  {
    NNChat.instance = this;
    this.chatUIInput = this.chatInput.GetComponent<UIInput>();
    this.HideNow();
  }

  /// <summary>
  /// Reset clears every player slot, and SetCoop(false) hides the panel and shows the co-op button.
  /// </summary>
  private void Start()
  {
    this.Reset();
    this.SetCoop(false);
  }

  /// <summary>
  /// Enabling co-op shows the panel, reveals the in-game tab, re-lays out the tabs and selects it.
  /// Disabling only hides the panel.
  /// </summary>
  public void SetCoop(bool b)
  {
    this.coopEnabled = b;
    this.playersList.SetActive(b);
    this.COOPButton.SetActive(!b);
    if (b)
    {
      this.Show();
      this.ingameTab.gameObject.SetActive(true);
      this.tabListParent.Reposition();
      this.SelectIngameTab();
    }
    else
      this.Hide();
  }

  /// <summary>
  /// Logging in only records the flag. Logging out hides everything without co-op; with co-op it
  /// drops the IRC tabs and falls back to the in-game tab.
  /// </summary>
  public void SetLoggedIn(bool b)
  {
    this.loggedIn = b;
    if (this.loggedIn)
      return;
    if (!this.coopEnabled)
    {
      this.Hide();
    }
    else
    {
      foreach (NNIRCTab current in (IEnumerable<NNIRCTab>) this.channels.Values)
      {
        // Each tab's text list sits under textListParent rather than under the tab, so it has to
        // be destroyed separately.
        UnityEngine.Object.Destroy((UnityEngine.Object) current.text.gameObject);
        UnityEngine.Object.Destroy((UnityEngine.Object) current.gameObject);
      }
      // Cleared after the loop, because changing a dictionary while enumerating it throws.
      this.channels.Clear();
      this.tabListParent.Reposition();
      this.SelectIngameTab();
    }
  }

  private void Update()
  {
    // Opening on Return needs chat to be available, no focused UI input, no IME composition in
    // progress and the panel not already open.
    if (!this.loggedIn && !this.coopEnabled || UICamera.inputHasFocus || Input.imeCompositionMode == IMECompositionMode.On || (!Input.GetKeyUp(KeyCode.Return) || this.opened))
      return;
    if (!this.chatOnly || !this._ignoreNextEnter)
    {
      this.DoOpen();
    }
    else
    {
      Debug.Log((object) "IGNORING THE NEXT ENTER");
      this._ignoreNextEnter = false;
    }
  }

  public void SetAutoOpen(bool b) => this.autoOpen = b;

  public override void Show()
  {
    // Without co-op, chat-only mode never shows the sliding panel.
    if (!this.loggedIn && !this.coopEnabled || !this.coopEnabled && this.chatOnly)
      return;
    this.root.SetActive(true);
    // A panel that was open, or an auto-open outside chat-only mode, reopens after the show
    // animation's length through the Open invoke.
    if (this.opened || this.autoOpen && !this.chatOnly)
    {
      ActiveAnimation.Play(this.anim, this.show.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
      this.Invoke("Open", this.show.length);
    }
    else
    {
      this.OPENButton.SetActive(!this.chatOnly);
      this.CLOSEButton.SetActive(false);
      this.OPENCHATButton.SetActive(this.chatOnly);
      if (this.chatOnly && string.IsNullOrEmpty(this.chatTextList.textLabel.text))
        this.ingameHoverChat.transparencyTween.Sample(1f, true);
      ActiveAnimation.Play(this.anim, this.show.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
    }
  }

  public override void Hide()
  {
    // Stops a pending reopen from Show firing after the hide.
    this.CancelInvoke("Open");
    if (this.opened)
    {
      this.DoClose();
      // The show animation is reversed only after the slide-out clip's length, so the two
      // animations do not overlap.
      this.Invoke("HideIt", this.coopSlide.length);
    }
    else
    {
      this.HideIt();
    }
  }

  private void HideIt()
  {
    ActiveAnimation.Play(this.anim, this.show.name, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
  }

  /// <summary>
  /// Closes and deactivates the root at once, with no animations.
  /// </summary>
  public override void HideNow()
  {
    this.CancelInvoke("Open");
    this.opened = false;
    this.DoClose();
    this.root.SetActive(false);
  }

  private void Open()
  {
    // DoOpen clears autoOpen, so it is set again here to keep later Show calls reopening the
    // panel.
    this.DoOpen();
    if (!this.chatOnly)
      this.autoOpen = true;
  }

  private void DoOpen()
  {
    this.opened = true;
    this._ignoreNextEnter = true;
    this.OPENButton.SetActive(false);
    this.CLOSEButton.SetActive(true);
    this.OPENCHATButton.SetActive(false);
    this.anim.gameObject.SetActive(true);
    ActiveAnimation.Play(this.anim, this.coopSlide.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
    // An auto-open does not grab keyboard focus and the flag is consumed; Open sets it again
    // afterwards outside chat-only mode.
    if (!this.autoOpen)
    {
      if (this.chatOnly)
        this.chatUIInput.selected = true;
      else
        this.chatInput.OnFocus();
    }
    else
      this.autoOpen = false;
    // Without co-op only IRC tabs exist, so the in-game tab and its text stay hidden.
    if (!this.coopEnabled)
    {
      this.ingameTab.gameObject.SetActive(false);
      this.chatTextList.gameObject.SetActive(false);
    }
    this.tabListParent.Reposition();
  }

  public void Close()
  {
    // Closing by hand stops Show from reopening the panel automatically.
    if (!this.chatOnly)
      this.autoOpen = false;
    this.DoClose();
  }

  private void DoClose()
  {
    this.opened = false;
    this.OPENButton.SetActive(!this.chatOnly);
    this.CLOSEButton.SetActive(false);
    this.OPENCHATButton.SetActive(this.chatOnly);
    if (string.IsNullOrEmpty(this.chatTextList.textLabel.text))
      this.ingameHoverChat.transparencyTween.Sample(1f, true);
    // Only in chat-only mode does the reverse slide deactivate the animated object at its end.
    ActiveAnimation.Play(this.anim, this.coopSlide.name, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, !this.chatOnly ? AnimationOrTween.DisableCondition.DoNotDisable : AnimationOrTween.DisableCondition.DisableAfterReverse);
  }

  public void Clear()
  {
    this.chatUIInput.text = string.Empty;
    this.chatInput.Clear();
  }

  public void UpdateLocalPlayer(string playerName, Color color, bool king)
  {
    this.localPlayer.Activate(playerName, color, king);
    // localCrown is optional; with none assigned only the player entry is updated.
    if (!((UnityEngine.Object) this.localCrown != (UnityEngine.Object) null))
      return;
    this.localCrown.SetActive(king);
  }

  public void PingLocalPlayer(int ping) => this.localPlayer.SetPing(ping);

  /// <summary>
  /// index must lie inside players, or the list indexer throws.
  /// </summary>
  public void Activate(int index, string playerName, Color color, bool king) => this.players[index].Activate(playerName, color, king);

  public void PingPlayer(int index, int ping) => this.players[index].SetPing(ping);

  /// <summary>
  /// Deactivates active slots from index to the end. For example, index 2 of 5 slots touches slots
  /// 2, 3 and 4, and an index at or past Count does nothing.
  /// </summary>
  public void DeactivateFrom(int index)
  {
    for (int index1 = index; index1 < this.players.Count; ++index1)
    {
      if (this.players[index1].activated)
        this.players[index1].Deactivate();
    }
  }

  public void Deactivate(int index)
  {
    if (!this.players[index].activated)
      return;
    this.players[index].Deactivate();
  }

  public void Reset()
  {
    this.localPlayer.Deactivate();
    this.players.ForEach((Action<NNPlayer>) (p => p.Deactivate()));
  }

  private void OnSubmit(string s)
  {
    Debug.Log((object) ("SUBMITTING: " + s));
    // The input's own OnSubmit runs first, then the text goes to chatDelegate. In chat-only mode
    // the panel then closes.
    this.chatInput.SendMessage("OnSubmit");
    if (this.chatDelegate != null)
      this.chatDelegate(s);
    if (!this.chatOnly)
      return;
    this.DoClose();
  }

  public void NewMessage(string playerName, string message)
  {
    // In-game lines are stored as "name: message".
    this.chatTextList.Add(playerName + ": " + message);
    this.ingameHoverChat.UpdateText();
    if (!((UnityEngine.Object) this.activeTab != (UnityEngine.Object) this.ingameTab))
      return;
    this.FlashTab(this.ingameTab);
  }

  /// <summary>
  /// An unknown channel gets a tab on its first message. Outside chat-only mode that tab is
  /// selected if no tab is active, or flashed if another tab is.
  /// </summary>
  public void IRCMessage(string channel, string msg)
  {
    if (this.channels.ContainsKey(channel))
    {
      this.channels[channel].text.Add(msg);
      if (!this.chatOnly && (UnityEngine.Object) this.channels[channel] != (UnityEngine.Object) this.activeTab)
        this.FlashTab(this.channels[channel]);
    }
    else
    {
      this.AddIRCTab(channel);
      this.channels[channel].text.Add(msg);
      if (!this.chatOnly)
      {
        if ((UnityEngine.Object) this.activeTab == (UnityEngine.Object) null)
          this.SelectTab(this.channels[channel]);
        else if ((UnityEngine.Object) this.channels[channel] != (UnityEngine.Object) this.activeTab)
          this.FlashTab(this.channels[channel]);
      }
    }
    if (this.chatOnly)
      return;
    this.ingameHoverChat.UpdateText();
  }

  public void SelectIngameTab()
  {
    this.activeTab = this.ingameTab;
    if ((bool) (UnityEngine.Object) this.activeText)
      this.activeText.gameObject.SetActive(false);
    this.chatTextList.gameObject.SetActive(true);
    this.activeText = this.chatTextList;
    // A null channel tells listeners the in-game chat is now active.
    if (this.channelDelegate != null)
      this.channelDelegate((string) null);
    this.ingameHoverChat.SetSource(this.chatTextList.textLabel);
    // IRC user entries belong to channels, so they are hidden on the in-game tab.
    for (int index = 0; index < this.ircPlayers.Count; ++index)
      this.ircPlayers[index].gameObject.SetActive(false);
  }

  /// <summary>
  /// name must already be a key in channels, or the dictionary lookup throws.
  /// </summary>
  public void SelectTab(string name) => this.SelectTab(this.channels[name]);

  public void SelectTab(NNIRCTab tab)
  {
    // A null tab is ignored. Switching tabs leaves the IRC user list as it was.
    if ((UnityEngine.Object) tab != (UnityEngine.Object) null)
    {
      this.activeTab = tab;
      if ((bool) (UnityEngine.Object) this.activeText)
        this.activeText.gameObject.SetActive(false);
      tab.text.gameObject.SetActive(true);
      this.activeText = tab.text;
      if (this.channelDelegate != null)
        this.channelDelegate(tab.channelName);
      this.ingameHoverChat.SetSource(tab.text.textLabel);
    }
  }

  public void SetTabUsers(string tab, string[] users)
  {
    if (!this.channels.ContainsKey(tab))
      return;
    // The user array is always stored, but the list is rebuilt only for the active tab when it has
    // at least one user.
    this.channels[tab].users = users;
    if (!((UnityEngine.Object) this.channels[tab] == (UnityEngine.Object) this.activeTab) || users == null || users.Length <= 0)
      return;
    int index = 0;
    for (; index < users.Length; ++index)
    {
      NNIRCPlayer ircPlayer1 = (NNIRCPlayer) null;
      // Pooled entries are reused first and new ones are made only beyond the pool. For example,
      // with 5 pooled entries and 3 users, entries 0–2 are set up and entries 3–4 are hidden.
      if (index < this.ircPlayers.Count)
      {
        ircPlayer1 = this.ircPlayers[index];
        ircPlayer1.gameObject.SetActive(true);
      }
      else
      {
        ircPlayer1 = NGUITools.AddChild(this.userListParent.gameObject, this.chatUserPrefab.gameObject).GetComponent<NNIRCPlayer>();
        this.ircPlayers.Add(ircPlayer1);
      }
      ircPlayer1.Setup(users[index]);
    }
    for (; index < this.ircPlayers.Count; ++index)
      this.ircPlayers[index].gameObject.SetActive(false);
    this.userListParent.Reposition();
  }

  private void AddIRCTab(string name)
  {
    NNIRCTab tab = NGUITools.AddChild(this.tabListParent.gameObject, this.channelTabPrefab.gameObject).GetComponent<NNIRCTab>();
    tab.SetName(name);
    tab.SetCallback(this.gameObject, "SelectTab");
    // The text list is named "text " plus the channel and starts inactive until its tab is
    // selected.
    GameObject gameObject = NGUITools.AddChild(this.textListParent, this.channelTextPrefab.gameObject);
    gameObject.name = "text " + name;
    tab.text = gameObject.GetComponent<UITextList>();
    gameObject.SetActive(false);
    this.channels[name] = tab;
    this.tabListParent.Reposition();
  }

  private void FlashTab(NNIRCTab tab)
  {
  }

  /// <summary>
  /// Sets the state and checkbox from outside. The code here does not call lockDelegate.
  /// </summary>
  public void SetLock(bool l)
  {
    this.coopLock = l;
    if ((bool) (UnityEngine.Object) this.checkBoxLock)
      this.checkBoxLock.isChecked = this.coopLock;
    else
      Debug.Log((object) "NULL VALUE FOR CHECK BOX");
  }

  /// <summary>
  /// Reads the checkbox state and reports it to lockDelegate listeners.
  /// </summary>
  private void ToggleLock()
  {
    this.coopLock = this.checkBoxLock.isChecked;
    if (this.lockDelegate == null)
      return;
    this.lockDelegate(this.coopLock);
  }

  /// <summary>
  /// The lock checkbox is shown only while the local player is master.
  /// </summary>
  public void PlayerIsMaster(bool f)
  {
    if (f)
      this.checkBoxLock.gameObject.SetActive(true);
    else
      this.checkBoxLock.gameObject.SetActive(false);
  }

  public delegate void ChatDelegate(string str);

  public delegate void ChannelDelegate(string str);

  public delegate void LockDelegate(bool b);
}
