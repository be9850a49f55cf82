/*
 * Places the camera at the fixed world position in offset and aims it at the target every late
 * update.
 */
using UnityEngine;

public class FixedViewCamera : MonoBehaviour
{
    public Transform target;
    public Vector3 offset;

    void LateUpdate()
    {
        transform.position = offset;
        transform.LookAt(target);
    }
}
