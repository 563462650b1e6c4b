using System.Collections.Generic;
using UnityEngine;
using Jet;

/// <summary>
/// The object the engine starts. It builds the in-game scene's objects that the game code finds by
/// name or type, registers the scenes, brings up the menus and the load screen, starts the services
/// that nothing else starts, and pumps each frame the managers that nothing else updates.
/// </summary>
public class Game : MonoBehaviour
{
	private static Game s_Instance;
	private static Dictionary<SceneID, SceneInfo> s_Scenes = new Dictionary<SceneID, SceneInfo>();

	private SceneController m_SceneController;
	private bool m_LoadingScene = false;

	public static Game Instance()
	{
		return s_Instance;
	}

	public static SceneInfo GetSceneInfo(SceneID scene)
	{
		SceneInfo info = null;
		s_Scenes.TryGetValue(scene, out info);
		return info;
	}

	/// <summary>
	/// Edit mode is the layout cheat: scavengables are laid out from the saved spawn data.
	/// </summary>
	public static bool IsEditModeActive()
	{
		return GameCheats.LAYOUT_SCAVEGABLES;
	}

	public string GetSubSceneRootName()
	{
		return "InGame";
	}

	public bool IsLoadingScene()
	{
		return m_LoadingScene;
	}

	public void LoadSubScene(SceneID scene, bool additive)
	{
		m_LoadingScene = true;
		if (m_SceneController != null)
		{
			m_SceneController.End();
		}
		m_SceneController = GetSceneInfo(scene).m_Controller;
		m_SceneController.Begin();
		m_LoadingScene = false;
	}

	public void C4MailLogon()
	{
		WebViewManager.Instance().ShowC4MailLogonView();
	}

	public void C4MailRegister()
	{
		WebViewManager.Instance().OpenC4MailRegister();
	}

	void Awake()
	{
		s_Instance = this;

		BuildScene();

		s_Scenes[SceneID.eInGame] = new SceneInfo(SceneID.eInGame, GetSubSceneRootName(), new SceneControllerInGame());

		IAPManager.Instance().InitializeProducts();
		Analytics.Instance().InitDeltaDNA();
		PlayerProfile.Instance().AutoDetectLanguage();
		Economy.Instance().CalculateResourceStatistics();
		Economy.Instance().CreateDebugEntries();
		WebViewManager.Instance().Init(gameObject);
	}

	void Start()
	{
		LoadSubScene(SceneID.eInGame, false);
	}

	void Update()
	{
		m_SceneController.Process();
		MenuLayerLoadScreen loadScreen = MenuLayerLoadScreen.GetInstance();
		if (loadScreen != null)
		{
			loadScreen.EnableLogo();
			loadScreen.SetLoadScreen(m_SceneController.ShouldShowLoading());
		}

		QuestManager.Instance().Update();
		WeatherManager.Instance().Update();
		DailyRewardsManager.Instance().Update();
		AdvertisingManager.Instance().Update();
		AchievementManager.Instance().Update();
		WebViewManager.Instance().Update();
	}

	void LateUpdate()
	{
		m_SceneController.LateProcess();
	}

	/// <summary>
	/// Unity calls this when the app goes to the background: every building queues the local
	/// notifications of its running timers ("queLN").
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			EventManager.Instance().TriggerEvent(GameEvents.GAME_EVENT_QUEUE_LOCAL_NOTIFICATIONS);
		}
	}

	/// <summary>
	/// The objects the scene file held: the sub-scene root, the world, the camera, the ground the
	/// buildings stand on, the shore and the fog, and the world actors the code finds by type or name.
	/// </summary>
	private void BuildScene()
	{
		Transform root = new GameObject(GetSubSceneRootName(), typeof(SubSceneRoot)).transform;

		AddObject("GameWorld", root, Vector3.zero, typeof(GameWorld));

		GameObject cameraObj = AddObject("MainCamera", root, new Vector3(0, 30, -30), typeof(Camera));
		cameraObj.tag = "MainCamera";
		AddObject("AudioListener", cameraObj.transform, Vector3.zero, typeof(AudioListener));
		cameraObj.AddComponent<CameraController>();

		AddBox("Ground", root, new Vector3(0, 0, 0), new Vector3(120, 1, 100), typeof(MeshRenderer), typeof(TerrainTier));
		TerrainTier shore = AddBox("Shore", root, new Vector3(0, 0, -53), new Vector3(120, 1, 6), typeof(MeshRenderer), typeof(TerrainTier)).GetComponent<TerrainTier>();
		shore.m_IsShore = true;
		shore.m_CanBuildOn = false;
		AddBox("Fog", root, new Vector3(0, 2, 42), new Vector3(120, 2, 16), typeof(MeshRenderer), typeof(FogOfWar));

		AddObject("DecalManager", root, Vector3.zero, typeof(TexturePageLoader), typeof(DecalManager));
		AddObject("WaterPlane", root, new Vector3(0, -0.6f, 0), typeof(MeshFilter), typeof(MeshRenderer), typeof(WaterPlane));
		AddObject("SkyLight", root, new Vector3(0, 40, 0), typeof(Light), typeof(SkyLight));
		AddObject("WeatherVFX", root, Vector3.zero, typeof(WeatherVFX));
		AddBox("RewardCrate", root, new Vector3(6, 0.5f, -4), Vector3.one, typeof(MeshRenderer), typeof(RewardCrate));
		AddBox("FishingJetty", root, new Vector3(0, 0.5f, -55), new Vector3(2, 0.5f, 6), typeof(FishingJetty));

		GameObject boat = AddObject("FishingBoat", root, new Vector3(3, 0, -57), typeof(FishingBoat));
		AddObject("BoardingPoint", boat.transform, new Vector3(-1.5f, 0, 1), typeof(AIVisitMarker));
		AddObject("BoardingPoint", boat.transform, new Vector3(-1.5f, 0, -1), typeof(AIVisitMarker));
		BoatWaypoint shoreWaypoint = AddObject("ShoreWaypoint", root, new Vector3(3, 0, -57), typeof(BoatWaypoint)).GetComponent<BoatWaypoint>();
		BoatWaypoint seaWaypoint = AddObject("SeaWaypoint", root, new Vector3(3, 0, -64), typeof(BoatWaypoint)).GetComponent<BoatWaypoint>();
		shoreWaypoint.m_IsShoreWP = true;
		shoreWaypoint.m_ConnectingWaypoints = new BoatWaypoint[] { seaWaypoint };
		seaWaypoint.m_ConnectingWaypoints = new BoatWaypoint[] { shoreWaypoint };
	}

	private GameObject AddObject(string name, Transform parent, Vector3 position, params System.Type[] components)
	{
		GameObject sceneObject = new GameObject(name);
		sceneObject.transform.parent = parent;
		sceneObject.transform.position = position;
		foreach (System.Type component in components)
		{
			sceneObject.AddComponent(component);
		}
		return sceneObject;
	}

	private GameObject AddBox(string name, Transform parent, Vector3 centre, Vector3 size, params System.Type[] components)
	{
		GameObject sceneObject = AddObject(name, parent, centre);
		sceneObject.AddComponent<BoxCollider>().size = size;
		foreach (System.Type component in components)
		{
			sceneObject.AddComponent(component);
		}
		return sceneObject;
	}
}
