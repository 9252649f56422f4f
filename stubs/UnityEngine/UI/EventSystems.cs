// Part of the Unity stand-in (UI): UnityEngine.EventSystems — UIBehaviour, EventSystem with a rectangle raycast
// over the UI Graphics, pointer event data and the handler interfaces that the UI classes implement.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	/// <summary>Base of every UI component: the messages as protected virtuals, as in Unity UI.</summary>
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }

		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public class BaseEventData
	{
		protected readonly EventSystem m_EventSystem;

		public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
	}

	public class PointerEventData : BaseEventData
	{
		/// <summary>
		/// Unity also has Right and Middle.
		/// </summary>
		public enum InputButton { Left = 0 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { button = InputButton.Left; }

		public Vector2 position { get; set; }
		public InputButton button { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
		public float index;

		public bool isValid { get { return gameObject != null; } }
		public override string ToString() { return isValid ? "Name: " + gameObject.name + " index: " + index : ""; }
	}

	/// <summary>
	/// The scene's EventSystem. RaycastAll hits every active, enabled Graphic with raycastTarget whose
	/// RectTransform world rectangle (GetWorldCorners, in screen pixels) holds the pointer position,
	/// topmost first: higher Canvas sortingOrder first, then later in hierarchy order (drawn later) first.
	/// </summary>
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();

		public static EventSystem current
		{
			get { s_Systems.RemoveAll(e => e == null); return s_Systems.Count > 0 ? s_Systems[0] : null; }
			set
			{
				int i = s_Systems.IndexOf(value);
				if (i > 0) { s_Systems.RemoveAt(i); s_Systems.Insert(0, value); }
			}
		}

		/// <summary>
		/// This starts at 5 here; Unity's EventSystem defaults to 10.
		/// </summary>
		int m_DragThreshold = 5;
		public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }

		protected override void OnEnable() { base.OnEnable(); s_Systems.Add(this); }
		protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }

		readonly Dictionary<int, IPointerClickHandler> m_Pressed = new Dictionary<int, IPointerClickHandler>();

		/// <summary>The touch input module's part: a touch (Input.touches) that begins and ends on the same
		/// click handler (the topmost Graphic under it or its nearest parent with one) clicks it.</summary>
		protected virtual void Update()
		{
			if (current != this) return;
			// Mouse input gives no clicks here, unlike Unity's StandaloneInputModule.
			foreach (Touch t in Input.touches)
			{
				PointerEventData data = new PointerEventData(this) { position = t.position };
				List<RaycastResult> hits = new List<RaycastResult>();
				RaycastAll(data, hits);
				IPointerClickHandler h = hits.Count > 0 ? ClickHandler(hits[0].gameObject.transform) : null;
				IPointerClickHandler pressed;
				if (t.phase == TouchPhase.Began) m_Pressed[t.fingerId] = h;
				else if (t.phase == TouchPhase.Ended && m_Pressed.TryGetValue(t.fingerId, out pressed) && m_Pressed.Remove(t.fingerId) && h != null && h == pressed)
					h.OnPointerClick(data);
			}
		}

		static IPointerClickHandler ClickHandler(Transform t)
		{
			for (; t != null; t = t.parent)
				foreach (Behaviour b in t.GetComponents<Behaviour>())
					if (b is IPointerClickHandler && b.isActiveAndEnabled) return (IPointerClickHandler)b;
			return null;
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			List<GameObject> order = GameObject.LiveInHierarchyOrder();
			List<int> hits = new List<int>();
			for (int i = 0; i < order.Count; i++)
			{
				if (!order[i].activeInHierarchy) continue;
				foreach (Graphic g in order[i].GetComponents<Graphic>())
				{
					if (!g.enabled || !g.raycastTarget) continue;
					if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position)) continue;
					hits.Add(i);
					break;
				}
			}
			// drawn last = on top: higher canvas sortingOrder first, then later in hierarchy order first
			hits.Sort((a, b) =>
			{
				int sa = SortingOrder(order[a]), sb = SortingOrder(order[b]);
				return sa != sb ? sb.CompareTo(sa) : b.CompareTo(a);
			});
			foreach (int i in hits)
			{
				RaycastResult r = new RaycastResult();
				r.gameObject = order[i];
				r.index = raycastResults.Count;
				raycastResults.Add(r);
			}
		}

		static int SortingOrder(GameObject go)
		{
			Canvas c = UIFind.InParents<Canvas>(go.transform);
			return c != null ? c.sortingOrder : 0;
		}
	}
}
