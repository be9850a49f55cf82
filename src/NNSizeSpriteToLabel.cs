/*
 * Every LateUpdate, including in the editor, scales this object to the label's size times the
 * label's x-scale, plus margin.
 */
using UnityEngine;


[ExecuteInEditMode]
public class NNSizeSpriteToLabel : MonoBehaviour {
    public Vector2 margin;
    public UILabel label;

    void LateUpdate() {
        transform.localScale = (Vector3)(label.relativeSize * label.transform.localScale.x + margin);
    }
}
