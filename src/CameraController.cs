using Jet;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour
{
	//## Public

	// Transform lookups
	public Transform m_FollowTargetTransform;

	// Over zoom
	public float m_PreOverZoomMinFOV = 10f;
	public float m_PreOverZoomMaxFOV = 55f;
	public float m_OverZoomFOVResetSpeed = 35f;

	// Zoom settings
	public float m_minFOV = 8f;
	public float m_maxFOV = 60f;
	public float m_DefaultFOV = 40f;

	// Camera orientation
	public float m_MinPitch = 30f;
	public float m_MaxPitch = 60f;
	public float m_NorthYRot = 10f;

	// How far the camera can move
	public float m_MaxViewX = 58f;
	public float m_MaxViewZ = 38f;
	public float m_MinViewX = -55f;
	public float m_MinViewZ = -60f;

	// Momentum
	public float m_MomentumReductionRateDragging = 9f;
	public float m_MomentumReductionRate = 3f;
	public float m_MomentumAccumulationRate = 0.2f;

	// Camera track default
	public float m_DefaultCameraHeight = 30f;

	// Additional cameras kept in sync with this one
	List<Camera> m_SlaveCameras = new List<Camera>();

	//## Private

	// Components
	Camera m_Camera;
	float m_ForwardYRot;

	// Zooming
	bool m_InputBlocked;
	float m_ZoomRatio = 1.0f;

	// Minimim screen distance to enter drag mode
	float m_MinDragPx = 50.0f;

	// Camera drag momentum
	Vector3 m_DragMomentum = new Vector3();

	// Touch information
	int m_NumTouches = 0;
	TouchData[] m_TouchData = new TouchData[4];

	// Two finger mode
	bool m_TwoFingerMode = false;

	// Touch start
	Vector3 m_TouchStartPos = new Vector3();
	Plane m_TouchPlane = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));

	// Drag camera
	bool m_Dragging = false;

	// Camera inertia
	bool m_EnableCameraInertia = true;

	// Camera drag
	Vector3 m_CameraDragTouchPos = new Vector3();
	Vector3 m_CameraDragTouchPosLastFrame = new Vector3();

	// Camera shake
	float m_CameraShakeMaxOffset = 2.0f;
	float m_CameraShakeTimeLeft = -1.0f;
	Vector3 m_PreCameraShakePosition = new Vector3();

	// Zoom
	bool m_Zooming = false;
	float m_PinchZoomDist = 0;

	// Camera bearing
	bool m_PinchRotating = false;
	float m_PinchZoomStartAngle = 0.0f;
	float m_PinchZoomAngle = 0.0f;

	// Singleton instance
	static CameraController s_Instance;

	//RMB drag
	bool m_RMBDown = false;
	Vector2 m_RMBTouchStartPos = new Vector2();

	//pinch speed
	float m_TouchRotationSpeed = 0.9f;
	float m_PinchZoomSpeed = 0.065f;

	//Menu region avoidance (ie bottom left and right for menus and the enter level dialog box)
	float m_OpenMenuBoundsL = 0;
	float m_OpenMenuBoundsR = 0;
	bool m_RestrictInputForOpenMenu = false;

	// Building drag
	Building m_TouchDownBuilding = null;
	Vector3 m_BuildingDragScreenOffset = new Vector3();

	// Pick builidng without dragging
	float m_TimeTouchDownWithoutDrag = 0.0f;
	float TOUCH_TIME_TO_ENTER_DRAG_MODE = 1.0f;

	// Focus targets
	AICharacter m_FocusOnCharacter = null;
	bool m_SuppressAutoScroll = false;
	float m_DragSelectionRatio = 0.0f;

	public Vector3 m_FocusOnLocation = new Vector3();
	bool m_FocusOnCharacterReached = false;
	bool m_ShouldFocusOnLocationAutoRelease = false;
	bool m_ShouldFocusOnLocation = false;

	//Shared input management, both camera and ui need to operate on touch polling once per frame
	bool m_TouchPolledThisFrame = false;
	bool m_TouchDownShouldCancelSelection = false;
	bool m_MenusHaveTouch;
	bool m_ResetCameraBearing = false;

	//separate render target
	RenderTexture m_RT = null;
	//for audio listener management
	GameObject m_AudioListenerObject = null;
	//for non-intial setup
	bool m_IsFullyInitalised = false;
	//credits 
	bool m_CreditsOverride = false;
	public static CameraController GetInstance()
	{
		return s_Instance;
	}
	//On Focus Loss
	public void OnLoseFocus()
	{
		//when the window loses access for some reason...
		m_Dragging = false;
		m_Zooming = false;

		for (int i = 0; i < m_TouchData.Length; i++)
		{
			m_TouchData[i] = new TouchData();
			m_TouchData[i].releaseThisFrame = false;
			m_TouchData[i].touchThisFrame = false;
		}
	}
	public bool IsDragging()
	{
		return m_Dragging;
	}
	public bool IsZooming()
	{
		return m_Zooming;
	}
	public float GetDragSelectionRatio()
	{
		return m_DragSelectionRatio;
	}
	//credits
	public void SetCreditsOverride(bool enable)
	{
		m_CreditsOverride = enable;
	}
	public bool GetCreditsOverride()
	{
		return m_CreditsOverride;
	}
	//autoscroll
	public void SuppressAutoScroll(bool suppress)
	{
		m_SuppressAutoScroll = suppress;
	}

	//Unity delegates
	void Awake()
	{
		s_Instance = this;
	}
	public void SetMenusHasTouch()
	{
		m_MenusHaveTouch = true;
	}

	void Start()
	{
		//camera
		m_Camera = GetComponent<Camera>();
		//rt
		CreateRenderTarget();
		//orintation
		m_ForwardYRot = m_NorthYRot;
		SnapResetZoom();
		//listeners
		Transform childTransform = GetComponentInChildren<Transform>().Find("AudioListener");
		childTransform.position = TouchPlaneRayCast(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f));
		m_AudioListenerObject = childTransform.gameObject;
		SetAudioListenerHeight(0.0f);
	}

	//camera rt
	public void CreateRenderTarget()
	{
		int width = LODManager.Instance().GetRenderBufferWidth();
		int height = LODManager.Instance().GetRenderBufferHeight();
		
		if (m_RT != null)
		{
			Destroy(m_RT);
		}
		m_RT = new RenderTexture(width, height, 24);
		m_RT.antiAliasing = LODManager.Instance().GetRenderTargetAntiAliasing();
		m_Camera.targetTexture = m_RT;
	}

	public RenderTexture GetRenderTarget()
	{
		return m_RT;
	}
	//shake
	public void TriggerCameraShake(float duration = 0.15f, float maxOffset = 1.0f, bool allowWhenDragging = false)
	{
		if (m_Dragging && !allowWhenDragging)
		{
			return;
		}
		if (GameWorld.GetInstance().GetDraggingBuilding() != null)
		{
			return;
		}
		// The rest position is captured only when no shake is active, so a shake that retriggers
		// does not record an offset position as its base.
		if (m_CameraShakeTimeLeft <= 0.0f)
		{
			m_PreCameraShakePosition = transform.localPosition;
		}
		m_CameraShakeTimeLeft = duration;
		m_CameraShakeMaxOffset = maxOffset;
	}
	void ProcessCameraShake()
	{
		if (m_CameraShakeTimeLeft > 0.0f)
		{
			transform.localPosition = m_PreCameraShakePosition + Random.insideUnitSphere * m_CameraShakeMaxOffset;
			m_CameraShakeTimeLeft -= Time.deltaTime;
			if (m_CameraShakeTimeLeft <= 0.0f)
			{
				transform.localPosition = m_PreCameraShakePosition;
			}
		}
	}


	void Update()
	{
		if (m_CreditsOverride)
		{
			return;
		}
		// shake 
		ProcessCameraShake();

		// recreate the render target when the anti-aliasing setting changes
		if (m_RT.antiAliasing != LODManager.Instance().GetRenderTargetAntiAliasing())
		{
			CreateRenderTarget();
		}

		// block input from load screen to first camera update
		if (GameWorld.GetInstance().ShouldShowLoading())
		{
			return;
		}
		// The zoom is re-snapped once on the first frame after loading, because the world and its
		// buildings may not have existed at Start.
		if (m_IsFullyInitalised == false)
		{
			SnapResetZoom();
			m_IsFullyInitalised = true;
		}
		if (LODManager.Instance().GetPostEnabled() == false)
		{
			if (m_Camera.targetTexture != null)
			{
				m_Camera.targetTexture = null;
			}
		}
		else if (m_Camera.targetTexture != m_RT)
		{
			m_Camera.targetTexture = m_RT;
		}
		m_InputBlocked = false;
		// block input for cutscenes
		if (QuestManager.Instance().IsNonInteractiveMode())
		{
			m_InputBlocked = true;
		}
		if (MenuLayerLoadScreen.GetInstance().IsFullyHidden() == false)
		{
			m_InputBlocked = true;
		}

		// Touch polled once per frame
		GetTouchData();

		// have placement drag, dont use this logic
		if (GameWorld.GetInstance().GetDraggingBuilding() != null)
		{
			//placement box drag off the edge of the screen
			if (m_NumTouches > 0)
			{
				CameraUtils.ScreenEdgeDrag(m_Camera, m_TouchPlane, m_TouchData[0].position, 0.15f, 0.30f);
				m_DragMomentum = new Vector3();
				m_Zooming = false;
				m_Dragging = false;
				m_TwoFingerMode = false;
				m_PinchRotating = false;
				m_ResetCameraBearing = false;
			}
		}
		else
		{
			//normal camera control
			ProcessNormalMode();
			if (m_ResetCameraBearing)
			{
				RotateTowardsNorth(Time.deltaTime, 15.0f);
				float angle = GetViewBearing();
				// The 0.5 degree tolerance ends the reset. The proportional step only approaches
				// zero, so without this tolerance the flag would never clear.
				if (Mathf.Abs(angle) < 0.5f)
				{
					m_ResetCameraBearing = false;
				}
			}
		}
		// over zoom
		ProcessOverZoomReset();
		// clamp the camera frame and centre, the cps dont agree too often
		CameraUtils.ClampCameraViewByCentre(m_Camera, m_TouchPlane, m_MinViewX, m_MaxViewX, m_MinViewZ, m_MaxViewZ);
	}
	public Vector3 GetBuildingScreenSpaceDragOffset()
	{
		return m_BuildingDragScreenOffset;
	}

	public void SetOpenMenuArea(float left, float right, bool restrictCamera)
	{
		m_RestrictInputForOpenMenu = restrictCamera;
		m_OpenMenuBoundsL = left;
		m_OpenMenuBoundsR = right;
	}

	public void SnapResetZoom()
	{
		// default position screen space default
		Vector2 snapScreenPos = new Vector2(Screen.width, Screen.height) * 0.5f;

		Building building = GameWorld.GetInstance().FindBuildingByID("CampFire");
		if (building)
		{
			Vector3 buildingScreenPos = m_Camera.WorldToScreenPoint(building.transform.position);
			snapScreenPos.x = buildingScreenPos.x;
			snapScreenPos.y = buildingScreenPos.y;
			SetFocusOnLocation(true, building.transform.position, true);
		}

		m_Camera.fieldOfView = m_DefaultFOV;
		CameraUtils.ZoomPerspectiveCamera(m_Camera, m_TouchPlane, snapScreenPos, 0, m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot);
	}

	void LateUpdate()
	{
		if (m_CreditsOverride)
		{
			foreach (Camera camera in m_SlaveCameras)
			{
				CameraUtils.CloneCameraProperties(m_Camera, camera);
			}
			return;
		}

		// we may return early, clone refs
		if (GameWorld.GetInstance().ShouldShowLoading())
		{
			return;
		}

		//Cancel touches/intertia when a gui item is touched
		bool consumedByGUI = m_MenusHaveTouch ||
			InputManager.Instance().IsInputConsumed() ||
			DebugMenu.Instance().IsOpen() ||
			MenuRoot.Instance().IsPopupShown(null);

		if (consumedByGUI == false && m_InputBlocked == false)
		{
			if (m_TouchDownShouldCancelSelection)
			{
				//cancel selection
				if (m_TouchDownBuilding == null)
				{
					GameWorld.GetInstance().CancelCurrentSelection();
					m_TouchDownShouldCancelSelection = false;
				}
			}
		}
		//Non drag camera touch and select building
		if (consumedByGUI == false && m_InputBlocked == false)
		{
			// A tap is resolved on the frame all fingers are up. Only a touch that never became a
			// drag selects its building. The touch-down reference is then cleared either way.
			if (m_NumTouches == 0)
			{
				if (!m_Dragging && m_TouchDownBuilding != null)
				{
					//double check incase one was placed
					if (GameWorld.GetInstance().GetDraggingBuilding() == null)
					{
						GameWorld.GetInstance().OnCameraTapBuilding(m_TouchDownBuilding);
					}
				}
				else if (m_TouchDownShouldCancelSelection)
				{
					GameWorld.GetInstance().CancelCurrentSelection();
				}

				m_TouchDownShouldCancelSelection = false;
				m_TouchDownBuilding = null;
			}
		}

		if (consumedByGUI)
		{
			m_TouchDownShouldCancelSelection = false;
		}

		if (m_Dragging || m_PinchRotating || m_Zooming)
		{
			//drag and drop when dragged onto the menu
			if (GameWorld.GetInstance().GetDraggingBuilding() != null)
			{
				//cancel selection
				GameWorld.GetInstance().CancelCurrentSelection();
			}
		}

		//dragging menu item onto touchdown building
		if (GameWorld.GetInstance().GetDraggingBuilding() != null && m_TouchDownBuilding != null)
		{
			m_TouchDownBuilding = null;
		}

		//end of update
		//update additional cameras
		foreach (Camera camera in m_SlaveCameras)
		{
			CameraUtils.CloneCameraProperties(m_Camera, camera);
		}
		//update touch
		m_TouchPolledThisFrame = false;
		//input is resolved by this stage
		InputManager.Instance().UnConsumeInput();
		//touch is over
		if (m_MenusHaveTouch && m_NumTouches == 0)
		{
			m_MenusHaveTouch = false;
		}
	}
	public Camera GetCamera()
	{
		return m_Camera;
	}
	void ProcessOverZoomReset()
	{
		// Over-zoom easing waits while two fingers are down, so the player can hold the view past
		// the soft limits. Once released, the FOV eases back at a rate proportional to how deep
		// into the over-zoom band it is, with a floor of 1%. For example, FOV 9 in a 10-to-8 band
		// gives 0.5, so 35 * 0.5 = 17.5 degrees per second.
		if (!m_TwoFingerMode)
		{
			// overzoom
			if (m_Camera.fieldOfView < m_PreOverZoomMinFOV)
			{
				float distFromMin = m_PreOverZoomMinFOV - m_Camera.fieldOfView;
				float proportionToMin = distFromMin / (m_PreOverZoomMinFOV - m_minFOV);
				if (proportionToMin < 0.010f)
				{
					proportionToMin = 0.010f;
				}
				float fovResetDelta = m_OverZoomFOVResetSpeed * Time.deltaTime * proportionToMin;
				m_Camera.fieldOfView += fovResetDelta;
				// This clamp stops the FOV at the soft limit instead of overshooting it in one
				// large frame step.
				if (m_Camera.fieldOfView > m_PreOverZoomMinFOV)
				{
					m_Camera.fieldOfView = m_PreOverZoomMinFOV;
				}
			}
			else if (m_Camera.fieldOfView > m_PreOverZoomMaxFOV)
			{
				float distFromMax = m_Camera.fieldOfView - m_PreOverZoomMaxFOV;
				float proportionToMax = distFromMax / (m_maxFOV - m_PreOverZoomMaxFOV);
				if (proportionToMax < 0.010f)
				{
					proportionToMax = 0.010f;
				}
				float fovResetDelta = m_OverZoomFOVResetSpeed * Time.deltaTime * proportionToMax;
				m_Camera.fieldOfView -= fovResetDelta;
				if (m_Camera.fieldOfView < m_PreOverZoomMaxFOV)
				{
					m_Camera.fieldOfView = m_PreOverZoomMaxFOV;
				}
			}
		}
	}

	// Utility functions
	public Ray ScreenPointToRay(Vector2 screenPos)
	{
		return ScreenPointToRay(screenPos, m_Camera);
	}
	public static Ray ScreenPointToRay(Vector2 screenPos, Camera camera)
	{
		Vector2 rtPos = ScreenPosToRTPos(screenPos, camera);
		return camera.ScreenPointToRay(rtPos);
	}
	public static Vector2 ScreenPosToRTPos(Vector2 screenPos, Camera camera)
	{
		// Positions are mapped by ratio, because the camera may render to a buffer of a different
		// size than the screen.
		float xRatio = screenPos.x / Screen.width;
		float yRatio = screenPos.y / Screen.height;
		return new Vector2(xRatio * camera.pixelWidth, yRatio * camera.pixelHeight);
	}
	public static Vector2 RTPosToScreenPos(Vector2 rtPos, Camera camera)
	{
		float xRatio = rtPos.x / camera.pixelWidth;
		float yRatio = rtPos.y / camera.pixelHeight;
		return new Vector2(xRatio * Screen.width, yRatio * Screen.height);
	}
	public Building RayCastPick(Vector2 screenPos)
	{
		//do a ray cast pick
		Ray ray = ScreenPointToRay(screenPos);
		RaycastHit[] hits = Physics.RaycastAll(ray);

		//stage one - building colliders. these are removed when a building is being built
		for (int i = 0; i < hits.Length; i++)
		{
			if (hits[i].collider.gameObject != null)
			{
				Building building = hits[i].collider.gameObject.GetComponent<Building>();
				if (building != null)
				{
					if (building.IsPlacedInInvalidLocation())
					{
						// return invalid buildings
						return building;
					}
				}
				else if (hits[i].collider.gameObject.transform.parent != null && hits[i].collider.gameObject.transform.parent.gameObject != null)
				{
					building = hits[i].collider.gameObject.transform.parent.gameObject.GetComponent<Building>();
					if (building != null)
					{
						if (building.IsPlacedInInvalidLocation())
						{
							// return invalid buildings
							return building;
						}
					}
				}
			}
		}

		//stage two - padded placement collider
		for (int i = 0; i < hits.Length; i++)
		{
			if (hits[i].collider.gameObject != null)
			{
				FogOfWar fow = hits[i].collider.gameObject.GetComponent<FogOfWar>();
				if (fow != null)
				{
					// return null as no valid buildings in the location
					return null;
				}
			}
		}

		//stage three - other colliders
		//regular ray cast check, to get a different collider
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit))
		{
			FishingJetty jetty = hit.collider.gameObject.GetComponent<FishingJetty>();
			if (jetty != null)
			{
				jetty.OnTap();
			}

			RewardCrate crate = hit.collider.gameObject.GetComponent<RewardCrate>();
			if (crate != null)
			{
				//rewardcrate fails to trigger, then continue
				if (crate.OnTap())
				{
					return null;
				}
			}

			//stage two - tapping
			Building tapBuilding = hit.collider.gameObject.GetComponent<Building>();
			if (tapBuilding != null)
			{
				return tapBuilding;

			}
			else if (hit.collider.gameObject.transform.parent != null && hit.collider.gameObject.transform.parent.gameObject != null)
			{
				tapBuilding = hit.collider.gameObject.transform.parent.gameObject.GetComponent<Building>();
				if (tapBuilding != null)
				{
					return tapBuilding;
				}
			}
		}

		//failed to find building placement collider or raytrace, so use a euclid pick
		Vector3 touchPlaneHit = GameWorld.GetInstance().GetTerrainPosUnderTouch(screenPos);
		return GameWorld.GetInstance().GetBuildingAtWorldPos(touchPlaneHit);
	}
	//	Process inputs and apply controls to camera
	void ProcessNormalMode()
	{
		int numTouches = m_NumTouches;

		if (numTouches <= 0)
		{
			if (m_DragMomentum.magnitude > 0)
			{
				// Reduce drag momentum to 0 over time
				CameraUtils.ApplyMomentum(m_Camera, ref m_DragMomentum, m_MomentumReductionRate);
			}
		}

		//filter tapping menus, only for non-ongoing states, 
		if (m_Dragging == false && m_Zooming == false && m_PinchRotating == false && m_TwoFingerMode == false)
		{
			if (m_MenusHaveTouch)
			{
				numTouches = 0;
			}
			else
			{
				if (m_RestrictInputForOpenMenu)
				{
					// Any touch inside the open-menu column drops all input for this frame. This
					// filter applies only when no gesture is in progress, so a drag that slides
					// over the menu keeps going.
					for (int i = 0; i < numTouches; i++)
					{
						if (m_TouchData[i].position.x >= m_OpenMenuBoundsL && m_TouchData[i].position.x <= m_OpenMenuBoundsR)
						{
							// cancel all input in this frame
							numTouches = 0;
						}
					}
				}
			}
		}

		if (InputManager.Instance().IsInputConsumed() == false && m_InputBlocked == false && m_MenusHaveTouch == false)
		{
			//one finger gestures
			if (numTouches == 1)
			{
				// get raw data
				TouchData touch = m_TouchData[0];

				// touch down
				if (touch.touchThisFrame)
				{
					//pick up building timer
					m_TimeTouchDownWithoutDrag = 0.0f;

					// stage one, tapping building regardless
					if (GameWorld.GetInstance().GetDraggingBuilding() == null && m_TouchDownBuilding == null)
					{
						//pick the building down, otherwise do a scroll
						Building building = RayCastPick(m_TouchData[0].position);
						if (building != null)
						{
							//can be selected
							if (building.CanBeSelected())
							{
								m_TouchDownBuilding = building;
								m_DragSelectionRatio = 0.0f;
							}
						}
					}
				}
				if(m_Dragging == false)
				{
					m_TimeTouchDownWithoutDrag += Time.deltaTime;
					if (m_TouchDownBuilding != null)
					{
						if (m_TouchDownBuilding.CanBeMoved())
						{
							m_DragSelectionRatio = m_TimeTouchDownWithoutDrag / TOUCH_TIME_TO_ENTER_DRAG_MODE;
							//now picked up building
							if (m_TimeTouchDownWithoutDrag > TOUCH_TIME_TO_ENTER_DRAG_MODE)
							{
								m_TouchDownBuilding.StartMoveDrag();
								m_DragSelectionRatio = 0.0f;
								// The offset is stored between the building's screen position at
								// terrain height and the finger. The dragged building then keeps
								// its grip point instead of snapping its pivot under the finger.
								Vector3 buildingScreenSpace = m_TouchDownBuilding.transform.position;
								//match how the building is over the terrain, not the ground 0
								buildingScreenSpace.y = GameWorld.GetInstance().GetTerrainHeight(buildingScreenSpace.x, buildingScreenSpace.z);
								buildingScreenSpace = m_Camera.WorldToScreenPoint(buildingScreenSpace);
								// WorldToScreenPoint works in render-target pixels, while touch
								// positions are in screen pixels. The result is converted back
								// before subtracting.
								buildingScreenSpace = RTPosToScreenPos(buildingScreenSpace, m_Camera);
								m_BuildingDragScreenOffset = buildingScreenSpace - m_TouchData[0].position;
							}
						}
						else {
							m_DragSelectionRatio = 0.0f;
						}
					}
				}
				else
				{
					m_TimeTouchDownWithoutDrag = 0.0f;
					m_DragSelectionRatio = 0.0f;
				}

				if (touch.touchThisFrame || m_TwoFingerMode)
				{
					m_Dragging = false;
					m_TouchStartPos = touch.position;
					m_TimeTouchDownWithoutDrag = 0.0f;
				}
				else
				{
					// stage one, check if we should apply drag and drop modal
					Vector3 distance = m_TouchStartPos - touch.position;
					// Movement under m_MinDragPx (50px) still counts as a tap or hold. Once past
					// it, the start is reset to the current touch, so the camera does not jump by
					// the threshold distance.
					if (m_Dragging == false && distance.magnitude > m_MinDragPx)
					{
						m_Dragging = true;
						m_TouchStartPos = touch.position;

						// setup last and current frame touch with inital data
						m_CameraDragTouchPos = m_TouchStartPos;
						m_CameraDragTouchPosLastFrame = m_TouchStartPos;
					}
					else if (m_Dragging)
					{
						// smooth the drag by moving halfway towards the current touch each frame
						if (m_EnableCameraInertia)
						{
							// With inertia on, the drag point moves halfway toward the finger each
							// frame, which smooths out jittery touch samples.
							m_CameraDragTouchPos = Vector3.Lerp(m_CameraDragTouchPosLastFrame, touch.position, 0.5f);
							CameraUtils.DragCamera(m_Camera, m_TouchPlane, m_CameraDragTouchPos, m_CameraDragTouchPosLastFrame, ref m_DragMomentum, m_MomentumReductionRateDragging, m_MomentumAccumulationRate);
							m_CameraDragTouchPosLastFrame = m_CameraDragTouchPos;
						}
						else
						{
							CameraUtils.DragCamera(m_Camera, m_TouchPlane, touch.position, m_TouchStartPos, ref m_DragMomentum, m_MomentumReductionRateDragging, m_MomentumAccumulationRate);
						}
						m_TouchStartPos = touch.position;
						//no longer on building
						m_TouchDownBuilding = null;
					}
					else
					{
						// still apply drag momentum 
						CameraUtils.DragCamera(m_Camera, m_TouchPlane, m_TouchStartPos, m_TouchStartPos, ref m_DragMomentum, m_MomentumReductionRateDragging, m_MomentumAccumulationRate);
					}
				}

				m_Zooming = false;
				m_TwoFingerMode = false;
				m_PinchRotating = false;
			}

			//two finger gesture
			else if (numTouches == 2)
			{
				m_DragSelectionRatio = 0.0f;

				TouchData touch0 = m_TouchData[0];
				TouchData touch1 = m_TouchData[1];
				Vector3 delta = touch1.position - touch0.position;

				//zoom at center points
				Vector3 pfCenter = touch0.position + (delta * 0.5f);

				//for rotate, it's the angle between the two touches
				float angleFlat = MathUtils.GetBearing(delta);
				float angle = angleFlat * Mathf.Rad2Deg;

				//convert a two finger twist to a rotation.
				float angleDelta = angle - m_PinchZoomStartAngle;
				while (angleDelta < -180)
				{
					angleDelta += 360;
				}
				while (angleDelta > 180)
				{
					angleDelta -= 360;
				}

				// On the first two-finger frame there is no previous angle yet. The start angle is
				// seeded here and the twist is zeroed, so the view does not jump.
				if (m_TwoFingerMode == false)
				{
					m_PinchZoomStartAngle = angle;
					angleDelta = 0.0f;
				}


				// Detect zooming
				float deadZoneThreshold = 10.0f;
				// rotation threshold before rotating starts
				float rotDeadZoneThreshold = 7.0f;

				//if we are not rotating or moving, we cannot influence the touch down building
				m_TouchDownBuilding = null;

				// Detect rotating
				if (m_PinchRotating == false)
				{
					float rotDetect = Mathf.Abs(angleDelta);
					if (rotDetect > rotDeadZoneThreshold)
					{
						m_PinchRotating = true;
						m_ResetCameraBearing = false;
						m_PinchZoomStartAngle = angle;
					}
					angleDelta = 0;
				}

				// zoom
				float currentPinchZoomDistance = delta.magnitude * m_PinchZoomSpeed;

				// rotate
				if (m_PinchRotating)
				{
					m_ForwardYRot += angleDelta * m_TouchRotationSpeed;
					//Apply
					CameraUtils.ApplyCameraRotation(m_Camera, m_TouchPlane, pfCenter, m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot);
					// allow further arcing, if we dont reset a diagonal zoom will rotate
					m_PinchZoomStartAngle = angle;
				}
				// move
				if (m_Zooming)
				{
					//could be panning, zooming or bearing
					m_TouchDownBuilding = null;
					CameraUtils.ZoomPerspectiveCamera(m_Camera, m_TouchPlane, pfCenter, m_PinchZoomDist - currentPinchZoomDistance, m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot);

					// Update for next loop
					m_PinchZoomDist = currentPinchZoomDistance;
				}
				else
				{
					// detect change of two fingers closerr/further apart
					float zoomVsDrag = m_PinchZoomDist - currentPinchZoomDistance;
					if (Mathf.Abs(zoomVsDrag) > deadZoneThreshold)
					{
						m_PinchZoomDist = currentPinchZoomDistance;
						m_Zooming = true;
					}
				}

				// pan
				if (m_TwoFingerMode)
				{
					CameraUtils.DragCamera(m_Camera, m_TouchPlane, pfCenter, m_TouchStartPos, ref m_DragMomentum, m_MomentumReductionRateDragging, m_MomentumAccumulationRate);
				}

				m_TwoFingerMode = true;
				m_TouchStartPos = pfCenter;
			}

			// no touch data
			else
			{
				//check for any release data
				bool thisFrameReleasePresent = false;
				for (int ii = 0; ii < m_TouchData.Length; ii++)
				{
					if (m_TouchData[ii].releaseThisFrame)
					{
						thisFrameReleasePresent = true;
					}
				}

				//reset states this frame when no release, all touches ended
				if (thisFrameReleasePresent == false && numTouches <= 0)
				{
					m_Zooming = false;
					m_TwoFingerMode = false;
					m_Dragging = false;
					m_PinchRotating = false;
					m_TouchDownBuilding = null;
					m_DragSelectionRatio = 0.0f;
					m_BuildingDragScreenOffset = new Vector3();
				}
			}
		}

		if (m_SuppressAutoScroll == false)
		{
			ProcessAutoScroll();
		}
		//condition to start a cancel selection
		if (InputManager.Instance().IsInputConsumed() == false && m_InputBlocked == false)
		{
			if (GameWorld.GetInstance().GetSelectedBuilding() != null)
			{
				// A pending cancel is set when a gesture is under way, or when a single touch is
				// on something other than the selected building. LateUpdate acts on it once the
				// GUI has had its chance to consume the touch.
				if ((m_Dragging || m_Zooming || m_TwoFingerMode || m_PinchRotating) || (m_NumTouches == 1 && m_TouchDownBuilding != GameWorld.GetInstance().GetSelectedBuilding()))
				{
					m_TouchDownShouldCancelSelection = true;
				}
			}
		}
		// Mouse wheel zoom
		float deltaZoom = 0;
		float mouseZoom = Input.GetAxis("Mouse ScrollWheel");
		// Each scroll-wheel unit changes the zoom by 15. The call is made every frame, even with
		// zero delta, so the returned zoom ratio stays current.
		deltaZoom = -mouseZoom * 15f;

		m_ZoomRatio = CameraUtils.ZoomPerspectiveCamera(m_Camera, m_TouchPlane, Input.mousePosition, deltaZoom, m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot);
		SetAudioListenerHeight(m_ZoomRatio);
	}

	void ProcessAutoScroll()
	{
		// Check for a focus on char, this has priority
		if (MenuLayerHUDLevelUp.IsShowing())
		{
			return;
		}
		if (m_ShouldFocusOnLocation)
		{
			if (ScrollTowardsWorldPoint(m_FocusOnLocation) && m_ShouldFocusOnLocationAutoRelease)
			{
				m_ShouldFocusOnLocation = false;
			}
		}
		else if (m_FocusOnCharacter != null)
		{
			Vector3 focusPoint = m_FocusOnCharacter.transform.position;
			m_FocusOnCharacterReached = ScrollTowardsWorldPoint(focusPoint, true);
		}
		else if (m_FollowTargetTransform != null)
		{
			if (ScrollTowardsWorldPoint(m_FollowTargetTransform.position))
			{
				m_FollowTargetTransform = null;
			}
			SetMenusHasTouch();
		}
		else if (GameWorld.GetInstance().GetSelectedBuilding() != null)
		{
			bool isChanging = MenuRoot.Instance().IsChangingMenu();	// Only auto scroll when were not in transition
			if (isChanging == false)
			{
				//do offsets for tree menus
				if (GameWorld.GetInstance().GetSelectedBuilding().UseOffsetCameraWhenSelected())
				{
					string currMenuName = MenuRoot.Instance().GetCurrentMenuName();
					if (currMenuName == "Upgrade")
					{
						Vector3 pos = GameWorld.GetInstance().GetSelectedBuilding().transform.position;
						ScrollTowardsWorldPoint(pos, new Vector3(m_Camera.pixelWidth * 0.25f, 0.0f, 0.0f));
					}
					else
					{
						Vector3 pos = GameWorld.GetInstance().GetSelectedBuilding().transform.position;
						ScrollTowardsWorldPoint(pos, new Vector3(m_Camera.pixelWidth * -0.25f, 0.0f, 0.0f));
					}
				}
				else
				{
					Vector3 pos = GameWorld.GetInstance().GetSelectedBuilding().transform.position;
					ScrollTowardsWorldPoint(pos);
				}
			}
		}
	}
	//	Snap to characters
	public void CameraTrackTransform(Transform target)
	{
		m_FollowTargetTransform = target;
	}
	public float GetZoomRatio()
	{
		return m_ZoomRatio;
	}
	public void ResetCameraBearing()
	{
		m_ResetCameraBearing = true;
	}
	public void RotateTowardsNorth(float delta, float speed = 0.5f)
	{
		// As north, assume 0
		float angle = GetViewBearing();
		// GetViewBearing already wraps into [-180, 180], so with the current wrapping this branch
		// is never taken. Each frame, m_ForwardYRot moves by a fraction of the remaining angle, so
		// the rotation slows as it nears north.
		if (angle > 180)
		{
			m_ForwardYRot -= Time.deltaTime * angle * speed;
		}
		else
		{
			m_ForwardYRot += Time.deltaTime * angle * speed;
		}
		Vector2 pos = new Vector2(Screen.width, Screen.height) * 0.5f;
		CameraUtils.ApplyCameraRotation(m_Camera, m_TouchPlane, pos, m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot);
	}
	public float GetViewBearing()
	{
		// The bearing is measured relative to m_NorthYRot and wrapped into [-180, 180]. For
		// example, north 10 and forward 370 gives -360, which wraps to 0.
		float angle = m_NorthYRot - m_ForwardYRot;
		while (angle < -180)
		{
			angle += 360;
		}
		while (angle > 180)
		{
			angle -= 360;
		}
		return angle;
	}

	public bool ScrollTowardsWorldPoint(Vector3 wp, bool requireCentreLock = false)
	{
		return ScrollTowardsWorldPoint(wp, Vector3.zero, requireCentreLock);
	}
	/// <summary>
	/// Scrolls a step toward bringing wp to the screen centre plus screenOffset, in camera pixels.
	/// Returns true once the remaining distance is under 2.5% of the pixel height, e.g. under 27px
	/// at 1080px high. The caller must call it again each frame until that happens.
	/// </summary>
	public bool ScrollTowardsWorldPoint(Vector3 wp, Vector3 screenOffset, bool requireCentreLock = false)
	{
		// Locate in screen space
		Vector3 screenPos = m_Camera.WorldToScreenPoint(wp);

		// segment from building to screen centre
		Vector2 pixelsToMove = new Vector3(m_Camera.pixelWidth * 0.5f, m_Camera.pixelHeight * 0.5f, 0) + screenOffset - screenPos;
		// Without centre lock, each axis within 5% of the target snaps to zero. A target that is
		// already near the centre then doesn't creep, and the method can report arrival sooner.
		if (requireCentreLock == false)
		{
			// dont lock if within n%
			float percent = 0.05f;
			float xLockDistance = m_Camera.pixelWidth * percent;
			float yLockDistance = m_Camera.pixelHeight * percent;
			if (Mathf.Abs(pixelsToMove.x) < xLockDistance)
			{
				pixelsToMove.x = 0.0f;
			}
			if (Mathf.Abs(pixelsToMove.y) < yLockDistance)
			{
				pixelsToMove.y = 0.0f;
			}
		}

		// get movement distance in pixels
		float moveDistance = pixelsToMove.magnitude;

		// default walk speed
		float speedMultipler = 2.5f;

		// The base step is 2.5 screen heights per second, scaled by the frame time. At 1080px high
		// and 60 fps that is 1080 * 2.5 / 60 = 45px this frame.
		float stepPixels = m_Camera.pixelHeight * speedMultipler * Time.deltaTime;
		float fullSpeedDistance = m_Camera.pixelWidth;

		// shorter distances than the screen width scale the speed down, longer lengths we do full speed
		if (moveDistance < fullSpeedDistance)
		{
			// scale down walk distance
			stepPixels = stepPixels * (moveDistance / fullSpeedDistance);
		}
		// cap at full distance, dont overshoot
		if (stepPixels > moveDistance)
		{
			stepPixels = moveDistance;
		}

		// adjust vector to new desired pixels movement per second 
		pixelsToMove = pixelsToMove.normalized * stepPixels;

		// Due to how the camera elevation works, dragging camera really is a instaneous swipe of the building onto the centre of the screen, 
		// we want to move it onto centre and end
		Vector2 screenCentreDestination = new Vector2(m_Camera.pixelWidth * 0.5f, m_Camera.pixelHeight * 0.5f);
		//move it

		CameraUtils.DragCamera(m_Camera, m_TouchPlane, screenCentreDestination, screenCentreDestination - pixelsToMove, ref m_DragMomentum, m_MomentumReductionRate, m_MomentumAccumulationRate);

		// return whether its close enough to it's position to be on the centre
		return moveDistance < m_Camera.pixelHeight * 0.025f;
	}
	public Vector3 TouchPlaneRayCast(Vector3 touchPos)
	{
		Ray ray = ScreenPointToRay(touchPos);
		// If the ray misses the y=0 plane, Plane.Raycast gives a non-positive distance, and the
		// returned point will not lie on the ground.
		float distanceToPlane = 0;
		m_TouchPlane.Raycast(ray, out distanceToPlane);
		return ray.origin + ray.direction * distanceToPlane;
	}
	/// <summary>
	/// Camera and UI share a single poll each frame through this flag, so both see the same touch,
	/// press and release edges.
	/// </summary>
	public TouchData[] GetTouchData()
	{
		if (!m_TouchPolledThisFrame)
		{
			//poll once per frame
			m_TouchPolledThisFrame = true;
			m_NumTouches = InputUtils.PollTouchData(m_TouchData);
		}
		//guaranteed to return no more than 4
		return m_TouchData;
	}
	public void ResetTouchData()
	{
		for (int i = 0; i < m_TouchData.Length; i++)
		{
			m_TouchData[i].releaseThisFrame = false;
			m_TouchData[i].touchThisFrame = false;
		}
	}
	public int GetNumTouches()
	{
		GetTouchData();
		return m_NumTouches;
	}

	//the camera to follow other player cameras
	public void AddSlaveCamera(Camera camera)
	{
		m_SlaveCameras.Add(camera);
	}

	private void SetAudioListenerHeight(float ratio)
	{
		Vector3 listenerPos = m_AudioListenerObject.transform.localPosition;
		listenerPos.z = -10f + 45f * (1f - ratio);
		m_AudioListenerObject.transform.localPosition = listenerPos;
	}

	public void SetFocusOnCharacter(AICharacter ch)
	{
		m_FocusOnCharacterReached = false;
		m_FocusOnCharacter = ch;
		m_ShouldFocusOnLocation = false;
	}
	public void SetFocusOnLocation(bool shouldFocus)
	{
		m_ShouldFocusOnLocation = shouldFocus;
	}
	public void SetFocusOnLocation(bool focus, Vector3 worldPos, bool autoRelease = false)
	{
		m_FocusOnLocation = worldPos;
		m_ShouldFocusOnLocation = true;
		m_ShouldFocusOnLocationAutoRelease = autoRelease;
	}
	public float GetCurrentRotaion()
	{
		return m_ForwardYRot;
	}
	public bool FocusOnCharacterReached()
	{
		return (m_FocusOnCharacter != null && m_FocusOnCharacterReached == true);
	}
}
