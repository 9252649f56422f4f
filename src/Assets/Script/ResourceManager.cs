/*
 * Loads the game's data tables from files in the assets folder of the application archive and
 * hands them to the rest of the game through one persistent instance. Start runs LoadData, which
 * waits on twelve reader coroutines in turn. Each reader copies its file into the shared
 * m_mbuffer, passes it to the native MCR2 routine, and then parses the text left in m_mbuffer.m_s
 * as comma-separated rows whose header row fixes the column positions. Readers record failures in
 * m_error, and only a run with no error freezes the DataChecker and sets m_init. Sum folds the
 * reward and constant values into that checker, and several getters report a cheat flag when a
 * stored record fails its own IsValid check.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Implements IValidater, and InitChecker passes this instance to the DataChecker it creates. The
/// reward arrays and constants below are the values that Sum feeds to that checker.
/// </summary>
public class ResourceManager : MonoBehaviour, IValidater
{
	DataChecker m_checker;
	public DataChecker Checker {get{return m_checker;}}
	/// <summary>
	/// Checker stays null until this runs, so IsValid, Freeze and Sum all depend on it. Start calls
	/// it before anything else.
	/// </summary>
	public void InitChecker()
	{
		m_checker = new DataChecker(this, true);
	}
	public bool IsValid()
	{
	    return Checker.IsValid();
	}
	public void Freeze()
	{
		Checker.Freeze();
	}
	/// <summary>
	/// Resets the checker, then feeds it every reward table and four derived constant values, and
	/// returns the checker's total. Any change to these arrays or constants changes the result, so
	/// writes to them are followed by Freeze elsewhere in this class.
	/// </summary>
	public uint Sum()
	{
	    Checker.Reset();
	    for(int i = 0;i < m_playerExpQuest.Length; ++i){
	        Checker.Sum(m_playerExpQuest[i]);
	    }
	    for(int i = 0;i < m_cardExpQuest.Length; ++i){
	        Checker.Sum(m_cardExpQuest[i]);
	    }
	    // Each stage id is multiplied by its reward, so the same reward stored under a different
	    // stage changes the sum. For example, stage 3 with 50 Gp adds 150.
	    foreach(KeyValuePair<int, int> kp in m_gpQuest){
	        Checker.Sum(kp.Key*kp.Value);
	    }
	    foreach(KeyValuePair<int, int> kp in m_expQuest){
	        Checker.Sum(kp.Key*kp.Value);
	    }
	    for(int i = 0;i < m_playerExpNormal.Length; ++i){
	        Checker.Sum(m_playerExpNormal[i]);
	    }
	    for(int i = 0;i < m_playerExpNormalP0.Length; ++i){
	        Checker.Sum(m_playerExpNormalP0[i]);
	    }
	    for(int i = 0;i < m_cardExpNormal.Length; ++i){
	        Checker.Sum(m_cardExpNormal[i]);
	    }
	    for(int i = 0;i < m_cardExpNormalP0.Length; ++i){
	        Checker.Sum(m_cardExpNormalP0[i]);
	    }
	    for(int i = 0;i < m_gpNormal.Length; ++i){
	        Checker.Sum(m_gpNormal[i]);
	    }
	    for(int i = 0;i < m_gpNormalP0.Length; ++i){
	        Checker.Sum(m_gpNormalP0[i]);
	    }
	    for(int i = 0;i < m_playerExpRanking.Length; ++i){
	        Checker.Sum(m_playerExpRanking[i]);
	    }
	    for(int i = 0;i < m_cardExpRanking.Length; ++i){
	        Checker.Sum(m_cardExpRanking[i]);
	    }
	    for(int i = 0;i < m_gpRanking.Length; ++i){
	        Checker.Sum(m_gpRanking[i]);
	    }
	    // Mixes the constants together so that changing any one of them shifts the total. With the
	    // defaults, (10 - 300) * 1.1 adds -319.
	    Checker.Sum((m_cepter_st-m_cepter_mhp)*m_cepter_levelup_status_val1);
	    Checker.Sum((m_cepter_st+m_cepter_levelup_status_val1)*m_cepter_mhp);
	    Checker.Sum((m_cepter_attack_speed-m_game_time)*m_cepter_levelup_status_val1);
	    Checker.Sum((m_cepter_attack_speed+m_cepter_levelup_status_val1)*m_game_time);
	    return Checker.Total();
	}
	/// <summary>
	/// Native routine from the "cd" library. The readers call it with m_mbuffer after filling m_d
	/// and m_c, and then read the text from m_s.
	/// </summary>
	[DllImport("cd", EntryPoint="MCR2")]
	private static extern void MCR2(ref Cryptograph.MByteSet ss);
	
	/// <summary>
	/// Keyed by card id and kept in ascending key order, so the position in Values follows that
	/// order. GetCardSpecIdx and the card loops rely on this.
	/// </summary>
	private SortedList<int, CardSpec> m_cards = new SortedList<int, CardSpec>();
	private SortedList<int, CardLevel> m_cardLvl = new SortedList<int, CardLevel>();
	private Dictionary<string, Ability> m_abilities = new Dictionary<string, Ability>();
	private SortedList<int, CepterData> m_cepter = new SortedList<int, CepterData>();
	private SortedList<int, QuestData> m_quest = new SortedList<int, QuestData>();
	private SortedList<int, RankingBlockData> m_ranking = new SortedList<int, RankingBlockData>();
	private SortedList<int, ShopCycle> m_shopCycle = new SortedList<int, ShopCycle>();
	private Dictionary<string, BookData> m_books = new Dictionary<string, BookData>();
	/// <summary>
	/// Maps a player level to every arena enemy allowed at that level. ReadArena fills it, and an
	/// enemy can appear in several lists.
	/// </summary>
	private Dictionary<int, List<EnemyData>> m_enemy = new Dictionary<int, List<EnemyData>>();
	private int m_ver = 1;
	[SerializeField] private Sprite[] m_itemImageList;
	[SerializeField] private Sprite[] m_cardImageList;
	[SerializeField] private Sprite m_noitemImg;
	[SerializeField] private Sprite m_nocardImg;
	[SerializeField] private Sprite[] m_noImageList;
	[SerializeField] private Sprite[] m_manaImageList;
	[SerializeField] private Sprite m_shopCardImage;
	[SerializeField] private Sprite[] m_shopImageList;
	[SerializeField] private Sprite[] m_shopImageListEn;
	/// <summary>
	/// A single list reused by GetUnlockCards, so each call clears the result that the previous
	/// call returned.
	/// </summary>
	private List<CardSpec> m_unlockCards = new List<CardSpec>();
	/// <summary>
	/// Five buckets indexed by card rarity, which GetCardList refills on every call.
	/// </summary>
	private List<int>[] m_cardList = new List<int>[5];
	/// <summary>
	/// Four buckets indexed by the tips file's rate column. A rate of 4 or more aborts ReadTips.
	/// </summary>
	private List<string>[] m_tips = new List<string>[4];
	/// <summary>
	/// Set only by LoadData, and only when no reader set m_error.
	/// </summary>
	private bool m_init = false;
	/// <summary>
	/// Set by any reader that finds a missing header column or inconsistent data. LoadData still
	/// runs the remaining readers afterwards.
	/// </summary>
	private bool m_error = false;
	/// <summary>
	/// Load progress from 0 to 1, stepped by 1/12 as each reader finishes.
	/// </summary>
	private float m_per = 0.0f;
	/// <summary>
	/// One entry per ranking block, created by ReadRanking. Index 0 is block 1.
	/// </summary>
	private List<RankingDataList> m_rankingList = new List<RankingDataList>();
	private List<RankingDataList> m_lastRankingList = new List<RankingDataList>();
	private List<ReplayDataList> m_replayList = new List<ReplayDataList>();
	private ReplayDataList m_myReplayList = new ReplayDataList();
	private ShopDataList m_shopList = new ShopDataList();
	private int m_daily;
	/// <summary>
	/// Set by the first instance to wake. Any later copy destroys itself in Awake.
	/// </summary>
	private static ResourceManager s_instance;
	public static ResourceManager Instance{get{return s_instance;}}
	
	/// <summary>
	/// One buffer shared by all readers. LoadData waits for each reader to finish before starting
	/// the next, so they never fill it at the same time.
	/// </summary>
	private Cryptograph.MByteSet m_mbuffer = new Cryptograph.MByteSet();
	
	/// <summary>
	/// Reused by ConvertString, which resets its length on every call.
	/// </summary>
	private StringBuilder m_sb = new StringBuilder();
	private SortedList<NewsData, NewsData> m_newsList = new SortedList<NewsData, NewsData>();
	
	private int[] m_playerExpQuest = {5, 1, 2};		// 勝ち引き分け負け
	private int[] m_cardExpQuest = {4, 1, 2};			// 勝ち引き分け負け
	/// <summary>
	/// Keyed by quest stage id and filled by ReadQuest. GetQuestExp returns 0 for a stage it does
	/// not contain.
	/// </summary>
	private Dictionary<int, int> m_gpQuest = new Dictionary<int, int>();		// ステージ別ご褒美Gp
	private Dictionary<int, int> m_expQuest = new Dictionary<int, int>();		// ステージ別ご褒美経験値
	
	
	
	private int[] m_playerExpNormal = {4, 2, 2};		// 勝ち引き分け負け
	private int[] m_playerExpNormalP0 = {3, 1, 1};	// 勝ち引き分け負け
	private int[] m_cardExpNormal = {1, 0, 0};		// 勝ち引き分け負け
	private int[] m_cardExpNormalP0 = {0, 0, 0};		// 勝ち引き分け負け
	private int[] m_gpNormal = {80, 0, 0};				// 勝ち引き分け負け
	private int[] m_gpNormalP0 = {0, 0, 0};			// 勝ち引き分け負け
	
	private int[] m_playerExpRanking = {5, 1, 2};		// 勝ち引き分け負け
	private int[] m_cardExpRanking = {4, 1, 2};			// 勝ち引き分け負け
	private int[] m_gpRanking = {300, 80, 100};			// 勝ち引き分け負け
	
	
	/// <summary>
	/// These defaults apply only when ReadGameConst finds no row for their label. A row with the
	/// label but an unreadable value sets the field to 0.
	/// </summary>
	private int m_game_time = 180;
	private int m_cepter_st = 10;
	private float m_cepter_attack_speed = 1f;
	private int m_cepter_mhp = 300;
	private float m_cepter_levelup_status_val1 = 1.1f;
	private float m_card_levelup_status_val1 = 1.1f;
	private int m_card_get_exp_val1 = 10;
	private int m_lvlup_exp_change = 2;

	/// <summary>
	/// Keeps the first instance alive across scene loads and removes any duplicate that a later
	/// scene brings in.
	/// </summary>
	void Awake()
	{
		if(s_instance == null){
			s_instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else{
			Destroy(gameObject);
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		InitChecker();
		// The buckets must exist before ReadTips adds to m_tips and before GetCardList clears
		// m_cardList.
		for(int i = 0;i < m_cardList.Length; ++i){
			m_cardList[i] = new List<int>();
		}
		for(int i = 0;i < m_tips.Length; ++i){
			m_tips[i] = new List<string>();
		}
		// Prepares the shared buffer before the first reader copies bytes into m_d.
		m_mbuffer.Init();
		StartCoroutine(LoadData());
	}
	/// <summary>
	/// Android and Common return true. iOS and any other value return false.
	/// </summary>
	public static bool IsValidOS(eOS os)
	{
		switch(os){
		case eOS.Android:
			return true;
		case eOS.iOS:
			return false;
		case eOS.Common:
			return true;
		}
		return false;
	}
	/// <summary>
	/// Returns the placeholder for any id outside the list, negative ids included.
	/// </summary>
	public Sprite GetItemImage(int id)
	{
		if(id < 0 || id >= m_itemImageList.Length){
			return m_noitemImg;
		}
		return m_itemImageList[id];
	}
	/// <summary>
	/// A negative id returns the no-card placeholder. An id with no card spec falls back to image
	/// 0.
	/// </summary>
	public Sprite GetCardImage(int id)
	{
		if(id < 0){
			return m_nocardImg;
		}
		CardSpec cs = GetCardSpec(id);
		int no = 0;	// 一番若い数字を出しておく
		if(cs != null){
			no = cs.GetNo();
		}
		return m_cardImageList[no];
	}
	/// <summary>
	/// An out-of-range index also falls back to image 0.
	/// </summary>
	public Sprite GetCardImageIdx(int idx)
	{
		if(idx < 0 || idx >= m_cardImageList.Length){
			idx = 0;	// 一番若い数字を出しておく
		}
		return m_cardImageList[idx];
	}
	/// <summary>
	/// Values past the end are clamped to the last image. For example, with 10 images, 15 returns
	/// image 9.
	/// </summary>
	public Sprite GetManaImage(int no)
	{
		if(no >= m_manaImageList.Length){
			no = m_manaImageList.Length-1;
		}
		return m_manaImageList[no];
	}
	public Sprite GetLevelImage(int no)
	{
		if(no >= m_noImageList.Length){
			no = m_noImageList.Length-1;
		}
		return m_noImageList[no];
	}
	/// <summary>
	/// Ids of 0 or less return the card shop image, and id n returns entry n-1, so id 1 gives index
	/// 0.
	/// </summary>
	public Sprite GetShopImage(int id)
	{
		if(id <= 0){
			return m_shopCardImage;
		}
		return m_shopImageList[id-1];
	}
	/// <summary>
	/// Returns the live table, so changes made by the caller alter this manager's data.
	/// </summary>
	public SortedList<int, CardLevel> GetCardLevel()
	{
	    return m_cardLvl;
	}
	/// <summary>
	/// The SortedList indexer throws for an id that is not present. The catch turns that into a
	/// null result.
	/// </summary>
	public CardSpec GetCardSpec(int id)
	{
		try{
			return m_cards[id];
		}
		catch{
		}
		return null;
	}
	/// <summary>
	/// Indexes by position in ascending id order, not by id. Position 0 is the lowest id.
	/// </summary>
	public CardSpec GetCardSpecIdx(int idx)
	{
		IList<CardSpec> il = m_cards.Values;
		return il[idx];
	}
	public int GetCardCount()
	{
		return m_cards.Count;
	}
	/// <summary>
	/// Collects only the cards whose block equals the given block exactly. It returns null with
	/// cheat set at the first card that fails IsValid, even if the list is already partly filled.
	/// </summary>
	public List<CardSpec> GetUnlockCards(int block, out bool cheat)
	{
		cheat = false;
		m_unlockCards.Clear();
		IList<CardSpec> il = m_cards.Values;
		for(int i = 0;i < il.Count; ++i){
			CardSpec cs = il[i];
			if(!cs.IsValid()){
			    cheat = true;
				return null;
			}
			if(cs.GetBlock() == block){
				m_unlockCards.Add(cs);
			}
		}
		return m_unlockCards;
	}
	/// <summary>
	/// Unlike GetUnlockCards, any block up to and including the given block counts as unlocked. An
	/// unknown id returns false without setting cheat.
	/// </summary>
	public bool IsUnlockedCard(int id, int block, out bool cheat)
	{
		cheat = false;
		CardSpec cs = GetCardSpec(id);
		if(cs == null){
			return false;
		}
		if(!cs.IsValid()){
		    cheat = true;
			return false;
		}
		return cs.GetBlock() <= block;
	}
	private void ClearCardList()
	{
		for(int i = 0; i < m_cardList.Length; ++i){
			m_cardList[i].Clear();
		}
	}
	/// <summary>
	/// Looks up the card block for the given cepter level, then sorts every card in that block or
	/// an earlier one into rarity buckets. Each bucket holds the id after DataProtector.Mask, not
	/// the raw id. The returned array is shared and is refilled on the next call.
	/// </summary>
	public List<int>[] GetCardList(int lvl, out bool cheat)
	{
	    CepterData cd = Instance.GetCepterData(lvl, out cheat);
	    if(cheat){
	        return null;
	    }
		int block = cd.GetCardBlock();
		DataProtector pro = DataProtector.Instance;
		ClearCardList();
		cheat = false;
		IList<CardSpec> il = m_cards.Values;
		for(int i = 0;i < il.Count; ++i){
			CardSpec cs = il[i];
			if(!cs.IsValid()){
			    cheat = true;
				return null;
			}
			if(cs.GetBlock() <= block){
				// The rarity's integer value picks the bucket. There are five buckets, so values
				// must fall between 0 and 4.
				m_cardList[(int)cs.GetRarity()].Add(pro.Mask(cs.GetId()));
			}
		}
		return m_cardList;
	}
	public Ability GetAbility(string ability)
	{
		Ability ab;
		if(m_abilities.TryGetValue(ability, out ab)){
			return ab;
		}
		return null;
	}
	public int GetStageCount()
	{
		return m_quest.Count;
	}
	public bool IsInitialized()
	{
		return m_init;
	}
	public int GetDataVersion()
	{
		return m_ver;
	}
	/// <summary>
	/// Returns false and nulls the outputs when the checker reports invalid data. Otherwise pexpT
	/// carries the stage's exp reward in slot 0, and n ends as the stage's Gp reward. A stage that
	/// is missing from either table gives 0.
	/// </summary>
	public bool GetQuestExp(
		int stage,
		out int[] pexpT, out int[] cexpT,
		out int n
	)
	{
		pexpT = null;
		cexpT = null;
		n = 0;
		if(!IsValid()){
			return false;
		}
		try{
			n = m_expQuest[stage];
		}
		catch{
			n = 0;
		}
		// This writes into the shared quest array that Sum reads, and the Freeze call further down
		// follows this change.
		m_playerExpQuest[0] = n;
		pexpT = m_playerExpQuest;
		cexpT = m_cardExpQuest;
		try{
			n = m_gpQuest[stage];
		}
		catch{
			n = 0;
		}
		Freeze();
		return true;
	}
	/// <summary>
	/// Returns the live arrays rather than copies, so any write by the caller changes what Sum
	/// reports.
	/// </summary>
	public void GetNormalExp(out int[] pexpT, out int[] cexpT, out int[] gpT)
	{
		pexpT = m_playerExpNormal;
		cexpT = m_cardExpNormal;
		gpT = m_gpNormal;
	}
	public void GetNormal0Exp(out int[] pexpT, out int[] cexpT, out int[] gpT)
	{
		pexpT = m_playerExpNormalP0;
		cexpT = m_cardExpNormalP0;
		gpT = m_gpNormalP0;
	}
	public void GetRankingExp(out int[] pexpT, out int[] cexpT, out int[] gpT)
	{
		pexpT = m_playerExpRanking;
		cexpT = m_cardExpRanking;
		
		// ランキング戦に勝つとGpを獲得
		gpT = m_gpRanking;
	}
	public int GetDailyQuest()
	{
		return m_daily;
	}
	public int GetGameTime()
	{
		return m_game_time;
	}
	/// <summary>
	/// Multiplies the base strength by the level-up factor once per level above 1. With the
	/// defaults, level 3 gives 10 * 1.1 * 1.1 = 12.1. Levels of 1 or less return the base value.
	/// </summary>
	public float GetCepterSt(int lvl)
	{
		float st = m_cepter_st;
		for(;lvl > 1; --lvl){
			st *= m_cepter_levelup_status_val1;
		}
		return st;
	}
	public float GetCepterAttackSpeed()
	{
		return m_cepter_attack_speed;
	}
	/// <summary>
	/// Grows in the same way as GetCepterSt. With the defaults, level 2 gives 300 * 1.1 = 330.
	/// </summary>
	public float GetCepterHp(int lvl)
	{
		float mhp = m_cepter_mhp;
		for(;lvl > 1; --lvl){
			mhp *= m_cepter_levelup_status_val1;
		}
		return mhp;
	}
	/// <summary>
	/// A missing level returns null with cheat false. A record that fails IsValid is still
	/// returned, but with cheat set.
	/// </summary>
	public CepterData GetCepterData(int lvl, out bool cheat)
	{
		cheat = false;
		try{
			CepterData cd = m_cepter[lvl];
			if(!cd.IsValid()){
				cheat = true;
			}
			return cd;
		}
		catch{
		}
		return null;
	}
	public QuestData GetQuestData(int id, out bool cheat)
	{
		cheat = false;
		try{
			QuestData qd = m_quest[id];
			if(!qd.IsValid()){
				cheat = true;
			}
			return qd;
		}
		catch{
		}
		return null;
	}
	public BookData GetBookData(string name, out bool cheat)
	{
		cheat = false;
		BookData bd;
		if(m_books.TryGetValue(name, out bd)){
			if(!bd.IsValid()){
				cheat = true;
			}
			return bd;
		}
		return null;
	}
	/// <summary>
	/// Random.Range with int bounds excludes the upper bound, so any enemy registered for the level
	/// can be picked. A list in m_enemy is created only when an enemy is added to it, so it is not
	/// empty.
	/// </summary>
	public EnemyData GetArenaAi(int lvl)
	{
		List<EnemyData> elist = null;
		if(!m_enemy.TryGetValue(lvl, out elist)){
			return null;
		}
		int i = UnityEngine.Random.Range(0, elist.Count);
		return elist[i];
	}
	/// <summary>
	/// Returns true when some quest unlocks at exactly this level. It stops with cheat set at the
	/// first invalid quest.
	/// </summary>
	public bool CheckNewQuest(int lvl, out bool cheat)
	{
		cheat = false;
		IList<QuestData> il = m_quest.Values;
		for(int i = 0;i < il.Count; ++i){
			QuestData qd = il[i];
			if(!qd.IsValid()){
				cheat = true;
				return false;
			}
			if(qd.GetUnlock() == lvl){
				return true;
			}
		}
		return false;
	}
	public RankingBlockData GetRankingData(int id, out bool cheat)
	{
		cheat = false;
		try{
			RankingBlockData rd = m_ranking[id];
			if(!rd.IsValid()){
				cheat = true;
			}
			return rd;
		}
		catch{
		}
		return null;
	}
	/// <summary>
	/// Scans the blocks in ascending number order and returns the first whose range contains the
	/// rate. It falls back to block 1 when no block matches or when a block is invalid.
	/// </summary>
	public int GetRankBlock(int rate, out bool cheat)
	{
		cheat = false;
		IList<RankingBlockData> il = m_ranking.Values;
		for(int i = 0;i < il.Count; ++i){
			RankingBlockData rd = il[i];
			if(!rd.IsValid()){
				cheat = true;
				return 1;
			}
			if(rd.IsInRange(rate)){
				return rd.GetNo();
			}
		}
		return 1;
	}
	public int GetRankBlockCount()
	{
		return m_ranking.Count;
	}
	/// <summary>
	/// Block numbers start at 1, which is why one is subtracted before indexing. For example, block
	/// 2 reads index 1.
	/// </summary>
	public RankingDataList GetRankingList(int block, bool last)
	{
		block--;
		if(last){
			return m_lastRankingList[block];
		}
		return m_rankingList[block];
	}
	public void ClearRank()
	{
		for(int i = 0;i < m_rankingList.Count; ++i){
			m_rankingList[i].Clear();
		}
		for(int i = 0;i < m_lastRankingList.Count; ++i){
			m_lastRankingList[i].Clear();
		}
	}
	public ReplayDataList GetMyReplayList()
	{
		return m_myReplayList;
	}
	public void AddMyReplay(ReplayData rd)
	{
		m_myReplayList.Add(rd);
	}
	/// <summary>
	/// Uses the same 1-based block numbering as GetRankingList.
	/// </summary>
	public ReplayDataList GetReplayList(int block)
	{
		block--;
		return m_replayList[block];
	}
	public void ClearReplay()
	{
		for(int i = 0;i < m_replayList.Count; ++i){
			m_replayList[i].Clear();
		}
	}
	public ShopDataList GetShopList()
	{
		return m_shopList;
	}
	public SortedList<NewsData, NewsData> GetNewsList()
	{
		return m_newsList;
	}
	/// <summary>
	/// Marks each item read and adds it to a fresh sorted list, so the items are ordered again by
	/// their comparison after the change. SortedList.Add throws if two items compare as equal.
	/// </summary>
	public void UpdateNews()
	{
		SortedList<NewsData, NewsData> old = new SortedList<NewsData, NewsData>();
		IList<NewsData> il = m_newsList.Values;
		for(int i = 0; i < il.Count; ++i){
			NewsData nd = il[i];
			nd.AlreadyRead();
			old.Add(nd, nd);
		}
		m_newsList = old;
	}
	/// <summary>
	/// Clears the day's shop list and the per-block replays. Ranking lists are left untouched.
	/// </summary>
	public void ReinitByDay()
	{
		m_shopList.Clear();
		ClearReplay();
	}
	public float GetLoadProgress()
	{
		return m_per;
	}
	public List<string>[] GetTips()
	{
		return m_tips;
	}
	public ShopCycle GetShopCycle(int id)
	{
		try{
			return m_shopCycle[id];
		}
		catch{
		}
		return null;
	}
	/// <summary>
	/// The readers run strictly one after another. They share m_mbuffer, and ReadGameConst passes
	/// card constants to CardSpecParam before the card data is read. Each finished reader advances
	/// m_per by one twelfth.
	/// </summary>
	private IEnumerator LoadData()
	{
		m_error = false;
		m_per = 0.0f;
		yield return StartCoroutine(ReadGameConst());
		m_per = 1.0f / 12.0f;
		yield return StartCoroutine(ReadAbility());
		m_per = 2.0f / 12.0f;
		yield return StartCoroutine(ReadCardData());
		m_per = 3.0f / 12.0f;
		yield return StartCoroutine(ReadBattlePrize());
		m_per = 4.0f / 12.0f;
		yield return StartCoroutine(ReadCepterGrade());
		m_per = 5.0f / 12.0f;
		yield return StartCoroutine(ReadQuest());
		m_per = 6.0f / 12.0f;
		yield return StartCoroutine(ReadBook());
		m_per = 7.0f / 12.0f;
		yield return StartCoroutine(ReadTips());
		m_per = 8.0f / 12.0f;
		yield return StartCoroutine(ReadRanking());
		m_per = 9.0f / 12.0f;
		yield return StartCoroutine(ReadShopCycle());
		m_per = 10.0f / 12.0f;
		yield return StartCoroutine(ReadCardLevel());
		m_per = 11.0f / 12.0f;
		yield return StartCoroutine(ReadArena());
		m_per = 12.0f / 12.0f;
		
		// If any reader set m_error, the data stays unfrozen and IsInitialized keeps returning
		// false.
		if(!m_error){
			Freeze();
			m_init = true;
		}
		// The version is reset and sent to PhotonManager whether or not loading succeeded.
		m_ver = 1;
		PhotonManager.Instance.SetVersion(m_ver);
	}
	private string ConvertBytes(byte[] bytes)
	{
		byte[] buffer;
		if(bytes.Length >= 3){
			if(bytes[0] == 0xef && bytes[1] == 0xbb && bytes[2] == 0xbf){
				buffer = new byte[bytes.Length-3];
				Array.Copy(bytes, 3, buffer, 0, bytes.Length-3);
			}
			else{
				buffer = bytes;
			}
		}
		else{
			buffer = bytes;
		}
		  return System.Text.Encoding.GetEncoding("utf-8").GetString(buffer);
	}
	private void EraseSpace(string[] sv)
	{
		for(int i = 0;i < sv.Length; ++i){
			sv[i] = sv[i].Replace(" ", string.Empty);
		}
	}
	/// <summary>
	/// Fetches the field through StringConverter, then expands date tags and "\n" escapes in it.
	/// </summary>
	private string GetString(string[] sv, int idx)
	{
		return ConvertString(StringConverter.GetString(sv, idx));
	}
	/// <summary>
	/// Copies text into m_sb piece by piece. Each "&lt;date .../&gt;" tag becomes a formatted local
	/// date, and every other piece has literal "\n" turned into a newline. For example, "Ends
	/// &lt;date 4/1.12:00/&gt;" becomes "Ends " followed by GetDateString("4/1.12:00"). Null or
	/// empty input returns an empty string.
	/// </summary>
	public string ConvertString(string s)
	{
		if(s == null || s.Length <= 0){
			return string.Empty;
		}
		m_sb.Length = 0;
		for(;;){
			int ia = s.IndexOf("<date ");
			int ib = s.IndexOf("/>");
			// The loop stops when no complete tag remains. It also stops when the first "/>" comes
			// before the first "<date ", and then the rest of the text is kept as it is.
			if(ia < 0 || ib < 0 || ib < ia){
				m_sb.Append(_ConvertString(s));
				break;
			}
			if(ia > 0){
				m_sb.Append(_ConvertString(s.Substring(0, ia)));
			}
			// Skips the six characters of "<date " so that only the date text up to "/>" is taken.
			int i = ia + 6;
			int l = ib - i;
			string dates = s.Substring(i, l);
			// Continues with the text after the tag's closing "/>" so that the next tag can be
			// found.
			s = s.Substring(ib+2);
			m_sb.Append(GetDateString(dates));
		}
		return m_sb.ToString();
	}
	private string _ConvertString(string s)
	{
		return s.Replace("\\n", "\n");
	}
	/// <summary>
	/// Reads "month/day" or "year/month/day", optionally followed by "." and "hour:minute", as a
	/// UTC time. It converts that time to local time through SystemTimer and formats it in one of
	/// four styles. A date with a single field, or a time without exactly two fields, returns the
	/// input unchanged.
	/// </summary>
	private string GetDateString(string s)
	{
		char[] delimiters = new char[1]{'.'};
		string[] dates = s.Split(delimiters);
		if(dates.Length < 1){
			return string.Empty;
		}
		int y = 2000;
		int m = 1;
		int d = 1;
		int h = 0;
		int min = 0;
		bool isShort = false;
		// With no "." there is no time part, and the hour and minute stay at 0.
		bool noTime = dates.Length <= 1;
		delimiters = new char[1]{'/'};
		string[] ymds = dates[0].Split(delimiters);
		if(ymds.Length <= 1){
			return s;
		}
		// Two date fields mean month/day with the year left at 2000. For example, "4/1" is read as
		// 1 April 2000.
		isShort = ymds.Length < 3;
		if(isShort){
			m = StringConverter.GetInt(ymds, 0, 1);
			d = StringConverter.GetInt(ymds, 1, 1);
		}
		else{
			y = StringConverter.GetInt(ymds, 0, 2000);
			m = StringConverter.GetInt(ymds, 1, 1);
			d = StringConverter.GetInt(ymds, 2, 1);
		}
		if(!noTime){
			delimiters = new char[1]{':'};
			string[] hms = dates[1].Split(delimiters);
			if(hms.Length != 2){
				return s;
			}
			h = StringConverter.GetInt(hms, 0, 0);
			min = StringConverter.GetInt(hms, 1, 0);
		}
		// The DateTime constructor throws for out-of-range values such as month 13.
		DateTime dt = new DateTime(y, m, d, h, min, 0, DateTimeKind.Utc);
		DateTime lt = SystemTimer.Instance.GetLocalTime(dt);
		if(isShort){
			if(noTime){
				return SystemTimer.GetDateShortString(lt);
			}
			return SystemTimer.GetDateLongShortString(lt);
		}
		if(noTime){
			return SystemTimer.GetDateString(lt);
		}
		return SystemTimer.GetDateLongString(lt);
	}
	/// <summary>
	/// Builds the ability table keyed by name from the columns cmd, name_jp, timing and target.
	/// Rows whose cmd is ";" or whose name is empty are skipped.
	/// </summary>
	private IEnumerator ReadAbility()
	{
		string URL = "jar:file://" + Application.dataPath + "!/assets/abilityNew.bytes";
		WWW www = new WWW(URL);
		yield return www;
		// Records the file's byte count and copies the bytes into the shared buffer before the
		// native call.
		this.m_mbuffer.m_c = www.bytes.Length;
		System.Buffer.BlockCopy(www.bytes, 0, this.m_mbuffer.m_d, 0, this.m_mbuffer.m_c);
		MCR2(ref this.m_mbuffer);
		yield return null;
		using (StringReader sr = new StringReader(m_mbuffer.m_s))
		{
			string line = string.Empty;
			char[] delimiters = new char[] {','};
			int cmdIdx = -1;
			int nameIdx = -1;
			int timingIdx = -1;
			int targetIdx = -1;
			bool first = true;
			int lineCnt = 0;
			while((line = sr.ReadLine()) != null){
				// Yields once every 20 lines so that parsing is spread over frames.
				if(++lineCnt >= 20){
					lineCnt = 0;
					yield return null;
				}
				string[] sv = line.Split(delimiters);
				if(first){
					first = false;
					for(int i = 0; i < sv.Length; ++i){
						if(sv[i] == "cmd"){
							cmdIdx = i;
						}
						else if(sv[i] == "name_jp"){
							nameIdx = i;
						}
						else if(sv[i] == "timing"){
							timingIdx = i;
						}
						else if(sv[i] == "target"){
							targetIdx = i;
						}
					}
					// Any required header column that is missing flags an error and stops this
					// reader.
					if(cmdIdx < 0 || nameIdx < 0 || timingIdx < 0 || targetIdx < 0){
						m_error = true;
						yield break;
					}
				}
				else{
					if(sv.Length <= cmdIdx){
						continue;
					}
					if(sv[cmdIdx] == ";"){
						continue;
					}
					string name = GetString(sv, nameIdx);
					if(string.IsNullOrEmpty(name)){
						continue;
					}
					// Dictionary.Add throws on a repeated ability name.
					m_abilities.Add(name, new Ability(name, GetString(sv, timingIdx), GetString(sv, targetIdx)));
				}
			}
		}
	}
	/// <summary>
	/// Builds the card table. Card ids must run 1, 2, 3 and so on, because a row is skipped unless
	/// its id equals the next expected id. At the end the card count must equal
	/// EvviTor.Base.CardMax, otherwise the table is emptied and an error is flagged.
	/// </summary>
	private IEnumerator ReadCardData()
	{
		string URL = "jar:file://" + Application.dataPath + "!/assets/cardNew.bytes";
		WWW www = new WWW(URL);
		yield return www;
		this.m_mbuffer.m_c = www.bytes.Length;
		System.Buffer.BlockCopy(www.bytes, 0, this.m_mbuffer.m_d, 0, this.m_mbuffer.m_c);
		MCR2(ref this.m_mbuffer);
		yield return null;
		using (StringReader sr = new StringReader(m_mbuffer.m_s))
		{
			string line = string.Empty;
			char[] delimiters = new char[] {','};
			int cmdIdx = -1;
			int idIdx = -1;
			int blockIdx = -1;
			int nameIdx = -1;
			int rarityIdx = -1;
			int maxLvlIdx = -1;
			int costIdx = -1;
			int typeIdx = -1;
			int unitStIdx = -1;
			int unitMhpIdx = -1;
			int unitTypeIdx = -1;
			int unitSpeedIdx = -1;
			int unitSearchRadiusIdx = -1;
			int unitSearchTargetIdx = -1;
			int unitAttackSpeedIdx = -1;
			int abilityIdx = -1;
			int p0meaningIdx = -1;
			int p0Idx = -1;
			int p0RoundIdx = -1;
			int p1meaningIdx = -1;
			int p1Idx = -1;
			int p1RoundIdx = -1;
			int p2meaningIdx = -1;
			int p2Idx = -1;
			int p2RoundIdx = -1;
			
			int p3meaningIdx = -1;
			int p3Idx = -1;
			int p3RoundIdx = -1;

			int cardTxtIdx = -1;
			int lupSpecIdx = -1;
			int lupCalcIdx = -1;
			
			bool first = true;
			int lineCnt = 0;
			int id = 0;
            int rid = 1;
			while((line = sr.ReadLine()) != null){
				if(++lineCnt >= 20){
					lineCnt = 0;
					yield return null;
				}
				string[] sv = line.Split(delimiters);
				if(first){
					first = false;
					for(int i = 0; i < sv.Length; ++i){
						if(sv[i] == "cmd"){
							cmdIdx = i;
						}
						else if(sv[i] == "id"){
							idIdx = i;
						}
						else if(sv[i] == "cardblock"){
							blockIdx = i;
						}
						else if(sv[i] == "name_jp"){
							nameIdx = i;
						}
						else if(sv[i] == "rarity"){
							rarityIdx = i;
						}
						else if(sv[i] == "maxlevel"){
							maxLvlIdx = i;
						}
						else if(sv[i] == "cost"){
							costIdx = i;
						}
						else if(sv[i] == "type"){
							typeIdx = i;
						}
						else if(sv[i] == "unit_st"){
							unitStIdx = i;
						}
						else if(sv[i] == "unit_mhp"){
							unitMhpIdx = i;
						}
						else if(sv[i] == "unit_type"){
							unitTypeIdx = i;
						}
						else if(sv[i] == "unit_speed_caption"){
							unitSpeedIdx = i;
						}
						else if(sv[i] == "unit_range_caption"){
							unitSearchRadiusIdx = i;
						}
						else if(sv[i] == "unit_search_target"){
							unitSearchTargetIdx = i;
						}
						else if(sv[i] == "unit_attack_speed"){
							unitAttackSpeedIdx = i;
						}
						else if(sv[i] == "ability1"){
							abilityIdx = i;
						}
						else if(sv[i] == "ability1_param0_meaning"){
							p0meaningIdx = i;
						}
						else if(sv[i] == "ability1_param0"){
							p0Idx = i;
						}
						else if(sv[i] == "ability1_param0_round"){
							p0RoundIdx = i;
						}
						else if(sv[i] == "ability1_param1_meaning"){
							p1meaningIdx = i;
						}
						else if(sv[i] == "ability1_param1"){
							p1Idx = i;
						}
						else if(sv[i] == "ability1_param1_round"){
							p1RoundIdx = i;
						}
						else if(sv[i] == "ability1_param2_meaning"){
							p2meaningIdx = i;
						}
						else if(sv[i] == "ability1_param2"){
							p2Idx = i;
						}
						else if(sv[i] == "ability1_param2_round"){
							p2RoundIdx = i;
						}
						else if(sv[i] == "ability2_param2_meaning"){
							p3meaningIdx = i;
						}
						else if(sv[i] == "ability2_param2"){
							p3Idx = i;
						}
						else if(sv[i] == "ability2_param2_round"){
							p3RoundIdx = i;
						}
						else if(sv[i] == "card_txt"){
							cardTxtIdx = i;
						}
						else if(sv[i] == "spell_levelup_spec"){
							lupSpecIdx = i;
						}
						else if(sv[i] == "spell_levelup_calc"){
							lupCalcIdx = i;
						}
					}
					if(cmdIdx < 0 || idIdx < 0 || blockIdx < 0 || nameIdx < 0 || rarityIdx < 0 || maxLvlIdx < 0 || costIdx < 0 || typeIdx < 0 || unitStIdx < 0 || unitMhpIdx < 0 || unitTypeIdx < 0 || unitSpeedIdx < 0 || unitSearchRadiusIdx < 0 || unitSearchTargetIdx < 0 || unitAttackSpeedIdx < 0 || abilityIdx < 0 || p0meaningIdx < 0 || p0Idx < 0 || p1meaningIdx < 0 || p1Idx < 0 || p2meaningIdx < 0 || p2Idx < 0 || p3meaningIdx < 0 || p3Idx < 0 || lupSpecIdx < 0 || lupCalcIdx < 0
					  || cardTxtIdx < 0 || p0RoundIdx < 0 || p1RoundIdx < 0 || p2RoundIdx < 0 || p3RoundIdx < 0){
						m_error = true;
						yield break;
					}
				}
				else{
					if(sv.Length <= cmdIdx){
						continue;
					}
					if(sv[cmdIdx] == ";"){
						continue;
					}
					// rid is the next id accepted. With ids 1, 2, 4, 5 only 1 and 2 are stored,
					// because rid stays at 3 and every later row is skipped. The strict order also
					// means m_cards.Add never sees a repeated key.
					int cid = StringConverter.GetInt(sv, idIdx, -1);
                    if (cid != rid)
                    {
                        continue;
                    }
                    // rid advances before the name check, so a row with the right id but an empty
                    // name still uses up that id.
                    rid++;
					string name = GetString(sv, nameIdx);
					if(string.IsNullOrEmpty(name)){
						continue;
					}
					// Removes spaces from every field after the name has been read, so the name
					// keeps its spaces and later fields lose theirs.
					EraseSpace(sv);
					int block = StringConverter.GetInt(sv, blockIdx, -1);
					string rarity = GetString(sv, rarityIdx);
					int max = StringConverter.GetInt(sv, maxLvlIdx, -1);
					int cost = StringConverter.GetInt(sv, costIdx, -1);
					string type = GetString(sv, typeIdx);
					int us = StringConverter.GetInt(sv, unitStIdx, 0);
					int um = StringConverter.GetInt(sv, unitMhpIdx, 0);
					string ut = GetString(sv, unitTypeIdx);
					string us2 = GetString(sv, unitSpeedIdx);
					string usr = GetString(sv, unitSearchRadiusIdx);
					string ust = GetString(sv, unitSearchTargetIdx);
					float uas = StringConverter.GetSingle(sv, unitAttackSpeedIdx, 0f);
					string cardTxt = GetString(sv, cardTxtIdx);
					string ab = GetString(sv, abilityIdx);
					string mn0 = GetString(sv, p0meaningIdx);
					string p0 = GetString(sv, p0Idx);
					int p0r = StringConverter.GetInt(sv, p0RoundIdx, 0);
					string mn1 = GetString(sv, p1meaningIdx);
					string p1 = GetString(sv, p1Idx);
					int p1r = StringConverter.GetInt(sv, p1RoundIdx, 0);
					string mn2 = GetString(sv, p2meaningIdx);
					string p2 = GetString(sv, p2Idx);
					int p2r = StringConverter.GetInt(sv, p2RoundIdx, 0);
					string mn3 = GetString(sv, p3meaningIdx);
					string p3 = GetString(sv, p3Idx);
					int p3r = StringConverter.GetInt(sv, p3RoundIdx, 0);
					
					string lo = GetString(sv, lupSpecIdx);
					string lc = GetString(sv, lupCalcIdx);
					
					m_cards.Add(cid, new CardSpec(
						name, id, cid, block, rarity,
						max, cost, type,
						us, um, ut, us2, usr, ust, uas,
						cardTxt,
						ab,
						new CardSpec.Param(mn0, p0, p0r),
						new CardSpec.Param(mn1, p1, p1r),
						new CardSpec.Param(mn2, p2, p2r),
						new CardSpec.Param(mn3, p3, p3r),
						lo, lc
					));
					// id counts stored cards from 0 and is passed to CardSpec next to the file id
					// cid.
					++id;
				}
			}
		}
		// A partly read table is discarded here as well, because m_cards is cleared whenever the
		// count differs.
		if(this.m_cards.Count != EvviTor.Base.CardMax)
		{
			this.m_cards.Clear();
			this.m_error = true;
		}
	}
	//Lvと必要経験値量と獲得するGPの表
	private IEnumerator ReadCardLevel()
	{
		string URL = "jar:file://" + Application.dataPath + "!/assets/card_levelNew.bytes";
		WWW www = new WWW(URL);
		yield return www;
		this.m_mbuffer.m_c = www.bytes.Length;
		System.Buffer.BlockCopy(www.bytes, 0, this.m_mbuffer.m_d, 0, this.m_mbuffer.m_c);
		MCR2(ref this.m_mbuffer);
		yield return null;
		using (StringReader sr = new StringReader(m_mbuffer.m_s))
		{
			string line = string.Empty;
			char[] delimiters = new char[] {','};
			int cmdIdx = -1;
			
			int lvlIdx = -1;
			int expIdx = -1;
			int gpIdx = -1;
			
			bool first = true;
			int lineCnt = 0;
			while((line = sr.ReadLine()) != null){
				if(++lineCnt >= 20){
					lineCnt = 0;
					yield return null;
				}
				string[] sv = line.Split(delimiters);
				if(first){
					first = false;
					for(int i = 0; i < sv.Length; ++i){
						if(sv[i] == "cmd"){
							cmdIdx = i;
						}
						else if(sv[i] == "card_level"){
							lvlIdx = i;
						}
						else if(sv[i] == "card_exp_next"){
							expIdx = i;
						}
						else if(sv[i] == "card_levelup_Gp"){
							gpIdx = i;
						}
					}
					if(cmdIdx < 0 || lvlIdx < 0 || expIdx < 0 || gpIdx < 0){
						m_error = true;
						yield break;
					}
				}
				else{
					if(sv.Length <= cmdIdx){
						continue;
					}
					if(sv[cmdIdx] == ";"){
						continue;
					}
					
					int lvl = StringConverter.GetInt(sv, lvlIdx, -1);
					int cexp = StringConverter.GetInt(sv, expIdx, -1);
					int cgp = StringConverter.GetInt(sv, gpIdx, -1);
					if(lvl < 0 || cexp < 0 || cgp < 0){
						continue;
					}
					
					// SortedList.Add throws if a level appears twice.
					m_cardLvl.Add(lvl, new CardLevel(lvl, cexp, cgp));
				}
			}
		}
		
	}
	//アリーナでの対戦相手
	private IEnumerator ReadArena()
	{
		string URL = "jar:file://" + Application.dataPath + "!/assets/arenaNew.bytes";
		WWW www = new WWW(URL);
		yield return www;
		this.m_mbuffer.m_c = www.bytes.Length;
		System.Buffer.BlockCopy(www.bytes, 0, this.m_mbuffer.m_d, 0, this.m_mbuffer.m_c);
		MCR2(ref this.m_mbuffer);
		yield return null;
		{
			List<EnemyData> edlist = new List<EnemyData>();
			using (StringReader sr = new StringReader(m_mbuffer.m_s))
			{
				string line = string.Empty;
				char[] delimiters = new char[] {','};
				int cmdIdx = -1;
				int plvlIdx = -1;
				int nameIdx = -1;
				int aiIdx = -1;
				int bookIdx = -1;
				bool first = true;
				int lineCnt = 0;
				while((line = sr.ReadLine()) != null){
					if(++lineCnt >= 20){
						lineCnt = 0;
						yield return null;
					}
					string[] sv = line.Split(delimiters);
					if(first){
						first = false;
						for(int i = 0; i < sv.Length; ++i){
							if(sv[i] == "cmd"){
								cmdIdx = i;
							}
							else if(sv[i] == "player_level"){
								plvlIdx = i;
							}
							else if(sv[i] == "enemy_name"){
								nameIdx = i;
							}
							else if(sv[i] == "enemy_ai"){
								aiIdx = i;
							}
							else if(sv[i] == "enemy_book"){
								bookIdx = i;
							}
						}
						if(cmdIdx < 0 || plvlIdx < 0 || nameIdx < 0 || aiIdx < 0 || bookIdx < 0){
							m_error = true;
							yield break;
						}
					}
					else{
						if(sv.Length <= cmdIdx){
							continue;
						}
						if(sv[cmdIdx] == ";"){
							continue;
						}
						// Rows with a player level below 1, or with no readable level, are
						// skipped.
						int plvl = StringConverter.GetInt(sv, plvlIdx, 0);
						if(plvl < 1){
							continue;
						}
						string ename = GetString(sv, nameIdx);
						if(string.IsNullOrEmpty(ename)){
							continue;
						}
						int eai = StringConverter.GetInt(sv, aiIdx, 0);
						string book = GetString(sv, bookIdx);
						edlist.Add(new EnemyData(plvl, ename, eai, book));
					}
				}
			}
			for(int i = 0;i < edlist.Count; ++i){
				EnemyData ed = edlist[i];
				int min = ed.GetLevel();
				// An enemy with level 3 and a maximum of 5 is added to the lists for levels 3, 4
				// and 5. A level above the maximum registers nowhere.
				for(int j = min;j <= Const.CepterMaxLevel; ++j){
					List<EnemyData> elist = null;
					if(!m_enemy.TryGetValue(j, out elist)){
						elist = new List<EnemyData>();
						m_enemy.Add(j, elist);
					}
					elist.Add(ed);
				}
			}
		}
	}
	/// <summary>
	/// Fills the win, draw and lose rewards for each battle type named in battle_type. Types other
	/// than quest, normal, normal_power0 and ranking are ignored.
	/// </summary>
	private IEnumerator ReadBattlePrize()
	{
		string URL = "jar:file://" + Application.dataPath + "!/assets/battle_prizeNew.bytes";
		WWW www = new WWW(URL);
		yield return www;
		this.m_mbuffer.m_c = www.bytes.Length;
		System.Buffer.BlockCopy(www.bytes, 0, this.m_mbuffer.m_d, 0, this.m_mbuffer.m_c);
		MCR2(ref this.m_mbuffer);
		yield return null;
		using (StringReader sr = new StringReader(m_mbuffer.m_s))
		{
			string line = string.Empty;
			char[] delimiters = new char[] {','};
			int cmdIdx = -1;
			int battleTypeIdx = -1;
			int playerExpWinIdx = -1;
			int playerExpLoseIdx = -1;
			int playerExpDrawIdx = -1;
			int cardExpWinIdx = -1;
			int cardExpLoseIdx = -1;
			int cardExpDrawIdx = -1;
			int gpLoseIdx = -1;
			int gpDrawIdx = -1;
			bool first = true;
			int lineCnt = 0;
			while((line = sr.ReadLine()) != null){
				if(++lineCnt >= 20){
					lineCnt = 0;
					yield return null;
				}
				string[] sv = line.Split(delimiters);
				if(first){
					first = false;
					for(int i = 0; i < sv.Length; ++i){
						if(sv[i] == "cmd"){
							cmdIdx = i;
						}
						else if(sv[i] == "battle_type"){
							battleTypeIdx = i;
						}
						else if(sv[i] == "player_exp_win"){
							playerExpWinIdx = i;
						}
						else if(sv[i] == "player_exp_lose"){
							playerExpLoseIdx = i;
						}
						else if(sv[i] == "player_exp_draw"){
							playerExpDrawIdx = i;
						}
						else if(sv[i] == "card_exp_win"){
							cardExpWinIdx = i;
						}
						else if(sv[i] == "card_exp_lose"){
							cardExpLoseIdx = i;
						}
						else if(sv[i] == "card_exp_draw"){
							cardExpDrawIdx = i;
						}
						else if(sv[i] == "Gp_lose"){
							gpLoseIdx = i;
						}
						else if(sv[i] == "Gp_draw"){
							gpDrawIdx = i;
						}
					}
					if(cmdIdx < 0 || battleTypeIdx < 0 || playerExpWinIdx < 0 || playerExpLoseIdx < 0 || playerExpDrawIdx < 0 || cardExpWinIdx < 0 || cardExpLoseIdx < 0 || cardExpDrawIdx < 0 || gpLoseIdx < 0 || gpDrawIdx < 0){
						m_error = true;
						yield break;
					}
				}
				else{
					if(sv.Length <= cmdIdx){
						continue;
					}
					// In this file only rows with an empty cmd field are data rows.
					if(!string.IsNullOrEmpty(sv[cmdIdx])){
						continue;
					}
					string batype = GetString(sv, battleTypeIdx);
					if(string.IsNullOrEmpty(batype)){
						continue;
					}
					
					// player exp
					int pexpW = StringConverter.GetInt(sv, playerExpWinIdx, 0);
					int pexpL = StringConverter.GetInt(sv, playerExpLoseIdx, 0);
					int pexpD = StringConverter.GetInt(sv, playerExpDrawIdx, 0);
					// card exp
					int cexpW = StringConverter.GetInt(sv, cardExpWinIdx, 0);
					int cexpL = StringConverter.GetInt(sv, cardExpLoseIdx, 0);
					int cexpD = StringConverter.GetInt(sv, cardExpDrawIdx, 0);
					
					int gpL = StringConverter.GetInt(sv, gpLoseIdx, 0);
					int gpD = StringConverter.GetInt(sv, gpDrawIdx, 0);
					// Quest battles take exp only here. Their Gp comes per stage from the quest
					// file.
					if(batype == "quest"){
						m_playerExpQuest[(int)eIdx.WIN] = pexpW;
						m_playerExpQuest[(int)eIdx.DRAW] = pexpD;
						m_playerExpQuest[(int)eIdx.LOSE] = pexpL;
						
						m_cardExpQuest[(int)eIdx.WIN] = cexpW;
						m_cardExpQuest[(int)eIdx.DRAW] = cexpD;
						m_cardExpQuest[(int)eIdx.LOSE] = cexpL;
					}
					else if(batype == "normal"){
						m_playerExpNormal[(int)eIdx.WIN] = pexpW;
						m_playerExpNormal[(int)eIdx.DRAW] = pexpD;
						m_playerExpNormal[(int)eIdx.LOSE] = pexpL;
						m_cardExpNormal[(int)eIdx.WIN] = cexpW;
						m_cardExpNormal[(int)eIdx.DRAW] = cexpD;
						m_cardExpNormal[(int)eIdx.LOSE] = cexpL;
						
						// No Gp_win column is read, so the win slot for Gp takes a value fixed in
						// this code.
						m_gpNormal[(int)eIdx.WIN] = 50;
						m_gpNormal[(int)eIdx.DRAW] = gpD;
						m_gpNormal[(int)eIdx.LOSE] = gpL;
					}
					else if(batype == "normal_power0"){
						m_playerExpNormalP0[(int)eIdx.WIN] = pexpW;
						m_playerExpNormalP0[(int)eIdx.DRAW] = pexpD;
						m_playerExpNormalP0[(int)eIdx.LOSE] = pexpL;
						m_cardExpNormalP0[(int)eIdx.WIN] = cexpW;
						m_cardExpNormalP0[(int)eIdx.DRAW] = cexpD;
						m_cardExpNormalP0[(int)eIdx.LOSE] = cexpL;
						
						m_gpNormalP0[(int)eIdx.WIN] = 0;
						m_gpNormalP0[(int)eIdx.DRAW] = gpD;
						m_gpNormalP0[(int)eIdx.LOSE] = gpL;
					}
					else if(batype == "ranking"){
						m_playerExpRanking[(int)eIdx.WIN] = pexpW;
						m_playerExpRanking[(int)eIdx.DRAW] = pexpD;
						m_playerExpRanking[(int)eIdx.LOSE] = pexpL;
						m_cardExpRanking[(int)eIdx.WIN] = cexpW;
						m_cardExpRanking[(int)eIdx.DRAW] = cexpD;
						m_cardExpRanking[(int)eIdx.LOSE] = cexpL;
						
						m_gpRanking[(int)eIdx.WIN] = 300;
						m_gpRanking[(int)eIdx.DRAW] = gpD;
						m_gpRanking[(int)eIdx.LOSE] = gpL;
					}
				}
			}
		}
		// Runs after the reward arrays are rewritten, because those arrays feed Sum.
		Freeze();
	}
	/// <summary>
	/// Reads label/value rows into the gameplay constants. Labels it does not know are ignored, and
	/// only rows with an empty cmd field count.
	/// </summary>
	private IEnumerator ReadGameConst()
	{
		string URL = "jar:file://" + Application.dataPath + "!/assets/game_constNew.bytes";
		WWW www = new WWW(URL);
		yield return www;
		this.m_mbuffer.m_c = www.bytes.Length;
		System.Buffer.BlockCopy(www.bytes, 0, this.m_mbuffer.m_d, 0, this.m_mbuffer.m_c);
		MCR2(ref this.m_mbuffer);
		yield return null;
		using (StringReader sr = new StringReader(m_mbuffer.m_s))
		{
			string line = string.Empty;
			char[] delimiters = new char[] {','};
			int cmdIdx = -1;
			int labelIdx = -1;
			int valueIdx = -1;
			bool first = true;
			int lineCnt = 0;
			while((line = sr.ReadLine()) != null){
				if(++lineCnt >= 20){
					lineCnt = 0;
					yield return null;
				}
				string[] sv = line.Split(delimiters);
				if(first){
					first = false;
					for(int i = 0; i < sv.Length; ++i){
						if(sv[i] == "cmd"){
							cmdIdx = i;
						}
						else if(sv[i] == "label"){
							labelIdx = i;
						}
						else if(sv[i] == "value"){
							valueIdx = i;
						}
					}
					if(cmdIdx < 0 || labelIdx < 0 || valueIdx < 0){
						m_error = true;
						yield break;
					}
				}
				else{
					if(sv.Length <= cmdIdx){
						continue;
					}
					if(!string.IsNullOrEmpty(sv[cmdIdx])){
						continue;
					}
					string label = GetString(sv, labelIdx);
					if(string.IsNullOrEmpty(label)){
						continue;
					}
					if(label == "game_time"){
						m_game_time = StringConverter.GetInt(sv, valueIdx, 0);
					}
					else if(label == "cepter_st"){
						m_cepter_st = StringConverter.GetInt(sv, valueIdx, 0);
					}
					else if(label == "cepter_attack_speed"){
						m_cepter_attack_speed = StringConverter.GetSingle(sv, valueIdx, 0.0f);
					}
					else if(label == "cepter_mhp"){
						m_cepter_mhp = StringConverter.GetInt(sv, valueIdx, 0);
					}
					else if(label == "cepter_levelup_status_val1"){
						m_cepter_levelup_status_val1 = StringConverter.GetSingle(sv, valueIdx, 0.0f);
					}
					else if(label == "card_levelup_status_val1"){
						m_card_levelup_status_val1 = StringConverter.GetSingle(sv, valueIdx, 0.0f);
					}
					else if(label == "card_get_exp_val1"){
						m_card_get_exp_val1 = StringConverter.GetInt(sv, valueIdx, 0);
					}
					else if(label == "levelup_GpExpChange"){
						m_lvlup_exp_change = StringConverter.GetInt(sv, valueIdx, 0);
					}
				}
			}
			// Passes the card-related constants on once the whole file has been read. This happens
			// before LoadData reads any card data.
			CardSpecParam.Instance.SetConst(m_card_levelup_status_val1, m_card_get_exp_val1, m_lvlup_exp_change);
		}
	}
	//筒のレベルアップで必要経験値量
	private IEnumerator ReadCepterGrade()
	{
		string URL = "jar:file://" + Application.dataPath + "!/assets/cepter_gradeNew.bytes";
		WWW www = new WWW(URL);
		yield return www;
		this.m_mbuffer.m_c = www.bytes.Length;
		System.Buffer.BlockCopy(www.bytes, 0, this.m_mbuffer.m_d, 0, this.m_mbuffer.m_c);
		MCR2(ref this.m_mbuffer);
		yield return null;
		using (StringReader sr = new StringReader(m_mbuffer.m_s))
		{
			string line = string.Empty;
			char[] delimiters = new char[] {','};
			int cmdIdx = -1;
			int gradeIdx = -1;
			int expTotalIdx = -1;
			int blockIdx = -1;
			int nIdx = -1;
			int rIdx = -1;
			int srIdx = -1;
			int urIdx = -1;
			bool first = true;
			int lineCnt = 0;
			while((line = sr.ReadLine()) != null){
				if(++lineCnt >= 20){
					lineCnt = 0;
					yield return null;
				}
				string[] sv = line.Split(delimiters);
				if(first){
					first = false;
					for(int i = 0; i < sv.Length; ++i){
						if(sv[i] == "cmd"){
							cmdIdx = i;
						}
						else if(sv[i] == "cepter_grade"){
							gradeIdx = i;
						}
						else if(sv[i] == "cepter_exp_total"){
							expTotalIdx = i;
						}
						else if(sv[i] == "cardblock_open"){
							blockIdx = i;
						}
						else if(sv[i] == "cardlevel_N"){
							nIdx = i;
						}
						else if(sv[i] == "cardlevel_R"){
							rIdx = i;
						}
						else if(sv[i] == "cardlevel_SR"){
							srIdx = i;
						}
						else if(sv[i] == "cardlevel_UR"){
							urIdx = i;
						}
					}
					if(cmdIdx < 0 || gradeIdx < 0 || expTotalIdx < 0 || blockIdx < 0 || nIdx < 0 || rIdx < 0 || srIdx < 0 || urIdx < 0){
						m_error = true;
						yield break;
					}
				}
				else{
					if(sv.Length <= cmdIdx){
						continue;
					}
					if(!string.IsNullOrEmpty(sv[cmdIdx])){
						continue;
					}
					int grade = StringConverter.GetInt(sv, gradeIdx, 0);
					int expTotal = StringConverter.GetInt(sv, expTotalIdx, 0);
					int bk = StringConverter.GetInt(sv, blockIdx, 0);
					// Card level caps default to 1 when a field is missing, and grade and exp
					// default to 0.
					int n = StringConverter.GetInt(sv, nIdx, 1);
					int r = StringConverter.GetInt(sv, rIdx, 1);
					int srLvl = StringConverter.GetInt(sv, srIdx, 1);
					int ur = StringConverter.GetInt(sv, urIdx, 1);
					if(grade <= 0){
						continue;
					}
					m_cepter.Add(grade, new CepterData(grade, expTotal, bk, n, r, srLvl, ur));
				}
			}
			// Values come in ascending grade order. Grades 1, 2, 4 fail at 4 because 3 was
			// expected.
			IList<CepterData> il = m_cepter.Values;
			int expect = 1;
			for(int i = 0;i < il.Count; ++i){
				CepterData cd = il[i];
				if(cd.GetLevel() != expect){
					m_error = true;
					yield break;
				}
				++expect;
			}
		}
	}
	//ストーリーの情報
	private IEnumerator ReadQuest()
	{
		string URL = "jar:file://" + Application.dataPath + "!/assets/questNew.bytes";
		WWW www = new WWW(URL);
		yield return www;
		this.m_mbuffer.m_c = www.bytes.Length;
		System.Buffer.BlockCopy(www.bytes, 0, this.m_mbuffer.m_d, 0, this.m_mbuffer.m_c);
		MCR2(ref this.m_mbuffer);
		yield return null;
		using (StringReader sr = new StringReader(m_mbuffer.m_s))
		{
			string line = string.Empty;
			char[] delimiters = new char[] {','};
			int cmdIdx = -1;
			int idIdx = -1;
			int unlockIdx = -1;
			int stageNameIdx = -1;
			int shortNameIdx = -1;
			int enemyNameIdx = -1;
			int enemyLvlIdx = -1;
			int enemyMhpIdx = -1;
			int enemyAiIdx = -1;
			int enemyBookIdx = -1;
			int gpIdx = -1;
			int expIdx = -1;
			int cardIdx = -1;
			int msgIdx = -1;
			int bmsgIdx = -1;
			int flagIdx = -1;
			bool first = true;
			int lineCnt = 0;
			while((line = sr.ReadLine()) != null){
				if(++lineCnt >= 20){
					lineCnt = 0;
					yield return null;
				}
				string[] sv = line.Split(delimiters);
				if(first){
					first = false;
					for(int i = 0; i < sv.Length; ++i){
						if(sv[i] == "cmd"){
							cmdIdx = i;
						}
						else if(sv[i] == "id"){
							idIdx = i;
						}
						else if(sv[i] == "stage_open"){
							unlockIdx = i;
						}
						else if(sv[i] == "stage_name"){
							stageNameIdx = i;
						}
						else if(sv[i] == "stage_shortname"){
							shortNameIdx = i;
						}
						else if(sv[i] == "enemy_name"){
							enemyNameIdx = i;
						}
						else if(sv[i] == "enemy_level"){
							enemyLvlIdx = i;
						}
						else if(sv[i] == "ebemy_mhp"){
							enemyMhpIdx = i;
						}
						else if(sv[i] == "enemy_ai"){
							enemyAiIdx = i;
						}
						else if(sv[i] == "enemy_book"){
							enemyBookIdx = i;
						}
						else if(sv[i] == "prize_gp"){
							gpIdx = i;
						}
						else if(sv[i] == "prize_player_exp"){
							expIdx = i;
						}
						else if(sv[i] == "prize_card"){
							cardIdx = i;
						}
						else if(sv[i] == "stage_message"){
							msgIdx = i;
						}
						else if(sv[i] == "book_message"){
							bmsgIdx = i;
						}
						else if(sv[i] == "daily_flag"){
							flagIdx = i;
						}
					}
					if(cmdIdx < 0 || idIdx < 0 || unlockIdx < 0 || stageNameIdx < 0 || shortNameIdx < 0 || gpIdx < 0 || expIdx < 0 || cardIdx < 0 || msgIdx < 0 || bmsgIdx < 0 || flagIdx < 0 || enemyNameIdx < 0 || enemyLvlIdx < 0 || enemyMhpIdx < 0 || enemyAiIdx < 0 || enemyBookIdx < 0){
						m_error = true;
						yield break;
					}
				}
				else{
					if(sv.Length <= cmdIdx){
						continue;
					}
					if(!string.IsNullOrEmpty(sv[cmdIdx])){
						continue;
					}
					int id = StringConverter.GetInt(sv, idIdx, 0);
					if(id <= 0){
						continue;
					}
					int unlock = StringConverter.GetInt(sv, unlockIdx, 0);
					int eLvl = StringConverter.GetInt(sv, enemyLvlIdx, 1);
					int mhp = StringConverter.GetInt(sv, enemyMhpIdx, 0);
					int eAi = StringConverter.GetInt(sv, enemyAiIdx, 1);
					string eBook = GetString(sv, enemyBookIdx);
					int gp = StringConverter.GetInt(sv, gpIdx, 0);
					int exp = StringConverter.GetInt(sv, expIdx, 0);
					int card = StringConverter.GetInt(sv, cardIdx, -1);
					bool daily = StringConverter.GetInt(sv, flagIdx, 0) != 0;
					m_quest.Add(id, new QuestData(
						id, unlock,
						GetString(sv, stageNameIdx),
						GetString(sv, shortNameIdx),
						GetString(sv, enemyNameIdx), eLvl, mhp, eAi, eBook,
						card,
						GetString(sv, msgIdx),
						GetString(sv, bmsgIdx),
						daily
					));
					// Dictionary.Add throws on a repeated stage id, in the same way as m_quest.Add
					// above.
					m_gpQuest.Add(id, gp);
					m_expQuest.Add(id, exp);
					// When several rows carry the daily flag, the last one read decides m_daily.
					if(daily){
						m_daily = id;
					}
				}
			}
			// Ids with a gap, for example 1, 2, 5, flag an error at the first id that breaks the
			// run.
			IList<QuestData> il = m_quest.Values;
			int expect = 1;
			for(int i = 0;i < il.Count; ++i){
				QuestData qd = il[i];
				if(qd.GetId() != expect){
					m_error = true;
					yield break;
				}
				++expect;
			}
		}
	}
	//カードライブラリ
	private IEnumerator ReadBook()
	{
		string URL = "jar:file://" + Application.dataPath + "!/assets/bookNew.bytes";
		WWW www = new WWW(URL);
		yield return www;
		this.m_mbuffer.m_c = www.bytes.Length;
		System.Buffer.BlockCopy(www.bytes, 0, this.m_mbuffer.m_d, 0, this.m_mbuffer.m_c);
		MCR2(ref this.m_mbuffer);
		yield return null;
		using (StringReader sr = new StringReader(m_mbuffer.m_s))
		{
			string line = string.Empty;
			char[] delimiters = new char[] {','};
			int cmdIdx = -1;
			int idIdx = -1;
			int nameIdx = -1;
			int maxName = -1;
			bool first = true;
			int lineCnt = 0;
			string[] itemSv = new string[1];
			Dictionary<int, string> bookIdx = new Dictionary<int, string>();
			while((line = sr.ReadLine()) != null){
				if(++lineCnt >= 20){
					lineCnt = 0;
					yield return null;
				}
				string[] sv = line.Split(delimiters);
				if(first){
					first = false;
					for(int i = 0; i < sv.Length; ++i){
						if(sv[i] == "cmd"){
							cmdIdx = i;
						}
						else if(sv[i] == "id"){
							idIdx = i;
						}
						else if(sv[i] == "name_jp"){
							nameIdx = i;
						}
					}
					if(cmdIdx < 0 || idIdx < 0 || nameIdx < 0){
						m_error = true;
						yield break;
					}
					// The header row is copied and kept as the map from column position to book
					// name.
					itemSv = new string[sv.Length];
					Array.Copy(sv, itemSv, sv.Length);
					for(int i = nameIdx + 1; i < itemSv.Length; ++i){
						string s = itemSv[i];
						if(!string.IsNullOrEmpty(s)){
							bookIdx.Add(i, s);
							// Dictionary.Add throws if a book name repeats in the header.
							m_books.Add(s, new BookData(s));
							// maxName ends on the last named column, and data cells beyond it are
							// ignored.
							maxName = i;
						}
					}
				}
				else{
					if(sv.Length <= nameIdx){
						continue;
					}
					if(bookIdx.Count <= 0){
						continue;
					}
					if(!string.IsNullOrEmpty(GetString(sv, cmdIdx))){
						continue;
					}
					int id = StringConverter.GetInt(sv, idIdx, 0);
					if(id <= 0){
						continue;
					}
					// With the header "cmd,id,name_jp,A,B" and the row ",7,x,0,2", book B receives
					// SetCard(7, 2) and book A gets nothing.
					for(int i = nameIdx + 1; i < sv.Length; ++i){
						if(i > maxName){
							break;
						}
						int val = StringConverter.GetInt(sv, i, 0);
						if(val > 0){
							// A positive value under a column with no header name has no entry in
							// bookIdx, so the lookup throws and the cell is ignored.
							try{
								string bookName = bookIdx[i];
								BookData bd = m_books[bookName];
								bd.SetCard(id, val);
							}
							catch{
							}
						}
					}
				}
			}
			// Each book is frozen once all rows have been applied.
			foreach(KeyValuePair<string, BookData> kp in m_books){
				kp.Value.Freeze();
			}
		}
	}
	//Tipsの情報
	private IEnumerator ReadTips()
	{
		string URL = "jar:file://" + Application.dataPath + "!/assets/tipsNew.bytes";
		WWW www = new WWW(URL);
		yield return www;
		this.m_mbuffer.m_c = www.bytes.Length;
		System.Buffer.BlockCopy(www.bytes, 0, this.m_mbuffer.m_d, 0, this.m_mbuffer.m_c);
		MCR2(ref this.m_mbuffer);
		yield return null;
		using (StringReader sr = new StringReader(m_mbuffer.m_s))
		{
			string line = string.Empty;
			char[] delimiters = new char[] {','};
			int cmdIdx = -1;
			int tipsIdx = -1;
			int rateIdx = -1;
			bool first = true;
			int lineCnt = 0;
			while((line = sr.ReadLine()) != null){
				if(++lineCnt >= 20){
					lineCnt = 0;
					yield return null;
				}
				string[] sv = line.Split(delimiters);
				if(first){
					first = false;
					for(int i = 0; i < sv.Length; ++i){
						if(sv[i] == "cmd"){
							cmdIdx = i;
						}
						else if(sv[i] == "tips"){
							tipsIdx = i;
						}
						else if(sv[i] == "rate"){
							rateIdx = i;
						}
					}
					if(cmdIdx < 0 || tipsIdx < 0 || rateIdx < 0){
						m_error = true;
						yield break;
					}
				}
				else{
					if(sv.Length <= cmdIdx){
						continue;
					}
					if(!string.IsNullOrEmpty(sv[cmdIdx])){
						continue;
					}
					string tips = GetString(sv, tipsIdx);
					if(string.IsNullOrEmpty(tips)){
						continue;
					}
					int rate = StringConverter.GetInt(sv, rateIdx, -1);
					if(rate < 0){
						continue;
					}
					// A rate of 4 or more has no bucket, and it flags an error and stops this
					// reader.
					if(rate >= m_tips.Length){
						m_error = true;
						yield break;
					}
					// Removes one pair of enclosing double quotes, so "\"Hi\"" becomes "Hi".
					if(tips.StartsWith("\"") && tips.EndsWith("\"")){
						tips = tips.Substring(1, tips.Length-2);
					}
					m_tips[rate].Add(tips);
				}
			}
		}
	}
	/// <summary>
	/// Builds the ranking block table keyed by block number. The block numbers must run 1, 2, 3 and
	/// so on. One ranking list, one last-ranking list and one replay list is then created for each
	/// block.
	/// </summary>
	private IEnumerator ReadRanking()
	{
		string URL = "jar:file://" + Application.dataPath + "!/assets/rankingNew.bytes";
		WWW www = new WWW(URL);
		yield return www;
		this.m_mbuffer.m_c = www.bytes.Length;
		System.Buffer.BlockCopy(www.bytes, 0, this.m_mbuffer.m_d, 0, this.m_mbuffer.m_c);
		MCR2(ref this.m_mbuffer);
		yield return null;
		using (StringReader sr = new StringReader(m_mbuffer.m_s))
		{
			string line = string.Empty;
			char[] delimiters = new char[] {','};
			int cmdIdx = -1;
			int noIdx = -1;
			int nameIdx = -1;
			int snameIdx = -1;
			int lowIdx = -1;
			int highIdx = -1;
			int winIdx = -1;
			int loseIdx = -1;
			int aiWinIdx = -1;
			int aiLoseIdx = -1;
			int firstIdx = -1;
			int secondIdx = -1;
			int maxIdx = -1;
			bool first = true;
			int lineCnt = 0;
			while((line = sr.ReadLine()) != null){
				if(++lineCnt >= 20){
					lineCnt = 0;
					yield return null;
				}
				string[] sv = line.Split(delimiters);
				if(first){
					first = false;
					for(int i = 0; i < sv.Length; ++i){
						if(sv[i] == "cmd"){
							cmdIdx = i;
						}
						else if(sv[i] == "No"){
							noIdx = i;
						}
						else if(sv[i] == "rankname"){
							nameIdx = i;
						}
						else if(sv[i] == "shortname"){
							snameIdx = i;
						}
						else if(sv[i] == "rating_low"){
							lowIdx = i;
						}
						else if(sv[i] == "rating_high"){
							highIdx = i;
						}
						else if(sv[i] == "point_win_base"){
							winIdx = i;
						}
						else if(sv[i] == "point_lose"){
							loseIdx = i;
						}
						else if(sv[i] == "arenaAI_win"){
							aiWinIdx = i;
						}
						else if(sv[i] == "arenaAI_lose"){
							aiLoseIdx = i;
						}
						else if(sv[i] == "1st_prize"){
							firstIdx = i;
						}
						else if(sv[i] == "2nd_prize"){
							secondIdx = i;
						}
						else if(sv[i] == "point_win_max"){
							maxIdx = i;
						}
					}
					if(cmdIdx < 0 || noIdx < 0 || nameIdx < 0 || snameIdx < 0 || lowIdx < 0 || highIdx < 0 || winIdx < 0 || loseIdx < 0 || aiWinIdx < 0 || aiLoseIdx < 0 || firstIdx < 0 || secondIdx < 0 || maxIdx < 0){
						m_error = true;
						yield break;
					}
				}
				else{
					if(sv.Length <= cmdIdx){
						continue;
					}
					if(!string.IsNullOrEmpty(sv[cmdIdx])){
						continue;
					}
					int no = StringConverter.GetInt(sv, noIdx, 0);
					if(no <= 0){
						continue;
					}
					int low = StringConverter.GetInt(sv, lowIdx, 0);
					// A missing upper bound for the rating defaults to -1, unlike the other
					// fields, which default to 0.
					int high = StringConverter.GetInt(sv, highIdx, -1);
					int pwin = StringConverter.GetInt(sv, winIdx, 0);
					int plose = StringConverter.GetInt(sv, loseIdx, 0);
					int ewin = StringConverter.GetInt(sv, aiWinIdx, 0);
					int elose = StringConverter.GetInt(sv, aiLoseIdx, 0);
					int reward1st = StringConverter.GetInt(sv, firstIdx, 0);
					int reward2nd = StringConverter.GetInt(sv, secondIdx, 0);
					int max = StringConverter.GetInt(sv, maxIdx, 0);
					m_ranking.Add(no, new RankingBlockData(
						no, GetString(sv, nameIdx), GetString(sv, snameIdx), low, high,
						pwin, plose, ewin, elose, reward1st, reward2nd, max
					));
				}
			}
			IList<RankingBlockData> il = m_ranking.Values;
			int expect = 1;
			for(int i = 0;i < il.Count; ++i){
				RankingBlockData rd = il[i];
				if(rd.GetNo() != expect){
					m_error = true;
					yield break;
				}
				++expect;
			}
			// These lists are created only after the numbering check passes, and their positions
			// match the 1-based block numbers minus one.
			for(int i = 0; i < m_ranking.Count; ++i){
				m_rankingList.Add(new RankingDataList());
				m_lastRankingList.Add(new RankingDataList());
				m_replayList.Add(new ReplayDataList());
			}
		}
	}
	/// <summary>
	/// Builds the shop cycle table keyed by cycle type. Rows with a type of 0 or less are skipped,
	/// and a repeated type makes SortedList.Add throw.
	/// </summary>
	private IEnumerator ReadShopCycle()
	{
		string URL = "jar:file://" + Application.dataPath + "!/assets/shop_cycleNew.bytes";
		WWW www = new WWW(URL);
		yield return www;
		this.m_mbuffer.m_c = www.bytes.Length;
		System.Buffer.BlockCopy(www.bytes, 0, this.m_mbuffer.m_d, 0, this.m_mbuffer.m_c);
		MCR2(ref this.m_mbuffer);
		yield return null;
		using (StringReader sr = new StringReader(m_mbuffer.m_s))
		{
			string line = string.Empty;
			char[] delimiters = new char[] {','};
			int cmdIdx = -1;
			int typeIdx = -1;
			int startIdx = -1;
			int endIdx = -1;
			int actIdx = -1;
			int nonActIdx = -1;
			bool first = true;
			int lineCnt = 0;
			while((line = sr.ReadLine()) != null){
				if(++lineCnt >= 20){
					lineCnt = 0;
					yield return null;
				}
				string[] sv = line.Split(delimiters);
				if(first){
					first = false;
					for(int i = 0; i < sv.Length; ++i){
						// In this file the control column is identified by a ";" header cell
						// rather than by "cmd".
						if(sv[i] == ";"){
							cmdIdx = i;
						}
						else if(sv[i] == "cycle_type"){
							typeIdx = i;
						}
						else if(sv[i] == "priod_start"){
							startIdx = i;
						}
						else if(sv[i] == "priod_end"){
							endIdx = i;
						}
						else if(sv[i] == "active"){
							actIdx = i;
						}
						else if(sv[i] == "non_active"){
							nonActIdx = i;
						}
					}
					if(cmdIdx < 0 || typeIdx < 0 || startIdx < 0 || endIdx < 0 || actIdx < 0 || nonActIdx < 0){
						m_error = true;
						yield break;
					}
				}
				else{
					if(sv.Length <= cmdIdx){
						continue;
					}
					// As in most readers, rows with any text in the control column are skipped.
					if(!string.IsNullOrEmpty(sv[cmdIdx])){
						continue;
					}
					int type = StringConverter.GetInt(sv, typeIdx, 0);
					if(type <= 0){
						continue;
					}
					string start = GetString(sv, startIdx);
					string end = GetString(sv, endIdx);
					int act = StringConverter.GetInt(sv, actIdx, 0);
					int nonAct = StringConverter.GetInt(sv, nonActIdx, 0);
					ShopCycle sc = new ShopCycle(type, start, end, act, nonAct);
					m_shopCycle.Add(type, sc);
				}
			}
		}
	}
}
