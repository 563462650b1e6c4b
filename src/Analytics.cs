/*
 * Forwards game analytics events to the DeltaDNA SDK through one shared instance. InitDeltaDNA
 * must run first. Until then, RecordEvent drops events without error, and it also drops them
 * whenever the player profile has analytics turned off.
 */
using UnityEngine;
using DeltaDNA;

public class Analytics : Jet.Singleton<Analytics> {

    /// <summary>
    /// Set only by InitDeltaDNA and never cleared. It gates every transmit in RecordDeltaDNAEvent.
    /// </summary>
    private bool m_DeltaDNAInit = false;

    public string DELTADNA_ENVIRONMENT_KEY = "YOUR_DELTADNA_ENVIRONMENT_KEY";
    public string DELTADNA_COLLECT_URL = "http://collectYOUR_ACCOUNT_ID.deltadna.net/collect/api";
    public string DELTADNA_ENGAGE_URL = "http://engageYOUR_ACCOUNT_ID.deltadna.net";

    private Analytics() {}

    public void InitDeltaDNA()
    {
        DDNA.Instance.ClientVersion = BuildVersionMarker.BUILD_VERSION;
        DDNA.Instance.StartSDK(DELTADNA_ENVIRONMENT_KEY, DELTADNA_COLLECT_URL, DELTADNA_ENGAGE_URL);

        m_DeltaDNAInit = true;
    }

    public void RecordEvent(AnalyticsEvent ev)
    {
        // The profile setting is checked on each call, so changing it affects the next event
        // without re-initialising.
        if (PlayerProfile.Instance().GetAnalyticsEnabled())
        {
            RecordDeltaDNAEvent(ev);
        }
    }
    private void RecordDeltaDNAEvent(AnalyticsEvent ev)
    {
        if (m_DeltaDNAInit)
        {
            ev.TransmitDDNA();
        }
    }
}
