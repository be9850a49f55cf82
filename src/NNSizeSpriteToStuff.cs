/*
 * Stretches this object's x-scale to span the boundary objects that are active, plus margin, and
 * keeps y and z as they are. The width is measured between the smallest and largest local x
 * positions. Because both ends start at zero, the span always includes x = 0. For example, active
 * boundaries at -40 and 120 with a margin of 10 give a width of 170. LateUpdate rescales only when
 * a boundary's active state differs from the one recorded at the last fit.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NNSizeSpriteToStuff : MonoBehaviour {
    public float margin;

    public GameObject[] boundaries;

    private Vector3 _originalScale = Vector3.zero;
    private bool[] oldBoundaries;
    private UIWidget widget;

    void OnEnable() {
        widget = GetComponent<UIWidget>();
        // The remembered states start out false and are then overwritten by the fit that runs
        // straight after.
        oldBoundaries = new bool[boundaries.Length];
        for (int i = 0; i < boundaries.Length; i++) {
            oldBoundaries[i] = false;
        }
        ScaleToFit();
    }

    void LateUpdate() {
        for (int i = 0; i < boundaries.Length; i++) {
            if (boundaries[i].activeSelf != oldBoundaries[i]) {
                ScaleToFit();
                break;
            }
        }
    }

    private void ScaleToFit() {
        Vector2 minMax = Vector2.zero;
        for (int i = 0; i < boundaries.Length; i++) {
            if (boundaries[i].activeSelf)
                minMax = new Vector2(Mathf.Min(minMax.x, boundaries[i].transform.localPosition.x), Mathf.Max(minMax.y, boundaries[i].transform.localPosition.x));
        }

        transform.localScale = new Vector3(minMax.y - minMax.x + margin, transform.localScale.y, transform.localScale.z);

        for (int i = 0; i < boundaries.Length; i++) {
            oldBoundaries[i] = boundaries[i].activeInHierarchy;
        }
    }
}
