// Stand-in for the screen-space ambient occlusion camera image effect (Unity 4 standard image effects): a
// component the game only turns on and off; no image is rendered.
using UnityEngine;

public class SSAOEffect : MonoBehaviour
{
}
