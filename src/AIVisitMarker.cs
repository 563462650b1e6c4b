/*
 * Disables the object's renderer, if it has one, when the component starts.
 */
using UnityEngine;

public class AIVisitMarker : MonoBehaviour
{
    public void Start()
    {
        Renderer markerRend = GetComponent<Renderer>();
        if (markerRend != null)
        {
            markerRend.enabled = false;
        }
    }
}
