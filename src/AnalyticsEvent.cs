/*
 * Holds one analytics event: an ID and a lazily created parameter dictionary. Player XP and level
 * are added at construction once the economy and game world are loaded. TransmitDDNA copies every
 * parameter into a DeltaDNA GameEvent and records it.
 */
using Jet;
using System.Collections.Generic;
using UnityEngine;
using DeltaDNA;


public class AnalyticsEvent
{
    public AnalyticsEvent(string eventID)
    {
        m_EventID = eventID;
        
        if(Jet.Singleton<Economy>.IsInstanced() && GameWorld.GetInstance() != null && GameWorld.GetInstance().IsFullyLoaded())
        {
            SetParameter("userXP", Jet.Singleton<Economy>.Instance().Xp);
            SetParameter("userLevel", Jet.Singleton<Economy>.Instance().XpLevelTruncated);
        }

    }

    public void SetParameter(string key, object value)
    {
        // The dictionary is created on the first call, so GetParams returns null for an event that
        // never had a parameter set or had them erased. A repeated key overwrites the earlier
        // value.
        if(m_Params == null)
        {
            m_Params = new Dictionary<string, object>();
        }
        
        m_Params[key] = value;
    }

    public void EraseParams()
    {
        m_Params = null;
    }

    public Dictionary<string, object> GetParams()
    {
        return m_Params;
    }

    public string GetEventID()
    {
        return m_EventID;
    }

    Dictionary<string, object> m_Params = null;
    string m_EventID = string.Empty;

    public void TransmitDDNA()
    {
        GameEvent gameEvent = new GameEvent(GetEventID());
        Dictionary<string, object> eventParams = GetParams();

        if (eventParams != null)
        {
            foreach (var pair in eventParams )
            {
                gameEvent.AddParam(pair.Key, pair.Value);
            }
        }


        DDNA.Instance.RecordEvent(gameEvent);
    }

}
