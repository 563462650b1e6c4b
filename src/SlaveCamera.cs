/*
 * Registers this object's camera with the CameraController once one exists, retrying each frame
 * until then, and can copy the controller camera's render texture every frame.
 */
using UnityEngine;

public class SlaveCamera : MonoBehaviour 
{
	public bool m_UseControllersRT = false; //This cameras is used for the render texture.

	private bool m_Registered = false;
	
	public virtual void Update()
	{
		if(!m_Registered == true && CameraController.GetInstance() != null)
		{
			CameraController.GetInstance().AddSlaveCamera(GetComponent<Camera>());
			m_Registered = true;
		}

		if(m_UseControllersRT && CameraController.GetInstance() != null)
		{
			GetComponent<Camera>().targetTexture = CameraController.GetInstance().GetCamera().targetTexture;
		}
	}
}
