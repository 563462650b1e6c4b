using UnityEngine;

/// <summary>
/// A villager, animal or bird in the world. AIManager spawns it and drives it each frame:
/// UpdateCharacter (behaviour and walking) from AIManager.Update, LateUpdateCharacter (boat seat,
/// facing, animation) from AIManager.LateUpdate. A villager runs a CharacterStateMachine for its
/// PeopleManager.Person; an animal wanders around its building; a bird flies off and expires.
/// </summary>
public class AICharacter : MonoBehaviour
{
    public enum Kind
    {
        eVillager,
        eAnimal,
        eBird
    }

    /// <summary>
    /// Walking (or flying) speed in world units per second.
    /// </summary>
    public float m_WalkSpeed = 3.0f;

    private Kind m_Kind = Kind.eVillager;
    private PeopleManager.Person m_Person;
    private CharacterStateMachine m_StateMachine;

    private Vector3 m_Target;
    private bool m_IsTravelling = false;
    private Vector3 m_Heading = Vector3.zero;

    private FishingBoat m_Boat;
    private bool m_OnboardBoat = false;

    private Building m_HomeBuilding;
    private float m_Timer = 0f;
    private Vector3 m_FlyDirection = Vector3.up;

    private SkinnedCharacterAnimation m_Animation;

    private static bool s_GlobalCelebration = false;

    private const float BIRD_LIFETIME_SECONDS = 4f;

    /// <summary>
    /// While set, every villager standing on land plays the celebrate animation.
    /// </summary>
    public static void SetGlobalCelebration(bool celebrate)
    {
        s_GlobalCelebration = celebrate;
    }

    public void InitVillager(PeopleManager.Person person, System.Type startState)
    {
        m_Kind = Kind.eVillager;
        m_Person = person;
        person.m_AICharacter = this;
        m_Target = transform.position;
        m_StateMachine = new CharacterStateMachine(this);
        m_StateMachine.ChangeState(startState, true);
    }

    public void InitAnimal(Building home)
    {
        m_Kind = Kind.eAnimal;
        m_HomeBuilding = home;
        m_Target = transform.position;
        m_Timer = Random.Range(0f, 3f);
    }

    public void InitBird()
    {
        m_Kind = Kind.eBird;
        m_Timer = BIRD_LIFETIME_SECONDS;
        m_FlyDirection = new Vector3(Random.Range(-1f, 1f), 1f, Random.Range(-1f, 1f)).normalized;
    }

    public PeopleManager.Person GetPerson()
    {
        return m_Person;
    }

    public bool IsOnboardBoat()
    {
        return m_OnboardBoat;
    }

    /// <summary>
    /// True from MoveToLocation until the target is reached. A walk asked for while on board
    /// waits until the character is back on the beach.
    /// </summary>
    public bool IsTravelling()
    {
        return m_IsTravelling;
    }

    public void MoveToLocation(Vector3 location)
    {
        m_Target = location;
        m_IsTravelling = true;
    }

    public void TeleportToLocation(Vector3 location)
    {
        transform.position = location;
        m_Target = location;
        m_IsTravelling = false;
    }

    /// <summary>
    /// A bird is done once its flight time has run out; AIManager then despawns it.
    /// </summary>
    public bool IsExpired()
    {
        return m_Kind == Kind.eBird && m_Timer <= 0f;
    }

    /// <summary>
    /// Signs the villager up for the boat's next trip; the boat waits for every signed-up
    /// character to board.
    /// </summary>
    public void JoinBoat(FishingBoat boat)
    {
        m_Boat = boat;
        boat.RegisterCharacter(this);
    }

    public void BoardBoat()
    {
        if (m_Boat != null)
        {
            m_OnboardBoat = true;
            m_IsTravelling = false;
        }
    }

    public void UpdateCharacter()
    {
        switch (m_Kind)
        {
            case Kind.eVillager:
                UpdateBoat();
                m_StateMachine.Process();
                break;

            case Kind.eAnimal:
                if (!m_IsTravelling && m_HomeBuilding != null)
                {
                    // Animals pause a few seconds, then amble to another spot by their building.
                    m_Timer -= Time.deltaTime;
                    if (m_Timer <= 0f)
                    {
                        MoveToLocation(m_HomeBuilding.GetAnimalAIPos());
                        m_Timer = Random.Range(2f, 6f);
                    }
                }
                break;

            case Kind.eBird:
                m_Timer -= Time.deltaTime;
                transform.position = transform.position + m_FlyDirection * (m_WalkSpeed * Time.deltaTime);
                m_Heading = m_FlyDirection;
                return;
        }

        UpdateMovement();
    }

