/*
 * Character AI state that carries a resource to the Store, or to the CampFire when there is no
 * Store, and then waits until the resource has been taken. A substate moves from eInit, where the
 * destination is chosen, to eTraveling and then to eWaitingForCollection. A "bmove" event for the
 * destination building resets it to eInit so the route is recomputed. Whatever the substate, the
 * character returns to idle as soon as it no longer carries a resource.
 */
using UnityEngine;

public class CharacterStateReturnResourceToStore : CharacterStateAtBuilding
{
	private enum SubState
    {
        eInit,
		eTraveling,
		eWaitingForCollection
    }

    private SubState m_Substate;

	public CharacterStateReturnResourceToStore ( ) : base ( )
    {
	}  

	/// <summary>
	/// Pairs with the registration in OnEnter, so the handler stops receiving "bmove" events once
	/// the character leaves this state.
	/// </summary>
	public override void OnExit ( )
    {
        EventManager.Instance().DeRegisterForEvent( OnBuildingMoved, "bmove" );
    }  

    public override void OnEnter(AICharacter character)
    {
		base.OnEnter(character);
        m_Substate = SubState.eInit;

        EventManager.Instance().RegisterForEvent(OnBuildingMoved, "bmove");
    }

    private void OnBuildingMoved(object payload = null)
    {
        if (payload != null)
        {
            Building building = payload as Building;
            if(building != null)
            {
                // The CampFire is considered only when no Store exists, the same preference
                // Process uses when choosing the destination. A moved Store also drops this
                // person's pending entry, since its position was tied to the old location.
                if (Store.GetInstance() != null)
                {
                    if (building == Store.GetInstance())
                    {
                        m_Substate = SubState.eInit;
                        Store.GetInstance().RemoveFromPendingResources(m_Character.GetPerson());
                    }
                }
                else if (building == CampFire.GetInstance())
                {
                    m_Substate = SubState.eInit;
                }
            }
        }
    }

	public override void Process()
    {
        switch (m_Substate)
        {
            case SubState.eInit :
                {
                    Store store = Store.GetInstance();
                    CampFire campFire = CampFire.GetInstance();
                    // Defaults to the character's own position. If there is neither a Store nor a
                    // CampFire, the character walks to where it stands and goes straight to
                    // waiting.
                    Vector3 returnLocation = m_Character.transform.position;
                    m_Substate = SubState.eTraveling;
                    if (store != null)
                    {
                        returnLocation = store.GetLocationForAIToVisit();
                    }
                    else if (campFire != null)
                    {
                        returnLocation = campFire.GetLocationForAIToVisit();
                    }
                    else
                    {
                        m_Substate = SubState.eWaitingForCollection;
                    }

                    returnLocation.y = GameWorld.GetInstance().GetTerrainHeight(returnLocation.x, returnLocation.z);
                    m_Character.MoveToLocation(returnLocation);
                }
                break;

            case SubState.eTraveling :
                if (m_Character.IsTravelling() == false)
                {
                    m_Substate = SubState.eWaitingForCollection;
                    EventManager.Instance().TriggerEvent("hvstret");
                    if (Store.GetInstance() != null)
                    {
                        // The pending entry gives a drop-off spot; the character moves to a random
                        // point within 1 unit on x and z of it so that several carriers do not
                        // stack.
                        Store.PendingResources pending = Store.GetInstance().AddToPendingResource(m_Character.GetPerson());
                        if (pending != null)
                            m_Character.MoveToLocation(pending.m_Position + new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, UnityEngine.Random.Range(-1f, 1f)));
                    }
                    else
                    {
                        Jet.Debug.LogWarning("No Store - Just try to claim resources anyway ");
                        // With no Store, the resource is collected at once, which normally ends
                        // the state through the check below.
                        Economy.Instance().CollectResourceFromPerson(m_Character.GetPerson());
                    }
                }
                break;

            case SubState.eWaitingForCollection :
                break;
        }
        // The exit is checked on every call, whatever the substate; eWaitingForCollection does
        // nothing else and relies on it.
        if (m_Character.GetPerson().IsCaryingResource() == false)
        {
            m_StateMachine.ChangeState(typeof(CharacterStateIdle), true);
        }
	}

    public override AnimationMappings.AnimationID GetIdleAnimation()
    {
        return AnimationMappings.GetIdleAnimationForResource(m_Character.GetPerson().GetCaryingResourceID());
    }
	
}
