// Stand-in for the Unity engine's colliders and Rigidbody: shapes whose world-space bounds Physics ray casts test.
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

    public class SphereCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override Bounds LocalBounds()
        {
            return new Bounds(m_Center, Vector3.one * (m_Radius * 2f));
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Radius = 0.5f;
        float m_Height = 2f;
        int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        // 0, 1, 2: the X, Y or Z axis.
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        internal override Bounds LocalBounds()
        {
            Vector3 size = Vector3.one * (m_Radius * 2f);
            size[Mathf.Clamp(m_Direction, 0, 2)] = Mathf.Max(m_Height, m_Radius * 2f);
            return new Bounds(m_Center, size);
        }
    }

    public class MeshCollider : Collider
    {
        Mesh m_SharedMesh;
        bool m_Convex;

        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }
        public bool convex { get { return m_Convex; } set { m_Convex = value; } }

        // The mesh's bounds, or a unit box when there is no mesh (art is never shipped).
        internal override Bounds LocalBounds()
        {
            if (m_SharedMesh != null)
            {
                return m_SharedMesh.bounds;
            }
            return new Bounds(Vector3.zero, Vector3.one);
        }
    }

    public class Rigidbody : Component
    {
        float m_Mass = 1f;
        bool m_IsKinematic;
        bool m_UseGravity = true;
        Vector3 m_Velocity;

        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
    }
}
