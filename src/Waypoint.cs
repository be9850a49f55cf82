/*
 * Holds one stop's event message, pause, movement mode and speed.
 */
using UnityEngine;

public class Waypoint : MonoBehaviour
{
	public enum MoveType { NAVMESH, LERP };
	
	public string waypointEvent;
	public float pauseTime = 0;
	public MoveType moveType;
	public float moveSpeed = 0;
}
