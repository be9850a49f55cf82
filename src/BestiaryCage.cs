/*
 * Per-cage data that Bestiary reads to frame, name and toggle each creature.
 */
using UnityEngine;

public class BestiaryCage : MonoBehaviour {

	public string creatureName;
	public Item monster;
	public GameObject activated;
	public GameObject deActivated;
	public bool discovered;
	public int distance = 10;
}
