/*
 * Builds and shows a debug overlay of 200 by 125 one-unit plot markers, and colours each cell by
 * whether GameWorld allows a 1x1 building there. The constructor registers four debug menu
 * entries. Load creates every marker under the parent transform, and only after that can a Show
 * entry position and colour the markers, either on the terrain height or on a flat plane. Unload
 * destroys the markers and frees the rows. Each debug callback updates the menu afterwards, so
 * only the actions that fit the current load state are visible.
 */
using UnityEngine;
using Jet;

public class GameWorldGrid {

    /// <summary>
    /// Grid dimensions in cells; loading creates 25,000 markers in total.
    /// </summary>
    const int GRID_X_SIZE = 200;
    const int GRID_Z_SIZE = 125;
    static Vector2 m_GideSize = new Vector2(1f, 1f);

    static Color m_HighlightGood = MathUtils.ColorFromRGBA(126, 255, 0, 255);
    static Color m_HighlightBad = MathUtils.ColorFromRGBA(255, 0, 156, 255);
    static Color m_HighlightWarning = MathUtils.ColorFromRGBA(245, 141, 37, 255);

    Transform m_Parent;
    bool m_IsLoaded = false;
    DebugMenu.DebugMenuEntry m_DBGLoad;
    DebugMenu.DebugMenuEntry m_DBGUnload;
    DebugMenu.DebugMenuEntry m_DBGContoured;
    DebugMenu.DebugMenuEntry m_DBGOverlay;

    /// <summary>
    /// Jagged arrays indexed [x][z]. The outer arrays always exist, but LoadGameObjects allocates
    /// each row and UnloadGameObjects sets it back to null.
    /// </summary>
    PlotMarker[][] m_Markers = new PlotMarker[GRID_X_SIZE][];
    GameObject[][] m_MarkerObjects = new GameObject[GRID_X_SIZE][];

    public GameWorldGrid(Transform parent) {

        m_Parent = parent;

        CreateDebugEntries();
    }

    public void LoadGameObjects() {

        // Stops a repeat call from creating a second full set of markers.
        if (IsLoaded()) {
            return;
        }

        for (int i = 0; i < GRID_X_SIZE; ++i) {

            m_Markers[i] = new PlotMarker[GRID_Z_SIZE];
            m_MarkerObjects[i] = new GameObject[GRID_Z_SIZE];

            for (int j = 0; j < GRID_Z_SIZE; ++j) {

                CreatePlotMarker(i, j);
            }
        }

        m_IsLoaded = true;
    }

    public void UnloadGameObjects() {

        for (int i = 0; i < GRID_X_SIZE; ++i) {

            for (int j = 0; j < GRID_Z_SIZE; ++j) {
                GameObject.Destroy(m_MarkerObjects[i][j]);
            }

            m_Markers[i] = null;
            m_MarkerObjects[i] = null;
        }

        m_IsLoaded = false;
    }

    public void CreatePlotMarker(int x, int z) {

        PlotMarker marker = null;

        // The prefab is loaded once per cell. If it cannot be found or is not a GameObject, the
        // slot stays null. The marker starts at the parent's origin, and ShowGrid places it later.
        var markerPrefabAsset = Resources.Load("Prefabs/3DUI/PlotMarker");
        var markerPrefab = markerPrefabAsset as GameObject;
        if (markerPrefab != null) {

            GameObject markerObject = (GameObject)GameObject.Instantiate(markerPrefab);
            markerObject.transform.parent = m_Parent;
            markerObject.transform.localPosition = new Vector3();

            marker = markerObject.GetComponent<PlotMarker>();
            m_Markers[x][z] = marker;
            m_MarkerObjects[x][z] = markerObject;
        }
    }

