// The example host: does the engine's part. It creates the Game object and runs frames.
// Usage: dotnet run --project host -- [frames | <seconds>s]   (default 600 frames, 30 frames a second)
using System;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		string arg = args.Length > 0 ? args[0] : "600";
		int frames = arg.EndsWith("s") ? (int)Math.Round(float.Parse(arg.TrimEnd('s')) / EngineHost.StepSeconds) : int.Parse(arg);

		new GameObject("Game").AddComponent<Game>();
		EngineHost.Step(frames);
		Console.WriteLine("[Host] ran " + frames + " frames; world loaded: " + GameWorld.GetInstance().IsFullyLoaded());
	}
}
