/*
 * Sets a renderer's colour each frame: full colour when on, curve-scaled when pulsing, and dimmed
 * by offAlpha otherwise.
 */
using UnityEngine;

public class LED : MonoBehaviour
{
	private Color baseColor;
	public AnimationCurve flashCurve;
	public bool on;
	public bool pulse;
	public float offAlpha = 0.1f;

	private void Start () {
		baseColor = renderer.material.color;
	}

	private void Update () {
		if (on) {
			renderer.material.color = baseColor;
		} else if (pulse) {
			Color newColor = baseColor;
			// The curve is sampled on unscaled real time, so the pulse keeps running while the
			// game's time scale is zero.
			float alpha = flashCurve.Evaluate(Time.realtimeSinceStartup);
			newColor = alpha * newColor;

			renderer.material.color = newColor;
		} else {
			renderer.material.color = baseColor * offAlpha;
		}
	}
}
