/*
 * Eases a scene light toward the current weather's sky intensity, or toward its starting intensity
 * when the weather gives none, and adds a decaying lightning flash on top.
 */
using UnityEngine;

public class SkyLight : MonoBehaviour {

	private static SkyLight s_instance;

	private Light m_Light;
	private float m_DefaultIntensity;
	private float m_DesiredIntensity = 1.0f;
	private float m_CurrentIntensity;

	private Vector3 m_DefaultOrientation = new Vector3();

	// Use this for initialization
	void Start () {
		m_Light = GetComponent<Light>();
		m_DefaultIntensity = m_Light.intensity;
		m_CurrentIntensity = m_DefaultIntensity;
		m_DefaultOrientation = this.transform.localRotation.eulerAngles;
		s_instance = this;
	}

	static public SkyLight GetInstance()
	{
		return s_instance;
	}

	// Update is called once per frame
	void Update () {
		WeatherDatabase.WeatherEvent curEvent = Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather();
		if(curEvent != null)
		{
			if(curEvent.m_SkyLightIntensity > 0)
			{
				m_DesiredIntensity = curEvent.m_SkyLightIntensity;
			}
			else
			{
				m_DesiredIntensity = m_DefaultIntensity;
			}
		}

		// Each frame closes a frame-time fraction of the gap; with no weather event the last
		// target stays.
		m_CurrentIntensity = Mathf.Lerp(m_CurrentIntensity,m_DesiredIntensity,Time.deltaTime);
		

		
		m_Light.intensity = m_CurrentIntensity + m_Lightning;
		
		if(m_Lightning > 0)
		{
			// Decay is proportional: at 60 fps each frame keeps 75% of the flash, so the 10 from
			// TriggerLightning is under 1 after about 9 frames. Frames longer than 1/15 s clamp it
			// to 0.
			m_Lightning -=  Time.deltaTime * (m_Lightning) * 15;
			if(m_Lightning < 0)
			{
				m_Lightning = 0;
			}
		}
		
	}
	
	float m_Lightning;
	public void TriggerLightning()
	{
		m_Lightning = 10;
	}
	
}
