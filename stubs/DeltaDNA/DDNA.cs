// Stand-in for the DeltaDNA analytics SDK's DDNA: records the events it is given in memory and sends nothing.
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
    public class DDNA
    {
        static DDNA s_Instance;

        List<GameEvent> m_RecordedEvents = new List<GameEvent>();

        static DDNA()
        {
            EngineHost.OnReset += () => s_Instance = null;
        }

        public static DDNA Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new DDNA();
                }
                return s_Instance;
            }
        }

        public string ClientVersion { get; set; }
        public bool HasStarted { get; private set; }

        // Every event recorded since the SDK started, oldest first.
        public List<GameEvent> RecordedEvents { get { return m_RecordedEvents; } }

        public void StartSDK(string envKey, string collectURL, string engageURL)
        {
            HasStarted = true;
        }

        // As the SDK: an event recorded before StartSDK is dropped.
        public void RecordEvent(GameEvent gameEvent)
        {
            if (!HasStarted)
            {
                UnityEngine.Debug.LogWarning("[DDNA] event " + gameEvent.Name + " dropped: SDK not started");
                return;
            }
            m_RecordedEvents.Add(gameEvent);
        }
    }
}
