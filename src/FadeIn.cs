/*
 * Draws a full-screen texture over the GUI whose alpha falls from 1 to 0 over fadeDuration seconds
 * of network time, then disables itself. Re-enabling the component restarts the fade.
 */
using UnityEngine;

public class FadeIn : MonoBehaviour
{
	private float a;

	public Texture2D tex;

	public RenderTexture rtex;

	public float fadeDuration = 2f;

	private float fadeStart;

	private void Start()
	{
	}

	private void Update()
	{
		// With fadeDuration 2 and 0.5 seconds elapsed, alpha is 0.75.
		a = 1f - (NetworkManager.time - fadeStart) / fadeDuration;
		if (a <= 0f)
		{
			enabled = false;
		}
	}

	private void OnGUI()
	{
		GUI.color = new Color(1f, 1f, 1f, a);
		// The render texture wins over tex when both are set.
		if ((bool)rtex)
		{
			GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), rtex);
		}
		else
		{
			GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), tex);
		}
	}

	private void OnEnable()
	{
		fadeStart = NetworkManager.time;
	}
}
