// Stand-in for the Unity engine's Camera: perspective/orthographic projection from its transform and the screen size.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float m_FieldOfView = 60f;
        float m_NearClipPlane = 0.3f;
        float m_FarClipPlane = 1000f;
        bool m_Orthographic = false;
        float m_OrthographicSize = 5f;
        float m_Aspect = 0f;
        bool m_AspectSet = false;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        RenderTexture m_TargetTexture;
        float m_Depth = 0f;

        // The enabled camera tagged "MainCamera", else the first enabled camera; null when there is none.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in allCameras)
                {
                    if (c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                    // Falling back to the first enabled camera is this stub's own doing; Unity
                    // returns null when no enabled camera is tagged MainCamera.
                    if (first == null)
                    {
                        first = c;
                    }
                }
                return first;
            }
        }

        // Enabled cameras on active objects.
        public static Camera[] allCameras
        {
            get
            {
                Object[] found = FindObjectsOfType(typeof(Camera));
                System.Collections.Generic.List<Camera> cameras = new System.Collections.Generic.List<Camera>();
                foreach (Object o in found)
                {
                    Camera c = o as Camera;
                    if (c != null && c.isActiveAndEnabled)
                    {
                        cameras.Add(c);
                    }
                }
                return cameras.ToArray();
            }
        }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        // Normalised viewport rect of the render target.
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }

        public Rect pixelRect
        {
            get
            {
                float w = TargetWidth();
                float h = TargetHeight();
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
            set
            {
                float w = TargetWidth();
                float h = TargetHeight();
                m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        // Width over height of the pixel rect unless set.
        public float aspect
        {
            get
            {
                if (m_AspectSet) return m_Aspect;
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set
            {
                m_Aspect = value;
                m_AspectSet = true;
            }
        }

        float TargetWidth()
        {
            return m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
        }

        float TargetHeight()
        {
            return m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
        }


        // Viewport (0..1 from the bottom left) to the camera's local frame (+z forward) at view depth z.
        Vector3 ViewportToLocal(Vector3 viewport)
        {
            float ndcX = viewport.x * 2f - 1f;
            float ndcY = viewport.y * 2f - 1f;
            if (m_Orthographic)
            {
                return new Vector3(ndcX * m_OrthographicSize * aspect, ndcY * m_OrthographicSize, viewport.z);
            }
            float tanHalf = Mathf.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f);
            return new Vector3(ndcX * tanHalf * aspect * viewport.z, ndcY * tanHalf * viewport.z, viewport.z);
        }

        Vector3 LocalToViewport(Vector3 local)
        {
            float ndcX;
            float ndcY;
            if (m_Orthographic)
            {
                ndcX = local.x / (m_OrthographicSize * aspect);
                ndcY = local.y / m_OrthographicSize;
            }
            else
            {
                float tanHalf = Mathf.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f);
                ndcX = local.x / (local.z * tanHalf * aspect);
                ndcY = local.y / (local.z * tanHalf);
            }
            return new Vector3((ndcX + 1f) * 0.5f, (ndcY + 1f) * 0.5f, local.z);
        }

        Vector3 WorldToLocal(Vector3 position)
        {
            return Quaternion.Inverse(transform.rotation) * (position - transform.position);
        }

        Vector3 LocalToWorld(Vector3 local)
        {
            return transform.position + transform.rotation * local;
        }

        Vector3 ScreenToViewport(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        Vector3 ViewportToScreen(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        // z is the distance in front of the camera along its view.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            return LocalToViewport(WorldToLocal(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreen(WorldToViewportPoint(position));
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return LocalToWorld(ViewportToLocal(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewport(position));
        }

        // The ray starts on the near clip plane, as Unity's.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 nearLocal = ViewportToLocal(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 origin = LocalToWorld(nearLocal);
            Vector3 direction;
            if (m_Orthographic)
            {
                direction = transform.rotation * Vector3.forward;
            }
            else
            {
                direction = transform.rotation * nearLocal;
            }
            return new Ray(origin, direction);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewport(position));
        }
    }
}
