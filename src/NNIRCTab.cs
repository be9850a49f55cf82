/*
 * Represents one chat channel tab: Start points its UIButtonMessage at OnIRCTabClick, which
 * forwards this tab to the registered object and method through SendMessage. SetCallback may run
 * before Start, since Start only wires the button side.
 */
using UnityEngine;

public class NNIRCTab : MonoBehaviour
{
    public UIButtonMessage bm;
    public UITextList text;
    public string callbackFunction;
    public GameObject callbackObject;
    public UILabel label;

    internal string channelName;
    public string[] users = new string[0];

    public void SetCallback(GameObject ob, string callback)
    {
        callbackObject = ob;
        callbackFunction = callback;
    }

    public void OnIRCTabClick(GameObject ob)
    {
        // Without a registered object, clicks are ignored.
        if (callbackObject)
        {
            callbackObject.SendMessage(callbackFunction, this);
        }
    }

    void Start()
    {
        bm.functionName = "OnIRCTabClick";
        bm.target = gameObject;
    }

    public void SetName(string name)
    {
        // The channel name is also shown on the tab's label.
        channelName = name;
        label.text = name;
    }

}
