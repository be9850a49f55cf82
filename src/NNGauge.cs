/*
 * Draws a current value against a base value with two overlapping sprites, scaling both to the
 * larger of the two relative to maxValue. ExecuteInEditMode lets it run in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NNGauge : MonoBehaviour
{

    public Color currentSelectionMore;
    public Color currentSelectionLess;
    public Color baseChoice;

    public UISprite min;
    public UISprite max;

    public Vector3 maxSpriteScale;
    public UILabel label;

    public int currentValue = 0;
    public int baseValue;
    public int maxValue;

    public bool test = false;

    /// <summary>
    /// The parameters shadow the fields of the same name, which this method leaves unchanged.
    /// </summary>
    public void Set(int currentValue, int baseValue, int maxValue)
    {
        if (currentValue > baseValue)
        {
            max.color = currentSelectionMore;
            min.color = baseChoice;
        }
        else
        {
            max.color = currentSelectionLess;
            min.color = baseChoice;
        }
        float _currentValue = (float)(currentValue)/(float)(baseValue);

        // Folding ratios above 1 keeps the fill within 0..1: current 3 with base 2 gives 1.5, then
        // 0.667; current 1 with base 4 gives 0.25.
        _currentValue = _currentValue > 1 ? 1/_currentValue : _currentValue;

        min.fillAmount = _currentValue;

        Vector3 newSpriteScale = maxSpriteScale;
        // Example: a scale x of 200 with base 4, current 6 and maxValue 10 gives 200 * 6 / 10 =
        // 120.
        newSpriteScale.x = maxSpriteScale.x * Mathf.Max(baseValue, currentValue) / maxValue;
        Vector3 s = newSpriteScale;
        min.transform.localScale = s;
        max.transform.localScale = s; 
        label.text = currentValue.ToString();
        
    }

}
