using UnityEngine;
using Jet.Menus;
using Jet.SVG;

/// <summary>
/// Always-on tutorial overlay: a spotlight that dims everything but a spot around a view element,
/// a view position or a world position, and letterbox bars that slide in from the top and bottom.
/// Spot and bars move over frames; callers poll IsInPosition and SetLetterBox's result.
/// </summary>
public class MenuLayer2DSpotlight : MenuLayer
{
    /// <summary>
    /// Where the overlay sits in the draw order: under the message layer only, or under the menus
    /// too.
    /// </summary>
    public enum LayerOrder
    {
        eBehindMessages,
        eBehindMenus
    }

    private const float LETTERBOX_SECONDS = 0.5f;
    private const float LETTERBOX_HEIGHT = 200.0f;
    private const float SPOT_FADE_SECONDS = 0.25f;
    private const float SPOT_MOVE_SPEED = 4000.0f;
    private const float SPOT_MIN_SIZE = 100.0f;
    private const float SPOT_IN_POSITION_TOLERANCE = 1.0f;

    private static MenuLayer2DSpotlight s_Instance;

    private SVGEntity m_Spot;
    private SVGEntity m_LetterboxTop;
    private SVGEntity m_LetterboxBottom;

    private LayerOrder m_LayerOrder = LayerOrder.eBehindMessages;

    private bool m_SpotShown = false;
    private float m_SpotOpacity = 0.0f;
    private Vector2 m_SpotPosition = Vector2.zero;
    private Vector2 m_DesiredPosition = Vector2.zero;
    private Vector2 m_SpotSize = Vector2.zero;
    private Vector2 m_DesiredSize = Vector2.zero;

    private bool m_Tracking3D = false;
    private Vector3 m_WorldPosition;
    private float m_WorldSize;

    private bool m_LetterboxShown = false;
    private float m_LetterboxRatio = 0.0f;

    public MenuLayer2DSpotlight()
    {
        s_Instance = this;
    }

    public static MenuLayer2DSpotlight GetInstance()
    {
        return s_Instance;
    }

    public override bool Instance()
    {
        bool status = base.Instance();
        m_Spot = GetSVGResource().Find("Spotlight");
        m_LetterboxTop = GetSVGResource().Find("LetterboxTop");
        m_LetterboxBottom = GetSVGResource().Find("LetterboxBottom");
        return status;
    }

    public override void Process()
    {
        base.Process();

        float dt = Time.deltaTime;

        m_LetterboxRatio = Mathf.MoveTowards(m_LetterboxRatio, m_LetterboxShown ? 1.0f : 0.0f, dt / LETTERBOX_SECONDS);

        if (m_Tracking3D)
        {
            // The camera may move, so a world spot is projected again every frame.
            UpdateDesiredFromWorld();
        }
        m_SpotPosition = Vector2.MoveTowards(m_SpotPosition, m_DesiredPosition, SPOT_MOVE_SPEED * dt);
        m_SpotSize = Vector2.MoveTowards(m_SpotSize, m_DesiredSize, SPOT_MOVE_SPEED * dt);
        m_SpotOpacity = Mathf.MoveTowards(m_SpotOpacity, m_SpotShown ? 1.0f : 0.0f, dt / SPOT_FADE_SECONDS);

        RefreshView();
    }

    public void SetLayerBehindMessages()
    {
        m_LayerOrder = LayerOrder.eBehindMessages;
    }

    public void SetLayerBehindMenus()
    {
        m_LayerOrder = LayerOrder.eBehindMenus;
    }

    /// <summary>
    /// Spots a view element, sized to its rect.
    /// </summary>
    public void ShowSpot2D(SVGEntity entity, bool immediate = false)
    {
        Vector2 min;
        Vector2 max;
        entity.GetBounds(out min, out max);
        ShowSpot2D((min + max) * 0.5f, max.x - min.x, max.y - min.y, immediate);
    }

    /// <summary>
    /// A round spot of the given diameter at a view position.
    /// </summary>
    public void ShowSpot2D(Vector2 position, float size, bool immediate = false)
    {
        ShowSpot2D(position, size, size, immediate);
    }

    public void ShowSpot2D(Vector2 position, float width, float height, bool immediate = false)
    {
        m_Tracking3D = false;
        ShowSpot(position, new Vector2(Mathf.Max(width, SPOT_MIN_SIZE), Mathf.Max(height, SPOT_MIN_SIZE)), immediate);
    }

