// Stand-in for the Jet framework's LODManager: the render quality settings (full-screen buffer, no post effects, no screen culling).
public class LODManager : Jet.Singleton<LODManager>
{
	private LODManager()
	{
	}

	public bool DoGameObjectScreenCulling()
	{
		return false;
	}

	public bool GetPostEnabled()
	{
		return false;
	}

	public int GetRenderBufferWidth()
	{
		return UnityEngine.Screen.width;
	}

	public int GetRenderBufferHeight()
	{
		return UnityEngine.Screen.height;
	}

	public int GetRenderTargetAntiAliasing()
	{
		return 1;
	}
}
