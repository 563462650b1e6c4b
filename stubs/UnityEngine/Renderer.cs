// Stand-in for the Unity engine's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer): enabled state and materials; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        static Material s_DefaultMaterial;

        bool m_Enabled = true;
        Material[] m_Materials;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        // Art is never shipped, so a renderer with no material starts with one default material.
        Material[] Slots()
        {
            if (m_Materials == null || m_Materials.Length == 0)
            {
                if (s_DefaultMaterial == null)
                {
                    s_DefaultMaterial = new Material(Shader.Find("Standard"));
                    s_DefaultMaterial.name = "Default-Material";
                }
                m_Materials = new Material[] { s_DefaultMaterial };
            }
            return m_Materials;
        }

        // As Unity: reading gives this renderer's own copy of the material ("<name> (Instance)").
        Material Instance(int slot)
        {
            Material[] slots = Slots();
            Material m = slots[slot];
            if (m != null && m.m_Owner != this)
            {
                Material copy = new Material(m);
                copy.name = m.name + " (Instance)";
                copy.m_Owner = this;
                slots[slot] = copy;
                m = copy;
            }
            return m;
        }

        public Material material
        {
            get { return Instance(0); }
            set { Slots()[0] = value; }
        }

        public Material[] materials
        {
            get
            {
                Material[] slots = Slots();
                Material[] result = new Material[slots.Length];
                for (int i = 0; i < slots.Length; i++)
                {
                    result[i] = Instance(i);
                }
                return result;
            }
            set { m_Materials = value != null ? (Material[])value.Clone() : null; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])Slots().Clone(); }
        }

        // World-space bounds of the mesh on the same object (a point at the object's position when there is none).
        public Bounds bounds
        {
            get
            {
                Mesh mesh = LocalMesh();
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Bounds local = mesh.bounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 e = local.extents;
                Bounds b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                b.extents = new Vector3(
                    Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                    Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                    Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
                return b;
            }
        }

        internal virtual Mesh LocalMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Mesh m_SharedMesh;

        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }

        internal override Mesh LocalMesh()
        {
            return m_SharedMesh;
        }
    }

    /// <summary>
    /// A LineRenderer here gets its bounds as the base class does: from a MeshFilter on its object,
    /// or else a point at its position. In Unity they enclose the line's points.
    /// </summary>
    public class LineRenderer : Renderer
    {
    }
}
