// Stand-in for the Unity engine's NavMeshObstacle (Unity 5.3: namespace UnityEngine): holds its settings; no navigation mesh exists.
namespace UnityEngine
{
    public sealed class NavMeshObstacle : Behaviour
    {
        bool m_Carving;
        Vector3 m_Center = Vector3.zero;
        Vector3 m_Size = Vector3.one;

        public bool carving { get { return m_Carving; } set { m_Carving = value; } }
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
    }
}
