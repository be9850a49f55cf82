/*
 * Builds and tracks a grid of achievement rows, opens and closes the panel with animation, and
 * relays claims to subscribers. AddAchievement creates the rows, and SetActive toggles a row found
 * by its label text. Claim raises claimAchievementAction with the row's internal name, then checks
 * whether any row is still claimable, which drives the blinker. Opening registers with NNBG, so
 * its effects stay paused until every user has unregistered.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class NNAchievement : NNPanel {

    // INNER CLASS
    public class ACH
    {
        public string name;
        public string description;
        public Texture image;
        public Color color;
        public bool active = false;
    }

    // PUBLIC
    public static NNAchievement instance;

    public NNDraggableButton buttonPrefab;

    public UIGrid gridParent;

    public delegate void ClaimAchievementAction(string name);

    /// <summary>
    /// Subscribers receive the claimed row's internalName, and ClearCallbacks removes all of them.
    /// </summary>
    public event ClaimAchievementAction claimAchievementAction;

    public bool test;
    private bool _test;
    private bool _testInit;
    public List<ACH> testAchievements;
    public AnimationClip open;
    public AnimationClip show;

    // PRIVATE
    private bool opened = false;


    public GameObject root;
    /// <summary>
    /// Rows are kept in insertion order, so each row's index equals its position in this list.
    /// </summary>
    private List<NNAchiementDraggableButton> achievements = new List<NNAchiementDraggableButton>();
	public GameObject unclaimedAchievementBlinker;


    public void AddAchievement(string _name, string description, Texture decal, Color color, int reward, bool claimable)
    {
        NNAchiementDraggableButton button = NGUITools.AddChild(gridParent.gameObject, buttonPrefab.gameObject).
            GetComponent<NNAchiementDraggableButton>();


        // The index is taken before the row is added, so the first row gets 0.
        int index = achievements.Count;
        button.SetDecal(decal);
        button.index = index;
        button.SetName(_name);
        button.SetDescription(description);

        Color _color = color;
        // Alpha is forced to opaque, whatever color is passed.
        _color.a = 1f;

        button.SetColor(_color);

        button.claimable = claimable;

		if(claimable)
		{
			// Adding a claimable row turns the blinker on; adding an unclaimable one never turns
			// it off.
			UnclaimedAchievementsExist(true);
		}
        button.claimValue = reward;

        button.gameObject.name = AchievementName(claimable, button);
        achievements.Add(button);

        gridParent.Reposition();
    }

    private string AchievementName(bool claimable, NNDraggableButton db)
    {
        // Claimable rows get an empty name. Other rows get "]", the index padded to four digits, a
        // space and internalName, so index 7 gives "]0007 " followed by the name.
        return claimable ? string.Empty : ("]" + db.index.ToString("D4") + " " + db.internalName);
    }

    public void SetActive(string _name, bool active)
    {
        // Matches on the visible label text, not on internalName, and the first match wins.
        NNAchiementDraggableButton button = achievements.Find((NNAchiementDraggableButton a) => a.label.text == _name);
        if (button)
        {
            // The blinker is left unchanged here.
            button.gameObject.name = AchievementName(active, button);
            button.claimable = active;
        }
        else
        {
            Debug.LogError("missing achievement in the UI error thing! " + _name);
        }
    }


    public void Reset()
    {
        foreach (NNDraggableButton db in achievements)
        {
            // Skips rows that have already been destroyed elsewhere.
            if (db)
            {
                NGUITools.Destroy(db.gameObject);
            }
        }

        achievements = new List<NNAchiementDraggableButton>();

        UnclaimedAchievementsExist(false);
    }

    // UNITY CALLBACKS

    private void Awake()
    {
        instance = this;
        // The panel starts hidden and is not registered with NNBG.
        HideNow();
    }

    public void ToggleOpen()
    {
        if (opened)
        {
            // Closing hands NNBG back before the reverse clip, which leaves root enabled.
            NNBG.instance.Disable(this);
            ActiveAnimation.Play(
                        root.animation,
                        open.name,
                        AnimationOrTween.Direction.Reverse,
                        AnimationOrTween.EnableCondition.DoNothing,
                        AnimationOrTween.DisableCondition.DoNotDisable);
        }
        else
        {
            NNBG.instance.Enable(this);

            ActiveAnimation.Play(
                        root.animation,
                        open.name,
                        AnimationOrTween.Direction.Forward,
                        AnimationOrTween.EnableCondition.EnableThenPlay,
                        AnimationOrTween.DisableCondition.DoNotDisable);
        }

        opened = !opened;
    }


    public override void Hide()
    {
        // The reverse show clip disables root once it finishes.
        ActiveAnimation.Play(
                        root.animation,
                        show.name,
                        AnimationOrTween.Direction.Reverse,
                        AnimationOrTween.EnableCondition.DoNothing,
                        AnimationOrTween.DisableCondition.DisableAfterReverse);
        // Closing an open panel here also releases its NNBG registration.
        if (opened)
        {
            ToggleOpen();
        }


    }

    public override void Show()
    {
        // Nothing is shown unless the manager reports that achievements are available.
        if (NNManager.instance.achievementAvailable)
        {
            root.SetActive(true);

            gridParent.Reposition();

            ActiveAnimation.Play(
                            root.animation,
                            show.name,
                            AnimationOrTween.Direction.Forward,
                            AnimationOrTween.EnableCondition.EnableThenPlay,
                            AnimationOrTween.DisableCondition.DoNotDisable);
        }
    }

    public override void HideNow()
    {
        NNBG.instance.Disable(this);
        root.SetActive(false);
    }

    public void ClearCallbacks()
    {
        claimAchievementAction = null;
    }


    public void Claim(NNAchiementDraggableButton button)
    {
        Debug.Log("CLAIMING!: " + button.internalName);

        // Clearing claimable first means the loop below no longer counts this row.
        button.claimable = false;


        claimAchievementAction(button.internalName);

        bool anyClaimableAchievements = false;

        // Scans every row, and the blinker stays on while any one of them is still claimable.
        for (int i = 0; i < achievements.Count; i++)
        {
            if (achievements[i].claimable)
            {
                anyClaimableAchievements = true;
            }
        }

        UnclaimedAchievementsExist(anyClaimableAchievements);
    }

    public void UnclaimedAchievementsExist(bool b)
    {
        unclaimedAchievementBlinker.SetActive(b);
    }
}
