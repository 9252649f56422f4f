// Part of the Unity stand-in (rendering): Renderer, MeshRenderer, MeshFilter, Mesh, Material,
// MaterialPropertyBlock, Shader, Texture, Texture2D, Sprite and TextMesh. Nothing is drawn:
// values are kept and read back. As in Unity, Renderer.material and MeshFilter.mesh hand out the
// renderer's / filter's own copy of the shared material / mesh.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

		public static int PropertyToID(string name)
		{
			int id;
			if (!s_Ids.TryGetValue(name, out id)) { id = s_Ids.Count + 1; s_Ids[name] = id; }
			return id;
		}
	}

	/// <summary>Material properties by id: colours (and vectors) as Vector4, textures.</summary>
	public class Material : Object
	{
		Dictionary<int, Vector4> m_Vectors = new Dictionary<int, Vector4>();
		Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();

		public Material() { SetColor("_Color", Color.white); }
		public Material(Material source)
		{
			name = source.name;
			m_Vectors = new Dictionary<int, Vector4>(source.m_Vectors);
			m_Textures = new Dictionary<int, Texture>(source.m_Textures);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int id, Color value) { m_Vectors[id] = new Vector4(value.r, value.g, value.b, value.a); }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int id) { Vector4 v = GetVector(id); return new Color(v.x, v.y, v.z, v.w); }
		public Vector4 GetVector(int id) { Vector4 v; return m_Vectors.TryGetValue(id, out v) ? v : Vector4.zero; }
		public void SetTexture(string name, Texture value) { m_Textures[Shader.PropertyToID(name)] = value; }
		public Texture GetTexture(string name) { Texture t; return m_Textures.TryGetValue(Shader.PropertyToID(name), out t) ? t : null; }
	}

	public sealed class MaterialPropertyBlock
	{
		Dictionary<int, Vector4> m_Vectors = new Dictionary<int, Vector4>();

		public void Clear() { m_Vectors.Clear(); }
		public void SetColor(int nameID, Color value) { m_Vectors[nameID] = new Vector4(value.r, value.g, value.b, value.a); }
		public Vector4 GetVector(int nameID) { Vector4 v; return m_Vectors.TryGetValue(nameID, out v) ? v : Vector4.zero; }

		internal void CopyFrom(MaterialPropertyBlock other) { m_Vectors = new Dictionary<int, Vector4>(other.m_Vectors); }
	}

	public class Renderer : Component
	{
		Material m_Shared;
		bool m_OwnCopy;
		MaterialPropertyBlock m_Block;

		/// <summary>The renderer's own copy of the shared material, made on first use (a new one if there is none).</summary>
		public Material material
		{
			get
			{
				if (!m_OwnCopy || m_Shared == null)
				{
					m_Shared = m_Shared != null ? new Material(m_Shared) : new Material();
					m_OwnCopy = true;
				}
				return m_Shared;
			}
			set { m_Shared = value; m_OwnCopy = value != null; }
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			if (m_Block != null) dest.CopyFrom(m_Block); else dest.Clear();
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null) { m_Block = null; return; }
			m_Block = new MaterialPropertyBlock();
			m_Block.CopyFrom(properties);
		}
	}

	public class MeshRenderer : Renderer { }

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector2[] m_Uv = new Vector2[0];
		Color32[] m_Colors32 = new Color32[0];
		int[] m_Triangles = new int[0];

		public Bounds bounds { get; set; }
		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }
		public Color32[] colors32 { get { return (Color32[])m_Colors32.Clone(); } set { m_Colors32 = value != null ? (Color32[])value.Clone() : new Color32[0]; } }
		/// <summary>
		/// Assigning triangles here neither checks the indices against the vertex count nor touches
		/// bounds; Unity reports out-of-range indices as an error and recalculates the bounds when
		/// triangles are assigned.
		/// </summary>
		public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; } }

		internal Mesh Copy()
		{
			Mesh m = new Mesh();
			m.name = name;
			m.m_Vertices = m_Vertices; m.m_Uv = m_Uv; m.m_Colors32 = m_Colors32; m.m_Triangles = m_Triangles;
			m.bounds = bounds;
			return m;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_Shared;
		bool m_OwnCopy;

		public Mesh sharedMesh { get { return m_Shared; } set { m_Shared = value; m_OwnCopy = false; } }

		/// <summary>The filter's own copy of the shared mesh, made on first use (a new one if there is none).</summary>
		public Mesh mesh
		{
			get
			{
				if (!m_OwnCopy || m_Shared == null)
				{
					m_Shared = m_Shared != null ? m_Shared.Copy() : new Mesh();
					m_OwnCopy = true;
				}
				return m_Shared;
			}
			set { m_Shared = value; m_OwnCopy = value != null; }
		}
	}

	public enum TextureFormat
	{
		RGBA4444 = 13
	}

	public class Texture : Object { }

	public sealed class Texture2D : Texture
	{
		byte[] m_Data = new byte[0];

		/// <summary>
		/// Width, height, format and mipmap flag are ignored here; Unity's Texture2D keeps them and
		/// reports them through its properties.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { }

		/// <summary>
		/// Data of any length is accepted here; Unity rejects data that is too short for the
		/// texture's size and format.
		/// </summary>
		public void LoadRawTextureData(byte[] data) { m_Data = data != null ? (byte[])data.Clone() : new byte[0]; }
		/// <summary>
		/// This does nothing here; in Unity, Apply uploads the changed pixel data to the GPU.
		/// </summary>
		public void Apply() { }
	}

	public sealed class Sprite : Object { }

	public sealed class TextMesh : Component
	{
		string m_Text = "";
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}
}
