/*
 * Transition that fires after an on-screen button is pressed: OnStateEnter shows the button and
 * clears the click, OnClick hides it, and Evaluate reports the click.
 */
using UnityEngine;

public class ClickTransition : StateMachineTransition {
	bool showButton;
	bool clicked;
	
	public override bool Evaluate (StateMachineState current) {
		return clicked;
	}
	
	public void OnStateEnter() {
		showButton = true;
		clicked = false;
	}
	
	public void OnClick() {
		clicked = true;
		showButton = false;
	}
	
	public void OnGUI() {
		GUI.depth = -1;
		if (showButton && !clicked) {
			if (GUI.Button(new Rect(200, 200, 200, 30), "CLICK ME")) {
				OnClick();
			}
		}	
	}
	
}
