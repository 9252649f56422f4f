/*
 * Runs the login scene as a state machine that advances one phase per frame in Update. Each
 * network step starts a request on the shared mBaaSManager, and the next phase polls IsExec and
 * IsSuccess until it finishes. New players register, create and upload their data; returning
 * players log in and load their saved object. Both paths then fetch match settings, news, ranking
 * counts, bonuses and gifts, save, and hand off to the next scene through ToGame. Most requests
 * retry three times before an error phase asks the player to retry or quit, while m_phase,
 * m_retryCnt and the progress fields are shared by every phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using NCMB;

public class Login : LanguageBehaviour {
	/// <summary>
	/// Only element 0 is read, as the title image in Awake, so the array must hold at least one
	/// sprite.
	/// </summary>
	[SerializeField]
	Sprite[]	m_imageList;

	/// <summary>
	/// Native entry points in the "cd" library. Each takes the shared MHSet by reference: MCRS runs
	/// in ExecInit before the Login query, and MCH runs in WaitLogin after the query succeeds.
	/// </summary>
	[DllImport("cd")]
	extern static void MCH(ref Cryptograph.MHSet ss);
	[DllImport("cd")]
	extern static void MCRS(ref Cryptograph.MHSet ss);
	/// <summary>
	/// Shared by both native calls. ExecInit empties both strings before MCRS and then sends m_f as
	/// a query value. WaitLogin fills m_h from the server's "pass" field and m_f with
	/// Application.dataPath before MCH.
	/// </summary>
	Cryptograph.MHSet m_hset;

	/// <summary>
	/// Phases are listed roughly in flow order, followed by terminal and error phases. Each error
	/// phase has an Update case that sends the player back to the start phase of its failed
	/// request.
	/// </summary>
	private enum ePhase {
		CheckmBaaS,
		WaitTimer,
		CheckMaintenance,
		WaitMaintenance,
		InitLogin,
		WaitLogin,
		LogOut,
		StartSignIn,
		SignIn,
		StartLogIn,
		LogIn,
		Announce,
		InputName,
		SavePrefs,
		CreateData,
		WaitCreateData,
		SetPlayerData,
		WaitPlayerData,
		SetPlayerDataRec,
		WaitPlayerDataRec,
		StartGifts,
		WaitGifts,
		CheckRanking,
		ConfirmRanking,
		WaitConfirmRanking,
		ConfirmPresents,
		ReadNews,
		WaitNews,
		GetRankingExp,
		WaitRankingExp,
		GetLastRank,
		StartGetLastRank,
		WaitLastRankFind,
		GetLastRankF,
		WaitLastRank,
		GetRank,
		StartGetRank,
		WaitRank,
		SavePlayerData,
		GetBackUp,
		WaitBackUp,
		StartSaveBackUp,
		WaitSaveBackUp,
		StartSaveData,
		SaveData,
		StartGetData,
		GetData,
		FindData,
		ApplyData,
		StartMatch,
		GetMatch,
		StartBonus,
		GetBonus,
		GpMsg,
		NewBlock,
		ToGame,
		FirstTime,

		WaitQuit,
		Maintenance,

		MaintenanceError,
		InitLoginError,
		DataError,
		SignInError,
		CreateDataError,
		SetPlayerDataError,
		SetPlayerDataRecError,
		TimerError,
		GetMatchError,
		GetBonusError,
		ReadNewsError,
		LastRankFindError,
		LastRankError,
		RankError,
		WaitBackUpError,
		SaveBackUpError,
		SaveDataError,
		LogInError,
		GetDataError,
		FindDataError,
		SaveError,
		NetworkError,
		UserError,
		ConfirmRankError,
		RankingExpError,
		CheckPackage
	}

	/// <summary>
	/// m_rphase remembers the phase that found the network unreachable, so NetworkError can resume
	/// there after the player chooses retry.
	/// </summary>
	private ePhase			m_phase;
	private ePhase			m_rphase;
	private mBaaSManager	m_mbaas;
	private Preferences		m_prefs;

	/// <summary>
	/// The account credentials. SignIn generates them for a new player, and LogOut reads them from
	/// Preferences for a returning one. SavePrefs stores them only on the new-player path.
	/// </summary>
	private string	m_name;
	private string	m_password;
	/// <summary>
	/// Taken from the name input panel on sign-in, or from the server in FindData.
	/// </summary>
	private string	m_displayName;

	private InputName		m_input;
	private MessagePanel	m_msg;
	/// <summary>
	/// Counts consecutive failures of the current request. Every Wait phase moves to its error
	/// phase on the third failure, and the count is reset whenever a new step begins.
	/// </summary>
	private int				m_retryCnt;

	/// <summary>
	/// m_per is the displayed progress from 0 to 100. Phases raise the window [m_baseP, m_perMax)
	/// as milestones pass: 30, 50, 60, then 80 for new players or 70 for returning ones, then 100.
	/// </summary>
	private float				m_per;
	private int					m_perMax;
	private int					m_baseP;
	private ProgressBarController	m_progBar;

	/// <summary>
	/// True once StartLogIn has issued a login request, marking the returning-player path. This
	/// choice drives SavePrefs, SaveData and the scene picked in ToGame, and InputName resets it to
	/// false.
	/// </summary>
	private bool	m_login;
	/// <summary>
	/// While true, Update returns right after fetching the singletons, which freezes the state
	/// machine. PlayerData and ResourceManager calls set it through out parameters, and CheckBonus
	/// sets it when its checks fail.
	/// </summary>
	private bool	m_cheat;
	/// <summary>
	/// The result of CheckBonus. When true, the login bonus lookup runs before gifts.
	/// </summary>
	private bool	m_bonus;
	private PresentController	m_pc;
	/// <summary>
	/// m_block, m_rankName and m_rankPt are the inputs to ExecGetRank. SetupBlockName builds the
	/// table name from m_block, so m_block must be set first.
	/// </summary>
	private int		m_block;
	private string	m_rankName;
	private int		m_rankPt;
	/// <summary>
	/// Both come from PlayerData.SetLoginTime inside CheckBonus. m_first makes a logged-in player
	/// go through the backup phases, and m_newBlock makes CheckNewBlock show the new-class message.
	/// </summary>
	private bool	m_first;
	private bool	m_newBlock;
	/// <summary>
	/// A list owned by ResourceManager. ReadNews clears it and WaitNews refills it, so other code
	/// that holds it sees the fresh news.
	/// </summary>
	private SortedList<NewsData, NewsData>	m_newsObjs;
	private NCMBObject	m_obj;
	private NCMBObject	m_backUpObj;
	/// <summary>
	/// The ranking multiplier table name, "Exp" followed by the month; for example, month 4 gives
	/// "Exp4".
	/// </summary>
	private string	m_rankingExp;

	private NetError	m_net;
	/// <summary>
	/// Set when a displayed news item is both forced and new. ToGame then sends a logged-in player
	/// to the Announce scene instead of the saved one.
	/// </summary>
	private bool		m_forceNews;
	private Text		m_version;
	/// <summary>
	/// Records whether the last error message offered a retry. IsAbort asks the panel only when
	/// this is true.
	/// </summary>
	private bool		m_retry;

	// Use this for initialization
	void Awake () {
		// Child objects are found by fixed paths. If a path is missing, Find returns null and the
		// GetComponent call throws.
		Image img = transform.Find("MainPanel/Titleimage").GetComponent<Image>();
		img.sprite = m_imageList[0];

		m_version = transform.Find ("MainPanel/version").GetComponent<Text> ();
		m_version.text = "Version " + Application.version;

		m_input = transform.Find("InputNamePanel").GetComponent<InputName>();
		m_msg = transform.Find("MessagePanel").GetComponent<MessagePanel>();
		m_progBar = transform.Find("MainPanel/ProgressBarBg").GetComponent<ProgressBarController>();
		m_pc = transform.Find("PresentPanel").GetComponent<PresentController>();
		// Registers the panel with GameMode; OnDestroy clears this registration again.
		GameMode.Instance.SetMessagePanel(m_msg);

		m_net = transform.Find("lost_wave").GetComponent<NetError>();
	}

	// Use this for initialization
	void Start () {
		// Resets the progress window to [0, 30), so the bar can creep up to 29 before the first
		// milestone.
		mBaaSManager.ClearUser();
		GameMode.Instance.SetNetError(m_net);
		m_per = 0.0f;
		m_baseP = 0;
		m_perMax = 30;
		m_login = false;
		m_first = false;
		m_newBlock = false;

		m_pc.Off();

		// CheckPackage only waits for the message panel to close and then quits. Both rejection
		// branches below therefore end the app once the player dismisses their message.
		m_phase = ePhase.CheckPackage;
		bool fFirst;
		// A true result blocks the device, and a false result with fFirst false reports a tampered
		// app. Only a false result with fFirst true lets the login continue to CheckmBaaS.
		if (Package.CheckInstalledPackage(out fFirst)) {
			m_msg.WOn("お使いのデバイスが正規の状態でないので\nアプリを起動できません", true, false, string.Empty, true);
			m_phase = ePhase.CheckPackage;
		} else if (!fFirst) {
			m_msg.WOn("アプリが改竄されています\nアプリを中断します", true, false, string.Empty, true);
			m_phase = ePhase.CheckPackage;
		} else {
			m_phase = ePhase.CheckmBaaS;
		}

		// If ScrollRect.GetVersion returns anything other than this exact string, GameMode is told
		// to end. The phase chosen above is left unchanged.
		if (ScrollRect.GetVersion () != "5.5.c1") {
			GameMode.Instance.SetQuitEnd ();
		}
	}

	// Update is called once per frame
	void Update () {
		// The singletons are fetched lazily and re-checked every frame until both are non-null.
		if (m_mbaas == null) {
			m_mbaas = mBaaSManager.Instance;
		}
		if (m_prefs == null) {
			m_prefs = Preferences.Instance;
		}

		if (m_cheat) {
			return;
		}

		// Each case does at most one step per frame. When a Start phase's request call returns
		// false, the phase stays the same, so the call is tried again on the next frame.
		switch(m_phase) {
		case ePhase.CheckPackage:
			if(!m_msg.IsOn()) {
				Quit();
			}
			break;
		case ePhase.CheckmBaaS:
			// Waits until the manager is unlocked. IsSuccess(true) and Reset then clear any
			// earlier result before the system timer starts.
			if(!m_mbaas.IsLock()) {
				m_mbaas.IsSuccess(true);
				m_mbaas.Reset();
				if(mBaaSManager.Reachable()) {
					SystemTimer.Instance.Go();
					m_phase = ePhase.WaitTimer;
				} else {
					NotReachable();
				}
			}
			break;
		case ePhase.WaitTimer:
			if(SystemTimer.Instance.IsReady()) {
				m_phase = ePhase.CheckMaintenance;
				m_retryCnt = 0;
			} else if(SystemTimer.Instance.IsError()) {
				m_net.On(mBaaSManager.eError.Network);

				m_phase = ePhase.TimerError;
				m_msg.RetryOn("サーバーと通信できません");
				m_retry = true;
			}
			break;
		case ePhase.CheckMaintenance:
			if(mBaaSManager.Reachable()) {
				// The pattern for every request phase: check reachability, start the request, and
				// move to the matching Wait phase only if the request began.
				if(m_mbaas.GetObjects(PlayerData.Instance.GetMaintenanceBucketName(), 1000, 0)) {
					m_phase = ePhase.WaitMaintenance;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitMaintenance:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					NCMBObject	obj = m_mbaas.GetFirstObject();
					int mainte = mBaaSManager.GetInt(obj, "mainte", 0);
					// A positive "mainte" value defers to GameMode.CheckMaintenance. Otherwise
					// CheckVersion may force an update, sending the player to the server's
					// "appLink".
					if(mainte > 0) {
						if(GameMode.Instance.CheckMaintenance(obj)) {
							m_phase = ePhase.Maintenance;
							m_msg.WOn("現在、メンテナンスを行っています\nご迷惑をおかけしますが、作業完了をお待ちください", true, false, GameMode.Instance.GetLink(), true);
						} else {
							m_phase = ePhase.InitLogin;
							m_retryCnt = 0;
							// Milestone: the old cap becomes the floor, so the window moves from
							// [0, 30) to [30, 50).
							m_baseP = m_perMax;
							m_perMax = 50;
						}
					} else if(GameMode.Instance.CheckVersion(obj)) {
						string dlURL =  mBaaSManager.GetString(obj, "appLink");
						m_phase = ePhase.Maintenance;
						m_msg.WOn("アプリの最新バージョンが公開されました\nGoogle Playストアで最新バージョンに更新してください", true, false, dlURL, false);
					} else {
						m_phase = ePhase.InitLogin;
						m_retryCnt = 0;
						m_baseP = m_perMax;
						m_perMax = 50;
					}
				} else {
					m_net.On(m_mbaas.GetResult());

					// The shared retry rule. For example, the first failure goes back to
					// CheckMaintenance, the second does the same, and the third moves to
					// MaintenanceError and shows the message from Error.
					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.MaintenanceError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.CheckMaintenance;
					}
				}
			}
			break;
		case ePhase.InitLogin:
			if(mBaaSManager.Reachable()) {
				if(ExecInit()) {
					m_phase = ePhase.WaitLogin;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitLogin:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					NCMBObject	obj = m_mbaas.GetFirstObject();
					// A successful query that returns no object is treated as a hard error at
					// once, without retries.
					if(obj != null) {
						string name = mBaaSManager.GetString(obj, "pass");

						m_hset.m_h = name;
						m_hset.m_f = Application.dataPath;
						MCH(ref m_hset);

						m_phase = ePhase.LogOut;
						m_baseP = m_perMax;
						m_perMax = 60;
					} else {
						m_phase = ePhase.InitLoginError;
						Error(m_mbaas.GetResult());
					}
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.InitLoginError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.InitLogin;
					}
				}
			}
			break;
		case ePhase.LogOut:
			// Despite its name, this phase only chooses between the new and returning paths, based
			// on whether a name is stored.
			m_name = m_prefs.GetName();
			if(string.IsNullOrEmpty(m_name)) {
				bool fFirst;
				// If IsOK is true, a purchase notice is shown and then name input. If it is false
				// with fFirst set, a tamper message is shown; otherwise the player is asked
				// whether to reset corrupted data.
				if(m_prefs.IsOK(out fFirst)) {
					m_msg.On("「激突！ハニワールド」は\n無料で最後まで遊べますが\n一部のアイテムは有料です\n未成年の方は有料アイテムの購入に\n保護者の同意が必要です", true, false, string.Empty, true);
					m_phase = ePhase.Announce;
				} else if(fFirst) {
					m_phase = ePhase.UserError;
					m_msg.WOn("アプリが改竄されています\nアプリを中断します", true, false, string.Empty, true);
				} else {
					m_phase = ePhase.DataError;
					m_msg.WOn("プレイヤーデータが壊れています\nプレイヤーデータを初期化しますか？", true, true, string.Empty, true);
				}
			} else {
				m_password = m_prefs.GetPassword();
				m_phase = ePhase.StartLogIn;
				m_retryCnt = 0;
			}
			break;
		case ePhase.Announce:
			if(!m_msg.IsOn()) {
				m_phase = ePhase.InputName;
				m_input.On();
			}
			break;
		case ePhase.InputName:
			// Clearing m_login makes SavePrefs write the new credentials to Preferences.
			m_login =false;
			// Both the finished input and an initialized PlayerData are needed, because the next
			// successful sign-in calls PlayerData.InitData.
			if(m_input.IsInputEnd() && PlayerData.Instance.IsInitialized()) {
				m_displayName = m_input.GetName();
				m_retryCnt = 0;
				m_phase = ePhase.StartSignIn;
			}
			break;
		case ePhase.StartSignIn:
			if(mBaaSManager.Reachable()) {
				if(SignIn()) {
					m_phase = ePhase.SignIn;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.SignIn:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					// After registering, the session is initialized and a fresh user object is
					// created in the user bucket. PlayerData.Get then fills that object and
					// reports a cheat result in m_cheat.
					m_mbaas.InitUser();
					PlayerData.Instance.InitData(m_displayName);
					PlayerData.Instance.SetId(m_mbaas.GetUserID());
					m_obj = m_mbaas.CreateData(PlayerData.Instance.GetUserBucketName(), false);
					if(PlayerData.Instance.Get(m_obj, out m_cheat)) {
						m_phase = ePhase.CreateData;
						m_retryCnt = 0;
					} else {
						m_phase = ePhase.WaitQuit;
						GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
					}
				} else if(m_mbaas.GetResult() == mBaaSManager.eError.Conflict) {
					m_net.Off();
					m_phase = ePhase.StartSignIn;
					m_retryCnt = 0;
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.SignInError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.StartSignIn;
					}
				}
			}
			break;
		case ePhase.CreateData:
			if(mBaaSManager.Reachable()) {
				if(m_mbaas.SaveData(m_obj)) {
					m_phase = ePhase.WaitCreateData;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitCreateData:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					// The object is registered with the manager only after the server has accepted
					// the first save.
					m_mbaas.SetUserObject(m_obj);	// Important!!!
					m_phase = ePhase.SetPlayerData;
					m_retryCnt = 0;
				}else if(m_mbaas.GetResult() == mBaaSManager.eError.Cheat) {
					m_net.Off();
					m_phase = ePhase.UserError;
					m_msg.WOn("アプリが改竄されています\nアプリを中断します", true, false, string.Empty, true);
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.CreateDataError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.CreateData;
					}
				}
			}
			break;
		case ePhase.SetPlayerData:
			if(mBaaSManager.Reachable()) {
				if(m_mbaas.SetPlayerData(m_obj)) {
					m_phase = ePhase.WaitPlayerData;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitPlayerData:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					// On the new-player path the window becomes [60, 80) before the shared match
					// step.
					m_baseP = m_perMax;
					m_perMax = 80;
					m_phase = ePhase.StartMatch;
					m_retryCnt = 0;
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.SetPlayerDataError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.SetPlayerData;
					}
				}
			}
			break;
		case ePhase.StartMatch:
			if(mBaaSManager.Reachable()) {
				if(m_mbaas.GetObjects("Match", 1000, 0)) {
					m_phase = ePhase.GetMatch;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.GetMatch:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					NCMBObject	obj = m_mbaas.GetFirstObject();
					// A successful query with no Match object counts as an error right away.
					if(obj != null) {
						PlayerData.Instance.SetMatch(obj);
						m_phase = ePhase.ReadNews;
						m_retryCnt = 0;
					} else {
						m_phase = ePhase.GetMatchError;
						Error(m_mbaas.GetResult());
					}
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.GetMatchError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.StartMatch;
					}
				}
			}
			break;
		case ePhase.ReadNews:
			if(mBaaSManager.Reachable()) {
				if(m_mbaas.GetObjects("Announce", 1000, 0)) {
					// The shared news list is cleared only after the request has started, so a
					// retried start does not clear it twice.
					m_newsObjs = ResourceManager.Instance.GetNewsList();
					m_newsObjs.Clear();

					m_phase = ePhase.WaitNews;
					m_forceNews = false;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitNews:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					// Display windows are compared against SystemTimer's time converted to UTC,
					// not against the raw device clock.
					DateTime now = SystemTimer.Instance.Now().ToUniversalTime();
					int fAnnounce = PlayerData.Instance.GetAnnounce();
					int fNewAnnounce = PlayerData.Instance.GetNewPlayerAnnounce();
					List<NCMBObject> objs = m_mbaas.GetObjects();
					foreach(NCMBObject obj in objs) {
						NewsData news = new NewsData(obj, fAnnounce, fNewAnnounce);
						if(news.IsValid()) {
							// SortedList.Add throws if an equal key is already present, so the
							// order NewsData compares by must set duplicate news apart.
							m_newsObjs.Add(news, news);
							if(news.IsDisp(now)) {
								if(news.IsForce() && news.IsNew()) {
									m_forceNews = true;
								}
								PlayerData.Instance.SetNewAnnounce(news.GetId());
							}
						}
					}

					// CheckBonus also sets m_first and m_newBlock. If its checks fail it sets
					// m_cheat, which the next line turns into a quit.
					m_bonus = CheckBonus();
					if(m_cheat) {
						m_phase = ePhase.WaitQuit;
						GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
					} else {
						m_rankingExp ="Exp" + PlayerData.Instance.GetMonth().ToString();
						m_phase = ePhase.GetRankingExp;
						m_retryCnt = 0;
					}
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.ReadNewsError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.ReadNews;
					}
				}
			}
			break;
		case ePhase.GetRankingExp:
			if(mBaaSManager.Reachable()) {
				// Looks up the multiplier table by the current day. Whether a row is found is
				// handled in WaitRankingExp.
				if(m_mbaas.FindData(m_rankingExp, "day", PlayerData.Instance.GetDay())) {
					m_phase = ePhase.WaitRankingExp;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitRankingExp:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					NCMBObject obj = m_mbaas.GetFirstObject();
					// If no row exists for the day, the multiplier defaults to 1.
					int times = 1;
					if(obj != null) {
						times = mBaaSManager.GetInt(obj, "times", 1);
					}
					PlayerData.Instance.SetRankingExp(times);
					m_phase = ePhase.GetLastRank;
					m_retryCnt = 0;
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.RankingExpError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.GetRankingExp;
					}
				}
			}
			break;
		case ePhase.GetLastRank:
			m_block = PlayerData.Instance.GetLastRankBlock();
			if(m_block >= 0) {	// 前月ランクあり
				// Passing true builds the table name for the previous month.
				SetupBlockName(true);
				m_retryCnt = 0;
				m_phase = ePhase.StartGetLastRank;
			} else {
				m_phase = ePhase.GetRank;
				m_retryCnt = 0;
			}
			break;
		case ePhase.StartGetLastRank:
			if(mBaaSManager.Reachable()) {
				if(m_mbaas.FindDataWithId(m_rankName)) {
					m_phase = ePhase.WaitLastRankFind;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitLastRankFind:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					List<NCMBObject>	objs = m_mbaas.GetObjects();
					// If no record is found for last month, it is cleared through ResetLastRank,
					// and the flow continues to the current rank only if that succeeds.
					if(objs == null || objs.Count < 1) {
						if(PlayerData.Instance.ResetLastRank()) {
							m_phase = ePhase.GetRank;
							m_retryCnt = 0;
						} else {
							m_phase = ePhase.WaitQuit;
							GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
						}
					} else {
						NCMBObject obj = objs[0];
						// The stored score defaults to 0 when the field is missing. It becomes
						// m_rankPt for the count in GetLastRankF.
						m_rankPt = mBaaSManager.GetInt(obj, "score", 0);
						if (PlayerData.Instance.SetLastRankPoint(m_rankPt)) {
							m_phase = ePhase.GetLastRankF;
							m_retryCnt = 0;
						} else {
							// 不正判定
							m_phase = ePhase.WaitQuit;
							GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
						}
					}
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.LastRankFindError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.StartGetLastRank;
					}
				}
			}
			break;
		case ePhase.GetLastRankF:
			if(mBaaSManager.Reachable()) {
				if(ExecGetRank()) {
					m_phase = ePhase.WaitLastRank;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitLastRank:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					// The count returned by CountData plus one is taken as the rank; for example,
					// a count of 4 gives rank 5.
					int rank = m_mbaas.GetCount() + 1;
					if (PlayerData.Instance.SetLastRank(rank)) {
						m_phase = ePhase.GetRank;
						m_retryCnt = 0;
					} else {
						// 不正判定
						m_cheat = true;
						m_phase = ePhase.WaitQuit;
						GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
					}
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.LastRankError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.GetLastRankF;
					}
				}
			}
			break;
		case ePhase.GetRank:
			m_block = PlayerData.Instance.GetRankBlock();
			SetupBlockName(false);
			m_retryCnt = 0;
			m_phase = ePhase.StartGetRank;
			// m_rankPt is set here, before StartGetRank uses it through ExecGetRank.
			m_rankPt = PlayerData.Instance.GetRankPoint();
			break;
		case ePhase.StartGetRank:
			if(mBaaSManager.Reachable()) {
				if(ExecGetRank()) {
					m_phase = ePhase.WaitRank;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitRank:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					int rank = m_mbaas.GetCount() + 1;
					PlayerData.Instance.SetRank(rank);
					if(m_bonus) {
						m_phase = ePhase.StartBonus;
						m_retryCnt = 0;
					} else {
						m_phase = ePhase.StartGifts;
						m_retryCnt = 0;
					}
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.RankError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.StartGetRank;
					}
				}
			}
			break;
		case ePhase.StartBonus:
			if(mBaaSManager.Reachable()) {
				// The key combines the prefix with the month number; for example, month 11 gives
				// "LoginBonus11".
				string key = "LoginBonus" + PlayerData.Instance.GetMonth();
				if(m_mbaas.FindData(key, "day", PlayerData.Instance.GetDay())) {
					m_phase = ePhase.GetBonus;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.GetBonus:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					List<NCMBObject> objs = m_mbaas.GetObjects();
					foreach(NCMBObject obj in objs) {
						// Stops at the first bonus object that PlayerData accepts, so at most one
						// bonus is received per run.
						if(PlayerData.Instance.ReceiveBonus(obj)) {
							break;
						}
					}
					m_phase = ePhase.StartGifts;
					m_retryCnt = 0;
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.GetBonusError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.StartBonus;
					}
				}
			}
			break;
		case ePhase.StartGifts:
			if(mBaaSManager.Reachable()) {
				if(m_mbaas.GetObjects("Present", 1000, 0)) {
					m_phase = ePhase.WaitGifts;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitGifts:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					int year = PlayerData.Instance.GetYear();
					int mon = PlayerData.Instance.GetMonth();
					int day = PlayerData.Instance.GetDay();
					DateTime c_date = PlayerData.Instance.GetCreateDate();
					List<NCMBObject> objs = m_mbaas.GetObjects();
					int lastGifts = PlayerData.Instance.GetGiftsId();
					foreach(NCMBObject obj in objs) {
						// Each present is offered to PlayerData along with the last received gift
						// id, today's date and the account creation date, and PlayerData decides
						// which apply.
						PlayerData.Instance.ReceiveGift(obj, lastGifts, year, mon, day, c_date);
					}
					m_phase = ePhase.CheckRanking;
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					// Unlike the other steps, gift loading gives up silently after three failures
					// and goes on to the ranking check.
					if(m_retryCnt >= 3) {
						m_phase = ePhase.CheckRanking;
					} else {
						m_phase = ePhase.StartGifts;
					}
				}
			}
			break;
		case ePhase.CheckRanking:
			m_block = PlayerData.Instance.GetLastRankBlock();
			if(m_block >= 0) {	// 前月ランクあり
				if(PlayerData.Instance.NeedRanking()) {
					// The previous month is folded the same way as SetupBlockName(true). For
					// example, month 1 becomes 12, then 0, giving "Rank00" plus the block; month 5
					// becomes 4, then 1, giving "Rank102" for block 2.
					int mon = PlayerData.Instance.GetMonth();
					mon--;
					if(mon < 1) {
						mon = 12;
					}
					mon %= 3;
					m_rankName = "Rank" + mon + "0" + m_block;
					m_phase = ePhase.ConfirmRanking;
					m_retryCnt = 0;
				} else {
					SetupPresents();
				}
			} else {
				SetupPresents();
			}
			break;
		case ePhase.ConfirmRanking:
			if(mBaaSManager.Reachable()) {
				// The count uses the table name with an empty field and 0. The result is read in
				// WaitConfirmRanking.
				if(m_mbaas.CountData(m_rankName, string.Empty, 0)) {
					m_phase = ePhase.WaitConfirmRanking;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitConfirmRanking:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					int count = m_mbaas.GetCount();
					// A count of zero or less skips the reward. A positive count is passed to
					// SetRankingReward, and a false result from it leads to a quit.
					if(count <= 0) {
						SetupPresents();
					} else if(PlayerData.Instance.SetRankingReward(count)) {
						SetupPresents();
					} else {
						// 不正判定
						m_phase = ePhase.WaitQuit;
						GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
					}
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.ConfirmRankError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.ConfirmRanking;
					}
				}
			}
			break;
		case ePhase.ConfirmPresents:
			// Waits until the player closes the present panel opened by SetupPresents.
			if(m_pc.IsOff()) {
				if(PlayerData.Instance.UpdateGifts()) {
					m_phase = ePhase.SavePlayerData;
					m_retryCnt = 0;
				} else {
					// 不正判定
					m_phase = ePhase.WaitQuit;
					GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
				}
			}
			break;
		case ePhase.SavePlayerData:
			// Final milestone: the window becomes [floor, 100), and the bar reaches 100 only in
			// ToGame.
			m_baseP = m_perMax;
			m_perMax = 100;

			if(PlayerData.Instance.CheckAbortGame()) {
				m_phase = ePhase.SavePrefs;
			} else {
				// 不正判定
				m_phase = ePhase.WaitQuit;
				GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
			}
			break;
		case ePhase.SavePrefs:
			// A logged-in player skips the Preferences write. If Get is true the object is
			// uploaded; if it is false without a cheat, nothing is uploaded, and a first login
			// goes straight to the backup step.
			if(m_login) {
				if (PlayerData.Instance.Get(m_obj, out m_cheat)) {
					m_phase = ePhase.StartSaveData;
					m_retryCnt = 0;
				} else {
					if(m_cheat) {
						// 不正判定
						m_phase = ePhase.WaitQuit;
						GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
					} else {
						if(m_first) {
							m_phase = ePhase.GetBackUp;
							m_retryCnt = 0;
						} else {
							CheckNewBlock();
						}
					}
				}
			} else if(m_prefs.Set(m_name, m_password)) {
				if (PlayerData.Instance.Get(m_obj, out m_cheat)) {
					m_phase = ePhase.StartSaveData;
					m_retryCnt = 0;
				} else {
					if(m_cheat) {
						// 不正判定
						m_phase = ePhase.WaitQuit;
						GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
					} else {
						CheckNewBlock();
					}
				}
			} else {
				m_phase = ePhase.SaveError;
				m_msg.WOn("ストレージが不足しています\n空き容量を確保してからお試しください", true, false, string.Empty, true);
			}
			break;
		case ePhase.StartSaveData:
			if(mBaaSManager.Reachable()) {
				if(m_mbaas.SaveData(m_obj)) {
					m_phase = ePhase.SaveData;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.SaveData:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					PlayerData.Instance.Saved();
					// The backup runs only for logged-in players whose CheckBonus set m_first.
					if(m_login && m_first) {
						m_phase = ePhase.GetBackUp;
						m_retryCnt = 0;
					} else {
						CheckNewBlock();
					}
				}else if(m_mbaas.GetResult() == mBaaSManager.eError.Cheat) {
					m_net.Off();
					m_phase = ePhase.UserError;
					m_msg.WOn("アプリが改竄されています\nアプリを中断します", true, false, string.Empty, true);
				} else if(m_mbaas.IsValidUser()) {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.SaveDataError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.StartSaveData;
					}
				} else {
					m_net.Off();
					m_phase = ePhase.UserError;
					Error(m_mbaas.GetResult());
				}
			}
			break;
		case ePhase.GetBackUp:
			if(mBaaSManager.Reachable()) {
				if(m_mbaas.GetObjects(PlayerData.Instance.GetBackUpBucketName(), 1000, 0)) {
					// PlayerData.BackUp is called as soon as the backup request has started.
					PlayerData.Instance.BackUp();
					m_phase = ePhase.WaitBackUp;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitBackUp:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					m_backUpObj = m_mbaas.GetFirstObject();
					// If no backup record exists yet, a new object is created in the backup
					// bucket.
					if(m_backUpObj == null) {
						m_backUpObj = m_mbaas.CreateData(PlayerData.Instance.GetBackUpBucketName(), false);
					}

					// When SetupBackUp returns false, the upload is skipped and the flow goes on
					// to CheckNewBlock.
					if(PlayerData.Instance.SetupBackUp(m_backUpObj)) {
						m_phase = ePhase.StartSaveBackUp;
					} else {
						CheckNewBlock();
					}
					m_retryCnt = 0;
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.WaitBackUpError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.GetBackUp;
					}
				}
			}
			break;
		case ePhase.StartSaveBackUp:
			if(mBaaSManager.Reachable()) {
				if(m_mbaas.SaveData(m_backUpObj)) {
					m_phase = ePhase.WaitSaveBackUp;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitSaveBackUp:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					CheckNewBlock();
				} else if(m_mbaas.GetResult() == mBaaSManager.eError.Cheat) {
					m_net.Off();
					m_phase = ePhase.UserError;
					m_msg.WOn("アプリが改竄されています\nアプリを中断します", true, false, string.Empty, true);
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.SaveBackUpError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.StartSaveBackUp;
					}
				}
			}
			break;
		case ePhase.StartLogIn:
			if(mBaaSManager.Reachable()) {
				if(m_mbaas.LogIn(m_name, m_password)) {
					// m_login is set as soon as the request starts, so everything after this
					// treats the player as returning.
					m_login = true;
					m_phase = ePhase.LogIn;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.LogIn:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					m_mbaas.InitUser();
					m_phase = ePhase.StartGetData;
					m_retryCnt = 0;
				} else if(m_mbaas.IsInvalidUser()) {
					m_net.Off();
					m_phase = ePhase.DataError;
					m_msg.WOn("プレイヤーデータが壊れています\nプレイヤーデータを初期化しますか？", true, true, string.Empty, true);
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.LogInError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.StartLogIn;
					}
				}
			}
			break;
		case ePhase.StartGetData:
			if(mBaaSManager.Reachable()) {
				// Without a link key, the user object is found by id; with one, it is fetched
				// directly by key. The two paths continue in FindData and GetData.
				string key = m_mbaas.GetLinkKey();
				if(string.IsNullOrEmpty(key)) {
					if(m_mbaas.FindDataWithId(PlayerData.Instance.GetUserBucketName())) {
						m_phase = ePhase.FindData;
					}
				} else if(m_mbaas.GetData(PlayerData.Instance.GetUserBucketName(), key)) {
					m_phase = ePhase.GetData;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.GetData:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					m_obj = m_mbaas.GetData();
					if(m_obj == null) {
						m_phase = ePhase.GetDataError;
						Error(m_mbaas.GetResult());
					} else {
						m_mbaas.SetUserObject(m_obj);	// Important!!!
						m_phase = ePhase.ApplyData;
					}
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.GetDataError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.StartGetData;
					}
				}
			}
			break;
		case ePhase.FindData:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					// The display name is read before the object list is checked.
					m_displayName = m_mbaas.GetDisplayName();
					List<NCMBObject> objs = m_mbaas.GetObjects();
					if(objs == null || objs.Count < 1) {
						m_phase = ePhase.DataError;
						m_msg.WOn("データが見つかりません\n初期化しますか？", true, true, string.Empty, true);
					} else {
						m_obj = objs[0];
						m_mbaas.SetUserObject(m_obj);	// Important!!!
						// Objects found by id are pushed back through SetPlayerData before
						// ApplyData, which the direct-key path skips.
						m_phase = ePhase.SetPlayerDataRec;
						m_retryCnt = 0;
					}
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.FindDataError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.StartGetData;
					}
				}
			}
			break;
		case ePhase.SetPlayerDataRec:
			if(mBaaSManager.Reachable()) {
				if(m_mbaas.SetPlayerData(m_obj)) {
					m_phase = ePhase.WaitPlayerDataRec;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitPlayerDataRec:
			if(!m_mbaas.IsExec()) {
				if(m_mbaas.IsSuccess(true)) {
					m_net.Off();
					m_phase = ePhase.ApplyData;
					m_retryCnt = 0;
				} else {
					m_net.On(m_mbaas.GetResult());

					m_retryCnt++;
					if(m_retryCnt >= 3) {
						m_phase = ePhase.SetPlayerDataRecError;
						Error(m_mbaas.GetResult());
					} else {
						m_phase = ePhase.SetPlayerDataRec;
					}
				}
			}
			break;
		case ePhase.ApplyData:
			// Waits until PlayerData is initialized. It then applies the loaded object and runs
			// Recover before the Gp check.
			if(PlayerData.Instance.IsInitialized()) {
				PlayerData.Instance.Set(m_obj);
				PlayerData.Instance.Recover();
				if (PlayerData.Instance.CheckGpMsg(out m_cheat)) {
					m_phase = ePhase.GpMsg;
					m_msg.On ("異なるOSの有償Gpは引き継げません\n元のOSのデバイスで起動すれば、有償Gpは残っています", true, false, string.Empty, true);
				} else if (m_cheat) {
					// 不正判定
					m_phase = ePhase.WaitQuit;
					GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
				} else {
					m_phase = ePhase.StartMatch;
					m_retryCnt = 0;
					m_baseP = m_perMax;
					// On the returning path the window becomes [60, 70). The next milestone after
					// the shared match step is 100.
					m_perMax = 70;
				}
			}
			break;
		case ePhase.GpMsg:
			if (!m_msg.IsOn ()) {
				m_phase = ePhase.StartMatch;
				m_retryCnt = 0;
				m_baseP = m_perMax;
				m_perMax = 70;
			}
			break;
		case ePhase.NewBlock:
			if(!m_msg.IsOn()) {
				ToGame();
			}
			break;
		case ePhase.FirstTime:
			if(!m_msg.IsOn()) {
				ToGame();
			}
			break;
		// Nothing left to do; ToGame has already started the scene transition.
		case ePhase.ToGame:
			break;
		// Every retry-capable error phase works the same way: it waits for the panel to close,
		// quits if IsAbort is true, and otherwise restarts its request with a fresh count.
		case ePhase.MaintenanceError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.CheckMaintenance;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.InitLoginError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.InitLogin;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.SignInError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.StartSignIn;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.CreateDataError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.CreateData;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.SetPlayerDataError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.SetPlayerData;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.SetPlayerDataRecError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.SetPlayerDataRec;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.ReadNewsError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_retryCnt = 0;
					m_phase = ePhase.ReadNews;
				}
			}
			break;
		case ePhase.RankingExpError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.GetRankingExp;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.LastRankFindError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_retryCnt = 0;
					m_phase = ePhase.StartGetLastRank;
				}
			}
			break;
		case ePhase.LastRankError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_retryCnt = 0;
					m_phase = ePhase.GetLastRankF;
				}
			}
			break;
		case ePhase.RankError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.StartGetRank;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.WaitBackUpError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.GetBackUp;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.SaveBackUpError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.StartSaveBackUp;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.SaveDataError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.StartSaveData;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.GetMatchError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.StartMatch;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.GetBonusError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.StartBonus;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.ConfirmRankError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.ConfirmRanking;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.LogInError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.StartLogIn;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.GetDataError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.StartGetData;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.FindDataError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					m_phase = ePhase.StartGetData;
					m_retryCnt = 0;
				}
			}
			break;
		case ePhase.NetworkError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					// Resumes the phase that NotReachable interrupted.
					m_phase = m_rphase;
				}
			}
			break;
		case ePhase.TimerError:
			if(!m_msg.IsOn()) {
				if(IsAbort()) {
					Quit();
				} else {
					// Restarts the timer and waits again, as at startup.
					SystemTimer.Instance.Go();
					m_phase = ePhase.WaitTimer;
				}
			}
			break;
		// Terminal phases: once the player closes the message, the app quits.
		case ePhase.Maintenance:
		case ePhase.SaveError:
		case ePhase.UserError:
			if(!m_msg.IsOn()) {
				Quit();
			}
			break;
		case ePhase.DataError:
			if(!m_msg.IsOn()) {
				// Cancel quits. Confirming clears the stored preferences and restarts name input,
				// which registers a new account.
				if(m_msg.IsCancel()) {
					Quit();
				} else {
					m_prefs.Reset(true);
					m_phase = ePhase.InputName;
					m_input.On();
				}
			}
			break;
		}

		// Because per is 0, fx equals m_baseP and fy equals m_perMax. For example, with a window
		// of [30, 50), m_per grows 3 units per second, jumps up to 30 if it is lower, and stops at
		// 49.
		float per = 0;
		float fx = per * ResourceManager.Instance.GetLoadProgress() + m_baseP;
		float fy = m_perMax + per;
		if(m_per < 100.0f) {
			m_per += Time.deltaTime * 3f;
			if(m_per < fx) {
				m_per = fx;
			} else if(m_per >= fy) {
				m_per = fy - 1;
			}
		}
		// The bar always shows the value rounded down to a whole number.
		m_progBar.SetProgress(Mathf.FloorToInt(m_per));

	}

	void OnDestroy() {
		GameMode.Instance.SetMessagePanel(null);
		// Undoes the registrations made in Awake and Start.
		GameMode.Instance.SetNetError(null);
	}

	/// <summary>
	/// Both strings are emptied before MCRS, and the m_f it leaves is used as the "name" value of
	/// the Login query. The reply is handled in WaitLogin.
	/// </summary>
	private bool ExecInit() {
		m_hset.m_f = string.Empty;
		m_hset.m_h = string.Empty;
		MCRS(ref m_hset);

		return m_mbaas.FindData("Login", "name", m_hset.m_f);
	}

	/// <summary>
	/// Builds "Rank" + (month mod 3) + "0" + block. For example, with last true in month 1, 12 mod
	/// 3 gives "Rank003" for block 3; with last false in month 7, it gives "Rank103".
	/// </summary>
	private void SetupBlockName(bool last) {
		int mon = PlayerData.Instance.GetMonth();
		if(last) {
			mon--;
			if(mon < 1) {
				mon = 12;
			}
		}
		mon %= 3;
		m_rankName = "Rank" + mon + "0" + m_block;
	}

	/// <summary>
	/// Counts records in m_rankName using the "score" field and m_rankPt. WaitRank and WaitLastRank
	/// turn the count into a rank.
	/// </summary>
	private bool ExecGetRank() {
		return m_mbaas.CountData(m_rankName, "score", m_rankPt);
	}

	private void CheckNewBlock() {
		if(m_newBlock) {
			string fmt = "今月のランキングアリーナ\nあなたは{0}クラスになりました\n上位入賞して、Gp報酬をゲットしましょう！";
			// The ranking data lookup can report a cheat, which quits instead of showing the
			// new-class message.
			RankingBlockData block = ResourceManager.Instance.GetRankingData(PlayerData.Instance.GetRankBlock(), out m_cheat);
			if (m_cheat) {
				// 不正判定
				m_phase = ePhase.WaitQuit;
				GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
			} else {
				m_msg.On (string.Format (fmt, block.GetShortName ()), true, false, string.Empty, true);
				m_phase = ePhase.NewBlock;
			}
		} else {
			ToGame();
		}
	}

	private void ToGame() {
		m_prefs.Enable();
		m_per = 100;
		SceneChanger.eScene scene;
		// A logged-in player goes to Announce when a forced new news item exists, and otherwise to
		// the scene stored in PlayerData. A new player always starts at stage 0 in Main, in single
		// mode.
		if (m_login) {
			scene = SceneChanger.eScene.Announce;
			if (!m_forceNews) {
				scene = PlayerData.Instance.GetScene();
			}
		} else {
			PlayerData.Instance.SetCurrentStageIdx(0);
			scene = SceneChanger.eScene.Main;
			GameMode.Instance.SetMode(GameMode.eMode.Single);
		}
		SceneChanger.Instance.TransitOut(scene);
		m_phase = ePhase.ToGame;
		// The agent is unfrozen only after the transition has started.
		mBaaSAgent.Instance.Freeze(false);
	}

	private void SetupPresents() {
		List<GiftData> gifts = PlayerData.Instance.GetGifts();
		// If there are no gifts, the present panel is skipped and the flow moves straight on to
		// saving.
		if(gifts.Count > 0) {
			BuildPresents(gifts);
			m_phase = ePhase.ConfirmPresents;
		} else {
			m_phase = ePhase.SavePlayerData;
			m_retryCnt = 0;
		}
	}

	private void BuildPresents(List<GiftData> gifts) {
		m_pc.Setup(gifts);
	}

	private bool CheckBonus() {
		// The && short-circuits, so UpdateLastLoginTime runs only after SetLoginTime succeeds.
		// Either failure flags a cheat and disables the bonus.
		if(PlayerData.Instance.SetLoginTime(out m_first, out m_newBlock) && PlayerData.Instance.UpdateLastLoginTime()) {
			return m_first;
		}
		m_cheat = true;
		return false;
	}

	private bool SignIn() {
		// Fresh credentials are generated on every attempt, so a Conflict retry registers with new
		// values.
		m_name = mBaaSManager.GeneratePass(64);
		m_password = mBaaSManager.GeneratePass(50);
		return m_mbaas.RegistUser(m_name, m_password, m_displayName);
	}

	private void NotReachable() {
		// Must be saved before m_phase is overwritten, because NetworkError restores it.
		m_rphase = m_phase;
		m_phase = ePhase.NetworkError;
		m_msg.RetryOn("サーバーとの通信ができません\n通信環境を整えてください");
		m_retry = true;
	}

	private bool IsAbort() {
		if(m_retry) {
			// When the last message had no retry option, the error phase always quits.
			return m_msg.IsAbort();
		} else {
			return true;
		}
	}

	private void Error(mBaaSManager.eError err) {
		string msg = string.Empty;
		if(err == mBaaSManager.eError.Network) {
			m_msg.RetryOn("サーバーと通信できません");
			m_retry = true;
		} else {
			m_retry = false;
			if(err == mBaaSManager.eError.Conflict) {
				if(SystemTimer.Instance.IsReset()) {
					// For a Conflict after a SystemTimer reset, no message is shown. m_retry is
					// already false, so IsAbort reports abort and the error phase quits.
					return;
				}
				msg = "同じプレイヤーが別のデバイスでログインしています\nアプリを再起動してください";
			} else {
				msg = "システムエラーが発生しました\nログインできません";
			}
			m_msg.WOn(msg, true, false, string.Empty, true);
		}
	}

	private void Quit() {
		// WaitQuit has no Update case, so the state machine stays idle while GameMode ends the
		// app.
		m_phase = ePhase.WaitQuit;
		GameMode.Instance.SetQuitEnd();
	}
}
