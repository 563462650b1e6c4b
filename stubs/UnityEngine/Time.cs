// Stand-in for the Unity engine's Time: a fixed step per frame set by the host (EngineHost.StepSeconds).
namespace UnityEngine
{
	public class Time
	{
		static float s_Time;
		static float s_UnscaledTime;
		static float s_DeltaTime = EngineHost.StepSeconds;
		static float s_UnscaledDeltaTime = EngineHost.StepSeconds;
		static float s_TimeScale = 1.0f;
		static int s_FrameCount;

		public static float time
		{
			get { return s_Time; }
		}

		public static float timeSinceLevelLoad
		{
			get { return s_Time; }
		}

		public static float deltaTime
		{
			get { return s_DeltaTime; }
		}

		// Follows the frame step, not the wall clock, so runs are repeatable.
		public static float realtimeSinceStartup
		{
			get { return s_UnscaledTime; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value; }
		}

		public static int frameCount
		{
			get { return s_FrameCount; }
		}

		internal static void BeginFrame(float step)
		{
			s_FrameCount++;
			s_UnscaledDeltaTime = step;
			s_DeltaTime = step * s_TimeScale;
			s_UnscaledTime += step;
			s_Time += s_DeltaTime;
		}

		internal static void Reset()
		{
			s_Time = 0.0f;
			s_UnscaledTime = 0.0f;
			s_TimeScale = 1.0f;
			s_DeltaTime = EngineHost.StepSeconds;
			s_UnscaledDeltaTime = EngineHost.StepSeconds;
			s_FrameCount = 0;
		}
	}
}
