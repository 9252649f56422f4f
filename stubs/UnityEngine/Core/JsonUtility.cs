// Part of the Unity stand-in (core): JsonUtility — Unity's serialization rules (public fields and [SerializeField]
// private fields, [Serializable] nested classes, arrays and List<T>, enums as numbers, null strings as "").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			StringBuilder sb = new StringBuilder();
			WriteObject(sb, obj, obj.GetType(), prettyPrint, 0);
			return sb.ToString();
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			object tree = new Parser(json).ParseRoot();
			// Unity's FromJson throws for MonoBehaviour and ScriptableObject types instead of
			// creating them, but this stub has no such check. It builds any type through
			// Activator, non-public constructors included.
			object obj = Activator.CreateInstance(type, true);
			Fill(obj, type, tree as Dictionary<string, object>);
			return obj;
		}

		// ---- which fields ----
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] r;
			if (s_fields.TryGetValue(type, out r)) return r;
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t.Assembly != typeof(Object).Assembly; t = t.BaseType) chain.Insert(0, t);
			if (type.Assembly == typeof(Object).Assembly && type.IsValueType) chain.Add(type);
			List<FieldInfo> l = new List<FieldInfo>();
			foreach (Type t in chain)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
						l.Add(f);
			s_fields[type] = r = l.ToArray();
			return r;
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return true;
			// This stub leaves out fields that hold UnityEngine.Object references. Unity's
			// JsonUtility writes such references as instance IDs.
			if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
			if (IsList(t)) return Serializable(t.GetGenericArguments()[0]);
			if (t.IsGenericType || t.IsAbstract || t.IsInterface) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		// ---- writing ----
		static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int depth)
		{
			sb.Append('{');
			bool first = true;
			foreach (FieldInfo f in Fields(type))
			{
				if (!first) sb.Append(',');
				first = false;
				NewLine(sb, pretty, depth + 1);
				WriteString(sb, f.Name);
				sb.Append(pretty ? ": " : ":");
				WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
			}
			if (!first) NewLine(sb, pretty, depth);
			sb.Append('}');
		}

		static void NewLine(StringBuilder sb, bool pretty, int depth)
		{
			if (!pretty) return;
			sb.Append('\n');
			sb.Append(' ', depth * 4);
		}

		static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
		{
			if (t == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
			if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
			if (t.IsEnum) { sb.Append(Convert.ToInt64(v, Inv).ToString(Inv)); return; }
			if (t == typeof(float)) { sb.Append(((float)v).ToString("R", Inv)); return; }
			if (t == typeof(double)) { sb.Append(((double)v).ToString("R", Inv)); return; }
			if (t == typeof(char)) { sb.Append((int)(char)v); return; }
			if (t.IsPrimitive) { sb.Append(Convert.ToString(v, Inv)); return; }
			if (t.IsArray || IsList(t))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				sb.Append('[');
				bool first = true;
				if (v != null)
					foreach (object e in (IEnumerable)v)
					{
						if (!first) sb.Append(',');
						first = false;
						NewLine(sb, pretty, depth + 1);
						WriteValue(sb, e, et, pretty, depth + 1);
					}
				if (!first) NewLine(sb, pretty, depth);
				sb.Append(']');
				return;
			}
			if (v == null) v = Activator.CreateInstance(t, true);
			WriteObject(sb, v, t, pretty, depth);
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		// ---- reading ----
		static void Fill(object obj, Type type, Dictionary<string, object> tree)
		{
			if (tree == null) return;
			foreach (FieldInfo f in Fields(type))
			{
				object node;
				if (!tree.TryGetValue(f.Name, out node)) continue;
				f.SetValue(obj, ConvertNode(node, f.FieldType, f.GetValue(obj)));
			}
		}

		static object ConvertNode(object node, Type t, object current)
		{
			if (t == typeof(string)) return node as string ?? (node is Number ? ((Number)node).text : "");
			if (t == typeof(bool)) return node is bool ? (bool)node : node is Number && ((Number)node).text != "0";
			if (t.IsEnum) return Enum.ToObject(t, node is Number ? long.Parse(((Number)node).text, NumberStyles.Integer, Inv) : 0L);
			if (t.IsPrimitive)
			{
				string s = node is Number ? ((Number)node).text : node is bool ? ((bool)node ? "1" : "0") : node as string;
				if (t == typeof(float)) return float.Parse(s ?? "0", NumberStyles.Float, Inv);
				if (t == typeof(double)) return double.Parse(s ?? "0", NumberStyles.Float, Inv);
				if (t == typeof(char)) return (char)int.Parse(s ?? "0", Inv);
				decimal d = decimal.Parse(s ?? "0", NumberStyles.Float, Inv);
				return System.Convert.ChangeType(decimal.Truncate(d), t, Inv);
			}
			if (t.IsArray || IsList(t))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				List<object> items = node as List<object> ?? new List<object>();
				if (t.IsArray)
				{
					Array a = Array.CreateInstance(et, items.Count);
					for (int i = 0; i < items.Count; i++) a.SetValue(ConvertNode(items[i], et, null), i);
					return a;
				}
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object e in items) l.Add(ConvertNode(e, et, null));
				return l;
			}
			object o = current ?? Activator.CreateInstance(t, true);
			Fill(o, t, node as Dictionary<string, object>);
			return o;
		}

		sealed class Number { public string text; }

		sealed class Parser
		{
			readonly string m_s;
			int m_i;
			public Parser(string s) { m_s = s; }

			public object ParseRoot()
			{
				object v = Value();
				Ws();
				if (m_i < m_s.Length) throw new ArgumentException("JSON parse error: unexpected text at " + m_i);
				return v;
			}

			void Ws() { while (m_i < m_s.Length && char.IsWhiteSpace(m_s[m_i])) m_i++; }
			ArgumentException Err() { return new ArgumentException("JSON parse error: Invalid value at " + m_i); }

			object Value()
			{
				Ws();
				if (m_i >= m_s.Length) throw Err();
				char c = m_s[m_i];
				if (c == '{')
				{
					Dictionary<string, object> d = new Dictionary<string, object>();
					m_i++; Ws();
					if (m_i < m_s.Length && m_s[m_i] == '}') { m_i++; return d; }
					while (true)
					{
						Ws();
						if (m_i >= m_s.Length || m_s[m_i] != '"') throw Err();
						string k = Str();
						Ws();
						if (m_i >= m_s.Length || m_s[m_i] != ':') throw Err();
						m_i++;
						d[k] = Value();
						Ws();
						if (m_i < m_s.Length && m_s[m_i] == ',') { m_i++; continue; }
						if (m_i < m_s.Length && m_s[m_i] == '}') { m_i++; return d; }
						throw Err();
					}
				}
				if (c == '[')
				{
					List<object> l = new List<object>();
					m_i++; Ws();
					if (m_i < m_s.Length && m_s[m_i] == ']') { m_i++; return l; }
					while (true)
					{
						l.Add(Value());
						Ws();
						if (m_i < m_s.Length && m_s[m_i] == ',') { m_i++; continue; }
						if (m_i < m_s.Length && m_s[m_i] == ']') { m_i++; return l; }
						throw Err();
					}
				}
				if (c == '"') return Str();
				if (Word("true")) return true;
				if (Word("false")) return false;
				if (Word("null")) return null;
				int start = m_i;
				while (m_i < m_s.Length && "+-0123456789.eE".IndexOf(m_s[m_i]) >= 0) m_i++;
				if (m_i == start) throw Err();
				return new Number { text = m_s.Substring(start, m_i - start) };
			}

			bool Word(string w)
			{
				if (string.CompareOrdinal(m_s, m_i, w, 0, w.Length) != 0) return false;
				m_i += w.Length;
				return true;
			}

			string Str()
			{
				StringBuilder sb = new StringBuilder();
				m_i++;
				while (m_i < m_s.Length)
				{
					char c = m_s[m_i++];
					if (c == '"') return sb.ToString();
					if (c != '\\') { sb.Append(c); continue; }
					if (m_i >= m_s.Length) break;
					char e = m_s[m_i++];
					switch (e)
					{
						case 'n': sb.Append('\n'); break;
						case 'r': sb.Append('\r'); break;
						case 't': sb.Append('\t'); break;
						case 'b': sb.Append('\b'); break;
						case 'f': sb.Append('\f'); break;
						case 'u': sb.Append((char)int.Parse(m_s.Substring(m_i, 4), NumberStyles.HexNumber, Inv)); m_i += 4; break;
						default: sb.Append(e); break;
					}
				}
				throw Err();
			}
		}
	}
}
