/*
 * Spinning highlight that grows in when Show tints it with a player's skin colour and shrinks away
 * after Hide. Its scale follows Lerp(0.01, 1, showTime × 8), so it reaches full size after 0.125
 * s. Hide caps showTime at 0.25 s, after which it counts down, and the renderer turns off once
 * showTime drops below zero.
 */
using UnityEngine;

public class TurretControlHighlight : MonoBehaviour
{
	float scale = 0;
	float rotateSpeed = 100;
	public Renderer targetRenderer;
	float showTime = 0;
	bool showing = false;

	void Awake()
	{
		targetRenderer.enabled = false;
	}

	void Update()
	{
		if (showing)
		{
			showTime += Time.deltaTime;
			transform.Rotate(Vector3.up, rotateSpeed * Time.deltaTime);
			scale = Mathf.Lerp(0.01f, 1, (showTime) * 8);
			transform.localScale = Vector3.one * scale;
		}
		else
		{
			if (targetRenderer.enabled)
			{
				showTime -= Time.deltaTime;

				if (showTime < 0)
				{
					targetRenderer.enabled = false;
				}
				else
				{
					transform.Rotate(Vector3.up, rotateSpeed * Time.deltaTime);
					scale = Mathf.Lerp(0.01f, 1, (showTime) * 8);
					transform.localScale = Vector3.one * scale;
				}
			}
		}
	}

	public void Show(Player p)
	{
		// Calling Show after a hide has finished restarts the grow from zero.
		if (showTime < 0)
			showTime = 0;

		scale = Mathf.Lerp(0.01f, 1, (showTime) * 8);
		transform.localScale = Vector3.one * scale;
		showing = true;
		targetRenderer.enabled = true;
		targetRenderer.material.SetColor("_TintColor", p.skinColour);
	}

	public void Hide()
	{
		if (showTime > 0.25f)
			showTime = 0.25f;

		scale = Mathf.Lerp(0.01f, 1, (showTime) * 8);
		transform.localScale = Vector3.one * scale;
		showing = false;
	}
}
