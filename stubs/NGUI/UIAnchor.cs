// Stand-in for NGUI's UIAnchor (NGUI 2.x): keeps an object at a screen edge; here only its enabled switch is used.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
}
