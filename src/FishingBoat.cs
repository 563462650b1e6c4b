/*
 * Drives the single fishing boat through four states: on shore, travelling out to the active
 * FishingSpot, drifting around it, and returning to shore. Travel goes through BoatWaypoint nodes
 * chosen in MoveTowardsPoint, and the boat moves only once it faces its heading. Characters
 * register with the boat; their order in the list gives each one a boarding spot, a seat and a
 * seat ID. Setup waits in Update until the game world is fully loaded. Each frame ends with tilt
 * and height bobbing, which overwrites the y coordinate, so all movement compares positions on the
 * x-z plane.
 */
using UnityEngine;
using System.Collections.Generic;

public class FishingBoat : MonoBehaviour
{
    public enum BoatState
    {
        eOnShore,
        eReturningToShore,
        eOnWayToSpot,
        eAtFishingSpot
    }


    public enum BoatSeat
    {
        eRightFront,
        eLeftFront,
        eLeftBack,
        eRightBack,
        eBow
    }


    /// <summary>
    /// Local-space offsets indexed by BoatSeat order. GetSeatLocation converts them through the
    /// boat's transform so that seats follow its movement and tilt.
    /// </summary>
    private List<Vector3> m_SeatLocations = new List<Vector3>();
    private Vector3 m_DefaultPosition = new Vector3();
    private Quaternion m_DefaultRotation = Quaternion.identity;


    private BoatState m_State = BoatState.eOnShore;
    private bool m_Init = false;
    private bool m_ShouldTeleport = false;
    /// <summary>
    /// Registration order matters: the index of a character in this list picks its boarding
    /// location, its seat offset and its BoatSeat.
    /// </summary>
    List<AICharacter> m_Characters = new List<AICharacter>();

    List<Vector3> m_BoardingLocations = new List<Vector3>();
    Vector3 m_DriftTarget = new Vector3();

    BoatWaypoint m_Waypoint = null;
    /// <summary>
    /// m_PrevWP and m_EarlierWP remember the last two waypoints followed, so the global search in
    /// MoveTowardsPoint does not return to them right away.
    /// </summary>
    BoatWaypoint m_PrevWP = null;
    BoatWaypoint m_EarlierWP = null;



    private static FishingBoat s_Instance = null;
    public static FishingBoat GetInstance()
    {
        return s_Instance;
    }

    private float m_animRateTimer;

    private float m_DriftIdleTimer;

	// Use this for initialization
	void Start ()
    {
        m_SeatLocations.Add(new Vector3(0.576f,	0.130f,	0.088f));
        m_SeatLocations.Add(new Vector3(-0.62f, 0.130f, - 0.15f));
        m_SeatLocations.Add(new Vector3(-0.303f, 0.130f,	 -1.413f));
        m_SeatLocations.Add(new Vector3(0.55f, 0.130f,	 -1.290f));
        m_SeatLocations.Add(new Vector3(-0.25f, 0.190f,	 1.7f));

        m_DefaultPosition = transform.position;
        m_DefaultRotation = transform.localRotation;

        s_Instance = this;
	}
	
