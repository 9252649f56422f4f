// Part of the Unity stand-in (core): Transform (hierarchy, TRS, Find with placeholders) and RectTransform (Unity's rect formulas).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public partial class Transform : Component
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;

		protected internal Transform() { }

		// ---- hierarchy ----
		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, null) || p.m_destroyed) p = null;
			if (p == m_parent) return;
			for (Transform a = p; a != null; a = a.m_parent)
				if (a == this) { Debug.LogError("SetParent: " + name + " cannot become a child of its own descendant"); return; }
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			GameObject go = m_gameObject, oldRoot = go.RootObject;
			bool was = go.activeInHierarchy;
			if (m_parent != null) m_parent.m_children.Remove(this);
			m_parent = p;
			if (p != null) p.m_children.Add(this);
			else { go.m_asset = oldRoot.m_asset; go.m_dontDestroy = oldRoot.m_dontDestroy; }
			if (worldPositionStays)
			{
				rotation = wr;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
				position = wp;
			}
			bool now = go.activeInHierarchy;
			if (!was && now) EngineLoop.ActivateTree(go);
			else if (was && !now) EngineLoop.DeactivateTree(go);
		}
		public Transform root
		{
			get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; }
		}
		public int childCount { get { return m_children.Count; } }
		/// <summary>
		/// An out-of-range index throws ArgumentOutOfRangeException from the list here, whereas
		/// Unity throws a UnityException saying the transform child is out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return m_children[index]; }
		public void SetSiblingIndex(int index)
		{
			// On a root transform this stub returns without changing anything, whereas Unity
			// reorders root objects within the scene.
			if (m_parent == null) return;
			List<Transform> l = m_parent.m_children;
			l.Remove(this);
			l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
		}

		internal Transform FindChildNamed(string n)
		{
			foreach (Transform c in m_children) if (c.m_gameObject.name == n && !c.m_destroyed) return c;
			return null;
		}

		/// <summary>Path lookup ('/' separated). A part that nothing created is made as a blank placeholder child
		/// (scenes are not written): a RectTransform under a RectTransform.</summary>
		public Transform Find(string n)
		{
			if (n == null) return null;
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = t.FindChildNamed(part);
				// Unity's Find returns null when a part is missing. This stub creates the part
				// instead, so for a non-null path the result is never null and a caller's null
				// check after Find never fires.
				if (next == null)
				{
					GameObject go = new GameObject(part);
					go.m_placeholder = true;
					if (t is RectTransform) go.AddComponent(typeof(RectTransform));
					go.m_transform.SetParent(t, false);
					next = go.m_transform;
				}
				t = next;
			}
			return t;
		}
		[Obsolete] public Transform FindChild(string n) { return Find(n); }

		// ---- local values ----
		public virtual Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { m_localRotation = Quaternion.Euler(value); }
		}

		// ---- world values ----
		public Vector3 position
		{
			get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
			set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}
		public Vector3 lossyScale
		{
			get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 q = localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
			return m_parent == null ? q : m_parent.TransformPoint(q);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = m_parent == null ? p : m_parent.InverseTransformPoint(p);
			q = Quaternion.Inverse(m_localRotation) * (q - localPosition);
			return new Vector3(Div(q.x, m_localScale.x), Div(q.y, m_localScale.y), Div(q.z, m_localScale.z));
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		// ---- movement ----
		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
	}

	public partial class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_anchoredPosition;
		Vector2 m_sizeDelta = new Vector2(100f, 100f);
		Vector2 m_pivot = new Vector2(0.5f, 0.5f);

		protected internal RectTransform() { }

		public Vector2 anchorMin { get { return m_anchorMin; } set { m_anchorMin = value; } }
		public Vector2 anchorMax { get { return m_anchorMax; } set { m_anchorMax = value; } }
		public Vector2 anchoredPosition { get { return m_anchoredPosition; } set { m_anchoredPosition = value; } }
		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }
		public Vector2 pivot { get { return m_pivot; } set { m_pivot = value; } }

		/// <summary>A root RectTransform in the scene with a Canvas is a screen canvas: Screen.width x Screen.height, bottom-left corner at 0,0
		/// (without one, as in Unity, its rect is its sizeDelta).</summary>
		bool IsCanvasRoot { get { return m_parent == null && m_gameObject != null && !m_gameObject.m_asset && m_gameObject.GetComponent<Canvas>() != null; } }

		Rect ParentRect
		{
			get
			{
				RectTransform p = m_parent as RectTransform;
				return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 size;
				// Any root Canvas counts as screen-sized here, whatever its render mode. In Unity
				// a World Space canvas keeps the size set on its RectTransform.
				if (IsCanvasRoot)
					size = new Vector2(Screen.width / (m_localScale.x != 0f ? m_localScale.x : 1f), Screen.height / (m_localScale.y != 0f ? m_localScale.y : 1f));
				else
				{
					Vector2 ps = ParentRect.size;
					size = new Vector2(ps.x * (m_anchorMax.x - m_anchorMin.x) + m_sizeDelta.x, ps.y * (m_anchorMax.y - m_anchorMin.y) + m_sizeDelta.y);
				}
				return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
			}
		}

		// the point in the parent's space that anchoredPosition is measured from
		Vector2 AnchorReference
		{
			get
			{
				Rect pr = ParentRect;
				return new Vector2(pr.x + pr.width * Mathf.Lerp(m_anchorMin.x, m_anchorMax.x, m_pivot.x),
					pr.y + pr.height * Mathf.Lerp(m_anchorMin.y, m_anchorMax.y, m_pivot.y));
			}
		}

		public override Vector3 localPosition
		{
			get
			{
				if (IsCanvasRoot) return new Vector3(m_pivot.x * Screen.width, m_pivot.y * Screen.height, m_localPosition.z);
				Vector2 a = AnchorReference;
				return new Vector3(a.x + m_anchoredPosition.x, a.y + m_anchoredPosition.y, m_localPosition.z);
			}
			set
			{
				m_localPosition.z = value.z;
				if (IsCanvasRoot) return;
				Vector2 a = AnchorReference;
				m_anchoredPosition = new Vector2(value.x - a.x, value.y - a.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 ps = ParentRect.size;
			Vector2 sd = m_sizeDelta;
			sd[i] = size - ps[i] * (m_anchorMax[i] - m_anchorMin[i]);
			m_sizeDelta = sd;
		}

		/// <summary>Corners bottom-left, top-left, top-right, bottom-right in world space (scale applied, rotation ignored).</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
			Rect r = rect;
			// Only position and lossy scale are applied here. Unity transforms the corners with
			// the full local-to-world matrix, so a rotated rect gives different corners in Unity.
			Vector3 p = position, s = lossyScale;
			fourCornersArray[0] = p + Vector3.Scale(s, new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = p + Vector3.Scale(s, new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = p + Vector3.Scale(s, new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = p + Vector3.Scale(s, new Vector3(r.xMax, r.yMin, 0f));
		}
	}
}