    /// <summary>
    /// Spots a world position through the game camera; size is the spot's diameter in world units.
    /// </summary>
    public void ShowSpot3D(Vector3 worldPosition, float size, bool immediate = false)
    {
        m_Tracking3D = true;
        m_WorldPosition = worldPosition;
        m_WorldSize = size;
        UpdateDesiredFromWorld();
        ShowSpot(m_DesiredPosition, m_DesiredSize, immediate);
    }

    public void HideSpot(bool immediate)
    {
        m_SpotShown = false;
        m_Tracking3D = false;
        if (immediate)
        {
            m_SpotOpacity = 0.0f;
            RefreshView();
        }
    }

    /// <summary>
    /// Moves the spot to a new view position, keeping its size; it glides there over frames.
    /// </summary>
    public void SetDesiredPosition(Vector2 position)
    {
        m_Tracking3D = false;
        m_DesiredPosition = position;
    }

    /// <summary>
    /// True once the spot has reached its asked position and size and finished fading in or out.
    /// </summary>
    public bool IsInPosition()
    {
        return (m_SpotPosition - m_DesiredPosition).magnitude <= SPOT_IN_POSITION_TOLERANCE &&
            (m_SpotSize - m_DesiredSize).magnitude <= SPOT_IN_POSITION_TOLERANCE &&
            m_SpotOpacity == (m_SpotShown ? 1.0f : 0.0f);
    }

    /// <summary>
    /// Asks for the bars in or out; true once they are fully there, so callers repeat the call
    /// each frame until it succeeds.
    /// </summary>
    public bool SetLetterBox(bool show)
    {
        m_LetterboxShown = show;
        return m_LetterboxRatio == (show ? 1.0f : 0.0f);
    }

    public bool IsLetterboxVisible()
    {
        return m_LetterboxRatio > 0.0f;
    }

    /// <summary>
    /// 0 with the bars out of view, 1 with them fully in.
    /// </summary>
    public float GetLetterboxInterpRatio()
    {
        return m_LetterboxRatio;
    }

    /// <summary>
    /// A spot coming up from hidden starts at its target, wide open, and closes in; a spot already
    /// up glides from where it is.
    /// </summary>
    private void ShowSpot(Vector2 position, Vector2 size, bool immediate)
    {
        if (immediate)
        {
            m_SpotPosition = position;
            m_SpotSize = size;
            m_SpotOpacity = 1.0f;
        }
        else if (m_SpotOpacity <= 0.0f)
        {
            m_SpotPosition = position;
            m_SpotSize = new Vector2(SVGResource.VIEW_WIDTH, SVGResource.VIEW_WIDTH);
        }
        m_SpotShown = true;
        m_DesiredPosition = position;
        m_DesiredSize = size;
        RefreshView();
    }

    /// <summary>
    /// Projects the world spot's centre and a point half its size to the camera's right to view
    /// space through the main (game) camera; twice their distance is the spot's diameter.
    /// </summary>
    private void UpdateDesiredFromWorld()
    {
        Camera camera = Camera.main;
        Vector2 centre = WorldSpaceToSVGSpace(m_WorldPosition, camera);
        Vector2 edge = WorldSpaceToSVGSpace(m_WorldPosition + camera.transform.right * (m_WorldSize * 0.5f), camera);
        float diameter = Mathf.Max((edge - centre).magnitude * 2.0f, SPOT_MIN_SIZE);
        m_DesiredPosition = centre;
        m_DesiredSize = new Vector2(diameter, diameter);
    }

    private void RefreshView()
    {
        m_Spot.SetVisible(m_SpotOpacity > 0.0f);
        m_Spot.SetOpacity(m_SpotOpacity);
        m_Spot.SetPosition(m_SpotPosition);
        m_Spot.SetSize(m_SpotSize);

        // The bars slide from just outside the view to their full height inside it.
        float slide = LETTERBOX_HEIGHT * (m_LetterboxRatio - 0.5f);
        m_LetterboxTop.SetVisible(m_LetterboxRatio > 0.0f);
        m_LetterboxTop.SetPositionY(slide);
        m_LetterboxBottom.SetVisible(m_LetterboxRatio > 0.0f);
        m_LetterboxBottom.SetPositionY(SVGResource.VIEW_HEIGHT - slide);
    }
}
