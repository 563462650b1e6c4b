/*
 * Builds and animates a water surface over a fixed world rectangle. Update runs a state machine
 * that takes one step per frame. First it bakes a blurred 512x512 grayscale texture from terrain
 * heights, then it builds a flat-shaded mesh of jittered quads wherever the terrain is below sea
 * height, then it repeats wave passes. A pass, started by a frame-rate timer, sets vertex heights
 * from two sine waves and recomputes per-triangle normals in slices across frames; the arrays are
 * then copied into the Mesh.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof (MeshFilter))]
public class WaterPlane : MonoBehaviour 
{	
	/// <summary>
	/// Update copies each Desired value into its live field every frame, so edits made directly to
	/// the live fields are overwritten.
	/// </summary>
	public float m_DesiredWaveSpeedX = -2.0f;
	public float m_DesiredWaveSpeedZ = -1.0f;
	public float m_DesiredWaveFreq = 2.3f;
	public float m_DesiredWaveFreq2 = 0.5f;
	public float m_DesiredWaveHeight= 0.07f;

	public float m_DesiredNormalBiasA = 0.12f;
	public float m_DesiredNormalBiasB = 1.6f;
	public float m_DesiredNormalBiasC = 0.1f;
	public float m_DesiredNormalBiasD = 0.3f;

	public float m_WaveSpeedX = -2.0f;
	public float m_WaveSpeedZ = -1.0f;
	public float m_WaveFreq = 2.3f;
	public float m_WaveFreq2 = 0.5f;
	public float m_WaveHeight= 0.07f;

	public float m_NormalBiasA = 0.12f;
	public float m_NormalBiasB = 1.6f;
	public float m_NormalBiasC = 0.1f;
	public float m_NormalBiasD = 0.3f;

	public bool m_MovementEnabled = true;

	Texture2D m_Texture;

	/// <summary>
	/// Passes start at most this often per second: with 15, a pass begins once about 0.067 s has
	/// built up in m_Timer.
	/// </summary>
	public float _FPS = 15.0f;
	float m_QuadSize = 0.0f;
	/// <summary>
	/// m_QuadSize starts at 0 and only takes this value during a build, so the first frame and any
	/// later change both trigger a rebuild.
	/// </summary>
	public float m_DesiredQuadSize = 3.8f;
	float m_Timer = 0;

	float m_Wave;
	float m_Wave2;

	/// <summary>
	/// One entry per triangle corner: indices i, i+1 and i+2 form one triangle, and no vertex is
	/// shared.
	/// </summary>
	Vector2[] m_uv;
	Vector3[] m_verts;
	Vector3[] m_normals;
	float[] m_surf;

	bool m_Init = false;

	MeshFilter m_MeshFilter;
	Mesh m_Mesh;

	/// <summary>
	/// Corners of the covered XZ rectangle, 230 units along x and 200 along z.
	/// </summary>
	Vector3 m_TL = new Vector3(-120.0f, 0.0f, -110.0f);
	Vector3 m_BR = new Vector3(110.0f, 0.0f, 90.0f);

	/// <summary>
	/// Set when m_verts and m_normals have changed but have not yet been copied into m_Mesh.
	/// </summary>
	bool m_Dirty = true;

	/// <summary>
	/// A quad is kept if any of its four corners lies on terrain lower than this.
	/// </summary>
	float maxSeaHeight = 1.5f;

	static WaterPlane s_Instance;

	public static WaterPlane GetInstance()
	{
		return s_Instance;
	}

	int m_NumVertsProcessed = 0;
	bool m_ProcessingVerts = false;

	public void Update() 
	{
		if(GameWorld.GetInstance() == null)
		{
			return;
		}
		m_WaveSpeedX = m_DesiredWaveSpeedX;
		m_WaveSpeedZ = m_DesiredWaveSpeedZ;
		m_WaveFreq = m_DesiredWaveFreq;
		m_WaveFreq2 = m_DesiredWaveFreq2;
		m_WaveHeight = m_DesiredWaveHeight;
		
		m_NormalBiasA = m_DesiredNormalBiasA;
		m_NormalBiasB = m_DesiredNormalBiasB;
		m_NormalBiasC = m_DesiredNormalBiasC;
		m_NormalBiasD = m_DesiredNormalBiasD;

		//re-init the quad is desired is different
		if(m_DesiredQuadSize != m_QuadSize)
		{
			m_Init = false;
			m_ProcessingVerts = false;
			m_Dirty = false;
		}

		if(m_Texture == null)
		{
			int size = 512;
			m_Texture = new Texture2D(size, size, TextureFormat.ARGB32, false);
			// Pixel (h, w) samples u = h/512 and v = w/512 through GetHeightForUV, the inverse of
			// positionToUV, so the baked shading lines up with the mesh UVs.
			for(int h = 0; h < size; h++)
			{
				for(int w = 0; w < size; w++)
				{
					float shade = GetHeightForUV((float)h / size, (float)w / size);
					m_Texture.SetPixel(h, w, new Color(shade, shade, shade));
				}
			}
			Blur blur = new Blur();
			m_Texture = blur.FastBlur(m_Texture, 3, 2);

			GetComponent<Renderer>().material.mainTexture = m_Texture;
		}
		else if(!m_Init)
		{
			m_Init = true;
			
			
			m_Mesh = new Mesh();
			m_MeshFilter.mesh = m_Mesh;

			GameWorld world = GameWorld.GetInstance();

			m_QuadSize = m_DesiredQuadSize;

			List<Vector3> vertsList = new List<Vector3>();
			List<int> indexList = new List<int>();
			List<Vector2> uvList = new List<Vector2>();
			List<Vector3> normalsList = new List<Vector3>();
			List<float> surfList = new List<float>();
			//this mapping allows us to move shared vertices around while keeping the mesh intact
			Dictionary<Vector3, Vector3> offsetPositions =  new Dictionary<Vector3, Vector3>();

			int winding = 0;
			// With quad size 3.8, x takes 61 values (-120 to 108) and z takes 53 (-110 to 87.6),
			// so there are at most 3233 quads.
			for(float x = m_TL.x, col = 0; x < m_BR.x; x += m_QuadSize, col++)
			{
				for(float z = m_TL.z, row = 0; z < m_BR.z; z += m_QuadSize, row++)
				{
					Vector3 topLeft = new Vector3(x, 0, z);
					Vector3 topRight = new Vector3(x + m_QuadSize, 0, z);
					Vector3 botLeft = new Vector3(x, 0, z + m_QuadSize);
					Vector3 botRight = new Vector3(x + m_QuadSize, 0, z + m_QuadSize);

					bool addQuad = false;

					// Jitter is keyed on the unjittered grid point, so quads that share a corner
					// move it by the same offset and leave no gaps.
					topLeft = GetOffsetPos(offsetPositions, topLeft);
					topRight = GetOffsetPos(offsetPositions, topRight);
					botLeft = GetOffsetPos(offsetPositions, botLeft);
					botRight = GetOffsetPos(offsetPositions, botRight);

					float tlHeight = world.GetTerrainHeight(topLeft.x, topLeft.z);
					float trHeight = world.GetTerrainHeight(topRight.x, topRight.z);
					float blHeight = world.GetTerrainHeight(botLeft.x, botLeft.z);
					float brHeight = world.GetTerrainHeight(botRight.x, botRight.z);

					if(!addQuad && tlHeight < maxSeaHeight)
					{
						addQuad = true;
					}

					if(!addQuad && trHeight < maxSeaHeight)
					{
						addQuad = true;
					}

					if(!addQuad && blHeight < maxSeaHeight)
					{
						addQuad = true;
					}

					if(!addQuad && brHeight < maxSeaHeight)
					{
						addQuad = true;
					}

					if(addQuad)
					{
						// Each quad gets six separate vertices, so each triangle can carry its own
						// flat normal.
						vertsList.Add(botLeft);
						vertsList.Add(botRight);
						vertsList.Add(topLeft);

						vertsList.Add(botRight);
						vertsList.Add(topRight);
						vertsList.Add(topLeft);
						surfList.Add(blHeight);
						surfList.Add(brHeight);
						surfList.Add(tlHeight);
						
						surfList.Add(brHeight);
						surfList.Add(trHeight);
						surfList.Add(tlHeight);
						
						uvList.Add(positionToUV(botLeft));
						uvList.Add(positionToUV(botRight));
						uvList.Add(positionToUV(topLeft));
						
						uvList.Add(positionToUV(botRight));
						uvList.Add(positionToUV(topRight));
						uvList.Add(positionToUV(topLeft));
						
						// Normals start at zero; the first wave pass fills them in.
						Vector3 normals = new Vector3();
						normalsList.Add(normals);
						normalsList.Add(normals);
						normalsList.Add(normals);
						
						normalsList.Add(normals);
						normalsList.Add(normals);
						normalsList.Add(normals);
						
						// winding counts the vertices added so far, so the indices number the
						// vertices in order.
						indexList.Add (winding + 0);
						indexList.Add (winding + 1);
						indexList.Add (winding + 2);
	
						indexList.Add (winding + 3);
						indexList.Add (winding + 4);
						indexList.Add (winding + 5);
	
						winding += 6;
					}
				}
			}

			m_surf = surfList.ToArray();
			m_verts = vertsList.ToArray();
			m_normals = normalsList.ToArray();
			m_uv = uvList.ToArray();
	
			m_Mesh.vertices = m_verts;
			m_Mesh.triangles = indexList.ToArray();
			m_Mesh.uv = m_uv;
			m_Mesh.normals = m_normals;
			
		}
		else if(m_Dirty && !m_ProcessingVerts)
		{
			// The finished pass is uploaded in a frame of its own, and that frame's time still
			// counts toward the next pass.
			m_Mesh.normals = m_normals;
			m_Mesh.vertices = m_verts;
			m_Dirty = false;
			m_Timer += Time.deltaTime;
		}
		else if(m_ProcessingVerts)
		{
			m_Timer += Time.deltaTime;
			if(ProcessWaves(m_Timer))
			{
				m_ProcessingVerts = false;
				m_Dirty = true;
			}
		}
		else if(m_MovementEnabled)
		{

			m_Timer += Time.deltaTime;
			// Entering the processing branch makes the next frame start a pass at vertex 0.
			if(m_Timer >= 1.0f / _FPS)
			{
				m_ProcessingVerts = true;
				m_NumVertsProcessed = 0;
			}
		}
	}

	/// <summary>
	/// Returns the jittered position for a grid point, creating it on first request. The offset is
	/// up to a quarter of a quad on x and on z, so neighbouring corners cannot cross.
	/// </summary>
	Vector3 GetOffsetPos(Dictionary<Vector3, Vector3>offsetPositions, Vector3 pos)
	{
		if(offsetPositions.ContainsKey(pos))
		{
			return offsetPositions[pos];
		}

		Vector3 newPos = pos;
		newPos.x += Random.Range(-m_QuadSize * 0.25f, m_QuadSize * 0.25f);
		newPos.z += Random.Range(-m_QuadSize * 0.25f, m_QuadSize * 0.25f);
		offsetPositions[pos] = newPos;

		return newPos;
	}

	/// <summary>
	/// Processes one slice of a pass, resuming at m_NumVertsProcessed. It returns true when it
	/// reaches the end of m_verts or has nothing to process. delta is the time that has built up
	/// since the previous pass began.
	/// </summary>
	bool ProcessWaves(float delta)
	{
		// The phase advances once, as a pass starts, by the frame time accumulated since the last
		// pass started, so it follows real time and a pass spread over several frames keeps one phase.
		if(m_NumVertsProcessed == 0)
		{
			m_Wave += delta;
			m_Wave2 = Mathf.Cos(m_Wave);
			m_Timer = 0;
		}
		
		if(m_verts == null || m_normals == null)
		{
			return true;
		}

		if(m_verts.Length != m_normals.Length)
		{
			Debug.LogError("Broken water mesh!!!");
			return true;
		}

		bool processfinished = false;
		Vector3 currentNormal = new Vector3(0, 1, 0);
		Vector3 edge1 = new Vector3();
		Vector3 edge2 = new Vector3();

		// A call covers at most 1000 triangles, or 3000 vertices, so the 3233-quad mesh (19398
		// vertices) needs 7 frames.
		int loopcount = 1000;
		int index = 0;
		while(!processfinished)
		{
			ProcessVertex(ref m_verts[m_NumVertsProcessed], m_NumVertsProcessed);
			ProcessVertex(ref m_verts[m_NumVertsProcessed + 1], m_NumVertsProcessed + 1);
			ProcessVertex(ref m_verts[m_NumVertsProcessed + 2], m_NumVertsProcessed + 2);

			edge1 = m_verts[m_NumVertsProcessed + 0] - m_verts[m_NumVertsProcessed + 1];
			edge2 = m_verts[m_NumVertsProcessed + 0] - m_verts[m_NumVertsProcessed + 2];
			// For flat vertices, the first triangle of a quad gives edge1 = (-q,0,0) and edge2 =
			// (0,0,q), so the cross product is (0, q², 0). It points up, is not normalized, and
			// its length grows with the quad size.
			currentNormal = Vector3.Cross(edge1, edge2);
			
			// index rises before the switch, so triangles get B, C and D, then the default case
			// leaves y unscaled and resets. Because 1000 is a multiple of four, the cycle
			// continues across slices.
			index++;
			switch(index)
			{
			case(0):
				currentNormal.y *= m_NormalBiasA;
				break;
			case(1):
				currentNormal.y *= m_NormalBiasB;
				break;
			case(2):
				currentNormal.y *= m_NormalBiasC;
				break;
			case(3):
				currentNormal.y *= m_NormalBiasD;
				break;
			default:
				index = 0;
				break;
			}
			
			m_normals[m_NumVertsProcessed + 0] = currentNormal;
			m_normals[m_NumVertsProcessed + 1] = currentNormal;
			m_normals[m_NumVertsProcessed + 2] = currentNormal;
			
			m_NumVertsProcessed += 3;
			
			if(m_NumVertsProcessed >= m_verts.Length)
			{
				processfinished = true;
			}
			
			loopcount--;
			if(loopcount <= 0)
			{
				processfinished = true;
			}
		}
		
		if(m_NumVertsProcessed >= m_verts.Length)
		{
			m_Dirty = true;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Only the height changes; x and z keep their jittered values. The two sines sum to a value in
	/// [-2, 2], so heights stay within ±2·m_WaveHeight, which is ±0.14 with the defaults. The z
	/// wave's speed is scaled by cos of the phase, so over time it slows and reverses.
	/// </summary>
	void ProcessVertex(ref Vector3 vert, int index)
	{
		vert.y = (Mathf.Sin(m_Wave * m_WaveSpeedX + vert.x * m_WaveFreq) + Mathf.Sin(m_Wave * (m_WaveSpeedZ * m_Wave2) + vert.z * m_WaveFreq2)) * m_WaveHeight;
	}

	/// <summary>
	/// Linear scan comparing squared distances, which avoids square roots. The strict comparison
	/// keeps the earliest vertex on ties. The outputs are left untouched if there are no vertices.
	/// </summary>
	public void GetNearestVertex(Vector3 pos, ref Vector3 vert, ref Vector3 normal)
	{
		float shortestSq = float.MaxValue;
		for(int i = 0; i < m_verts.Length; i ++)
		{

			float distSq = (pos - m_verts[i]).sqrMagnitude;
			if(distSq < shortestSq)
			{
				shortestSq = distSq;
				vert = m_verts[i];

				// This does not return the stored normal itself. A flat normal (0,n,0) gives
				// (0,0,n), which is perpendicular to both x and the normal.
				normal = Vector3.Cross(new Vector3(1,0,0), m_normals[i]);
			}

		}
	}

	/// <summary>
	/// u = (BR.x - x) / 230: x = 110 gives 0, x = -120 gives 1, and x = -5 gives 0.5. v works the
	/// same way over z with 200.
	/// </summary>
	public Vector2 positionToUV(Vector3 pos)
	{//convert the 3d position to how much of the original texture we want, also we flip the textures as they are mirroered
		float width = m_BR.x - m_TL.x;
		float height = m_BR.z - m_TL.z;
		
		Vector3 newPos = m_BR - pos;
		
		float xval = newPos.x / width;
		float yval = newPos.z / height;

		return new Vector2(xval, yval);
	}

	public float GetHeightForUV(float x, float z)
	{
		// Lerping from BR to TL inverts positionToUV, so the texture coordinate x = 0.5 samples
		// world x = -5.
		float xval = Mathf.Lerp(m_BR.x, m_TL.x, x);
		float zval = Mathf.Lerp(m_BR.z, m_TL.z, z);

		GameWorld world = GameWorld.GetInstance();
		float height = world.GetTerrainHeight (xval, zval);

		return height + 0.6f;
	}

	/// <summary>
	/// Caches the MeshFilter and sets the instance before the first Update, which needs both.
	/// Clearing m_Init makes Update build the mesh after the texture.
	/// </summary>
	public void Start()
	{
		m_MeshFilter = GetComponent<MeshFilter>();
		s_Instance = this;
		m_Dirty = false;
		m_Init = false;
		
		Jet.Singleton<WeatherManager>.Instance().SetSeaLow();
	}
}
