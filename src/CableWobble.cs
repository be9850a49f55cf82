/*
 * Draws a line between two transforms whose vertices swing sideways in a travelling sine wave,
 * perpendicular to the span in the horizontal plane. A triangle weight keeps both ends on their
 * anchors and lets the middle move most. The vertex count is fixed in Start, so Start must run
 * before Enable.
 */
using UnityEngine;

public class CableWobble : MonoBehaviour
{
    private LineRenderer arcBeam;
    public Transform beamEnd;
    public Transform beamStart;
    public float beamTextureChangeSpeed;
    float timeOffset;

    public int segments = 8;
    public float amplitude = -2;
    public float speed = 2;
    public float density = 3;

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
        // Start time is added to the phase, so cables started at different times swing out of
        // step.
        timeOffset = NetworkManager.time;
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
        // Horizontal unit vector across the span. A vertical span yields zero, leaving the line
        // straight.
        Vector3 side = Vector3.Cross(span, Vector3.up).normalized;
        for (int i = 0; i < this.segments; i++)
        {
            float t = (1f * i) / (segments - 1);
            // Triangle weight, 0 at both ends and (segments - 1) / 2 at the middle. Example:
            // segments 8, i 2 gives 2.
            float multiplier = ((segments - 1) * 0.5f) - Mathf.Abs(i - ((segments - 1) * 0.5f));
            // density sets how many radians of wave the line spans, and speed sets radians per
            // second.
            float value = amplitude * Mathf.Sin((density * t) + (NetworkManager.time * speed) + timeOffset) * multiplier;
            // Flips the swing direction; with no constant offset both ends stay on their anchors.
            value = -value;
            arcBeam.SetPosition(i, (this.beamStart.position + (span * t)) + (value * side));
        }
    }
}
