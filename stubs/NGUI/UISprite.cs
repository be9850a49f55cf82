// Stand-in for NGUI's UISprite (NGUI 2.x): an atlas sprite widget; holds the sprite name and fill amount.
using UnityEngine;

public class UISprite : UIWidget
{
	public string spriteName;

	float mFillAmount = 1f;

	/// <summary>
	/// Visible part of a filled sprite, 0..1.
	/// </summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			float f = Mathf.Clamp01(value);
			if (f != mFillAmount)
			{
				mFillAmount = f;
				MarkAsChanged();
			}
		}
	}
}
