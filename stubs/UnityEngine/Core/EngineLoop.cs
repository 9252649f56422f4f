// Part of the Unity stand-in (core): the player loop that Unity runs and the host drives (EngineLoop),
// messages by reflection, coroutines, end-of-frame Destroy and scene loading, serialized-field placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal const float FrameTime = 1f / 60f;

		internal static int s_frame;
		internal static double s_time, s_unscaledTime, s_levelLoadTime;
		internal static bool s_inEndOfFrame;
		static bool s_quit;
		static string s_pendingScene;
		static double s_away = -1;   // the app is in the background: the real time it stays away

		struct PendingDestroy { public Object obj; public double due; }
		static readonly List<PendingDestroy> s_destroyQueue = new List<PendingDestroy>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly Dictionary<FieldInfo, Object> s_placeholders = new Dictionary<FieldInfo, Object>();

		// ================= host API =================

		/// <summary>Application.Quit() was called.</summary>
		public static bool IsQuit { get { return s_quit; } }

		/// <summary>One frame (1/60 s of simulated time): Start, Update, coroutines, LateUpdate, end of frame.</summary>
		public static void Frame()
		{
			if (s_away >= 0) { s_unscaledTime += s_away; s_away = -1; SendAll("OnApplicationPause", false); }
			s_frame++;
			// Every frame advances exactly 1/60 s, however long it took. In Unity, deltaTime is
			// the measured time of the frame.
			s_unscaledTime += FrameTime;
			s_time += FrameTime * Time.timeScale;
			ProcessDestroyQueue();   // what was destroyed between frames (by the host) is gone before this frame runs

			// This loop sends Start, Update and LateUpdate but no FixedUpdate. Unity also runs
			// FixedUpdate and physics steps each frame.
			List<Component> live = LiveComponents();
			foreach (Component c in live)
				if (!c.m_started && Runs(c)) { c.m_started = true; Send(c, "Start"); }
			// as in Unity, what is enabled or activated during Update first updates in the next frame, after its Start
			foreach (Component c in live.FindAll(x => x.m_started && Runs(x)))
				if (Runs(c)) Send(c, "Update");
			RunCoroutines(false);
			foreach (Component c in live)
				if (c.m_started && Runs(c)) Send(c, "LateUpdate");

			s_inEndOfFrame = true;
			try
			{
				RunCoroutines(true);
				ProcessDestroyQueue();
				if (s_pendingScene != null)
				{
					LoadPendingScene();
					ProcessDestroyQueue();   // objects destroyed in the Awake of the new scene's objects
				}
				GameObject.Compact();
				s_coroutines.RemoveAll(co => co.m_done);
			}
			finally { s_inEndOfFrame = false; }
		}

		/// <summary>Frames until Quit, until() answers true, or maxFrames; returns the number of frames run.</summary>
		public static int Run(int maxFrames, Func<bool> until = null)
		{
			int n = 0;
			while (n < maxFrames && !s_quit && (until == null || !until()))
			{
				Frame();
				n++;
			}
			return n;
		}

		/// <summary>The app sent to the background (OnApplicationPause(true) to every live behaviour); it comes back at the
		/// start of the next frame after `seconds` of real time away (OnApplicationPause(false)).</summary>
		public static void Pause(float seconds)
		{
			if (s_away < 0) SendAll("OnApplicationPause", true);
			s_away = Math.Max(s_away, 0) + seconds;
		}

		/// <summary>Destroys everything (incl. DontDestroyOnLoad and prefabs); time 0, quit flag off, scene "".</summary>
		public static void Reset()
		{
			foreach (GameObject go in GameObject.All())
				if (!go.m_destroyed && go.m_transform.m_parent == null) DestroyGameObject(go);
			GameObject.Compact();
			s_destroyQueue.Clear();
			s_coroutines.Clear();
			s_placeholders.Clear();
			s_pendingScene = null;
			s_away = -1;
			s_frame = 0;
			s_time = s_unscaledTime = s_levelLoadTime = 0;
			s_quit = false;
			SceneManager.s_active = new Scene("");
			Time.timeScale = 1f;
			Random.InitState(Random.DefaultSeed);
			Input.ResetState();
			Screen.ResetState();
			PlayerPrefs.Unload();
			Purchasing.StandardPurchasingModule.TakePayment();   // a payment granted before the reset does not carry over
		}

		// ================= messages =================

		static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>Finds a method by name with the given parameter count on the class and its bases, any visibility.</summary>
		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			var key = (type, name, paramCount);
			MethodInfo mi;
			if (s_methods.TryGetValue(key, out mi)) return mi;
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(object) && mi == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition) { mi = m; break; }
			s_methods[key] = mi;
			return mi;
		}

		/// <summary>Calls a message; an exception is logged and the loop goes on. An IEnumerator result starts a coroutine.</summary>
		internal static void Send(Component c, string message, params object[] args)
		{
			MethodInfo mi = FindMethod(c.GetType(), message, args.Length);
			if (mi == null) return;
			try
			{
				object r = mi.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null);
				IEnumerator e = r as IEnumerator;
				MonoBehaviour mb = c as MonoBehaviour;
				if (e != null && mb != null && !mb.m_destroyed && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e);
			}
			catch (Exception ex) { Debug.LogException(ex, c); }
		}

		static bool Runs(Component c)
		{
			if (c.m_destroyed || !c.m_gameObject.activeInHierarchy) return false;
			Behaviour b = c as Behaviour;
			return b == null || b.enabled;
		}

		static List<Component> LiveComponents()
		{
			List<Component> r = new List<Component>();
			foreach (GameObject go in GameObject.LiveInHierarchyOrder())
				if (go.activeInHierarchy)
					foreach (Component c in go.m_components)
						if (!(c is Transform)) r.Add(c);
			return r;
		}

		// ================= activation =================

		/// <summary>Awake (once) then OnEnable when the component is enabled; called when it becomes active in the hierarchy.</summary>
		internal static void Activate(Component c)
		{
			if (c.m_destroyed || c is Transform) return;
			if (!c.m_awoken)
			{
				c.m_awoken = true;
				Send(c, "Awake");
				if (c.m_destroyed || !c.m_gameObject.activeInHierarchy) return;
			}
			Behaviour b = c as Behaviour;
			if ((b == null || b.enabled) && !c.m_enableSent)
			{
				c.m_enableSent = true;
				Send(c, "OnEnable");
			}
		}

		internal static void Deactivate(Component c)
		{
			if (!c.m_enableSent) return;
			c.m_enableSent = false;
			Send(c, "OnDisable");
		}

		internal static void ActivateTree(GameObject root)
		{
			List<GameObject> tree = new List<GameObject>();
			root.CollectTree(tree);
			foreach (GameObject go in tree)
				foreach (Component c in go.m_components.ToArray())
				{
					if (!go.activeInHierarchy) break;
					Activate(c);
				}
		}

		internal static void DeactivateTree(GameObject root)
		{
			List<GameObject> tree = new List<GameObject>();
			root.CollectTree(tree);
			foreach (GameObject go in tree)
			{
				if (go.activeInHierarchy) continue;
				foreach (Component c in go.m_components.ToArray()) Deactivate(c);
			}
			StopCoroutines(null, co => !co.m_owner.m_gameObject.activeInHierarchy);
		}

		// ================= destruction =================

		internal static void QueueDestroy(Object obj, float t)
		{
			s_destroyQueue.Add(new PendingDestroy { obj = obj, due = t > 0f ? s_time + t : double.MinValue });
		}

		static void ProcessDestroyQueue()
		{
			for (int pass = 0; pass < 16; pass++)
			{
				List<Object> due = new List<Object>();
				for (int i = 0; i < s_destroyQueue.Count; i++)
					if (s_destroyQueue[i].due <= s_time) { due.Add(s_destroyQueue[i].obj); s_destroyQueue.RemoveAt(i--); }
				if (due.Count == 0) return;
				foreach (Object o in due) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed) return;
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if (go != null) DestroyGameObject(go);
			else if (c is Transform) DestroyGameObject(c.m_gameObject);
			else if (c != null)
			{
				Deactivate(c);
				if (c.m_awoken) Send(c, "OnDestroy");
				c.m_gameObject.m_components.Remove(c);
				c.m_destroyed = true;
				StopCoroutines(c as MonoBehaviour, co => true);
			}
			else obj.m_destroyed = true;
		}

		static void DestroyGameObject(GameObject root)
		{
			if (root.m_destroyed) return;
			List<GameObject> tree = new List<GameObject>();
			root.CollectTree(tree);
			foreach (GameObject go in tree)
				foreach (Component c in go.m_components.ToArray()) Deactivate(c);
			foreach (GameObject go in tree)
				foreach (Component c in go.m_components.ToArray())
					if (c.m_awoken && !c.m_destroyed) Send(c, "OnDestroy");
			Transform p = root.m_transform.m_parent;
			if (p != null) p.m_children.Remove(root.m_transform);
			foreach (GameObject go in tree)
			{
				go.m_destroyed = true;
				foreach (Component c in go.m_components) c.m_destroyed = true;
			}
			StopCoroutines(null, co => co.m_owner.m_destroyed);
		}

		// ================= scenes and quit =================

		internal static void RequestLoadScene(string name) { s_pendingScene = name; }

		static void LoadPendingScene()
		{
			string name = s_pendingScene;
			s_pendingScene = null;
			foreach (GameObject root in GameObject.SceneRoots())
				if (!root.m_dontDestroy) DestroyGameObject(root);
			GameObject.Compact();
			s_coroutines.RemoveAll(co => co.m_done);
			s_levelLoadTime = s_time;
			// The new scene holds no objects of its own, and only the sceneLoaded event is raised.
			// Unity creates the scene's saved objects, and runs their Awake and OnEnable, before
			// that event.
			Scene scene = new Scene(name);
			SceneManager.s_active = scene;
			SceneManager.RaiseSceneLoaded(scene, LoadSceneMode.Single);
		}

		internal static void Quit()
		{
			if (s_quit) return;
			s_quit = true;
			SendAll("OnApplicationQuit");
		}

		static void SendAll(string message, params object[] args)
		{
			foreach (Component c in LiveComponents())
				if (!c.m_destroyed) Send(c, message, args);
		}

		// ================= coroutines =================

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine(owner, routine);
			s_coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_coroutines)
				if ((owner == null || ReferenceEquals(co.m_owner, owner)) && !co.m_done && match(co)) co.m_done = true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done) continue;
				if (co.m_owner.m_destroyed || !co.m_owner.m_gameObject.activeInHierarchy) { co.m_done = true; continue; }
				if (co.m_endOfFrame != endOfFrame || s_frame < co.m_readyFrame || !Ready(co)) continue;
				Step(co);
			}
		}

		static bool Ready(Coroutine co)
		{
			object w = co.m_wait;
			if (w is WaitForSeconds) return s_time >= co.m_waitUntil;
			if (w is Coroutine) return ((Coroutine)w).m_done;
			if (w is CustomYieldInstruction)
			{
				try { return !((CustomYieldInstruction)w).keepWaiting; }
				catch (Exception e) { Debug.LogException(e, co.m_owner); co.m_done = true; return false; }
			}
			return true;
		}

		/// <summary>Runs the coroutine to its next yield (nested IEnumerators run at once), then records what it waits for.</summary>
		static void Step(Coroutine co)
		{
			while (true)
			{
				if (co.m_done) return;
				if (co.m_stack.Count == 0) { co.m_done = true; return; }
				IEnumerator top = co.m_stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, co.m_owner); co.m_done = true; return; }
				if (!moved) { co.m_stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator && !(y is CustomYieldInstruction)) { co.m_stack.Push((IEnumerator)y); continue; }
				co.m_wait = y;
				co.m_endOfFrame = y is WaitForEndOfFrame;
				co.m_readyFrame = co.m_endOfFrame && !s_inEndOfFrame ? s_frame : s_frame + 1;
				if (y is WaitForSeconds) co.m_waitUntil = s_time + ((WaitForSeconds)y).m_Seconds;
				return;
			}
		}

		// ================= serialized-field placeholders =================

		static readonly Dictionary<Type, FieldInfo[]> s_refFields = new Dictionary<Type, FieldInfo[]>();

		/// <summary>A serialized reference field of a game component left null gets a blank placeholder asset
		/// (scenes and prefabs are not written): a prefab for GameObject/Component types, a blank instance otherwise.</summary>
		internal static void FillPlaceholderFields(Component c)
		{
			FieldInfo[] fields;
			Type type = c.GetType();
			if (!s_refFields.TryGetValue(type, out fields))
			{
				List<FieldInfo> l = new List<FieldInfo>();
				foreach (FieldInfo f in Object.UserFields(type))
					if (f.DeclaringType.Assembly != typeof(Object).Assembly && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
						&& (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && typeof(Object).IsAssignableFrom(f.FieldType))
						l.Add(f);
				s_refFields[type] = fields = l.ToArray();
			}
			// A reference field left null gets a blank placeholder here. In a Unity player, an
			// unassigned serialized reference stays null.
			foreach (FieldInfo f in fields)
				if (f.GetValue(c) == null)
				{
					Object p = Placeholder(f);
					if (!ReferenceEquals(p, null)) f.SetValue(c, p);
				}
		}

		// one placeholder per field (shared by the instances of its class, as one asset would be)
		static Object Placeholder(FieldInfo f)
		{
			Object o;
			if (s_placeholders.TryGetValue(f, out o) && !o.m_destroyed)
				return o is GameObject && f.FieldType != typeof(GameObject) && f.FieldType != typeof(Object) ? ((GameObject)o).FindComponent(f.FieldType) : o;
			Type t = f.FieldType;
			if (t == typeof(GameObject) || t == typeof(Object) || typeof(Component).IsAssignableFrom(t))
			{
				if (t.IsAbstract || t.IsInterface) return null;
				GameObject go = GameObject.NewAsset(f.Name);
				go.m_placeholder = true;
				s_placeholders[f] = go;   // before AddComponent: a field of the same type inside finds this one
				if (t == typeof(GameObject) || t == typeof(Object)) return go;
				return go.AddComponent(t);
			}
			if (t.IsAbstract || t.IsInterface) return null;
			try { o = (Object)Activator.CreateInstance(t, true); }
			catch (Exception) { return null; }
			o.name = f.Name;
			s_placeholders[f] = o;
			return o;
		}
	}
}
