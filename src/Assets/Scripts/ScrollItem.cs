/*
 * Base for items laid out inside a BlockScrollController panel, placing and sizing them along the
 * scroller's axis. SetParent copies the axis, panel and ScrollRect, then anchors and pivots the
 * item at top-center for vertical scrolling or middle-left for horizontal, so positions measure
 * from the panel's leading edge. It also caches an optional "Image" child. SetPosition and
 * GetPosition convert between a distance along the axis and anchoredPosition, and SetRange turns
 * position and size into fractions of the content size, which GetRange returns. The remaining
 * helpers manage an optional "BottomText" child and test whether a press and release both land on
 * a button.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollItem : LanguageBehaviour {
	private static Vector2 s_vPivot = new Vector2(0.5f, 1.0f);
	private static Vector2 s_hPivot = new Vector2(0.0f, 0.5f);
	protected BlockScrollController m_parent;
	protected ScrollRect m_scrollRect;

	/// <summary>
	/// Start and end fractions; they keep these defaults until SetRange runs.
	/// </summary>
	private float m_ss = -1000.0f;
	private float m_se = -1.0f;
	private Camera m_camera;
	private RectTransform.Axis m_direction;
	private RectTransform m_rectTransform;
	private RectTransform m_imageRT;
	private Vector2 m_ancPos = Vector2.zero;

	public RectTransform GetRectTransform() {
		if (m_rectTransform == null) {
			m_rectTransform = transform as RectTransform;
		}
		return m_rectTransform;
	}
	public RectTransform.Axis GetDirection() {
		return m_direction;
	}
	/// <summary>
	/// With a null controller the earlier axis and parent fields are kept, and the item is detached
	/// to the root.
	/// </summary>
	public virtual void SetParent(BlockScrollController sc) {
		RectTransform panel = null;
		if (sc != null) {
			m_parent = sc;
			panel = sc.GetPanelRT();
			m_direction = sc.GetDirection();
			m_scrollRect = sc.GetScrollRect();
		}
		RectTransform rt = GetRectTransform();
		if (m_direction == RectTransform.Axis.Vertical) {
			rt.anchorMax = s_vPivot;
			rt.anchorMin = s_vPivot;
			rt.pivot=s_vPivot;
		} else {
			rt.anchorMax = s_hPivot;
			rt.anchorMin = s_hPivot;
			rt.pivot=s_hPivot;
		}
		rt.SetParent(panel, false);
		Transform te = transform.Find("Image");
		if (te != null) {
			m_imageRT = te as RectTransform;
		}
	}
	public void SetImageSize(float size) {		
		if (m_imageRT == null) {
			return;
		}
		m_imageRT.SetSizeWithCurrentAnchors(m_direction, size);
	}
	public void SetImageOtherSize(float size) {
		if (m_imageRT == null) {
			return;
		}
		// The image's cross-axis size, perpendicular to the scroll direction.
		RectTransform.Axis dir = (m_direction == RectTransform.Axis.Horizontal)? RectTransform.Axis.Vertical: RectTransform.Axis.Horizontal;
		m_imageRT.SetSizeWithCurrentAnchors(dir, size);
		m_imageRT.anchoredPosition = Vector2.zero;
		Transform parent = m_imageRT.parent;
		// Re-parenting makes the image the last sibling, so ToTopText afterwards moves BottomText
		// back above it.
		m_imageRT.SetParent(null);
		m_imageRT.SetParent(parent, false);
		m_imageRT.anchoredPosition = Vector2.zero;
		m_imageRT.localScale = Vector3.one;
		ToTopText();
	}

	public float GetSize() {
		RectTransform rt = GetRectTransform();
		if (m_direction == RectTransform.Axis.Vertical) {
			return rt.rect.height;
		} else {
			return rt.rect.width;
		}
	}
	public void SetSize(float size) {
		RectTransform rt = GetRectTransform();
		rt.SetSizeWithCurrentAnchors(m_direction, size);
	}
	public void SetSize(RectTransform.Axis dir, float size) {
		RectTransform rt = GetRectTransform();
		rt.SetSizeWithCurrentAnchors(dir, size);
	}
	/// <summary>
	/// With a top pivot, moving down is negative y, so p = 200 gives (0, -200). Horizontal items
	/// use x = p and are shifted down by half the offset.
	/// </summary>
	public void SetPosition(float p, float offset = 0.0f) {
		RectTransform rt = GetRectTransform();
		if (m_direction == RectTransform.Axis.Vertical) {
			m_ancPos.x = 0.0f;
			m_ancPos.y = - p;
		} else {
			m_ancPos.x = p;
			m_ancPos.y = -(offset / 2.0f);
		}
		rt.anchoredPosition = m_ancPos;
		
	}
	public float GetPosition() {
		RectTransform rt = GetRectTransform();
		if (m_direction == RectTransform.Axis.Vertical) {
			return -rt.anchoredPosition.y;
		} else {
			return rt.anchoredPosition.x;
		}
	}
	/// <summary>
	/// Example: position 300, size 100, halfV 50 and content 1000 give ds = 250 and de = 350, so
	/// the range is 0.25 to 0.35. A content size of zero yields infinite or NaN float results.
	/// </summary>
	public void SetRange(float panelSize, float contentSize, float halfV) {
		float p = GetPosition();
		float s = GetSize();
		float ds = p - halfV;
		float de = ds + s;
		m_ss = (ds) / (contentSize);
		m_se = (de) / (contentSize);
	}
	public void GetRange(out float s, out float e) {
		s = m_ss;
		e = m_se;
	}
	public void EraseText() {
		Transform text = transform.Find("BottomText");
		if (text == null) {
			return;
		}
		text.gameObject.SetActive(false);
	}
	public void SetText(string s) {
		Transform text = transform.Find("BottomText");
		if (text == null) {
			return;
		}
		text.gameObject.SetActive(true);
		Text txt = text.GetComponent<Text>();
		txt.text = s;
	}
	public void ToTopText() {
		Transform text = transform.Find("BottomText");
		if (text == null) {
			return;
		}
		// The last sibling draws on top of the other children.
		text.SetSiblingIndex(transform.childCount - 1);
	}
	/// <summary>
	/// The camera is looked up among this item's children. If it is not found, m_camera stays null,
	/// which RectTransformUtility treats as a screen-space overlay canvas.
	/// </summary>
	protected void SetCamera(string name="Main Camera") {
		Transform c = transform.Find(name);
		if (c == null) {
			return;
		}
		m_camera = c.GetComponent<Camera>();
	}
	/// <summary>
	/// True only when the button is interactable, active and holds both the start and end screen
	/// points; for example, a press inside followed by a release outside returns false.
	/// </summary>
	protected bool IsActive(Button btn, Vector2 sp, Vector2 ep) {
		if (! btn.interactable) {
			return false;
		}
		if (! btn.gameObject.activeSelf) {
			return false;
		}
		RectTransform rt = btn.transform as RectTransform;
		bool sb = RectTransformUtility.RectangleContainsScreenPoint(rt, sp, m_camera);
		bool eb = RectTransformUtility.RectangleContainsScreenPoint(rt, ep, m_camera);
		return (sb && eb);
	}
};
