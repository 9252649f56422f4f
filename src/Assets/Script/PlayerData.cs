/*
 * Keeps one persistent record of a player's progress: identity strings, a table of cards sorted by
 * id, a fixed array of books, and a PlayerDataBase (m_d) that most getters and setters delegate
 * to. Once ResourceManager and SystemTimer are ready, Update allocates and seeds default data
 * once, then advances power regeneration every frame. Changes raise m_dirty or card and book dirty
 * flags. Get writes the record into an NCMBObject only when something is dirty, Saved clears those
 * flags, and Set loads a stored object back. Match results, login bonuses, gifts, ranking rewards
 * and card packs all adjust this shared state, and numeric settings are held in the form
 * DataProtector.Mask returns and read back through the same call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using static EvviTor;
using NCMB;
using UnityEngine;

/// <summary>
/// Members here call the ResourceManager, DataProtector, GameMode and mBaaSManager singletons
/// directly, so those must exist before any method below other than Awake is used.
/// </summary>
public class PlayerData : MonoBehaviour {
	#region IDの色リスト
	[SerializeField]
	private Color[] m_idColor;
	#endregion

	#region Value
	/// <summary>
	/// Set by the first Awake only, so Instance returns null if it is read before any PlayerData
	/// has awoken.
	/// </summary>
	static private PlayerData s_instance = null;
	#endregion

	#region ネイティブ関数
	/// <summary>
	/// A native entry point that Awake calls once, for the first instance only.
	/// </summary>
	[DllImport("cd", EntryPoint = "U")] static extern private void U();
	#endregion

	#region アクセス関数
	static public PlayerData Instance{
		get	{
			return s_instance;
		}
	}
	#endregion

	#region ゲームオブジェクト状態関数
	/// <summary>
	/// The first instance claims the singleton, survives scene loads, builds the placeholder card
	/// and calls the native U. Any later copy destroys its own GameObject, so Instance keeps
	/// pointing at the first one.
	/// </summary>
	private void Awake()	{
		if( s_instance == null ){
			s_instance = this;
			GameObject.DontDestroyOnLoad( gameObject );
			// The placeholder that GetCard returns for an id that is not in the table, so a missed
			// lookup gives an object and not an exception.
			m_dmyCard = new Card( -1, 0 );
			U();
		} else {
			GameObject.Destroy( gameObject );
		}
	}
	/// <summary>
	/// Only UpdatePower sets m_cheat, and nothing here resets it, so once it is true Update returns
	/// early on every later frame.
	/// </summary>
	private void Update(){
		if( m_cheat ){
			return;
		}
		if( !m_init ){
			// InitData reads card specs and book data from ResourceManager, so it waits until both
			// services report ready. This check repeats every frame until then.
			if( ResourceManager.Instance.IsInitialized() && SystemTimer.Instance.IsReady() ){
				m_init = true;
				AllocateData();
				// Seeds defaults with an empty display name. Stored values replace them later
				// through Set.
				InitData( string.Empty );
			}
		} else {
			// After initialisation, each frame advances both power and normal power regeneration.
			UpdatePower();
		}
	}
	#endregion

	#region 初期化関数
	/// <summary>
	/// Becomes true on the first frame where both services were ready. Cards and books are empty
	/// before that.
	/// </summary>
	public bool IsInitialized(){
		return m_init;
	}
	#endregion

	#region アクセス関数
	public string GetDisplayName(){
		return m_displayName;
	}
	public string GetIdFile(){
		return m_idFile;
	}
	/// <summary>
	/// Each setter in this group raises m_dirty, so the next Get writes the record.
	/// </summary>
	public void SetIdFile( string n ){
		m_idFile = n;
		m_dirty = true;
	}
	public string GetId(){
		return m_id;
	}
	public void SetId( string s ){
		m_id = s;
		m_dirty = true;
		// Also passes the string to PlayerDataBase.SetPlayerNo, so the stored player number
		// follows the id.
		m_d.SetPlayerNo( s );
	}
	public void SetUserObject( string id ){
		m_playerDataId = id;
		m_dirty = true;
	}
	public void SetSignIn( string s ){
		m_signIn = s;
		m_dirty = true;
	}
	public string GetSecret(){
		return m_secret;
	}
	public void SetSecret( string s ){
		m_secret = s;
		m_dirty = true;
	}
	#endregion

	#region 初期化関数
	/// <summary>
	/// Runs once from Update, just before the first InitData.
	/// </summary>
	private void AllocateData(){
		m_d.AllocateStage();
	}
	private void AllocateCards(){
		// Rebuilds the table from ResourceManager's spec list, keyed by card id. SortedList.Add
		// throws if two specs share an id, so spec ids must be unique.
		m_cards.Clear();
		int cnt = ResourceManager.Instance.GetCardCount();
		for( int i = 0 ; i < cnt ; i++ ){
			CardSpec sp = ResourceManager.Instance.GetCardSpecIdx( i );
			Card c = new Card( sp.GetId(), sp.GetNo() );
			m_cards.Add( c.GetId(), c );
		}
	}
	/// <summary>
	/// Resets the identity strings to empty, sets the matching, replay and ranking settings to
	/// built-in defaults, then resets PlayerDataBase, cards and books and marks the record dirty.
	/// The current and last rank both start at -1, and the ranking exp multiplier starts at 1.
	/// </summary>
	public void InitData( string n ){
		DataProtector io = DataProtector.Instance;
		m_displayName = n;
		m_idFile = string.Empty;
		m_id = string.Empty;
		m_playerDataId = string.Empty;
		m_signIn = string.Empty;
		m_secret = string.Empty;
		// These defaults equal the fallbacks in SetMatch, so a fresh start and a server object
		// with missing keys give the same settings.
		m_matchRange0 = io.Mask( 100 );
		m_matchRange1 = io.Mask( 400 );
		m_matchTime0 = io.Mask( 30 );
		m_matchTime1 = io.Mask( 60 );
		m_matchTime2 = io.Mask( 30 );
		m_replayB = io.Mask( 10000 );
		m_replayS = io.Mask( 1 );
		m_weak = io.Mask( 170 );
		m_top = io.Mask( 400 );
		m_rank = io.Mask( -1 );
		m_lastRank = io.Mask( -1 );
		m_eraseNew = false;
		m_rankExp = io.Mask( 1 );
		m_d.Init();
		m_dirty = true;
		// InitCards must run before InitBooks, because InitBook looks cards up by id to unlock
		// them and set their levels.
		InitCards();
		InitBooks();
	}
	private void InitCards(){
		// Builds fresh cards, applies each card's spec and unlocks those whose block is 1 or
		// lower.
		AllocateCards();
		IList<Card> li = m_cards.Values;
		for( int i = 0 ; i < li.Count ; i++ ){
			Card c = li[i];
			c.SetCardSpec();
			if( c.GetBlock() <= 1 ){
				c.Unlock( true );
			}
			// CardObjectのセットの現在のレベルを反映させるためにダーティ設定.
			c.Dirty( true );
			c.Freeze();
		}
	}
	private void InitBooks(){
		// Every book slot gets the same book_begin list, so all Const.BookMax books start with the
		// same contents.
		for( int i = 0 ; i < m_books.Length ; i++ ){
			Book b = new Book();
			m_books[i] = b;
			InitBook( b );
		}
	}
	/// <summary>
	/// Copies each book_begin entry into consecutive slots from 0. It also unlocks that card and
	/// sets its level, so a card listed in several books receives the same level each time.
	/// </summary>
	private void InitBook( Book b ){
		bool cheat;
		BookData bd = ResourceManager.Instance.GetBookData( "book_begin", out cheat );
		int idx = 0;
		int cnt = bd.Count();
		for( int i = 0 ; i < cnt ; i++ ){
			BookData.BookCard bc = bd.GetCard( i );
			b.SetId( idx++, bc.m_id, true );
			Card c = GetCard( bc.m_id );
			c.Unlock( true );
			c.SetLevel( bc.m_lvl, true, true );
		}
	}
	public Card GetCard( int id ){
		// A missing id throws KeyNotFoundException, which is caught here. Every missed lookup then
		// gets the one shared placeholder, so a change made to it is seen by every later miss.
		try {
			return m_cards[id];
		} catch {
		}
		return m_dmyCard;
	}
	public IList<Card> GetCards(){
		// The live value list of the SortedList, in ascending card-id order. It reflects later
		// changes to the table.
		return m_cards.Values;
	}
	public Book GetBook( int idx ){
		return m_books[idx];
	}
	public Book GetCurrentBook(){
		// The index comes from PlayerDataBase, and a value outside the array throws
		// IndexOutOfRangeException.
		return m_books[GetCurrentBookNo()];
	}
	#endregion

	#region データベースアクセス関数
	/// <summary>
	/// Fills obj for saving and returns true only when something changed. It first adopts a stored
	/// sign-in, then checks m_dirty, the card flags and the book flags. If nothing is dirty it
	/// returns false and leaves obj untouched. A false result from PlayerDataBase, or any invalid
	/// card or book, sets cheat and stops, so obj may be left partly written.
	/// </summary>
	public bool Get( NCMBObject obj, out bool cheat ){
		cheat = false;
		const string keyVer = "ver";
		const string keyMemory = "memory";
		const string keyDisplayName = "displayname";
		const string keyIdFile = "idFile";
		const string keyId = "id";
		const string keyPlayerDataId = "playerDataId";
		const string keySecret = "secret";
		const string keyCard = "card";
		string[] keyBook = new string[]{ "book1", "book2", "book3" };
		bool dirty = false;
		// A sign-in from Preferences is taken only when none is held yet. Taking it raises m_dirty
		// so that it is saved.
		if( string.IsNullOrEmpty( m_signIn ) ){
			string sign = Preferences.Instance.GetSignIn();
			if( !string.IsNullOrEmpty( sign ) ){
				if( m_signIn != sign ){
					m_signIn = sign;
					m_dirty = true;
				}
			}
		}
		if( m_dirty ){
			dirty = true;
		}
		if( !dirty ){
			if( IsCardDirty() ){
				dirty = true;
			}
		}
		if( !dirty ){
			for( int j = 0 ; j < m_books.Length ; j++ ){
				if( m_books[j].IsDirty() ){
					dirty = true;
					break;
				}
			}
		}
		if( !dirty ){
			return false;
		}
		if( !m_d.Get( obj ) ){
			cheat = true;
			return false;
		}
		obj[keyVer] = m_ver;
		obj[keyMemory] = m_signIn;
		obj[keyDisplayName] = m_displayName;
		obj[keyIdFile] = m_idFile;
		obj[keyId] = m_id;
		obj[keyPlayerDataId] = m_playerDataId;
		obj[keySecret] = m_secret;
		// The card list is removed first because AddToList appends. Otherwise cards from an
		// earlier save into the same object would be added a second time.
		obj.Remove( keyCard );
		IList<Card> li = m_cards.Values;
		for( int i = 0 ; i < li.Count ; i++ ){
			Card c = li[i];
			if( !c.IsValid() ){
				cheat = true;
				return false;
			}
			// Each card becomes one JSON string in the list, built through the shared m_sCard
			// buffer.
			obj.AddToList( keyCard, GetJsonString( c ) );
		}
		for( int i = 0 ; i < m_books.Length ; i++ ){
			Book b = m_books[i];
			if( !b.IsValid() ){
				cheat = true;
				return false;
			}
			// Book i is written under keyBook[i], and that array holds three names, so
			// Const.BookMax must not exceed three.
			obj[keyBook[i]] = GetJsonString( b );
		}
		return true;
	}
	/// <summary>
	/// Writes the same layout as Get but takes the values from the snapshot made by BackUp, and
	/// skips the dirty check. It returns false without a cheat flag on any rejection. BackUp must
	/// run first, because m_backUp.m_base starts null.
	/// </summary>
	public bool SetupBackUp( NCMBObject obj ){
		const string keyVer = "ver";
		const string keyMemory = "memory";
		const string keyDisplayName = "displayname";
		const string keyIdFile = "idFile";
		const string keyId = "id";
		const string keyPlayerDataId = "playerDataId";
		const string keySecret = "secret";
		const string keyCard = "card";
		string[] keyBook = new string[]{ "book1", "book2", "book3" };
		if( !m_backUp.m_base.Get(obj) ){
			return false;
		}
		obj[keyVer] = m_ver;
		obj[keyMemory] = m_backUp.m_signIn;
		obj[keyDisplayName] = m_backUp.m_displayName;
		obj[keyIdFile] = m_backUp.m_idFile;
		obj[keyId] = m_backUp.m_id;
		obj[keyPlayerDataId] = m_backUp.m_playerDataId;
		obj[keySecret] = m_backUp.m_secret;
		obj.Remove( keyCard );
		IList<Card> li = m_backUp.m_cards.Values;
		for( int i = 0 ; i < li.Count ; i++ ){
			Card c = li[i];
			if( !c.IsValid() ){
				return false;
			}
			obj.AddToList( keyCard, GetJsonString( c ) );
		}
		for( int i = 0 ; i < m_backUp.m_books.Length ; i++ ){
			Book b = m_backUp.m_books[i];
			if( !b.IsValid() ){
				return false;
			}
			obj[keyBook[i]] = GetJsonString( b );
		}
		return true;
	}
	private bool IsCardDirty(){
		IList<Card> li = m_cards.Values;
		for( int i = 0 ; i < li.Count ; i++ ){
			Card c = li[i];
			if( c.IsDirty() ){
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Call this after Get's object has been written. It clears the record flag and every card and
	/// book flag, so Get returns false until something changes again.
	/// </summary>
	public void Saved(){
		m_dirty = false;
		IList<Card> li = m_cards.Values;
		for( int i = 0 ; i < li.Count ; i++ ){
			Card c = li[i];
			c.Dirty( false );
		}
		for( int i = 0 ; i < m_books.Length ; i++ ){
			m_books[i].Dirty( false );
		}
	}
	public int GetSaveCnt(){
		return m_saveCnt;
	}
	public string GetIdKey(){
		return m_keyId;
	}
	public string GetSignIn(){
		return m_signIn;
	}
	/// <summary>
	/// Loads a stored object into memory: PlayerDataBase first, then the identity strings, cards
	/// and books. ver is read with m_ver as its fallback, and m_dirty becomes true when the stored
	/// ver differs, so a record with another version is rewritten on the next save.
	/// </summary>
	public void Set( NCMBObject obj ){
		const string keyVer = "ver";
		const string keyMemory = "memory";
		const string keyDisplayName = "displayname";
		const string keyIdFile = "idFile";
		const string keyId = "id";
		const string keyPlayerDataId = "playerDataId";
		const string keySecret = "secret";
		const string keyCard = "card";
		string[] keyBook = new string[]{ "book1", "book2", "book3" };
		m_d.Set( obj );
		int ver = mBaaSManager.GetInt( obj, keyVer, m_ver );
		m_signIn = mBaaSManager.GetString( obj, keyMemory );
		m_displayName = mBaaSManager.GetString( obj, keyDisplayName );
		m_idFile = mBaaSManager.GetString( obj, keyIdFile );
		m_id = mBaaSManager.GetString( obj, keyId );
		m_playerDataId = mBaaSManager.GetString( obj, keyPlayerDataId );
		m_secret = mBaaSManager.GetString( obj, keySecret );
		m_dirty = (ver != m_ver);
		// A missing or non-list card entry throws here and the exception is swallowed, so the
		// cards in memory are kept. An entry that fails partway through the loop also skips every
		// entry after it.
		try {
			System.Collections.ArrayList li = (System.Collections.ArrayList)obj[keyCard];
			for( int i = 0 ; i < li.Count ; i++ ){
				// Only ids already in the table are updated. GetCardFromJson ignores stored cards
				// with unknown ids, so Set never adds cards.
				GetCardFromJson( (string)li[i] );
			}
		} catch {
		}
		for( int i = 0 ; i < m_books.Length ; i++ ){
			// Each book loads inside its own try, so one unreadable book does not stop the others.
			// A book that loads is marked clean because it now matches what is stored.
			try {
				string js = mBaaSManager.GetString( obj, keyBook[i] );
				GetBookFromJson( js, m_books[i] );
				m_books[i].Dirty( false );
			} catch {
			}
		}
	}

	// 復帰.
	public void Recover(){
		// レベルアップチェック.
		bool cheat;
		// Applies progress that follows from freshly loaded data: any pending level-up, cards
		// unlocked at the current level, the arena start once stage index 4 is cleared, and the
		// prize cards for the first four quests.
		if( CheckLevelUp( out cheat ) ){
			LevelUp();
		}
		// 解禁カード.
		List<Card> cds = GetUnlockCards( out cheat );
		// Only cards in the current level's card block that are still locked come back, so cards
		// already unlocked are left alone.
		for( int i = 0 ; i < cds.Count ; i++ ){
			Card c = cds[i];
			c.Unlock( false );
		}
		// アリーナチェック.
		if( CheckArena() ){
			SetArena();
		}
		Book book0 = m_books[0];
		// Prize cards are added only while the first book is not full. Stage index i pairs with
		// quest number i + 1, the same offset that SetGameResult uses.
		if( !book0.IsFull() ){
			for( int i = 0 ; i < 4 ; ){
				if( IsClearStage( i ) ){
					QuestData d = ResourceManager.Instance.GetQuestData( i + 1, out cheat );
					int prize = d.GetPrize();
					if( prize > 0 ){
						Card c = GetCard( prize );
						AddCard( c.GetId() );
					}
				}
				i++;
			}
		}
	}
	/// <summary>
	/// Takes the snapshot that SetupBackUp later writes: PlayerDataBase through its copy
	/// constructor, the identity strings, and new Card and Book objects built from the current
	/// ones.
	/// </summary>
	public void BackUp(){
		m_backUp.m_base = new PlayerDataBase( m_d );
		m_backUp.m_signIn = m_signIn;
		m_backUp.m_displayName = m_displayName;
		m_backUp.m_idFile = m_idFile;
		m_backUp.m_id = m_id;
		m_backUp.m_playerDataId =m_playerDataId;
		m_backUp.m_secret = m_secret;
		m_backUp.m_dirty = true;
		m_backUp.m_cards.Clear();
		IList<Card> li = m_cards.Values;
		for( int i = 0 ; i < li.Count ; i++ ){
			Card c = li[i];
			m_backUp.m_cards.Add( c.GetId(), new Card( c ) );
		}
		for( int i = 0 ; i < m_books.Length ; i++ ){
			m_backUp.m_books[i] = new Book( m_books[i] );
		}
	}
	#endregion

	#region ゲーム処理関数
	// 中断チェック.
	public bool CheckAbortGame(){
		// A still-valid game info means the last match was left unfinished. It is scored as a loss
		// using the stored rate and reward flag, with Single mode scored as RankingDuel, and the
		// abort counter goes up. Returns false only when that counter update fails, and true when
		// no game is pending.
		GameInfoData gd = m_d.GetGameInfo();
		if( gd != null && gd.IsValid() ){
			GameMode.eMode mode = gd.GetMode();
			if( mode == GameMode.eMode.Single ){
				mode = GameMode.eMode.RankingDuel;
			}
			SetGameResult( PlayerData.eResult.Lose, gd.GetRate(), mode, gd.IsReward() );
			// 報酬クリア.
			GameMode.Instance.SetReward( false );
			// SetGameResult sets the reward flag to true at its start, so it is set back to false
			// after the loss is recorded.
			if( !m_d.AddAbortCount() ){
				return false;
			}
			m_dirty = true;
		}
		return true;
	}
	public int GetWin(){
		return m_d.GetWin();
	}
	#endregion

	#region アリーナ関数
	// アリーナ取得.
	public bool GetArena(){
		return m_d.GetArena();
	}
	// アリーナ開始.
	public bool SetArena(){
		// m_dirty is raised even when PlayerDataBase rejects the change.
		m_dirty = true;
		return m_d.SetArena();
	}
	#endregion

	#region カード関数
	/// <summary>
	/// Parses into the shared m_sCard buffer and copies the result into the existing card with the
	/// same id.
	/// </summary>
	private void GetCardFromJson( string s ){
		m_sCard = JsonUtility.FromJson<SerializableCard>( s );
		Card c;
		if( m_cards.TryGetValue( m_sCard.GetId(), out c ) ){
			c.Set( m_sCard );
		}
	}
	private void GetBookFromJson( string s, Book bk ){
		// The parse and serialise helpers below overwrite the shared m_sCard and m_sBook buffers,
		// so each result must be used before the next call.
		m_sBook = JsonUtility.FromJson<SerializableBook>( s );
		bk.Set( m_sBook );
	}
	private string GetJsonString( Card card ){
		// The JSON string is built before the buffer is reused, so the Get loop can call this once
		// per card.
		m_sCard.Set( card );
		return JsonUtility.ToJson( m_sCard );
	}
	public string GetJsonString( Book bk ){
		m_sBook.Set( bk );
		return JsonUtility.ToJson( m_sBook );
	}
	#endregion

	#region 所持カード関数
	public bool IsStuff(){
		return m_d.IsStuff();
	}
	#endregion

	#region ログインボーナス関数
	// ログイン時間をセットする.
	public bool SetLoginTime( out bool first, out bool newBlock ){
		// Clears pending gifts and asks PlayerDataBase to record the login. It then caches, in
		// masked form, the first flag and the year, month and day of that login, and clears the
		// ranking-cleared flag.
		newBlock = false;
		m_gifts.Clear();
		DateTime now;
		if( !m_d.SetLoginTime( out first, out now ) ){
			return false;
		}
		m_dirty = true;
		DataProtector io = DataProtector.Instance;
		m_first = io.Mask( first );
		m_year = io.Mask( now.Year );
		m_month = io.Mask( now.Month );
		m_day = io.Mask( now.Day );
		m_clearRanking = false;
		// The result is PlayerDataBase's rank-block update for the month. The work done above
		// stays applied even if that update fails.
		return m_d.SetRankBlock( now.Month, out newBlock );
	}
	// デイリー更新.
	public bool Reset1day( ShopDataList list ){
		DataProtector io = DataProtector.Instance;
		// The first flag is cleared before the reset runs. A second call after the same login
		// returns true without resetting, and a failed reset is not tried again.
		if( !io.Mask( m_first ) ){
			return true;
		}
		m_first = io.Mask( false );
		SortedList<int, ShopData> sl = list.GetList();
		IList<ShopData> li = sl.Values;
		return m_d.Reset1day( li );
	}
	#endregion

	#region ランキング関数
	// ランキング参加許可.
	public bool NeedRanking(){
		// GetDay is the day cached by SetLoginTime. Days 1 and 2 never take part in ranking, and
		// from day 3 PlayerDataBase decides.
		if( GetDay() <= 2 ){
			return false;
		}
		return m_d.NeedRanking();
	}
	// ランキング報酬.
	public bool SetRankingReward( int no ){
		m_dirty = true;
		// The reward is recorded in PlayerDataBase before the prize is worked out, and m_dirty is
		// raised even if that step fails.
		if( !m_d.SetRankingReward() ){
			return false;
		}
		bool cheat;
		RankingBlockData rd = ResourceManager.Instance.GetRankingData( GetLastRankBlock(), out cheat );
		if( cheat ){
			return false;
		}
		// No ranking data for the last block means no prize, but the call still succeeds.
		if( rd == null ){
			return true;
		}
		// 報酬あり.
		int rank = GetLastRank();
		int pre = 0;
		// Ranks 1 to 3 always get the first prize. Any other rank gets the second prize only if it
		// is within the top half of no.
		if( rank <= 3 ){
			pre = 1;
		} else {
			int higher = 0;
			// The cut is no / 2 rounded up. For no = 7, higher is 1 and no becomes 3 + 1 = 4, so
			// ranks 4 and better qualify and rank 5 gets nothing.
			if( (no % 2) != 0 ){
				higher = 1;
			}
			no /= 2;
			no += higher;
			if( rank <= no ){
				pre = 2;
			}
		}
		if( pre < 1 ){
			// 上位50%に入ってないとギフトを受け取れない.
			return true;
		}
		int ticket = (pre == 1) ? rd.Get1stPrize() : rd.Get2ndPrize();
		// Item 5 is game points in GetItem, so the ticket count is added as Gp when UpdateGifts
		// grants it.
		int item = 5;
		string desc = string.Empty;
		switch( pre ){
		case 1:
			desc = string.Format( "おめでとうございます！\n前月ランキングで、{0}位を獲得しました！", rank );
			break;
		case 2:
			desc = "おめでとうございます！\n前月ランキングで、上位50%の順位に入賞しました！";
			break;
		}
		// Id -1 marks a gift with no server id. ReceiveGift passes the server's id instead.
		m_gifts.Add( new GiftData( item, ticket, desc, -1 ) );
		return true;
	}
	// ランキング完了チェック.
	public bool IsClearedRanking(){
		return m_clearRanking;
	}
	// ランキング完了.
	public void ClearRanking(){
		m_clearRanking = true;
		ResourceManager.Instance.ClearRank();
	}
	// ボーナス受信.
	public bool ReceiveBonus( NCMBObject obj ){
		// A bonus is queued only when the object's day equals the cached login day and both item
		// and count are positive. Any exception while reading is swallowed and gives false.
		try {
			const string keyItem = "item";
			const string keyCnt = "cnt";
			const string keyDay = "day";
			int item = mBaaSManager.GetInt( obj, keyItem, 0 );
			int cnt = mBaaSManager.GetInt( obj, keyCnt, 0 );
			int day = mBaaSManager.GetInt( obj, keyDay, 0 );
			if( (day == GetDay()) && (item > 0) && (cnt > 0) ){
				const string keyDesc = "desc";
				string desc = mBaaSManager.GetString( obj, keyDesc );
				m_gifts.Add( new GiftData( item, cnt, desc, -1 ) );
				return true;
			}
		} catch {
		}
		return false;
	}
	// GID取得.
	public int GetGiftsId(){
		return m_d.GetGiftsId();
	}
	// 受信情報でDBを更新する.
	public bool UpdateGifts(){
		// Records the pending gifts in PlayerDataBase, then grants each one through GetItem with
		// onetime false, so no shop purchase is recorded. The first failed grant stops the rest,
		// and the pending list is cleared on success and on failure.
		m_dirty = true;
		bool result = m_d.UpdateGifts( m_gifts );
		if( result ){
			for( int i = 0 ; i < m_gifts.Count ; i++ ){
				GiftData gd = m_gifts[i];
				bool newCard;
				if( !GetItem( -1, gd.GetId(), gd.Count(), false, out newCard ) ){
					result = false;
					break;
				}
			}
		}
		m_gifts.Clear();
		return result;
	}
	/// <summary>
	/// Queues a server gift only when it passes these tests in order: a non-zero type and id, an id
	/// above gid, an OS accepted by ResourceManager, and dates accepted by CheckGift. Only types 1
	/// to 3 with a non-zero item and count are added.
	/// </summary>
	public void ReceiveGift( NCMBObject obj, int gid, int year, int month, int day, DateTime cd ){
		const string keyType = "type";
		int ty = mBaaSManager.GetInt( obj, keyType, 0 );
		const string keyID = "id";
		int id = mBaaSManager.GetInt( obj, keyID, 0 );
		if( (ty == 0) || (id == 0) ){
			return;
		}
		// Ids at or below gid count as already handled. With gid 12, a gift with id 12 is skipped
		// and id 13 goes on.
		if( id <= gid ){
			return;
		}
		const string keyOS = "os";
		// A missing os reads as eOS.All.
		eOS os = (eOS)mBaaSManager.GetInt( obj, keyOS, (int)eOS.All );
		if( !ResourceManager.IsValidOS( os ) ){
			return;
		}
		if( !CheckGift( obj, ty, year, month, day, cd ) ){
			return;
		}
		switch( ty ){
		case 0:
			break;
		case 1:
		case 2:
		case 3:
			const string keyItem = "item";
			const string keyCnt = "cnt";
			const string keyDesc = "desc";
			int item = mBaaSManager.GetInt( obj, keyItem, 0 );
			int cnt = mBaaSManager.GetInt( obj, keyCnt, 0 );
			if( (item == 0) || (cnt == 0) ){
				break;
			}
			string desc = mBaaSManager.GetString( obj, keyDesc );
			m_gifts.Add( new GiftData( item, cnt, desc, id ) );
			break;
		}
	}
	/// <summary>
	/// Compares dates as (year, month, day) field by field. The start date must not be after the
	/// given date, and for type 1 the start must also not be before cd. The end date (eyear,
	/// emonth, eday) must not be before the given date. A zero or missing part in either date
	/// rejects the gift.
	/// </summary>
	private bool CheckGift( NCMBObject obj, int ty, int year, int month, int day, DateTime cd ){
		const string keyYear = "year";
		const string keyMonth = "month";
		const string keyDay = "day";
		int sy = mBaaSManager.GetInt( obj, keyYear, 0 );
		int sm = mBaaSManager.GetInt( obj, keyMonth, 0 );
		int sd = mBaaSManager.GetInt( obj, keyDay, 0 );
		if( sy == 0 || sm == 0 || sd == 0 ){
			 return false;
		}
		// In the same year and month, a given day of 9 against a start day of 10 fails. Any later
		// month passes whatever the day.
		if( year < sy ){
			return false;
		}
		if( year == sy ){
			if( month < sm ){
				return false;
			}
			if( month == sm ){
				if( day < sd ){
					return false;
				}
			}
		}
		// Only for type 1: a start date earlier than cd rejects the gift, so only gifts starting
		// on or after cd pass.
		if( ty == 1 ){
			int cy = cd.Year;
			int cm = cd.Month;
			int cday = cd.Day;
			if( sy < cy ){
				return false;
			}
			if( sy == cy ){
				if( sm < cm ){
					return false;
				}
				if( sm == cm ){
					if( sd < cday ){
						return false;
					}
				}
			}
		}
		const string keyEyear = "eyear";
		const string keyEmonth = "emonth";
		const string keyEday = "eday";
		int ey = mBaaSManager.GetInt( obj, keyEyear, 0 );
		int em = mBaaSManager.GetInt( obj, keyEmonth, 0 );
		int ed = mBaaSManager.GetInt( obj, keyEday, 0 );
		if( ey == 0 || em == 0 || ed == 0 ){
			return false;
		}
		if( ey < year ){
			return false;
		}
		if( ey == year ){
			if( em < month ){
				return false;
			}
			if( em == month ){
				if( ed < day ){
					return false;
				}
			}
		}
		return true;
	}
	public List<GiftData> GetGifts(){
		// The live pending list. It grows through ReceiveGift, ReceiveBonus and SetRankingReward
		// until UpdateGifts or SetLoginTime clears it.
		return m_gifts;
	}
	// ログイン時間更新.
	public bool UpdateLastLoginTime(){
		m_dirty = true;
		return m_d.UpdateLastLoginTime();
	}
	#endregion

	#region マッチング設定
	// マッチング設定を取得する.
	public void SetMatch( NCMBObject obj ){
		const string keyMatchRange0 = "mrange0";
		const string keyMatchRange1 = "mrange1";
		const string keyMatchTime0 = "mtime0";
		const string keyMatchTime1 = "mtime1";
		const string keyMatchTime2 = "mtime2";
		const string keyReplayB = "replayB";
		const string keyReplayS = "replayS";
		const string keyMatchWeak = "weak";
		const string keyMatchTop = "limit";
		// Each setting falls back to the same default that InitData uses when its key is missing,
		// and is stored in masked form.
		DataProtector io = DataProtector.Instance;
		m_matchRange0 = io.Mask( mBaaSManager.GetInt( obj, keyMatchRange0, 100 ) );
		m_matchRange1 = io.Mask( mBaaSManager.GetInt( obj, keyMatchRange1, 400 ) );
		m_matchTime0 = io.Mask( mBaaSManager.GetInt( obj, keyMatchTime0, 30 ) );
		m_matchTime1 = io.Mask( mBaaSManager.GetInt( obj, keyMatchTime1, 60 ) );
		m_matchTime2 = io.Mask( mBaaSManager.GetInt( obj, keyMatchTime2, 30 ) );
		m_replayB = io.Mask( mBaaSManager.GetInt( obj, keyReplayB, 10000 ) );
		m_replayS = io.Mask( mBaaSManager.GetInt( obj, keyReplayS, 1 ) );
		m_weak = io.Mask( mBaaSManager.GetInt( obj, keyMatchWeak, 170 ) );
		m_top = io.Mask( mBaaSManager.GetInt( obj, keyMatchTop, 400 ) );
	}
	// マッチング設定を返す.
	public void GetMatch( out int range0, out int range1, out int time0, out int time1, out int time2, out int weak, out int top ){
		// Unmasks each matching setting. The replay settings are read separately, by UpReplay.
		DataProtector io = DataProtector.Instance;
		range0 = io.Mask( m_matchRange0 );
		range1 = io.Mask( m_matchRange1 );
		time0 = io.Mask( m_matchTime0 );
		time1 = io.Mask( m_matchTime1 );
		time2 = io.Mask( m_matchTime2 );
		weak = io.Mask( m_weak );
		top = io.Mask( m_top );
	}
	// リプレイデータ書込み判定.
	public bool UpReplay(){
		// True with probability replayS / replayB, because a random integer in [0, replayB) must
		// fall below replayS. The defaults 1 and 10000 give 1 chance in 10000.
		DataProtector io = DataProtector.Instance;
		int be = io.Mask( m_replayB );
		int st = io.Mask( m_replayS );
		int rnd = UnityEngine.Random.Range( 0, be );
		return (rnd < st);
	}
	// ランキング経験値設定.
	public void SetRankingExp( int n ){
		// This multiplier scales player experience from ranking matches in the private
		// GetRankingExp below.
		DataProtector io = DataProtector.Instance;
		m_rankExp = io.Mask( n );
	}
	// ランキング経験値.
	public int GetRankingExp(){
		DataProtector io = DataProtector.Instance;
		return io.Mask( m_rankExp );
	}
	#endregion

	#region ゲーム対戦情報関数
	// ゲーム情報セット.
	public bool SetGameInfo( GameInfoData gd ){
		m_dirty = true;
		return m_d.SetGameInfo( gd );
	}
	// ゲーム情報クリア.
	private bool ClearGameInfo(){
		// SetGameResult calls this, so a finished match no longer counts as pending in
		// CheckAbortGame.
		m_dirty = true;
		return m_d.ClearGameInfo();
	}
	#endregion

	#region シーン遷移関数
	public bool SetScene( SceneChanger.eScene no ){
		bool cheat;
		// The out flag here only decides whether to raise m_dirty, and the result is passed back
		// unchanged. SetAnnounce and SetNewPlayerAnnounce follow the same pattern.
		bool result = m_d.SetScene( no, out cheat );
		if( cheat ){
			m_dirty = true;
		}
		return result;
	}
	public SceneChanger.eScene GetScene(){
		return m_d.GetScene();
	}
	#endregion

	#region プレイヤー情報関数
	// 作成日付.
	public DateTime GetCreateDate(){
		return m_d.GetCreateDate();
	}
	// プレイヤー番号.
	public int GetPlayerNo(){
		return m_d.GetPlayerNo();
	}
	// Gp取得.
	public int GetGp(){
		return m_d.GetGp();
	}
	// GpB取得.
	public int GetGpB(){
		return m_d.GetGpB();
	}
	// Cheat確認.
	public bool CheckGpMsg( out bool cheat ){
		return m_d.CheckGpMsg( out cheat );
	}
	// Gp消費.
	public bool SubGp( int v ){
		// m_dirty is raised before the subtraction, so a rejected spend still schedules a save.
		m_dirty = true;
		return m_d.SubGp( v );
	}
	// レベル取得.
	public int GetLevel(){
		return m_d.GetLevel();
	}
	// レベルアップ.
	public bool LevelUp(){
		// Unlike most setters here, m_dirty is raised only when PlayerDataBase accepts the
		// level-up.
		if( !m_d.LevelUp() ){
			return false;
		}
		m_dirty = true;
		return true;
	}
	// 経験値取得.
	public int GetExp(){
		return m_d.GetExp();
	}
	#endregion

	#region ランキング情報関数
	// ベストレート取得.
	public int GetBestRate(){
		return m_d.GetBestRate();
	}
	// 現在ランキングレート取得.
	public int GetRate(){
		return m_d.GetRate();
	}
	// ランキングポイント取得.
	public int GetRankPoint(){
		return m_d.GetRankPoint();
	}
	// 現在ランキング取得.
	public int GetRank(){
		DataProtector dp = DataProtector.Instance;
		return dp.Mask( m_rank );
	}
	// 現在ランキング設定.
	public void SetRank( int v ){
		m_dirty = true;
		DataProtector dp = DataProtector.Instance;
		m_rank = dp.Mask( v );
	}
	#endregion

	#region クエスト情報関数
	// クエストリトライカウント取得.
	public int GetQuestRetry(){
		return m_d.GetQuestRetry();
	}
	// クエストリトライカウント増加.
	public bool IncQuestRetry(){
		m_dirty = true;
		return m_d.IncQuestRetry();
	}
	// クエスト取得.
	public int GetCurrentStageIdx(){
		return m_d.GetCurrentStageIdx();
	}
	// クエスト設定.
	public bool SetCurrentStageIdx( int no ){
		// m_dirty is not raised here, so the stage index is saved only together with some other
		// change.
		if( !m_d.SetCurrentStageIdx( no ) ){
			return false;
		}
		return true;
	}
	// デイリークエスト設定.
	public bool SetDailyQuest(){
		return m_d.SetDailyQuest();
	}
	#endregion

	#region 本取得関数
	// 現在の選択本取得.
	public int GetCurrentBookNo(){
		return m_d.GetCurrentBookNo();
	}
	// 本設定.
	public bool SetCurrentBook( int idx ){
		m_dirty = true;
		return m_d.SetCurrentBook( idx );
	}
	#endregion

	#region パワー関数
	// パワー取得.
	public int GetPower(){
		return m_d.GetPower();
	}
	// 通常パワー取得.
	public int GetNormalPower(){
		return m_d.GetNormalPower();
	}
	// クエスト.
	// パワーチケット取得.
	public int GetTicket(){
		return m_d.GetTicket();
	}
	// パワーチケット使用.
	public bool UseTicket(){
		return m_d.UseTicket();
	}
	// パワー消費.
	public bool UsePower(){
		m_dirty = true;
		return m_d.UsePower();
	}
	// 通常アリーナ.
	// 通常パワーセット.
	public void SetNormalPower(){
		// Caches whether normal power is zero or less right now. UseNormalPower and GetNormalExp
		// read this cached flag, not the live value, so it must be set before a normal arena
		// match.
		DataProtector io = DataProtector.Instance;
		int n = GetNormalPower();
		m_normalPower0 = io.Mask( (n <= 0) ? true : false );
	}
	// 通常パワーが不足しているか.
	public bool NormalPowerIsNotEnough(){
		DataProtector io = DataProtector.Instance;
		return io.Mask( m_normalPower0 );
	}
	// 通常パワー消費.
	public bool UseNormalPower(){
		// With the flag set, no power is spent and the call succeeds, and the match then earns
		// rewards from the Normal0 tables.
		DataProtector io = DataProtector.Instance;
		bool p0 = io.Mask( m_normalPower0 );
		if( p0 ){
			return true;
		}
		m_dirty = true;
		return m_d.UseNormalPower();
	}
	// クエスト.
	// チケット回復時間取得.
	public TimeSpan GetTicketTime( out bool cheat ){
		return m_d.GetTicketTime( out cheat );
	}
	// 通常アリーナ.
	// 通常パワー回復時間取得.
	public TimeSpan GetNormalTicketTime( out bool cheat ){
		return m_d.GetNormalTicketTime( out cheat );
	}
	#endregion

	#region パワー更新関数
	private void UpdatePower(){
		// The normal-power update runs only if the first update reported no problem. Once either
		// one sets m_cheat, the game is asked to quit and Update stops calling this.
		if( m_d.UpdatePower( out m_cheat, false ) ){
			m_dirty = true;
		}
		if( !m_cheat ){
			if( m_d.UpdateNormalPower( out m_cheat, false ) ){
				m_dirty = true;
			}
		}
		if( m_cheat ){
			GameMode.Instance.SetQuit( GameMode.eQuit.Pre );
		}
	}
	#endregion

	#region ステージ関数
	// ステージクリア確認.
	public bool IsClearStage( int no ){
		return m_d.IsClearStage( no );
	}
	// ステージ数取得.
	public int GetStageCount(){
		return m_d.GetStageCount();
	}
	#endregion

	#region カード関数
	// 新カードの有無.
	public bool HasNewCards(){
		IList<Card> li = m_cards.Values;
		for( int i = 0 ; i < li.Count ; i++ ){
			Card c = li[i];
			if( c.IsNew() ){
				return true;
			}
		}
		return false;
	}
	// レベルアップカードの有無.
	public bool HasLvlUpCards( out bool cheat ){
		// Checks every card with the Gp cost ignored (noGp is true). It returns false as soon as
		// any card reports cheat, even if a later card could level up.
		cheat = false;
		IList<Card> li = m_cards.Values;
		for( int i = 0 ; i < li.Count ; i++ ){
			Card c = li[i];
			bool enough;
			bool maxLvl;
			if( CanLevelUp( c, out cheat, out maxLvl, true, -1, out enough ) ){
				return true;
			}
			if( cheat ){
				return false;
			}
		}
		return false;
	}
	/// <summary>
	/// enough reports that the card itself can level up. The result also needs Gp of at least the
	/// next-level cost unless noGp is set.
	/// </summary>
	public bool CanLevelUp( Card c, out bool cheat, out bool maxLvl, bool noGp, int exp, out bool enough ){
		enough = false;
		if( !c.CanLevelUp( out cheat, out maxLvl, exp ) ){
			return false;
		}
		enough = true;
		if( noGp ){
			return true;
		}
		return (m_d.GetGp() >= c.GetNextGp());
	}
	/// <summary>
	/// Turns all of a card's experience into Gp at CardSpecParam's rate, so 30 exp at rate 2 gives
	/// 60 Gp, then sets the card's experience to 0. The Gp is added before the experience is
	/// cleared.
	/// </summary>
	public bool ChangeGp( Card c, out int gp ){
		gp = 0;
		if( !c.IsValid() ){
			return false;
		}
		if( !CardSpecParam.Instance.IsValid() ){
			return false;
		}
		gp = c.GetExp() * CardSpecParam.Instance.GetChangeRate();
		if( !m_d.AddGp( gp ) ){
			return false;
		}
		m_dirty = true;
		return c.SetExp( 0 );
	}
	/// <summary>
	/// Pays GetNextGp first. The card levels up, using its next-level experience, only if that
	/// payment succeeds.
	/// </summary>
	public bool CardLevelUp( Card c ){
		if( !c.IsValid() ){
			return false;
		}
		if( !m_d.SubGp( c.GetNextGp() ) ){
			return false;
		}
		m_dirty = true;
		return c.LevelUp( c.GetNextExp() );
	}
	#endregion

	#region ゲーム終了関数
	/// <summary>
	/// Ends a match. It clears the pending game info, stores the old stats in m_oldNewData and
	/// works out player exp, card exp and Gp for the mode. It then applies the win and loss
	/// counters, exp, Gp, rate and rank, fills in the new stats and requests a save. It returns
	/// false at the first failed step and keeps the steps already applied.
	/// </summary>
	public bool SetGameResult( eResult result, int erate, GameMode.eMode mode, bool reward ){
		// 報酬クリア.
		GameMode.Instance.SetReward( true );
		// 各種リソース確認.
		if( !ResourceManager.Instance.IsValid() ){
			return false;
		}
		// ゲーム情報クリア.
		if( !ClearGameInfo() ){
			return false;
		}
		// 前回比データセット.
		m_oldNewData.m_oldExp = GetExp();
		m_oldNewData.m_oldGp = GetGp();
		m_oldNewData.m_oldRanking = GetRankPoint();
		int oldRate = GetRate();
		m_oldNewData.m_oldRating = oldRate;
		m_oldNewData.m_arena = true;
		m_oldNewData.m_card = -1;
		m_oldNewData.m_new = true;
		m_oldNewData.m_result = result;
		m_oldNewData.m_msg = string.Empty;
		m_oldNewData.m_title = string.Empty;
		m_oldNewData.m_win = string.Empty;
		m_oldNewData.m_aiBattle = false;
		m_oldNewData.m_reward = false;
		// Aiプレイヤーはレート-200.
		if( (mode == GameMode.eMode.AiDuel) || (mode == GameMode.eMode.AiRankingDuel) ){
			// Against AI, the passed rate is replaced by the player's old rate minus Const.AiRate,
			// floored at 0.
			erate = m_oldNewData.m_oldRating - Const.AiRate;
			if( erate < 0 ){
				erate = 0;
			}
			m_oldNewData.m_aiBattle = true;
		}
		// ゲームモードで処理を切り分ける.
		int pexp = 0;
		int cexp = 0;
		int gp = 0;
		int cep = -1;
		bool cheat = false;
		switch( mode ){
		///////////////////////クエスト
		case GameMode.eMode.Single:
			// 処理を決定.
			int stage = GetCurrentStageIdx() + 1;
			// The stage number is the zero-based index plus one. Finishing stage 5 sets cep to 2,
			// which later passes Cepter data index 1's next-exp value to AddExp.
			if( stage == 5 ){
				cep = 2;
			}
			if( !GetQuestExp( stage, result, out pexp, out cexp, out gp ) ){
				return false;
			}
			bool first = false;
			bool isClear = IsClearStage( -1 );
			// Replaying a cleared stage earns a quarter of player and card exp and no Gp, so 100
			// exp becomes 25. Past Const.QuestRetryMax retries it earns nothing.
			if( isClear ){
				// プレイ済み.
				if( GetQuestRetry() > Const.QuestRetryMax ){
					pexp = 0;
					cexp = 0;
					gp = 0;
				} else {
					pexp /= 4;
					cexp /= 4;
					gp = 0;
				}
			}
			switch( result ){
			case eResult.Win:
				if( !isClear ){
					first = true;
					// A first win marks the stage cleared. The quest's prize card is then merged
					// at the player's level, and its book message is shown.
					if( !m_d.ClearStage() ){
						return false;
					}
					m_oldNewData.m_win = "初勝利";
				} else {
					m_oldNewData.m_win = "勝利";
				}
				break;
			case eResult.None:
				m_oldNewData.m_win = "無効試合";
				break;
			case eResult.Lose:
				m_oldNewData.m_win = "敗北";
				break;
			case eResult.Draw:
				m_oldNewData.m_win = "引き分け";
				break;
			}
			m_oldNewData.m_arena = false;
			QuestData qd = ResourceManager.Instance.GetQuestData( stage, out cheat );
			m_oldNewData.m_title = "クエスト" + qd.GetShortName();
			if( cheat ){
				return false;
			}
			if( first ){
				m_oldNewData.m_card = qd.GetPrize();
				if( m_oldNewData.m_card > 0 ){
					Card c = GetCard( m_oldNewData.m_card );
					if( !c.Merge( GetLevel(), 1, out m_oldNewData.m_new ) ){
						return false;
					}
				}
				m_oldNewData.m_msg = qd.GetBookMessage();
			}
			break;
		///////////////////////アリーナ.
		case GameMode.eMode.Duel:
		case GameMode.eMode.AiDuel:
			m_oldNewData.m_title = (mode == GameMode.eMode.Duel) ? "ノーマルアリーナ" : "ノーマルアリーナAI対戦";
			// On a loss or draw the passed reward flag is used. On a win m_reward stays false, and
			// the exp helpers give the win its Gp anyway.
			if( (result == eResult.Lose) || (result == eResult.Draw) ){
				m_oldNewData.m_reward = reward;
			}
			GetNormalExp( result, out pexp, out cexp, out gp, m_oldNewData.m_reward );
			break;
		///////////////////////ランキング.
		case GameMode.eMode.RankingDuel:
		case GameMode.eMode.AiRankingDuel:
			m_oldNewData.m_title = (mode == GameMode.eMode.RankingDuel) ? "ランキングアリーナ" : "ランキングアリーナAI対戦";
			if( (result == eResult.Lose) || (result == eResult.Draw) ){
				m_oldNewData.m_reward = reward;
			}
			GetRankingExp( result, out pexp, out cexp, out gp, m_oldNewData.m_reward );
			break;
		}
		// データ更新.
		m_dirty = true;
		// A human arena match with a negative erate stops here. No counters, exp, Gp, rate or rank
		// change, and no save is requested. AI modes floor erate at 0, so they never take this
		// path.
		if( m_oldNewData.m_arena && (erate < 0) ){
			return true;
		}
		switch( result ){
		case eResult.None:
			if( mode != GameMode.eMode.Single ){
				m_oldNewData.m_win = "無効試合";
				if( mode == GameMode.eMode.Duel ){
					// 通常アリーナの無効試合パワー消費:+0.
					if( !m_d.RestoreNormalPower() ){
						return false;
					}
				} else {
					// オープンアリーナの無効試合パワー消費:+0.
					if( !m_d.RestorePower() ){
						return false;
					}
				}
			}
			if( !m_d.AddNoneBattle() ){
				return false;
			}
			break;
		case eResult.Win:
			if( mode != GameMode.eMode.Single ){
				m_oldNewData.m_win = "勝利";
			}
			if( !m_d.AddWin() ){
				return false;
			}
			break;
		case eResult.Lose:
			if( mode != GameMode.eMode.Single ){
				m_oldNewData.m_win = "敗北";
			}
			break;
		case eResult.Draw:
			if( mode != GameMode.eMode.Single ){
				m_oldNewData.m_win = "引き分け";
			}
			break;
		}
		int nextExp = -1;
		// cep is set only for stage 5. Otherwise nextExp stays -1.
		if( cep > 0 ){
			CepterData cd = ResourceManager.Instance.GetCepterData( cep - 1, out cheat );
			if( cheat ){
				return false;
			}
			if( cd == null ){
				return false;
			}
			nextExp = cd.GetNextExp();
		}
		// プレイヤー経験値.
		if( !m_d.AddExp( pexp, nextExp ) ){
			return false;
		}
		// カード経験値.
		m_oldNewData.m_cardExp = cexp;
		if( cexp != 0 ){
			Book bk = GetCurrentBook();
			// Card experience goes to the cards in the current book, and the whole card table is
			// passed for the lookups.
			if( !bk.AddExp( cexp, m_cards ) ){
				return false;
			}
		}
		// ゲームポイント.
		if( !m_d.AddGp( gp ) ){
			return false;
		}
		if( (result != eResult.None) && m_oldNewData.m_arena ){
			bool aiBattle = m_oldNewData.m_aiBattle;
			// For AI matches the rate changes only while the old rate is below m_top (400 by
			// default). An old rate of 350 is rated, while 420 leaves the rate unchanged and keeps
			// m_aiBattle true for the result screen.
			if( aiBattle ){
				// AIがアリーナのトップ周辺(400)より上に挑まない.
				DataProtector io = DataProtector.Instance;
				int top = io.Mask( m_top );
				if( oldRate < top ){
					m_oldNewData.m_aiBattle = false;
				}
			}
			// プレイヤー判定(Aiの場合は除く : Aiはハンデを乗り越えてレートを稼ぐ).
			if( !m_oldNewData.m_aiBattle ){
				if( !CalcNewRate( result, erate ) ){
					return false;
				}
			}
			// ランキングアリーナではランク計算(AI含む).
			if( (mode == GameMode.eMode.RankingDuel) || (mode == GameMode.eMode.AiRankingDuel) ){
				// Rank is always updated in ranking modes, using the original AI flag, even when
				// the rate was left unchanged.
				if( !m_d.CalcNewRank( result, erate, aiBattle ) ){
					return false;
				}
			} else if( result == eResult.None ){
				// 通常プレイの無効なら:オープンアリーナは通常-3+通常1.
				if( !m_d.GetBackNormalPower() ){
					return false;
				}
			}
		}
		// 新しい状態.
		m_oldNewData.m_newExp = GetExp();
		m_oldNewData.m_newGp = GetGp();
		m_oldNewData.m_newRanking = GetRankPoint();
		m_oldNewData.m_newRating = GetRate();
		// Ranking results ask for an immediate save, and other modes leave the timing to
		// mBaaSAgent.
		bool immediately = (mode == GameMode.eMode.RankingDuel) || (mode == GameMode.eMode.AiRankingDuel);
		mBaaSAgent.Instance.SaveRequest( immediately );
		return true;
	}
	/// <summary>
	/// Walks the quests in order and stops at the first one whose unlock level is above the
	/// player's level. Returns true if any reachable stage is not cleared.
	/// </summary>
	public bool NoClearQuest( out bool cheat ){
		cheat = false;
		int lvl = GetLevel();
		int cnt = ResourceManager.Instance.GetStageCount();
		for( int i = 0 ; i < cnt ; i++ ){
			QuestData q = ResourceManager.Instance.GetQuestData( i + 1, out cheat );
			if( cheat ){
				return false;
			}
			if( q.GetUnlock() > lvl ){
				break;
			}
			if( !Instance.IsClearStage( i ) ){
				return true;
			}
		}
		return false;
	}
	public OldNewData GetOldNewData(){
		return m_oldNewData;
	}
	/// <summary>
	/// Resets only the old-value fields and flags. The new values, title, message and win text keep
	/// their last contents.
	/// </summary>
	public void ClearOldNewData(){
		m_oldNewData.m_oldExp = GetExp();
		m_oldNewData.m_oldGp = GetGp();
		m_oldNewData.m_oldRanking = GetRankPoint();
		m_oldNewData.m_oldRating = GetRate();
		m_oldNewData.m_arena = true;
		m_oldNewData.m_card = -1;
		m_oldNewData.m_new = true;
		m_oldNewData.m_result = eResult.None;
	}
	/// <summary>
	/// Compares total experience with the next-exp threshold in the Cepter data for the current
	/// level. It is never true at or above Const.CepterMaxLevel.
	/// </summary>
	public bool CheckLevelUp( out bool cheat ){
		cheat = false;
		int lvl = GetLevel();
		if( lvl >= Const.CepterMaxLevel ){
			return false;
		}
		CepterData cd = ResourceManager.Instance.GetCepterData( lvl, out cheat );
		if( cheat ){
			return false;
		}
		if( cd == null ){
			return false;
		}
		return m_d.GetExp() >= cd.GetNextExp();
	}
	/// <summary>
	/// The reward tables are indexed by (int)result, so each one needs an entry for every eResult
	/// value. Gp is given only on a win.
	/// </summary>
	private bool GetQuestExp( int stage, eResult result, out int pexp, out int cexp, out int gp ){
		pexp = 0;
		cexp = 0;
		gp = 0;
		int[] pexpT;
		int[] cexpT;
		int addGp;
		if( !ResourceManager.Instance.GetQuestExp( stage, out pexpT, out cexpT, out addGp ) ){
			return false;
		}
		pexp = pexpT[(int)result];
		cexp = cexpT[(int)result];
		if( result == eResult.Win ){
			try {
				gp = addGp;
			} catch {
				gp = 0;
			}
		} else {
			gp = 0;
		}
		return true;
	}
	/// <summary>
	/// Void matches earn nothing. When normal power ran out, the Normal0 tables are used with no
	/// bonus. Otherwise a win adds rate / 40 Gp (rate 1000 adds 25), and a loss or draw keeps its
	/// Gp only when rew is set.
	/// </summary>
	private void GetNormalExp( eResult result, out int pexp, out int cexp, out int gp, bool rew ){
		if( result == eResult.None ){
			pexp = 0;
			cexp = 0;
			gp = 0;
			return;
		}
		DataProtector io = DataProtector.Instance;
		bool p0 = io.Mask( m_normalPower0 );
		int[] pexpT;
		int[] cexpT;
		int[] gpT;
		if( p0 ){
			ResourceManager.Instance.GetNormal0Exp( out pexpT, out cexpT, out gpT );
		} else {
			ResourceManager.Instance.GetNormalExp( out pexpT, out cexpT, out gpT );
		}
		pexp = pexpT[(int)result];
		cexp = cexpT[(int)result];
		gp = gpT[(int)result];
		if( !p0 ){
			if( result == eResult.Win ){
				// プレイヤーレート分加算.
				gp += GetRate() / 40;
			} else if( !rew ){
				gp = 0;
			}
		}
	}
	/// <summary>
	/// Player exp is multiplied by the value from SetRankingExp. A win adds rate / 20 Gp (rate 1000
	/// adds 50), and a loss or draw keeps its Gp only with rew.
	/// </summary>
	private void GetRankingExp( eResult result, out int pexp, out int cexp, out int gp, bool rew ){
		if( result == eResult.None ){
			pexp = 0;
			cexp = 0;
			gp = 0;
			return;
		}
		int[] pexpT;
		int[] cexpT;
		int[] gpT;
		ResourceManager.Instance.GetRankingExp( out pexpT, out cexpT, out gpT );
		pexp = pexpT[(int)result] * GetRankingExp();
		cexp = cexpT[(int)result];
		gp = gpT[(int)result];
		if( result == eResult.Win ){
			// プレイヤーレート分加算.
			gp += GetRate() / 20;
		} else if( !rew ){
			gp = 0;
		}
	}
	private bool CalcNewRate( eResult result, int erate ){
		m_dirty = true;
		return m_d.CalcNewRate( result, erate );
	}
	#endregion

	#region バケット名
	//////////////////////////////////////////////////
	// バケット名.
	public string GetUserBucketName(){
		return m_nameUserData;
	}
	// メンテナンス.
	public string GetMaintenanceBucketName(){
		return m_mainte;
	}
	// バックアップ.
	public string GetBackUpBucketName(){
		// Rotates through five names by the cached day, so day 12 gives PlayerData2 and the same
		// name comes back every five days.
		return m_nameUserData + (GetDay() % 5);
	}
	// 対戦記録.
	public string GetRecordBucketName(){
		// Spreads players over 200 names with a three-digit suffix, so player 1234 gives
		// Record034.
		return string.Format( "{0}{1:000}", m_record, GetPlayerNo() % 200 );
	}
	#endregion

	#region 文字列関数
	/// <summary>
	/// Wraps runs of digits and runs of other characters in Unity rich-text colour tags, taking
	/// alpha from color. For example, "ab12" gives a colour-0 tag around "ab", then a colour-1 tag
	/// around "12". Null or empty input returns an empty string.
	/// </summary>
	public string GetColorString( string os, Color color ){
		if( string.IsNullOrEmpty( os ) ){
			return string.Empty;
		}
		string cs0 = ConvertColorString( m_idColor[0], color.a );
		string cs1 = ConvertColorString( m_idColor[1], color.a );
		const string ce = "</color>";
		bool ty = char.IsDigit( os[0] );
		// The static builder is emptied at the start of each call and read at the end.
		s_sb.Length = 0;
		s_sb.Append( ty ? cs1 : cs0 );
		for( int i = 0 ; i < os.Length ; i++ ){
			char c = os[i];
			bool nty = char.IsDigit( c );
			if( ty != nty ){
				s_sb.Append( ce );
				ty = nty;
				s_sb.Append( ty ? cs1 : cs0 );
			}
			s_sb.Append( c );
		}
		s_sb.Append( ce );
		return s_sb.ToString();
	}
	private string ConvertColorString( Color c, float a ){
		// Channels are scaled to 0–255 and truncated, so 0.5 gives 127 (7F). Alpha comes from a,
		// not from c.
		return string.Format( "<color=#{0:X2}{1:X2}{2:X2}{3:X2}>", (int)(c.r * 255), (int)(c.g * 255), (int)(c.b * 255), (int)(a * 255) );
	}
	static StringBuilder s_sb = new StringBuilder( 128 );
	#endregion

	#region オンライン対戦関数
	// カレントブックを返す.
	public void GetBook( out PlayerBook book ){
		// Builds a network book from the current book.
		book = new PlayerBook();
		PhotonManager.AllocateBook( ref book );
		PhotonManager.SetupBook( ref book, GetCurrentBook() );
	}
	// アリーナAIデータを返す.
	public bool GetDuelAi( out int ai, out int lvl, out int mhp, out string name, out int rate, out PlayerBook book ){
		// The arena AI takes the player's level and the player's rate minus Const.AiRate, floored
		// at 0. Its HP comes from the Cepter table rounded to an int, and its book is adjusted to
		// that level. Returns false if there is no valid AI or the book lookup reports cheat.
		ai = 1;
		lvl = GetLevel();
		mhp = 0;
		name = string.Empty;
		rate = GetRate() - Const.AiRate;
		if( rate < 0 ){
			rate = 0;
		}
		book = new PlayerBook();
		EnemyData ed = ResourceManager.Instance.GetArenaAi( lvl );
		if( (ed == null) || !ed.IsValid() ){
			return false;
		}
		ai = ed.GetAi();
		mhp = (int)Mathf.Round( ResourceManager.Instance.GetCepterHp( lvl ) );
		name = ed.GetName();
		bool cheat;
		BookData bd = ResourceManager.Instance.GetBookData( ed.GetBook(), out cheat );
		if( cheat ){
			return false;
		}
		PhotonManager.AllocateBook( ref book );
		PhotonManager.SetupBook( ref book, bd.AdjustBook( lvl ) );
		return true;
	}
	// クエストAIデータを返す.
	public bool GetQuestAi( out int ai, out int lvl, out int mhp, out string name, out int rate, out string msg, out PlayerBook book ){
		// Daily quests build the enemy the same way as the arena AI, at the player's level. Other
		// quests take the enemy's book, AI, level and HP from the quest data. The name and message
		// always come from the quest.
		ai = 1;
		lvl = 1;
		mhp = 0;
		name = string.Empty;
		rate = 0;
		msg = string.Empty;
		book = new PlayerBook();
		bool cheat;
		int stage = GetCurrentStageIdx() + 1;
		QuestData qd = ResourceManager.Instance.GetQuestData( stage, out cheat );
		if( cheat ){
			return false;
		}
		PhotonManager.AllocateBook( ref book );
		BookData bd;
		if( qd.IsDaily() ){
			lvl = GetLevel();
			EnemyData ed = ResourceManager.Instance.GetArenaAi( lvl );
			if( (ed == null) || !ed.IsValid() ){
				return false;
			}
			ai = ed.GetAi();
			mhp = (int)Mathf.Round( ResourceManager.Instance.GetCepterHp( lvl ) );
			bd = ResourceManager.Instance.GetBookData( ed.GetBook(), out cheat );
			if( cheat ){
				return false;
			}
			bd = bd.AdjustBook( lvl );
		} else {
			bd = ResourceManager.Instance.GetBookData( qd.GetEnemyBook(), out cheat );
			if( cheat ){
				return false;
			}
			ai = qd.GetEnemyAi();
			lvl = qd.GetEnemyLevel();
			mhp = qd.GetEnemyMhp();
		}
		name = qd.GetEnemyName();
		PhotonManager.SetupBook( ref book, bd );
		msg = qd.GetMessage();
		return true;
	}
	#endregion

	#region 旧新カード関数
	/// <summary>
	/// Returns the shared m_unlockCards list, refilled on each call, with the cards of the current
	/// level's card block that are still locked. Returns null when a lookup reports cheat.
	/// </summary>
	public List<Card> GetUnlockCards( out bool cheat ){
		int lvl = GetLevel();
		CepterData cd = ResourceManager.Instance.GetCepterData( lvl, out cheat );
		if( cheat ){
			return null;
		}
		List<CardSpec> li = ResourceManager.Instance.GetUnlockCards( cd.GetCardBlock(), out cheat );
		if( cheat ){
			return null;
		}
		m_unlockCards.Clear();
		for( int i = 0 ; i < li.Count ; i++ ){
			Card c = GetCard( li[i].GetId() );
			if( !c.Unlocked() ){
				m_unlockCards.Add( c );
			}
		}
		return m_unlockCards;
	}
	public bool IsUnlockedCard( int id, out bool cheat ){
		int lvl = GetLevel();
		CepterData cd = ResourceManager.Instance.GetCepterData( lvl, out cheat );
		if( cheat ){
			return false;
		}
		bool isUnlocked = ResourceManager.Instance.IsUnlockedCard( id, cd.GetCardBlock(), out cheat );
		if( cheat ){
			return false;
		}
		return isUnlocked;
	}
	/// <summary>
	/// True when the current level's card block is higher than the previous level's block. With
	/// block 2 at level 4 and block 3 at level 5, this is true at level 5.
	/// </summary>
	public bool CheckNewCard( out bool cheat ){
		cheat = false;
		int lvl = GetLevel();
		if( lvl <= 1 ){
			return false;
		}
		CepterData cdFrom = ResourceManager.Instance.GetCepterData( lvl - 1, out cheat );
		if( cheat ){
			return false;
		}
		CepterData cdTo = ResourceManager.Instance.GetCepterData( lvl, out cheat );
		if( cheat ){
			return false;
		}
		return (cdFrom.GetCardBlock() < cdTo.GetCardBlock());
	}
	public bool CheckNewQuest( out bool cheat ){
		int lvl = GetLevel();
		return ResourceManager.Instance.CheckNewQuest( lvl, out cheat );
	}
	// Arena開始メッセージのチェック.
	public bool CheckArena(){
		// Stays true while the arena has not been opened and stage index 4 is cleared. Recover
		// calls SetArena when this is true.
		if( GetArena() ){
			return false;
		}
		return IsClearStage( 4 );
	}
	#endregion

	#region 自動設定
	/// <summary>
	/// Adds the id to each book in turn and stops at the first book that refuses it, so books
	/// earlier in the array keep the card.
	/// </summary>
	public bool AddCard( int id ){
		for( int i = 0 ; i < m_books.Length ; i++ ){
			Book b = m_books[i];
			if( !b.AddCard( id ) ){
				return false;
			}
		}
		return true;
	}
	#endregion

	#region ランキング関数
	// 前回ランキングブロック番号.
	public int GetLastRankBlock(){
		return m_d.GetLastRankBlock();
	}
	// 前回ランキングブロック番号強制消去.
	public bool ResetLastRank(){
		// Clears the stored last block and last rank, and also the local fallback rank.
		m_dirty = true;
		if( !m_d.SetLastRankBlock( -1 ) ){
			return false;
		}
		DataProtector io = DataProtector.Instance;
		m_lastRank = io.Mask( -1 );
		return m_d.SetLastRank( -1 );
	}
	// 前回ランキング取得.
	public int GetLastRank(){
		// A positive stored rank takes priority. Otherwise the local value kept by SetLastRank on
		// days 1 and 2 is returned.
		int dbRank = m_d.GetLastRank();
		if( dbRank > 0 ){
			return dbRank;
		}
		DataProtector io = DataProtector.Instance;
		return io.Mask( m_lastRank );
	}
	// 前回ランキング設定.
	public bool SetLastRank( int v ){
		// On days 1 and 2 the rank is kept only locally, in masked form. From day 3 it is written
		// to PlayerDataBase.
		m_dirty = true;
		if( GetDay() > 2 ){
			return m_d.SetLastRank( v );
		}
		DataProtector dp = DataProtector.Instance;
		m_lastRank = dp.Mask( v );
		return true;
	}
	// 前回ランキングポイント取得.
	public int GetLastRankPoint(){
		return m_d.GetLastRankPoint();
	}
	// 前回ランキングポイント設定.
	public bool SetLastRankPoint( int pt ){
		m_dirty = true;
		return m_d.SetLastRankPoint( pt );
	}
	// 現在のランキングブロック番号.
	public int GetRankBlock(){
		return m_d.GetRankBlock();
	}
	// ランキングブロック名取得.
	public string GetRankBlockName( bool isLast, out bool cheat ){
		// isLast selects the previous block instead of the current one. Returns an empty string if
		// no data exists or the lookup reports cheat.
		int block = isLast ? GetLastRankBlock() : GetRankBlock();
		RankingBlockData rd = ResourceManager.Instance.GetRankingData( block, out cheat );
		if( cheat ){
			return string.Empty;
		}
		if( rd == null ){
			return string.Empty;
		}
		return rd.GetName();
	}
	#endregion

	#region 日付関数
	/// <summary>
	/// These return the date cached by SetLoginTime, not the current clock.
	/// </summary>
	public int GetYear(){
		DataProtector io = DataProtector.Instance;
		return io.Mask( m_year );
	}
	public int GetMonth(){
		DataProtector io = DataProtector.Instance;
		return io.Mask( m_month );
	}
	public int GetDay(){
		DataProtector io = DataProtector.Instance;
		return io.Mask( m_day );
	}
	#endregion

	#region ソート関数
	public enum eSortKey {
		HP,
		ST,
		Mana,
		Block,
		Rare,
	}

	public eSortKey GetCardSort(){
		return m_d.GetCardSort();
	}
	public bool SetCardSort( eSortKey key ){
		m_dirty = true;
		return m_d.SetCardSort( key );
	}
	#endregion
	
	#region アナウンス関数
	// 新しいアナウンスの登録.
	public void SetNewAnnounce( int id ){
		// Non-negative ids raise the general announcement high mark. Negative ids are negated and
		// raise the new-player one, so -7 sets m_nannounce to 7 if it was lower.
		if( id >= 0 ){
			if( m_announce < id ){
				m_announce = id;
			}
		} else {
			id = -id;
			if( m_nannounce < id ){
				m_nannounce = id;
			}
		}
	}
	// アナウンス既読取得.
	public int GetAnnounce(){
		return m_d.GetAnnounce();
	}
	private bool SetAnnounce( int id ){
		bool cheat;
		bool result = m_d.SetAnnounce( id, out cheat );
		if( cheat ){
			m_dirty = true;
		}
		return result;
	}
	// ニュース既読取得.
	public int GetNewPlayerAnnounce(){
		return m_d.GetNewPlayerAnnounce();
	}
	private bool SetNewPlayerAnnounce( int id ){
		bool cheat;
		bool result = m_d.SetNewPlayerAnnounce( id, out cheat );
		if( cheat ){
			m_dirty = true;
		}
		return result;
	}
	// 未読があるかどうか.
	public bool HasNewAnnounce(){
		// After EraseNewAnnounce this is false for the rest of the object's life. Before that, it
		// compares the highest ids seen with the read ids stored in PlayerDataBase.
		if( m_eraseNew ){
			return false;
		}
		int an = m_d.GetAnnounce();
		int nap = m_d.GetNewPlayerAnnounce();
		return (m_announce > an) || (m_nannounce > nap);
	}
	// 新アナウンス消去.
	public void EraseNewAnnounce(){
		// Set first, so HasNewAnnounce stops reporting even if storing the read ids fails.
		m_eraseNew = true;
		// 既読セット.
		SetAnnounce( m_announce );
		SetNewPlayerAnnounce( m_nannounce );
		// NEW消去.
		ResourceManager.Instance.UpdateNews();
	}
	#endregion

	#region カードパック
	/////////////////////////////////////////////////////////////////
	// カードパック.
	/////////////////////////////////////////////////////////////////
	public class CardPack {
		/// <summary>
		/// One opened pack: three card ids with their new flags and their experience after merging,
		/// plus whether it was a rare pack.
		/// </summary>
		public bool m_rare;
		public int[] m_cards = new int[3];
		public bool[] m_new = new bool[3];
		public int[] m_exp = new int[3];
		public CardPack( int id1, int id2, int id3, bool n1, bool n2, bool n3, int e1, int e2, int e3, bool rare ){
			m_cards[0] = id1;
			m_cards[1] = id2;
			m_cards[2] = id3;
			m_new[0] = n1;
			m_new[1] = n2;
			m_new[2] = n3;
			m_exp[0] = e1;
			m_exp[1] = e2;
			m_exp[2] = e3;
			m_rare = rare;
		}
	}
	public class CardPack2 : IComparable<CardPack2> {
		public int m_card;
		public int m_exp;
		public int m_block;
		public bool m_new;
		public CardSpec.eRarity m_rarity;
		public CardPack2( int id, int exp, CardSpec.eRarity rare, int block, bool isNew ){
			m_card = id;
			m_exp = exp;
			m_rarity = rare;
			m_block = block;
			m_new = isNew;
		}
		/// <summary>
		/// Orders higher rarity first, then lower block, then lower card id, then lower exp. A null
		/// entry sorts after any card.
		/// </summary>
		public int CompareTo( CardPack2 dobj ){
			if( dobj == null ){
				return -1;
			}
			if( m_rarity > dobj.m_rarity ){
				return -1;
			} else if( m_rarity < dobj.m_rarity ){
				return 1;
			}
			if( m_block < dobj.m_block ){
				return -1;
			} else if( m_block > dobj.m_block ){
				return 1;
			}
			if( m_card < dobj.m_card ){
				return -1;
			} else if( m_card > dobj.m_card ){
				return 1;
			}
			return m_exp.CompareTo( dobj.m_exp );
		}
	}

	public CardPack GetCardPack( int n ){
		return m_cardPacks[n];
	}
	public int CardPacksCount(){
		return m_cardPacks.Count;
	}
	/// <summary>
	/// Flattens each pack into three entries, taking rarity and block from the live cards, then
	/// sorts them. The shared list is rebuilt on each call.
	/// </summary>
	public List<CardPack2> GetCardPack2(){
		m_cardPacks2.Clear();
		for( int i = 0 ; i < m_cardPacks.Count ; i++ ){
			CardPack cp = m_cardPacks[i];
			Card tc = GetCard( cp.m_cards[0] );
			m_cardPacks2.Add( new CardPack2( cp.m_cards[0], cp.m_exp[0], tc.GetRarity(), tc.GetBlock(), cp.m_new[0] ) );
			tc = GetCard( cp.m_cards[1] );
			m_cardPacks2.Add( new CardPack2( cp.m_cards[1], cp.m_exp[1], tc.GetRarity(), tc.GetBlock(), cp.m_new[1] ) );
			tc = GetCard( cp.m_cards[2] );
			m_cardPacks2.Add( new CardPack2( cp.m_cards[2], cp.m_exp[2], tc.GetRarity(), tc.GetBlock(), cp.m_new[2] ) );
		}
		m_cardPacks2.Sort();
		return m_cardPacks2;
	}
	private List<CardPack> m_cardPacks = new List<CardPack>();
	private List<CardPack2> m_cardPacks2 = new List<CardPack2>();
	/// <summary>
	/// Picks uniformly from the list. An empty list gives card id 1.
	/// </summary>
	private int ChooseCard( List<int> l ){
		if( l.Count <= 0 ){
			return 1;
		}
		return l[UnityEngine.Random.Range( 0, l.Count )];
	}
	/// <summary>
	/// Range(0, 100) gives 0–99, so n = 30 is true for 30 of the 100 values. n at 100 or more is
	/// always true, and 0 or less is never true.
	/// </summary>
	public static bool Percent( int n ){
		int r = UnityEngine.Random.Range( 0, 100 );
		return (r < n);
	}
	public bool UpdateNewCards(){
		IList<Card> li = m_cards.Values;
		for( int i = 0 ; i < li.Count ; i++ ){
			Card c = li[i];
			if( !c.IsValid() ){
				return false;
			}
			c.SetNew( false );
		}
		return true;
	}
	/// <summary>
	/// Draws one pack of three different ids from the level's lists (0 common, 1 rares, 2 sr). A
	/// rare pack takes a rares card, then sr 30% of the time or another rares card. A normal pack's
	/// second card is rares 30% of the time, and its third is sr 10% of the time. Each card is
	/// merged at the player's level before the pack is recorded.
	/// </summary>
	private bool GetCardPack( bool rare, List<int>[] cardList, int lvl ){
		int id0, id1, id2;
		List<int> common = cardList[0];
		List<int> rares = cardList[1];
		List<int> sr = cardList[2];
		id0 = ChooseCard( common );
		if( rare ){
			// Draws again until the id differs from the earlier picks, so each list needs enough
			// distinct ids.
			do {
				id1 = ChooseCard( rares );
			} while( id0 == id1 );
			do {
				id2 = ChooseCard( Percent( 30 ) ? sr : rares );
			} while( (id2 == id0) || (id2 == id1) );
		} else {
			do {
				id1 = ChooseCard( Percent( 30 ) ? rares : common );
			} while( id0 == id1 );
			do {
				id2 = ChooseCard( Percent( 10 ) ? sr : common );
			} while( (id2 == id0) || (id2 == id1) );
		}
		bool n0, n1, n2;
		int e0, e1, e2;
		DataProtector io = DataProtector.Instance;
		Card c = GetCard( io.Mask( id0 ) );
		if( !c.Merge( lvl, 1, out n0 ) ){
			return false;
		}
		// Experience is read after each merge, so the pack records each card's total once this
		// copy has been added.
		e0 = c.GetExp();
		c = GetCard( io.Mask( id1 ) );
		if( !c.Merge( lvl, 1, out n1 ) ){
			return false;
		}
		e1 = c.GetExp();
		c = GetCard( io.Mask( id2 ) );
		if( !c.Merge( lvl, 1, out n2 ) ){
			return false;
		}
		e2 = c.GetExp();
		m_cardPacks.Add( new CardPack( io.Mask( id0 ), io.Mask( id1 ), io.Mask( id2 ), n0, n1, n2, e0, e1, e2, rare ) );
		return true;
	}
	#endregion

	#region アイテム処理
	public bool HasItem( int id ){
		return m_d.HasItem( id );
	}
	/// <summary>
	/// Grants an item. Item 1 adds GpB, 2 adds tickets, 3 and 4 open cnt normal or rare packs, and
	/// 5 adds Gp. Items 100–149 merge one copy of card itemId − 99, so 100 gives card 1. With
	/// onetime, the purchase sid is recorded first, and a rejected purchase grants nothing. Any
	/// other id succeeds with no effect.
	/// </summary>
	public bool GetItem( int sid, int itemId, int cnt, bool onetime, out bool newCard ){
		newCard = false;
		if( onetime && !m_d.BuyItem( sid ) ){
			return false;
		}
		m_dirty = true;
		switch( itemId ){
		case 1:
			return m_d.AddGpB( cnt );
		case 2:
			return m_d.AddTicket( cnt );
		case 3:
		case 4:
			int lvl = GetLevel();
			bool cheat, rare;
			List<int>[] cardList = ResourceManager.Instance.GetCardList( lvl, out cheat );
			if( cheat ){
				return false;
			}
			// Pack lists are cleared before opening, so CardPacksCount and GetCardPack2 then
			// describe only this grant. If a pack fails midway, the packs already opened and their
			// merges remain.
			m_cardPacks.Clear();
			m_cardPacks2.Clear();
			rare = (itemId == 4);
			for( int i = 0 ; i < cnt ; i++ ){
				if( !GetCardPack( rare, cardList, lvl ) ){
					return false;
				}
			}
			break;
		case 5:
			return m_d.AddGp( cnt );
		default:
			if( (itemId >= 100) && (itemId <= 149) ){
				int no = itemId - 99;
				Card c = GetCard( no );
				if( !c.Merge( GetLevel(), 1, out newCard ) ){
					return false;
				}
			}
			break;
		}
		return true;
	}
	#endregion

	#region リプレイデータ
	///////////////////////////////////////////////
	// リプレイデータ.
	///////////////////////////////////////////////
	public void SetMyReplay( byte[] data, eResult res ){
		m_data = data;
		// When this client is not the owner, Win and Lose are swapped before the replay is stored.
		// Draw and None stay as they are.
		if( !m_owner ){
			switch( res ){
			case eResult.Win:
				res = eResult.Lose;
				break;
			case eResult.Lose:
				res = eResult.Win;
				break;
			default:
				break;
			}
		}
		ResourceManager.Instance.AddMyReplay( new ReplayData( m_left.Clone(), m_right.Clone(), m_data, res, true, !m_owner ) );
	}
	public void SetupAiReplay( string name ){
		// The left side is the player. The right side is the AI at the same level, with the
		// player's rate minus Const.AiRate floored at 0, as in GetDuelAi. The replay bytes are
		// cleared and this client becomes the owner.
		int lvl = SetLeftPlayer();
		m_right.m_name = name;
		m_right.m_rate = GetRate() - Const.AiRate;
		if( m_right.m_rate < 0 ){
			m_right.m_rate = 0;
		}
		m_right.m_lvl = lvl;
		m_data = null;
		m_owner = true;
	}
	private int SetLeftPlayer(){
		int lvl = GetLevel();
		int rate = GetRate();
		m_left.m_name = GetDisplayName();
		m_left.m_rate = rate;
		m_left.m_lvl = lvl;
		return lvl;
	}
	public void SetMyReplay( DuelInfo left, DuelInfo right, bool owner ){
		// Copies both sides' names and passes each rate and level through Mask before storing
		// them. owner later decides the result swap in SetMyReplay.
		DataProtector io = DataProtector.Instance;
		m_left.m_name = left.m_name;
		m_left.m_rate = io.Mask( left.m_rate );
		m_left.m_lvl = io.Mask( left.m_lvl );
		m_right.m_name = right.m_name;
		m_right.m_rate = io.Mask( right.m_rate );
		m_right.m_lvl = io.Mask( right.m_lvl );
		m_owner = owner;
	}
	#endregion

	#region 勝敗リザルト
	/// <summary>
	/// The member order is used as an index into the reward tables, so reordering it changes which
	/// rewards each result earns.
	/// </summary>
	public enum eResult {
		Win,
		Lose,
		Draw,
		None,
	}
	#endregion

	#region バックアップ
	/// <summary>
	/// The snapshot that BackUp fills and SetupBackUp writes. m_base stays null until BackUp has
	/// run.
	/// </summary>
	private class BackUpData {
		public PlayerDataBase m_base;
		public string m_signIn;
		public string m_displayName;
		public string m_id;
		public string m_playerDataId;
		public string m_idFile;
		public string m_secret;
		public bool m_dirty = true;
		public SortedList<int, Card> m_cards = new SortedList<int, Card>();
		public Book[] m_books = new Book[Const.BookMax];
	}
	private BackUpData m_backUp = new BackUpData();
	#endregion

	#region Value
	/// <summary>
	/// Holds most counters and progress, and nearly every getter and setter here delegates to it.
	/// </summary>
	private PlayerDataBase m_d = new PlayerDataBase();
	/// <summary>
	/// Written under ver by Get. Set raises m_dirty when a loaded record holds a different value.
	/// </summary>
	private int m_ver = 1;
	private string m_keyVer = "ver";
	private string m_keyMemory = "memory";
	private string m_keyDisplayName = "displayname";
	private string m_keyIdFile = "idFile";
	private string m_keyId = "id";
	private string m_keyPlayerDataId = "playerDataId";
	private string m_keySecret = "secret";
	private string m_keyCard = "card";
	private string[] m_keyBook = new string[]{ "book1", "book2", "book3" };
	private string m_keyGiftsItem = "item";
	private string m_keyGiftsCnt = "cnt";
	private string m_keyDesc = "desc";
	private string m_keyMatchRange0 = "mrange0";
	private string m_keyMatchRange1 = "mrange1";
	private string m_keyMatchTime0 = "mtime0";
	private string m_keyMatchTime1 = "mtime1";
	private string m_keyMatchTime2 = "mtime2";
	private string m_keyReplayB = "replayB";
	private string m_keyReplayS = "replayS";
	private string m_keyMatchWeak = "weak";
	private string m_keyMatchTop = "limit";
	/// <summary>
	/// Rebuilt by InitData and updated in place by Set. Iteration follows ascending card id.
	/// </summary>
	private SortedList<int, Card> m_cards = new SortedList<int, Card>();
	private Book[] m_books = new Book[Const.BookMax];
	/// <summary>
	/// Shared buffers reused by every JSON conversion of cards and books.
	/// </summary>
	private SerializableCard m_sCard = new SerializableCard();
	private SerializableBook m_sBook = new SerializableBook();
	/// <summary>
	/// Record-level change flag: Get checks it and Saved clears it. Card and book changes are
	/// tracked by their own flags.
	/// </summary>
	private bool m_dirty = true;
	private string m_displayName;
	private string m_idFile;
	private string m_id;
	private string m_playerDataId;
	private string m_signIn;
	private bool m_first;
	/// <summary>
	/// The date of the last SetLoginTime, stored in masked form.
	/// </summary>
	private int m_year;
	private int m_month;
	private int m_day;
	/// <summary>
	/// Masked flag from SetNormalPower meaning normal power was zero or less.
	/// </summary>
	private bool m_normalPower0;
	private bool m_clearRanking;
	private string m_secret;
	private int m_matchRange0;
	private int m_matchRange1;
	private int m_matchTime0;
	private int m_matchTime1;
	private int m_matchTime2;
	private int m_replayB;
	private int m_replayS;
	private int m_weak;
	private int m_top;
	/// <summary>
	/// Current and last rank in masked form. Both start at -1 from InitData.
	/// </summary>
	private int m_rank;
	private int m_lastRank;
	private bool m_eraseNew = false;
	private int m_rankExp;
	private bool m_init = false;
	/// <summary>
	/// Set by UpdatePower. Once it is true, Update returns early on every frame.
	/// </summary>
	private bool m_cheat = false;
	private int m_saveCnt = 0;
	private string m_nameUserData = "PlayerData";
	private string m_record = "Record";
	private string m_mainte = "Maintenance";
	private Card m_dmyCard;
	/// <summary>
	/// Pending gifts from bonuses, server gifts and ranking rewards, granted and cleared by
	/// UpdateGifts.
	/// </summary>
	private List<GiftData> m_gifts = new List<GiftData>();
	/// <summary>
	/// Before and after stats for the last match, filled by SetGameResult and read through
	/// GetOldNewData.
	/// </summary>
	OldNewData m_oldNewData = new OldNewData();
	private List<Card> m_unlockCards = new List<Card>();
	/// <summary>
	/// The highest announcement ids seen through SetNewAnnounce. -1 means none seen yet.
	/// </summary>
	private int m_announce = -1;
	private int m_nannounce = -1;
	private DuelInfo m_left = new DuelInfo();
	private DuelInfo m_right = new DuelInfo();
	/// <summary>
	/// Whether this client owns the current replay. It decides the result swap in SetMyReplay.
	/// </summary>
	private bool m_owner = true;
	private byte[] m_data;
	#endregion
}
