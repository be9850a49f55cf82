/*
 * Tweens the integer shown on a UILabel. Begin starts from the value currently shown and jumps
 * straight to countTo when the duration is zero or less, or when countTo is 0.
 */
using UnityEngine;

public class TweenCounter : UITweener 
{
	public int from;
	public int to;
	
	UILabel label;
	int _counter;
	
	public int counter {
		get {
			return _counter;
		}
		set {
			label.text = value.ToString ();
			_counter = value;
		}
	}
	
	void Awake () {
		label = GetComponent<UILabel>();
	}
	
	protected override void OnUpdate (float factor, bool isFinished)
	{
		// The cast truncates, so going from 0 to 100 at factor 0.255 shows 25.
		counter = (int) (from * (1-factor) +  to * factor);
		label.text = counter.ToString();
	}
	
	static public TweenCounter Begin (GameObject go,float duration, int countTo) {
		TweenCounter t = UITweener.Begin<TweenCounter> (go, duration);
		t.from = t.counter;
		t.to = countTo;
		if (duration <= 0 || countTo == 0) {
			t.Sample (1, true);
			t.enabled = false;
		}
		return t;
	}
	
}
