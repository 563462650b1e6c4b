// Stand-in for the Unity engine's Mesh and MeshFilter: vertex data held in memory, bounds computed from the vertices.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        Color[] m_Colors = new Color[0];
        int[] m_Triangles = new int[0];
        Bounds m_Bounds;

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set { m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; }
        }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; }
        }


        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public void Clear(bool keepVertexLayout = true)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_UV = new Vector2[0];
            m_Colors = new Color[0];
            m_Triangles = new int[0];
            m_Bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                b.Encapsulate(m_Vertices[i]);
            }
            m_Bounds = b;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;

        // Unity hands out an instance of the shared mesh here; meshes are plain data in this stand-in, so it is the same one.
        public Mesh mesh { get { return m_Mesh; } set { m_Mesh = value; } }
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }
}
