/*
 * Serves as the respawn location. On start it becomes the restart transform of every listed
 * player, and Restart moves a player here, pulsing the teleport orb when one exists.
 */
using UnityEngine;

public class RestartPoint : MonoBehaviour {

	public Transform teleportOrb;
	private float expandStart = -10f;

	private float baseScale = 5f;
	private float minScale = 0.01f;
	private float effectSpeed = 2f;

	void Start () {
		for (int i = 0; i < Player.players.Count; i++) {
			if (Player.players[i]) Player.players[i].restartTransform = transform;
		}
	}
	
	/// <summary>
	/// The scale is 0.01 + 4.99 * sin(clamp(2 * elapsed, 0, π)). It peaks at 5 about 0.79 s after
	/// Expand and is back to 0.01 at about 1.57 s. The initial expandStart of -10 keeps the orb
	/// small from the start.
	/// </summary>
	void LateUpdate () {
		if (Application.isPlaying && teleportOrb)
			teleportOrb.localScale = (minScale + (baseScale - minScale) * Mathf.Sin(Mathf.Clamp(effectSpeed * (NetworkManager.time - expandStart), 0f, Mathf.PI))) * Vector3.one;
	}
	
	public void Expand () {
		expandStart = NetworkManager.time;
	}

	public void Restart (Player p) {
		if (teleportOrb) {
			Expand ();
			p.transform.position = transform.position;
		}
		else {
			// Without an orb, the player is placed 20 units above the point.
			p.transform.position = transform.position + Vector3.up * 20f;
		}
	}

}
