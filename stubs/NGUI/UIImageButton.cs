// Stand-in for NGUI's UIImageButton (NGUI 2.x): a button drawn by a sprite; holds its target sprite and the pressed sprite's name.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string pressedSprite;
}
