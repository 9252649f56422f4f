/*
 * Lays out a list of T items one after another along the scroll direction, with m_itemSpace
 * between them, sizes the content panel to fit, and fills the empty space before the first item
 * and after the last with optional TopPanel and BottomPanel children. InitScrollController finds
 * those two fillers and hooks OnScroll to the ScrollRect's value changes. CreateItem adds items,
 * then UpdateLayout positions them and calls UpdateRange, which gives each item its normalized
 * range; SetScrollPos later reads that range to jump to an item. The fillers are only resized on
 * scroll while the movement type is Elastic and no programmatic scroll is running (m_bScroll).
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

//------------------------------------------------------------------------
// ブロック状の子要素をならべる機能を実装した ScrollRect
// item の height は scrollrect の height とおなじことが条件
// content の height は content fitter をセットすること
//------------------------------------------------------------------------
public class ScrollViewController<T> : BlockScrollController where T:ScrollItem
{
	/// <summary>
	/// Gap placed between neighbouring items along the scroll axis; UpdateLayout does not add it
	/// after the last item.
	/// </summary>
	[SerializeField] protected float m_itemSpace = 0;
	[SerializeField] protected float m_bottomOffset = 0;	//下端のはばのオフセット

	private ScrollItem m_topPanel;
	private ScrollItem m_bottomPanel;
	private bool m_bText;
	private bool m_bScroll = false;
	/// <summary>
	/// Half the view size divided by the scrollable length, set by UpdateRange and used by
	/// SetScrollPos when top is true.
	/// </summary>
	private float m_halfV;

	private List<T> m_items = new List<T>();

	//------------------------------------------------------------------------
	protected override void InitScrollController(string panelName)
	{
		base.InitScrollController( panelName);

		// Both fillers are optional children of the content panel; each starts hidden and is shown
		// only when OnScroll, SetupBottomPanel or UpdateLayout find a gap to cover.
		var rt = m_panel.transform.Find( "BottomPanel");
		if ( rt != null) {
			m_bottomPanel = rt.GetComponent<ScrollItem>();
			m_bottomPanel.SetParent( this);
			m_bottomPanel.gameObject.SetActive( false);
		}
		rt = m_panel.transform.Find( "TopPanel");
		if ( rt != null) {
			m_topPanel = rt.GetComponent<ScrollItem>();
			m_topPanel.SetParent( this);
			m_topPanel.gameObject.SetActive( false);
		}

		// The new scroll value is ignored; OnScroll reads the panel position directly.
		m_scrollRect.onValueChanged.AddListener((a)=>{
			OnScroll();
		});
	}

	//------------------------------------------------------------------------
	protected void InitTopBottomSize( RectTransform.Axis dir)
	{
		// Sets the fillers' size across the axis given by dir, adding m_bottomOffset to the view's
		// other size, so they match the view's width for a vertical list.
		var size = GetViewOtherSize()+m_bottomOffset;
		if ( m_topPanel != null) {
			m_topPanel.SetSize( dir, size);
		}
		if ( m_bottomPanel != null) {
			m_bottomPanel.SetSize( dir, size);
		}
	}

	//------------------------------------------------------------------------
	protected void SetImageSize( bool top, float size)
	{
		var bactive = top ? m_topPanel : m_bottomPanel;
		if ( bactive != null) {
			bactive.SetImageSize( size);
		}
	}
	//------------------------------------------------------------------------
	protected void SetImageOtherSize( bool top, float size)
	{
		var bactive = top ? m_topPanel : m_bottomPanel;
		if ( bactive != null) {
			bactive.SetImageOtherSize( size);
		}
	}

	//------------------------------------------------------------------------
	private void OnScroll()
	{
		//	スクロール位置設定の場合処理しない
		if ( m_bScroll) {	return;	}
		//	スナップスクロール中は処理しない
		if ( m_scrollRect.movementType != ScrollRect.MovementType.Elastic) {	return;	}

		// Vertical: a negative y means the content was pulled past its start, so the top filler is
		// sized to that gap and placed before the first item at -size. Horizontal uses a positive
		// x for the same case.
		if ( m_items.Count > 0 && m_topPanel != null) {
			if ( m_direction == RectTransform.Axis.Vertical) {
				if ( m_panel.anchoredPosition.y < 0) {
					m_topPanel.gameObject.SetActive( true);
					var size = -m_panel.anchoredPosition.y;
					m_topPanel.SetSize( size);
					m_topPanel.SetPosition( -size, m_bottomOffset);
				} else {
					m_topPanel.gameObject.SetActive( false);
				}
			} else {
				if ( m_panel.anchoredPosition.x > 0) {
					m_topPanel.gameObject.SetActive( true);
					var size = m_panel.anchoredPosition.x;
					m_topPanel.SetSize( size);
					m_topPanel.SetPosition( -size, m_bottomOffset);
				} else {
					m_topPanel.gameObject.SetActive( false);
				}
			}
		}
		// While bottom text is shown the list is pinned to position 0. m_bScroll is raised first
		// because SetScrollPosition fires onValueChanged again, and the guard at the top of
		// OnScroll makes that nested call return at once.
		if ( m_bText) {
			m_bScroll = true;
			SetScrollPosition(0);
			m_bScroll = false;
		}

		SetupBottomPanel();
	}

	//------------------------------------------------------------------------
	private void SetupBottomPanel()
	{
		// Covers the part of the view that the content does not reach past its end.
		if ( m_bottomPanel != null) {
			var viewsize = GetViewSize();
			var panelsize = GetPanelSize();
			var panelpos = GetPanelPosition();
			float size;
			// Example, vertical: view 500, panel 300, position 0 gives a gap of 200, so the filler
			// is 200 long and placed at 300. With position 400 the gap is 600, more than the view,
			// so it is capped at 500 and moved out to 300+100=400.
			if ( m_direction == RectTransform.Axis.Vertical) {
				size = viewsize-( -panelpos+panelsize);
			} else {
				size = viewsize-( panelpos+panelsize);
			}
			if ( size > 0) {
				m_bottomPanel.gameObject.SetActive( true);
				if ( m_direction == RectTransform.Axis.Vertical && panelpos < 0 && m_items.Count <= 0) {
					//　リストの要素が無い場合はビュー全体を覆う
					m_bottomPanel.SetSize( viewsize);
					m_bottomPanel.SetPosition( panelpos, m_bottomOffset);
				} else if ( size > viewsize) {
					m_bottomPanel.SetSize( viewsize);
					size -= viewsize;
					m_bottomPanel.SetPosition( panelsize+size, m_bottomOffset);
				} else {
					m_bottomPanel.SetSize( size);
					m_bottomPanel.SetPosition( panelsize, m_bottomOffset);
				}
			} else {
				m_bottomPanel.gameObject.SetActive( false);
			}
		}
	}

	//------------------------------------------------------------------------
	protected override void CleanUpScrollController()
	{
		ClearItems();
	}
	//------------------------------------------------------------------------
	private void OnDestroy()
	{
		CleanUpScrollController();
	}
	//------------------------------------------------------------------------
	protected T CreateItem( GameObject prefab, BlockScrollController sc)
	{
		GameObject obj = GameObject.Instantiate( prefab);
		var item = obj.GetComponent<T>();
		m_items.Add( item);
		item.SetParent( sc);
		return( item);
	}
	//------------------------------------------------------------------------
	protected void ClearItems()
	{
		// Destroys every created item's GameObject before emptying the list, so the list never
		// refers to destroyed objects.
		for ( int i = 0; i < m_items.Count; i++) {
			GameObject.Destroy( m_items[i].gameObject);
		}
		m_items.Clear();
	}
	//------------------------------------------------------------------------
	public int Count()
	{
		return( m_items.Count);
	}
	//------------------------------------------------------------------------
	public GameObject GetItemObject( int idx)
	{
		return( m_items[idx].gameObject);
	}
	//------------------------------------------------------------------------
	public T GetItem( int idx)
	{
		return( m_items[idx]);
	}
	//------------------------------------------------------------------------
	protected void UpdateLayout()
	{
		// Stacks items from 0. Example: two items of size 100 with a spacing of 10 sit at 0 and
		// 110, and itempos ends at 220, then 210 once the trailing spacing is removed.
		float itempos = 0;
		for ( int i = 0; i < m_items.Count; i++) {
			var item = m_items[i];
			item.SetPosition( itempos, 0);
			itempos += item.GetSize()+m_itemSpace;
		}
		if ( m_items.Count > 0) {
			itempos -= m_itemSpace;
		}

		//------------------------------------------------------------------------
		float viewsize = GetViewSize();
		// Non-elastic (snap) mode: when the items are shorter than the view, the panel is
		// stretched to the view size and the bottom filler covers the rest. With a view of 500 and
		// 210 of items, the filler is 290 long and placed at 210.
		if ( m_scrollRect.movementType != ScrollRect.MovementType.Elastic) {
			if ( viewsize > itempos) {
				if ( m_bottomPanel != null) {	//	アンカーをフォルダー0.5にしてアイテム数が少ない場合のパネルサイズ対応
					m_bottomPanel.gameObject.SetActive( true);
					var half = itempos;
					m_bottomPanel.SetSize( viewsize-half);
					var dir = (m_direction == RectTransform.Axis.Vertical) ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical;
					m_bottomPanel.SetSize( dir, GetViewOtherSize()+m_bottomOffset);
					m_bottomPanel.SetPosition( half, m_bottomOffset);
				}
				itempos = viewsize;
			} else {
				if ( m_bottomPanel != null) {
					m_bottomPanel.gameObject.SetActive( false);
				}
			}
			SetPanelSize( itempos);
		} else {
			// In Elastic mode the panel keeps its item length and the bottom filler is resized
			// from the current scroll position.
			SetPanelSize( itempos);
			SetupBottomPanel();
		}

		//------------------------------------------------------------------------
		UpdateRange();
	}

	//------------------------------------------------------------------------
	protected void UpdateRange()
	{
		// Example: view 500 and panel 1000 give half 250 and scrollable length 500, so every item
		// receives (1000, 500, 250) and m_halfV becomes 0.5.
		float view = GetViewSize();
		float half = view*0.5f;
		float start = GetPanelSize();
		float panel = start-view;

		for ( int i = 0; i < m_items.Count; i++) {
			m_items[i].SetRange( start, panel, half);
		}
		m_halfV = half/panel;
	}

	//------------------------------------------------------------------------
	protected void BottomToTop()
	{
		if ( m_bottomPanel != null) {
			// Moving the filler to the last sibling draws it above the items.
			m_bottomPanel.transform.SetSiblingIndex( GetPanelRT().childCount-1);
			m_bottomPanel.ToTopText();
		}
	}
	//------------------------------------------------------------------------
	protected void EraseBottomText()
	{
		if ( m_bottomPanel != null) {
			// m_bText decides whether OnScroll pins the scroll position to 0.
			m_bText = false;
			m_bottomPanel.EraseText();
		}
	}
	//------------------------------------------------------------------------
	protected void SetBottomText( string s)
	{
		if ( m_bottomPanel != null) {
			m_bText = true;
			m_bottomPanel.SetText( s);
		}
	}

	//------------------------------------------------------------------------
	protected virtual void SetScrollPos( int idx, float f, bool top = false) {
		// An index past the end is clamped to the last item.
		if ( idx >= m_items.Count) {
			idx = m_items.Count-1;
		}
		float start, panel;
		m_items[idx].GetRange( out start, out panel);
		// A range start below -900 from GetRange makes the call do nothing.
		if ( start < -900) {
			return;
		}
		if ( top) {
			start = panel-m_halfV;
		} else {
			// Interpolates inside the item's range. Example: start 0.2, end 0.6, f 0.5 gives
			// 0.2+0.5*0.4=0.4. The result is then clamped to 0..1 before scrolling.
			var size = panel-start;
			f *= size;
			start += f;
		}
		if ( start < 0) {
			start = 0;
		} else if ( start > 1) {
			start = 1;
		}
		SetScrollPosition( start);
	}
}
