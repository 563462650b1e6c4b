/*
 * Pairs a scene ID with its file name and controller; GetID returns the file name, not the
 * SceneID.
 */
using UnityEngine;

public class SceneInfo
{
	public SceneID m_SceneID;
	public SceneController m_Controller;
	public string m_FileName;

	public SceneInfo(SceneID scene, string fileName, SceneController controller)
	{
		m_SceneID = scene;
		m_FileName = fileName;
		m_Controller = controller;
	}
	public string GetID() 
	{
		return m_FileName;
	}
}
