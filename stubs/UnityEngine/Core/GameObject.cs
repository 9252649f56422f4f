// Part of the Unity stand-in (core): UnityEngine.GameObject — hierarchy membership, activation, components, lookup.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class GameObject : Object
	{
		// every GameObject not yet destroyed: scene objects, DontDestroyOnLoad objects and assets (prefabs), in creation order
		static readonly List<GameObject> s_all = new List<GameObject>();

		internal List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true;
		internal bool m_asset;        // (root) an asset outside the scene: a prefab, never updated
		internal bool m_dontDestroy;  // (root) kept by DontDestroyOnLoad
		internal bool m_placeholder;  // made blank by Transform.Find or a serialized-field placeholder: GetComponent adds what is asked
		string m_tag = "Untagged";

		/// <summary>
		/// Any int is kept; Unity logs an error for a layer outside 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public GameObject(string name)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			Register(this);
		}
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		/// <summary>A blank GameObject outside the scene (a prefab asset).</summary>
		internal static GameObject NewAsset(string name)
		{
			GameObject go = new GameObject(name);
			go.m_asset = true;
			return go;
		}

		internal static void Register(GameObject go) { s_all.Add(go); }
		internal static void Compact() { s_all.RemoveAll(g => g.m_destroyed); }
		internal static List<GameObject> All() { s_all.RemoveAll(g => g.m_destroyed); return new List<GameObject>(s_all); }

		/// <summary>Scene roots (incl. DontDestroyOnLoad), in creation order.</summary>
		internal static List<GameObject> SceneRoots()
		{
			List<GameObject> r = new List<GameObject>();
			foreach (GameObject g in s_all)
				if (!g.m_destroyed && g.m_transform.m_parent == null && !g.m_asset) r.Add(g);
			return r;
		}

		/// <summary>Every scene GameObject (active or not), roots in creation order, children depth first.</summary>
		internal static List<GameObject> LiveInHierarchyOrder()
		{
			List<GameObject> r = new List<GameObject>();
			foreach (GameObject g in SceneRoots()) g.CollectTree(r);
			return r;
		}

		internal void CollectTree(List<GameObject> into)
		{
			into.Add(this);
			foreach (Transform c in m_transform.m_children) c.gameObject.CollectTree(into);
		}

		internal GameObject RootObject { get { return m_transform.root.m_gameObject; } }

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }

		public string tag
		{
			get { return m_tag; }
			// Any non-empty string is accepted, and null or empty becomes "Untagged"; Unity throws
			// when the tag is not defined in the project.
			set { m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}
		/// <summary>
		/// A plain string comparison; Unity also logs an error when the tag is not defined.
		/// </summary>
		public bool CompareTag(string t) { return m_tag == t; }

		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed || !m_activeSelf) return false;
				Transform p = m_transform.m_parent;
				return p == null ? !m_asset : p.m_gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			bool now = activeInHierarchy;
			if (!was && now) EngineLoop.ActivateTree(this);
			else if (was && !now) EngineLoop.DeactivateTree(this);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
			{
				Debug.LogError("AddComponent: cannot add " + type + " to " + name);
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(m_transform is RectTransform)) ReplaceTransform(new RectTransform());
				return m_transform;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.m_Type0 != null && FindComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);

			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); return null; }
			c.m_gameObject = this;
			m_components.Add(c);
			// Null serialized reference fields get shared placeholder assets here; Unity's
			// AddComponent leaves them null.
			EngineLoop.FillPlaceholderFields(c);
			if (activeInHierarchy) EngineLoop.Activate(c);
			return c;
		}

		void ReplaceTransform(Transform t)
		{
			Transform old = m_transform;
			t.m_gameObject = this;
			t.m_parent = old.m_parent;
			t.m_children = old.m_children;
			t.m_localRotation = old.m_localRotation;
			t.m_localScale = old.m_localScale;
			foreach (Transform c in t.m_children) c.m_parent = t;
			if (t.m_parent != null) t.m_parent.m_children[t.m_parent.m_children.IndexOf(old)] = t;
			m_components[m_components.IndexOf(old)] = t;
			m_transform = t;
			t.localPosition = old.m_localPosition;
			old.m_destroyed = true;
		}

		internal Component FindComponent(Type type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(Type type)
		{
			Component c = FindComponent(type);
			// On a placeholder object a missing concrete component is added and returned; Unity's
			// GetComponent returns null instead.
			if (c == null && m_placeholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
				c = AddComponent(type);
			return c;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public bool TryGetComponent<T>(out T component) { component = (T)(object)FindComponent(typeof(T)); return component != null; }

		public T[] GetComponents<T>()
		{
			List<T> r = new List<T>();
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T) r.Add((T)(object)c);
			return r.ToArray();
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			Component c = FindComponent(type);
			if (c != null) return c;
			foreach (Transform ch in m_transform.m_children)
			{
				c = ch.m_gameObject.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> r = new List<Component>();
			CollectInChildren(type, includeInactive, r);
			return r.ToArray();
		}
		void CollectInChildren(Type type, bool includeInactive, List<Component> r)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c)) r.Add(c);
			foreach (Transform ch in m_transform.m_children) ch.m_gameObject.CollectInChildren(type, includeInactive, r);
		}
		public T[] GetComponentsInChildren<T>()
		{
			Component[] a = GetComponentsInChildren(typeof(T), false);
			T[] r = new T[a.Length];
			for (int i = 0; i < a.Length; i++) r[i] = (T)(object)a[i];
			return r;
		}

		// ---- lookup (strict: active scene objects only) ----
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject g in LiveInHierarchyOrder())
					if (g.name == name && g.activeInHierarchy) return g;
				return null;
			}
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0) return null;
			List<GameObject> starts = SceneRoots();
			if (!fromRoot) starts.AddRange(LiveInHierarchyOrder());
			foreach (GameObject g in starts)
			{
				if (g.name != parts[0] || !g.activeInHierarchy) continue;
				Transform t = g.m_transform;
				// as Unity: the first part is an active object, the rest is a path below it (Transform.Find: inactive ones too)
				for (int i = 1; i < parts.Length && t != null; i++) t = t.FindChildNamed(parts[i]);
				if (t != null) return t.m_gameObject;
			}
			return null;
		}
	}
}
