/*
 * Empty marker component. LaunchLevel finds it among its siblings, and LevelSelector uses its
 * transform as the spot where a returning player is placed.
 */
using UnityEngine;

public class LevelExit : MonoBehaviour
{
	
}
