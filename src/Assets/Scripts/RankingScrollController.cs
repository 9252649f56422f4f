/*
 * Drives a scrollable ranking list as a per-frame state machine. ReadRanking picks a month and
 * block, then either shows a cached list at once or lets Update poll mBaaSManager: when the block
 * is the player's own, it first counts scores to set the player's rank, then reads the top 100
 * entries by score. Network loss or repeated failures move into NetworkError, which waits for the
 * retry dialog and then resumes the saved phase or quits. Tab jumping is disabled from the start
 * of a network load until its result is shown.
 */
using UnityEngine;
using System.Collections.Generic;
using NCMB;
using UnityEngine.UI;

public class RankingScrollController : ScrollViewController<RankingItemController> {
	[SerializeField]
	private GameObject		m_prefab;

	/// <summary>
	/// Load phases advanced by Update; None means idle and is the only phase in which ReadRanking
	/// starts a new load.
	/// </summary>
	private enum ePhase {
		None,
		StartCount,
		Count,
		StartRead,
		Read,
		WaitQuit,
		NetworkError
	};
	private ePhase m_phase;
	/// <summary>
	/// Phase to resume when the retry dialog closes without an abort.
	/// </summary>
	private ePhase m_rphase;

	private mBaaSManager m_mbaas;

	private int m_block;
	private int m_month;
	private int m_lastMonth;
	private int m_mn;
	private int m_lmn;
	private bool m_isLast;

	private RankingDataList m_list;

	private string m_dataName;

	private int m_pt;

	private TabPanelController m_tc;

	private MessagePanel m_msg;

	private NetError m_net;

	private RankingPanelController m_rc;

	private bool m_error;
	private int m_retryCnt;

	private void Awake() {
		m_msg = GameObject.Find("MessagePanel").GetComponent<MessagePanel>();
	}

	private void Start() {
		m_tc = GameObject.Find("TabPanel").GetComponent<TabPanelController>();

		InitScrollController("RankingScrollPanel");

		m_mbaas = mBaaSManager.Instance;
		
		// Ranking data names use the month modulo 3, so January (1) gives 1 and its previous month
		// December (12) gives 0; wrapping to 12 keeps January's last month valid.
		m_month = PlayerData.Instance.GetMonth();
		m_lastMonth = m_month - 1;
		if( m_lastMonth < 1 ) m_lastMonth = 12;
		m_mn = m_month % 3;
		m_lmn = m_lastMonth % 3;

		m_isLast = false;
		// -1 matches no real block, so the first ReadRanking call always loads.
		m_block = -1;
		m_phase = ePhase.None;

		SetBottomText( "読み込み中です" );
		UpdateLayout();
		RectTransform rt = transform as RectTransform;
		SetImageSize( true, rt.rect.height );
	}

