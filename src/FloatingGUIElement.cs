/*
 * Draws an icon in screen space above a world target on each GUI pass, scaled by the global GUI
 * scale and optionally bobbing for attention. In the editor, gizmos show the target and its world
 * offset.
 */
using UnityEngine;

public class FloatingGUIElement : MonoBehaviour
{
	public Texture2D icon;

	public Transform target;

	public Vector3 worldOffset;

	public Vector2 pixelOffset;

	public float iconScale = 1f;

	private float width;

	private float height;

	public bool bounce;

	public void Start()
	{
		// Without a target, the icon follows this object. The icon size is read only here, so icon
		// must be set before Start runs.
		if (!target)
		{
			target = transform;
		}
		width = icon.width;
		height = icon.height;
	}

	public void OnGUI()
	{
		DrawFloatingGUIIcon();
	}

	public void DrawFloatingGUIIcon()
	{
		if (target.gameObject.activeInHierarchy && !GameGUIManager.instance.hideIncidentalGUI)
		{
			GUI.color = Color.white;

			// The rectangle is anchored above the projected point of target plus worldOffset,
			// sized by the icon's pixel size times iconScale and gscale.
			Rect position = McTools.WorldToGUIRectAnchored(target.position + worldOffset, width * iconScale * XGUI.gscale, height * iconScale * XGUI.gscale, AnchorPosition.Above);
			// pixelOffset is given in unscaled pixels and multiplied by gscale, so an offset of 10
			// at gscale 2 moves the icon 20 pixels.
			position.x += pixelOffset.x * XGUI.gscale;
			position.y += pixelOffset.y * XGUI.gscale;

			if (bounce)
			{
				// Bounce raises the icon by a fraction of its own height, taken from the attention
				// curve at the current network time.
				position.y -= GameGUIManager.instance.bounceForAttention.Evaluate(NetworkManager.time) * position.height;
			}

			GUI.DrawTexture(position, icon);
		}
	}

	private void OnDrawGizmos()
	{
		Transform transform = target ? target : this.transform;
		Gizmos.color = Color.yellow;
		Gizmos.DrawCube(transform.position, 0.5f * Vector2.one);
		Gizmos.DrawLine(transform.position, transform.position + worldOffset);
	}
}