	void Init()
    {
       
        // Boarding locations come from the AIVisitMarker children, projected onto the terrain.
        // That is why Init waits until GameWorld is loaded and can give terrain heights.
        AIVisitMarker[] markers = GetComponentsInChildren<AIVisitMarker>();
        if (markers.Length > 0)
        {
            for ( int i = 0 ; i < markers.Length; i++ )
            {
                Vector3 loc = markers[i].transform.position;
                loc.y = GameWorld.GetInstance().GetTerrainHeight(loc.x, loc.z);
                m_BoardingLocations.Add(loc);
            }
        }
        
        m_Init = true;
    }


	
	// Update is called once per frame
	void Update ()
    {
        if (m_Init == false && GameWorld.GetInstance() != null && GameWorld.GetInstance().IsFullyLoaded())
        {
            Init();
            return;
        }
        else if (m_Init == false)
        {
            return;
        }

        FishingSpot spot = FishingSpot.GetActiveFishingSpot();
        if (spot != null)
        {
            // A teleport request places the boat on the spot and starts drifting at once. The flag
            // is cleared at the end of every frame, so a request made while no spot is active is
            // dropped.
            if (m_ShouldTeleport)
            {

                m_State = BoatState.eAtFishingSpot;
                transform.position = spot.transform.position;
                m_DriftTarget = spot.transform.position;
                m_DriftIdleTimer = 1f;
                
            }
        }





        switch ( m_State )
        {
           
            case BoatState.eOnShore :
                if (spot != null)
                {  
                    // The boat leaves only when at least one character is registered and every
                    // registered character is on board; an empty boat stays on shore.
                    bool shouldDrift = m_Characters.Count > 0;
                    for (int i = 0; i < m_Characters.Count; i++)
                    {
                        if ((m_Characters[i]).IsOnboardBoat() == false)
                        {
                            shouldDrift = false;
                        }
                    }

                    if (shouldDrift == true)
                    {
                        m_State = BoatState.eOnWayToSpot;

                        // The loop does not stop at the first match, so the last shore waypoint in
                        // the list becomes the first waypoint of the trip.
                        for (int i = 0; i < BoatWaypoint.s_AllWaypoints.Count; i++)
                        {
                            if (BoatWaypoint.s_AllWaypoints[i].m_IsShoreWP == true)
                            {
                                m_PrevWP = null;
                                m_Waypoint = BoatWaypoint.s_AllWaypoints[i];

                            }
                        }
                    }

                }
                break;

            case BoatState.eReturningToShore :

                Vector3 shorePosition = m_DefaultPosition;
                // Targets use y = 0 because the bobbing code below resets the height every frame
                // anyway.
                shorePosition.y = 0.0f;
                if (MoveTowardsPoint(shorePosition) == true)
                {
                    m_State = BoatState.eOnShore;
                    transform.position = shorePosition;
                }
                break;

            case BoatState.eOnWayToSpot :
                if (spot == null)
                {
                    m_State = BoatState.eReturningToShore;
                    break;
                }

                Vector3 spotPosition = spot.transform.position;
                spotPosition.y = 0.0f;
                if (MoveTowardsPoint(spotPosition) == true)
                {
                    m_State = BoatState.eAtFishingSpot;

                    m_DriftTarget = spot.transform.position;
                    m_DriftIdleTimer = 1f;
                }
                break;

            case BoatState.eAtFishingSpot :
                if (spot == null)
                {
                    m_State = BoatState.eReturningToShore;
                    m_Waypoint = null;
                    m_PrevWP = null;
                    m_EarlierWP = null;
                }
                else
                {
                    m_Waypoint = null;
                    m_PrevWP = null;
                    m_EarlierWP = null;
                    Vector3 delta = m_DriftTarget - transform.position;
                    delta.y = 0;
                    // The drift speed shrinks with distance. At 2 units away with a 0.02 s frame,
                    // the step is 0.02 × (0.01 + 2 × 0.05) = 0.0022 units. Once the step would
                    // overshoot, the boat snaps onto the target.
                    float speed = Time.deltaTime * (0.01f + (delta.magnitude * 0.05f));
                    // The idle timer counts down only within 0.5 units of the drift target, so the
                    // boat settles before it picks a new one.
                    if (delta.magnitude < 0.5f)
                    {
                        m_DriftIdleTimer -= Time.deltaTime;
                    }
                    if (speed > delta.magnitude)
                    {
                        transform.position = m_DriftTarget;
                    }
                    else
                    {
                        Vector3 pos = transform.position;
                        pos += (delta.normalized * speed);

                        transform.position = pos;
                    }

                    if (m_DriftIdleTimer <= 0f)
                    {
                        // The new drift target lies within ±30% of the spot's grid width on x and
                        // z; for a grid 10 wide that is ±3 units. The boat then idles for 3 to 10
                        // seconds.
                        float tol = spot.GetGridSize().x * 0.3f;
                        m_DriftTarget = spot.transform.position + new Vector3(UnityEngine.Random.Range(-tol, tol), 0, UnityEngine.Random.Range(-tol, tol));
                        m_DriftIdleTimer = UnityEngine.Random.Range(3f, 10f);
                    }


                }
                break;
        }

        m_ShouldTeleport = false;



        // Sinusoidal bobbing
        Vector3 euler = transform.localRotation.eulerAngles;
        // The boat pitches ±7.5 degrees and rolls ±3 degrees at twice the frequency, keeping its
        // current yaw. Its height follows |sin t|, so y ranges from 0.1 to 0.4.
        euler.x = Mathf.Sin(Time.timeSinceLevelLoad) * 7.5f;
        euler.z = Mathf.Sin(Time.timeSinceLevelLoad * 2f) * 3f;
        transform.localRotation = Quaternion.Euler(euler);

        Vector3 bobPosition = transform.position;
        bobPosition.y = 0.1f + (Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad))) * 0.3f;
        transform.position = bobPosition;



	}

    /// <summary>
    /// Slerps a fraction of the way equal to the frame time toward facing the target. It reports
    /// success when the raw yaw angles differ by less than 45 degrees, which MoveTowardsPoint
    /// requires before any forward step.
    /// </summary>
    private bool RotateTowardsTarget(Vector3 target)
    {
        Quaternion prevRot = transform.localRotation;

        Quaternion targetRot = Quaternion.LookRotation(target - transform.position);

        transform.localRotation = Quaternion.Slerp(transform.localRotation, targetRot, Mathf.Clamp(Time.deltaTime, 0f, 1f));

        float delta = transform.localRotation.eulerAngles.y - targetRot.eulerAngles.y;

        return Mathf.Abs(delta) < 45;
    }

    /// <summary>
    /// Turns back toward the rotation recorded in Start at three times the rate of
    /// RotateTowardsTarget, with the same 45-degree test.
    /// </summary>
    private bool RotateTowardsShore()
    {
        transform.localRotation = Quaternion.Slerp(transform.localRotation, m_DefaultRotation, Mathf.Clamp(Time.deltaTime * 3f, 0f, 1f));

        float delta = transform.localRotation.eulerAngles.y - m_DefaultRotation.eulerAngles.y;

        return Mathf.Abs(delta) < 45;
    }


    /// <summary>
    /// Steers toward target through waypoints and moves at most one step per call. It returns true
    /// only when the boat is within 0.1 units of the target on x and z and is also facing its
    /// heading.
    /// </summary>
    private bool MoveTowardsPoint(Vector3 target)
    {
        // The value serves as both the per-frame step and the distance at which a waypoint counts
        // as reached. At 4 units per second, a 0.016 s frame gives 0.064 units.
        float tolerance = Time.deltaTime * 4f;

        Vector3 delta = target - transform.position;
        delta.y = 0;

        BoatWaypoint clearedWP = null;
        if (m_Waypoint != null)
        {
            // Remembers the current waypoint, and the one before it, so the global search below
            // skips both when picking the next one.
            if (m_PrevWP != m_Waypoint)
            {
                m_EarlierWP = m_PrevWP;
            }
            m_PrevWP = m_Waypoint;

            Vector3 wpdelta = m_Waypoint.transform.position - transform.position;
            wpdelta.y = 0;

            if (wpdelta.magnitude <= tolerance)
            {
                clearedWP = m_Waypoint;
                m_Waypoint = null; 
            }
        }

        if (m_Waypoint == null)
        {
            float closestDistance = delta.magnitude;
            // A waypoint just reached hands over to whichever of its connections is nearest the
            // final target. A connection is taken only if it is nearer the target than the boat is
            // now.
            if (clearedWP != null && clearedWP.m_ConnectingWaypoints.Length > 0)
            {
                for (int i = 0; i < clearedWP.m_ConnectingWaypoints.Length; i++)
                {
                    Vector3 targetDelta = clearedWP.m_ConnectingWaypoints[i].transform.position - target;
                    targetDelta.y = 0;
                    float closestToTarget = targetDelta.magnitude;
                    if (closestToTarget < closestDistance)
                    {
                        m_Waypoint = clearedWP.m_ConnectingWaypoints[i];
                        closestDistance = closestToTarget;
                    }
                }
            }

            // The fallback searches all waypoints for the one nearest the boat that is still
            // closer than the target. It skips the one just cleared and the two recently followed,
            // and skips shore waypoints while returning, so the boat heads straight back to its
            // default position.
            if (m_Waypoint == null)
            {
                closestDistance = delta.magnitude;
                for (int i = 0; i < BoatWaypoint.s_AllWaypoints.Count; i++)
                {
                    if (clearedWP == BoatWaypoint.s_AllWaypoints[i])
                    {
                        continue;

                    }

                    if (m_PrevWP == BoatWaypoint.s_AllWaypoints[i] || m_EarlierWP == BoatWaypoint.s_AllWaypoints[i])
                    {
                        continue;
                    }

                    if (BoatWaypoint.s_AllWaypoints[i].m_IsShoreWP == true && m_State == BoatState.eReturningToShore)
                    {
                        continue;
                    }

                    Vector3 wpDelta = BoatWaypoint.s_AllWaypoints[i].transform.position - transform.position;
                    wpDelta.y = 0;
                    float wpdist = wpDelta.magnitude;

                    if (wpdist < closestDistance)
                    {
                        m_Waypoint = BoatWaypoint.s_AllWaypoints[i];
                        closestDistance = wpdist;
                    }
                }
            }

        }

        bool targetedIsValid = false;
        if (m_Waypoint != null)
        {
            if (RotateTowardsTarget(m_Waypoint.transform.position) == true)
            {
                targetedIsValid = true;
            }
        }
        else if (m_State == BoatState.eReturningToShore)
        {
            if (RotateTowardsShore() == true)
            {
                targetedIsValid = true;
            }
        }
        else
        {
            if (RotateTowardsTarget(target) == true)
            {
                targetedIsValid = true;
            }
        }

        if (targetedIsValid == true)
        {
            if (delta.magnitude < 0.1f)
            {
                return true;
            }
            else
            {
                if (m_Waypoint != null)
                {
                    // The step toward a waypoint uses the full 3D direction, so the height from
                    // bobbing tilts it slightly. Bobbing then resets the height at the end of
                    // Update.
                    Vector3 dir = m_Waypoint.transform.position - transform.position;
                    transform.position += dir.normalized * tolerance;
                }
                else
                {
                    transform.position += delta.normalized * tolerance;
                }
            }
        }

        return false;
    }

    public void TeleportToNextSpot()
    {
        m_ShouldTeleport = true;
    }

    public BoatState GetState()
    {
        return m_State;
    }


    public void RegisterCharacter(AICharacter ch)
    {
        // Duplicate registrations are ignored, so a character keeps its first slot. Removing a
        // character shifts every later character down one seat.
        if (m_Characters.Contains(ch) == false)
        {
            m_Characters.Add(ch);
        }
    }

    public void RemoveCharacter(AICharacter ch)
    {
        if (m_Characters.Contains(ch) == true)
        {
            m_Characters.Remove(ch);
        }

    }

    /// <summary>
    /// Falls back to the shore position when the character is not registered or its index has no
    /// matching boarding marker.
    /// </summary>
    public Vector3 GetBeachBoardLocation(AICharacter ch)
    {
        for (int i = 0; i < m_Characters.Count; i++)
        {
            if (m_Characters[i] == ch)
            {
                if (m_BoardingLocations.Count > i)
                    return m_BoardingLocations[i];
            }
        }
        return m_DefaultPosition;
    }

    public Vector3 GetSeatLocation(AICharacter ch)
    {
        for (int i = 0; i < m_Characters.Count; i++)
        {
            if (m_Characters[i] == ch)
            {
                if (m_SeatLocations.Count > i)
                    return transform.localToWorldMatrix.MultiplyPoint(m_SeatLocations[i]);
            }
        }
        return m_DefaultPosition;
    }

    /// <summary>
    /// A character that is not registered is reported as eBow.
    /// </summary>
    public BoatSeat GetSeatID(AICharacter ch)
    {
        for (int i = 0; i < m_Characters.Count; i++)
        {
            if (m_Characters[i] == ch)
            {
                return (BoatSeat)i;
            }
        }
        return BoatSeat.eBow;
    }
}
