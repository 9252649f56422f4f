// Part of the Unity stand-in (core): PlayerPrefs (a file under persistentDataPath), Resources (from dataPath/Resources),
// TextAsset, and WWW (file:// and the APK's jar:file://…!/assets/ read from dataPath/StreamingAssets).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>Kept in "PlayerPrefs.txt" under Application.persistentDataPath (lines "type key value", URL-escaped),
	/// read on first use, written on every change.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, KeyValuePair<char, string>> s_values;
		static string s_file;

		internal static void Unload() { s_values = null; }

		static Dictionary<string, KeyValuePair<char, string>> Values
		{
			get
			{
				if (s_values != null) return s_values;
				s_file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
				s_values = new Dictionary<string, KeyValuePair<char, string>>();
				if (File.Exists(s_file))
					foreach (string line in File.ReadAllLines(s_file))
					{
						string[] p = line.Split(' ');
						if (p.Length == 3 && p[0].Length == 1)
							s_values[Uri.UnescapeDataString(p[1])] = new KeyValuePair<char, string>(p[0][0], Uri.UnescapeDataString(p[2]));
					}
				return s_values;
			}
		}

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, KeyValuePair<char, string>> e in Values)
				sb.Append(e.Value.Key).Append(' ').Append(Uri.EscapeDataString(e.Key)).Append(' ').Append(Uri.EscapeDataString(e.Value.Value)).Append('\n');
			File.WriteAllText(s_file, sb.ToString());
		}

		/// <summary>
		/// Every set rewrites the whole file at once, and DeleteKey does the same; Unity keeps
		/// changes in memory until Save is called or the application quits.
		/// </summary>
		static void Set(string key, char type, string value) { Values[key] = new KeyValuePair<char, string>(type, value); Save(); }
		static string Get(string key, char type)
		{
			KeyValuePair<char, string> v;
			return Values.TryGetValue(key, out v) && v.Key == type ? v.Value : null;
		}

		public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, 's', value ?? ""); }
		public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { string v = Get(key, 'f'); return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
		public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
	}

	public class TextAsset : Object
	{
		readonly byte[] m_bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public string text { get { return WWW.Decode(m_bytes); } }
		public override string ToString() { return text; }
	}

	/// <summary>Loads from Application.dataPath + "/Resources": text files (.txt .bytes .csv .json .xml …) as TextAsset;
	/// any other type asked for is a blank placeholder of that type (art and sounds are not in the repo).</summary>
	public static class Resources
	{
		static readonly string[] s_textExts = { ".txt", ".bytes", ".csv", ".json", ".xml", ".html", ".htm", ".yaml", ".fnt" };

		static string FindTextFile(string path)
		{
			string full = Path.Combine(Application.dataPath, "Resources", path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string ext in s_textExts)
				if (File.Exists(full + ext)) return full + ext;
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type t = systemTypeInstance ?? typeof(Object);
			if (t.IsAssignableFrom(typeof(TextAsset)))
			{
				string file = FindTextFile(path);
				if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
				if (t == typeof(TextAsset)) return null;
			}
			if (t == typeof(Object)) return null;
			// A missing asset of a concrete non-text type gives a blank placeholder here: a new
			// prefab GameObject, one holding the component, or a fresh instance. Unity's
			// Resources.Load returns null for a path with no asset.
			Object o;
			if (t == typeof(GameObject)) o = GameObject.NewAsset(Path.GetFileName(path));
			else if (typeof(Component).IsAssignableFrom(t))
			{
				if (t.IsAbstract) return null;
				GameObject go = GameObject.NewAsset(Path.GetFileName(path));
				go.m_placeholder = true;
				return go.AddComponent(t);
			}
			else
			{
				if (t.IsAbstract) return null;
				try { o = (Object)Activator.CreateInstance(t, true); }
				catch (Exception) { return null; }
			}
			o.name = Path.GetFileName(path);
			if (o is GameObject) ((GameObject)o).m_placeholder = true;
			return o;
		}

		/// <summary>Every live GameObject or component of the type, scene objects and assets alike.</summary>
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			// Only GameObjects and their components are gathered here; Unity also returns other
			// loaded objects such as materials, meshes and textures.
			List<Object> r = new List<Object>();
			foreach (GameObject go in GameObject.All())
			{
				if (type.IsInstanceOfType(go)) r.Add(go);
				foreach (Component c in go.m_components)
					if (!c.m_destroyed && type.IsInstanceOfType(c)) r.Add(c);
			}
			return r.ToArray();
		}
	}

	/// <summary>Reads local files only: "file://path" and "jar:file://&lt;dataPath&gt;!/assets/&lt;f&gt;" (= dataPath/StreamingAssets/f).
	/// Done on the next frame; any other URL fails with an error.</summary>
	public class WWW : CustomYieldInstruction
	{
		readonly string m_url;
		readonly int m_frame;
		readonly byte[] m_bytes;
		readonly string m_error;

		public WWW(string url)
		{
			m_url = url;
			m_frame = EngineLoop.s_frame;
			string file = LocalPath(url);
			if (file == null) m_error = "Cannot connect to destination host";
			else if (!File.Exists(file)) m_error = "Couldn't open file " + file;
			else
			{
				try { m_bytes = File.ReadAllBytes(file); }
				catch (Exception e) { m_error = e.Message; }
			}
		}

		static string LocalPath(string url)
		{
			if (url == null) return null;
			if (url.StartsWith("jar:file://"))
			{
				int bang = url.LastIndexOf("!/assets/");
				if (bang < 0) return null;
				string apk = url.Substring("jar:file://".Length, bang - "jar:file://".Length);
				return Path.Combine(apk, "StreamingAssets", url.Substring(bang + "!/assets/".Length));
			}
			if (url.StartsWith("file://")) return Uri.UnescapeDataString(url.Substring("file://".Length));
			return null;
		}

		internal static string Decode(byte[] b)
		{
			if (b == null) return "";
			if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) return Encoding.UTF8.GetString(b, 3, b.Length - 3);
			return Encoding.UTF8.GetString(b);
		}

		public bool isDone { get { return EngineLoop.s_frame > m_frame; } }
		public override bool keepWaiting { get { return !isDone; } }
		public byte[] bytes { get { return isDone && m_bytes != null ? m_bytes : new byte[0]; } }
	}
}
