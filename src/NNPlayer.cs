/*
 * One player slot in a lobby list: Activate fills the name, colour and crown and plays the
 * activation clip forward; Deactivate plays it in reverse, disabling the root afterwards.
 */
using System;

using UnityEngine;

public class NNPlayer : MonoBehaviour {

	public string		playerName;
	
	public UILabel 		label;
	public UILabel 		ping;
	public UISprite 	colored;

	public GameObject 	crown;
	public GameObject 	root;

	public bool activated;
	
	public AnimationClip activatedClip;
	
	public GameObject inviteButton;

	public void Activate(string _name, Color color, bool king) {
		playerName = _name;
		colored.color = color;
		label.text = _name;
		crown.SetActive(king);
		ActiveAnimation.Play(root.animation, activatedClip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
		activated = true;
		
		if (inviteButton)
		{
			inviteButton.SetActive (false);
		}
	}

	public void Deactivate() {
		// The invite button appears only on empty slots, and only when a SteamManager instance
		// exists.
		if (inviteButton)
		{
			if (SteamManager.instance)
			{
				inviteButton.SetActive (true);
			}
			else 
			{
				inviteButton.SetActive (false);
			}
		}
		crown.SetActive(false);
		ActiveAnimation.Play(root.animation, activatedClip.name, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
		activated = false;
	}

	public void SetPing(int p) {
		// Pads to four digits, so a ping of 42 shows as 0042.
		ping.text = p.ToString("D4");
	}
}
