/*
 * Replay tab panel. On its first Update it loads replays for a block through
 * ReplayScrollController, and each frame it lets the ranking controls return only when no load is
 * running. s_lastBlock is static, so the block chosen before a replay starts outlives this
 * instance; -1 means take the block from the ranking controller and start at the top.
 */
using UnityEngine;
using UnityEngine.UI;
using NCMB;

public class ReplayPanelController : RankingBasePanelController {
	private static int s_lastBlock = -1;

	private Arena m_arena;
	private ReplayScrollController m_sc;
	private int m_myBlock;
	
	void Start() {
		m_myBlock = PlayerData.Instance.GetRankBlock();
		Init( s_lastBlock );
		SetupSC();
		Off();
	}

	void Update() {
		if( m_first ) {
			m_first = false;
			FirstUpdate();
		}
		bool ret = !m_sc.IsReading();
		m_rc.SetReturn( ret );
		m_rc.UpdateRank( ret, m_myBlock );
		if( m_cheat ) {
			return;
		}
	}

	void FirstUpdate() {
		SetupReplay();
	}

	private void SetupSC() {
		if( m_sc == null ) {
			m_sc = transform.Find("ReplayScrollBg").GetComponent<ReplayScrollController>();
			m_sc.SetPanel( this );
		}
	}

	public void SetArena( Arena a, MessagePanel msg, NetError net ) {
		m_arena = a;
		if( m_sc == null ) SetupSC();
		m_sc.SetMessagePanel( msg );
		m_sc.SetNetError( net );
	}

	// 戻る
	protected override void _Return() {
		m_arena.On();
		// Stored with the scroll position so that reopening shows the same block and place.
		s_lastBlock = m_rc.GetBlock();
		m_sc.MemoryScrollPos();
	}

	// ランキング切替
	protected override void _OnRank() {
		s_lastBlock = -1;
		SetupReplay();
	}

	// リプレイ
	private void SetupReplay() {
		bool first = false;
		int block = s_lastBlock;
		if( block < 0 ) {
			block = m_rc.GetBlock();
			first = true;
		}
		m_sc.ReadReplay( block, first );
	}
	public void SetBlock( int b ) {
		s_lastBlock = b;
	}
	public void Replay( ReplayData rd ) {
		m_arena.Replay( rd );
		Off();
	}
	public override bool IsReplay() { return true; }
}
