/*
 * Collects qb_Point objects in the order they are added and keeps the latest as the current point,
 * which is null until AddPoint is first called.
 */
using UnityEngine;
using System.Collections.Generic;

public class qb_Stroke 
{
	private List<qb_Point> points;
	private qb_Point curPoint;
	
	public qb_Stroke ()
	{
		points = new List<qb_Point>();
	}
	
	//add a point to our list of points
	public qb_Point AddPoint(Vector3 position, Vector3 upVector, Vector3 dirVector)
	{
		qb_Point tempPoint = new qb_Point (position, upVector, dirVector);
		points.Add (tempPoint);
		curPoint = tempPoint;
		return curPoint;
	}
	
	public List<qb_Point> GetPoints ()
	{
		// Returns the live list rather than a copy, so changes made by callers alter the stroke.
		return points;
	}
	
	public qb_Point GetCurPoint ()
	{
		return curPoint;
	}
}
