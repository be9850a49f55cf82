// Stand-in for the standard assets' SmoothRandom: a smooth noise vector that drifts with the game clock. Each
// axis is Perlin noise along time*speed on its own row, so values lie in about [0,1] around 0.5 (Shake
// subtracts the result from 0.5 for a sway around zero).
using UnityEngine;

public static class SmoothRandom
{
	public static Vector3 GetVector3(float speed) {
		float t = Time.time * speed;
		return new Vector3(
			Mathf.PerlinNoise(t, 3.17f),
			Mathf.PerlinNoise(t, 41.53f),
			Mathf.PerlinNoise(t, 87.91f));
	}
}
