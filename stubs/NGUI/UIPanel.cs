// Stand-in for NGUI's UIPanel (NGUI 2.x): the container that draws and clips its widgets; holds its alpha and clip rectangle.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	/// <summary>
	/// Clip rectangle: x, y centre and z, w size, in the panel's local space.
	/// </summary>
	public Vector4 clipRange = Vector4.zero;

	float mAlpha = 1f;

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}
}
