// Stand-in for the Unity engine's Light: holds its settings; lights nothing.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        float m_Intensity = 1f;
        Color m_Color = Color.white;
        float m_Range = 10f;

        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
    }
}
