using UnityEngine;

/// <summary>
/// Flat footprint marker under a building (or a debug grid cell). SetState places it over a
/// footprint and tints it; it starts hidden until SetVisible(true).
/// </summary>
public class PlotMarker : MonoBehaviour
{
    private Vector3 m_Offset = Vector3.zero;
    private Color m_Color = Color.white;
    private bool m_Visible = false;

    void Awake()
    {
        ApplyVisible();
    }

    /// <summary>
    /// World offset added to every position given to SetState, e.g. a decoration's raised marker.
    /// </summary>
    public void SetOffset(Vector3 offset)
    {
        m_Offset = offset;
    }

    /// <summary>
    /// Centres the marker on the footprint at position (plus the offset), scales it to the
    /// footprint (x by z) and tints every renderer under it.
    /// </summary>
    public void SetState(Vector3 position, Vector2 size, Color color)
    {
        transform.position = position + m_Offset;
        transform.localScale = new Vector3(size.x, 1f, size.y);
        m_Color = color;

        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; ++i)
        {
            if (renderers[i].material != null)
            {
                renderers[i].material.color = color;
            }
        }
    }

    public void SetVisible(bool visible)
    {
        m_Visible = visible;
        ApplyVisible();
    }

    public Color GetColor()
    {
        return m_Color;
    }

    private void ApplyVisible()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; ++i)
        {
            renderers[i].enabled = m_Visible;
        }
    }
}
