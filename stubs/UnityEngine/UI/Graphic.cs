// Part of the Unity stand-in (UI): Graphic and its mesh (VertexHelper, UIVertex), Text, Image, Canvas,
// CanvasScaler and RectTransformUtility. Nothing is drawn: values are kept, and a Graphic whose vertices
// were made dirty has OnPopulateMesh called once at the end of that frame, as the canvas rebuild would.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
	}

	public static class RectTransformUtility
	{
		/// <summary>Rectangle maths on GetWorldCorners, which the stand-in gives in screen pixels, so the camera is not needed.</summary>
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			if (rect == null) return false;
			Vector3[] c = new Vector3[4];
			rect.GetWorldCorners(c);
			float minX = Mathf.Min(Mathf.Min(c[0].x, c[1].x), Mathf.Min(c[2].x, c[3].x));
			float maxX = Mathf.Max(Mathf.Max(c[0].x, c[1].x), Mathf.Max(c[2].x, c[3].x));
			float minY = Mathf.Min(Mathf.Min(c[0].y, c[1].y), Mathf.Min(c[2].y, c[3].y));
			float maxY = Mathf.Max(Mathf.Max(c[0].y, c[1].y), Mathf.Max(c[2].y, c[3].y));
			return screenPoint.x >= minX && screenPoint.x <= maxX && screenPoint.y >= minY && screenPoint.y <= maxY;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			return RectangleContainsScreenPoint(rect, screenPoint);
		}
	}

	/// <summary>Lookups that never add a component (GetComponent on a placeholder object would add one).</summary>
	internal static class UIFind
	{
		public static T On<T>(GameObject go) where T : Component
		{
			if (go == null) return null;
			T[] all = go.GetComponents<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public static T InParents<T>(Transform t) where T : Component
		{
			for (; t != null; t = t.parent)
			{
				T c = On<T>(t.gameObject);
				if (c != null) return c;
			}
			return null;
		}
	}
}

namespace UnityEngine.UI
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;

		public static UIVertex simpleVert = new UIVertex
		{
			position = Vector3.zero,
			color = new Color32(255, 255, 255, 255),
			uv0 = Vector2.zero,
		};
	}

	/// <summary>The vertex and index lists a Graphic fills in OnPopulateMesh.</summary>
	public class VertexHelper
	{
		readonly List<UIVertex> m_Verts = new List<UIVertex>();
		readonly List<int> m_Indices = new List<int>();

		public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			UIVertex v = UIVertex.simpleVert;
			v.position = position;
			v.color = color;
			v.uv0 = uv0;
			m_Verts.Add(v);
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			m_Indices.Add(idx0);
			m_Indices.Add(idx1);
			m_Indices.Add(idx2);
		}

		public void AddUIVertexQuad(UIVertex[] verts)
		{
			int start = m_Verts.Count;
			for (int i = 0; i < 4; i++) m_Verts.Add(verts[i]);
			AddTriangle(start, start + 1, start + 2);
			AddTriangle(start + 2, start + 3, start);
		}
	}

	public abstract class Graphic : UIBehaviour
	{
		static readonly VertexHelper s_VertexHelper = new VertexHelper();

		Color m_Color = Color.white;
		bool m_RaycastTarget = true;
		bool m_VertsDirty;
		bool m_RebuildQueued;

		/// <summary>
		/// Setting color marks nothing dirty here; Unity's setter calls SetVerticesDirty when the
		/// colour changes.
		/// </summary>
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		protected override void OnEnable()
		{
			base.OnEnable();
			m_RebuildQueued = false;
			SetAllDirty();
		}

		public virtual void SetAllDirty() { SetVerticesDirty(); }

		public virtual void SetVerticesDirty()
		{
			m_VertsDirty = true;
			if (!m_RebuildQueued && isActiveAndEnabled)
			{
				m_RebuildQueued = true;
				StartCoroutine(RebuildAtEndOfFrame());
			}
		}

		IEnumerator RebuildAtEndOfFrame()
		{
			yield return new WaitForEndOfFrame();
			m_RebuildQueued = false;
			if (m_VertsDirty && isActiveAndEnabled)
			{
				m_VertsDirty = false;
				s_VertexHelper.Clear();
				OnPopulateMesh(s_VertexHelper);
			}
		}

		/// <summary>The default mesh: one quad over the rectangle in the graphic's colour.</summary>
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			RectTransform rt = rectTransform;
			if (rt == null) return;
			Rect r = rt.rect;
			Color32 c = color;
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";
		int m_FontSize = 14;

		public virtual string text
		{
			get { return m_Text; }
			// No rebuild is queued here; Unity's setter marks the vertices and layout dirty on a
			// change.
			set { m_Text = value ?? ""; }
		}
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
	}

	public class Image : MaskableGraphic
	{
		Sprite m_Sprite;

		/// <summary>
		/// This only stores the sprite; Unity's setter also marks the whole graphic dirty.
		/// </summary>
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
	}

	public class CanvasScaler : UIBehaviour
	{
		public float matchWidthOrHeight { get; set; }
	}
}
