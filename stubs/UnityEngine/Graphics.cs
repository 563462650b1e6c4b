// Stand-in for the Unity engine's Graphics: immediate mesh drawing, which draws nothing here.
namespace UnityEngine
{
    public sealed class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
        }
    }
}
