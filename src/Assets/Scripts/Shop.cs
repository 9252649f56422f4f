/*
 * Runs the shop screen as a phase machine that Update advances once per frame. It loads the shop
 * master list from a cache or through the mBaaS manager, registers store products with Purchaser
 * and builds the scroll view. In-game purchases go StartBuy → SaveBuy → PreBuy → Buy, which saves
 * the user object before showing the result message, a card or card packs. Store purchases arrive
 * in OnSuccess, are applied to PlayerData in the None phase and saved; OnSaved then confirms them
 * and drives SetHistory/SaveHistory for each product before BuyStore shows one message per
 * product. ShopCardPanelController shows a single bought card and calls Shop.EndCard when it is
 * closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NCMB;
using NCMB.Internal;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

//-----------------------------------------------------
// ショップ画面
//-----------------------------------------------------
public class Shop : LanguageBehaviour
{
	// チート停止
	private bool				m_cheat			= false;

	/// <summary>
	/// Static, so it outlives this screen: after billing initialization has failed once, later
	/// NotInit passes go straight to Setup instead of waiting in WaitInit.
	/// </summary>
	private static bool			s_disable		= false;

	// ストアリスト
	private List<ShopData>		m_storeList		= new List<ShopData>();
	/// <summary>
	/// Makes FirstUpdate run on the first Update call only.
	/// </summary>
	private bool				m_first			= true;

	//--------
	// フェーズ
	//--------
	public enum ePhase
	{
		NotInit = 0,
		WaitInit,
		None,
		NotNet,
		WaitQuit,

		StartRead,
		Read,
		Setup,

		StartBuy,
		SaveBuy,
		PreBuy,
		Buy,

		BuyStore,
		CardPack,
		SetHistory,
		SaveHistory,
		Card,
		Warning,
		Error,
	};
	private ePhase				m_phase			= ePhase.StartRead;
	/// <summary>
	/// Phase that NotNet and Error resume when the player picks retry.
	/// </summary>
	private ePhase				m_rphase		= ePhase.StartRead;

	//----------
	// 内部変数
	//----------
	private ShopDataList		m_shopList		= null;
	private MessagePanel		m_msg			= null;
	private TabPanelController	m_tc			= null;
	private mBaaSManager		m_mbaas			= null;
	private ShopScrollController m_sc			= null;
	private ShopCardPanelController m_shopCard	= null;
	private HeaderPanelController m_header		= null;

	/// <summary>
	/// Index into m_pendings2 shared by SetHistory and BuyStore; OnSaved resets it to 0, and it is
	/// reset again before the BuyStore pass.
	/// </summary>
	private int					m_idx			= 0;
	private UnityEngine.UI.Button m_rule		= null;

	private string				m_buyMsg		= null;

	private UnityEngine.UI.Button m_record		= null;
	private int					m_card			= 0;
	private bool				m_newCard		= false;
	private bool				m_isCardPack	= false;
	private CardPackController	m_cardPack		= null;
	private CardPackView		m_cardPackView	= null;
	/// <summary>
	/// Number of card packs to open, read when the Buy phase finishes; m_packIdx below counts
	/// through them.
	/// </summary>
	private int					m_cnt			= 0;
	private int					m_packIdx		= 0;
	
	private GameObject			m_shopPanel		= null;
	private RecordPanelController m_recordPanel	= null;
	/// <summary>
	/// Store purchases keyed by transaction ID, so a repeated callback for the same transaction
	/// overwrites its entry instead of adding a second one.
	/// </summary>
	private Dictionary<string,UnityEngine.Purchasing.Product> m_pendings = new Dictionary<string,UnityEngine.Purchasing.Product>();
	/// <summary>
	/// Purchases already applied to PlayerData that still need confirming, history records and
	/// messages; while it has entries, the None phase takes no new purchases.
	/// </summary>
	private List<UnityEngine.Purchasing.Product> m_pendings2 = new List<UnityEngine.Purchasing.Product>();
	/// <summary>
	/// Tells the record panel to reload; BuyStore sets it and opening the record panel clears it.
	/// </summary>
	private bool				m_storeDirty	= true;
	private NCMBObject			m_obj			= null;

	/// <summary>
	/// Requested tab-jump state; the end of Update reapplies it whenever GameMode is not on.
	/// </summary>
	private bool				m_enableJump	= true;

	private Animator			m_anim			= null;
	private NetError			m_net			= null;
	
	/// <summary>
	/// Failed attempts of the current network step; the third failure moves to the Error phase.
	/// </summary>
	private int					m_retryCnt		= 0;
	private ShopItemController	m_ic			= null;
	/// <summary>
	/// True when the message on screen offers retry; IsAbort treats every other message as abort.
	/// </summary>
	private bool				m_retry			= false;

	//========
	// 初期化
	//========
	private void Awake()
	{
		// Registered in Awake so GameMode holds this screen's message panel and net error display
		// before Start runs.
		m_msg = transform.Find( "MessagePanel" ).GetComponent<MessagePanel>();
		// メッセージパネルをセット
		GameMode.Instance.SetMessagePanel( m_msg );

		m_tc = transform.Find( "TabPanel" ).GetComponent<TabPanelController>();
		m_header = transform.Find( "HeaderPanel" ).GetComponent<HeaderPanelController>();
		m_net = transform.Find( "lost_wave" ).GetComponent<NetError>();
		// ネットエラー表示をセットする
		GameMode.Instance.SetNetError( m_net );
	}

	//============
	// スタート時
	//============
	void Start()
	{
		m_sc = transform.Find( "ShopPanel/ShopMainPanel/ShopScrollBg" ).GetComponent<ShopScrollController>();
		m_record = transform.Find( "ShopPanel/ShopMainPanel/BottomBg/RecordButton" ).GetComponent<UnityEngine.UI.Button>();
		m_rule = transform.Find( "ShopPanel/ShopMainPanel/BottomBg/RuleButton" ).GetComponent<UnityEngine.UI.Button>();
		CardPackController pack = transform.Find( "ShopPanel/ShopMainPanel/CardPackPanel" ).GetComponent<CardPackController>();
		CardPackView view = transform.Find( "ShopPanel/ShopMainPanel/Shoppanel_5" ).GetComponent<CardPackView>();
		m_anim = transform.Find( "ShopPanel/ShopMainPanel/CardPanel/ShopCardAnim" ).GetComponent<Animator>();
		m_shopCard = transform.Find( "ShopPanel/ShopMainPanel/CardPanel" ).GetComponent<ShopCardPanelController>();
		m_shopCard.Off();
		// Each visit begins by loading the shop list; the retry count starts at zero.
		m_phase = ePhase.StartRead;
	    m_retryCnt = 0;

	    m_mbaas = mBaaSManager.Instance;

		// ルールボタンのイベント登録
		m_rule.onClick.AddListener( () => { OnRuleClick(); });
		// 記録ボタンのイベント登録
		m_record.onClick.AddListener( () => { OnRecordClick(); });
		// カードパックを非表示にする
		pack.Off( this, m_tc );
		m_cardPack = pack;
		// ビューを非表示にする
		view.Off( this );
		m_cardPackView = view;

		// ショップパネル
		m_shopPanel = transform.Find( "ShopPanel" ).gameObject;
		// 記録パネル
		m_recordPanel = transform.Find( "RecordPanel" ).GetComponent<RecordPanelController>();
		// The record panel shares this screen's tab controller and message panel.
		m_recordPanel.Init( this, m_tc, m_msg );
		m_recordPanel.SetNetError( m_net );

		// 記録ボタンを使用不可にする
		m_record.interactable = false;

		// 購入イベント登録
		Purchaser.Instance.AddListener( new UnityEngine.Events.UnityAction<UnityEngine.Purchasing.Product>(OnSuccess),new UnityEngine.Events.UnityAction<UnityEngine.Purchasing.Product,UnityEngine.Purchasing.PurchaseFailureReason>(OnFailure));

		// 保存イベント登録
		mBaaSAgent.Instance.AddListener( OnSaved );
	}

	//==========
	// 毎フレーム
	//==========
	void Update()
	{
		// ライフサイクルの関係でStartよりUpdateの方が早いかもしれないのでこうする
		if( m_first ){
			// The flag is cleared first so FirstUpdate runs once even though Update keeps being
			// called.
			m_first = false;
			FirstUpdate();
		}

		// Once m_cheat is set the phase machine stops, including the tab-lock refresh at the end
		// of this method.
		if( m_cheat ) return;

		switch( m_phase )
		{
		// The idle phase also applies store purchases. It does so only when store items exist, no
		// earlier batch is still being processed and new purchases are waiting.
		case ePhase.None:
			// ストアアイテムをセットアップできている、かつ、保留中の購入がない、かつ、購入ありの場合
			if( m_storeList.Count > 0 && m_pendings2.Count <= 0 && m_pendings.Count > 0 ){
				
				// 保存中はリセットできないようにする
				SystemTimer.Instance.DisableReset( true );
				// 購入実績をチェック
				foreach( KeyValuePair<string,UnityEngine.Purchasing.Product> pair in m_pendings ){
					// A purchase whose product ID matches no store item is not applied, but it is
					// still removed by the Clear below.
					ShopData sd = SearchShopItem( pair.Value.definition.id );
					if( sd == null ) continue;
					m_pendings2.Add( pair.Value );
					// プレイヤーデータを更新
					bool dirty;
					// If PlayerData refuses the item the shop is stopped and the method returns
					// before the save request.
					if( !PlayerData.Instance.GetItem( sd.GetId(), sd.GetItemId(), sd.GetCount(), sd.Is1time(), out dirty ) ){
						SetCheat();
						return;
					}
				}
				// Cleared after every entry is handled, so the next frame cannot apply them again;
				// the save result reaches OnSaved.
				m_pendings.Clear();
				// 保存
				mBaaSAgent.Instance.SaveRequest(false);
			}
			break;

		case ePhase.NotInit:
			// 記録パネルにデータを設定する
			m_recordPanel.SetShopList( m_shopList );
			// 記録ボタンを使用可能にする
			m_record.interactable = true;
			// ネットチェック
			if( mBaaSManager.Reachable() ){
				// ストアアイテムをセットアップ
				SetupPurchaser();
				// If Purchaser is already initialized from an earlier visit, SetupPurchaser does
				// not register products again and setup goes ahead. After an earlier failure
				// (s_disable) the wait is skipped.
				if( Purchaser.Instance.IsInitialized() ){
					m_phase = ePhase.Setup;
				}else{
					// 初期化開始
					Purchaser.Instance.Initialize( null );
					// 初期化完了を待つ
					m_phase = s_disable ? ePhase.Setup : ePhase.WaitInit;
				}
			}else{
				NotNet();
			}
			break;

		case ePhase.WaitInit:
			if( Purchaser.Instance.IsInitialized() ){
				m_phase = ePhase.Setup;
			}else{
				bool reset;
				// The out flag chooses the warning text: true means device settings block billing,
				// false means an account error.
				if( Purchaser.Instance.IsInitializeFailed(out reset) ){
					// 課金初期化失敗
					s_disable = true;
					m_sc.DisableBilling();
					// The warning is shown only if there are store items that billing would
					// affect.
					if( m_storeList.Count > 0 ){
						// 表示物がある場合はメッセージを出す
						string s = reset ? "デバイス設定で課金が禁止されています\n課金アイテムは購入できません" : "Google アカウントでエラーが発生しました\n課金アイテムは購入できません";
						m_msg.WOn( s, true, false, string.Empty, true );
						m_phase = ePhase.Warning;
					}else{
						// 表示物がない場合はメッセージを出さない
						m_phase = ePhase.Setup;
					}
				}
			}
			break;

		case ePhase.Warning:
			// メッセージが消えるまで待つ
			if( !m_msg.IsOn() ){
				// Setup runs only after the warning has been dismissed.
				m_phase = ePhase.Setup;
			}
			break;

		// Builds the scroll list from m_shopList and returns to idle; NotInit and Buy with onetime
		// rebuild it in the same way.
		case ePhase.Setup:
			// ショップセットアップ
			m_sc.SetupShop( m_shopList, this, m_tc );
			// 通常へ
			m_phase = ePhase.None;
			break;

		case ePhase.StartRead:
			// ネットチェック
			if( mBaaSManager.Reachable() ){
				// ショップをキャッシュから取得
				m_shopList = ResourceManager.Instance.GetShopList();
				// A valid cached list skips the server read. Otherwise up to 1000 Shop objects are
				// requested from offset 0; if the request cannot start, StartRead tries again on
				// the next frame.
				if( m_shopList.IsValid() ){
					// ショップリストの準備完了へ
					m_phase = ePhase.NotInit;
				}else{
					// 読み込み準備ができるまで待つ
					if( m_mbaas.GetObjects( "Shop", 1000, 0 ) ){
						m_phase = ePhase.Read;
						// タブをロックする
						EnableJump( false );
					}
				}
			}else{
				NotNet();
			}
			break;

		case ePhase.Read:
			// Waits while the request is running.
			if( !m_mbaas.IsExec() ){
				if( m_mbaas.IsSuccess() ){
					m_net.Off();
					//-----------------------
					// Shopマスタ情報を全取得
					//-----------------------
					List<NCMBObject> list = m_mbaas.GetObjects();
					foreach( NCMBObject o in list ){
						// Each server object becomes a ShopData in the same list that IsValid
						// reported on.
						m_shopList.Add( new ShopData(o) );
					}
					// 1day用読み込みリストと比較してリセット
					PlayerData.Instance.Reset1day( m_shopList );
					// ショップリストの準備完了へ
					m_phase = ePhase.NotInit;
					// タブのロックを解除する
					EnableJump(true);
				}else{
					// Example: the first two failures raise the count to 1 and 2 and go back to
					// StartRead; the third reaches 3 and moves to Error with StartRead as the
					// phase to resume.
					if( ++m_retryCnt >= 3 ){
						m_net.On( m_mbaas.GetResult() );
						m_phase = ePhase.Error;
						m_rphase = ePhase.StartRead;
						Error( m_mbaas.GetResult() );
					}else{
						m_net.On( m_mbaas.GetResult() );
						m_phase = ePhase.StartRead;
					}
				}
			}
			break;




		case ePhase.Error:
			// Waits until no system reset is running and the message is closed; retry also zeroes
			// the retry count.
			if( !SystemTimer.Instance.IsReset() && !m_msg.IsOn() ){
				if( IsAbort() ){
					// 中断選択
					Quit();
				}else{
					// リトライ選択
					m_phase = m_rphase;
					m_retryCnt = 0;
				}
			}
			break;

		case ePhase.NotNet:
			// Unlike Error, retry here keeps the retry count.
			if( !m_msg.IsOn() ){
				if( IsAbort() ){
					// 中断選択
					Quit();
				}else{
					// リトライ選択
					m_phase = m_rphase;
				}
			}
			break;
			
		case ePhase.StartBuy:
			// ネットチェック
			if( mBaaSManager.Reachable() ){
				NCMBObject o = m_mbaas.GetUserObject();
				// Get fills the user object. On true the object is saved; on false the save is
				// skipped, and if Get reported m_cheat a quit is requested and Update stops from
				// the next frame.
				if( PlayerData.Instance.Get( o, out m_cheat ) ){
					// 保存
					if( m_mbaas.SaveData( o ) ){
						m_phase = ePhase.SaveBuy;
					}
				}else{
					m_phase = ePhase.PreBuy;
					if( m_cheat ){
						// チートによる終了
						GameMode.Instance.SetQuit( GameMode.eQuit.Pre );
					}
				}
			}else{
				NotNet();
			}
			break;
			
		case ePhase.SaveBuy:
			if( !m_mbaas.IsExec() ){
				if( m_mbaas.IsSuccess() ){
					m_net.Off();
					PlayerData.Instance.Saved();
					m_phase = ePhase.PreBuy;
				}else if( m_mbaas.IsValidUser() ){
					m_net.On( m_mbaas.GetResult() );
					if( ++m_retryCnt >= 3 ){
						m_phase = ePhase.Error;
						m_rphase = ePhase.StartBuy;
						Error( m_mbaas.GetResult() );
					}else{
						m_phase = ePhase.StartBuy;
					}
				}else{
					m_net.Off();
					// 別端末による終了
					GameMode.Instance.SetQuit( GameMode.eQuit.User );
					// 終了を待つ
					m_phase = ePhase.WaitQuit;
				}
			}
			break;
			
		case ePhase.PreBuy:
			// 購入メッセージ表示
			m_msg.On( m_buyMsg, true, false, string.Empty, true );
			m_phase = ePhase.Buy;
			break;
			
		case ePhase.Buy:
			// 購入メッセージを待つ
			if( !m_msg.IsOn() ){
				EndPurchase();
				// カードパックか？
				if( m_isCardPack ){
					m_phase = ePhase.CardPack;
					// The packs are counted now, after the purchase was saved; NextCardPack moves
					// through them.
					m_cnt = PlayerData.Instance.CardPacksCount();
					m_packIdx = 0;
					m_cardPack.Setup( m_packIdx );
				}else if( IsCard() ){
					m_phase = ePhase.Card;
					Card c = PlayerData.Instance.GetCard( m_card );
					m_shopCard.On( c, this, m_newCard );
					m_anim.Play( "card_shop", 0, 0.0f );
				}else{
					// 通常へ
					m_phase = ePhase.None;
				}
			}
			break;
			
		case ePhase.BuyStore:
			if( !m_msg.IsOn() ){
				// Each closed message moves to the next product. After the last one the batch is
				// cleared, the header is refreshed and reset is allowed again.
				if( ++m_idx >= m_pendings2.Count ){
					m_pendings2.Clear();
					m_header.UpdateAll();
					EndPurchase();
					// 通常へ
					m_phase = ePhase.None;
					// 保存中はリセットできないようにする
					SystemTimer.Instance.DisableReset( false );
				}else{
					BuyStore();
				}
			}
			break;
			
		case ePhase.SaveHistory:
			// ネットチェック
			if( mBaaSManager.Reachable() ){
				// 保存
				if( m_mbaas.SaveData( m_obj ) ){
					m_phase = ePhase.SetHistory;
				}
			}else{
				NotNet();
			}
			break;
			
		case ePhase.SetHistory:
			if( !m_mbaas.IsExec() ){
				if( m_mbaas.IsSuccess() ){
					m_net.Off();
					// Example with two products: after the first save m_idx becomes 1 and
					// SetHistory builds the second record; after the second save m_idx reaches 2,
					// is reset to 0 and the messages start at the first product.
					if( ++m_idx >= m_pendings2.Count ){
						m_phase = ePhase.BuyStore;
						m_idx = 0;
						BuyStore();
					}else{
						SetHistory();
					}
				}else if( m_mbaas.GetResult() == mBaaSManager.eError.Cheat ){
					m_net.Off();
					// チートによる終了
					GameMode.Instance.SetQuit( GameMode.eQuit.Cheat );
					m_phase = ePhase.WaitQuit;
				}else{
					if( ++m_retryCnt >= 3 ){
						m_net.On( m_mbaas.GetResult() );
						m_phase = ePhase.Error;
						m_rphase = ePhase.SaveHistory;
						Error( m_mbaas.GetResult() );
					}else{
						m_net.On( m_mbaas.GetResult() );
						// A retry rebuilds the record for the same product with the current time.
						SetHistory();
					}
				}
			}
			break;

		case ePhase.WaitQuit:
			// 待つことしかできない状態
			break;

		case ePhase.CardPack:
			// カードパックコントローラがコールバックしてくる
			break;

		case ePhase.Card:
			// 終了を待つ
			break;

		}
		// 状態が変わったら
		bool ena = !GameMode.Instance.IsOn();
		// While GameMode is on, the tabs are locked without changing m_enableJump. When it is off
		// and jumping is requested, the unlock is reapplied every frame. When jumping is not
		// requested, nothing changes.
		if( ena != m_enableJump ){
			if( m_enableJump ){
				_EnableJump( false );
			}
		}else if( ena && m_enableJump ){
			EnableJump( true );
		}
	}

	//========
	// 購入？
	//========
	public void BeginPurchase( ShopItemController ic )
	{
		// Kept so that OnFailure can disable this item when the product is unavailable.
		m_ic = ic;
	}

	//==========
	// 中断可能
	//==========
	private bool IsAbort()
	{
		// A message without a retry option always counts as abort when it closes.
		return !m_retry || m_msg.IsAbort();
	}

	//==============
	// mBaaSエラー
	//==============
	private void Error( mBaaSManager.eError err )
	{
		string s = string.Empty;
		// Only network errors offer retry. Other errors show a warning, except a login conflict
		// during a system reset, which shows nothing.
		if( err == mBaaSManager.eError.Network ){
			m_msg.RetryOn( "サーバーと通信できません" );
			m_retry = true;
			return;
		}
		m_retry = false;
		if( err == mBaaSManager.eError.Conflict ){
			// 終了中なら無視
			if( SystemTimer.Instance.IsReset() ) return;
			s = "同じプレイヤーが別のデバイスでログインしています\nアプリを再起動してください";
		}else{
			s = "システムエラーが発生しました";
		}
		m_msg.WOn( s, true, false, string.Empty, true );
	}

	//==================
	// カードパックを開く
	//==================
	public void NextCardPack()
	{
		// 次のカードパックを開く
		if( ++m_packIdx >= m_cnt ){
			// 通常へ
			m_phase = ePhase.None;
			// カードリストを更新する
			m_tc.UpdateCards();
			// タブのロックを解除する
			EnableJump(true);
		}else{
			// Example with m_cnt 3: the calls after packs 0 and 1 set up packs 1 and 2; the third
			// call reaches 3 and returns to idle.
			m_cardPack.Setup( m_packIdx );
		}
	}
	//================
	// カード全開表示へ
	//================
	public void SkipCardPack()
	{
		// Shows every pack at once; the phase stays CardPack until EndCardPack is called.
		m_cardPackView.Setup( PlayerData.Instance.GetCardPack2() );
		// タブのロックを解除する
		EnableJump(true);
	}

	//==================
	// 全開表示を閉じる
	//==================
	public void EndCardPack()
	{
		// 通常へ
		m_phase = ePhase.None;
		// カードリストを更新する
		m_tc.UpdateCards();
		// タブのロックを解除する
		EnableJump(true);
	}

	//==============
	// カード終了時
	//==============
	public void EndCard()
	{
		// 通常へ
		m_phase = ePhase.None;
		// カードリストを更新する
		m_tc.UpdateCards();
		// タブのロックを解除する
		EnableJump(true);
	}

	//========
	// アクティブ
	//========
	void OnApplicationPause( bool isPause )
	{
		// Makes the rule button usable again after the app resumes, since OnRuleClick disables it
		// when it opens the page.
		if( !isPause ){
			// ボタンリセット
			GameMode.ResetButton( m_rule );
		}
	}

	//===============
	// タブ移動許可
	//===============
	private void EnableJump( bool ena )
	{
		// Stores the request so the end of Update can restore it, then applies it.
		m_enableJump = ena;
		_EnableJump( ena );
	}
	private void _EnableJump( bool ena )
	{
		m_tc.EnableJump(ena);
		m_record.interactable = ena;
		// Freeze only affects the rule button; the tabs and the record button follow the request.
		if( GameMode.Instance.IsFreeze() ){
			ena = false;
		}
		m_rule.interactable = ena;
	}

	//========
	// 初回時
	//========
	private void FirstUpdate()
	{
		// タブのモードをセットする
		m_tc.SetMode( TabPanelController.eMode.Shop );
	}

	//========
	// Purchaser セットアップ
	//========
	private void SetupPurchaser()
	{
		// The store list is rebuilt on every call. An entry failing IsValid() stops the shop,
		// while one failing IsValid(false) is only skipped.
		SortedList<int, ShopData> list = m_shopList.GetList();
		
		// 有効な項目を商用かどうかで分ける
		IList<ShopData> sl = list.Values;
		m_storeList.Clear();
		for( int i = 0;i< sl.Count;i++ ){
			ShopData sd = sl[i];
			if( !sd.IsValid() ){ SetCheat(); return; }
			// ストア購入か？
			if( !sd.IsValid(false) ) continue;
			if( sd.IsStore() ){
				m_storeList.Add( sd );
			}
		}
		
		// 成功している場合はもう設定後
		// Initialize()が行われていない場合はセットアップを行う
		if( Purchaser.Instance.IsInitialized() ) return;
		
		// 商品設定初期化
		Purchaser.s_consumableProducts = new Purchaser.PurchaseProduct[m_storeList.Count];
		for( int i = 0;i < m_storeList.Count;i++ ){
			ShopData sd = m_storeList[i];
			string google = sd.GetGoogle();
			string apple = sd.GetApple();
			// The Google ID is passed as the first, second and fourth argument and the Apple ID as
			// the third; SearchShopItem matches purchases against the Google ID.
			Purchaser.s_consumableProducts[i] = new Purchaser.PurchaseProduct( google, google, apple, google );
		}
	}

	//========
	// チート
	//========
	public void SetCheat()
	{
		// Stops the phase machine and requests a quit.
		m_cheat = true;
		GameMode.Instance.SetQuit( GameMode.eQuit.Pre );
	}

	//========
	// 終了時
	//========
	void OnDestroy()
	{
		// Undoes each registration made in Awake and Start.
		GameMode.Instance.SetMessagePanel( null );
		// 購入イベント解除
		Purchaser.Instance.RemoveListener(new UnityEngine.Events.UnityAction<UnityEngine.Purchasing.Product>(OnSuccess),new UnityEngine.Events.UnityAction<UnityEngine.Purchasing.Product,UnityEngine.Purchasing.PurchaseFailureReason>(OnFailure));

		// 保存イベント解除
		mBaaSAgent.Instance.RemoveListener( OnSaved );

		GameMode.Instance.SetNetError( null );
	}

	//============
	// ショップ検索
	//============
	private ShopData SearchShopItem( string id )
	{
		// Linear search that matches only the Google ID and returns the first match, or null if
		// none matches.
		for( int i = 0;i < m_storeList.Count;i++ ){
			ShopData sd = m_storeList[i];
			if( id == sd.GetGoogle() ){
				return sd;
			}
		}
		return null;
	}
	
	//==========
	// ストア購入
	//==========
	private void BuyStore()
	{
		// ストア購入なので記録は変わっている
		m_storeDirty = true;
		
		// 購入情報をメッセージに追加してチケットを使ったことを通知する
		UnityEngine.Purchasing.Product product = m_pendings2[m_idx];
		// A product that matches nothing shows no message, so the BuyStore phase moves on next
		// frame.
		ShopData data = SearchShopItem( product.definition.id );
		if( data != null ){
			// 購入対象が見つかった
			string s = data.GetName() + "を購入しました";
			// 購入メッセージ表示
			m_msg.On( s, true, false, string.Empty, true );
		}
	}

	//==============
	// 購入履歴保存
	//==============
	private void SetHistory()
	{
		UnityEngine.Purchasing.Product product = m_pendings2[m_idx];
		// The record holds the product ID and the current system time down to the minute. The save
		// itself happens in the SaveHistory phase.
		DateTime now = SystemTimer.Instance.Now();
		m_obj = m_mbaas.CreateData( PlayerData.Instance.GetRecordBucketName(), false/*chunk*/ );
		m_obj["defid"] = product.definition.id;
		m_obj["year"] = now.Year;
		m_obj["month"] = now.Month;
		m_obj["day"] = now.Day;
		m_obj["hour"] = now.Hour;
		m_obj["minute"] = now.Minute;
		m_obj["android"] = true;
		m_phase = ePhase.SaveHistory;
	}

	//==========
	// 保存完了
	//==========
	private void OnSaved()
	{
		// Called when the save requested in the idle phase completes. It confirms every applied
		// purchase with the store and then starts writing the history records; with no applied
		// purchases it does nothing.
		if( m_pendings2.Count > 0 ){
			for( int i = 0;i < m_pendings2.Count;i++ ){
				Purchaser.Instance.ConfirmPendingPurchase( m_pendings2[i] );
			}
			m_idx = 0;
			SetHistory();
			m_retryCnt = 0;
		}
	}

	//========
	// 今から購入
	//========
	public void Purchase()
	{
		// タブをロックする
		EnableJump(false);
		// Locks the tabs before the scroll view starts the purchase.
		m_sc.Purchase();
	}

	//==========
	// 購入を終える
	//==========
	private void EndPurchase()
	{
		// For a card or card pack the tabs stay locked until its display ends.
		if( !m_isCardPack && !IsCard() ){
			// タブのロックを解除する
			EnableJump(true);
		}
		m_sc.EndPurchase();
	}

	//======
	// カード？
	//======
	private bool IsCard()
	{
		// OnSuccess, OnFailure and On set -1, which counts as no card.
		return m_card > 0;
	}

	//========
	// 購入へ
	//========
	public void Buy( string s, bool cardPack, bool onetime, bool rare, int cardId, bool newCard )
	{
		m_newCard = newCard;
		m_card = cardId;
		m_isCardPack = cardPack;
		// A card or card pack keeps the tabs locked through the whole purchase and display.
		if( m_isCardPack || IsCard() ){
			// タブのロックをかける
			EnableJump(false);
		}
		m_phase = ePhase.StartBuy;
		m_retryCnt = 0;
		m_buyMsg = s;
		m_header.UpdateAll();
		
		// One-time items are rebuilt so the list shows what is now bought.
		if( onetime ){
			m_sc.SetupShop( m_shopList, this, m_tc );
		}
	}
	
	//========
	// カード使用
	//========
	public void UpdateCard()
	{
		// The shop stops if the scroll view cannot update the card.
		if( !m_sc.UpdateCard() ) SetCheat();
	}
	
	//========
	// メッセージを設定する
	//========
	public void On( string s )
	{
		// Reuses the Buy phase to show a warning, with no card or pack afterwards.
		m_card = -1;
		m_isCardPack = false;
		m_phase = ePhase.Buy;
		// 購入メッセージ表示
		m_msg.WOn( s, true, false, string.Empty, true );
	}
	
	//==========
	// ネット未接続メッセージ
	//==========
	public void NotNet()
	{
		// Remembers the current phase so that retry resumes it.
		m_rphase = m_phase;
		m_phase = ePhase.NotNet;
		m_msg.RetryOn( "サーバーとの通信ができません\n通信環境を整えてください" );
		m_retry = true;
	}

	//========
	// 終了開始
	//========
	private void Quit()
	{
		// Waits in WaitQuit after GameMode is told to finish quitting.
		m_phase = ePhase.WaitQuit;
		GameMode.Instance.SetQuitEnd();
	}
	
	//========
	// 購入成功
	//========
	private void OnSuccess(UnityEngine.Purchasing.Product product)
	{
		// Only records the purchase; the idle phase applies it. Callbacks without a transaction ID
		// are ignored.
		if( product.transactionID != null ){
			m_pendings[product.transactionID] = product;
			m_isCardPack = false;
			m_card = -1;
		}
	}
	
	//========
	// 購入失敗
	//========
	private void OnFailure(UnityEngine.Purchasing.Product product, UnityEngine.Purchasing.PurchaseFailureReason reason) {
		switch( reason ){
		case UnityEngine.Purchasing.PurchaseFailureReason.SignatureInvalid:
			{
				// 不正なレシート
				m_msg.WOn( "不正なレシートのため購入できませんでした", true, false, string.Empty, true );
			}
			break;
		case UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled:
			{
				// 自分でやめた
				m_msg.WOn( "購入しませんでした", true, false, string.Empty, true );
			}
			break;
		case UnityEngine.Purchasing.PurchaseFailureReason.ProductUnavailable:
			{
				// 購入失敗
				if( m_ic != null ) m_ic.Disable();
				m_msg.WOn( "購入できませんでした", true, false, string.Empty, true );
			}
			break;
		default:
			m_msg.WOn( "購入できませんでした", true, false, string.Empty, true );
			break;
		}
		// With no card and no pack, the Buy phase unlocks the tabs and returns to idle once the
		// message closes.
		m_phase = ePhase.Buy;
		m_isCardPack = false;
		m_card = -1;
	}

	//================
	// ルールボタン選択
	//================
	private void OnRuleClick()
	{
		// Ignored while frozen or while the tab controller has events disabled.
		if( GameMode.Instance.IsFreeze() ) return;
		if( m_tc.IsEventDisable() ) return;
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK );
		// URLを開き、ルールページを表示する
		GameMode.Instance.OpenURL( "https://haniworld.ixlavio.com/terms-of-service/" );
		// ボタンを一時使用不可にする
		m_rule.interactable = false;
	}

	//========================
	// 記録ボタン
	//========================
	private void OnRecordClick()
	{
		if( GameMode.Instance.IsFreeze() ) return;
		if( m_tc.IsEventDisable() ) return;
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK );
		m_shopPanel.SetActive( false );
		// 記録パネルを表示する
		m_recordPanel.On( m_storeDirty );
		// The record panel reloads only if a store purchase happened since it last opened.
		m_storeDirty = false;
	}

	//============
	// ページ表示
	//============
	public void On()
	{
		// Shows the shop panel again, for example after the record panel has hidden it.
		m_shopPanel.SetActive( true );
	}
}

