// Stand-in for the Unity engine's Material and Shader: named shader and property values kept in dictionaries; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        public Shader()
        {
        }

        // A shader object of that name (the same object for the same name).
        public static Shader Find(string name)
        {
            // Any name gives a shader here, created on first request and cached, whereas Unity
            // returns null when no shader of that name is available.
            Shader shader;
            if (!s_Shaders.TryGetValue(name, out shader))
            {
                shader = new Shader();
                shader.name = name;
                s_Shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        Shader m_Shader;
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> m_TextureOffsets = new Dictionary<string, Vector2>();
        // The renderer that made this material as its own instance (Renderer.material), if any.
        internal Renderer m_Owner;

        // For blank placeholders (Resources.Load makes these by reflection).
        public Material()
        {
            // Unity has no public parameterless Material constructor, and this one gives the
            // material the shader named Standard.
            m_Shader = Shader.Find("Standard");
        }

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        public Material(Material source)
        {
            CopyPropertiesFromMaterial(source);
            m_Shader = source.m_Shader;
            name = source.name;
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        public void SetColor(string propertyName, Color color) { m_Colors[propertyName] = color; }

        public Color GetColor(string propertyName)
        {
            Color c;
            return m_Colors.TryGetValue(propertyName, out c) ? c : new Color(1f, 1f, 1f, 1f);
        }

        public void SetTexture(string propertyName, Texture texture) { m_Textures[propertyName] = texture; }

        public Texture GetTexture(string propertyName)
        {
            Texture t;
            return m_Textures.TryGetValue(propertyName, out t) ? t : null;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset) { m_TextureOffsets[propertyName] = offset; }

        public Vector2 GetTextureOffset(string propertyName)
        {
            Vector2 v;
            return m_TextureOffsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Colors = new Dictionary<string, Color>(mat.m_Colors);
            m_Textures = new Dictionary<string, Texture>(mat.m_Textures);
            m_TextureOffsets = new Dictionary<string, Vector2>(mat.m_TextureOffsets);
        }
    }
}
