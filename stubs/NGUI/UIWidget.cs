// Stand-in for NGUI's UIWidget (NGUI 2.x): the base of labels, sprites and textures; holds colour and reports its size.
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
	public Color color = Color.white;

	protected bool mChanged = true;

	/// <summary>
	/// Size of the widget's content in units of its transform's scale (a plain widget is one unit square).
	/// </summary>
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	/// <summary>
	/// Flags the widget to be rebuilt on its next Update.
	/// </summary>
	public virtual void MarkAsChanged () { mChanged = true; }

	public virtual void Update () { mChanged = false; }
}
