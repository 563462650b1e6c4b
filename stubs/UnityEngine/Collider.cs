// Stand-in for the Unity engine's colliders: shapes whose world-space bounds Physics ray casts test.
namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        // World-space axis-aligned bounds.
        public Bounds bounds { get { return WorldBounds(LocalBounds()); } }

        internal virtual Bounds LocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.one);
        }

        /// <summary>
        /// This is worked out whether or not the collider is enabled or its object active; Unity
        /// reports an empty box for a disabled collider or an inactive object.
        /// </summary>
        internal Bounds WorldBounds(Bounds local)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 c = m.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            Vector3 worldExtents = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            Bounds b = new Bounds(c, Vector3.zero);
            b.extents = worldExtents;
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override Bounds LocalBounds()
        {
            return new Bounds(m_Center, m_Size);
        }
    }
}
