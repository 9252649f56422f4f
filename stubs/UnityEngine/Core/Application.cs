// Part of the Unity stand-in (core): Application, QualitySettings, Screen, Time, Debug, Input (settable touches),
// SceneManagement. Host-set values: version, dataPath, persistentDataPath, bundleIdentifier, Screen size, touches.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		static string s_dataPath, s_persistentDataPath;

		/// <summary>Set by the host (the game's version string).</summary>
		public static string version { get; set; } = "1.0";
		public static string unityVersion { get { return "5.5.0f3"; } }
		public static string productName { get; set; } = "激突！ハニワールド";
		public static string companyName { get; set; } = "";
		/// <summary>The installed package's identifier (host-settable; this is not the maker's package).</summary>
		public static string identifier { get; set; } = "com.example.haniworld";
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
			set { s_dataPath = value; }
		}
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "cache"); } }

		/// <summary>Where PlayerPrefs and saved data live; a folder under the system temp dir unless the host sets it.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null) s_persistentDataPath = Path.Combine(Path.GetTempPath(), "haniworld-persistent");
				Directory.CreateDirectory(s_persistentDataPath);
				return s_persistentDataPath;
			}
			set { s_persistentDataPath = value; PlayerPrefs.Unload(); }
		}

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isFocused { get { return true; } }
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		// no genuine check exists off a Unity player build
		public static bool genuineCheckAvailable { get { return false; } }
		public static bool genuine { get { return false; } }

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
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
		public static int antiAliasing { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static float dpi { get; set; } = 480f;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool fullScreen { get; set; } = true;
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }

		internal static void ResetState()
		{
			width = 1080; height = 1920;
			sleepTimeout = SleepTimeout.SystemSetting;
			orientation = ScreenOrientation.Portrait;
		}
	}

	/// <summary>Simulated clock: every frame is 1/60 s, so waits cost no real time.</summary>
	public static class Time
	{
		public static float timeScale { get; set; } = 1f;
		public static float time { get { return (float)EngineLoop.s_time; } }
		public static float unscaledTime { get { return (float)EngineLoop.s_unscaledTime; } }
		public static float deltaTime { get { return EngineLoop.FrameTime * timeScale; } }
		public static float unscaledDeltaTime { get { return EngineLoop.FrameTime; } }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float realtimeSinceStartup { get { return (float)EngineLoop.s_unscaledTime; } }
		public static float timeSinceLevelLoad { get { return (float)(EngineLoop.s_time - EngineLoop.s_levelLoadTime); } }
		public static int frameCount { get { return EngineLoop.s_frame; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get { return time; } }
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
	}

	/// <summary>Log lines go to Application.logMessageReceived (stdout stays quiet).</summary>
	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		static string Str(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Application.Log(Str(message), "", LogType.Log); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Application.Log(Str(message), "", LogType.Warning); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Application.Log(Str(message), "", LogType.Error); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception exception) { LogException(exception, null); }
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
		public static void LogAssertion(object message) { Application.Log(Str(message), "", LogType.Assert); }
		public static void Assert(bool condition) { if (!condition) LogAssertion("Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) LogAssertion(message); }
		public static void Assert(bool condition, string message) { if (!condition) LogAssertion(message); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void Break() { }
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
		public float pressure { get; set; }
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
		public static bool touchSupported { get { return true; } }
		public static bool multiTouchEnabled { get; set; } = true;

		internal static void ResetState() { s_touches = new Touch[0]; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		readonly string m_name;
		readonly int m_buildIndex;
		internal Scene(string name, int buildIndex) { m_name = name; m_buildIndex = buildIndex; }
		public string name { get { return m_name ?? ""; } }
		public int buildIndex { get { return m_buildIndex; } }
		public bool isLoaded { get { return !string.IsNullOrEmpty(m_name); } }
		public bool IsValid() { return m_name != null; }
		public string path { get { return "Assets/Scenes/" + name + ".unity"; } }
		public static bool operator ==(Scene a, Scene b) { return a.m_name == b.m_name; }
		public static bool operator !=(Scene a, Scene b) { return a.m_name != b.m_name; }
		public override bool Equals(object o) { return o is Scene && (Scene)o == this; }
		public override int GetHashCode() { return name.GetHashCode(); }
	}

	public static class SceneManager
	{
		internal static Scene s_active = new Scene("", -1);

		/// <summary>Scene names in build order, for LoadScene(int) and buildIndex (host-settable).</summary>
		public static List<string> BuildScenes { get; } = new List<string>();

		public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() { return s_active; }

		/// <summary>Loads at the end of this frame: roots not kept by DontDestroyOnLoad are destroyed, then sceneLoaded is raised.</summary>
		public static void LoadScene(string sceneName) { EngineLoop.RequestLoadScene(sceneName); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene(BuildScenes[sceneBuildIndex]); }

		internal static int BuildIndexOf(string name) { return BuildScenes.IndexOf(name); }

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
