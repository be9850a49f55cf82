// Stand-in for NGUI's UIButton (NGUI 2.x): a button that can be switched off; isEnabled is held and also switches its collider.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	bool mEnabled = true;

	public bool isEnabled
	{
		get { return mEnabled; }
		set
		{
			mEnabled = value;
			if (collider != null) collider.enabled = value;
		}
	}
}
