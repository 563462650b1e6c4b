// Stand-in for the Jet framework's MenuControllers: the menus' own copy of this frame's touches.
using UnityEngine;

namespace Jet.Menus
{
	/// <summary>
	/// Touch slots polled through Jet.InputUtils once per frame (on the first call of the frame),
	/// separately from the camera's, so both see the same press and release edges. Positions are
	/// screen pixels.
	/// </summary>
	public static class MenuControllers
	{
		private static TouchData[] s_Touches = NewTouches();
		private static int s_PolledFrame = -1;

		static MenuControllers()
		{
			EngineHost.OnReset += () =>
			{
				s_Touches = NewTouches();
				s_PolledFrame = -1;
			};
		}

		public static TouchData GetTouchData(int index)
		{
			if (s_PolledFrame != Time.frameCount)
			{
				s_PolledFrame = Time.frameCount;
				Jet.InputUtils.PollTouchData(s_Touches);
			}
			return s_Touches[index];
		}

		private static TouchData[] NewTouches()
		{
			TouchData[] touches = new TouchData[4];
			for (int i = 0; i < touches.Length; i++)
			{
				touches[i] = new TouchData();
			}
			return touches;
		}
	}
}
