// Stand-in for the Unity engine's Physics: ray casts against the world-space bounds of enabled colliders on active objects.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        Collider m_Collider;
        Vector3 m_Point;
        Vector3 m_Normal;
        float m_Distance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    public struct LayerMask
    {
        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }
    }

    public class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = CastAll(origin, direction, maxDistance, layerMask);
            if (hits.Count == 0)
            {
                hitInfo = new RaycastHit();
                return false;
            }
            hitInfo = hits[0];
            return true;
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(ray.origin, ray.direction, maxDistance, layerMask).ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(origin, direction, maxDistance, layerMask).ToArray();
        }

        // Every hit, nearest first. As in Unity, a collider whose bounds hold the ray's origin is not hit.
        static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f)
            {
                return hits;
            }
            Object[] colliders = Object.FindObjectsOfType(typeof(Collider));
            foreach (Object o in colliders)
            {
                Collider c = o as Collider;
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (((1 << c.gameObject.layer) & layerMask) == 0)
                {
                    continue;
                }
                Bounds b = c.bounds;
                float enter;
                Vector3 normal;
                if (!b.RayEnter(origin, dir, out enter, out normal))
                {
                    continue;
                }
                if (enter < 0f || enter > maxDistance)
                {
                    continue;
                }
                hits.Add(new RaycastHit(c, origin + dir * enter, normal, enter));
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
    }
}
