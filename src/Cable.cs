/*
 * Draws a catenary-sagged line between start and end, with about verticesPerMeter vertices per
 * metre, and lifts each vertex clear of the ground below.
 */
using UnityEngine;

public class Cable : MonoBehaviour
{
    public LineRenderer lineRenderer;
    public Transform start;
    public Transform end;
    public LayerMask layerMask;
    public float verticesPerMeter = 0.3f;
    public float a = 100f;
    public float minDistanceFromTerrain = 0.4f;

    float Catenary(float _x)
    {
        return a / 2 * (Mathf.Exp(_x / a) + Mathf.Exp(-_x / a));
    }

    void LateUpdate()
    {
        float d = Vector3.Distance(start.position, end.position);
        // Truncated: 10 m at 0.3 gives 3 vertices.
        float verticesCount = (int)(d * verticesPerMeter);
        lineRenderer.SetVertexCount((int)verticesCount);

        float el = 0;
        Vector3 tp;
        for (float i = 0; i < verticesCount; i++)
        {
            el = i / (verticesCount - 1);
            // Subtracting the end value pins both ends to the straight chord. The middle sags by
            // a·cosh(d / 2a) - a, about 0.5 for d 20 and a 100.
            tp = start.position * (1f - el) + end.position * el + (Catenary((el - .5f) * d) - Catenary(d * .5f)) * Vector3.up;
            RaycastHit rch;
            Physics.Raycast(tp, Vector3.down, out rch, 20, layerMask);
            float terH = rch.point.y;
            tp.y = Mathf.Max(tp.y, terH + minDistanceFromTerrain);
            lineRenderer.SetPosition((int)i, tp);
        }
    }
}
