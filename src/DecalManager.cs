/*
 * Scatters flat or upright textured quads across the terrain by the current season and merges them
 * into one mesh drawn every frame. Update waits until the game world exists and texture pages are
 * loaded, and restarts a short frame delay whenever the season changes. It then calls
 * GenerateSeasonalDecals, which samples terrain positions from DecalDatabase entries and adds
 * Decal objects. Adding, removing or clearing decals marks the mesh dirty, and the next Update
 * refills reusable vertex, normal, UV and index lists through UpdateDecalMeshData and uploads only
 * the used range.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DecalManager : MonoBehaviour 
{
	/// <summary>
	/// Decal constructors read this to get atlas UVs, so decals can be built only after a manager
	/// has run Awake and Start.
	/// </summary>
	static public DecalManager s_DecalManager;

	private TexturePageLoader m_TexturePages;
	public Material m_mat;
	
	/// <summary>
	/// One quad: four world-space corners and matching atlas UVs, with corner 0 at local (-x,-y), 1
	/// at (+x,-y), 2 at (+x,+y) and 3 at (-x,+y).
	/// </summary>
	public class Decal
	{
		public Vector3[] m_pos = new Vector3[4];
		public Vector2[] m_uvs = new Vector2[4];

		private Vector4 m_uvRange = new Vector4();

		public bool m_vertical;
		public Vector3 m_CentrePos;
		public Vector2 m_size;
		private Vector3 m_Orientation;

		public bool m_Visible = true;

		/// <summary>
		/// uvRange holds the atlas offset in x,y and extent in z,w, so each UV corner is the offset
		/// plus 0 or the full extent; an unknown texture puts all four at (0,0). The size is
		/// halved, so m_size holds half extents: a 2 by 1 decal stores (1, 0.5).
		/// </summary>
		public Decal(Vector3 centre, Vector2 size, string texture, Vector3 orientation, bool vertical)
		{
			m_uvRange = s_DecalManager.GetUVRange(texture);
			m_uvs[0] = new Vector2(m_uvRange.x, m_uvRange.y);
			m_uvs[1] = new Vector2(m_uvRange.x + m_uvRange.z, m_uvRange.y);
			m_uvs[2] = new Vector2(m_uvRange.x + m_uvRange.z, m_uvRange.y + m_uvRange.w);
			m_uvs[3] = new Vector2(m_uvRange.x, m_uvRange.y + m_uvRange.w);

			size *= 0.5f;
			m_CentrePos = centre;
			m_size = size;
			m_vertical = vertical;
			m_Orientation = orientation;

			GenerateVerts(m_Orientation);
		}


		/// <summary>
		/// Rebuilds corners with the stored orientation; a new random spin is rolled on every call.
		/// </summary>
		public void GenerateVerts()
		{
			GenerateVerts(m_Orientation);
		}


		public void GenerateVerts(Vector3 orientation)
		{
			// LookRotation points the quad's local +Z, its face normal, along orientation, so
			// corners built in the local XY plane lie across it.
			Quaternion rot = Quaternion.LookRotation(orientation);
			Quaternion facingRotation = Quaternion.identity;
			// Upright decals spin randomly about Y; flat ones spin about Z, the quad's own normal,
			// so they turn within their surface.
			if(m_vertical)
			{
				facingRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f,360f) , 0f);
			}
			else
			{
				facingRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f,360f));
			}
			Vector2 halfSize = m_size;
			m_pos[0] = m_CentrePos + rot * facingRotation * new Vector3(-halfSize.x, -halfSize.y, 0);
			m_pos[1] = m_CentrePos + rot * facingRotation * new Vector3(halfSize.x, -halfSize.y, 0);
			m_pos[2] = m_CentrePos + rot * facingRotation *  new Vector3(halfSize.x, halfSize.y, 0);
			m_pos[3] = m_CentrePos + rot * facingRotation *  new Vector3(-halfSize.x, halfSize.y, 0);
		}
	}

	public Vector4 GetUVRange(string billboardTextureName)
	{
		var mapping = m_TexturePages.GetTextureMapping(billboardTextureName);

		if (mapping == null)
		{
			return new Vector4();
		}

		return mapping.m_UVRange;
	}

	private void Awake()
	{
		if (s_DecalManager != null)
		{
			Jet.Debug.LogError("There should only be one DecalManager instance");
		}
		s_DecalManager = this;
		// An identity transform keeps the world-space corners unchanged when DrawMesh applies
		// localToWorldMatrix.
		transform.position = new Vector3();
		transform.rotation = Quaternion.identity;

		m_Normals = new List<Vector3>();
		m_Vertices = new List<Vector3>();
		m_UVs = new List<Vector2>();

		m_TriIndices = new List<int>();

		// Child objects serve as spawn areas found by m_LocationID, so their own renderers are
		// hidden.
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers)
		{
			renderer.enabled = false;
		}
	}

	private List<Decal> m_Decals = new List<Decal>();
	
	bool m_Dirty;

	private Mesh m_Mesh = null;
	protected List<Vector3> m_Normals = null;
	protected List<Vector3> m_Vertices = null;
	protected List<int> m_TriIndices = null;
	protected List<Vector2> m_UVs = null;

	/// <summary>
	/// Number of visible decals written in the last mesh pass; only the first m_Count*4 vertices
	/// and m_Count*6 indices are uploaded.
	/// </summary>
	private int m_Count;

	public void AddDecal(Decal decal)
	{
		m_Decals.Add(decal);
		m_Dirty = true;
	}

	public void RemoveDecal(Decal decal)
	{
		m_Decals.Remove(decal);
		m_Dirty = true;
	}

	public void ClearDecals()
	{
		m_Decals.Clear();
		m_Dirty = true;
	}

	WeatherManager.Season m_Season = WeatherManager.Season.eUnknown;

	public void GenerateSeasonalDecals()
	{
		ClearDecals();
		m_Season = Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason();
		float minX = SettingsDatabase.Instance().GetFloatSetting("DECAL_MIN_X");
		float maxX = SettingsDatabase.Instance().GetFloatSetting("DECAL_MAX_X");
		float minZ = SettingsDatabase.Instance().GetFloatSetting("DECAL_MIN_Z");
		float maxZ = SettingsDatabase.Instance().GetFloatSetting("DECAL_MAX_Z");
		List<DecalDatabase.DecalData> lData = DecalDatabase.Instance().GetDecalData();
		
		foreach (DecalDatabase.DecalData decalData in lData)
		{
			int count = 0;
			switch(m_Season)
			{
			case(WeatherManager.Season.eSpring):
				count = decalData.m_SpringCount;
				break;
			case(WeatherManager.Season.eSummer):
				count = decalData.m_SummerCount;
				break;
			case(WeatherManager.Season.eAutumn):
				count = decalData.m_AutumnCount;
				break;
			case(WeatherManager.Season.eWinter):
				count = decalData.m_WinterCount;
				break;
			// An unknown season stops all generation, leaving the decal list empty after the clear
			// above.
			default:
				Debug.LogError("Cant generate decals for unknown season");
				return;
			}
			
			// Retry budget per decal type: after 1000 rejected samples the remaining count is
			// abandoned.
			int iterations = 1000;
			
			float testMinHeight = -100;
			float testMaxHeight = 1000;

			Transform spawnTransform = null;
			Vector3 scale = new Vector3();
			Vector3 pos = new Vector3();
			float rotate = 0;
			
			// With a location, samples come from around that child and the allowed height band
			// becomes its y plus or minus its scale y; a missing child skips the entry.
			if(decalData.m_LocationID != null && decalData.m_LocationID != string.Empty)
			{
				spawnTransform = gameObject.transform.FindChild(decalData.m_LocationID);
				
				if(spawnTransform == null)
				{
					continue;
				}

				scale = spawnTransform.localScale;
				pos = spawnTransform.position;
				rotate = spawnTransform.localRotation.eulerAngles.y;

				testMinHeight = pos.y - scale.y;
				testMaxHeight = pos.y + scale.y;
			}
			
			while(count > 0)
			{
				float x = UnityEngine.Random.Range(minX, maxX);
				float z = UnityEngine.Random.Range(minZ, maxZ);
				if(spawnTransform != null)
				{
					float angle = UnityEngine.Random.Range(0f,360f);
					// A random offset up to 0.5 along local X, spun by a random angle, gives a
					// point in a unit-diameter disc. The Vector3 converts to a Vector4 with w 0,
					// so the matrix applies only rotation and scale, then the position is added: a
					// child scaled 4 on x and z yields points up to 2 units out.
					Vector3 spot = (Quaternion.Euler(0f, angle, 0f) * (new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f),0f,0f)));
					spot = spawnTransform.localToWorldMatrix * spot;
					spot += pos;
					x = spot.x;
					z = spot.z;
				}

				float width = decalData.m_Size.x * 0.5f;
				Vector3 normal;
				float height = GameWorld.GetInstance().GetTerrainHeight( x , z, out normal );
				bool rejectHeight = false;
				if(height > testMaxHeight || height < testMinHeight)
				{
					rejectHeight = true;
				}
				if(!rejectHeight)
				{
					// A threshold of 100 or more skips the slope test; otherwise the centre height
					// is compared with four samples offset by half the width on x and 0.1 on z,
					// and any difference above the threshold rejects.
					if(decalData.m_SlopeThresh < 100f)
					{
						//check height at 4 locs around the terrain to find if slope > slopeThresh ...
						float heightRight = GameWorld.GetInstance().GetTerrainHeight(x + width, z + 0.1f);
						float heightLeft = GameWorld.GetInstance().GetTerrainHeight(x - width, z + 0.1f);
						float heightUpup = GameWorld.GetInstance().GetTerrainHeight(x + width, z - 0.1f);
						float heightUpLeft = GameWorld.GetInstance().GetTerrainHeight(x - width, z - 0.1f);
						
						if(Mathf.Abs(height - heightRight) > decalData.m_SlopeThresh || Mathf.Abs(height - heightLeft) > decalData.m_SlopeThresh || Mathf.Abs(height - heightUpup) > decalData.m_SlopeThresh || Mathf.Abs(height - heightUpLeft) > decalData.m_SlopeThresh)
						{
							rejectHeight = true;
						}
					}
				}


				// Only terrain above 0.5 is accepted; accepted samples count down, rejected ones
				// spend the retry budget.
				if(height > 0.5f && !rejectHeight)
				{
					count--;	
					//0.5 metres above water level
					//Then set the normal as the orientation if we want it to align with terrain
					Vector3 orientation = new Vector3(0, 1, 0);
					if (decalData.m_AllignWithTerrain)
					{
						orientation = normal;
					}

					// Upright decals always face along +X, overriding terrain alignment, and rise
					// by half their height so the bottom edge meets the ground; flat ones sit 0.01
					// above the surface.
					if(decalData.m_Vertival)
					{
						orientation = new Vector3(1f, 0f, 0f);
						height += decalData.m_Size.y * 0.5f;
					}
					else
					{
						height += 0.01f;
					}
					Decal decal = new Decal(new Vector3(x, height, z), decalData.m_Size, decalData.m_Image, orientation, decalData.m_Vertival);
					AddDecal(decal);
				}
				else
				{
					iterations--;
					if(iterations < 0)
					{
						break;		
					}
				}
			}
		}
	}
	
	private void Start()
	{
		m_TexturePages = GetComponent<TexturePageLoader>();
	}
	
	private void OnDestroy()
	{
		s_DecalManager = null;
	}
	
	int m_DelayFrames = 5;
	
	/// <summary>
	/// Fills the reusable lists in place: existing slots are overwritten, new ones append four
	/// vertices and six indices. Index values depend only on the slot number, so indices stay valid
	/// when slots are reused. Hidden decals take no slot, and corners are stored in the order
	/// 3,2,1,0, which sets the triangle winding.
	/// </summary>
	public void UpdateDecalMeshData()
	{
		if (CameraController.GetInstance() == null)
		{
			return;
		}

		Camera cam = CameraController.GetInstance().GetCamera();

		if (cam == null)
		{
			return;
		}

		if (cam.transform == null)
		{
			return;
		}

		Vector3 cameraPos = cam.transform.position;
		float zoomRatio = CameraController.GetInstance().GetZoomRatio();

		m_Count = 0;
		Vector3 upDir = new Vector3(0,1,0);
		
		foreach(Decal decal in m_Decals)
		{
			if(!decal.m_Visible)
			{
				continue;
			}
			if(m_Count * 4 < m_Vertices.Count)
			{
				m_Vertices[(m_Count*4)    ] = decal.m_pos[3];
				m_Vertices[(m_Count*4) + 1] = decal.m_pos[2];
				m_Vertices[(m_Count*4) + 2] = decal.m_pos[1];
				m_Vertices[(m_Count*4) + 3] = decal.m_pos[0];
				m_UVs[(m_Count*4)    ] = decal.m_uvs[3];
				m_UVs[(m_Count*4) + 1] = decal.m_uvs[2];
				m_UVs[(m_Count*4) + 2] = decal.m_uvs[1];
				m_UVs[(m_Count*4) + 3] = decal.m_uvs[0];
				// Normals are always straight up, whatever the decal's orientation.
				m_Normals[(m_Count*4)    ] = upDir;
				m_Normals[(m_Count*4)  + 1] = upDir;
				m_Normals[(m_Count*4)  + 2] = upDir;
				m_Normals[(m_Count*4)  + 3] = upDir;
			}
			else
			{
				m_Vertices.Add( decal.m_pos[3] );
				m_Vertices.Add( decal.m_pos[2] );
				m_Vertices.Add( decal.m_pos[1] );
				m_Vertices.Add( decal.m_pos[0] );
				
				m_Normals.Add(upDir);
				m_Normals.Add(upDir);
				m_Normals.Add(upDir);
				m_Normals.Add(upDir);

				m_UVs.Add( decal.m_uvs[3] );
				m_UVs.Add( decal.m_uvs[2] );
				m_UVs.Add( decal.m_uvs[1] );
				m_UVs.Add( decal.m_uvs[0] );

				
				m_TriIndices.Add(m_Count*4);
				m_TriIndices.Add(m_Count*4 + 3);
				m_TriIndices.Add(m_Count*4 + 2);
				
				m_TriIndices.Add(m_Count*4);
				m_TriIndices.Add(m_Count*4 + 2);
				m_TriIndices.Add(m_Count*4 + 1);
			}
			m_Count++;
		}
	}
	
	private void Update()
	{
		// Each wait condition resets the delay to 3, so generation waits for several frames with
		// world, pages and season all settled.
		if (GameWorld.GetInstance() == null)
		{
			m_DelayFrames = 3;
			return;
		}

		if (!m_TexturePages.AreAnyTexturePagesLoaded())
		{
			m_TexturePages.LoadTexturePages();
			m_DelayFrames = 3;
			return;
		}

		if(m_Season != Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason())
		{
			m_Season = Jet.Singleton<WeatherManager>.Instance().GetCurrentSeason();
			m_DelayFrames = 3;
			return;
		}
		
		// Generates on the frame the counter reaches 0; after a season change sets 3, decals
		// appear on the third following frame. It then stays at 0 until a wait condition sets it
		// again.
		if(m_DelayFrames > 0)
		{
			m_DelayFrames--;
			if(m_DelayFrames <= 0)
			{
				GenerateSeasonalDecals();
			}
		}

		if (m_Dirty == true)
		{
			if(m_Mesh == null)
			{
				m_Mesh = new Mesh();
			}
			
			UpdateDecalMeshData();

			// Clearing first keeps old triangle indices from pointing past the new vertex array
			// when the decal count shrinks.
			m_Mesh.Clear();
			// The material always comes from the first texture page, replacing whatever was
			// assigned.
			m_mat = m_TexturePages.GetFirstTexturePage().m_Material;

			m_Mesh.vertices = m_Vertices.GetRange(0, m_Count * 4).ToArray();
			m_Mesh.normals = m_Normals.GetRange(0, m_Count * 4).ToArray();
			m_Mesh.uv = m_UVs.GetRange(0, m_Count * 4).ToArray();
			m_Mesh.triangles = m_TriIndices.GetRange(0, m_Count * 6).ToArray();

			m_Dirty = false;
		}
		
		if (m_Mesh != null && m_mat != null)
		{
			Graphics.DrawMesh(m_Mesh,transform.localToWorldMatrix,m_mat,gameObject.layer);
		}
	}


}
