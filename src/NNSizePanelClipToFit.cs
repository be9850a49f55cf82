/*
 * At Start, sets this panel's clip width to the reference widget's width minus inset and its clip
 * height to the widget's height. For example, an 800-wide reference with the default inset of 50
 * gives a clip width of 750.
 */
using UnityEngine;

public class NNSizePanelClipToFit : MonoBehaviour {
    public UIWidget reference;
    public float inset = 50;

    void Start() {
        UIPanel p = GetComponent<UIPanel>();
        Vector4 c = p.clipRange;
        c.z = reference.relativeSize.x - inset;
        c.w = reference.relativeSize.y;
        p.clipRange = c;
    }
}
