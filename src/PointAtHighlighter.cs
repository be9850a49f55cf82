/*
 * Draws an arrow in OnGUI near a 64-unit box anchored one world unit above the object. The arrow
 * sits between that box and the screen centre, turned along the line joining them.
 */
using UnityEngine;

public class PointAtHighlighter : MonoBehaviour {
	
	float startTime;
	
	public Transform target;
	public Texture2D arrow;
	
	public AnimationCurve warningCurve;
	
	void OnEnable () {
		startTime = Time.time;
	}
	

	

	public void _DrawArrow (Rect r, float iconScale) {
		
		float delta = Time.time - startTime;
		
		Matrix4x4 m = GUI.matrix;
		
		GUI.color = Color.white;
		
		Vector2 delta2 = r.center - new Vector2 (Screen.width / 2f , Screen.height / 2f);
		
		float angle = Mathf.Atan2 (delta2.x, delta2.y);
		Rect ir = r;
		// The arrow is offset toward the screen centre by the box width times one plus half the
		// curve value. A curve value of 1 at the time elapsed since OnEnable gives 1.5 widths.
		ir.center -= delta2.normalized * r.width * (1 + warningCurve.Evaluate(delta) * 0.5f);
		GUIUtility.RotateAroundPivot (-angle * Mathf.Rad2Deg + 180, ir.center);
		GUI.DrawTexture (ir, arrow);
		// Restoring the saved matrix keeps the rotation away from later GUI drawing.
		GUI.matrix = m;
	}

	void OnGUI () {
		
		Rect r = McTools.WorldToGUIRect (transform.position,  200 * XGUI.gscale, 30 * XGUI.gscale );
		
		
		Vector3 pos = transform.position + new Vector3 (0,1,0);
		r = McTools.WorldToGUIRectAnchored (pos, XGUI.gscale * 64 , XGUI.gscale * 64 , AnchorPosition.Above );
		
		_DrawArrow (r, 1);


	}

	

	
}