//-----------------------------------------------------
// ショップにおけるカード表示パネル
//-----------------------------------------------------
public class ShopCardPanelController : LanguageBehaviour
{
	private CardInBook			m_card			= null;		// カード本体

	private Button				m_ok			= null;
	private Shop				m_shop			= null;

	//========
	// 初期化
	//========
	private void Awake()
	{
		// Both lookups run in Awake so that On can set the card even when Shop calls it before
		// this panel has been active.
		m_card = transform.Find( "ShopCardAnim/BookCardPanel3" ).GetComponent<CardInBook>();
		m_ok = transform.Find( "OkButton" ).GetComponent<Button>();
		m_ok.onClick.AddListener( () => { OnOkClick(); });
	}

	//========
	// カードをセットして有効にする
	//========
	public void On( Card c, Shop shop, bool newCard )
	{
		m_shop = shop;
		this.gameObject.SetActive( true );
		// A new card is shown with different SetCard arguments from one already owned.
		if( newCard ){
			m_card.SetCard( c, true, 0, true );
		}else{
			m_card.SetCard( c, true, -1, false );
		}
		SoundManager.SePlay( SoundId.SN_cardpack_open );
	}

	//==========
	// 非表示にする
	//==========
	public void Off()
	{
		this.gameObject.SetActive( false );
	}

	//==============
	// OKボタン選択
	//==============
	private void OnOkClick()
	{
		if( GameMode.Instance.IsFreeze() ) return;
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK );

		// The panel is hidden before Shop returns to idle and unlocks the tabs.
		Off();
		m_shop.EndCard();
	}
}
