using System;
using UnityEngine;

/// <summary>
/// Keeps weather particles centred on the main camera and cross-fades the effect when the weather
/// changes. Also spawns rain splashes.
/// </summary>
public class WeatherVFX : MonoBehaviour 
{
	private static WeatherVFX s_Instance;

	private float m_ForwardOffset = 0;
	private GameObject m_WeatherVFX = null;
	private GameObject m_ToRemoveVFX = null;
	private string m_CurrentWeather = string.Empty;

	static public WeatherVFX GetInstance() { return s_Instance; }

	private float m_RainImpactRate = 0;
	private float m_RainDropTimer = 0;
	private float m_NextRainDropTime = 0;

	// Use this for initialization
	void Start () 
	{
		s_Instance = this;
	}
	
	// Update is called once per frame
	void Update () 
	{
		Vector3 offsetPos = CameraController.GetInstance().transform.position;

		//Should we offset our position?
		if (m_ForwardOffset != 0)
		{
			//Offset our position a little in the forward direction, so the snow doesn't kick up in the view.
			Vector3 forward  = CameraController.GetInstance().transform.forward;
			// Flattened so the offset stays horizontal. When looking straight down the vector is
			// zero and normalizes to zero, so no offset is added.
			forward.y = 0;
			Vector3 offset = forward.normalized * m_ForwardOffset;
			offsetPos += offset;
		}

		//Add a little y offset.
		offsetPos.y = offsetPos.y + 1.0f;

		//Update our position
		transform.position = offsetPos;

		//Get a current weather event
		string weatherID = string.Empty;
		WeatherDatabase.WeatherEvent weather = Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather();
		if(weather != null)
		{
			weatherID = weather.m_ID;
		}
		
		//If the weather has changed, change the vfx.
		if(weatherID != m_CurrentWeather)
		{
			//Prepare the new VFX.
			m_CurrentWeather = weatherID;
			GameObject vfx = null;
			if(weather != null && weather.m_VFX.Length > 0)
			{
				vfx = Resources.Load(weather.m_VFX) as GameObject;
			}

			m_ForwardOffset = weather != null ? weather.m_VFXCameraOffset : 0;
			m_RainImpactRate = weather != null ? weather.m_RainImpactRate : 0;

			//Clean up any old VFX that was prev. removed but not yet deleted.
			if(m_ToRemoveVFX != null)
			{
				GameObject.Destroy(m_ToRemoveVFX);
				m_ToRemoveVFX = null;
			}
			
			//If we have an existing weather VFX, move it to the 'todelete' list.
			if(m_WeatherVFX != null)
			{
				m_ToRemoveVFX = m_WeatherVFX;
			}
			
			m_WeatherVFX = null;
			
			//Spawn our new VFX and assign it as a child.
			if(vfx != null)
			{
				m_WeatherVFX = GameObject.Instantiate(vfx);
				m_WeatherVFX.transform.parent = transform;
				m_WeatherVFX.transform.localPosition = new Vector3();
			}
			
			//If we have an old VFX, stop it from emitting (particles will delete themselves as they complete).
			if(m_ToRemoveVFX != null)
			{
				ParticleSystem[] partSystems = m_ToRemoveVFX.GetComponentsInChildren<ParticleSystem>();
				foreach(ParticleSystem  eachSys in partSystems)
				{
					ParticleSystem.EmissionModule em = eachSys.emission;
					em.enabled = false;
				}
			}
		}

		//Process rain drops
		ProcessRainDrops();
	}

	private void ProcessRainDrops()
	{
		//Do we have a rain drop rate?
		if(m_RainImpactRate <= 0)
		{
			return;
		}

		//Spawn drops as required by the weather.
		m_RainDropTimer += (Time.deltaTime * m_RainImpactRate);

		if(m_RainDropTimer >= m_NextRainDropTime)
		{
			// At most 10 drops per frame, so a long frame doesn't spawn a burst. The unspent timer
			// carries over to the next frame.
			int maxDrops = 10;
			while(m_RainDropTimer > m_NextRainDropTime)
			{
				if(maxDrops <= 0)
				{
					break;
				}
				maxDrops--;
				m_RainDropTimer -= m_NextRainDropTime;
				m_NextRainDropTime = UnityEngine.Random.Range(0.001f, 0.01f);
				SpawnRainDrop(UnityEngine.Random.Range(0f,(float)Screen.width),UnityEngine.Random.Range(0f,(float)Screen.height));
			}
		}
	}

	/// <summary>
	/// Takes screen coordinates. The second value is the screen y, projected onto the terrain under
	/// that point.
	/// </summary>
	public void SpawnRainDrop(float xPos, float zPos)
	{
		Camera camera = CameraController.GetInstance().GetCamera();

		//Intersect with the world.
		Vector3 pos = GameWorld.GetInstance().GetTerrainPosUnderTouch(new Vector2(xPos,zPos));
		pos.y = pos.y + 0.1f;

		Vector3 upVector = new Vector3(0,1,0);
		
		//Spawn a billboard at the point.
		string textureName = "RainSplash";
		int maxAnimFrame = 15;
		float fadeOutTime = 0.9f;
		Vector2 scale = new Vector2(1f,1f) * UnityEngine.Random.Range(0.1f,1f);
		
		BillboadManager.Billboard splash = new BillboadManager.Billboard(pos, 
		                                                                scale,
		                                                                textureName,
		                                                                0.1f+UnityEngine.Random.value*fadeOutTime, 
		                                                                maxAnimFrame, 
		                                                                1, 
		                                                                upVector, 
		                                                                false,
		                                                                Color.white);
		
		BillboadManager.s_BillboadManager.AddBillboard(splash);
	}
}
