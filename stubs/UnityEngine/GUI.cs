// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUISkin, GUIStyle): holds style values; draws nothing.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public class GUIStyle
    {
        TextAnchor m_Alignment = TextAnchor.UpperLeft;
        int m_FontSize;

        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
    }

    public sealed class GUISkin : Object
    {
        GUIStyle m_Label = new GUIStyle();

        public GUIStyle label { get { return m_Label; } set { m_Label = value; } }
    }

    public class GUI
    {
        static GUISkin s_Skin;

        public static GUISkin skin
        {
            get
            {
                if (s_Skin == null)
                {
                    s_Skin = new GUISkin();
                }
                return s_Skin;
            }
            set { s_Skin = value; }
        }

        /// <summary>
        /// This method is empty here, so nothing is drawn and no OnGUI pass is required, whereas
        /// Unity draws the texture and rejects GUI calls made outside OnGUI.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static void Label(Rect position, string text)
        {
        }
    }
}
