// Part of the Unity stand-in (UI): ScrollRect of the game's custom UI build "5.5.c1".
// Besides the stock members (normalized positions computed from the content and view rectangles, as Unity
// does; onValueChanged in LateUpdate when the content moved) that build has the static GetVersion() and
// onClicked, fired with the press and release points of a touch (Input.touches) that began inside the
// ScrollRect's rectangle and ended there without dragging more than the drag threshold.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		public enum MovementType { Elastic }
		public class ScrollRectEvent : UnityEvent<Vector2> { }
		public class ScrollRectClickedEvent : UnityEvent<Vector2, Vector2> { }

		public static string GetVersion() { return "5.5.c1"; }

		RectTransform m_Content;
		bool m_Horizontal = true;
		bool m_Vertical = true;
		MovementType m_MovementType = MovementType.Elastic;
		Scrollbar m_HorizontalScrollbar;
		Scrollbar m_VerticalScrollbar;
		Vector2 m_Normalized;            // kept while there is no content to move
		ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		ScrollRectClickedEvent m_OnClicked = new ScrollRectClickedEvent();

		Vector2 m_PrevNormalized;
		Vector2 m_PrevContentPos;
		bool m_Tracking;
		bool m_Dragged;
		int m_FingerId;
		Vector2 m_PressPosition;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
		public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { m_HorizontalScrollbar = value; } }
		public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public ScrollRectClickedEvent onClicked { get { return m_OnClicked; } set { m_OnClicked = value; } }

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}
		public float horizontalNormalizedPosition
		{
			get { return GetNormalizedPosition(0); }
			set { SetNormalizedPosition(value, 0); }
		}
		public float verticalNormalizedPosition
		{
			get { return GetNormalizedPosition(1); }
			set { SetNormalizedPosition(value, 1); }
		}

		RectTransform viewRect { get { return transform as RectTransform; } }

		/// <summary>Min corner and size of a rectangle along an axis (0 = x, 1 = y), in screen pixels.</summary>
		static void Extent(RectTransform rt, int axis, out float min, out float size)
		{
			Vector3[] c = new Vector3[4];
			rt.GetWorldCorners(c);
			float a = axis == 0 ? c[0].x : c[0].y, b = axis == 0 ? c[2].x : c[2].y;
			min = Mathf.Min(a, b);
			size = Mathf.Abs(b - a);
		}

		float GetNormalizedPosition(int axis)
		{
			RectTransform view = viewRect;
			if (m_Content == null || view == null) return m_Normalized[axis];
			float viewMin, viewSize, contentMin, contentSize;
			Extent(view, axis, out viewMin, out viewSize);
			Extent(m_Content, axis, out contentMin, out contentSize);
			if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize))
				return viewMin > contentMin ? 1f : 0f;
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		void SetNormalizedPosition(float value, int axis)
		{
			RectTransform view = viewRect;
			if (m_Content == null || view == null)
			{
				m_Normalized[axis] = value;
				return;
			}
			float viewMin, viewSize, contentMin, contentSize;
			Extent(view, axis, out viewMin, out viewSize);
			Extent(m_Content, axis, out contentMin, out contentSize);
			float delta = (viewMin - value * (contentSize - viewSize)) - contentMin;
			if (!(Mathf.Abs(delta) > 0.01f)) return;   // Unity's own test: a NaN (nothing to scroll) moves nothing
			Vector3 p = m_Content.position;
			p[axis] += delta;
			m_Content.position = p;
		}

		Vector2 ContentPosition() { return m_Content != null ? m_Content.anchoredPosition : Vector2.zero; }

		protected override void OnEnable()
		{
			base.OnEnable();
			m_Tracking = false;
			m_PrevNormalized = normalizedPosition;
			m_PrevContentPos = ContentPosition();
		}

		/// <summary>The tap that onClicked reports.</summary>
		protected virtual void Update()
		{
			Touch[] touches = Input.touches;
			if (touches == null) return;
			RectTransform own = transform as RectTransform;
			float threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 5;
			foreach (Touch t in touches)
			{
				if (t.phase == TouchPhase.Began)
				{
					if (!m_Tracking && RectTransformUtility.RectangleContainsScreenPoint(own, t.position))
					{
						m_Tracking = true;
						m_Dragged = false;
						m_FingerId = t.fingerId;
						m_PressPosition = t.position;
					}
					continue;
				}
				if (!m_Tracking || t.fingerId != m_FingerId) continue;
				if ((t.position - m_PressPosition).sqrMagnitude > threshold * threshold) m_Dragged = true;
				if (t.phase == TouchPhase.Canceled) m_Tracking = false;
				else if (t.phase == TouchPhase.Ended)
				{
					m_Tracking = false;
					if (!m_Dragged && RectTransformUtility.RectangleContainsScreenPoint(own, t.position))
						m_OnClicked.Invoke(m_PressPosition, t.position);
				}
			}
		}

		/// <summary>onValueChanged (and the scrollbars) follow the content when it moved or was resized.</summary>
		protected virtual void LateUpdate()
		{
			Vector2 n = normalizedPosition;
			Vector2 pos = ContentPosition();
			if (n == m_PrevNormalized && pos == m_PrevContentPos) return;
			m_PrevNormalized = n;
			m_PrevContentPos = pos;
			if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.value = n.x;
			if (m_VerticalScrollbar != null) m_VerticalScrollbar.value = n.y;
			m_OnValueChanged.Invoke(n);
		}
	}
}
