using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Small shared helpers: world to GUI projection, angles, component lookups, parsing.
/// GUI space has its origin at the top left of the screen, so screen y is flipped.
/// </summary>
public static class McTools {

	/// <summary>
	/// Time.frameCount of the last frame a GUI control took a touch, so the same touch is not read
	/// again as a world press.
	/// </summary>
	public static int guiTouchConsumed = -1;

	//------------------------------------------------------------------------------------
	// projection

	/// <summary>
	/// The world point in GUI pixels; z is the distance in front of the main camera (negative
	/// behind it).
	/// </summary>
	public static Vector3 WorldToGUIPos(Vector3 pos) {
		Vector3 sp = Camera.main.WorldToScreenPoint(pos);
		return new Vector3(sp.x, Screen.height - sp.y, sp.z);
	}

	public static Rect WorldToGUIRect(Vector3 pos, float width, float height) {
		return WorldToGUIRect(pos, width, height, AnchorPosition.Center);
	}

	/// <summary>
	/// A width x height rect placed against the projected point as the anchor says. It follows the
	/// point off screen.
	/// </summary>
	public static Rect WorldToGUIRect(Vector3 pos, float width, float height, AnchorPosition anchor) {
		Vector3 gp = WorldToGUIPos(pos);
		return new Rect(gp.x - width / 2f, gp.y - AnchorOffset(anchor, height) - height / 2f, width, height);
	}

	/// <summary>
	/// As WorldToGUIRect, but the rect stays whole on screen: a point off screen, or behind the
	/// camera, puts the rect at the screen edge on the line from the screen centre towards the
	/// point, so it shows where the point is.
	/// </summary>
	public static Rect WorldToGUIRectAnchored(Vector3 pos, float width, float height, AnchorPosition anchor) {
		Vector3 gp = WorldToGUIPos(pos);
		float cx = Screen.width / 2f;
		float cy = Screen.height / 2f;

		// the rect centre, relative to the screen centre
		float dx = gp.x - cx;
		float dy = gp.y - cy;
		// behind the camera the projection comes out mirrored through the centre
		if (gp.z < 0) {
			dx = -dx;
			dy = -dy;
		}
		dy -= AnchorOffset(anchor, height);

		float maxX = Mathf.Max(0f, cx - width / 2f);
		float maxY = Mathf.Max(0f, cy - height / 2f);
		float ax = Mathf.Abs(dx);
		float ay = Mathf.Abs(dy);

		if (gp.z < 0 || ax > maxX || ay > maxY) {
			// scale along the line from the centre until the rect touches the nearest edge
			float s = float.MaxValue;
			if (ax > 0.0001f) s = Mathf.Min(s, maxX / ax);
			if (ay > 0.0001f) s = Mathf.Min(s, maxY / ay);
			if (s == float.MaxValue) {
				// straight behind: show it at the bottom
				dx = 0;
				dy = maxY;
			} else {
				dx *= s;
				dy *= s;
			}
		}

		return new Rect(cx + dx - width / 2f, cy + dy - height / 2f, width, height);
	}

	// how far the rect centre sits above the point, in GUI pixels
	static float AnchorOffset(AnchorPosition anchor, float height) {
		switch (anchor) {
			case AnchorPosition.Above: return height / 2f;
			case AnchorPosition.Below: return -height / 2f;
			default: return 0f;
		}
	}

	/// <summary>
	/// True when a touch began this frame inside the GUI rect; the touch is then marked as used by
	/// the GUI for this frame.
	/// </summary>
	public static bool GUITouchBegan(Rect rect) {
		for (int i = 0; i < XInput.touchCount; i++) {
			Touch t = XInput.touches[i];
			if (t.phase != TouchPhase.Began) continue;
			Vector2 guiPos = new Vector2(t.position.x, Screen.height - t.position.y);
			if (rect.Contains(guiPos)) {
				guiTouchConsumed = Time.frameCount;
				return true;
			}
		}
		return false;
	}

	//------------------------------------------------------------------------------------
	// angles and directions

	/// <summary>
	/// The angle in degrees brought into -180..180, e.g. 270 gives -90.
	/// </summary>
	public static float WrapAngle(float angle) {
		angle = Mathf.Repeat(angle, 360f);
		if (angle > 180f) angle -= 360f;
		return angle;
	}

	/// <summary>
	/// The signed turn in degrees from one angle to another the short way round, e.g. from 350 to
	/// 10 is 20.
	/// </summary>
	public static float ShortestTurn(float from, float to) {
		return WrapAngle(to - from);
	}

	/// <summary>
	/// The shortest turn, limited to maxTurn degrees either way.
	/// </summary>
	public static float ShortestTurn(float from, float to, float maxTurn) {
		return Mathf.Clamp(ShortestTurn(from, to), -maxTurn, maxTurn);
	}

	/// <summary>
	/// Turns from towards to by at most maxDegrees; reaches to when it is nearer than that.
	/// </summary>
	public static Quaternion RotateBy(Quaternion from, Quaternion to, float maxDegrees) {
		float angle = Quaternion.Angle(from, to);
		if (angle <= maxDegrees || angle < 0.0001f) return to;
		return Slerp(from, to, maxDegrees / angle);
	}

	static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
		float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		// the short way round
		if (dot < 0f) {
			b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			dot = -dot;
		}
		float wa, wb;
		if (dot > 0.9995f) {
			wa = 1f - t;
			wb = t;
		} else {
			float theta = (float)Math.Acos(dot);
			float sin = (float)Math.Sin(theta);
			wa = (float)Math.Sin((1f - t) * theta) / sin;
			wb = (float)Math.Sin(t * theta) / sin;
		}
		Quaternion q = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
		float len = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
		return new Quaternion(q.x / len, q.y / len, q.z / len, q.w / len);
	}

	/// <summary>
	/// A random point on the unit circle on the ground plane (y = 0).
	/// </summary>
	public static Vector3 OnUnitCircle() {
		float a = UnityEngine.Random.value * Mathf.PI * 2f;
		return new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
	}

	//------------------------------------------------------------------------------------
	// components

	/// <summary>
	/// The first T on t or on the nearest of its parents.
	/// </summary>
	public static T GetComponentInParent<T>(Transform t) where T : Component {
		while (t) {
			T c = t.GetComponent<T>();
			if (c) return c;
			t = t.parent;
		}
		return null;
	}

	/// <summary>
	/// The first T on a direct child of parent; grandchildren are not searched.
	/// </summary>
	public static T GetComponentInImmediateChildren<T>(Transform parent) where T : Component {
		if (!parent) return null;
		for (int i = 0; i < parent.childCount; i++) {
			T c = parent.GetChild(i).GetComponent<T>();
			if (c) return c;
		}
		return null;
	}

	//------------------------------------------------------------------------------------
	// text

	/// <summary>
	/// Reads a vector as Vector3.ToString writes it, "(1.0, 2.0, 3.0)".
	/// </summary>
	public static Vector3 ParseVector(string s) {
		string[] parts = s.Trim().TrimStart('(').TrimEnd(')').Split(',');
		return new Vector3(
			float.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
			float.Parse(parts[1].Trim(), CultureInfo.InvariantCulture),
			float.Parse(parts[2].Trim(), CultureInfo.InvariantCulture));
	}

	static readonly Regex emailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

	/// <summary>
	/// Something@domain.tld, with no spaces and one @.
	/// </summary>
	public static bool ValidEmail(string s) {
		return s != null && emailPattern.IsMatch(s.Trim());
	}
}