    public void ShowGrid(bool followsContours) {

        if (IsLoaded() == false) {
            return;
        }

        int index = 0;
        // Cell (x, z) lies x units along +X and z units along -Z from this snapped corner, so cell
        // (3, 2) sits at the corner plus (3, 0, -2).
        Vector3 currentPlotSouthWestCornerPos = new Vector3(-128, 0, 44);
        currentPlotSouthWestCornerPos = Building.SnapToGrid(currentPlotSouthWestCornerPos, m_GideSize);

        for (int x = 0; x < GRID_X_SIZE; ++x) {
            for (int z = 0; z < GRID_Z_SIZE; ++z) {

                PlotMarker marker = m_Markers[x][z];

                float posX = currentPlotSouthWestCornerPos.x + x;
                float posZ = currentPlotSouthWestCornerPos.z - z;
                float posY = GameWorld.GetInstance().GetTerrainHeight(posX, posZ);

                Vector3 markerPos = new Vector3(posX, posY, posZ);

                GameWorld.CanPlaceBuildingResult canPlace = GameWorld.GetInstance().CanPlaceBuilding(markerPos, m_GideSize, null, false);
                bool canBuild = canPlace == GameWorld.CanPlaceBuildingResult.eCanPlace;
                Color gridColour = canBuild == false ? m_HighlightBad : m_HighlightGood;


                // Contoured mode follows the terrain height, while overlay mode uses a flat plane
                // at y = 9. In both modes, unbuildable markers are raised a further 0.001, so the
                // two colours sit at slightly different heights.
                if (followsContours) {
                    markerPos.y = markerPos.y + (canBuild == false ? 0.001f : 0f);
                } else {
                    markerPos.y = canBuild == false ? 9.001f : 9f;
                }

                marker.SetState(markerPos, m_GideSize, gridColour);
                marker.SetVisible(true);
            }
        }
    }

    /// <summary>
    /// Returns true only for a cell that is not coloured bad and has at least one bad-coloured cell
    /// among its up to eight neighbours; a bad cell itself returns false. Neighbours off the grid
    /// are skipped, so corner cell (0, 0) checks only three. It reads the colours that ShowGrid
    /// sets.
    /// </summary>
    bool IsTouchingInvalid(int xPos, int zPos) {

        PlotMarker currentMarker = m_Markers[xPos][zPos];

        if (currentMarker.GetColor() == m_HighlightBad) {
            return false;
        }

        for (int x = -1; x <= 1; ++x) {
            for (int z = -1; z <= 1; ++z) {

                if (x == 0 && z == 0) {
                    continue;
                }

                if (x + xPos >= GRID_X_SIZE || x + xPos < 0) {
                    continue;
                }

                if (z + zPos >= GRID_Z_SIZE || z + zPos < 0) {
                    continue;
                }

                PlotMarker marker = m_Markers[xPos + x][zPos + z];
                if (marker.GetColor() == m_HighlightBad) {
                    return true;
                }
            }
        }

        return false;
    }

    public bool IsLoaded() {
        return m_IsLoaded;
    }

    void CreateDebugEntries() {

        m_DBGLoad = DebugMenu.Instance().AddDebugMenuItem("WORLD/Grid", "Load", DBGLoad);
        m_DBGUnload = DebugMenu.Instance().AddDebugMenuItem("WORLD/Grid", "Unload", DBGUnload);
        m_DBGContoured = DebugMenu.Instance().AddDebugMenuItem("WORLD/Grid", "Show Contoured", DBGShowGridContoured);
        m_DBGOverlay = DebugMenu.Instance().AddDebugMenuItem("WORLD/Grid", "Show Overlay", DBGShowGridOverlay);

        UpdateDebugEntries();
    }

    /// <summary>
    /// Load is offered only while the markers are unloaded; Unload and both Show entries are
    /// offered only while they are loaded.
    /// </summary>
    void UpdateDebugEntries() {

        if (IsLoaded()) {
            m_DBGLoad.IsHidden = true;
            m_DBGUnload.IsHidden = false;
            m_DBGContoured.IsHidden = false;
            m_DBGOverlay.IsHidden = false;
        } else {
            m_DBGLoad.IsHidden = false;
            m_DBGUnload.IsHidden = true;
            m_DBGContoured.IsHidden = true;
            m_DBGOverlay.IsHidden = true;
        }
    }

    void DBGLoad() { LoadGameObjects(); UpdateDebugEntries(); }
    void DBGUnload() { UnloadGameObjects(); UpdateDebugEntries(); }
    /// <summary>
    /// The Show entries do nothing when the markers are not loaded.
    /// </summary>
    void DBGShowGridContoured() {
        if (IsLoaded()) {
            ShowGrid(true);
        }
        UpdateDebugEntries();
    }
    void DBGShowGridOverlay() {
        if (IsLoaded()) {
            ShowGrid(false);
        }
        UpdateDebugEntries();
    }
}
