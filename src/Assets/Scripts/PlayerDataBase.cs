/*
 * Keeps one player's saved state: currency, level, rate, rank-match data, the two time-recovered
 * power pools, tickets, stage clear flags, bought items, login times and a few UI choices. Every
 * field is stored after passing through DataProtector.Mask and is read back by masking again. The
 * DataChecker created over this object guards the fields: Sum resets it, feeds it the fields and
 * extra cross terms, and returns its total. Mutators follow one order: check IsValid, change the
 * fields, then call Freeze. Init fills a new player and Set fills from an NCMBObject backup; Get
 * writes the values back unmasked. AllocateStage must size the stage array before Init, Set, Get
 * or any stage method runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using NCMB;

/// <summary>
/// プレイヤーデータベース
/// </summary>
public class PlayerDataBase : IValidater
{
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public PlayerDataBase()
	{
		// Only the checker is created here. Every field keeps its initializer, and m_stage stays
		// null until AllocateStage sizes it.
		this.InitChecker();
	}
	/// <summary>
	/// コピーコンストラクタ
	/// </summary>
	/// <param name="p">The p.</param>
	public PlayerDataBase( PlayerDataBase p )
	{
		// The copy gets its own checker instead of the source's, and the Freeze at the end seals
		// the copied values with it. Fields are copied as stored, still masked, so no unmasking or
		// remasking happens along the way.
		this.InitChecker();
		
		// The date holders and the game info are taken through Clone, while ints, doubles and
		// bools are assigned directly.
		m_createDate = p.m_createDate.Clone();
		Debug.Log(  "CreateDate:" + m_createDate );
		m_playerNo = p.m_playerNo;
		m_winCnt = p.m_winCnt;
		m_noneCnt = p.m_noneCnt;
		m_abortCnt = p.m_abortCnt;
		m_gp = p.m_gp;
		m_gpB = p.m_gpB;
		m_gpOther = p.m_gpOther;
		m_gpMsg = p.m_gpMsg;
		m_gpMsgIOS = p.m_gpMsgIOS;
		m_lvl = p.m_lvl;
		m_exp = p.m_exp;
		m_bestRatePt = p.m_bestRatePt;
		m_ratePt = p.m_ratePt;
		m_rankPt = p.m_rankPt;
		m_power = p.m_power;
		m_normalPower = p.m_normalPower;
		m_ticket = p.m_ticket;
		m_powerTime = p.m_powerTime.Clone();
		m_normalPowerTime = p.m_normalPowerTime.Clone();
		m_addTime = p.m_addTime;
		m_addNormalTime = p.m_addNormalTime;
		m_currentBook = p.m_currentBook;
		m_currentStage = p.m_currentStage;
		m_questRetry = p.m_questRetry;
		m_scene = p.m_scene;
		m_stuff = p.m_stuff;
		m_lastLoginTime = p.m_lastLoginTime.Clone();
		m_loginTime = p.m_loginTime.Clone();
		m_gameInfo = p.m_gameInfo.Clone();
		m_arena = p.m_arena;
		m_rankBlock = p.m_rankBlock;
		m_lastRankBlock = p.m_lastRankBlock;
		m_lastRank = p.m_lastRank;
		m_lastRankPt = p.m_lastRankPt;
		m_rankMonth = p.m_rankMonth;
		m_rankReward = p.m_rankReward;
		m_cardSort = p.m_cardSort;
		m_announce = p.m_announce;
		m_nannounce = p.m_nannounce;
		// The item list is rebuilt from the source's values, each added as both key and value, the
		// same way BuyItem and Set add items. The masked id therefore serves as both lookup key
		// and stored value.
		m_hasItem.Clear();
		IList<int> ints = p.m_hasItem.Values;
		for ( int i = 0; i < ints.Count; i++ )
		{
			int v = ints[i];
			m_hasItem.Add( v, v );
		}
		// giftcodes
		m_giftId = p.m_giftId;
		// A new array of the source's length is filled flag by flag, so the copy's stage flags
		// live in their own array. This needs p.m_stage to be non-null, which means AllocateStage
		// must have run on the source.
		m_stage = new bool[p.m_stage.Length];
		for ( int i = 0; i < m_stage.Length; i++ )
		{
			m_stage[i] = p.m_stage[i];
		}
		// m_use and m_useNormal are not copied, so the copy starts with both false and its power
		// timers are not paused.
		m_powerCnt = p.m_powerCnt;
		m_normalPowerCnt = p.m_normalPowerCnt;
		
		// Freeze runs only after every field has been assigned, so the checker records the
		// finished copy rather than a partial one.
		this.Freeze();
	}
	
	// チェッカー
	public DataChecker Checker
	{
		get
		{
			return m_checker;
		}
	}
	/// <summary>
	/// チェッカーを初期化
	/// </summary>
	public void InitChecker()
	{
		// Both constructors call this before any field work. The checker is given this object and
		// false.
		m_checker = new DataChecker( this, false );
	}

	/// <summary>
	/// データの検査を行う
	/// </summary>
	/// <returns>有効ならばtrue.</returns>
	public bool IsValid()
	{
		return this.Checker.IsValid();
	}
	/// <summary>
	/// 凍結をする
	/// </summary>
	public void Freeze()
	{
		this.Checker.Freeze();
	}
	/// <summary>
	/// 凍結前にチェックコードを計算する
	/// </summary>
	/// <returns>チェックコードの乱数列.</returns>
	public uint Sum()
	{
		// This is the IValidater hook. It clears the checker, feeds it the stored (masked) values
		// of the guarded fields, and returns Checker.Total() as the check code.
		this.Checker.Reset();
		// Date holders feed themselves into the checker through their own Sum, so their content
		// counts without being unpacked here.
		this.m_createDate.Sum( this.Checker );
		this.Checker.Sum( m_playerNo );
		this.Checker.Sum( m_winCnt );
		this.Checker.Sum( m_noneCnt );
		this.Checker.Sum( m_abortCnt );
		this.Checker.Sum( m_gp );
		this.Checker.Sum( m_gpB );
		this.Checker.Sum( m_gpOther );
		this.Checker.Sum( m_gpMsg );
		this.Checker.Sum( m_gpMsgIOS );
		this.Checker.Sum( m_lvl );
		this.Checker.Sum( m_exp );
		this.Checker.Sum( m_bestRatePt );
		this.Checker.Sum( m_ratePt );
		this.Checker.Sum( m_rankPt );
		this.Checker.Sum( m_power );
		this.Checker.Sum( m_normalPower );
		this.Checker.Sum( m_ticket );
		this.m_powerTime.Sum( this.Checker );
		this.m_normalPowerTime.Sum( this.Checker );
		this.Checker.Sum( m_addTime );
		this.Checker.Sum( m_addNormalTime );
		// stage
		if ( m_stage != null )
		{
			for ( int i = 0; i < m_stage.Length; i++ )
			{
				this.Checker.Sum( m_stage[i] );
			}
		}
		this.Checker.Sum( m_currentBook );
		this.Checker.Sum( m_currentStage );
		this.Checker.Sum( m_questRetry );
		this.Checker.Sum( m_giftId );
		this.Checker.Sum( m_scene );
		this.Checker.Sum( m_stuff );
		// log_in time
		this.m_lastLoginTime.Sum( this.Checker );
		this.m_loginTime.Sum( this.Checker );
		// 入り組んだ計算と近似値
		this.Checker.Sum( ( m_noneCnt - m_currentBook ) * m_questRetry );
		this.Checker.Sum( ( m_abortCnt + m_currentStage ) * m_giftId );
		this.Checker.Sum( ( m_playerNo - m_lvl ) * m_exp );
		this.Checker.Sum( ( m_winCnt + m_exp ) * m_lvl );
		this.Checker.Sum( ( m_gpB - m_ratePt ) * m_rankPt );
		this.Checker.Sum( ( m_gpOther - m_gp ) * m_power );
		this.Checker.Sum( ( m_ratePt - m_normalPower ) * m_gp );
		this.Checker.Sum( ( m_ticket + m_rankPt ) * m_bestRatePt );
		// gameInfo
		this.Checker.Sum( (int)m_gameInfo.m_mode );
		this.Checker.Sum( m_gameInfo.m_enemyRate );
		// arena and rank block
		this.Checker.Sum( m_arena );
		this.Checker.Sum( m_rankBlock );
		this.Checker.Sum( m_lastRankBlock );
		this.Checker.Sum( m_lastRank );
		this.Checker.Sum( m_lastRankPt );
		this.Checker.Sum( m_rankMonth );
		this.Checker.Sum( m_rankReward );
		this.Checker.Sum( m_cardSort );
		// announce
		this.Checker.Sum( m_announce );
		this.Checker.Sum( m_nannounce );
		// light_items
		IList<int> ints = m_hasItem.Values;
		for ( int i = 0; i < ints.Count; i++ )
		{
			this.Checker.Sum( ints[i] );
		}
		// 近似式
		DataProtector protecter = DataProtector.Instance;
		int rewardValue = protecter.Mask(m_rankReward) ? 3 : 7;
		int arenaValue = protecter.Mask(m_arena) ? 1 : 0;
		this.Checker.Sum( ( m_rankBlock - m_rankMonth ) * rewardValue );
		this.Checker.Sum( ( m_rankBlock + rewardValue ) * m_rankMonth );
		this.Checker.Sum( ( m_rankBlock - m_rankMonth ) * arenaValue );
		this.Checker.Sum( ( m_rankBlock + arenaValue ) * m_rankMonth );
		this.Checker.Sum( ( m_lastRankPt - m_lastRankBlock ) * m_lastRank );
		this.Checker.Sum( ( m_lastRankPt + m_lastRank ) * m_lastRankBlock );
		this.Checker.Sum( ( m_announce - m_cardSort ) * m_nannounce );
		this.Checker.Sum( ( m_announce + m_nannounce ) * m_cardSort );
		
		// m_powerCnt, m_normalPowerCnt, m_use and m_useNormal are never fed in. Those can change
		// without a Freeze and without breaking IsValid.
		return this.Checker.Total();
	}

	/// <summary>
	/// プレイヤーデータの初期化(新規作成時に設定する)
	/// </summary>
	public void Init()
	{
		// Sets the defaults for a brand-new player: level 1, power 3, normal power 6, scene 3 and
		// card sort 2. Player number, rank fields, announcements and gift id get -1, used here as
		// the unset marker. Every value is masked before storing.
		DataProtector protecter = DataProtector.Instance;
		
		// The creation date is the current SystemTimer time. The log line only prints it.
		this.m_createDate.Set( SystemTimer.Instance.Now() );
		Debug.Log(  "CreateDate:" + m_createDate );
		this.m_playerNo = protecter.Mask( -1 );
		this.m_winCnt = protecter.Mask( 0 );
		this.m_noneCnt = protecter.Mask( 0 );
		this.m_abortCnt = protecter.Mask( 0 );
		this.m_gp = protecter.Mask( 0 );
		this.m_gpB = protecter.Mask( 0 );
		this.m_gpOther = protecter.Mask( 0 );
		this.m_gpMsg = protecter.Mask( false );
		this.m_gpMsgIOS = protecter.Mask( false );
			
		// Level starts at 1, which also keeps the (m_winCnt + m_exp) * m_lvl cross term in Sum
		// from collapsing to a constant 0 on unmasked data.
		this.m_lvl = protecter.Mask( 1 );
		this.m_exp = protecter.Mask( 0 );
		this.m_bestRatePt = protecter.Mask( 0 );
		this.m_ratePt = protecter.Mask( 0 );
		this.m_rankPt = protecter.Mask(0);
		this.m_power = protecter.Mask(3);
		this.m_normalPower = protecter.Mask(6);
		this.m_ticket = protecter.Mask(0);
		// Power timers start at m_invalidTime, a fixed date in year 1. They are only read once
		// power has dropped below full, and by then UsePower has reset them to the current time.
		this.m_powerTime.Set( m_invalidTime );
		this.m_normalPowerTime.Set( m_invalidTime );
		this.m_addTime = protecter.Mask(0d);
		this.m_addNormalTime = protecter.Mask(0d);
		this.m_currentBook = protecter.Mask(0);
		this.m_currentStage = protecter.Mask(0);
		this.m_questRetry = protecter.Mask(0);
		this.m_scene = protecter.Mask(3);
		this.m_stuff = protecter.Mask(false);

		// Both login times start at m_invalidTime, so the first SetLoginTime always finds a
		// different calendar day and reports a first login.
		this.m_lastLoginTime.Set( m_invalidTime );
		this.m_loginTime.Set( m_invalidTime );

		// not serialize
		m_gameInfo.Set( GameMode.eMode.Single, 0, false, false );
		
		this.m_arena = protecter.Mask(false);
		this.m_rankBlock = protecter.Mask(-1);
		this.m_lastRankBlock = protecter.Mask(-1);
		this.m_lastRank = protecter.Mask(-1);
		this.m_lastRankPt = protecter.Mask(-1);
		this.m_rankMonth = protecter.Mask(-1);
		this.m_rankReward = protecter.Mask(false);
		this.m_cardSort = protecter.Mask(2);
		
		this.m_announce = protecter.Mask(-1);
		this.m_nannounce = protecter.Mask(-1);
		
		this.m_hasItem.Clear();
		
		// giftcodes
		this.m_giftId = protecter.Mask(-1);
		
		// InitStage walks m_stage.Length, so AllocateStage must already have sized the array, or
		// this throws NullReferenceException.
		this.InitStage();
		
		// A counter of -1 makes the next UpdatePower or UpdateNormalPower call preset it to 180,
		// step it to 181 and run its time check immediately.
		this.m_powerCnt = -1;
		this.m_normalPowerCnt = -1;
		
		// 書き込み禁止
		this.Freeze();
	}
	/// <summary>
	/// ステージを確保する
	/// </summary>
	public void AllocateStage()
	{
		// The array is replaced only when it is missing or its length differs from the resource
		// stage count. A new array holds plain false values, and all previous flags are lost. For
		// example, if the count grows from 10 to 12, all ten old flags are dropped. Freeze follows
		// because the flags are part of Sum.
		int n = ResourceManager.Instance.GetStageCount();
		if ( this.m_stage == null || this.m_stage.Length != n )
		{
			this.m_stage = new bool[n];
		}
		this.Freeze();
	}
	/// <summary>
	/// ステージフラグの初期化
	/// </summary>
	void InitStage()
	{
		DataProtector protecter = DataProtector.Instance;
		
		// Each flag stores Mask(false) rather than the raw default, which is what IsClearStage
		// unmasks. This method does not Freeze; Init calls Freeze afterwards.
		for ( int i = 0; i < this.m_stage.Length ; i++ )
		{
			this.m_stage[i] = protecter.Mask(false);
		}
	}

	//----------------------------------------------------------
	// バックアップデータの読み書き
	//
	/// <summary>
	/// プレイヤーデータの取得
	/// </summary>
	/// <param name="obj">NCMBハンドル</param>
	/// <returns>成功したらtrue</returns>
	public bool Get( NCMBObject obj )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			// When the check code does not match, nothing is written to obj, so a state that fails
			// validation is never backed up.
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		// Values go out after one more Mask, which returns the plain value, because Set masks each
		// one again on reading. Date holders go out as strings.
		obj[m_keyCreateDate] = m_createDate.ToString();
		
		obj[m_keyPlayerNo] = protecter.Mask(this.m_playerNo);
		obj[m_keyWinCnt] = protecter.Mask(this.m_winCnt);
		obj[m_keyNoneCnt] = protecter.Mask(this.m_noneCnt);
		obj[m_keyAbortCnt] = protecter.Mask(this.m_abortCnt);
		obj[m_keyGp] = protecter.Mask(this.m_gp);
		obj[m_keyGpB] = protecter.Mask(this.m_gpB);
		obj[m_keyGpOther] = protecter.Mask(this.m_gpOther);
		obj[m_keyGpMsg] = protecter.Mask(this.m_gpMsg);
		obj[m_keyGpMsgIOS] = protecter.Mask(this.m_gpMsgIOS);
		obj[m_keyLvl] = protecter.Mask(this.m_lvl);
		obj[m_keyExp] = protecter.Mask(this.m_exp);
		obj[m_keyBestRate] = protecter.Mask(this.m_bestRatePt);
		obj[m_keyRate] = protecter.Mask(this.m_ratePt);
		obj[m_keyRank] = protecter.Mask(this.m_rankPt);
		obj[m_keyPower] = protecter.Mask(this.m_power);
		obj[m_keyNormalPower] = protecter.Mask(this.m_normalPower);
		obj[m_keyTicket] = protecter.Mask(this.m_ticket);
		obj[m_keyTicketTime] = m_powerTime.ToString();
		obj[m_keyNormalTicketTime] = m_normalPowerTime.ToString();
		obj[m_keyAddTime] = protecter.Mask(this.m_addTime);
		obj[m_keyAddNormalTime] = protecter.Mask(this.m_addNormalTime);
		// キーをリセット
		obj.Remove( m_keyStage );
		for ( int i = 0; i < m_stage.Length; i++ )
		{
			obj.AddToList( m_keyStage, protecter.Mask(this.m_stage[i]) );
		}

		// Current book, current stage, quest retry, gift id and scene go out unmasked like the
		// fields above them.
		obj[m_keyCurrentBook] = protecter.Mask(this.m_currentBook);
		obj[m_keyCurrentStage] = protecter.Mask(this.m_currentStage);
		obj[m_keyQuestRetry] = protecter.Mask(this.m_questRetry);
		obj[m_keyGiftsId] = protecter.Mask(this.m_giftId);
		obj[m_keyScene] = protecter.Mask(this.m_scene);
		// stuff
		obj[m_keyStuff] = false;

		// log_in time
		obj[m_keyLastLoginTime] = m_lastLoginTime.ToString();
		
		// GameInfo
		obj[m_keyGIvalid] = m_gameInfo.IsValid();
		// Game info is written raw: its valid flag, its mode cast to int, and its rate. Only the
		// last login time has a key; m_loginTime is not written.
		obj[m_keyGImode] = (int)m_gameInfo.GetMode();
		obj[m_keyGIrate] = m_gameInfo.GetRate();
		
		// arena and rank info
		obj[m_keyArena] = protecter.Mask( this.m_arena );
		// Rank-match and announcement fields are unmasked on the way out, matching how Set reads
		// them back.
		obj[m_keyRankBlock] = protecter.Mask( this.m_rankBlock );
		obj[m_keyLastRankBlock] = protecter.Mask( this.m_lastRankBlock );
		obj[m_keyLastRank] = protecter.Mask( this.m_lastRank );
		obj[m_keyLastRankPt] = protecter.Mask( this.m_lastRankPt );
		obj[m_keyRankMonth] = protecter.Mask( this.m_rankMonth );
		obj[m_keyRankReward] = protecter.Mask( this.m_rankReward );
		obj[m_keyCardSort] = protecter.Mask( this.m_cardSort );
		
		obj[m_keyAnnounce] = protecter.Mask( m_announce );
		obj[m_keyNAnnounce] = protecter.Mask( m_nannounce );
		
		// light
		IList<int> ints = this.m_hasItem.Values;
		// Items are saved as a count under itemCnt plus keys item0, item1, and so on, in ascending
		// masked-key order. With three items the keys are item0 to item2, each holding the
		// unmasked id.
		obj[m_keyItemCnt] = ints.Count;
		for ( int i = 0; i < ints.Count; i++ )
		{
			int v = protecter.Mask(ints[i]);
			obj[m_keyItem+i.ToString()] = v;
		}
		
		return true;
	}
	/// <summary>
	/// プレイヤーデータの設定
	/// </summary>
	/// <param name="obj">NCMBハンドル</param>
	public void Set( NCMBObject obj )
	{
		// Every key is read through mBaaSManager with a default for a missing entry. The defaults
		// match Init for player number, level, power, normal power, scene and card sort. Values
		// are masked before storing, and the method ends with Freeze so the checker accepts the
		// loaded state.
		DataProtector protecter = DataProtector.Instance;
		
		// A missing or unreadable creation date falls back to the current time.
		this.m_createDate.Set( mBaaSManager.GetString(obj, m_keyCreateDate), SystemTimer.Instance.Now() );
		
		this.m_playerNo = protecter.Mask( mBaaSManager.GetInt( obj, m_keyPlayerNo, -1 ) );
		this.m_winCnt = protecter.Mask( mBaaSManager.GetInt( obj, m_keyWinCnt, 0 ) );
		this.m_noneCnt = protecter.Mask( mBaaSManager.GetInt( obj, m_keyNoneCnt, 0 ) );
		this.m_abortCnt = protecter.Mask( mBaaSManager.GetInt( obj, m_keyAbortCnt, 0 ) );
		this.m_gp = protecter.Mask( mBaaSManager.GetInt( obj, m_keyGp, 0 ) );
		this.m_gpB = protecter.Mask( mBaaSManager.GetInt( obj, m_keyGpB, 0 ) );
		this.m_gpOther = protecter.Mask( mBaaSManager.GetInt( obj, m_keyGpOther, 0 ) );
		this.m_gpMsg = protecter.Mask( mBaaSManager.GetBool( obj, m_keyGpMsg, false ) );
		this.m_gpMsgIOS = protecter.Mask( mBaaSManager.GetBool( obj, m_keyGpMsgIOS, false ) );
		this.m_lvl = protecter.Mask( mBaaSManager.GetInt( obj, m_keyLvl, 1 ) );
		this.m_exp = protecter.Mask( mBaaSManager.GetInt( obj, m_keyExp, 0 ) );
		this.m_bestRatePt = protecter.Mask( mBaaSManager.GetInt( obj, m_keyBestRate, 0 ) );
		this.m_ratePt = protecter.Mask( mBaaSManager.GetInt( obj, m_keyRate, 0 ) );
		this.m_rankPt = protecter.Mask( mBaaSManager.GetInt( obj, m_keyRank, 0 ) );
		this.m_power = protecter.Mask( mBaaSManager.GetInt( obj, m_keyPower, 3 ) );
		this.m_normalPower = protecter.Mask( mBaaSManager.GetInt( obj, m_keyNormalPower, 6 ) );
		this.m_ticket = protecter.Mask( mBaaSManager.GetInt( obj, m_keyTicket, 0 ) );
		// Missing power timestamps fall back to m_invalidTime, the same marker Init uses.
		this.m_powerTime.Set( mBaaSManager.GetString(obj, m_keyTicketTime), m_invalidTime );
		this.m_normalPowerTime.Set( mBaaSManager.GetString(obj, m_keyNormalTicketTime), m_invalidTime );
		this.m_addTime = protecter.Mask( mBaaSManager.GetDouble( obj, m_keyAddTime, 0 ) );
		this.m_addNormalTime = protecter.Mask( mBaaSManager.GetDouble( obj, m_keyAddNormalTime, 0 ) );
		// キー確認
		if ( obj.ContainsKey( m_keyStage ) )
		{
			// The saved list is read as an ArrayList of bools and copied by index. It must not be
			// longer than m_stage as sized by AllocateStage. Flags beyond the saved list's length
			// keep whatever they held before.
			ArrayList v = (ArrayList)obj[m_keyStage];
			for ( int i = 0; i < v.Count; i++ )
			{
				this.m_stage[i] = protecter.Mask( (bool)v[i] );
			}
		}
		else
		{
			// If there is no stage key at all, every flag is cleared.
			for ( int i = 0; i < m_stage.Length; i++ )
			{
				this.m_stage[i] = protecter.Mask(false);
			}
		}
		this.m_currentBook = protecter.Mask( mBaaSManager.GetInt( obj, m_keyCurrentBook, 0 ) );
		this.m_currentStage = protecter.Mask( mBaaSManager.GetInt( obj, m_keyCurrentStage, 0 ) );
		this.m_questRetry = protecter.Mask( mBaaSManager.GetInt( obj, m_keyQuestRetry, 0 ) );
		this.m_giftId = protecter.Mask( mBaaSManager.GetInt( obj, m_keyGiftsId, -1 ) );
		this.m_scene = protecter.Mask( mBaaSManager.GetInt( obj, m_keyScene, 3 ) );
		this.m_stuff = protecter.Mask( mBaaSManager.GetBool( obj, m_keyStuff, false ) );
		
		// log_in time
		this.m_lastLoginTime.Set( mBaaSManager.GetString(obj, m_keyLastLoginTime), m_invalidTime );
		
		// GameInfo
		bool gvalid = mBaaSManager.GetBool( obj, m_keyGIvalid, false );
		// The game info is rebuilt from its raw valid flag, the mode cast from the saved int, and
		// the rate.
		int gmode = mBaaSManager.GetInt( obj, m_keyGImode, 0 );
		int gr = mBaaSManager.GetInt( obj, m_keyGIrate, 0 );
		m_gameInfo.Set( (GameMode.eMode)gmode, gr, gvalid, false );
		
		this.m_arena = protecter.Mask( mBaaSManager.GetBool(obj, m_keyArena, false) );
		this.m_rankBlock = protecter.Mask( mBaaSManager.GetInt( obj, m_keyRankBlock, -1 ) );
		int lrb = mBaaSManager.GetInt( obj, m_keyLastRankBlock, -1 );
		// A saved last block outside 0 to 10 is turned into -1. For example, 11 or -3 becomes -1,
		// while 5 stays 5.
		if ( lrb > 10 || lrb < 0 )		lrb = -1;
		this.m_lastRankBlock = protecter.Mask(lrb);
		this.m_lastRank = protecter.Mask( mBaaSManager.GetInt( obj, m_keyLastRank, -1 ) );
		// When there is no usable last block, the last rank points are forced to 0 whatever the
		// backup holds.
		if ( lrb < 0 )
		{
			this.m_lastRankPt = protecter.Mask(0);
		}
		else
		{
			this.m_lastRankPt = protecter.Mask( mBaaSManager.GetInt( obj, m_keyLastRankPt, -1 ) );
		}
		this.m_rankMonth = protecter.Mask( mBaaSManager.GetInt( obj, m_keyRankMonth, -1 ) );
		this.m_rankReward = protecter.Mask( mBaaSManager.GetBool( obj, m_keyRankReward, false ) );
		this.m_cardSort = protecter.Mask( mBaaSManager.GetInt( obj, m_keyCardSort, 2 ) );
		
		this.m_announce = protecter.Mask( mBaaSManager.GetInt( obj, m_keyAnnounce, -1 ) );
		this.m_nannounce = protecter.Mask( mBaaSManager.GetInt( obj, m_keyNAnnounce, -1 ) );
		
		// light
		int itemCnt = mBaaSManager.GetInt( obj, m_keyItemCnt, 0 );
		this.m_hasItem.Clear();
		// Entries item0 to item(itemCnt-1) are read. A missing entry comes back as -1 and is
		// skipped. SortedList.Add throws ArgumentException if two saved entries hold the same id.
		for ( int i = 0; i < itemCnt; i++ )
		{
			int v = mBaaSManager.GetInt( obj, m_keyItem + i, -1 );
			if ( v != -1 )
			{
				v = protecter.Mask(v);
				m_hasItem.Add( v, v );
			}
		}
		
		// 書き込み禁止
		this.Freeze();
	}

	//--------------------------------------
	// 作成された時間の取得
	//
	/// <summary>
	/// 作成時間の取得
	/// </summary>
	/// <returns>作成時間.</returns>
	public System.DateTime GetCreateDate()
	{
		return m_createDate.Get();
	}
	//--------------------------------------
	// 表示用ナンバリング
	//
	/// <summary>
	/// プレイヤーナンバーの取得
	/// </summary>
	/// <returns>プレイヤーNo</returns>
	public int GetPlayerNo()
	{
		DataProtector protecter = DataProtector.Instance;
		// Getters like this one return Mask of the stored field, which is the plain value.
		return protecter.Mask( m_playerNo );
	}
	/// <summary>
	/// プレイヤーナンバーの設定
	/// </summary>
	/// <param name="s">無編集のもとになる文字列</param>
	public void SetPlayerNo( string s )
	{
		// The player number is the sum of the string's UTF-16 code units. For example, "AB" gives
		// 65 + 66 = 131, and any reordering of the same characters gives the same number. s must
		// be non-null. Unlike most setters, this one skips the IsValid check and goes straight to
		// writing and Freeze.
		int pn = 0;
		for ( int i = 0; i < s.Length; i++ )
		{
			pn += s[i];
		}
		DataProtector protecter = DataProtector.Instance;
		m_playerNo = protecter.Mask(pn);
		
		this.Freeze();
	}
	
	//--------------------------------------
	// g.pの加算
	/// <summary>
	/// G/Pの加算
	/// </summary>
	/// <returns>加算後のG/P</returns>
	/// <param name="v">加算する値.</param>
	public bool AddGp( int v )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		// Adding zero returns success without touching the fields or refreezing.
		if ( v == 0 ) return true;

		DataProtector protecter = DataProtector.Instance;
		// The sum is capped at 999999999. For example, a stored 999999990 plus 20 becomes
		// 999999999.
		int gp = protecter.Mask(m_gp) + v;
		if ( gp > 999999999 )
		{
			gp = 999999999;
		}
		m_gp = protecter.Mask(gp);
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// G/Pの減算
	/// </summary>
	/// <returns>減算後のG/P</returns>
	/// <param name="v">減算する値.</param>
	public bool SubGp( int v )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		// A shortfall in the free pool is taken from the bought pool, and the bought pool is
		// floored at 0. For example, gp 100, gpB 50 and v 120 give gp -20, so gpB becomes 30 and
		// gp becomes 0.
		int gp = protecter.Mask(m_gp) - v;
		if ( gp < 0 )
		{
			int gpb = protecter.Mask(m_gpB);
			gpb += gp;
			if ( gpb < 0 )
			{
				gpb = 0;
			}
			m_gpB = protecter.Mask(gpb);
			gp = 0;
		}
		m_gp = protecter.Mask(gp);
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// G/P(buy)の加算
	/// </summary>
	/// <returns>加算後のG/P(buy)</returns>
	/// <param name="gp">加算する値.</param>
	public bool AddGpB( int gp )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		// Bought G/P is added with no cap and no floor, so a negative gp lowers it freely.
		m_gpB = protecter.Mask( protecter.Mask( m_gpB ) + gp );
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// G/Pの所持数を取得する
	/// </summary>
	/// <returns>G/P</returns>
	public int GetGp()
	{
		DataProtector protecter = DataProtector.Instance;
		// The result is the total of both pools, which is the amount SubGp can draw from.
		return protecter.Mask(m_gp) + protecter.Mask(m_gpB);
	}
	/// <summary>
	/// G/P(buy)の所持数を取得する
	/// </summary>
	/// <returns>G/P(buy)</returns>
	public int GetGpB()
	{
		DataProtector protecter = DataProtector.Instance;
		return protecter.Mask(m_gpB);
	}
	/// <summary>
	/// G/P(iOS)の所持数を見て通知する
	/// </summary>
	/// <returns>通知したらtrue</returns>
	/// <param name="cheat">true = チート</param>
	public bool CheckGpMsg( out bool cheat )
	{
		cheat = false;

		// データが有効かどうか
		if ( !this.IsValid() )
		{
			// A failed check is reported to the caller as cheat = true, separately from the false
			// return.
			cheat = true;
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		int gpOther = protecter.Mask(m_gpOther);
		// The message is only reported when m_gpOther is positive. m_gpMsg is set on the first
		// report, so every later call returns false; m_gpMsgIOS is not consulted here.
		if ( gpOther > 0 )
		{
			bool flg = protecter.Mask(m_gpMsg);
			if ( flg == true )
			{
				// すでに完了
				return false;
			}

			m_gpMsg = protecter.Mask(true);
			
			this.Freeze();
			
			return true;	// 新規
		}
		return false;
	}
	
	//--------------------------------------
	// レベルアップ
	/// <summary>
	/// レベルアップ
	/// </summary>
	/// <returns>成功したらtrue</returns>
	public bool LevelUp()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		// The level rises by exactly one with no upper cap.
		m_lvl = protecter.Mask( protecter.Mask( m_lvl ) + 1 );
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// レベルの取得
	/// </summary>
	/// <returns>レベル</returns>
	public int GetLevel()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_lvl);
	}
	//--------------------------------------
	// 経験値の加算
	/// <summary>
	/// 経験値の加算
	/// </summary>
	/// <returns><c>true</c>, if exp was added, <c>false</c> otherwise.</returns>
	/// <param name="pexp">増分</param>
	/// <param name="nexp">設定値</param>
	public bool AddExp( int pexp, int nexp )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		// A zero gain returns before the nexp floor below is applied, so the floor only takes
		// effect together with a real gain.
		if ( pexp == 0 ) 	return true;
		
		DataProtector protecter = DataProtector.Instance;
		int exp = protecter.Mask(m_exp) + pexp;
		if ( exp > 999999 )
		{
			exp = 999999;
		}
		// After the 999999 cap, a positive nexp acts as a minimum. For example, exp 100 + pexp 50
		// = 150 with nexp 200 stores 200.
		if ( nexp > 0 && exp < nexp )
		{
			exp = nexp;
		}
		m_exp = protecter.Mask(exp);
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// 経験値の取得
	/// </summary>
	/// <returns>経験値</returns>
	public int GetExp()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_exp);
	}

	//--------------------------------------
	// レートの加算
	/// <summary>
	/// レートを計算する
	/// </summary>
	/// <returns>成功したらtrue</returns>
	/// <param name="result">勝敗</param>
	/// <param name="erate">対戦相手のレート</param>
	public bool CalcNewRate( PlayerData.eResult result, int erate )
	{
		// A negative enemy rate is treated as 0, even before the validity check.
		if ( erate < 0 )
		{
			erate = 0;
		}

		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		// 引き分けは計算しないのでスキップ
		if ( result == PlayerData.eResult.Draw )
		{
			// A draw changes nothing but still refreezes and reports success.
			this.Freeze();
			return true;
		}
		
		// 正規化した正の値での計算をしておく
		int rate1 = this.GetRate();
		int koef = 25;
		int rate2 = 0;
		if ( result == PlayerData.eResult.Win )
		{
			rate2 = rate1 + ( erate - rate1 + 400 ) / koef;
		}
		else
		{
			// Every result other than Win uses the -400 form. For example, rate1 1000 and erate
			// 1200 give (200 - 400) / 25 = -8.
			rate2 = rate1 + ( erate - rate1 - 400 ) / koef;
		}
		
		int dif = rate2 - rate1;
		// Only Lose takes the loss clamps. Any other result reaching this point goes through the
		// win-side clamps in the else branch.
		if ( result == PlayerData.eResult.Lose )
		{
			if ( rate1 <= 200 )
			{
				// Integer halving truncates toward zero. For example, rate1 100 and erate 0 give
				// -500/25 = -20, which halves to -10. A -1 would become 0 and then be raised back
				// to -1 below.
				dif /= 2;	// 低いレートならば減算を半分にする
			}
			if ( dif > -1 )		// 敗北時のレート変動は最低でも1
			{
				dif = -1;
			}
			// koef is fixed at 25, so this bound always applies and a single loss removes at most
			// 31 points.
			if ( koef >= 25 )
			{
				// レートの変動の下限設定をする
				if ( dif < (-31) )
				{
					dif = -31;
				}
			}
		}
		else
		{
			// The win change is kept between 1 and 31. For example, rate1 2000 and erate 1000 give
			// -600/25 = -24, raised to 1. Rate 0 against 2000 gives 2400/25 = 96, cut to 31.
			if ( dif < 1 )		// 勝利時のレート変動は最低でも1
			{
				dif = 1;
			}
			if ( koef >= 25 )
			{
				// レートの変動の上限設定をする
				if ( dif > 31 )
				{
					dif = 31;
				}
			}
		}
		// The new rate is floored at 0.
		rate1 += dif;
		if ( rate1 < 0 )
		{
			rate1 = 0;
		}
		
		m_ratePt = protecter.Mask(rate1);
		// top score
		int ratet = protecter.Mask(m_bestRatePt);
		// The best rate is updated by copying the already masked field, so no extra Mask call is
		// needed.
		if ( ratet < rate1 )
		{
			m_bestRatePt = m_ratePt;
		}
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// レートの最高値を取得する
	/// </summary>
	/// <returns>レート.</returns>
	public int GetBestRate()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_bestRatePt);
	}
	/// <summary>
	/// レートの所持数を取得する
	/// </summary>
	/// <returns>レート</returns>
	public int GetRate()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_ratePt);
	}
	//--------------------------------------
	// ランクマッチ
	//
	/// <summary>
	/// ランクポイント加算
	/// </summary>
	/// <returns>成功したら true</returns>
	/// <param name="result">勝敗</param>
	/// <param name="erate">対戦相手のポイント(無視してもよい)</param>
	/// <param name="aiBattle">AI戦ならばtrue</param>
	public bool CalcNewRank( PlayerData.eResult result, int erate, bool aiBattle )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		bool error;
		// The ranking block data is looked up by the unmasked current block. A lookup error
		// returns false with no change.
		RankingBlockData block = ResourceManager.Instance.GetRankingData( protecter.Mask(m_rankBlock), out error );
		if ( error )
		{
			return false;	// error
		}
		
		int rankPt = protecter.Mask(m_rankPt);
		switch ( result )
		{
			case PlayerData.eResult.Win:
				{
					if ( aiBattle )
					{
						int gWin = block.GetAiWinPoint();
						rankPt += gWin;
					}
					else
					{
						// Against a player, the win gain is the block's win point plus a tenth of
						// the opponent value, capped by the block maximum. For example, a win
						// point of 10 and erate 250 give 35, and a maximum of 30 cuts that to 30.
						// AI wins add the AI point uncapped.
						int gWin = block.GetWinPoint() + erate / 10;
						int gMax = block.GetMaxPoint();
						if ( gWin > gMax )
						{
							gWin = gMax;
						}
						rankPt += gWin;
					}
					m_rankPt = protecter.Mask(rankPt);
					this.Freeze();
				}
				break;
			
			case PlayerData.eResult.Lose:
				{
					if ( aiBattle )
					{
						// The block's lose point is added as it is, and the total is then floored
						// at 0.
						rankPt += block.GetAiLosePoint();
					}
					else
					{
						rankPt += block.GetLosePoint();
					}
					if ( rankPt < 0 )
					{
						rankPt = 0;
					}
					m_rankPt = protecter.Mask(rankPt);
					this.Freeze();
				}
				break;
			
			// Draw and None return success without changing points or refreezing.
			case PlayerData.eResult.Draw:
			case PlayerData.eResult.None:
				{
				}
				break;
		}
		
		return true;
	}
	
	//--------------------------------------
	// 通常のパワーを一つ戻す
	//
	/// <summary>
	/// 通常パワーを一つ戻す
	/// </summary>
	/// <returns>成功したらtrue.</returns>
	public bool GetBackNormalPower()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		// One normal power is given back, never past the cap of 6.
		int rk = protecter.Mask(m_normalPower);
		if ( rk < 6 )
		{
			rk += 1;
		}
		m_normalPower = 	protecter.Mask(rk);	// 返還
		
		this.Freeze();
		
		return true;
	}
	//--------------------------------------
	// リザルト
	//
	/// <summary>
	/// ランクポイントの取得
	/// </summary>
	/// <returns>ランクポイント</returns>
	public int GetRankPoint()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_rankPt);
	}
	//--------------------------------------
	// radar用
	//
	/// <summary>
	/// 試験回数を取得する
	/// </summary>
	/// <returns>試験回数</returns>
	public int GetQuestRetry()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_questRetry);
	}
	/// <summary>
	/// 試験回数をリセットする
	/// </summary>
	public void ResetQuestRetry()
	{
		DataProtector protecter = DataProtector.Instance;
		
		// This writes without an IsValid check or a Freeze. SetLoginTime, which calls it, freezes
		// afterwards.
		m_questRetry = protecter.Mask(0);
	}
	/// <summary>
	/// 試験回数を増やす
	/// </summary>
	/// <returns>成功したらtrue</returns>
	public bool IncQuestRetry()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		int qr = protecter.Mask(m_questRetry);
		// The retry count rises by one with no cap.
		m_questRetry = 	protecter.Mask(qr + 1);
		
		this.Freeze();
		
		return true;
	}
	//--------------------------------------
	// 現在のステージ
	//
	/// <summary>
	/// 現在の試験場を取得する
	/// </summary>
	/// <returns>試験場の番号</returns>
	public int GetCurrentStageIdx()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_currentStage);
	}
	/// <summary>
	/// 試験場を決定する
	/// </summary>
	/// <returns>成功したらtrue</returns>
	/// <param name="no">選択した番号</param>
	public bool SetCurrentStageIdx( int no )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		// Any index is stored. ClearStage and IsClearStage later use it to index m_stage.
		m_currentStage = 	protecter.Mask(no);
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// デイリークエストを設定する(レベル2のときのみ)
	/// </summary>
	public bool SetDailyQuest()
	{
		// Only a level-2 player gets the daily quest. Every other level returns success with no
		// change.
		int currentLv = this.GetLevel();
		if ( currentLv != 2 )
		{
			return true;
		}
		
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}

		DataProtector protecter = DataProtector.Instance;
		
		// GetDailyQuest's number minus one is used as the stage index, the same conversion
		// ResetDailyQuest uses.
		this.m_currentStage = protecter.Mask(ResourceManager.Instance.GetDailyQuest() - 1);
		
		this.Freeze();
		
		return true;
	}
	//--------------------------------------
	// 教科書
	//
	/// <summary>
	/// 現在選択中の教科書番号を取得する
	/// </summary>
	/// <returns>教科書の番号</returns>
	public int GetCurrentBookNo()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_currentBook);
	}

	/// <summary>
	/// 現在選択中の教科書番号を決定する
	/// </summary>
	/// <returns>成功したらtrue</returns>
	/// <param name="idx">教科書番号</param>
	public bool SetCurrentBook( int idx )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		// Any book index is stored as given.
		m_currentBook = protecter.Mask(idx);
		
		this.Freeze();
		
		return true;
	}
	//--------------------------------------
	// パワー
	//
	/// <summary>
	/// パワーを取得する
	/// </summary>
	/// <returns>パワー</returns>
	public int GetPower()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_power);
	}
	/// <summary>
	/// 通常パワーを取得する
	/// </summary>
	/// <returns>通常パワー</returns>
	public int GetNormalPower()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_normalPower);
	}
	//--------------------------------------
	// チケットのふやす / へらす
	//
	/// <summary>
	/// チケットの取得
	/// </summary>
	/// <returns>チケットの数</returns>
	public int GetTicket()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_ticket);
	}
	/// <summary>
	/// チケットを増やす
	/// </summary>
	/// <returns>成功したらtrue</returns>
	/// <param name="n">増やす数</param>
	public bool AddTicket( int n )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		int v = protecter.Mask(m_ticket);
		int p = n + v;
		// If the addition wraps past int.MaxValue, the sum becomes smaller than an operand, and
		// the count is then pinned at int.MaxValue - 2. For example, v = int.MaxValue - 1 and n =
		// 5 wrap negative and store int.MaxValue - 2.
		if ( p < n || p < v )
		{
			p = int.MaxValue - 2;	// 最大値
		}
		m_ticket = 	protecter.Mask(p);
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// チケットを使用する
	/// </summary>
	/// <returns>使用に成功したらtrue</returns>
	public bool UseTicket()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		int v = protecter.Mask(m_ticket);
		// With no tickets the call still returns true, so the return value does not tell the
		// caller whether a ticket was spent.
		if ( v <= 0 )
		{
			return true;	// はなから無い
		}
		v--;
		m_ticket = 	protecter.Mask(v);
		// A ticket refills power to 3 and sets m_use. While m_use is set, UpdatePower does
		// nothing, and the next UsePower does not restart the recovery timer.
		m_power = protecter.Mask(3);
		m_use = true;
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// パワーを消費する
	/// </summary>
	/// <returns>使用に成功したらtrue</returns>
	public bool UsePower()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		int v = protecter.Mask(m_power);
		if ( v <= 0 )
		{
			return true;	// はなから無い
		}
		
		// The recovery timer and carried seconds are restarted only when power drops from full and
		// no ticket was just used. If power is already below full, the running timer keeps going.
		// m_use is cleared after this one use.
		if ( v >= 3 && !m_use )
		{
			// 時間回復スタート
			m_powerTime.Set( SystemTimer.Instance.Now() );
			m_addTime = protecter.Mask(0d);
		}
		
		v--;
		m_power = 	protecter.Mask(v);
		m_use = false;
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// 通常パワーを消費する
	/// </summary>
	/// <returns>使用に成功したらtrue</returns>
	public bool UseNormalPower()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		int v = protecter.Mask(m_normalPower);
		if ( v <= 0 )
		{
			return true;	// はなから無い
		}
		
		// This is the normal-pool counterpart of UsePower: the timer restarts only when dropping
		// from the full 6.
		if ( v >= 6 && !m_useNormal )
		{
			// 時間回復スタート
			m_normalPowerTime.Set( SystemTimer.Instance.Now() );
			m_addNormalTime = protecter.Mask(0d);
		}
		
		v--;
		m_normalPower = 	protecter.Mask(v);
		m_useNormal = false;
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// パワーを回復する
	/// </summary>
	/// <returns>回復に成功したらtrue</returns>
	public bool RestorePower()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		int v = protecter.Mask(m_power);
		// Restoring stops at 3. Reaching full stops the counter and drops carried seconds, but
		// leaves m_powerTime unchanged.
		if ( v >= 3 )
		{
			return true;	// もう最大
		}
		v++;
		if ( v >= 3 )
		{
			m_powerCnt = -1;
			this.m_addTime = protecter.Mask(0d);
		}
		m_power = protecter.Mask(v);
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// 通常パワーを回復する
	/// </summary>
	/// <returns>回復に成功したらtrue</returns>
	public bool RestoreNormalPower()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		int v = protecter.Mask(m_normalPower);
		// Restoring stops at 6. Reaching full resets the normal counter and carried seconds, like
		// RestorePower does.
		if ( v >= 6 )
		{
			return true;	// もう最大
		}
		v++;
		if ( v >= 6 )
		{
			m_normalPowerCnt = -1;
			this.m_addNormalTime = protecter.Mask(0d);
		}
		m_normalPower = protecter.Mask(v);
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// パワーの回復待ち時間を得る
	/// </summary>
	/// <returns>次のパワー回復までの時間</returns>
	/// <param name="cheat">出力、ハッキングされたか判定する </param>
	public System.TimeSpan GetTicketTime(out bool cheat)
	{
		cheat = false;
		
		DataProtector protecter = DataProtector.Instance;

		int rk = protecter.Mask(m_power);
		// At full power nothing is pending, so the wait is zero.
		if ( rk >= 3 )
		{
			return new System.TimeSpan( 0, 0, 0 );
		}
		
		// rk < 3
		System.DateTime oldDateTime = m_powerTime.Get().ToUniversalTime();
		System.DateTime nowDateTime = SystemTimer.Instance.Now().ToUniversalTime();
		System.TimeSpan span = nowDateTime - oldDateTime;
		// Elapsed seconds since m_powerTime plus the carried m_addTime make up the progress. For
		// example, 3000 elapsed plus 199.6 carried gives 3199.6.
		double sec = span.TotalSeconds + protecter.Mask(m_addTime);
		
		if ( sec >= PlayerDataBase.MaxLifeTime )		// 回復したら
		{
			// force makes UpdatePower check at once. If it grants power, the wait is recomputed
			// against the new timer and count. The recursion stops once power is full or sec is
			// below the limit.
			if ( this.UpdatePower( out cheat, true ) )
			{
				return this.GetTicketTime( out cheat );
			}
		}
		// The + 1 rounds the remainder up. With sec 3199.6, 7200 - 3199.6 = 4000.4, which
		// truncates to 4000, so the wait is 4001 seconds.
		return new System.TimeSpan( 0, 0, (int)( PlayerDataBase.MaxLifeTime - sec ) + 1 );
	}
	/// <summary>
	/// 通常パワーの回復待ち時間を得る
	/// </summary>
	/// <returns>次のパワー回復までの時間</returns>
	/// <param name="cheat">出力、ハッキングされたか判定する </param>
	public System.TimeSpan GetNormalTicketTime(out bool cheat)
	{
		cheat = false;
		
		DataProtector protecter = DataProtector.Instance;

		// This mirrors GetTicketTime for the normal pool, with a cap of 6 and a 1800-second
		// period.
		int rk = protecter.Mask(m_normalPower);
		if ( rk >= 6 )
		{
			return new System.TimeSpan( 0, 0, 0 );
		}
		
		// rk < 6
		System.DateTime oldDateTime = m_normalPowerTime.Get().ToUniversalTime();
		System.DateTime nowDateTime = SystemTimer.Instance.Now().ToUniversalTime();
		System.TimeSpan span = nowDateTime - oldDateTime;
		double sec = span.TotalSeconds + protecter.Mask(m_addNormalTime);
		
		if ( sec >= PlayerDataBase.NormalMaxLifeTime )		// 回復したら
		{
			if ( this.UpdateNormalPower( out cheat, true ) )
			{
				return this.GetNormalTicketTime( out cheat );
			}
		}
		// With sec 1000.5, 1800 - 1000.5 = 799.5, which truncates to 799, so the wait is 800
		// seconds.
		return new System.TimeSpan( 0, 0, (int)( PlayerDataBase.NormalMaxLifeTime - sec ) + 1 );
	}

	/// <summary>
	/// パワーを更新する
	/// </summary>
	/// <returns>ハッキングされたか判定する </returns>
	/// <param name="cheat">出力。ハッキングがされたか</param>
	public bool UpdatePower( out bool cheat, bool force )
	{
		// Returns true only when it wrote new power or carried time and refroze. It returns false
		// when nothing changed, when m_use is set, or when validation failed, in which case cheat
		// is true.
		cheat = false;
		
		// コンテニュー等により、恒久的な発動をしないようにする
		if ( m_use ) return false;

		DataProtector protecter = DataProtector.Instance;

		// The carried seconds are unmasked once here and then used by both branches.
		double addTime = protecter.Mask(m_addTime);
		
		int rk = protecter.Mask(m_power);
		if ( rk < 3 )
		{
			// The counter steps once per call. A negative counter is preset so the first call
			// checks immediately; after that, the check runs every 180 calls unless force is true.
			if ( this.m_powerCnt < 0 )
			{
				this.m_powerCnt = 60 * 3;	// 3秒ごと(180ﾌﾚｰﾑごと)
			}
			this.m_powerCnt += 1;
			if ( this.m_powerCnt >= 60 * 3 || force )
			{
				// 3秒ごとに保存
				System.DateTime oldDateTime = m_powerTime.Get().ToUniversalTime();
				// The counter restarts from 0 on every check, whether or not power is granted.
				this.m_powerCnt = 0;
				
				System.DateTime nowDateTime = SystemTimer.Instance.Now().ToUniversalTime();
				System.TimeSpan span = nowDateTime - oldDateTime;
				double sec = span.TotalSeconds + addTime;
				if ( sec >= PlayerDataBase.MaxLifeTime )		// 回復したら
				{
					// Validation is only checked when a recovery is due. Calls that grant nothing
					// never look at the checker.
					if ( !this.IsValid() )
					{
						// ハッキングされてる
						cheat = true;
						return false;
					}
					
					// Each full period grants one power. For example, power 1 and sec 9000 give
					// floor(9000/7200) = 1, so power becomes 2 and 1800 seconds carry over.
					int ic = Mathf.FloorToInt( (float)(sec / PlayerDataBase.MaxLifeTime) );
					rk += ic;
					if ( rk >= 3 )
					{
						// Reaching the cap discards the leftover seconds and stops the counter.
						rk = 3;			// 上限設定
						this.m_powerCnt = -1;
						addTime = 0;
					}
					else
					{
						// Below the cap, the timer restarts at now and the remainder of sec
						// carries into m_addTime, so partial progress is kept.
						m_powerTime.Set( nowDateTime );
						addTime = sec % PlayerDataBase.MaxLifeTime;
					}
					m_addTime = protecter.Mask(addTime);
					m_power = protecter.Mask(rk);
					
					this.Freeze();
					
					// 有効なデータならば、trueを返します
					return true;
				}
			}
		}
		else
		{
			// At full power, the counter stops and any carried seconds are dropped.
			m_powerCnt = -1;
			// 貯めてる時間をキャンセル
			int v = (int)addTime;
			// The cast truncates, so a carried value below one second is left in place and no
			// write happens.
			if ( v != 0 )
			{
				if ( !this.IsValid() )
				{
					// ハッキングされてる
					cheat = true;
					return false;
				}
				
				m_addTime = protecter.Mask(0d);
				
				this.Freeze();
				
				// 有効なデータならば、trueを返します
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// 通常パワーを更新する
	/// </summary>
	/// <returns>ハッキングされたか判定する </returns>
	/// <param name="cheat">出力。ハッキングがされたか</param>
	public bool UpdateNormalPower( out bool cheat, bool force )
	{
		// This is the normal-pool version of UpdatePower, using m_useNormal, the cap 6,
		// NormalMaxLifeTime and its own counter.
		cheat = false;
		// コンテニュー等により、恒久的な発動をしないようにする
		if ( m_useNormal ) return false;

		DataProtector protecter = DataProtector.Instance;

		double addTime = protecter.Mask(m_addNormalTime);
		
		int rk = protecter.Mask(m_normalPower);
		if ( rk < 6 )
		{
			if ( this.m_normalPowerCnt < 0 )
			{
				this.m_normalPowerCnt = 60 * 3;	// 3秒ごと(180ﾌﾚｰﾑごと)
			}
			this.m_normalPowerCnt += 1;
			if ( this.m_normalPowerCnt >= 60 * 3 || force )
			{
				// 3秒ごとに保存
				System.DateTime oldDateTime = m_normalPowerTime.Get().ToUniversalTime();
				this.m_normalPowerCnt = 0;
				
				System.DateTime nowDateTime = SystemTimer.Instance.Now().ToUniversalTime();
				System.TimeSpan span = nowDateTime - oldDateTime;
				double sec = span.TotalSeconds + addTime;
				if ( sec >= PlayerDataBase.NormalMaxLifeTime )		// 回復したら
				{
					if ( !this.IsValid() )
					{
						// ハッキングされてる
						cheat = true;
						return false;
					}
					
					// For example, normal power 4 and sec 4000 give floor(4000/1800) = 2, so power
					// would reach 6; the cap then applies and the leftover is dropped.
					int ic = Mathf.FloorToInt( (float)(sec / PlayerDataBase.NormalMaxLifeTime) );
					rk += ic;
					if ( rk >= 6 )
					{
						rk = 6;			// 上限設定
						this.m_normalPowerCnt = -1;
						addTime = 0;
					}
					else
					{
						m_normalPowerTime.Set( nowDateTime );
						// Below the cap, the remainder is carried. For example, power 2 and sec
						// 4000 give power 4, with 4000 % 1800 = 400 seconds kept.
						addTime = sec % PlayerDataBase.NormalMaxLifeTime;
					}
					m_addNormalTime = protecter.Mask(addTime);
					m_normalPower = 	protecter.Mask(rk);
					
					this.Freeze();
					
					// 有効なデータならば、trueを返します
					return true;
				}
			}
		}
		else
		{
			m_normalPowerCnt = -1;
			// 貯めてる時間をキャンセル
			int v = (int)addTime;
			if ( v != 0 )
			{
				if ( !this.IsValid() )
				{
					// ハッキングされてる
					cheat = true;
					return false;
				}
				
				m_addNormalTime = protecter.Mask(0d);
				
				this.Freeze();
				
				// 有効なデータならば、trueを返します
				return true;
			}
		}
		return false;
	}
	//--------------------------------------
	// ステージ
	//
	/// <summary>
	/// ステージのクリア確認する
	/// </summary>
	/// <returns>クリアしていたらtrue</returns>
	/// <param name="no">クリアを確認するステージの番号</param>
	public bool IsClearStage( int no )
	{
		DataProtector protecter = DataProtector.Instance;
		
		// A negative number means the current stage. The resulting index must lie within m_stage.
		if ( no < 0 )
		{
			no = protecter.Mask(m_currentStage);
		}
		return protecter.Mask(m_stage[no]);
	}
	/// <summary>
	/// デイリークエストのクリアをリセットする
	/// </summary>
	public void ResetDailyQuest()
	{
		// The daily quest number is turned into a zero-based index. This method neither validates
		// nor refreezes; SetLoginTime freezes after calling it.
		int no = ResourceManager.Instance.GetDailyQuest();
		--no;
		
		DataProtector protecter = DataProtector.Instance;
		m_stage[no] = protecter.Mask(false);
	}
	
	/// <summary>
	/// ステージのクリアを設定する
	/// </summary>
	/// <returns>成功したらtrue</returns>
	public bool ClearStage()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		// The stage marked cleared is always the current stage index, never a passed number.
		m_stage[protecter.Mask(m_currentStage)] = protecter.Mask(true);
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// ステージの数を取得する
	/// </summary>
	/// <returns>ステージの数.</returns>
	public int GetStageCount()
	{
		// The count comes from the array that AllocateStage sized, so m_stage must be allocated
		// before this is called.
		return m_stage.Length;
	}

	/// <summary>
	/// 文字列から作成日時を作る
	/// </summary>
	/// <returns>作成日時.</returns>
	/// <param name="s">文字列.</param>
	System.DateTime GetCreateTime( string s )
	{
		// An empty string or one DateTime.Parse rejects yields the current time. Parse uses the
		// current culture.
		if ( string.IsNullOrEmpty( s ) )
		{
			return SystemTimer.Instance.Now();
		}
		
		try
		{
			return System.DateTime.Parse( s );
		}
		catch
		{
		}
		return SystemTimer.Instance.Now();
	}

	/// <summary>
	/// ギフトコードの末尾を登録する
	/// </summary>
	/// <returns>成功したらtrue.</returns>
	/// <param name="no">登録する番号.</param>
	public bool SetGiftsId( int no )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		int v = protecter.Mask(m_giftId);
		// The gift id only moves upward. A smaller or equal number leaves it unchanged but still
		// reports success.
		if ( v < no )
		{
			m_giftId = protecter.Mask(no);
			
			this.Freeze();
		}
		
		return true;
	}
	/// <summary>
	/// ギフトコードの末尾を取得する
	/// </summary>
	/// <returns>番号</returns>
	public int GetGiftsId()
	{
		DataProtector protecter = DataProtector.Instance;
		return protecter.Mask(m_giftId);
	}
	/// <summary>
	/// シーン番号を登録する
	/// </summary>
	/// <returns>成功ならtrue.</returns>
	/// <param name="no">登録する番号</param>
	/// <param name="dirty">最新の更新が必要ならtrue.</param>
	public bool SetScene( SceneChanger.eScene no, out bool dirty )
	{
		dirty = false;
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		int v = protecter.Mask( m_scene );
		// The scene is rewritten and dirty set only when it differs, so callers can skip a save
		// when nothing changed.
		if ( v != (int)no )
		{
			m_scene = protecter.Mask((int)no);
			
			this.Freeze();
			
			dirty = true;
		}
		
		return true;
	}
	/// <summary>
	/// シーン番号を取得する
	/// </summary>
	/// <returns>シーン番号.</returns>
	public SceneChanger.eScene GetScene()
	{
		DataProtector protecter = DataProtector.Instance;
		return (SceneChanger.eScene)protecter.Mask(m_scene);
	}
	/// <summary>
	/// スタッフロールを見たならば true
	/// </summary>
	/// <returns>見ていたらtrue</returns>
	public bool IsStuff()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_stuff);
	}
	
	/// <summary>
	/// ログイン日時の登録
	/// </summary>
	/// <returns>成功したらtrue</returns>
	/// <param name="first">最初のログインの際true</param>
	public bool SetLoginTime( out bool first, out System.DateTime ldt )
	{
		first = false;

		// The login day is taken from UTC shifted back four hours. For example, 02:00 UTC on a
		// given day counts as 22:00 of the previous day.
		ldt = SystemTimer.Instance.Now().ToUniversalTime() - new System.TimeSpan( 4, 0, 0 );	// 朝５時で切り替える
		
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		// 0時リセット
		System.DateTime oldDateTime = m_lastLoginTime.Get();
		
		// The current login time is stored before the day comparison, whether or not the day
		// changed.
		m_loginTime.Set( ldt );
		
		// リセット
		if ( ldt.Year != oldDateTime.Year ||
		     ldt.Month != oldDateTime.Month ||
		     ldt.Day != oldDateTime.Day )
		{
			// On a new day, the quest retry count and the daily quest clear flag are reset. Both
			// changes are sealed by the Freeze below.
			first = true;
			this.ResetQuestRetry();
			this.ResetDailyQuest();
		}
		
		this.Freeze();
		
		return true;
	}
	
	/// <summary>
	/// 一日一回のアイテムの登録を削除し、購入できるようにする
	/// </summary>
	/// <param name="list">リスト</param>
	public bool Reset1day( IList<ShopData> list )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		for ( int i = 0; i < list.Count; i++ )
		{
			ShopData sd = list[i];
			// A single invalid shop entry aborts with false; removals already made earlier in the
			// loop stay in memory.
			if ( !sd.IsValid() )
			{
				// 無効なデータなのでエラー
				return false;
			}
			// Entries failing IsValid(false) are skipped rather than treated as errors.
			if ( !sd.IsValid( false ) )
			{
				continue;
			}
			if ( sd.Is1time1day() )
			{
				// The shop id is masked, because item keys are stored masked.
				int key = protecter.Mask(sd.GetId());
				this.m_hasItem.Remove( key );
			}
		}
		
		this.Freeze();
		
		return true;
	}
	
	/// <summary>
	/// ギフトの末尾で更新する
	/// </summary>
	/// <param name="gifts">ギフトリスト.</param>
	public bool UpdateGifts( List<GiftData> gifts )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}

		int lastGifts = this.GetGiftsId();
		// The highest present id among the gifts and the stored id is kept. An empty list leaves
		// the stored id as it is.
		for ( int i = 0; i < gifts.Count; i++ )
		{
			GiftData gd = gifts[i];
			if ( lastGifts < gd.GetPresentId() )
			{
				lastGifts = gd.GetPresentId();
			}
		}
		// SetGiftsId freezes on its own, and the Freeze after it covers the case where the id did
		// not grow.
		this.SetGiftsId( lastGifts );
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// ログイン時間の更新
	/// </summary>
	public bool UpdateLastLoginTime()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		// After this, the next SetLoginTime compares against this session's login day.
		m_lastLoginTime = m_loginTime;
		
		this.Freeze();
		
		return true;
	}
	
	/// <summary>
	/// ゲームの情報を保存する
	/// </summary>
	/// <returns>保存に成功したらtrue.</returns>
	/// <param name="gd">保存するゲームの情報.</param>
	public bool SetGameInfo( GameInfoData gd )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		// A Clone of gd is stored. Only mode and enemy rate feed Sum, but Freeze is still required
		// after the change.
		m_gameInfo = gd.Clone();
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// ゲーム情報をクリアする
	/// </summary>
	/// <returns>成功したらtrue</returns>
	public bool ClearGameInfo()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		// Clearing changes the mode and rate that Sum reads, so Freeze follows.
		m_gameInfo.Clear();
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// ゲーム情報を取得する
	/// </summary>
	/// <returns>ゲーム情報</returns>
	public GameInfoData GetGameInfo()
	{
		return m_gameInfo;
	}
	
	/// <summary>
	/// 中断した回数をカウントする
	/// </summary>
	/// <returns>成功したらtrue</returns>
	public bool AddAbortCount()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		int v = protecter.Mask(m_abortCnt);
		// The abort count rises by one with no cap.
		m_abortCnt = 	protecter.Mask(v + 1);
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// 引き分け(None)になった回数をカウントする
	/// </summary>
	/// <returns>成功したらtrue</returns>
	public bool AddNoneBattle()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		int v = protecter.Mask(m_noneCnt);
		// The None count rises by one with no cap.
		m_noneCnt = 	protecter.Mask(v + 1);
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// 勝利を数を追加する
	/// </summary>
	/// <returns>成功したらtrue</returns>
	public bool AddWin()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		int v = protecter.Mask(m_winCnt);
		// The win count rises by one with no cap.
		m_winCnt = 	protecter.Mask(v + 1);
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// 勝利数を取得する
	/// </summary>
	/// <returns>勝利数</returns>
	public int GetWin()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_winCnt);
	}
	
	//--------------------------------------
	// ランクマッチ
	//
	/// <summary>
	/// アリーナに参加済みならtrue
	/// </summary>
	/// <returns>参加済みならtrue</returns>
	public bool GetArena()
	{
		DataProtector protecter = DataProtector.Instance;
		
		return protecter.Mask(m_arena);
	}
	/// <summary>
	/// アリーナに参加する
	/// </summary>
	/// <returns>成功ならtrue</returns>
	public bool SetArena()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		// Arena entry is one-way; no method shown ever sets it back to false.
		m_arena = protecter.Mask(true);
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// 前月のブロックを取得する
	/// </summary>
	/// <returns>前月のブロック番号</returns>
	public int GetLastRankBlock()
	{
		DataProtector protecter = DataProtector.Instance;
		return protecter.Mask( m_lastRankBlock );
	}
	
	/// <summary>
	/// 前月のブロックを設定する
	/// </summary>
	/// <returns>成功したらtrue</returns>
	public bool SetLastRankBlock( int block )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		// Any block number is stored as given; only Set applies the 0-to-10 range check.
		m_lastRankBlock = protecter.Mask(block);
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// 前月のランク(順位)を取得する
	/// </summary>
	/// <returns>ランク</returns>
	public int GetLastRank()
	{
		DataProtector protecter = DataProtector.Instance;
		return protecter.Mask( m_lastRank );
	}
	
	/// <summary>
	/// 前月のランク(順位)を設定する
	/// </summary>
	/// <returns>成功なら true</returns>
	/// <param name="v">設定値</param>
	public bool SetLastRank( int v )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		m_lastRank = protecter.Mask(v);
		
		this.Freeze();
		
		return true;
	}
	
	/// <summary>
	/// 前月のランキングの得点を取得する
	/// </summary>
	/// <returns>取得したランキングの得点</returns>
	public int GetLastRankPoint()
	{
		DataProtector protecter = DataProtector.Instance;
		return protecter.Mask( m_lastRankPt );
	}
	
	/// <summary>
	/// 前月のランキングの得点を設定する
	/// </summary>
	/// <returns>設定したら true</returns>
	/// <param name="pt">ランキングの得点</param>
	public bool SetLastRankPoint( int pt )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		m_lastRankPt = protecter.Mask(pt);
		
		this.Freeze();
		
		return true;
	}
	
	/// <summary>
	/// ランクマッチの現在のブロックを取得する
	/// </summary>
	/// <returns>現在のブロック番号</returns>
	public int GetRankBlock()
	{
		DataProtector protecter = DataProtector.Instance;
		return protecter.Mask( m_rankBlock );
	}

	/// <summary>
	/// ランクマッチのブロックを設定する
	/// </summary>
	/// <returns>成功ならtrue</returns>
	/// <param name="tmonth">現在の月数</param>
	/// <param name="newBlock">月替わり更新時に新たなブロックになった場合は true (初参加は除く)</param>
	public bool SetRankBlock( int tmonth, out bool newBlock )
	{
		newBlock = false;
		
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		// Nothing happens unless the block is unset or the stored month differs from tmonth.
		// Calling again within the same month returns true with no change.
		int block = protecter.Mask(m_rankBlock);
		int m = protecter.Mask(m_rankMonth);
		if ( block < 0 || m != tmonth )
		{
			// 設定
			m_rankMonth = protecter.Mask(tmonth);
			
			int mPoint = protecter.Mask(m_ratePt);
				
			bool e;
			// The new block is chosen from the current rate. On a lookup error it returns false
			// before the Freeze below runs, even though m_rankMonth was already rewritten.
			block = ResourceManager.Instance.GetRankBlock( mPoint, out e );
			if ( e ) 		return false;
			
			// The previous month wraps from January back to 12. For example, stored month 12 with
			// tmonth 1 counts as consecutive months, so the current results carry over.
			int lastMonth = tmonth - 1;
			if ( lastMonth < 1 )
			{
				lastMonth = 12;
			}
			if ( m == lastMonth )
			{
				// 前月のランクをもとにする
				m_lastRankBlock = m_rankBlock;
				m_lastRankPt = m_rankPt;
			}
			else
			{
				// ２か月以上遊んでない
				m_lastRankBlock = protecter.Mask(-1);
				m_lastRankPt = protecter.Mask(0);
			}
			
			// A month change always clears the last rank, zeroes the rank points and reopens the
			// reward.
			m_lastRank = protecter.Mask(-1);
			
			m_rankPt = protecter.Mask(0);
			m_rankBlock = protecter.Mask(block);
			m_rankReward = protecter.Mask(false);
			
			// newBlock is reported only for players already in the arena, so a first entry does
			// not count.
			if ( GetArena() )
			{
				newBlock = true;
			}
			
			this.Freeze();
		}
		
		return true;
	}
	/// <summary>
	/// ランキング報酬をもらっているならばfalseを返す
	/// </summary>
	/// <returns>報酬待ちならtrue</returns>
	public bool NeedRanking()
	{
		DataProtector protecter = DataProtector.Instance;
		// This is true until SetRankingReward runs, and SetRankBlock turns it back to true on each
		// month change.
		return !protecter.Mask( m_rankReward );
	}
	/// <summary>
	/// ランキング報酬を受け取ったことを登録する
	/// </summary>
	/// <returns>成功したらtrue</returns>
	public bool SetRankingReward()
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		m_rankReward = protecter.Mask(true);
		
		this.Freeze();
		
		return true;
	}
	
	//--------------------------------------
	// 並び替えキーの選択を記憶する
	//
	/// <summary>
	/// 並び替えキーを取得する
	/// </summary>
	/// <returns>保存されている並び替えキー</returns>
	public PlayerData.eSortKey GetCardSort()
	{
		DataProtector protecter = DataProtector.Instance;
		return (PlayerData.eSortKey)protecter.Mask(m_cardSort);
	}
	/// <summary>
	/// 並び替えキーを設定する
	/// </summary>
	/// <returns>成功したらtrue</returns>
	/// <param name="key">並び替えキー</param>
	public bool SetCardSort( PlayerData.eSortKey key )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		DataProtector protecter = DataProtector.Instance;
		
		// The key is stored as its int value, and GetCardSort casts it back.
		m_cardSort = protecter.Mask((int)key);
		
		this.Freeze();
		
		return true;
	}
	
	//--------------------------------------
	//
	/// <summary>
	/// アナウンス番号を取得する
	/// </summary>
	/// <returns>アナウンス番号</returns>
	public int GetAnnounce()
	{
		DataProtector protecter = DataProtector.Instance;
		return protecter.Mask( m_announce );
	}
	
	/// <summary>
	/// アナウンス番号を設定する
	/// </summary>
	/// <param name="id">アナウンス番号</param>
	public bool SetAnnounce( int id, out bool dirty )
	{
		dirty = false;
		
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		int v = protecter.Mask(m_announce);
		
		// The announcement is rewritten and dirty set only on a change, so repeated calls with the
		// same id skip Freeze.
		if ( v != id )
		{
			m_announce = protecter.Mask(id);
			
			this.Freeze();
			
			dirty = true;	// 設定が変わった
		}
		
		return true;
	}
	
	//--------------------------------------
	//
	/// <summary>
	/// 新規開始用のアナウンスを取得する
	/// </summary>
	/// <returns>アナウンス番号</returns>
	public int GetNewPlayerAnnounce()
	{
		DataProtector protecter = DataProtector.Instance;
		return protecter.Mask( m_nannounce );
	}
	
	/// <summary>
	/// 新規開始用のアナウンスを設定する
	/// </summary>
	/// <param name="id">アナウンス番号</param>
	public bool SetNewPlayerAnnounce( int id, out bool dirty )
	{
		dirty = false;
		
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		
		int v = protecter.Mask(m_nannounce);
		
		// This uses the same change-only rule as SetAnnounce, applied to the new-player
		// announcement.
		if ( v != id )
		{
			m_nannounce = protecter.Mask(id);
			
			this.Freeze();
			
			dirty = true;	// 設定が変わった
		}
		
		return true;
	}
	/// <summary>
	/// 購入済みアイテムを所持していたらtrue
	/// </summary>
	/// <returns>所持していたらtrue</returns>
	/// <param name="id">IDの取得</param>
	public bool HasItem( int id )
	{
		DataProtector protecter = DataProtector.Instance;
		// Item keys are stored masked, so the id is masked before the lookup.
		int hit = protecter.Mask( id );
		return m_hasItem.ContainsKey( hit );
	}

	/// <summary>
	/// アイテムを購入済みとして登録する
	/// </summary>
	/// <returns>成功したらtrue</returns>
	/// <param name="id">IDの取得番号</param>
	public bool BuyItem( int id )
	{
		// データが有効かどうか
		if ( !this.IsValid() )
		{
			return false;
		}
		
		DataProtector protecter = DataProtector.Instance;
		try
		{
			// Buying an item already held makes SortedList.Add throw. That throw is swallowed
			// here, so the call still freezes and reports success.
			int hit = protecter.Mask( id );
			this.m_hasItem.Add( hit, hit );
		}
		catch
		{

		}
		
		this.Freeze();
		
		return true;
	}
	/// <summary>
	/// These strings are the field names inside the NCMB object. Renaming one makes Set miss values
	/// saved under the old name and fall back to defaults.
	/// </summary>
	private string m_keyCreateDate = "dataCreateDateS";
	private string m_keyPlayerNo = "playerNo";
	private string m_keyWinCnt = "winCnt";
	private string m_keyNoneCnt = "noneCnt";
	private string m_keyAbortCnt = "abortCnt";
	private string m_keyGp = "gp";
	private string m_keyGpB = "gpB";
	private string m_keyGpOther = "gpBiOS";
	private string m_keyGpMsg = "gpMsg";
	private string m_keyGpMsgIOS = "gpMsgIOS";
	private string m_keyLvl = "lvl";
	private string m_keyExp = "exp";
	private string m_keyBestRate = "bestRate";
	private string m_keyRate = "rate";
	private string m_keyRank = "rank";
	private string m_keyCurrentStage = "currentStage";
	private string m_keyQuestRetry = "questRetry";
	private string m_keyCurrentBook = "currentBook";
	private string m_keyGiftsId = "giftid";
	private string m_keyScene = "scene";
	private string m_keyPower = "power";
	private string m_keyNormalPower = "normalPower";
	private string m_keyTicket = "ticket";
	private string m_keyTicketTime = "ticketTimeS";	// トランザクションキー重複の為
	private string m_keyNormalTicketTime = "normalTicketTimeS";	// トランザクションキー重複の為
	private string m_keyAddTime = "addTime";
	private string m_keyAddNormalTime = "addNormalTime";
	private string m_keyStage = "stage";
	//
	private string m_keyLastLoginTime = "loginTimeS";	// トランザクションキー重複の為
	private string m_keyGIvalid = "giValid";
	private string m_keyGImode = "giMode";
	private string m_keyGIrate = "giRate";
	//
	private string m_keyArena = "arena";
	private string m_keyRankBlock = "rankBlock";
	private string m_keyLastRankBlock = "lastRankBlock";
	private string m_keyLastRank = "lastRank";
	private string m_keyLastRankPt = "lastRankPt";
	private string m_keyRankMonth = "rankMonth";
	private string m_keyRankReward = "rankReward";
	private string m_keyCardSort = "cardSort";

	private string m_keyAnnounce = "announce";
	private string m_keyNAnnounce = "nannounce";
	private string m_keyItemCnt = "itemCnt";
	private string m_keyItem = "item";
	private string m_keyStuff = "stuff";
	
	private DataChecker m_checker;
	
	/// <summary>
	/// This is a fixed UTC date in year 1, used as the unset marker for the power and login timers.
	/// </summary>
	private System.DateTime m_invalidTime = new System.DateTime(1,1,2,0,0,0,System.DateTimeKind.Utc);	// 0時リセットなので１日ずらしておく
	/// <summary>
	/// 作成日時
	/// </summary>
	private DateTimeHolder m_createDate = new DateTimeHolder();
	
	/// <summary>
	/// 顧客id
	/// </summary>
	private int m_playerNo = 0;		// 表示用IDとして別途処理を行っている
	/// <summary>
	/// 勝利数
	/// </summary>
	private int m_winCnt = 0;
	/// <summary>
	/// 引き分け数
	/// </summary>
	private int m_noneCnt = 0;
	/// <summary>
	/// 中断回数
	/// </summary>
	private int m_abortCnt = 0;
	/// <summary>
	/// G/P
	/// </summary>
	private int m_gp = 0;
	/// <summary>
	/// G/P(buy)
	/// </summary>
	private int m_gpB = 0;
	// iOSで変更されているかどうか
	private int m_gpOther = 0;	// complete message を送るかどうか
	/// <summary>
	/// m_gpMsg records that the G/P message was already reported; m_gpMsgIOS is saved, loaded and
	/// summed but not read elsewhere.
	/// </summary>
	private bool m_gpMsg = false;
	private bool m_gpMsgIOS = false;
	/// <summary>
	/// level
	/// </summary>
	private int m_lvl = 0;
	/// <summary>
	/// exp
	/// </summary>
	private int m_exp = 0;
	
	/// <summary>
	/// 最高レート
	/// </summary>
	private int m_bestRatePt = 0;
	
	/// <summary>
	/// レート
	/// </summary>
	private int m_ratePt = 0;

	/// <summary>
	/// ランクポイント
	/// </summary>
	private int m_rankPt = 0;
	/// <summary>
	/// Power stays within 0 to 3 through the power methods shown; normal power stays within 0 to 6.
	/// </summary>
	private int m_power = 0;
	private int m_normalPower = 0;
	/// <summary>
	/// The ticket count is capped near int.MaxValue by AddTicket.
	/// </summary>
	private int m_ticket = 0;
	/// <summary>
	/// 最終パワー時間
	/// </summary>
	private DateTimeHolder m_powerTime = new DateTimeHolder();
	private DateTimeHolder m_normalPowerTime = new DateTimeHolder();
	/// <summary>
	/// These are seconds of partial recovery carried past the timer start, kept below one period
	/// except while a recovery is pending.
	/// </summary>
	private double m_addTime = 0;
	private double m_addNormalTime = 0;
	/// <summary>
	/// m_stage holds one masked clear flag per stage. It is null until AllocateStage runs.
	/// </summary>
	private bool[] m_stage;
	/// <summary>
	/// 問題
	/// </summary>
	private int m_currentBook = 0;
	/// <summary>
	/// 現在の試験場
	/// </summary>
	private int m_currentStage = 0;
	/// <summary>
	/// radarを見た回数
	/// </summary>
	private int m_questRetry = 0;
	/// <summary>
	/// ギフトの末尾
	/// </summary>
	private int m_giftId = 0;	//記録から除外する為 -1が未記録
	/// <summary>
	/// シーン番号
	/// </summary>
	private int m_scene = 0;
	/// <summary>
	/// スタッフロールを見たか
	/// </summary>
	private bool m_stuff = false;
	/// <summary>
	/// 最終ログイン時刻
	/// </summary>
	private DateTimeHolder m_lastLoginTime = new DateTimeHolder();

	/// <summary>
	/// 今回のログイン時刻
	/// </summary>
	private DateTimeHolder m_loginTime = new DateTimeHolder();
	
	/// <summary>
	/// Only the valid flag, mode and rate go into the backup; Sum covers mode and enemy rate.
	/// </summary>
	private GameInfoData m_gameInfo = new GameInfoData();	// not save

	//--------------------------------------
	// ランクマッチ
	/// <summary>
	/// アリーナ参加済み
	/// </summary>
	private bool m_arena = false;
	/// <summary>
	/// ランクマッチ配置ブロック
	/// </summary>
	private int m_rankBlock = 0;
	/// <summary>
	/// ランクマッチ配置ブロック(前月)
	/// </summary>
	private int m_lastRankBlock = 0;
	/// <summary>
	/// ランク(順位)
	/// </summary>
	private int m_lastRank = 0;
	/// <summary>
	/// ランク得点(前月度得点)
	/// </summary>
	private int m_lastRankPt = 0;
	/// <summary>
	/// ランクマッチの月
	/// </summary>
	private int m_rankMonth = 0;
	/// <summary>
	/// 順位確定にて報酬をもらっているならば true
	/// </summary>
	private bool m_rankReward = false;
	
	//--------------------------------------
	/// <summary>
	/// カード並び替えキー
	/// </summary>
	private int m_cardSort = 0;
	//--------------------------------------
	// アナウンス
	/// <summary>
	/// アナウンス番号(-1で未定義)
	/// </summary>
	private int m_announce = 0;
	/// <summary>
	/// 新規ログイン挨拶用アナウンス番号(-1で未定義)
	/// </summary>
	private int m_nannounce = 0;
	//--------------------------------------
	/// <summary>
	/// 購入ずみアイテム
	/// </summary>
	private SortedList<int,int> m_hasItem = new SortedList<int, int>();
	//--------------------------------------
	// チケット使用直後ならばtrue
	private bool m_use = false;
	/// <summary>
	/// No method shown sets this to true, so UpdateNormalPower is never paused by it.
	/// </summary>
	private bool m_useNormal = false;
	//--------------------------------------
	// 回復カウント
	private int m_powerCnt = 0;
	/// <summary>
	/// These count calls between time checks: -1 means stopped, and 180 is the check point.
	/// </summary>
	private int m_normalPowerCnt = 0;
	
	//
	const int MaxLifeTime = 3600 * 2;
	/// <summary>
	/// Both limits are in seconds: 7200 per power and 1800 per normal power.
	/// </summary>
	const int NormalMaxLifeTime = 1800;
}
