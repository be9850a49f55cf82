/*
 * Holds one public flag, displayHealthBar, which defaults to true.
 */
using UnityEngine;

public class StatsGUIDisplay : MonoBehaviour
{
	public bool displayHealthBar = true;
}
