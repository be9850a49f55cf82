/*
 * Drives the in-game dashboard panel: an animated score counter, a shuttle gauge and spider
 * gauges, and a blood overlay whose opacity grows as health falls. ShuttleHealth, and SpiderHealth
 * for index 0, store their ratios and pass the lower one to DoBlood. DoBlood remembers the last
 * value so that any drop plays a bump animation. Show and Hide play the root animation forward or
 * in reverse.
 */
using UnityEngine;
using System.Collections.Generic;

public class NNHealthDashboard : NNPanel
{
    public static NNHealthDashboard instance;

    // INTERNALS
    [System.Serializable]
    public class Gauge
    {
        public UILabel label;
        public UISprite colorizer;
        public NNProgressBar progressBar;
        public UIButtonTween tweener;
    }

    // SCORE
    public NNHealthDashboard.Gauge shuttleGauge;
    public List<Gauge> spiderGauges;

    public Animation scoreBounce;
    public int _oldScore = 0;
    /// <summary>
    /// Last score given to SetScore, used to detect changes and size the count.
    /// </summary>
    private int oldScore = 0;

    public UIGrid grid;
    public bool test = false;
    // HEALTH BAR

    public int score;
    public float _oldHR;
    public float healthRatio;
    public string name;

    private bool _test = false;

    public TweenColor tweenBlood;
    public GameObject bloodBump;
    public Color bloodColor;
    private float _remainingHealth;

    public void SetScore(int score)
    {
        if (score == oldScore)
            return;
        
        // Count time scales with the change: going from 0 to 250 counts for 2.5 s.
        TweenCounter.Begin(shuttleGauge.label.gameObject, Mathf.Abs(oldScore - score) * .01f, score);

        if (score > oldScore)
        {
            ActiveAnimation.Play(scoreBounce, AnimationOrTween.Direction.Forward);
        }

        oldScore = score;
    }

    private float shuttleHealth = 1;
    private float spiderHealth = 1;

    public void SetupSpider(int index, Color color, string _name, bool on)
    {
        // The tween shows or hides the gauge; the grid reposition then repacks the gauges.
        spiderGauges[index].tweener.Play(on);
        spiderGauges[index].colorizer.color = color;
        spiderGauges[index].label.text = _name;

        grid.Reposition();
    }

    public void ShuttleHealth(float _healthRatio)
    {
        shuttleHealth = _healthRatio;

        shuttleGauge.progressBar.SetValue(_healthRatio);

        DoBlood(Mathf.Min(shuttleHealth, spiderHealth));
    }
    public void SpiderHealth(int index, float _healthRatio)
    {
        // Only the first spider counts toward the blood overlay; other indices update just their
        // bar.
        if (index == 0)
        {
            spiderHealth = _healthRatio;
            DoBlood(Mathf.Min(shuttleHealth, spiderHealth));
        }

        spiderGauges[index].progressBar.SetValue(_healthRatio);
    }

    private void Awake()
    {
        instance = this;
    }

	// Use this for initialization
	void Start ()
	{
        HideNow();
        // _remainingHealth starts at 0, so 1 is not a drop: no bump plays and the overlay alpha
        // ends at 0.
        DoBlood(1);
	}

    public void DoBlood(float remainingHealth)
    {
        // The overlay is switched on below full health but not switched off here; OnDisable does
        // that.
        if (remainingHealth < 1)
        {
            tweenBlood.gameObject.SetActive(true);
        }

        // Only a decrease bumps; equal or higher values just retint.
        if (remainingHealth < _remainingHealth)
        {
            ActiveAnimation.Play(bloodBump.animation, bloodBump.animation.clip.name, 
                AnimationOrTween.Direction.Forward, 
                AnimationOrTween.EnableCondition.DoNothing, 
                AnimationOrTween.DisableCondition.DoNotDisable);
        }

        _remainingHealth = remainingHealth;

        // Alpha is the missing health: remaining 0.3 fades to alpha 0.7 over 0.2 s.
        TweenColor.Begin(tweenBlood.gameObject, .2f,
            new Color(bloodColor.r, bloodColor.g, bloodColor.b, 1 - remainingHealth));
    }

    void OnDisable()
    {
        if (tweenBlood && tweenBlood.gameObject)
        {
            tweenBlood.gameObject.SetActive(false);
        }
    }

    public Animation root;
    private bool visible = false;

    public override void Show()
    {
        // Reapplies the stored health, reactivating the overlay that OnDisable turned off, with no
        // bump since the value is unchanged.
        DoBlood(_remainingHealth);
        // Skips replaying the intro when the root is already active and visible.
        if (!root.gameObject.activeSelf || !visible)
        {
            ActiveAnimation.Play(root, root.clip.name,
                AnimationOrTween.Direction.Forward,
                AnimationOrTween.EnableCondition.EnableThenPlay,
                AnimationOrTween.DisableCondition.DoNotDisable);
        }
        visible = true;
    }

    public override void Hide()
    {
        // Cleared before playing so that a later Show replays the intro.
        visible = false;
        if (root.gameObject.activeSelf)
        {
            // DisableAfterReverse deactivates root when the reversed clip ends.
            ActiveAnimation.Play(root, root.clip.name,
                AnimationOrTween.Direction.Reverse,
                AnimationOrTween.EnableCondition.DoNothing,
                AnimationOrTween.DisableCondition.DisableAfterReverse);
        }
    }
    public override void HideNow()
    {
        // Immediate, with no animation.
        root.gameObject.SetActive(false);
    }
}
