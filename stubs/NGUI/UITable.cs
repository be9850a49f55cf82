// Stand-in for NGUI's UITable (NGUI 2.x): lays its active children out in a table whose column widths and row heights fit the children's widgets.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	/// <summary>
	/// Cells in a row before the next row starts; 0 keeps every child in one row.
	/// </summary>
	public int columns = 0;

	/// <summary>
	/// Space left on each side of a cell's content.
	/// </summary>
	public Vector2 padding = Vector2.zero;

	/// <summary>
	/// Orders the children by name (ordinal) instead of by their order under the table.
	/// </summary>
	public bool sorted = false;

	void Start ()
	{
		Reposition();
	}

	// Size of a child's content: the largest widget in its subtree (relativeSize times the widget's scale).
	static Vector2 ContentSize (Transform child)
	{
		Vector2 size = Vector2.zero;
		foreach (UIWidget w in child.GetComponentsInChildren<UIWidget>())
		{
			Vector2 rs = w.relativeSize;
			Vector3 s = w.transform.localScale;
			size.x = Mathf.Max(size.x, rs.x * s.x);
			size.y = Mathf.Max(size.y, rs.y * s.y);
		}
		return size;
	}

	/// <summary>
	/// Places each active child at the top-left of its cell; a column is as wide as its widest
	/// child and a row as tall as its tallest, plus padding on each side.
	/// </summary>
	public void Reposition ()
	{
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf) children.Add(t);
		}
		if (sorted) children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

		int perRow = (columns > 0) ? columns : Mathf.Max(1, children.Count);
		int rows = (children.Count + perRow - 1) / perRow;
		float[] widths = new float[perRow];
		float[] heights = new float[Mathf.Max(1, rows)];
		Vector2[] sizes = new Vector2[children.Count];

		for (int i = 0; i < children.Count; ++i)
		{
			sizes[i] = ContentSize(children[i]);
			widths[i % perRow] = Mathf.Max(widths[i % perRow], sizes[i].x);
			heights[i / perRow] = Mathf.Max(heights[i / perRow], sizes[i].y);
		}

		for (int i = 0; i < children.Count; ++i)
		{
			int col = i % perRow;
			int row = i / perRow;
			float x = padding.x;
			for (int c = 0; c < col; ++c) x += widths[c] + padding.x * 2f;
			float y = padding.y;
			for (int r = 0; r < row; ++r) y += heights[r] + padding.y * 2f;
			Transform t = children[i];
			t.localPosition = new Vector3(x, -y, t.localPosition.z);
		}
	}
}
