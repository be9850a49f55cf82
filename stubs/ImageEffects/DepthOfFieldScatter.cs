// Stand-in for the depth-of-field camera image effect (Unity 4 standard image effects): a component that only
// holds the settings the game sets (focus target, aperture); no image is rendered.
using UnityEngine;

public class DepthOfFieldScatter : MonoBehaviour
{
	public Transform focalTransform;
	public float aperture;
}
