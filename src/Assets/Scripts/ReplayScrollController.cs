/*
 * Lists replays for a block. ReadReplay takes block 0 from the player's own replay list and uses a
 * cached list for other blocks when it is valid. Otherwise Update fetches up to Const.ReplayLimit
 * objects from the backend. Rows are built from the last list entry to the first, and the scroll
 * position is restored from a static value saved before playing or returning. Network loss waits
 * for the retry dialog, then resumes or quits.
 */
using System.Collections.Generic;
using UnityEngine;
using NCMB;

public class ReplayScrollController : ScrollViewController<ReplayItemController> {
	[SerializeField]
	private GameObject		m_prefab;
	[SerializeField]
	private Sprite			m_win;
	[SerializeField]
	private Sprite			m_lose;

	private enum ePhase {
		None,
		StartRead,
		Read,
		WaitQuit,
		NetworkError
	};
	private ePhase m_phase;
	private ePhase m_rphase;

	private mBaaSManager m_mbaas;

	private int m_block;

	private ReplayDataList m_list;

	private string m_name;
	/// <summary>
	/// Static, so the saved position outlives this instance.
	/// </summary>
	private static float s_scrollPos = 0.0f;

	private TabPanelController m_tc;
	private MessagePanel m_msg;
	private ReplayPanelController m_pc;
	private NetError m_net;

	private bool m_error;

	void Start() {
		m_tc = GameObject.Find("TabPanel").GetComponent<TabPanelController>();

		InitScrollController( "ReplayScrollPanel" );

		m_mbaas = mBaaSManager.Instance;
		m_block = -1;
		m_phase = ePhase.None;

		SetBottomText( "読み込み中です" );
		UpdateLayout();
		RectTransform rt = transform as RectTransform;
		SetImageSize( true, rt.rect.height );
	}

	void Update() {
		switch( m_phase ) {
		case ePhase.None:
			break;
		case ePhase.StartRead:
			if( mBaaSManager.Reachable() ) {
				// Always reads from offset 0, so only the first Const.ReplayLimit objects are
				// fetched.
				if( m_mbaas.GetObjects( m_name, Const.ReplayLimit, 0 ) ) {
					m_phase = ePhase.Read;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.Read:
			if( !m_mbaas.IsExec() ) {
				if( m_mbaas.IsSuccess( true ) ) {
					m_net.Off();
					List<NCMBObject> objs = m_mbaas.GetObjects();
					foreach( NCMBObject obj in objs ) {
						m_list.Add( obj );
					}
					m_error = false;
				}
				else {
					m_error = true;
				}
				// A freshly fetched list always opens at the top; only cached or own-replay lists
				// restore the saved position.
				SetupReplay( 0.0f );
			}
			break;
		case ePhase.WaitQuit:
			break;
		case ePhase.NetworkError:
			if( !m_msg.IsOn() ) {
				if( IsAbort() ) {
					Quit();
				}
				else {
					m_phase = m_rphase;
				}
			}
			break;
		}
	}

	private bool IsAbort() {
		return m_msg.IsAbort();
	}

	private void NotReachable() {
		m_rphase = m_phase;
		m_phase = ePhase.NetworkError;
		m_msg.RetryOn( "サーバーとの通信ができません\n通信環境を整えてください" );
	}

	private void OnDestroy() {
		CleanUpScrollController();
	}

	public void SetNetError( NetError net ) {
		m_net = net;
	}
	public void SetPanel( ReplayPanelController pc ) {
		m_pc = pc;
	}

	public void SetMessagePanel( MessagePanel msg ) {
		m_msg = msg;
	}

	public bool IsReading() {
		return m_phase != ePhase.None;
	}

	/// <summary>
	/// Returns false while loading and true otherwise, doing nothing when the block is already
	/// shown; the initial -1 matches no block. first scrolls to the top instead of the saved
	/// position.
	/// </summary>
	public bool ReadReplay( int block, bool first ) {
		if( IsReading() ) return false;
		if( m_block == block ) return true;
		m_block = block;

		ClearItems();
		SetBottomText( "読み込み中です" );
		UpdateLayout();
		SetScrollPosition( 0.0f );

		if( m_block == 0 ) {
			m_list = ResourceManager.Instance.GetMyReplayList();
			SetupReplay(first?0.0f:s_scrollPos);
		}
		else {
			m_list = ResourceManager.Instance.GetReplayList( m_block );
			m_error = false;
			if( m_list.IsValid() ) {
				SetupReplay(first?0.0f:s_scrollPos);
			}
			else {
				// For example, block 3 gives "Replay03".
				m_name = string.Format( "Replay{0:00}", m_block );
				m_phase = ePhase.StartRead;
				m_tc.EnableJump( false );
			}
		}
		return true;
	}

	private void SetupReplay( float pos ) {
		List<ReplayData> list = m_list.GetList();
		if( list.Count >0 ) {
			// Iterates backwards so the last list entry becomes the first row created.
			for( int i=list.Count-1;i>=0;i-- ) {
				ReplayData r = list[i];
				ReplayItemController item = CreateItem( m_prefab, this );
				item.Setup( r, this, m_win, m_lose, m_tc );
			}
			EraseBottomText();
		}
		else {
			SetBottomText( m_error ? "読み込めませんでした" : "対戦映像はありません" );
		}
		BottomToTop();
		UpdateLayout();
		SetScrollPosition( pos );
		m_phase = ePhase.None;
		// Re-enables the tab jumping that ReadReplay disabled for a network load.
		m_tc.EnableJump( true );
	}

	private void Quit() {
		m_phase = ePhase.WaitQuit;
		GameMode.Instance.SetQuitEnd();
	}

	/// <summary>
	/// Saves the block in the panel and the scroll position here before the panel hides for
	/// playback.
	/// </summary>
	public void Play( ReplayData rd ) {
		m_pc.SetBlock( m_block );
		MemoryScrollPos();
		m_pc.Replay( rd );
	}
	public void MemoryScrollPos() {
		s_scrollPos = GetScrollPosition();
	}
}
