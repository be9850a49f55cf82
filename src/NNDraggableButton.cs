/*
 * Drives one list button's visuals and click routing: setters fill the texture, name, description
 * and price widgets, toggle the locked and selected marker sprites, and point the button's event
 * sender at a receiver. The label, description, price, locked and selected widgets are
 * null-checked, so a prefab may omit them. bg, sprite, eventSender and checkBox are not checked
 * and must be assigned before their setters run.
 */
using UnityEngine;

public class NNDraggableButton : MonoBehaviour
{
    [HideInInspector]
    public string internalName;
    [HideInInspector]
    public int index;
    public UISprite bg;
    public UITexture sprite;
    public UILabel label;
    public UILabel description;
    public UILabel price;
    public ButtonEventCallBack eventSender;
    public UISprite lockedSprite;
    public UISprite selectedSprite;
    public UIButtonKeysCallback keys;

    internal bool isLocked;

    public UICheckbox checkBox;

    /// <summary>
    /// A null decal hides the texture widget instead of clearing it; a non-null one also writes the
    /// texture's name into the label, overwriting any text SetName put there.
    /// </summary>
    public void SetDecal(Texture decal)
    {
        if (decal == null)
        {
            sprite.gameObject.SetActive(false);
        }
        else
        {
            sprite.gameObject.SetActive(true);
            sprite.mainTexture = decal;
            sprite.MarkAsChanged();
            if (label) label.text = decal.name;
        }
    }

    public void SetColor(Color color)
    {
        bg.color = color;
    }

    public void SetName(string _name)
    {
        // Stored even when no label exists, so internalName still carries the name.
        internalName = _name;
        if (label) label.text = _name;

    }

    public void SetDescription(string _description)
    {
        if (description) description.text = _description;
    }
    
    public void SetPrice(string _price)
    {
        if (price)
        {
            // Null or empty hides the whole price object rather than showing a blank label.
            if (string.IsNullOrEmpty(_price))
            {
                NGUITools.SetActive(price.gameObject, false);
            }
            else
            {
                NGUITools.SetActive(price.gameObject, true);
                price.text = _price;
            }
        }
    }

    public void SetLocked(bool _locked)
    {
        // The flag is kept even when no padlock sprite is assigned.
        isLocked = _locked;
        if (lockedSprite) NGUITools.SetActive(lockedSprite.gameObject, _locked);
    }
    public void SetSelected(bool _selected)
    {
        if (selectedSprite)	NGUITools.SetActive(selectedSprite.gameObject, _selected);
    }
    public void SetCallBack(GameObject target, string functionName)
    {
        eventSender.target = target;
        eventSender.functionName = functionName;
        eventSender.origin = gameObject;
    }


    public Transform checkBoxRoot
    {
        set
        {
            checkBox.radioButtonRoot = value;
        }
    }
}
