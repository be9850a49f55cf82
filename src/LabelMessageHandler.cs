/*
 * Sets the label to a default text on enable, or to a given text, and restarts the typewriter
 * component each time.
 */
using UnityEngine;

public class LabelMessageHandler : MonoBehaviour {

    public string defaultMessage;

    void OnEnable()
    {
        ResetMessage();
    }

    void ResetMessage()
    {
        ResetTypeWriter();
        GetComponent<UILabel>().text = defaultMessage;
    }

    void DisplayMessage(string text)
    {
        ResetTypeWriter();
        GetComponent<UILabel>().text = text;
    }

    void ResetTypeWriter()
    {
        // Disabling and then enabling the component gives it a fresh OnDisable/OnEnable pair.
        GetComponent<NNTypewriterRegen>().enabled = false;
        GetComponent<NNTypewriterRegen>().enabled = true;
    }
}
