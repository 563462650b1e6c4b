// Stand-in for the Jet framework's CameraUtils: pan, momentum, zoom, rotation and bounds of a perspective camera over a ground plane.
using UnityEngine;

namespace Jet
{
	/// <summary>
	/// The camera looks down at the ground plane (the "touch plane"). Panning moves it parallel to
	/// the plane so the ground point under the finger stays under the finger. Zoom changes the field
	/// of view; the zoom ratio is 0 at minFOV (zoomed in) and 1 at maxFOV (zoomed out), and the
	/// pitch follows it from minPitch to maxPitch, with yaw forwardYRot. Zoom and rotation keep the
	/// ground point under the given screen position fixed. Momentum is in world units per second.
	/// </summary>
	public static class CameraUtils
	{
		private const float MIN_MOMENTUM = 0.01f;

		public static void DragCamera(Camera camera, Plane plane, Vector3 touchPos, Vector3 lastTouchPos, ref Vector3 momentum, float momentumReductionRate, float momentumAccumulationRate)
		{
			Vector3 move = new Vector3();
			Vector3 from;
			Vector3 to;
			if (GetPlanePoint(camera, plane, lastTouchPos, out from) && GetPlanePoint(camera, plane, touchPos, out to))
			{
				move = from - to;
			}
			camera.transform.position += move;

			float dt = Time.deltaTime;
			if (dt > 0.0f)
			{
				momentum = Vector3.Lerp(momentum, move / dt, Mathf.Clamp01(momentumAccumulationRate));
				momentum *= Mathf.Clamp01(1.0f - momentumReductionRate * dt);
			}
		}

		public static void ApplyMomentum(Camera camera, ref Vector3 momentum, float momentumReductionRate)
		{
			float dt = Time.deltaTime;
			camera.transform.position += momentum * dt;
			momentum *= Mathf.Clamp01(1.0f - momentumReductionRate * dt);
			if (momentum.magnitude < MIN_MOMENTUM)
			{
				momentum = new Vector3();
			}
		}

		/// <summary>Returns the zoom ratio after the change (0 zoomed in .. 1 zoomed out).</summary>
		public static float ZoomPerspectiveCamera(Camera camera, Plane plane, Vector3 screenPos, float zoomDelta, float minFOV, float maxFOV, float minPitch, float maxPitch, float forwardYRot)
		{
			float fov = Mathf.Clamp(camera.fieldOfView + zoomDelta, minFOV, maxFOV);
			float ratio = GetZoomRatio(fov, minFOV, maxFOV);
			Quaternion rotation = Quaternion.Euler(Mathf.Lerp(minPitch, maxPitch, ratio), forwardYRot, 0.0f);
			SetViewKeepingPoint(camera, plane, screenPos, fov, rotation);
			return ratio;
		}

		public static void ApplyCameraRotation(Camera camera, Plane plane, Vector3 screenPos, float minFOV, float maxFOV, float minPitch, float maxPitch, float forwardYRot)
		{
			float ratio = GetZoomRatio(camera.fieldOfView, minFOV, maxFOV);
			Quaternion rotation = Quaternion.Euler(Mathf.Lerp(minPitch, maxPitch, ratio), forwardYRot, 0.0f);
			SetViewKeepingPoint(camera, plane, screenPos, camera.fieldOfView, rotation);
		}

		/// <summary>Moves the camera so the ground point at the view centre lies inside the bounds.</summary>
		public static void ClampCameraViewByCentre(Camera camera, Plane plane, float minX, float maxX, float minZ, float maxZ)
		{
			Vector3 centre;
			if (!GetPlanePoint(camera, plane, new Vector3(camera.pixelWidth * 0.5f, camera.pixelHeight * 0.5f, 0.0f), out centre))
			{
				return;
			}
			Vector3 clamped = new Vector3(Mathf.Clamp(centre.x, minX, maxX), centre.y, Mathf.Clamp(centre.z, minZ, maxZ));
			camera.transform.position += clamped - centre;
		}

		/// <summary>
		/// A touch within edgeSize (fraction of the screen) of an edge scrolls the view that way, up
		/// to speed screen heights per second at the very edge.
		/// </summary>
		public static void ScreenEdgeDrag(Camera camera, Plane plane, Vector3 touchPos, float edgeSize, float speed)
		{
			float width = Screen.width;
			float height = Screen.height;
			Vector3 direction = new Vector3(EdgeDepth(touchPos.x, width * edgeSize, width), EdgeDepth(touchPos.y, height * edgeSize, height), 0.0f);
			if (direction.x == 0.0f && direction.y == 0.0f)
			{
				return;
			}

			Vector3 centre = new Vector3(width * 0.5f, height * 0.5f, 0.0f);
			Vector3 target = centre + direction * (speed * height * Time.deltaTime);
			Vector3 centreWorld;
			Vector3 targetWorld;
			if (GetPlanePoint(camera, plane, centre, out centreWorld) && GetPlanePoint(camera, plane, target, out targetWorld))
			{
				camera.transform.position += targetWorld - centreWorld;
			}
		}

		public static void CloneCameraProperties(Camera source, Camera target)
		{
			if (source == null || target == null)
			{
				return;
			}
			target.transform.position = source.transform.position;
			target.transform.rotation = source.transform.rotation;
			target.fieldOfView = source.fieldOfView;
			target.nearClipPlane = source.nearClipPlane;
			target.farClipPlane = source.farClipPlane;
		}

		private static float GetZoomRatio(float fov, float minFOV, float maxFOV)
		{
			if (maxFOV <= minFOV)
			{
				return 0.0f;
			}
			return Mathf.Clamp01((fov - minFOV) / (maxFOV - minFOV));
		}

		/// <summary>-1..0 inside the low edge band, 0..1 inside the high one, 0 elsewhere.</summary>
		private static float EdgeDepth(float pos, float band, float size)
		{
			if (band <= 0.0f)
			{
				return 0.0f;
			}
			if (pos < band)
			{
				return -Mathf.Clamp01((band - pos) / band);
			}
			if (pos > size - band)
			{
				return Mathf.Clamp01((pos - (size - band)) / band);
			}
			return 0.0f;
		}

		private static void SetViewKeepingPoint(Camera camera, Plane plane, Vector3 screenPos, float fov, Quaternion rotation)
		{
			Vector3 before;
			bool hadPoint = GetPlanePoint(camera, plane, screenPos, out before);

			camera.fieldOfView = fov;
			camera.transform.rotation = rotation;

			Vector3 after;
			if (hadPoint && GetPlanePoint(camera, plane, screenPos, out after))
			{
				camera.transform.position += before - after;
			}
		}

		private static bool GetPlanePoint(Camera camera, Plane plane, Vector3 screenPos, out Vector3 point)
		{
			Ray ray = camera.ScreenPointToRay(screenPos);
			float distance;
			if (plane.Raycast(ray, out distance) && distance > 0.0f)
			{
				point = ray.origin + ray.direction * distance;
				return true;
			}
			point = new Vector3();
			return false;
		}
	}
}
