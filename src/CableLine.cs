/*
 * Draws a parabolic arc between two transforms, using a vertex count fixed in Start, so Start must
 * run before Enable. It also scrolls the material texture along the line over time. The sag
 * shrinks as the span grows toward tautLength, and the line hides itself if either end is missing.
 */
using UnityEngine;

public class CableLine : MonoBehaviour
{
    private LineRenderer arcBeam;
    public Transform beamEnd;
    public Transform beamStart;
    public int segments = 8;
    public float arcHeight = -2;
    public float tautLength = -1;
    public float beamTextureChangeSpeed;

    public void Enable()
    {
        arcBeam.enabled = true;
        UpdateBeam();
    }

    public void Disable()
    {
        arcBeam.enabled = false;
    }

    void Start()
    {
        arcBeam = GetComponent<LineRenderer>();
        arcBeam.SetVertexCount(segments);
    }

    void LateUpdate()
    {
        if (arcBeam.enabled)
        {
            UpdateBeam();
        }
    }

    void UpdateBeam()
    {
        if (!beamEnd || !beamStart)
        {
            Disable();
            return;
        }
        Vector3 span = beamEnd.position - beamStart.position;
        float sagScale = 1;
        if (tautLength > 0)
        {
            // Example: tautLength 10 and a span of 6 give 0.4 of arcHeight; spans of 10 or more
            // pull the line straight. A tautLength of zero or less keeps full sag.
            sagScale = (tautLength - span.magnitude) / tautLength;
            if (sagScale < 0)
                sagScale = 0;
        }
        float sag = arcHeight * sagScale;
        for (int i = 0; i < segments; i++)
        {
            float t = (1f * i) / (segments - 1);
            // Parabola that is sag at the middle and 0 at both ends. Example: t 0.25 gives 0.75 *
            // sag.
            float height = sag * 4 * Mathf.Pow(t - 0.5f, 2);
            height = sag - height;
            arcBeam.SetPosition(i, (beamStart.position + (span * t)) + (height * Vector3.up));
        }
        // The offset grows with NetworkManager.time, so the texture scrolls at
        // beamTextureChangeSpeed units per second.
        arcBeam.material.mainTextureOffset = new Vector2(beamTextureChangeSpeed * NetworkManager.time, 0);
    }
}
