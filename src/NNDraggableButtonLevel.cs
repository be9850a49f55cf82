/*
 * Extends the list button for level entries, toggling padlock, active-level, unlock-effect and
 * demo objects and playing a tween when selection changes. Writes to isLocked only affect the
 * visuals once isInBuild has been set to true, so isInBuild must be assigned first.
 */
using UnityEngine;

public class NNDraggableButtonLevel : NNDraggableButton {

    public GameObject padlock;
    public GameObject levelActive;
    public GameObject unlockEffect;
    public GameObject demo;

    private bool _isInBuild;

    /// <summary>
    /// Hides the base field: writes here only toggle objects and store nothing, while the base
    /// SetLocked still sets the base field.
    /// </summary>
    public new bool isLocked
    {
        set
        {
            // Outside the build the lock has no visual effect, leaving the demo marker that
            // isInBuild showed.
            if (_isInBuild)
            {
                padlock.SetActive(value);
                unlockEffect.SetActive(!value);
                levelActive.SetActive(!value);
            }
        }
    }

    public bool isInBuild
    {
        set
        {
            _isInBuild = value;
            // True shows padlock and active marker together; a following isLocked write picks one
            // of them.
            demo.SetActive(!value);
            padlock.SetActive(value);
            levelActive.SetActive(value);
        }
    }

    private void SphereInitialize(int sphereIndex, bool activate)
    {

    }
    public void UpdateSphere(int sphereIndex, Color color, bool inBuild)
    {

    }

    private CenterOnObject _center;
    public CenterOnObject center
    {
        get
        {
            // Fetched once, then cached.
            if (!_center) _center = GetComponent<CenterOnObject>();
            return _center;
        }
    }

    public UITweener tweenerSelected;
    private bool _selected = false;
    public bool selected
    {
        set
        {
            // Since the field starts false, setting false first plays nothing; only real changes
            // play the tween forward or backward.
            if (value != _selected)
            {
                tweenerSelected.Play(value);
                _selected = value;
            }
        }
    }
}
