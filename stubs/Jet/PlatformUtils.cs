// Stand-in for the Jet framework's PlatformUtils: resource loading through Resources.Load and the system clock.
using System;
using System.Diagnostics;

public static class PlatformUtils
{
	private static readonly DateTime s_EpochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	private static readonly Stopwatch s_DebugClock = Stopwatch.StartNew();

	public static UnityEngine.Object LoadResource(string path)
	{
		return UnityEngine.Resources.Load(path);
	}

	public static UnityEngine.Object LoadResource(string path, Type type)
	{
		return UnityEngine.Resources.Load(path, type);
	}

	/// <summary>Whole seconds since GetEpochStart() (1970-01-01 00:00 UTC).</summary>
	public static int GetSystemTime()
	{
		return (int)(DateTime.UtcNow - s_EpochStart).TotalSeconds;
	}

	/// <summary>The current time (UTC), to the second, matching GetSystemTime().</summary>
	public static DateTime GetTime()
	{
		return s_EpochStart.AddSeconds(GetSystemTime());
	}

	public static DateTime GetEpochStart()
	{
		return s_EpochStart;
	}

	/// <summary>Seconds from a monotonic clock, for timing code.</summary>
	public static double GetDebugTime()
	{
		return s_DebugClock.Elapsed.TotalSeconds;
	}
}
