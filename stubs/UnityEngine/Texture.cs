// Stand-in for the Unity engine's textures (Texture, Texture2D, RenderTexture): sizes and pixels held in memory; nothing is drawn.
namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;
        TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public TextureWrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;
        TextureFormat m_Format = TextureFormat.RGBA32;

        // For blank placeholders (Resources.Load makes these by reflection): one white pixel.
        public Texture2D() : this(1, 1)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The mipmap argument is ignored and only one level of pixels is kept, whereas Unity
        /// builds a mip chain when it is true. Pixels also keep full colour whatever the format,
        /// while Unity's Alpha8, for one, keeps alpha only.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_Width = width;
            m_Height = height;
            m_Format = format;
            m_Pixels = new Color[width * height];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = Color.white;
            }
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            else
            {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            }
            return y * m_Width + x;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (m_Pixels.Length == 0) return;
            m_Pixels[Index(x, y)] = color;
        }

        // Row by row from the bottom left, as Unity's.
        public Color[] GetPixels()
        {
            return (Color[])m_Pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length)
            {
                throw new System.ArgumentException("Array size must be at least width*height");
            }
            m_Pixels = (Color[])colors.Clone();
        }

        // Nothing to upload in this stand-in.
        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        int m_Depth;
        int m_AntiAliasing = 1;

        // For blank placeholders (Resources.Load makes these by reflection).
        public RenderTexture() : this(256, 256, 0)
        {
        }

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            m_Depth = depth;
        }

        public int depth { get { return m_Depth; } set { m_Depth = value; } }
        public int antiAliasing { get { return m_AntiAliasing; } set { m_AntiAliasing = value; } }
    }
}
