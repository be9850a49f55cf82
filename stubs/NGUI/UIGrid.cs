// Stand-in for NGUI's UIGrid (NGUI 2.x): lays its active children out in cells, row by row, optionally sorted by name.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>
	/// Cells in a row before the next row starts; 0 keeps every child in one row.
	/// </summary>
	public int maxPerLine = 0;

	/// <summary>
	/// Orders the children by name (ordinal) instead of by their order under the grid.
	/// </summary>
	public bool sorted = false;

	/// <summary>
	/// The children laid out by the last Reposition, in layout order.
	/// </summary>
	public List<Transform> sortedList = new List<Transform>();

	void Start ()
	{
		Reposition();
	}

	/// <summary>
	/// Places each active child at its cell: x = column * cellWidth, y = -row * cellHeight; z is kept.
	/// </summary>
	public void Reposition ()
	{
		sortedList.Clear();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf) sortedList.Add(t);
		}
		if (sorted) sortedList.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

		int x = 0;
		int y = 0;
		foreach (Transform t in sortedList)
		{
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}
