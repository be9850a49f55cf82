/*
 * Animates a label or icon flying along a bowed path from a source point to a GUI target, then
 * reports completion and destroys itself. Float sets the start point as either a world position,
 * projected again every frame, or a fixed GUI position. Update computes the current point and
 * OnGUI draws there. Research floats report to the campaign map and all others to the level.
 */
using UnityEngine;

public class FloatingText : MonoBehaviour
{
	public bool resourceFloat;

	public bool scoreFloat;

	public bool goldFloat;

	public bool researchFloat;

	public int val;

	public float moveSpeed = 1f;

	public string text = string.Empty;

	private Vector2 targetPosition;

	private Vector2 currentPosition;

	private Vector3 sourcePosition;

	private Vector2 sourcePosition2;

	public Texture2D icon;

	private float startTime;

	private bool guiSpace;

	private Rect position;

	private void Update()
	{
		Vector2 start;
		if (guiSpace)
		{
			start = sourcePosition2;
		}
		else
		{
			Vector3 guiPosition = McTools.WorldToGUIPos(sourcePosition);
			start = new Vector2(guiPosition.x, guiPosition.y);
		}
		Vector2 normalized = (targetPosition - start).normalized;
		// bow is sin(pi*t): 0 at the start and end and 1 halfway, where the label is displaced
		// 100*gscale pixels from the straight-line point.
		float bow = Mathf.Sin((Time.realtimeSinceStartup - startTime) * moveSpeed * Mathf.PI);
		// Progress t is elapsed real time times moveSpeed, so with moveSpeed 1 the flight takes
		// one second. Real time keeps it moving even when game time is scaled or paused.
		currentPosition = Vector2.Lerp(start, targetPosition, (Time.realtimeSinceStartup - startTime) * moveSpeed) + 100f * XGUI.gscale * new Vector2(bow * normalized.x, (0f - bow) * normalized.y);
		// The float also ends early as soon as the shop is open.
		if ((Time.realtimeSinceStartup - startTime) * moveSpeed > 1f || GameGUIManager.instance.shopping)
		{
			if (researchFloat)
			{
				CampaignMap.instance.FloatFinished();
			}
			else
			{
				Level.instance.FloatFinished(this);
			}
			Object.Destroy(base.gameObject);
		}
	}

	private void Awake()
	{
		useGUILayout = false;
	}

	public void Float(Vector3 pos, Vector2 target)
	{
		guiSpace = false;
		targetPosition = target;
		sourcePosition = pos;
		startTime = Time.realtimeSinceStartup;
	}

	public void Float(Vector2 pos, Vector2 target)
	{
		guiSpace = true;
		targetPosition = target;
		sourcePosition2 = pos;
		startTime = Time.realtimeSinceStartup;
	}

	private void OnGUI()
	{
		// Research floats stay visible even while object GUI is hidden.
		if (GameGUIManager.instance.HideObjectGUI() && !researchFloat)
		{
			return;
		}
		GUI.skin = ObjectManager.instance.skin;
		if (base.transform)
		{
			// Gold floats are yellow, score floats green and all others white. Gold wins if both
			// flags are set.
			GUI.color = ((!goldFloat) ? ((!scoreFloat) ? Color.white : Color.green) : Color.yellow);
			float width = 40f * XGUI.gscale;
			float height = 20f * XGUI.gscale;
			if (icon != null)
			{
				// An icon keeps its aspect ratio at 40 scaled pixels wide, so a 64x32 icon gets a
				// height of 20*gscale.
				height = width * icon.height / icon.width;
				GUI.Label(new Rect(currentPosition.x - width / 2f, currentPosition.y - height / 2f, width, height), icon);
			}
			else
			{
				GUI.Label(new Rect(currentPosition.x - width / 2f, currentPosition.y - height / 2f, width, height), text);
			}
		}
	}
}
