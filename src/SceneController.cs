/*
 * Base class for per-scene controllers: a subclass sets m_SceneID, Begin resets the per-visit
 * counters and looks up the scene info and root object, and Process loads the next sub-scene once
 * RequestSceneChange has named one.
 */
using UnityEngine;

public class SceneController
{
	protected SceneID m_SceneID;
	protected SceneID m_NextScene;
	protected int m_EnterSceneCount;
	protected int m_ProcessCount;
	protected SceneInfo m_SceneInfo;
	protected GameObject m_SceneRoot;

	public virtual void Begin()
	{
		m_EnterSceneCount++;
		m_ProcessCount = 0;
		m_NextScene = SceneID.eNone;
		m_SceneInfo = Game.GetSceneInfo(m_SceneID);
		m_SceneRoot = GameObject.Find(Game.Instance().GetSubSceneRootName());
	}

	public GameObject GetSceneRoot()
	{
		return m_SceneRoot;
	}

	public virtual void End()
	{
	}
	public virtual void Process()
	{
		m_ProcessCount++;
		if(IsUnloadingScene())
		{
			Game.Instance().LoadSubScene(m_NextScene,false);
		}
	}
	public virtual void LateProcess()
	{
	}

	public virtual bool ShouldShowLoading()
	{
		return IsUnloadingScene();
	}

	public virtual void DrawUnityOnGUI()
	{

	}

	protected void RequestSceneChange(SceneID nextScene)
	{
		m_NextScene = nextScene;	
	}
	/// <summary>
	/// True from a RequestSceneChange until Begin resets m_NextScene, which also makes
	/// ShouldShowLoading true.
	/// </summary>
	protected bool IsUnloadingScene()
	{
		return m_NextScene != SceneID.eNone;
	}
}
