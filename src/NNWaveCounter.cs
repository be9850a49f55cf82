/*
 * HUD counter for a wave-based level. Callers feed it wave and monster counts, and it shows
 * "wave/total" with a progress bar until the last wave, then switches to a count of remaining
 * monsters. When that count reaches zero on the last wave, it plays a level-clear banner, slides
 * the panel out and ignores later updates. Setup sets the total, and a negative total means
 * endless waves.
 */
using UnityEngine;
using System.Collections;

public class NNWaveCounter : NNPanel {
	
	public static NNWaveCounter instance;
	
	public GameObject childToHide;
	
	public bool testShow;
	public bool test;
	bool _testShow;
	bool _test;
	
	bool _spawning = true;
	
	
	public int _monsters;
	public int _waves;

	public UISlider progressBarWaves;
	public GameObject progressBarMonsters;

	int currentWave = -1;
	public int totalWave;

	public GameObject infinityLabel;
	
	void Awake () {
		instance = this;
		HideNow ();
	}

	public UITweener counterTweener;
	public UILabel counterLabel;
	
	public GameObject lastWave;
	public float lastWaveDelay = 5.0f;
	
	int currentMonsters;
	
	public float delayToVictory = 3.0f;
	public float delayToHide = 3.0f;
	
	
	bool levelClearShown;
	public GameObject levelClear;
	

	
	public bool visible {
		get {
			return gameObject.activeInHierarchy && instance.childToHide.activeInHierarchy;
		}
	}
	
	
	public bool spawning {
		get {
			return _spawning;
		}
		// Turning spawning off hides the panel at once and makes Show return early. Turning it
		// back on does not show the panel; the next update does.
		set {
			_spawning = value;
			if (!value) {
				Hide ();
			}
		}
	}

	override public void Show () {
		if (!spawning) {
			return;
		}
		
		if (!gameObject.activeInHierarchy) {
			NGUITools.SetActive(gameObject, true);
		}
		StopAllCoroutines ();
		
		childToHide.SetActive (true);
		lastWave.SetActive (false);
		levelClear.SetActive (false);
		
		progressBarWaves.gameObject.SetActive (true);
		progressBarMonsters.SetActive (false);
		ActiveAnimation.Play (animation, AnimationOrTween.Direction.Forward);
	}
	
	override public void Hide () {
		
		// Only a visible panel is animated out, and the reverse clip's length decides when
		// childToHide is switched off.
		if (visible) {
			StopAllCoroutines ();
			ActiveAnimation.Play (animation, AnimationOrTween.Direction.Reverse);
			StartCoroutine (WaitThenHide (animation.clip.length));
		}
	}
	
	IEnumerator WaitThenHide (float delay) {
		yield return new WaitForSeconds (delay);
		HideNow ();
		yield break;
	}
	
	override public void HideNow () {
		childToHide.SetActive (false);
	}
	
	public void Setup (int _totalWave) {
		
		levelClearShown = false;
		
		totalWave = _totalWave;
		
		// A negative total shows the infinity label in place of a wave total.
		if (_totalWave < 0) {
			infinityLabel.SetActive(true);
		} else {
			infinityLabel.SetActive(false);
		}

	}
	
	public void UpdateWaveAndMonster (int wave, int monsters) {
		
		if (levelClearShown) {
			return;
		}
		
		if (spawning && !visible) {
			Show ();
		}
		
		// Only a finite total can trigger the last-wave display. ShowLastWave runs before
		// currentWave and currentMonsters are updated below, so its UpdateMonsters call sees the
		// previous values.
		if (totalWave > 0 && wave >= totalWave) {
			ShowLastWave ();
		}

		// Progress is wave divided by total; for example, wave 3 of 10 gives 0.3.
		progressBarWaves.sliderValue = 1.0f * wave / totalWave;

		// Once the monster bar is active, the label shows monsters and is refreshed only when that
		// count changes. Before then, it is refreshed only when the wave number changes.
		if (progressBarMonsters.activeSelf) {
			
			
			if (currentMonsters != monsters) {
				UpdateMonsters (monsters);
			}
		} else if (wave != currentWave) {
			
			
			if (totalWave < 0) {
				counterLabel.text = wave.ToString();
			} else {
				counterLabel.text = wave.ToString() + "/" + totalWave.ToString ();
			}
			counterTweener.Reset();
			counterTweener.Play(true);
		}
		currentWave = wave;
		currentMonsters = monsters;
		
	}
	

	
	public void UpdateWave (int wave) {
		UpdateWaveAndMonster (wave, currentMonsters);	
	}
	
	public void UpdateMonster (int monsters) {
		UpdateWaveAndMonster (currentWave, monsters);
	}

	//called when monsters are only left
	public void ShowLastWave () {
		// An active monster bar shows that the switch has already happened, so later calls do
		// nothing.
		if (!progressBarMonsters.activeSelf) {
			StartCoroutine (DoShowLastWave ());
	
			
			progressBarWaves.gameObject.SetActive(false);
			progressBarMonsters.gameObject.SetActive (true);
			UpdateMonsters (currentMonsters);
	
		}
		
		
	}
	
	IEnumerator DoShowLastWave () {
		
		lastWave.SetActive(true);
		lastWave.audio.Play();
		ActiveAnimation.Play (lastWave.animation, AnimationOrTween.Direction.Forward);
		yield return new WaitForSeconds (lastWave.animation.clip.length + lastWaveDelay);
		ActiveAnimation.Play (lastWave.animation, AnimationOrTween.Direction.Reverse);
		yield return new WaitForSeconds (lastWave.animation.clip.length);
		lastWave.SetActive (false);
	}
	void UpdateMonsters (int n) {
		
		counterTweener.Reset();
		counterTweener.Play(true);
		counterLabel.text = n.ToString ();
		if (n == 0 && currentWave >= totalWave) {
			StartCoroutine (LevelClear());
		}
	}

	/// <summary>
	/// Setting levelClearShown first stops UpdateWaveAndMonster from touching the label. The panel
	/// slides out after the banner clip plus delayToHide, and Victory runs after the panel clip
	/// plus delayToVictory.
	/// </summary>
	IEnumerator LevelClear () {
		levelClearShown = true;
		yield return new WaitForSeconds (0.5f);
		levelClear.audio.Play();
		yield return new WaitForSeconds (0.5f);
		levelClear.SetActive(true);
		
		ActiveAnimation.Play ( levelClear.animation , AnimationOrTween.Direction.Forward );
		
		yield return new WaitForSeconds (levelClear.animation.clip.length + delayToHide);
		if (visible) {
			ActiveAnimation.Play (animation, AnimationOrTween.Direction.Reverse);
			StartCoroutine (WaitThenHide (animation.clip.length));
		}
		yield return new WaitForSeconds (animation.clip.length + delayToVictory);
		
		Victory ();
	}

	void Victory () {

	}
	
}
