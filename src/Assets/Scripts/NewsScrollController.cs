/*
 * Builds the news list in phases. Start sets up the scroller and takes the news list. The first
 * Update creates an item for each entry shown at the current UTC time. The Layout phase then waits
 * before sizing the items. m_setupCnt is 2, so LayoutNews runs on the second Update after the
 * Setup frame, then scrolls to the first item.
 */
using UnityEngine;
using System;
using System.Collections;

//==============================================================================
/**
@brief	リストのアイテムスクローラ
*/
//==============================================================================
public class NewsScrollController : ScrollViewController<NewsItemController> {
	enum ePhase {
		None,
		Setup,
		Layout,
	}

	[SerializeField]
	GameObject m_prefab = null;

	ePhase	m_phase = ePhase.None;
	int		m_setupCnt;
	System.Collections.Generic.SortedList<NewsData, NewsData > m_objs;

	void Start () {
		InitScrollController("NewsScrollPanel");
		UpdateLayout ();

		m_objs = ResourceManager.Instance.GetNewsList();

		m_phase = ePhase.Setup;

		RectTransform rt = transform as RectTransform;
		SetImageSize(true, rt.rect.height);
	}
	
	void Update () {
		switch(m_phase){
		case ePhase.None:
			break;

		case ePhase.Setup:
			{
				DateTime now = SystemTimer.Instance.Now().ToUniversalTime();
				bool newVal = PlayerData.Instance.HasNewAnnounce();

				var v = m_objs.Values;
				// The "no news" text appears only when the list is empty, not when every entry is
				// hidden by IsDisp.
				if(v.Count > 0) {
					for(int i=0; i<v.Count; i++) {
						NewsData n = v[i];
						if(n.IsDisp(now)) {
							NewsItemController c = CreateItem(m_prefab, this);
							// The new mark needs both the player's new-announcement flag and the
							// entry's own new state.
							c.Setup(n.GetTitle(), n.GetDate(), n.GetDesc(), n.GetLink(), newVal && n.IsNew(), n.IsNewComer());
						}
					}	
					EraseBottomText();
				} else {
					SetBottomText("お知らせはありません");
				}
				BottomToTop();

				m_phase = ePhase.Layout;
				m_setupCnt = 2;
			}
			break;
		
		case ePhase.Layout:
			if(m_setupCnt > 0) {
				if(--m_setupCnt <= 0) {
					LayoutNews();
					m_phase = ePhase.None;
				}
			}
			break;
		}

	}

	void OnDestroy() {
		CleanUpScrollController();
	}

	void LayoutNews() {
		for(int i=0; i<Count(); i++) {
			NewsItemController c = GetItem(i);
			c.UpdateTransform();
		}
		UpdateLayout();

		//最初のお知らせを表示する
		SetScrollPosition(0);
	}

}