    public void LateUpdateCharacter()
    {
        if (m_OnboardBoat && m_Boat != null)
        {
            transform.position = m_Boat.GetSeatLocation(this);
            transform.rotation = m_Boat.transform.rotation;
        }
        else
        {
            m_Heading.y = 0f;
            if (m_Heading.sqrMagnitude > 0.0001f)
            {
                transform.rotation = Quaternion.LookRotation(m_Heading);
            }
        }

        PlayAnimation(ChooseAnimation());
    }

    /// <summary>
    /// Called by AIManager before the object is destroyed: leaves the current state and the boat
    /// and unlinks the person so a new character can be spawned for them.
    /// </summary>
    public void OnDespawn()
    {
        if (m_StateMachine != null)
        {
            m_StateMachine.Exit();
        }
        LeaveBoat();
        if (m_Person != null && m_Person.m_AICharacter == this)
        {
            m_Person.m_AICharacter = null;
        }
    }

    private void UpdateMovement()
    {
        if (!m_IsTravelling || m_OnboardBoat)
        {
            return;
        }

        Vector3 delta = m_Target - transform.position;
        float step = m_WalkSpeed * Time.deltaTime;
        if (delta.magnitude <= step)
        {
            transform.position = m_Target;
            m_IsTravelling = false;
        }
        else
        {
            transform.position = transform.position + delta.normalized * step;
            m_Heading = delta;
        }
    }

    /// <summary>
    /// Lets go of the boat once the villager no longer fishes: not yet aboard, at once; aboard, when
    /// the boat is back on shore, stepping off onto the beach.
    /// </summary>
    private void UpdateBoat()
    {
        if (m_Boat == null)
        {
            m_OnboardBoat = false;
            return;
        }

        FishingSpot spot = m_Person.GetAllocatedBuilding() as FishingSpot;
        if (spot != null)
        {
            return;
        }

        if (!m_OnboardBoat || m_Boat.GetState() == FishingBoat.BoatState.eOnShore)
        {
            LeaveBoat();
        }
    }

    private void LeaveBoat()
    {
        if (m_Boat == null)
        {
            m_OnboardBoat = false;
            return;
        }

        if (m_OnboardBoat)
        {
            transform.position = m_Boat.GetBeachBoardLocation(this);
        }
        m_Boat.RemoveCharacter(this);
        m_Boat = null;
        m_OnboardBoat = false;
    }

    private AnimationMappings.AnimationID ChooseAnimation()
    {
        if (m_Kind == Kind.eBird)
        {
            return AnimationMappings.AnimationID.Walk;
        }

        if (m_OnboardBoat)
        {
            FishingBoat.BoatState boatState = m_Boat.GetState();
            if (boatState == FishingBoat.BoatState.eOnWayToSpot || boatState == FishingBoat.BoatState.eReturningToShore)
            {
                FishingBoat.BoatSeat seat = m_Boat.GetSeatID(this);
                if (seat == FishingBoat.BoatSeat.eLeftFront || seat == FishingBoat.BoatSeat.eLeftBack)
                {
                    return AnimationMappings.AnimationID.RowingBoat_Left;
                }
                if (seat == FishingBoat.BoatSeat.eRightFront || seat == FishingBoat.BoatSeat.eRightBack)
                {
                    return AnimationMappings.AnimationID.RowingBoat_Right;
                }
                return AnimationMappings.AnimationID.Idle;
            }
            return AnimationMappings.AnimationID.Fishing_Idle;
        }

        string carrying = m_Person != null ? m_Person.GetCaryingResourceID() : null;
        if (m_IsTravelling)
        {
            return AnimationMappings.GetWalkAnimationForResource(carrying);
        }

        if (m_Kind == Kind.eVillager && s_GlobalCelebration)
        {
            return AnimationMappings.AnimationID.Celebrate;
        }

        if (m_StateMachine != null && m_StateMachine.GetCurrentState() != null)
        {
            return m_StateMachine.GetCurrentState().GetIdleAnimation();
        }
        return AnimationMappings.AnimationID.Idle;
    }

    /// <summary>
    /// Asked every frame: the player keeps a clip that is still running and restarts a finished
    /// one, so idle and walk cycles loop.
    /// </summary>
    private void PlayAnimation(AnimationMappings.AnimationID id)
    {
        if (m_Animation == null)
        {
            m_Animation = GetComponentInChildren<SkinnedCharacterAnimation>();
        }
        if (m_Animation != null)
        {
            m_Animation.PlayAnimation(AnimationMappings.GetAnimationName(id), true);
        }
    }
}
