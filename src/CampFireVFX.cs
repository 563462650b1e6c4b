/*
 * Draws an animated campfire and swaps its particle effects to match the player's wellbeing and XP
 * gains. Each frame Update polls the wellbeing level, which sets target flame values and may
 * replace the looping particle prefab. It then eases the live flame values toward those targets,
 * checks the debug keys and the XP rate, and draws the mesh. The procedural flame mesh, a flat
 * grid built in Awake whose vertices ProcessVerts lifts into a noisy dome, runs only while
 * m_MeshAnimEnabled is set; otherwise only the particle prefabs show. A static field holds the
 * last awakened instance and is cleared on destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

public class CampFireVFX : MonoBehaviour 
{
	public Material m_mat;
	/// <summary>
	/// The grid has c_GridWidth cells per side, so 23 by 23 = 529 vertices, the c_MaxVerts capacity
	/// of every per-vertex array.
	/// </summary>
	const int c_GridWidth = 22;
	const int c_MaxVerts = 529;
	const int c_MaxIndices = 1587;
	Vector3[] m_CleanVerts = new Vector3[c_MaxVerts];
	Vector3[] m_Verts = new Vector3[c_MaxVerts];
	float[] m_DistFromCentre = new float[c_MaxVerts];
	
	Vector2[] m_UV = new Vector2[c_MaxVerts];
	Color[] m_VColour = new Color[c_MaxVerts];
	Vector3[] m_Normals = new Vector3[c_MaxVerts];
	
	Vector2 m_Size = new Vector2(1.2f,1.2f);
	float m_UVTile = 4f;
	
	bool m_Dirty = true;
	protected Mesh m_Mesh;
	private int[] m_Indices;
	
	
	
	public float m_Height;
	public float m_Variance;
	public float m_SideBySide;
	
	public bool m_EnableWind;
	public Vector3 m_WindDir = new Vector3(1.0f,0.0f,1.0f);
	
	public float m_WindScale;
	
	/// <summary>
	/// Resource path of the particle prefab shown now; a new instance is made only when the level
	/// data names a different path.
	/// </summary>
	private string m_CurrentParticlePrefabID = null;
	private GameObject m_CurrentParticleInstance = null;
	private GameObject m_PreviousParticleInstance = null;
	
	private GameObject m_BoostVFX;
	private GameObject m_SmallBoost;
	
	
	float m_DesiredHeight = 2f;
	float m_DesiredVariance = 1.5f;
	float m_DesiredSideBySide = 2f;
	
	public Color m_BaseColour = Color.red;
	public Color m_TopColour = Color.yellow;
	
	
	public bool m_UseWellBeingData = true;
	
	//singleton
	public static CampFireVFX s_CampFireVFX = null;
	bool m_MeshAnimEnabled = false;
	
	private void Awake()
	{
		if (s_CampFireVFX != null)
		{
			Jet.Debug.LogError("There should only be one CampFireVFX instance  " + this );
		}
		s_CampFireVFX = this;
		
		if(m_MeshAnimEnabled)
		{
			ResetColour();
			m_Mesh = new Mesh();
			const int numCols = c_GridWidth;
			float totalSize = m_Size.x;
			float totalSizeY = m_Size.y;
			
			float gridSize = totalSize / (float)numCols;
			float border = gridSize * 0.25f;
			
			float sizeX = totalSize;
			float sizeY = totalSizeY;
			
			int vCount = 0;
			// Centres the grid on the object's origin: with the 1.2 by 1.2 size, vertices run from
			// -0.6 to +0.6 on x and z.
			Vector3 offset = new Vector3(sizeX,0.0f,sizeY) * -0.5f;
			for(float x = 0; x <= sizeX; x += gridSize)
			{
				for(float y = 0; y <= sizeY; y += gridSize)
				{
					m_CleanVerts[vCount] = new Vector3(x,0f,y) + offset;
					m_Verts[vCount] = m_CleanVerts[vCount];
					m_DistFromCentre[vCount] = m_Verts[vCount].magnitude;
					m_UV[vCount] = new Vector2(x/m_Size.x,y/m_Size.y) * m_UVTile;
					vCount++;
				}
			}
			
			List<int> newIndices = new List<int>();
			for(int y = 0; y <= (numCols-1); ++y) 
			{
				for(int x = 0; x <= (numCols-1); ++x) 
				{
					// Row stride is c_GridWidth+1, as the vertex loops write per row, so the two
					// layouts must be changed together.
					int i0 = (y*(c_GridWidth+1))+x;
					int i1 = (y*(c_GridWidth+1))+(x+1);
					int i2 = ((y+1)*(c_GridWidth+1))+x;
					int i3 = ((y+1)*(c_GridWidth+1))+(x+1);
					
					newIndices.Add(i1);
					newIndices.Add(i3);
					newIndices.Add(i0);	
					
					newIndices.Add(i3);
					newIndices.Add(i2);
					newIndices.Add(i0);
				}
			}
			
			m_Indices = newIndices.ToArray();
	
			m_Mesh.vertices = m_Verts;
			m_Mesh.colors = m_VColour;
			m_Mesh.triangles = m_Indices;
			m_Mesh.normals = m_Normals;
		}
	}
	
	public void ResetColour()
	{
		if(m_MeshAnimEnabled)
		{
			for(int i=0;i<c_MaxVerts;++i)
			{
				m_VColour[i] = Color.white;
				m_VColour[i].a = 0;
			}
			m_Dirty = true;
		}
	}
	
	
	private void Start()
	{
		m_Dirty = true;
	}
	
	private void OnDestroy()
	{
		s_CampFireVFX = null;
	}

	
	/// <summary>
	/// Index where the next ProcessVerts call resumes; it goes back to 0 only after the last vertex
	/// is done.
	/// </summary>
	int m_VertsProcessed;
	void ProcessVerts()
	{
		if (!m_MeshAnimEnabled)
		{
			return;	
		}
		
		// Flame radius is 45% of the grid width: 1.2 * 0.45 = 0.54, so vertices farther than 0.54
		// from centre get no flame.
		float halfCircle = m_Size.x * 0.45f;
		const int c_MaxChecks = 250;
		int vertChecks = 0;
		// Work is split over frames at 250 vertices per call: the first call handles 0 to 249 and
		// returns at 250, the second 250 to 499, the third the last 29, after which the counter
		// resets and the mesh is marked dirty.
		for(int i = m_VertsProcessed;i < c_MaxVerts;++i)
		{
			vertChecks++;
			if(vertChecks > c_MaxChecks)
			{
				//we are processing too many verts for one frame
				//do it in next frame
				return;
			}
			else
			{
				m_VertsProcessed++;
			}
			
			// Maps distance to 1 at the centre down to 0 at the flame edge; a vertex 0.27 from
			// centre gives 1 - 0.27/0.54 = 0.5.
			float radius = Mathf.Clamp(1.0f - (m_DistFromCentre[i] / (halfCircle)),0.0f,1.0f);
			float falloff = MathUtils.Easing.EaseInOut(radius,MathUtils.EasingType.Quadratic);
			
			float height = Mathf.Lerp(0,m_Height , falloff);
			float rate = Mathf.Abs(Mathf.Sin(i + Time.realtimeSinceStartup));

			float perlin = Mathf.PerlinNoise(rate, Time.realtimeSinceStartup);
			
			// Vertices outside the flame are pushed below the base plane; only y is set, so x and
			// z keep their last values.
			if(m_DistFromCentre[i] > halfCircle)
			{
				m_Verts[i].y = -0.25f;
			}
			else
			{
				m_Verts[i].y = (height + (falloff*perlin*m_Variance));
				// Sway grows with radius, so the centre moves most and the edge least; the noise
				// input scales with the vertex index so neighbours sway out of step.
				m_Verts[i].x = (m_CleanVerts[i].x + (radius * m_SideBySide) * Perlin(Time.realtimeSinceStartup * (i/(float)c_MaxVerts),Time.realtimeSinceStartup));
				m_Verts[i].z = (m_CleanVerts[i].z + (radius * m_SideBySide) * Perlin(Time.realtimeSinceStartup * (i/(float)c_MaxVerts),-Time.realtimeSinceStartup));
			}
			
			if(m_EnableWind)
			{
				m_Verts[i] += (m_WindDir * m_WindScale * falloff * Mathf.PerlinNoise(Time.realtimeSinceStartup, Time.realtimeSinceStartup));
			}
			
			m_Normals[i] = (m_Verts[i]).normalized;
			
			m_VColour[i] = Color.Lerp(m_TopColour,m_BaseColour,falloff);
		}
		
		m_VertsProcessed = 0;
		m_Dirty = true;
	}
	
	float Perlin(float x, float y)
	{
		// Recentres Mathf.PerlinNoise output, about 0 to 1, into roughly -1 to 1 so offsets can go
		// either way.
		return ((Mathf.PerlinNoise(x,y) - 0.5f) * 2.0f);
	}
	
	
	int m_LastPollXPTime = -1;
	
	
	
	void PollWellbeingState()
	{
		CampFireDatabase.CampFireLevel wellbeingDatalvl = CampFireDatabase.Instance().GetLevelData(Jet.Singleton<StatsManager>.Instance().GetWellBeing());
		if(wellbeingDatalvl != null)
		{
			m_DesiredHeight = wellbeingDatalvl.m_FlamesHeight;
			m_DesiredVariance = wellbeingDatalvl.m_FlamesVariance;
			m_DesiredSideBySide = wellbeingDatalvl.m_FlamesSideBySide;
			
			// A prefab change keeps at most two instances alive: any older outgoing one is
			// destroyed, the current one becomes outgoing with emission stopped so its particles
			// can finish, and the newly loaded prefab becomes current.
			if(wellbeingDatalvl.m_ParticlePrefab != m_CurrentParticlePrefabID)
			{
				//Completely new particlePrefabUsed, delete the old one and clear it
				m_CurrentParticlePrefabID = wellbeingDatalvl.m_ParticlePrefab;
				if(m_PreviousParticleInstance != null)
				{
					//Ok this one is too old, kill it stone dead, the pearly gates or no afterlife
					Destroy(m_PreviousParticleInstance);
					m_PreviousParticleInstance = null;
				}
				if(m_CurrentParticleInstance != null)
				{
					//There's one, make it the old one and kill it in draft
					m_PreviousParticleInstance = m_CurrentParticleInstance;
				}
				// Resources.Load returns null for an unknown path, and then no new instance is
				// created.
				GameObject particlePrefab = Resources.Load (m_CurrentParticlePrefabID) as GameObject;
				if(particlePrefab != null)
				{
					m_CurrentParticleInstance = Instantiate(particlePrefab);
					m_CurrentParticleInstance.transform.parent = transform;
					m_CurrentParticleInstance.transform.localPosition = new Vector3();
				}
				if(m_PreviousParticleInstance != null)
				{
					ParticleSystem[] previousParticleSystems = m_PreviousParticleInstance.GetComponentsInChildren<ParticleSystem>();
					foreach(var system in previousParticleSystems)
					{
						var emission = system.emission;
						emission.enabled = false;
					}
				}
			}
			
		}
	}
	
	void ProcessVariablesBlend()
	{
		if(!m_MeshAnimEnabled)
		{
			return;
		}
		
		if(m_UseWellBeingData)
		{
			// Lerp by deltaTime closes a fixed fraction of the remaining gap each frame: at 60 fps
			// about 1.7% per frame, an exponential approach.
			m_Height = Mathf.Lerp(m_Height, m_DesiredHeight, Time.deltaTime);
			m_Variance = Mathf.Lerp(m_Variance, m_DesiredVariance, Time.deltaTime);
			m_SideBySide = Mathf.Lerp(m_SideBySide, m_DesiredSideBySide, Time.deltaTime);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		PollWellbeingState();
		
		ProcessVariablesBlend();
		
		if(Input.GetKeyDown(KeyCode.Minus))
		{
			TriggerSmallBoostVFX();
		}
		if(Input.GetKeyDown(KeyCode.Equals))
		{
			TriggerBoostVFX();
		}
		
		if (Jet.Singleton<Economy>.Instance() == null) return;
		
		

		int currentTime = PlayerProfile.Instance().GetGameTime();
		
		// The first poll only records time and XP, so no boost can trigger before a later sample.
		if(m_LastPollXPTime <= 0)
		{
			m_LastPollXPTime = currentTime;
			m_LastPollXP = Jet.Singleton<Economy>.Instance().Xp;
		}
		else
		{
			int deltaTime = currentTime - m_LastPollXPTime;
			
			// XP is sampled only once more than 5 units of game time have passed since the
			// previous sample.
			if(deltaTime > 5)
			{
				//Has the player just leveled up someone?
				//(increment xp) / (xp diff between current and next level) > 10%?
				float XpForLevel = Jet.Singleton<Economy>.Instance().GetXpForLevel(Jet.Singleton<Economy>.Instance().XpLevelTruncated);
				float XpForNextLevel = Jet.Singleton<Economy>.Instance().GetXpForLevel(Jet.Singleton<Economy>.Instance().XpLevelTruncated + 1);
				float XPDiff = XpForNextLevel - XpForLevel;
				
				int XPToAccrue = Jet.Singleton<Economy>.Instance().Xp - m_LastPollXP;
				
				// Boosts when XP gained since the last sample exceeds 10% of the current level's
				// span: if the levels need 1000 and 1500 XP, the span is 500 and a gain above 50
				// triggers it.
				if(XPToAccrue > (XPDiff * 0.1f))
				{
					//boost bonfire
					TriggerBoostVFX();
				}
				
				m_LastPollXPTime = currentTime;
				m_LastPollXP = Jet.Singleton<Economy>.Instance().Xp;
				
			}
		}
		
		
		if(m_MeshAnimEnabled)
		{
			// Upload and recompute alternate: a dirty frame copies the arrays into the mesh, other
			// frames advance ProcessVerts, which sets the flag again after a full pass.
			if(m_Dirty)
			{
				m_Mesh.colors = m_VColour;
				m_Mesh.vertices = m_Verts;
				m_Mesh.normals = m_Normals;
				m_Dirty = false;
			}
			else
			{
				ProcessVerts();
			}
			Graphics.DrawMesh(m_Mesh,transform.localToWorldMatrix,m_mat,gameObject.layer);
		}
	}
	
	
	int m_LastPollXP;
	
	
	/// <summary>
	/// Loads the prefab on each call; any running boost is destroyed first so only one exists, and
	/// if loading fails the existing one is left alone.
	/// </summary>
	public void TriggerBoostVFX()
	{
		GameObject BoostVFXPrefab = Resources.Load ("Prefabs/Effects/CampFire/VFX_CampFireParticlesBoost") as GameObject;
		if (BoostVFXPrefab != null)
		{
			if(m_BoostVFX != null)
			{
				Destroy(m_BoostVFX);
				m_BoostVFX = null;
			}
			m_BoostVFX = Instantiate(BoostVFXPrefab);
			m_BoostVFX.transform.parent = transform;
			m_BoostVFX.transform.localPosition = new Vector3();
		}
	}
	
	/// <summary>
	/// Same replace-one-instance pattern as TriggerBoostVFX, with its own field so both effects can
	/// run at once.
	/// </summary>
	public void TriggerSmallBoostVFX()
	{
		GameObject BoostVFXPrefab = Resources.Load ("Prefabs/Effects/CampFire/VFX_ActionComplete") as GameObject;
		if (BoostVFXPrefab != null)
		{
			if(m_SmallBoost != null)
			{
				Destroy(m_SmallBoost);
				m_SmallBoost = null;
			}
			m_SmallBoost = Instantiate(BoostVFXPrefab);
			m_SmallBoost.transform.parent = transform;
			m_SmallBoost.transform.localPosition = new Vector3();
		}
	}
	
	
	
}
