// Stand-in for the Unity engine's Bounds: an axis-aligned box (center and extents).
namespace UnityEngine
{
    public struct Bounds
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
        public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
        public Vector3 min { get { return m_Center - m_Extents; } set { SetMinMax(value, max); } }
        public Vector3 max { get { return m_Center + m_Extents; } set { SetMinMax(min, value); } }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.center - bounds.extents);
            Encapsulate(bounds.center + bounds.extents);
        }

        public void Expand(float amount)
        {
            amount *= 0.5f;
            m_Extents += new Vector3(amount, amount, amount);
        }

        public void Expand(Vector3 amount)
        {
            m_Extents += amount * 0.5f;
        }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public bool IntersectRay(Ray ray)
        {
            float distance;
            return IntersectRay(ray, out distance);
        }

        // Distance along the ray to where it enters the box (negative when the origin is inside).
        public bool IntersectRay(Ray ray, out float distance)
        {
            Vector3 normal;
            return RayEnter(ray.origin, ray.direction, out distance, out normal);
        }

        // Slab test. Gives the entry distance and the normal of the face entered.
        internal bool RayEnter(Vector3 origin, Vector3 direction, out float enter, out Vector3 normal)
        {
            float tNear = float.NegativeInfinity;
            float tFar = float.PositiveInfinity;
            normal = Vector3.zero;
            Vector3 lo = min;
            Vector3 hi = max;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis];
                float d = direction[axis];
                if (Mathf.Abs(d) < 1E-12f)
                {
                    if (o < lo[axis] || o > hi[axis])
                    {
                        enter = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[axis] - o) / d;
                float t2 = (hi[axis] - o) / d;
                float faceSign = -1f;
                if (t1 > t2)
                {
                    float t = t1; t1 = t2; t2 = t;
                    faceSign = 1f;
                }
                if (t1 > tNear)
                {
                    tNear = t1;
                    normal = Vector3.zero;
                    normal[axis] = faceSign;
                }
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar)
                {
                    enter = 0f;
                    return false;
                }
            }
            if (tFar < 0f)
            {
                enter = 0f;
                return false;
            }
            enter = tNear;
            return true;
        }

        public static bool operator ==(Bounds lhs, Bounds rhs) { return lhs.center == rhs.center && lhs.extents == rhs.extents; }
        public static bool operator !=(Bounds lhs, Bounds rhs) { return !(lhs == rhs); }

        public override bool Equals(object other)
        {
            if (!(other is Bounds)) return false;
            Bounds b = (Bounds)other;
            return center.Equals(b.center) && extents.Equals(b.extents);
        }

        public override int GetHashCode() { return center.GetHashCode() ^ (extents.GetHashCode() << 2); }

        public override string ToString()
        {
            return string.Format("Center: {0}, Extents: {1}", m_Center, m_Extents);
        }
    }
}
