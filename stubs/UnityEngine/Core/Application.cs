// Part of the Unity stand-in (core): Application, QualitySettings, Screen, Time, Debug, Input (settable touches),
// SceneManagement. Host-set values: version, dataPath, persistentDataPath, Screen size, touches.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		static string s_dataPath, s_persistentDataPath;

		/// <summary>Set by the host (the game's version string).</summary>
		public static string version { get; set; } = "1.0";
		/// <summary>The installed package's identifier (this is not the maker's package).</summary>
		public static string identifier { get; } = "com.example.haniworld";
		[Obsolete] public static string bundleIdentifier { get { return identifier; } }

		/// <summary>The game's Assets folder: the repo's src/Assets found upward from the program (or the working directory), unless the host sets it.</summary>
		public static string dataPath
		{
			get
			{
				if (s_dataPath == null)
				{
					foreach (string start in new string[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
						for (DirectoryInfo d = new DirectoryInfo(start); d != null && s_dataPath == null; d = d.Parent)
							if (Directory.Exists(Path.Combine(d.FullName, "src", "Assets"))) s_dataPath = Path.Combine(d.FullName, "src", "Assets");
					if (s_dataPath == null) s_dataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
				}
				return s_dataPath;
			}
			// Unity's dataPath is read-only; this setter exists only in this stub.
			set { s_dataPath = value; }
		}

		/// <summary>Where PlayerPrefs and saved data live; a folder under the system temp dir unless the host sets it.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null) s_persistentDataPath = Path.Combine(Path.GetTempPath(), "haniworld-persistent");
				Directory.CreateDirectory(s_persistentDataPath);
				return s_persistentDataPath;
			}
			// Unity's persistentDataPath is read-only; only this stub lets the host set it.
			set { s_persistentDataPath = value; PlayerPrefs.Unload(); }
		}

		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;

		// no genuine check exists off a Unity player build
		public static bool genuineCheckAvailable { get { return false; } }
		public static bool genuine { get { return false; } }

		// on a device the browser opens and the player comes back: a pause, then a resume on the next frame
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); EngineLoop.Pause(0f); }
		public static void Quit() { EngineLoop.Quit(); }

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			LogCallback h = logMessageReceived;
			if (h != null) h(condition, stackTrace, type);
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		internal static void ResetState()
		{
			width = 1080; height = 1920;
			sleepTimeout = SleepTimeout.SystemSetting;
		}
	}

	/// <summary>Simulated clock: every frame is 1/60 s, so waits cost no real time.</summary>
	public static class Time
	{
		public static float timeScale { get; set; } = 1f;
		public static float time { get { return (float)EngineLoop.s_time; } }
		public static float deltaTime { get { return EngineLoop.FrameTime * timeScale; } }
		public static float realtimeSinceStartup { get { return (float)EngineLoop.s_unscaledTime; } }
		public static int frameCount { get { return EngineLoop.s_frame; } }
	}

	/// <summary>Log lines go to Application.logMessageReceived (stdout stays quiet).</summary>
	public static class Debug
	{
		static string Str(object message) { return message == null ? "Null" : message.ToString(); }

		/// <summary>
		/// The stack trace passed on is always empty here, while Unity passes the caller's trace
		/// unless its stack-trace logging is turned off.
		/// </summary>
		public static void Log(object message) { Application.Log(Str(message), "", LogType.Log); }
		public static void LogWarning(object message) { Application.Log(Str(message), "", LogType.Warning); }
		public static void LogError(object message) { Application.Log(Str(message), "", LogType.Error); }
		public static void LogException(Exception exception) { LogException(exception, null); }
		/// <summary>
		/// The context argument is ignored here; Unity uses it to link the console entry to that
		/// object.
		/// </summary>
		public static void LogException(Exception exception, Object context)
		{
			Application.Log(exception.GetType().Name + ": " + exception.Message, GameFrames(exception.StackTrace), LogType.Exception);
		}
		// the stack trace without the frames of the reflection call that delivered the message
		static string GameFrames(string trace)
		{
			if (trace == null) return "";
			List<string> lines = new List<string>();
			foreach (string l in trace.Split('\n'))
				if (!l.TrimStart().StartsWith("at System.Reflection.") && !l.Contains("UnityEngine.EngineLoop.Send(")) lines.Add(l.TrimEnd('\r'));
			return string.Join("\n", lines);
		}
	}

	public enum TouchPhase { Began = 0, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>Touches are set by the host or a test (a mouse is not a touch).</summary>
	public static class Input
	{
		static Touch[] s_touches = new Touch[0];

		public static Touch[] touches
		{
			get { return (Touch[])s_touches.Clone(); }
			set { s_touches = value != null ? (Touch[])value.Clone() : new Touch[0]; }
		}
		public static int touchCount { get { return s_touches.Length; } }
		public static Touch GetTouch(int index) { return s_touches[index]; }

		internal static void ResetState() { s_touches = new Touch[0]; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0 }

	public struct Scene
	{
		readonly string m_name;
		internal Scene(string name) { m_name = name; }
		public string name { get { return m_name ?? ""; } }
		public static bool operator ==(Scene a, Scene b) { return a.m_name == b.m_name; }
		public static bool operator !=(Scene a, Scene b) { return a.m_name != b.m_name; }
		public override bool Equals(object o) { return o is Scene && (Scene)o == this; }
		public override int GetHashCode() { return name.GetHashCode(); }
	}

	public static class SceneManager
	{
		internal static Scene s_active = new Scene("");

		public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() { return s_active; }

		/// <summary>Loads at the end of this frame: roots not kept by DontDestroyOnLoad are destroyed, then sceneLoaded is raised.</summary>
		public static void LoadScene(string sceneName) { EngineLoop.RequestLoadScene(sceneName); }

		internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			UnityEngine.Events.UnityAction<Scene, LoadSceneMode> h = sceneLoaded;
			if (h == null) return;
			foreach (UnityEngine.Events.UnityAction<Scene, LoadSceneMode> d in h.GetInvocationList())
			{
				try { d(scene, mode); }
				catch (System.Exception e) { Debug.LogException(e); }
			}
		}
	}
}
