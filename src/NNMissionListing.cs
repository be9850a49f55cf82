/*
 * Mission list panel: Add instantiates rows into a grid, and the Set, Show and Hide methods look
 * rows up by mission name. Show plays the panel animation and starts a coroutine that sorts rows
 * by object name, hides the visible ones, then reveals them one by one with a sound.
 * HighlightRemainingMissions sets a flag that keeps a coroutine pulsing unfinished must-complete
 * rows; Clear stops the coroutines and destroys all rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class NNMissionListing : NNPanel {
	
	public static NNMissionListing instance;
	
	public GameObject 			missionItemPrefab;
	public UIGrid grid;

	public AudioClip			missionShow;
	public AudioClip			missionComplete;
    public AudioSource          source;

	public List<NNMission> missions = new List<NNMission>();

	/// <summary>
	/// Queue of rows still to reveal; ShowMissions fills and drains it, and HideMission removes
	/// from it so a row hidden mid-reveal is not shown again.
	/// </summary>
	private List<NNMission> visibleMissions = new List<NNMission>();

	/// <summary>
	/// Kept across hide and show: Show restarts pulsing while it is set, and only Clear resets it.
	/// </summary>
	private bool pulseMissions;

	public bool test;
	private bool _test;
	public List<string> testMissions;
	
	public Animation anim;

	void Awake() {
		instance = this;
		HideNow();
	}

	public bool visible {
		get {
			return anim.gameObject.activeInHierarchy;
		}
	}
	
	// clears up everything
	public void Reset() {
		Clear();
	}

	// adds a mission to the table
	public NNMission Add(string missionName, bool mustComplete, int bonusBerry, int bonusDiamond) {
		var go = NGUITools.AddChild(grid.gameObject, missionItemPrefab);
		var t = go.GetComponent<NNMission>();
		missions.Add(t.Setup(missionName, mustComplete, bonusBerry, bonusDiamond));
		return t;
	}

	public bool Contains(string missionName) {
		var doesIt = false;
		missions.ForEach(m => {
			if(m.missionName == missionName) doesIt = true;
		});
		return doesIt;
	}

	public void Initialize() {
		grid.Reposition();
	}
	
	private void Clear() {
		StopAllCoroutines();
		pulseMissions = false;
		foreach(var m in missions) NGUITools.Destroy(m.gameObject);
		missions.Clear();
	}

	// completes a mission
	public void SetComplete(string missionName, bool playSounds) {
		var m = missions.Find(m1 => m1.missionName == missionName);
		if(m) {
			m.Complete();
			grid.Reposition();
			if(playSounds) source.PlayOneShot(missionComplete);
			Debug.Log("mission complete " + missionName);
		} else {
			Debug.LogError("Could not find mission with name: '" + missionName + "'");
		}
	}

	public void SetFailed(string missionName) {
		var m = missions.Find(m1 => m1.missionName == missionName);
		m.Fail();
		grid.Reposition();
	}

	public void HideMission(string missionName) {
		var m = missions.Find(m1 => m1.missionName == missionName);
		if(m) {
			visibleMissions.Remove(m);
			m.Hide();
			grid.Reposition();
            source.Stop();
		} else {
			Debug.LogError("Could not find mission with name: '" + missionName + "'");
		}
	}

	public void ShowMission(string missionName) {
		var m = missions.Find(m1 => m1.missionName == missionName);
		if(m) {
			if(!m.gameObject.activeSelf) {
				m.Show();
				grid.Reposition();
			}
		} else {
			Debug.LogError("Could not find mission with name: '" + missionName + "'");
		}
	}

	public void HighlightRemainingMissions() {
		StartCoroutine(PulseMissions());
		pulseMissions = true;
	}
	
	// show this listing
	public override void Show() {
		// This guard keeps repeated Show calls from restarting the reveal and pulse coroutines.
		if(!anim.gameObject.activeSelf) {
			anim.gameObject.SetActive(true);
			StartCoroutine(ShowMissions());
			ActiveAnimation.Play(anim, anim.clip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
			if(pulseMissions) StartCoroutine(PulseMissions());
		}
	}

	private static int SortByGameObjectName(NNMission a, NNMission b) {
		return String.Compare(a.gameObject.name, b.gameObject.name);
	}

	private IEnumerator ShowMissions() {
		yield return null;
		visibleMissions = new List<NNMission>();
		missions.Sort(SortByGameObjectName);
		// add only the missions which needs to be displayed
		for(int i=0; i<missions.Count; i++) {
			// Rows hidden on purpose stay hidden; the rest are hidden now and queued, so they
			// reappear in sorted order.
			if(!missions[i].hidden) {
				visibleMissions.Add(missions[i]);
				missions[i].Hide();
			}
		}
		yield return null;
		while(visibleMissions.Count > 0) {
			var m = visibleMissions[0];
			visibleMissions.RemoveAt(0);
			// Skips rows destroyed while waiting, which Unity's overloaded null check reports as
			// false.
			if(m) {
				m.Show();
				grid.Reposition();
				// A row whose tween has not finished gets the one-second reveal with sound; a
				// fully tweened row is followed after only 0.1 seconds.
				if(m.tween.tweenFactor < 1) {
					StartCoroutine(PlayShowMissionSound(m));
					yield return new WaitForSeconds(1);
				} else {
					yield return new WaitForSeconds(.1f);
				}
			}
		}
	}

	private IEnumerator PulseMissions() {
		yield return null;
		while(pulseMissions) {
			for(int i=0; i<missions.Count; i++) {
				// Waits five seconds after each pulse; if no row qualifies, the loop yields one
				// frame per pass.
				if(missions[i].mustComplete && !missions[i].completed && !missions[i].hidden) {
					missions[i].Pulse();
					yield return new WaitForSeconds(5);
				}
			}
			yield return null;
		}
	}

	private IEnumerator PlayShowMissionSound(NNMission m) {
		// The delay is the tween's remaining time minus half its duration, floored at 0: with
		// duration 1 and factor 0 it is 0.5 s, and with factor 0.6 it is 0.4 − 0.5, so the sound
		// plays at once.
		yield return new WaitForSeconds(Mathf.Max(0, m.tween.duration * (1 - m.tween.tweenFactor) - m.tween.duration/2));
		source.PlayOneShot(missionShow);
	}

	public override void Hide() {
		ActiveAnimation.Play(anim, anim.clip.name, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
	}

	public override void HideNow() {
		anim.gameObject.SetActive(false);
	}
}
