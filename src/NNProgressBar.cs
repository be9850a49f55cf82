/*
 * Animated progress bar with two fill sprites: SetValue moves one sprite straight to the new value
 * and colours both, and Update moves the other toward it at transitionSpeed per second, so the gap
 * between them shows the change. It also blinks an object while the value is under a threshold.
 */
using UnityEngine;

// Handles display of progress bars and accompanying logic
public class NNProgressBar : MonoBehaviour {
    
    #region properties from inspector

    public GameObject blinker;
    
    public UISprite progressFG;

    public UISprite progressBG;
    
    public bool reverseFill = true;
    
    public float blinkingSpeed = 0.5f;

    public float blinkingThreshold = 0.3f;
    
    [Comment("in unity/secon")]
    public float transitionSpeed = 1f;
    
    public Color decreasingColor;
    
    public Color increasingColor;

    public Color[] colorValues;
    
    public float[] colorThresholds;

    #endregion

    private float valueTransition = -1f;
    
    /// <summary>
    /// Both start at -1, so the first SetValue always counts as a change and as an increase.
    /// </summary>
    private float currentValue = -1f;

    private bool transitionIncrease = false;

    public float testValue;
    public float _testValue;

    private bool blinking = false;

    #region MonoBehaviour functions

    // set the fill area of the progress bar, 0-1
    public void SetValue(float v) {
		
		// With reverseFill the value is inverted first, so 0.3 fills 0.7; the colour and blink
		// logic invert it back.
		v = reverseFill ? 1 - v : v;
		
        if (currentValue == v) return;

        enabled = true;

        v = Mathf.Clamp01(v);
        
        transitionIncrease = v > currentValue;
        
        currentValue = v;

        // On an increase the background jumps ahead and the foreground catches up; on a decrease
        // the foreground drops at once and the background shrinks after it.
        if (transitionIncrease) {
            progressBG.fillAmount = v;
            progressBG.color = reverseFill ? decreasingColor : increasingColor;
            progressFG.color = SetColor(reverseFill ? 1 - v : v, colorValues, colorThresholds);
        }
        else {
            progressFG.fillAmount = v;
            progressFG.color = SetColor(reverseFill ? 1 - v : v, colorValues, colorThresholds);
            progressBG.color = reverseFill ? increasingColor : decreasingColor;
        }

        if (animation)
        {
            // In both fill modes this plays whenever the input value falls.
            if(reverseFill ? transitionIncrease : !transitionIncrease)
            {
                ActiveAnimation.Play(animation, AnimationOrTween.Direction.Forward);
            }
        }
    }

    // Update is called once per frame
    void Update() {
		
        if (valueTransition != currentValue) {

            if (transitionIncrease) {
                // A step can overshoot currentValue for one frame before the else branch snaps it
                // back.
                if (valueTransition < currentValue)
                    valueTransition += Time.deltaTime * transitionSpeed;
                else
                    valueTransition = currentValue;

                progressFG.fillAmount = valueTransition;
            }
            else {
                if (valueTransition > currentValue)
                    valueTransition -= Time.deltaTime * transitionSpeed;
                else
                    valueTransition = currentValue;

                progressBG.fillAmount = valueTransition;
            }

        }

        if (blinker) {
            // Blinking keys on the input value, hence 1 - currentValue under reverseFill; a
            // blinkingSpeed of 0.5 toggles the blinker every 2 seconds.
            if (reverseFill ? 1 - currentValue < blinkingThreshold : currentValue < blinkingThreshold) {
                blinking = true;
                blinker.SetActive((Mathf.FloorToInt(Time.time * blinkingSpeed) % 2 > 0));
            }
            else if (blinking) {
                blinking = false;
                blinker.SetActive(true);
            }


        }
    }

    #endregion

    // Return a color from a color ramp based on a value
    public static Color SetColor(float v, Color[] _colorRamp, float[] _colorThresholds) {
        // get closest color points then blend between them

        var lastValue = 0;
        var nextValue = 1;
        // Finds the last threshold at or below v in ascending thresholds: with {0, 0.5, 1} and v =
        // 0.75, lastValue is 1 and nextValue is 2, giving a blend halfway between ramp colours 1
        // and 2.
        for (var t = 0; t < _colorThresholds.Length; t++) {
            if (_colorThresholds[t] <= v) {
                lastValue = t;
                nextValue = t + 1;
            } else {
                break;
            }
        }

        // Past the last threshold, the last reached colour is returned unblended.
        if(nextValue > _colorThresholds.Length-1) 
			return _colorRamp[lastValue]; 

        return Color.Lerp(_colorRamp[lastValue], _colorRamp[nextValue],
            (1f*(v - _colorThresholds[lastValue]))/(_colorThresholds[nextValue] - _colorThresholds[lastValue]));
    }
}
