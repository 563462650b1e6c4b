/*
 * Fades a fog overlay in or out each frame based on the player's truncated XP level and a credits
 * override. The fade value drives the material alpha, the renderer and the collider. While the fog
 * is shown, its texture scrolls along a slowly turning random direction.
 */
using System;
using Jet;
using UnityEngine;

public class FogOfWar : MonoBehaviour
{
	public int m_UnlockXPLevel = 5;

	public int m_MinXPLevel;

	private Renderer m_Renderer;

	private Collider m_Collider;

	private Material m_Mat;

	private float m_Interp = 1f;

	private float m_ScrollSpeed = 0.05f;

	public Vector2 m_ScrollDir;

	/// <summary>
	/// Static, so every FogOfWar instance adds its own drift to this one offset each frame, and all
	/// fog materials scroll together.
	/// </summary>
	private static Vector2 m_offset;

	private void Start()
	{
		m_Collider = GetComponent<Collider>();
		m_Renderer = GetComponent<Renderer>();
		m_Mat = m_Renderer.material;
		m_ScrollDir = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)).normalized;
	}

	private void Update()
	{
		// At rate 10 a full fade takes 0.1 s; the slow rate of 0.1 per second takes 10 s to fade
		// out from full alpha.
		float fadeRate = 10f;
		bool fogShown = true;
		// Without an Economy instance, the fog stays shown.
		if (Singleton<Economy>.IsInstanced())
		{
			if (Singleton<Economy>.Instance().XpLevelTruncated >= m_UnlockXPLevel)
			{
				fogShown = false;
			}
			else
			{
				fogShown = Singleton<Economy>.Instance().XpLevelTruncated >= m_MinXPLevel;
			}
			if (!fogShown)
			{
				fadeRate = 0.1f;
			}
		}
		if (CameraController.GetInstance() != null && CameraController.GetInstance().GetCreditsOverride())
		{
			fogShown = false;
			fadeRate = 10f;
		}
		float interp = m_Interp;
		if (fogShown)
		{
			interp += Time.deltaTime * fadeRate;
		}
		else
		{
			interp -= Time.deltaTime * fadeRate;
		}
		interp = Mathf.Clamp(interp, 0f, 1f);
		if (interp != m_Interp)
		{
			m_Interp = interp;
			if (m_Interp > 0f)
			{
				m_Mat.color = new Color(1f, 1f, 1f, m_Interp);
				m_Renderer.enabled = true;
				// While fading out, the collider stays on until alpha falls to 0.25 or below.
				m_Collider.enabled = ((m_Interp > 0.25f) ? true : fogShown);
			}
			else
			{
				m_Renderer.enabled = false;
			}
		}
		if (fogShown)
		{
			m_offset += m_ScrollDir * m_ScrollSpeed * Time.deltaTime;
			// Wraps each axis back inside [-1, 1] so the offset stays bounded.
			if (m_offset.x > 1f)
			{
				m_offset.x -= 1f;
			}
			if (m_offset.x < -1f)
			{
				m_offset.x += 1f;
			}
			if (m_offset.y > 1f)
			{
				m_offset.y -= 1f;
			}
			if (m_offset.y < -1f)
			{
				m_offset.y += 1f;
			}
			m_Mat.mainTextureOffset = m_offset;
			// Turns the drift direction by 1 degree per second in the texture plane (about the Z axis).
			m_ScrollDir = Quaternion.Euler(0f, 0f, 1f * Time.deltaTime) * m_ScrollDir;
		}
	}
}