	private void Update() {
		switch( m_phase ) {
		case ePhase.None:
			break;
		case ePhase.StartCount:
			if( mBaaSManager.Reachable() ) {
				if( m_mbaas.CountData( m_dataName, "score", m_pt ) ) {
					m_phase = ePhase.Count;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.Count:
			if( !m_mbaas.IsExec() ) {
				if( m_mbaas.IsSuccess( true ) ) {
					m_net.Off();
					// The count plus one becomes the rank, so a count of 0 gives rank 1; it is
					// stored as last month's or this month's rank depending on m_isLast.
					int rank = m_mbaas.GetCount() + 1;
					if( m_isLast ) {
						PlayerData.Instance.SetLastRank( rank );
					}
					else {
						PlayerData.Instance.SetRank( rank );
					}
					mBaaSAgent.Instance.SaveRequest( false );
					m_rc.UpdateRank();
					m_phase = ePhase.StartRead;
				}
				else {
					m_net.On( m_mbaas.GetResult() );
					// After Const.RetryMax failed counts the retry dialog is shown, and the resume
					// phase is forced to StartCount so the count is requested again instead of
					// Count re-reading the finished failed call.
					if( ++m_retryCnt >= Const.RetryMax ) {
						NotReachable();
						m_rphase = ePhase.StartCount;
						m_retryCnt = 0;
					}
					else {
						m_phase = ePhase.StartCount;
					}
				}
			}
			break;
		case ePhase.StartRead:
			if( mBaaSManager.Reachable() ) {
				if( m_mbaas.GetObjectsDescending( m_dataName, 100, "score" ) ) {
					m_phase = ePhase.Read;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.Read:
			if( !m_mbaas.IsExec() ) {
				m_tc.EnableJump( true );
				// The list is emptied before filling so a repeated load does not append to earlier
				// entries; on failure it stays empty and SetupRanking shows the error text.
				m_list.Clear();
				if( m_mbaas.IsSuccess( true ) ) {
					m_net.Off();
					List<NCMBObject> objs = m_mbaas.GetObjects();
					for( int i=0;i<objs.Count;i++ ) {
						m_list.Add( objs[i] );
					}
					m_list.SetRank();
					m_error = false;
				}
				else {
					m_error = true;
				}
				SetupRanking();
			}
			break;
		case ePhase.WaitQuit:
			break;
		case ePhase.NetworkError:
			// Waits while the message panel is open; afterwards an abort quits, otherwise the
			// phase saved by NotReachable resumes and issues its request again.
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

	/// <summary>
	/// True in every phase except None, including WaitQuit and NetworkError.
	/// </summary>
	public bool IsReading() {
		return m_phase != ePhase.None;
	}

	/// <summary>
	/// Returns false while a load is running and true otherwise, skipping the reload when the same
	/// block and month are already shown. m_rc is stored even when the call returns early.
	/// </summary>
	public bool ReadRanking( int block, bool isLast, RankingPanelController rc ) {
		m_rc = rc;
		if( IsReading() ) return false;
		if( m_block == block ) {
			if( m_isLast == isLast ) return true;
		}
		m_block = block;
		m_isLast = isLast;

		ClearItems();
		UpdateLayout();
		SetScrollPosition( 0.0f );

		int mn = m_isLast ? m_lmn : m_mn;
		// For example, month code 1 and block 5 give "Rank105".
		m_dataName = string.Format( "Rank{0}{1:00}", mn, m_block );
		m_list = ResourceManager.Instance.GetRankingList( m_block, m_isLast );
		m_error = false;
		// A list that is already valid is shown at once with no network phase.
		if( m_list.IsValid() ) {
			SetupRanking();
		}
		else {
			SetBottomText( "読み込み中です" );
			m_retryCnt = 0;
			if( m_isLast ) {
				// Only the player's own block needs a count first, using the player's stored
				// points for that month.
				if( PlayerData.Instance.GetLastRankBlock() == m_block ) {
					m_pt = PlayerData.Instance.GetLastRankPoint();
					m_phase = ePhase.StartCount;
				}
				else {
					m_phase = ePhase.StartRead;
				}
			}
			else {
				if( PlayerData.Instance.GetRankBlock() == m_block ) {
					m_pt = PlayerData.Instance.GetRankPoint();
					m_phase = ePhase.StartCount;
				}
				else {
					m_phase = ePhase.StartRead;
				}
			}
			m_tc.EnableJump( false );
		}
		return true;
	}

	/// <summary>
	/// Builds one item per entry; with no entries the bottom text tells a read failure apart from
	/// an empty last-month class or a not-yet-tallied current ranking. Ends every load by returning
	/// to None.
	/// </summary>
	private void SetupRanking() {
		List<RankingData> list = m_list.GetList();
		if( list.Count >0 ) {
			for( int i=0;i<list.Count;i++ ) {
				RankingData r = list[i];
				RankingItemController item = CreateItem( m_prefab, this );
				item.Setup( r );
			}
			EraseBottomText();
		} else if( m_error ) {
			SetBottomText( "読み込めませんでした" );
		} else {
			SetBottomText( m_isLast ? "このクラスの参加者はいません" : "ランキングはまだ集計されていません" );
		}
		BottomToTop();
		UpdateLayout();
		SetScrollPosition( 0.0f );
		m_phase = ePhase.None;
	}

	/// <summary>
	/// WaitQuit never changes phase again, so no further loads start once quitting.
	/// </summary>
	private void Quit() {
		m_phase = ePhase.WaitQuit;
		GameMode.Instance.SetQuitEnd();
	}
}
