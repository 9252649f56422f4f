// Part of the Unity stand-in (core): UnityEngine.Object — fake null, names, Destroy, DontDestroyOnLoad, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		/// <summary>
		/// Only two of Unity's HideFlags values are defined here. Unity's enum also has None,
		/// HideInInspector, DontSave and its other single flags, so code that names those does not
		/// compile against this stub.
		/// </summary>
		HideInHierarchy = 1, HideAndDontSave = 61
	}

	public partial class Object
	{
		static int s_nextId;
		int m_instanceId = ++s_nextId;
		string m_name = "";
		internal bool m_destroyed;

		public HideFlags hideFlags { get; set; }

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value ?? ""; }
		}

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}
		public override int GetHashCode() { return m_instanceId; }
		public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

		// ---- destruction ----
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineLoop.QueueDestroy(obj, t);
		}
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (ReferenceEquals(go, null) && target is Component) go = ((Component)target).gameObject;
			if (IsNull(go)) return;
			// On a child object, this stub marks the topmost ancestor to be kept across loads.
			// Unity instead ignores DontDestroyOnLoad on an object that is not a root and logs a
			// warning.
			go.transform.root.gameObject.m_dontDestroy = true;
		}

		// ---- lookup ----
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (GameObject go in GameObject.LiveInHierarchyOrder())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) { list.Add(go); continue; }
				foreach (Component c in go.m_components)
					if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
			}
			return list.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] r = new T[all.Length];
			for (int i = 0; i < all.Length; i++) r[i] = (T)all[i];
			return r;
		}
		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		// ---- Instantiate ----
		public static Object Instantiate(Object original) { return CloneInto(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return CloneInto(original, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

		/// <summary>A fresh copy of this object's engine state (new id, not destroyed).</summary>
		internal Object CloneShallow()
		{
			Object o = (Object)MemberwiseClone();
			o.m_instanceId = ++s_nextId;
			o.m_destroyed = false;
			return o;
		}

		static Object CloneInto(Object original, Vector3? pos, Quaternion? rot)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			if (ReferenceEquals(srcGo, null) && original is Component) srcGo = ((Component)original).gameObject;
			if (ReferenceEquals(srcGo, null))
			{
				// An object without a GameObject is copied field by field here, so its lists,
				// arrays and other reference fields stay shared with the original. Unity builds
				// the copy from the object's serialized data.
				Object plain = original.CloneShallow();
				plain.name = original.name + "(Clone)";
				return plain;
			}

			// 1. copy every GameObject and component of the hierarchy, keeping a map original -> copy
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<GameObject> copies = new List<GameObject>();
			GameObject root = CopyTree(srcGo, map, copies);
			root.name = srcGo.name + "(Clone)";

			// 2. remap references that point inside the copied hierarchy
			foreach (GameObject go in copies)
				foreach (Component c in go.m_components)
					RemapFields(c, map);

			// 3. enter the scene
			root.m_asset = false;
			root.m_dontDestroy = false;
			Transform t = root.transform;
			if (pos.HasValue)
			{
				t.position = pos.Value;
				t.rotation = rot.Value;
			}
			foreach (GameObject go in copies) GameObject.Register(go);
			EngineLoop.ActivateTree(root);

			return map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> copies)
		{
			GameObject go = (GameObject)src.CloneShallow();
			go.m_components = new List<Component>();
			map[src] = go;
			copies.Add(go);
			foreach (Component c in src.m_components)
			{
				if (c.m_destroyed) continue;
				// Each component is copied with all of its fields, including private and
				// unserialized ones. Unity copies only serialized fields and leaves the rest at
				// their initial values.
				Component cc = (Component)c.CloneShallow();
				cc.ResetEngineState(go);
				go.m_components.Add(cc);
				map[c] = cc;
				if (c is Transform) go.m_transform = (Transform)cc;
			}
			Transform t = go.m_transform;
			t.m_parent = null;
			t.m_children = new List<Transform>();
			foreach (Transform child in src.m_transform.m_children)
			{
				if (child.gameObject.m_destroyed) continue;
				GameObject cgo = CopyTree(child.gameObject, map, copies);
				cgo.m_transform.m_parent = t;
				t.m_children.Add(cgo.m_transform);
			}
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> s_userFields = new Dictionary<Type, FieldInfo[]>();

		/// <summary>Instance fields declared below the core classes (game classes and other stand-in components).</summary>
		internal static FieldInfo[] UserFields(Type type)
		{
			FieldInfo[] r;
			if (s_userFields.TryGetValue(type, out r)) return r;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
				&& t != typeof(Transform) && t != typeof(RectTransform) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
			r = list.ToArray();
			s_userFields[type] = r;
			return r;
		}

		static void RemapFields(Component c, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in UserFields(c.GetType()))
			{
				if (f.IsInitOnly) continue;
				object v = f.GetValue(c);
				if (v == null) continue;
				Object o = v as Object;
				if (!ReferenceEquals(o, null))
				{
					Object m;
					if (map.TryGetValue(o, out m)) f.SetValue(c, m);
				}
				else if (v is UnityEventBase) f.SetValue(c, ((UnityEventBase)v).CloneEmpty());
				else if (v is Array)
				{
					Array a = (Array)((Array)v).Clone();
					if (typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
						for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
					f.SetValue(c, a);
				}
				else if (v is IList && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
				{
					IList l = (IList)Activator.CreateInstance(v.GetType());
					bool objs = typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]);
					foreach (object e in (IList)v) l.Add(objs ? Remap(e, map) : e);
					f.SetValue(c, l);
				}
			}
		}

		static object Remap(object e, Dictionary<Object, Object> map)
		{
			Object o = e as Object, m;
			if (!ReferenceEquals(o, null) && map.TryGetValue(o, out m)) return m;
			return e;
		}
	}
}
