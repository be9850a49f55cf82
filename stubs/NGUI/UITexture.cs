// Stand-in for NGUI's UITexture (NGUI 2.x): a widget that shows a whole texture; holds it.
using UnityEngine;

public class UITexture : UIWidget
{
	Texture mTexture;

	public Texture mainTexture
	{
		get { return mTexture; }
		set
		{
			if (mTexture != value)
			{
				mTexture = value;
				MarkAsChanged();
			}
		}
	}
}
