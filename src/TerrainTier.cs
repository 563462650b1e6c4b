/*
 * Changes this renderer's material to match the current season, and falls back to the material it
 * had at Start.
 */
using UnityEngine;
using Jet;

public class TerrainTier : MonoBehaviour {

    public bool m_IsShore = false;
    public bool m_CanBuildOn = true;
    public bool m_BlocksSea = true;

	public Material m_SpringMaterial;
	public Material m_SummerMaterial;
	public Material m_AutumnMaterial;
	public Material m_WinterMaterial;

    private Material m_DefaultMat;
    private Renderer m_Renderer;

	private WeatherManager.Season m_Season = WeatherManager.Season.eUnknown;

    void Start()
    {
        m_Renderer = GetComponent<Renderer>();
        // Reading material gives this renderer its own instance. That instance is kept as the
        // fallback for an unknown season or an unset seasonal material.
        m_DefaultMat = m_Renderer.material;
    }

	void Update() {
		// m_Season starts as eUnknown, so the first known season is applied on the first frame
		// that reports it. After that, the work happens only when the season changes.
		if (m_Season != WeatherManager.Instance ().GetCurrentSeason ()) {
			
			Material mat = null;
			switch (WeatherManager.Instance ().GetCurrentSeason ()) {
			case WeatherManager.Season.eSpring:
				mat = m_SpringMaterial;
				break;
			case WeatherManager.Season.eSummer:
				mat = m_SummerMaterial;
				break;
			case WeatherManager.Season.eAutumn:
				mat = m_AutumnMaterial;
				break;
			case WeatherManager.Season.eWinter:
				mat = m_WinterMaterial;
				break;
			case WeatherManager.Season.eUnknown:
				mat = null;
				break;
			}

			if (mat != null) {
				m_Renderer.material = mat;

			} else {
				m_Renderer.material = m_DefaultMat;
			}

			// Every material slot is set to the same active material, not just the first slot.
			Material[] materials = m_Renderer.sharedMaterials;
			for (int i = 0; i < materials.Length; ++i) {
				materials [i] = m_Renderer.material;
			}
			m_Renderer.materials = materials;
				
			m_Season = WeatherManager.Instance ().GetCurrentSeason ();

		}
	}
}
