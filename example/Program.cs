// The start: runs the game as Unity would (Host), until it quits or a time limit, then prints the log and
// the texts on screen. Argument: the number of frames (60 a simulated second), 3600 by default.
using System;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = 3600;
		int n;
		if (args.Length > 0 && int.TryParse(args[0], out n)) {
			frames = n;
		}
		Host.Start();
		int run = Host.Run(frames);
		bool tables = ResourceManager.Instance != null && ResourceManager.Instance.IsInitialized();
		Console.WriteLine("== log (" + run + " frames, scene " + Host.SceneName + ", tables " + (tables ? "loaded" : "not loaded") + (Host.IsQuit ? ", quit" : "") + ")");
		foreach (string line in Host.Log) {
			Console.WriteLine(line);
		}
		Console.WriteLine("== on screen");
		foreach (string text in Host.ScreenTexts()) {
			Console.WriteLine(text);
		}
		return 0;
	}
}
