/*
 * Lists the waypoints, in travel order, for a WaypointNavigator to follow.
 */
using UnityEngine;

public class WaypointTravel : MonoBehaviour
{
    public Waypoint[] waypoints;
}
