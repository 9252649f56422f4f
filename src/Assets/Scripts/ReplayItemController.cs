/*
 * One replay row in the replay list. Setup fills the two player panels and wires the play button.
 * A click on the scroll rect that lands on the play button is handled like pressing it, and
 * playing goes through ReplayScrollController.Play.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReplayItemController : ScrollItem {
	private ReplayPlayerController	m_left;
	private ReplayPlayerController	m_right;
	private Button					m_play;
	private ReplayScrollController	m_sc;
	private ReplayData				m_replay;

	private TabPanelController		m_tc;

	public void Setup( ReplayData rd, ReplayScrollController sc, Sprite win, Sprite lose ,TabPanelController tc ) {
		m_tc = tc;
		m_replay = rd;
		m_sc = sc;
		m_left = transform.Find("LeftPlayer").GetComponent<ReplayPlayerController>();
		m_right = transform.Find("RightPlayer").GetComponent<ReplayPlayerController>();
		m_play = transform.Find("PlayButton").GetComponent<Button>();
		m_play.onClick.AddListener( ()=> { OnPlayClick(); } );
		SetCamera("Main Camera");
		m_scrollRect.onClicked.AddListener( OnDragScroll );
		// When IsRight is set the sides are swapped, so the right-side player appears in the left
		// panel; a panel gets the win sprite only if that player won.
		if( rd.IsRight() ) {
			m_left.Setup( rd.GetRight(), rd.IsRightWin() ? win : null );
			m_right.Setup( rd.GetLeft(), rd.IsLeftWin() ? win : null );
		}
		else {
			m_left.Setup( rd.GetLeft(), rd.IsLeftWin() ? win : null );
			m_right.Setup( rd.GetRight(), rd.IsRightWin() ? win : null );
		}
	}

	private void Update() {
		if( m_play != null ) {
			// Play is blocked every frame while GameMode is on.
			m_play.interactable = !GameMode.Instance.IsOn();
		}
	}

	private void OnPlayClick() {
		// Presses are ignored while the game is frozen or the tab panel has events disabled.
		if( GameMode.Instance.IsFreeze() ) {
			return;
		}
		if( m_tc.IsEventDisable() ) {
			return;
		}
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK );
		m_sc.Play( m_replay );
	}

	private void OnDragScroll( Vector2 sp, Vector2 ep ) {
		if( IsActive( m_play, sp, ep ) ) {
			OnPlayClick();
		}
	}
}
