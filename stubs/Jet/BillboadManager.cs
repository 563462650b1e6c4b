// Stand-in for the Jet framework's BillboadManager (spelled so): short-lived camera-facing sprites; keeps the live ones, draws nothing.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// s_BillboadManager is the shared manager. AddBillboard keeps a billboard until its lifetime
/// (seconds of Time.time) is over; GetLiveBillboards drops the expired ones first.
/// </summary>
public class BillboadManager
{
	public class Billboard
	{
		public Vector3 m_Position;
		public Vector2 m_Scale;
		public string m_TextureName;
		public float m_LifeTime;
		public int m_NumAnimFrames;
		public int m_AnimLoops;
		public Vector3 m_UpVector;
		public bool m_FaceCamera;
		public Color m_Colour;
		public float m_StartTime;

		public Billboard(Vector3 position, Vector2 scale, string textureName, float lifeTime, int numAnimFrames, int animLoops, Vector3 upVector, bool faceCamera, Color colour)
		{
			m_Position = position;
			m_Scale = scale;
			m_TextureName = textureName;
			m_LifeTime = lifeTime;
			m_NumAnimFrames = numAnimFrames;
			m_AnimLoops = animLoops;
			m_UpVector = upVector;
			m_FaceCamera = faceCamera;
			m_Colour = colour;
		}

		public bool IsExpired(float now)
		{
			return now - m_StartTime >= m_LifeTime;
		}
	}

	public static BillboadManager s_BillboadManager = new BillboadManager();

	private List<Billboard> m_Billboards = new List<Billboard>();

	static BillboadManager()
	{
		EngineHost.OnReset += () => s_BillboadManager = new BillboadManager();
	}

	public void AddBillboard(Billboard billboard)
	{
		billboard.m_StartTime = Time.time;
		RemoveExpired();
		m_Billboards.Add(billboard);
	}

	public List<Billboard> GetLiveBillboards()
	{
		RemoveExpired();
		return m_Billboards;
	}

	private void RemoveExpired()
	{
		float now = Time.time;
		m_Billboards.RemoveAll(b => b.IsExpired(now));
	}
}
