/*
 * One mission row in a listing: Setup fills the label, colour and bonus badges and resets the
 * completed state, Complete and Fail restyle the row, and Hide and Show toggle it while recording
 * the hidden flag. Each state adds a prefix to the game object name, and the listing sorts rows by
 * that name.
 */
using UnityEngine;

public class NNMission : MonoBehaviour {

	public string 		missionName;
	
	public UILabel 		label;
	
	public UISprite 	bg;

	public UILabel 		bonusBerryL;	
	public UILabel 		bonusDiamondL;
	
	public GameObject 	bonusBerryGO;
	public GameObject 	bonusDiamondGO;

	public TweenPosition tween;

	internal bool 		mustComplete;
	internal bool		completed;

	public GameObject	checkmark;

	private bool		_hidden;

	// sets this mission to be one of the must complete or optional
	public NNMission Setup(string text, bool _mustComplete, int _bonusBerry, int _bonusDiamond) {
		missionName = text;
		label.text = Localization.instance.Get(text);
		mustComplete = _mustComplete;
		bg.color = mustComplete ? Color.green : Color.blue;
		gameObject.name = (mustComplete ? "#" : "$") + text;
		checkmark.SetActive(false);
		bonusBerryGO.SetActive(_bonusBerry > 0);
		bonusBerryL.text = _bonusBerry.ToString();
		bonusDiamondGO.SetActive(_bonusDiamond > 0);
		bonusDiamondL.text = _bonusDiamond.ToString();
		completed = false;
		return this;
	}
	
	public void Complete() {
		checkmark.SetActive(true);
		// Halves the current alpha rather than setting it, so a second Complete call fades the row
		// further.
		var c = bg.color; c.a *= .5f; bg.color = c;
		c = label.color; c.a *= .5f; label.color = c;
		// Prepends to the current name, so a completed must-complete mission ends up named like
		// "{#text".
		gameObject.name = "{" + name;
		completed = true;
		Invoke("Hide", 10f);
	}
	
	public void Fail() {
		bg.color = Color.red;
		gameObject.name = "~" + name;
	}

	// disappears this mission
	public void Hide() {
		_hidden = true;
		StopAllCoroutines();
		gameObject.SetActive(false);
	}

	public void Show() {
		_hidden = false;
		gameObject.SetActive(true);
	}

	public void Pulse() {
		var scale = TweenScale.Begin(gameObject, .5f, Vector3.one * 3);
		scale.method = UITweener.Method.EaseInOut;
		// Each handler removes itself before acting so it runs once: the first plays the scale
		// back down, the second then destroys the tween component.
		UITweener.OnFinished scaleBackDown = null;
		scaleBackDown = t => {
			scale.onFinished -= scaleBackDown;
			Destroy(scale);
		};
		UITweener.OnFinished scaleBackUp = null;
		scaleBackUp = t => {
			scale.onFinished -= scaleBackUp;
			scale.Play(false);
			scale.onFinished += scaleBackDown;
		};
		scale.onFinished += scaleBackUp;
	}

	public bool hidden {
		get {
			return _hidden;
		}
	}
}
