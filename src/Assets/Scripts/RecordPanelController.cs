/*
 * Shows the player's purchase history split into this month and last month. On(true) clears the
 * data and starts Update's state machine, which pages through the record bucket Const.QueryLimit
 * objects at a time and sorts each record into the current, last-month or delete list. Reading
 * stops at an empty or failed page; both scroll views are then filled and every older record is
 * deleted one request at a time. Tab jumping and the close button stay disabled while loading and
 * while GameMode reports on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NCMB;

public class RecordPanelController : LanguageBehaviour {
	private Shop m_shop;
	private TabPanelController m_tc;
	private MessagePanel m_msg;
	private mBaaSManager m_mbaas;
	private ShopDataList m_shopList;

	private enum ePhase {
		None,
		StartRead,
		Read,
		StartDelete,
		Delete,
		WaitQuit,
		NetworkError
	};
	private ePhase m_phase;
	private ePhase m_rphase;

	private RecordScrollController m_lastSc;
	private RecordScrollController m_currentSc;

	/// <summary>
	/// Keyed by the record itself, so entries stay ordered by RecordData.CompareTo (date, product
	/// id, read index).
	/// </summary>
	private SortedList<RecordData,RecordData> m_last = new SortedList<RecordData,RecordData>();
	private SortedList<RecordData,RecordData> m_current = new SortedList<RecordData,RecordData>();
	private List<RecordData> m_delList = new List<RecordData>();
	/// <summary>
	/// Counts records during reading to give each a distinct sort index, then is reset to 0 and
	/// reused as the position in m_delList while deleting.
	/// </summary>
	private int m_idx;
	/// <summary>
	/// Offset of the next page; grows by Const.QueryLimit after each non-empty page.
	/// </summary>
	private int m_skip;

	/// <summary>
	/// Loading state of the buttons; the end of Update combines it with GameMode every frame.
	/// </summary>
	private bool m_enable = true;

	private Button m_close;

	private NetError m_net;

	private Text m_gpB;
	private Text m_gp;

	public void Init( Shop shop, TabPanelController tc, MessagePanel msg ) {
		m_shop = shop;
		m_tc = tc;
		m_msg = msg;
		m_mbaas = mBaaSManager.Instance;

		m_phase = ePhase.None;

		m_lastSc = transform.Find( "RecordLastMonth/RecordScrollBg" ).GetComponent<RecordScrollController>();
		m_currentSc = transform.Find( "RecordMonth/RecordScrollBg" ).GetComponent<RecordScrollController>();

		m_gpB = transform.Find( "BottomPanel/payment_label/payment_Text" ).GetComponent<Text>();
		m_gp = transform.Find( "BottomPanel/free_label/free_Text" ).GetComponent<Text>();
		UpdateGp();

		m_lastSc.Init();
		m_currentSc.Init();

		m_close = transform.Find( "BottomPanel/CloseButton" ).GetComponent<Button>();
		m_close.onClick.AddListener( ()=> { OnCloseClick(); } );
		Off();
	}
	
	/// <summary>
	/// The second label shows the total minus GpB, for example 150 and 100 give 50.
	/// </summary>
	public void UpdateGp() {
		int gp = PlayerData.Instance.GetGp();
		int gpB = PlayerData.Instance.GetGpB();
		m_gpB.text = gpB.ToString();
		m_gp.text = (gp-gpB).ToString();
	}

	public void SetShopList( ShopDataList slist ) {
		m_shopList = slist;
	}

	private void Update() {
		switch( m_phase ) {
		case ePhase.None:
			break;
		case ePhase.StartRead:
			if( mBaaSManager.Reachable() ) {
				if( m_mbaas.GetObjects( PlayerData.Instance.GetRecordBucketName(), Const.QueryLimit, m_skip ) ) {
					EnableButtons( false );
					m_phase = ePhase.Read;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.Read:
			if( !m_mbaas.IsExec() ) {
				bool isLast = false;
				if( m_mbaas.IsSuccess( true ) ) {
					m_net.Off();
					int year = PlayerData.Instance.GetYear();
					int month = PlayerData.Instance.GetMonth();
					int ly = year;
					// The previous month wraps across the year: month 1 gives month 12 of the year
					// before.
					int lm = month-1;
					if( lm < 1 ) {
						lm = 12;
						ly -= 1;
					}
					List<NCMBObject> objs = m_mbaas.GetObjects();
					// An empty page means all records have been read; a failed read also ends
					// reading and keeps whatever earlier pages produced.
					if( objs == null || objs.Count <= 0 ) {
						isLast = true;
					}
					else {
						foreach( NCMBObject b in objs ) {
							RecordData r = new RecordData( b, m_shopList, ++m_idx );
							if( r.GetYear() == year && r.GetMonth() == month ) {
								m_current.Add( r, r );
							}
							else if( r.GetYear() == ly && r.GetMonth() == lm ) {
								m_last.Add( r, r );
							}
							else {
								// Records from any other month are queued for deletion on the
								// server.
								m_delList.Add( r );
							}
						}
					}
				}
				else {
					isLast = true;
				}
				if( isLast ) {
					m_currentSc.Setup( m_current, false );
					m_lastSc.Setup( m_last, false );
					m_idx = 0;
					if( m_delList.Count > 0 ) {
						m_phase = ePhase.StartDelete;
					}
					else {
						EnableButtons( true );
						m_phase = ePhase.None;
					}
				}
				else {
					m_skip += Const.QueryLimit;
					m_phase = ePhase.StartRead;
				}
			}
			break;
		case ePhase.StartDelete:
			// Deletes one queued record per request; the index advances after each finished
			// request whatever its outcome.
			if( m_mbaas.DeleteData( m_delList[m_idx].GetObject() ) ) {
				m_phase = ePhase.Delete;
			}
			break;
		case ePhase.Delete:
			if( !m_mbaas.IsExec() ) {
				if( m_mbaas.IsSuccess( true ) ) {
					m_net.Off();
				}
				if( ++m_idx >= m_delList.Count ) {
					EnableButtons( true );
					m_phase = ePhase.None;
				}
				else {
					m_phase = ePhase.StartDelete;
				}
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
		// While m_enable is true, buttons turn off when GameMode is on and back on when it is off;
		// while it is false nothing changes here. _EnableButtons is used so m_enable keeps the
		// loading state.
		bool e = !GameMode.Instance.IsOn();
		if( e != m_enable ) {
			if( m_enable ) {
				_EnableButtons( false );
			}
		}
		else if( e && m_enable ) {
			_EnableButtons( true );
		}
	}

	private bool IsAbort() {
		return m_msg.IsAbort();
	}

	private void EnableButtons( bool e ) {
		m_enable = e;
		_EnableButtons( e );
	}
	private void _EnableButtons( bool e ) {
		m_tc.EnableJump( e );
		m_close.interactable = e;
	}

	private void NotReachable() {
		m_rphase = m_phase;
		m_phase = ePhase.NetworkError;
		m_msg.RetryOn( "サーバーとの通信ができません\n通信環境を整えてください" );
	}

	public void SetNetError( NetError net ) {
		m_net = net;
	}

	/// <summary>
	/// With dirty set, discards all loaded records and restarts reading from offset 0, showing the
	/// loading text in both views; otherwise keeps the current views and stays idle.
	/// </summary>
	public void On( bool dirty ) {
		gameObject.SetActive( true );
		UpdateGp();
		if( dirty ) {
			m_phase = ePhase.StartRead;
			m_skip = 0;
			m_idx = 0;
			m_last.Clear();
			m_current.Clear();
			m_delList.Clear();
			m_currentSc.Setup( m_current, true );
			m_lastSc.Setup( m_last, true );
		}
		else {
			m_phase = ePhase.None;
		}
	}
	private void Off() {
		gameObject.SetActive( false );
	}

	private void Quit() {
		m_phase = ePhase.WaitQuit;
		GameMode.Instance.SetQuitEnd();
	}

	/// <summary>
	/// Hides this panel and hands control back to the shop panel.
	/// </summary>
	private void OnCloseClick() {
		SoundManager.SePlay( SoundId.SN_SYS_ButtonCancel );
		Off();
		m_shop.On();
	}
}
