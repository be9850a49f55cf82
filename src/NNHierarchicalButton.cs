/*
 * Renders one selectable item with an image, a label and state markers, and raises an action event
 * when clicked. Its look follows a priority: researched beats the other states, locked shows the
 * padlock, and otherwise affordability picks OK or TOOEXPENSIVE. The _tooMuch, _locked and
 * _researched flags keep each input so Locked(false) can fall back to the stored affordability.
 * Switch applies one state to every marker, color and the panel alpha.
 */
using UnityEngine;

public class NNHierarchicalButton : MonoBehaviour
{
    public UITexture imageHolder;
    public string internalName;
    public string friendlyName;
    public UILabel label;
    public UISprite labelIcon;
    public UIButtonKeys keys;

    public GameObject tooExpensive;
    public GameObject padlock;
    public GameObject allNew;
    public GameObject ok;
    public GameObject earlyaccess;
    public GameObject highlight;

    public Color goodPriceColor;
    public Color tooExpensiveColor;
    public Color neutralColor;

    private bool _tooMuch;
    private UIPanel panel;
    private bool _locked = false;
    private bool _researched = false;

    public Color colorResearched;
    public Color colorNormal;
    public Color colorLocked;

    public ButtonEventCallBack button;
    public GameObject selected;

    public delegate void ClickCallback();
    public event ClickCallback action;

    void Awake()
    {
        // Optional; without a UIPanel on this object the researched dimming is skipped.
        panel = GetComponent<UIPanel>();
    }

    public enum State
    {
        OK,
        LOCKED,
        RESEARCHED,
        TOOEXPENSIVE,
        ALLNEW,
    }

    public NNHierarchicalButton.State state;
    NNHierarchicalButton.State _state;
	
    public void TooMuch(bool b)
    {
        // Locked and researched states override affordability, but the flag is still wanted on
        // unlock, so it is stored first.
        _tooMuch = b;

        // Returns before Switch, so a locked or researched button keeps its current look.
        if (_locked || _researched)
            return;

        if (b)
        {
            Switch(NNHierarchicalButton.State.TOOEXPENSIVE);
        }
        else
        {
            Switch(NNHierarchicalButton.State.OK);
        }
    }
    public void Locked(bool b)
    {
        _locked = b;

        if (b)
        {
            Switch(NNHierarchicalButton.State.LOCKED);
        }
        else
        {
            // Unlocking reruns the affordability check with the stored flag instead of assuming
            // OK.
            TooMuch(_tooMuch);
        }
    }

    public void AllNew(bool b)
    {
        allNew.SetActive(b);
    }

    public void Researched()
    {
        // No method clears this flag, so afterwards TooMuch and Locked(false) no longer change the
        // look.
        _researched = true;
        Switch(NNHierarchicalButton.State.RESEARCHED);
    }

    public void EarlyAccess(bool b)
    {
        if (earlyaccess)
        {
            earlyaccess.SetActive(b);
        }
    }

    public void Highlight(bool b)
    {
        if (highlight)
        {
            highlight.SetActive(b);
        }
    }

    /// <summary>
    /// Each marker is shown only for its own state; unassigned markers are skipped.
    /// </summary>
    private void Switch(NNHierarchicalButton.State state)
    {
        if (ok)
        {
            ok.SetActive(state == NNHierarchicalButton.State.OK);
        }
        // The label color is set for OK, TOOEXPENSIVE and LOCKED; RESEARCHED keeps the previous
        // color and hides the label further down.
        if (label && state == NNHierarchicalButton.State.OK)
        {
            label.color = goodPriceColor;
        }

        if (tooExpensive)
        {
            tooExpensive.SetActive(state == NNHierarchicalButton.State.TOOEXPENSIVE);
        }
        if (label && state == NNHierarchicalButton.State.TOOEXPENSIVE)
        {
            label.color = tooExpensiveColor;
        }

        if (padlock)
        {
            padlock.SetActive(state == NNHierarchicalButton.State.LOCKED);
        }
        if (label && state == NNHierarchicalButton.State.LOCKED)
        {
            label.color = neutralColor;
        }

        if (panel)
        {
            // Researched items are drawn at half opacity.
            panel.alpha = state == NNHierarchicalButton.State.RESEARCHED ? .5f : 1;
        }
        // Researched uses colorResearched, locked uses colorLocked, and every other state uses
        // colorNormal.
        imageHolder.color = state == NNHierarchicalButton.State.RESEARCHED ? colorResearched :
            (state == NNHierarchicalButton.State.LOCKED ? colorLocked : colorNormal);

        if (state == NNHierarchicalButton.State.RESEARCHED)
        {
            if (label)
                label.enabled = false;
            if (labelIcon)
                labelIcon.enabled = false;
        }
        else
        {
            if (label)
                label.enabled = true;
            if (labelIcon)
                labelIcon.enabled = true;
        }
    }
	
    public void Setup(Texture _image, string _name, string friendlyName, int index, string textForLabel, GameObject targetCallBack, string functionCallBack, string selectCallback = null)
    {
        imageHolder.mainTexture = _image;
        internalName = _name;
        // The GameObject name takes the index as a prefix: index 3 and "laser" give "3laser".
        name = index + _name;
        if (label) label.text = textForLabel;

        button.SetEventCallBack(targetCallBack, functionCallBack, selectCallback, gameObject);
    }

    public void SelectThis(bool b)
    {
        var imageButton = button.GetComponent<UIImageButton>();
        if (imageButton)
        {
            if (b)
            {
                // Pins the pressed sprite and disables the image button so hover or release cannot
                // swap it back; passing false re-enables it.
                imageButton.target.spriteName = imageButton.pressedSprite;
                imageButton.enabled = false;
            }
            else
            {
                imageButton.enabled = true;
            }
        }

        if (selected) selected.SetActive(b);

        // The highlight follows the selection.
        this.Highlight(b);
    }

    public void OnClick()
    {
        if (action != null)
        {
            action();
        }
    }

    public void OnSelect()
    {
        // With a gamepad, gaining selection counts as a click: the button's own click handler runs
        // and action is raised.
        if (XInput.inputType == XInput.InputType.GAMEPAD)
        {
            if (button) button.OnClick();
            if (action != null)
            {
                action();
            }
        }
    }

    void Update()
    {
    }
}
