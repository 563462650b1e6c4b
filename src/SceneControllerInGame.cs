using UnityEngine;
using Jet;

public class SceneControllerInGame : SceneController
{
	private static SceneControllerInGame ms_This = null;
	/// <summary>
	/// The most recently constructed controller becomes the instance.
	/// </summary>
	public SceneControllerInGame()
	{
		ms_This = this;
		m_SceneID = SceneID.eInGame;
	}
	
	public static SceneControllerInGame Instance()
	{
		return ms_This;
	}	
	
	public override void Begin()
	{
		base.Begin();

		GameWorld.GetInstance().LoadPlayersDefaultSaveGame();
		// Reset on every entry so each visit gets the grace frames again.
		m_LoadingGraceFrames = 5;
		string[] packs = {"Menus"};
		MenuRoot.Instance().TextureLoadTransition(packs,"Intro");

		//Turn on all cameras.
		Camera[] cameras = (Camera[])Camera.FindObjectsOfType(typeof(Camera));
		foreach (Camera each in cameras)
		{
			each.enabled = true;
		}

		MenuRoot.Instance().StartMenu("HUD");
	}

	public override bool ShouldShowLoading ()
	{
		if(GameWorld.GetInstance().ShouldShowLoading())
		{
			return true;
		}

		if(QuestManager.Instance().ShouldShowLoading())
		{
			return true;
		}

		// Counted down only when the checks above are false. From 5 this gives four more frames of
		// loading.
		if(m_LoadingGraceFrames > 0)
		{
			m_LoadingGraceFrames--;			
		}

		//Give a few frames to stop flickering when we move from one level to another
		//This feels pretty hacky, but hey, it works!
		if(m_LoadingGraceFrames > 0)
		{
			return true;
		}

		return base.ShouldShowLoading();
	}
		
	public override void Process()
	{
		base.Process();
	}
	
	public override void LateProcess()
	{
		base.LateProcess();		
	}

	private int m_LoadingGraceFrames = 5;
}
