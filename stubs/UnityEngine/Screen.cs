// Stand-in for the Unity engine's Screen: a fixed size (1024x768 unless the host calls SetResolution).
namespace UnityEngine
{
	public class Screen
	{
		static int s_Width = 1024;
		static int s_Height = 768;

		public static int width
		{
			get { return s_Width; }
		}

		public static int height
		{
			get { return s_Height; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_Width = width;
			s_Height = height;
		}
	}
}
