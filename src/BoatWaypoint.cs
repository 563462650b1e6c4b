using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A node of the fishing boat's route graph. Every live waypoint is listed in s_AllWaypoints; the
/// boat starts its trip from the one flagged as the shore waypoint and follows the connections.
/// </summary>
public class BoatWaypoint : MonoBehaviour
{
    public static List<BoatWaypoint> s_AllWaypoints = new List<BoatWaypoint>();

    public bool m_IsShoreWP = false;
    public BoatWaypoint[] m_ConnectingWaypoints = new BoatWaypoint[0];

    void Awake()
    {
        if (!s_AllWaypoints.Contains(this))
        {
            s_AllWaypoints.Add(this);
        }
    }

    void OnDestroy()
    {
        s_AllWaypoints.Remove(this);
    }
}
