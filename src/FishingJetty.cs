/*
 * Tapping the jetty triggers the jtyclik event and always returns true.
 */
using UnityEngine;

public class FishingJetty : MonoBehaviour
{
    public bool OnTap()
    {
        EventManager.Instance().TriggerEvent("jtyclik", null);
        return true;
    }
}
