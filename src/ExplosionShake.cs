/*
 * Shakes the attached transform after explosions by adding small Perlin-noise rotations each
 * frame. Shake raises an amplitude that scales those rotations, and LateUpdate decays it toward
 * zero.
 */
using UnityEngine;

public class ExplosionShake : MonoBehaviour
{
	[Comment("The frequency of the shaking.")]
	public float speed;

	private float amplitude;

	private float timer;

	[Comment("The amount of amplitude that will decay per second.")]
	public float decaySpeed = 4f;

	[Comment("The max deflection of the camera in degrees")]
	public float maxAmp = 0.5f;

	public float globalAmplitudeModifier = 20f;

	/// <summary>
	/// A weaker shake that arrives during a stronger one is ignored. A stronger one replaces the
	/// amplitude and restarts the noise timer.
	/// </summary>
	public void Shake(float f, Vector3 origin)
	{
		if (f > amplitude)
		{
			amplitude = f;
			timer = 0f;
		}
	}

	private void LateUpdate()
	{
		if (GameGUIManager.instance.disableScreenshake)
		{
			return;
		}
		
		if (amplitude > 0.001f)
		{
			timer += Time.deltaTime;

			// Perlin output in 0..1 is centred to -0.5..0.5. For example, noise 0.2 with amplitude
			// 1 and modifier 20 gives 0.3*20/360 ≈ 0.0167 degrees before clamping to maxAmp. The
			// two fixed second coordinates give separate noise for each axis.
			float angle = (0.5f - Mathf.PerlinNoise(timer * speed, 15.73f)) * amplitude * globalAmplitudeModifier / 360f;
			angle = Mathf.Clamp(angle, -maxAmp, maxAmp);

			transform.Rotate(transform.up, angle);

			angle = (0.5f - Mathf.PerlinNoise(timer * speed, 63.36f)) * amplitude * globalAmplitudeModifier / 360f;
			angle = Mathf.Clamp(angle, -maxAmp, maxAmp);

			transform.Rotate(transform.right, angle);

			// Each frame keeps (1 - deltaTime*decaySpeed) of the amplitude, so with decaySpeed 4
			// at 60 fps about 93% remains per frame. Shaking stops once the amplitude drops to
			// 0.001.
			amplitude = Mathf.Lerp(amplitude, 0f, Time.deltaTime * decaySpeed);

		}
	}
}
