/*
 * Keeps the game's global state in one persistent Unity object: the current play mode, the replay
 * in progress, and a quit state machine. The state machine drives message display, delayed URL
 * opening, periodic maintenance and version checks, and forced relogin. Awake registers the
 * Cryptograph callbacks with the native "cd" library once, and OnApplicationQuit releases them.
 * Other systems report problems through SetQuit, which shows a message or quits. Update then polls
 * m_quit each frame and advances it once the shared message panel closes. SetMessagePanel hands
 * that one panel to the Photon, purchase, timer and backend helpers.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Runtime.InteropServices;
using System.Text;

//ゲームの全体情報を記録。
public class GameMode : MonoBehaviour
{
	/// <summary>
	/// Play modes. The current one is held in m_mode only in masked form.
	/// </summary>
	public enum eMode
	{
		Single,  //クエスト。
		Duel,  //通信対戦。
		RankingDuel,  //ランキング通信対戦。
		AiDuel,  //AI対戦。
		AiRankingDuel,  //AIランキング対戦。
		Replay,  //リプレイ。
		None  //ゲーム外。
	};

	/// <summary>
	/// States of the quit machine run by Update. None is idle, and SetQuit ignores a new reason
	/// while any other state is set.
	/// </summary>
	public enum eQuit
	{
		None,  //終了予定なし。
		Cheat,  //チートのため終了。
		Pre,  //プレイヤーデータ終了。
		Quit,  //アプリ終了。
		User,  //ユーザー重複終了。
		Msg,  //終了メッセージ表示。
		MsgRetry,  //再接続メッセージ表示。
		Mainte,  //メンテナンスチェック。
		Login,  //ログインしなおし。
		NetTime,  //ネット時刻取得失敗。
		NetworkError  //ネットワークエラー。
	};

	[SerializeField]
	private string m_version;
	/// <summary>
	/// Holds the eMode value after DataProtector.Mask, so read it through GetMode rather than
	/// directly.
	/// </summary>
	private int m_mode;
	private eQuit m_quit;
	/// <summary>
	/// Shared message panel. While it is null, On shows nothing and IsOn falls back to m_quitEnd.
	/// </summary>
	private MessagePanel m_msg=null;
	/// <summary>
	/// Set by the first ForceOn. It blocks later On and ForceOn calls until the MsgRetry path in
	/// Update clears it.
	/// </summary>
	private bool m_cheat=false;
	private bool m_mainte=false;
	private ReplayData m_replay=null;
	/// <summary>
	/// URL queued by OpenURL and opened by JumpURL. While it is non-empty, IsFreeze returns true.
	/// </summary>
	private string m_url=string.Empty;
	private float m_time;
	/// <summary>
	/// Set by Resume. It makes the next None-state tick in Update run the day and maintenance check
	/// without waiting for the timer.
	/// </summary>
	private bool m_resume=false;
	/// <summary>
	/// Marks a pending relogin and is cleared when the Login state finishes.
	/// </summary>
	private bool m_resumeX=false;
	private bool m_force=false;
	/// <summary>
	/// While true, the periodic checks in the None state are skipped.
	/// </summary>
	private bool m_reward=false;
	private NetError m_net=null;
	private GameVersion m_ver=null;
	private string m_link;
	private bool m_freeze=false;
	private bool m_quitEnd=false;

	/// <summary>
	/// The delegates are kept in fields so the callbacks handed to the native library stay
	/// referenced for the object's lifetime.
	/// </summary>
	private CallBackE m_CBe=null;
	private CallBackD m_CBd=null;
	private CallBackD2 m_CBd2=null;
	private CallBackS m_CBs=null;
	private CallBackH m_CBh=null;
	private CallBackRS m_CBrs=null;
	private CallBackRS m_CBrs2=null;
	private CallBackE m_CBe2=null;
	private CallBackB m_CBb=null;
	private CallBackE m_CBp=null;

	/// <summary>
	/// Maintenance start time stored by CheckMaintenance and read by Update for the 20-minute
	/// warning.
	/// </summary>
	private DateTimeHolder m_mainteDate=new DateTimeHolder();

	private static GameMode s_instance=null;

	//暗号化コールバックを登録するためのDLLexternメソッド。
	[DllImport("cd")] private static extern void InitInstance(CallBackE e,CallBackD d,CallBackD2 d2,CallBackS s,CallBackH h,CallBackRS rs,CallBackRS rs2,CallBackE e2,CallBackB b,CallBackE p);
	//終了時掃除メソッド。
	[DllImport("cd")] private static extern void CleanUpInstance();
	private delegate void CallBackE(ref Cryptograph.MStringSet ss);
	private delegate void CallBackD(ref Cryptograph.MStringSet ss);
	private delegate void CallBackD2(ref Cryptograph.MByteSet ss);
	private delegate void CallBackS(string s);
	private delegate void CallBackH(ref Cryptograph.MHSet ss);
	private delegate bool CallBackB();
	private delegate void CallBackRS(ref Cryptograph.MHSet ss);

	/// <summary>
	/// Value of realtimeSinceStartup at the last check. It starts at -1, so the first eligible tick
	/// checks at once.
	/// </summary>
	private float m_checkTime=-1;


	/// <summary>
	/// Default value passed to mBaaSManager.GetTime when reading the date fields.
	/// </summary>
	private DateTime m_dtime=new DateTime(2000,1,1,0,0,0,0,DateTimeKind.Utc);

	public static GameMode Instance{ get{ return s_instance;}}

	/// <summary>
	/// The first instance becomes the singleton and survives scene loads, so the native
	/// registration and the initial None mode happen once. Later copies destroy themselves.
	/// </summary>
	private void Awake()
	{
		if(s_instance==null){
			s_instance=this;

			DontDestroyOnLoad(gameObject);

			m_CBe=Cryptograph.Encrypt;
			m_CBd=Cryptograph.Decryption;
			m_CBd2=Cryptograph.Decryption2;
			m_CBs=Cryptograph.DebugOut;
			m_CBh=Cryptograph.HS;
			m_CBrs=Cryptograph.RS;
			m_CBrs2=Cryptograph.RS2;
			m_CBe2=Cryptograph.GetHs;
			m_CBb=Cryptograph.Check;
			m_CBp=Cryptograph.Password;

			InitInstance(m_CBe,m_CBd,m_CBd2,m_CBs,m_CBh,m_CBrs,m_CBrs2,m_CBe2,m_CBb,m_CBp);

			DataProtector data=DataProtector.Instance;
			m_mode=data.Mask((int)eMode.None);

			EvviTor.InitInstance();
			m_ver=new GameVersion(Application.version);
		}else{
			Destroy(gameObject);
		}
	}

	private void Update()
	{
		switch(m_quit){
		case eQuit.Msg:
			// Msg state: a pending URL is opened first. Once the panel is closed, the app quits.
			if(string.IsNullOrEmpty(m_url)){
				if(m_msg!=null){
					if(!IsOn()){
						m_quit=eQuit.Quit;
						SetQuitEnd();
					}
				}
			}else{
				JumpURL();
			}
			break;
		case eQuit.MsgRetry:
			if(string.IsNullOrEmpty(m_url)){
				if(m_msg!=null){
					if(!IsOn()){
						// MsgRetry: choosing abort quits. Otherwise the state returns to None and
						// m_cheat is cleared, so messages can show again.
						if(IsAbort()){
							m_quit=eQuit.Quit;
							SetQuitEnd();
						}else{
							m_quit=eQuit.None;
							m_cheat=false;
						}
					}
				}
			}else{
				JumpURL();
			}
			break;
		case eQuit.Cheat:
		case eQuit.Pre:
		case eQuit.Quit:
		case eQuit.User:
		case eQuit.NetTime:
			break;
		case eQuit.None:
			// None state: the Login scene only opens pending URLs and the Main scene does nothing.
			// Other scenes run checks only when no reward flow or URL is pending, a panel exists
			// and no message is open.
			switch(SceneChanger.Instance.CurrentScene()){
			case SceneChanger.eScene.Login:
				if(!string.IsNullOrEmpty(m_url)){
					JumpURL();
				}
				break;
			case SceneChanger.eScene.Main:
				break;
			default:
				if(!m_reward){
					if(string.IsNullOrEmpty(m_url)){
						if(m_msg!=null){
							if(!IsOn()){
								if(m_mainte){
									DateTime mainte=m_mainteDate.Get().ToUniversalTime();
									DateTime now=SystemTimer.Instance.Now().ToUniversalTime();
									TimeSpan t=mainte-now;
									// For example, a start at 12:00 UTC with now at 11:45 gives 15
									// minutes, so the warning shows and the state becomes Msg. A
									// start already past gives a negative span, which also passes.
									if(t.TotalMinutes<=20.0){
										On("メンテナンスが始まります\nアプリを中断します\nメンテナンスの終了をお待ちください",true,false,m_link,true);
										m_quit=eQuit.Msg;
									}
								}else{
									float time=Time.realtimeSinceStartup;
									// Checks run on resume, on the first pass, or once
									// Const.MainteCheckTime seconds have passed since the last
									// check.
									if(m_resume || m_checkTime<0.0f || time-m_checkTime>=Const.MainteCheckTime){
										if(mBaaSManager.Reachable()){
											bool rank;
											bool next=CheckNextDay(out rank);
											m_resume=false;
											if(rank){
												PlayerData.Instance.ClearRanking();
											}
											// A new day shows the reconnect message and enters
											// Login, which relogs after the message closes.
											// Otherwise a maintenance-bucket query is started, and
											// the Mainte state waits for its result.
											if(!IsOn() && next){
												On("データ更新のため再接続します",true,false,string.Empty,true);
												m_checkTime=time;
												m_quit=eQuit.Login;
												m_resumeX=true;
											}else if(mBaaSManager.Instance.GetObjects(PlayerData.Instance.GetMaintenanceBucketName(), Const.QueryLimit, 0)){
												m_checkTime=time;
												m_quit=eQuit.Mainte;
											}
										}else{
											SetQuit(eQuit.NetworkError);
										}
									}
								}
							}
						}
					}else{
						JumpURL();
					}
				}
				break;
			}
			break;
		// Mainte waits until the query is no longer executing, then reads the first object.
		// mainte>0 records the maintenance window and shows the message only if the start has
		// passed. Otherwise the None state now counts down, because m_mainte is set. mainte of 0
		// runs the version check, and any failure returns to None.
		case eQuit.Mainte:
			if(m_msg!=null){
				if(!mBaaSManager.Instance.IsExec(-1)){
					if(mBaaSManager.Instance.IsSuccess(true)){
						if(m_net!=null){
							m_net.Off();
						}
						NCMB.NCMBObject obj=mBaaSManager.Instance.GetFirstObject();
						int mainte=mBaaSManager.GetInt(obj,"mainte",0);
						if(mainte>0){
							if(CheckMaintenance(obj)){
								On("メンテナンスが始まります\nアプリを中断します\nメンテナンスの終了をお待ちください",true,false,m_link,true);
								m_quit=eQuit.Msg;
							}else{
								m_quit=eQuit.None;
							}
						}else{
							if(Instance.CheckVersion(obj)){
								string app=mBaaSManager.GetString(obj,"appLink");
								On("アプリの最新バージョンが公開されました\nGoogle Playストアで最新バージョンに更新してください",true,false,app,false);
								m_quit=eQuit.Msg;
							}else{
								m_quit=eQuit.None;
							}
						}
					}else{
						m_quit=eQuit.None;
					}
				}
			}
			break;
		// Once the reconnect message closes, daily resources are reinitialised, the user is logged
		// out and the Login scene loads.
		case eQuit.Login:
			if(!IsOn()){
				ResourceManager.Instance.ReinitByDay();
				mBaaSManager.Instance.LogOut();
				SceneChanger.Instance.TransitOut(SceneChanger.eScene.Login,0.0f,true);
				m_quit=eQuit.None;
				m_force=false;
				m_resumeX=false;
			}
			break;
		}
	}

	//終了時に呼ばれます。
	private void OnApplicationQuit()
	{
		// EvviTor is cleaned up before the callbacks registered in Awake are released.
		EvviTor.CleanUpInstance();
		CleanUpInstance();
	}

	/// <summary>
	/// Returns the serialized m_version, not the Application.version used for version comparison.
	/// </summary>
	public string GetVersion()
	{
		return m_version;
	}

	//リワードフラグを設定。
	public void SetReward(bool r)
	{
		m_reward=r;
	}

	//ユーザー重複メッセージ表示後、またはサーバー再接続結果取得後、resume関数を呼び出すとログイン済みシーンで、ログインしなおします。
	public bool IsResume()
	{
		return m_resume;
	}

	public bool IsResumeX()
	{
		// Also true while a relogin scheduled by the day check is pending.
		return m_resume || m_resumeX;
	}

	//ユーザー重複メッセージ表示後、またはサーバー再接続結果取得後、Resumeメソッドを呼び出すとログイン済みシーンで、ログインしなおします。強制ログインしなおしはforce=trueで。
	public void Resume(bool force)
	{
		m_resume=true;
		m_force=force;
	}

	//ボタンをリセット。
	public static void ResetButton(Button btn)
	{
		// Toggles an active button off and on again. Inactive buttons are left as they are.
		if(btn.gameObject.activeSelf){
			btn.gameObject.SetActive(false);
			btn.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Opens the queued URL only after 0.25 s have passed since OpenURL. m_url is cleared first so
	/// the URL opens once, and shop scroll buttons are reset if "ShopScrollBg" exists.
	/// </summary>
	private void JumpURL()
	{
		float time=Time.time-m_time;
		if(time>=0.25f){
			string url=m_url;
			m_url=string.Empty;
			GameObject scroll=GameObject.Find("ShopScrollBg");
			if(scroll!=null){
				ShopScrollController sc=scroll.GetComponent<ShopScrollController>();
				sc.ResetButton();
			}
			Application.OpenURL(url);
		}
	}

	//次の日になったかどうか？と、ランキングを持っているかを調べる。
	private bool CheckNextDay(out bool rank)
	{
		rank=!PlayerData.Instance.IsClearedRanking();
		if(m_force){
			return true;
		}
		//午前4時が区切り。
		DateTime now=SystemTimer.Instance.Now().ToUniversalTime()-new TimeSpan(Const.DateChange,0,0);
		int year=PlayerData.Instance.GetYear();
		int month=PlayerData.Instance.GetMonth();
		int day=PlayerData.Instance.GetDay();
		bool ok=false;
		if(now.Hour==0 && now.Minute<=PlayerData.Instance.GetPlayerNo()%15){
			ok=true;
		}
		if(now.Year!=year || now.Month!=month || now.Day!=day){
			if(ok){
				return false;
			}else{
				return true;
			}
		}else{
			//日が変わってないので掃除しない。
			rank=false;
			return false;
		}
	}

	public string GetLink()
	{
		return m_link;
	}

	/// <summary>
	/// Stores the link and start date, and sets m_mainte, which switches Update to the countdown.
	/// Returns true when the start time is already past.
	/// </summary>
	public bool CheckMaintenance(NCMB.NCMBObject obj)
	{
		m_link=mBaaSManager.GetString(obj,"link");
		DateTime mainte=mBaaSManager.GetTime(obj,"date",m_dtime);
		m_mainteDate.Set(mainte);
		m_mainte=true;
		DateTime now=SystemTimer.Instance.Now().ToUniversalTime();
		return m_mainteDate.Get().ToUniversalTime()<now;
	}

	/// <summary>
	/// Uses ver2 once verDate has passed and ver1 before that. Returns true when that version is
	/// newer than the installed Application.version.
	/// </summary>
	public bool CheckVersion(NCMB.NCMBObject obj)
	{
		DateTime mainte=mBaaSManager.GetTime(obj,"verDate",m_dtime);
		DateTime now=SystemTimer.Instance.Now().ToUniversalTime();
		string ver;
		if(mainte.ToUniversalTime()<now){
			ver=mBaaSManager.GetString(obj,"ver2");
		}else{
			ver=mBaaSManager.GetString(obj,"ver1");
		}
		return CheckVersion(ver);
	}

	private bool CheckVersion(string s)
	{
		GameVersion v=new GameVersion(s);
		return v.CompareTo(m_ver)>0;
	}

	//リプレイを設定する。
	public void SetReplay(ReplayData rd)
	{
		m_replay=rd;
	}

	//リプレイを取得する。
	public ReplayData GetReplay()
	{
		return m_replay;
	}

	/// <summary>
	/// RankingDuel becomes AiRankingDuel, and any other mode becomes AiDuel.
	/// </summary>
	public void SetAiMode()
	{
		DataProtector data=DataProtector.Instance;
		eMode mode=(eMode)data.Mask(m_mode);
		if(mode==eMode.RankingDuel){
			mode=eMode.AiRankingDuel;
		}else{
			mode=eMode.AiDuel;
		}
		m_mode=data.Mask((int)mode);
	}

	//モードを設定する。
	public void SetMode(eMode mode)
	{
		DataProtector data=DataProtector.Instance;
		m_mode=data.Mask((int)mode);
	}

	//モードを取得する。
	public eMode GetMode()
	{
		DataProtector data=DataProtector.Instance;
		return (eMode)data.Mask(m_mode);
	}

	//通信対戦モードならtrueを返す。
	public bool IsNet()
	{
		switch(GetMode()){
		case eMode.Single:
			return false;
		case eMode.Duel:
			return true;
		case eMode.RankingDuel:
			return true;
		case eMode.AiDuel:
			return false;
		case eMode.AiRankingDuel:
			return false;
		case eMode.Replay:
			return false;
		}
		return false;
	}

	//AI対戦モードならtrueを返す。
	public bool IsAiDuel()
	{
		switch(GetMode()){
		case eMode.Single:
			return false;
		case eMode.Duel:
			return false;
		case eMode.RankingDuel:
			return false;
		case eMode.AiDuel:
			return true;
		case eMode.AiRankingDuel:
			return true;
		case eMode.Replay:
			return false;
		}
		return false;
	}

	//クエスト中ならtrueを返す。
	public bool IsQuest()
	{
		return GetMode()==eMode.Single;
	}

	//リプレイ中ならtrueを返す。
	public bool IsReplay()
	{
		return GetMode()==eMode.Replay;
	}

	//ゲーム中ならtrueを返す。
	public bool IsGame()
	{
		return GetMode()!=eMode.None;
	}

	public void SetNetError(NetError net)
	{
		m_net=net;
		SystemTimer.Instance.SetNetError(net);
		mBaaSAgent.Instance.SetNetError(net);
	}

	//MessagePanelを取得する。
	public MessagePanel GetMessagePanel()
	{
		return m_msg;
	}

	/// <summary>
	/// A non-null panel clears the freeze flag. The panel, null included, is forwarded to the four
	/// helpers.
	/// </summary>
	public void SetMessagePanel(MessagePanel msg)
	{
		if(msg!=null){
			m_freeze=false;
		}
		m_msg=msg;
		PhotonManager.Instance.SetMessagePanel(msg);
		Purchaser.Instance.SetMessagePanel(msg);
		SystemTimer.Instance.SetMessagePanel(msg);
		mBaaSAgent.Instance.SetMessagePanel(msg);
	}

	//再リトライメッセージ表示はretry=true。
	private void ForceOn(string s,bool retry)
	{
		if(m_cheat){
			return;
		}
		m_cheat=true;
		if(retry){
			if(m_msg!=null){
				m_msg.RetryOn(s);
			}
		}else{
			if(m_msg!=null){
				m_msg.WOn(s,true,false,string.Empty,true);
			}
			PhotonManager.Instance.Quit();
		}
	}

	//メッセージを表示する。
	//メンテナンス開始はhome=true、新バージョン公開はhome=falseに。
	public void On(string s,bool ok=true,bool cancel=false,string link="",bool home=true)
	{
		if(m_cheat){
			return;
		}
		if(m_msg!=null){
			m_msg.WOn(s,ok,cancel,link,home);
		}
	}

	//WがONならtrueを返す。
	public bool IsOn()
	{
		if(m_msg!=null){
			return m_msg.IsOn();
		}
		return m_quitEnd;
	}

	public void SetQuitEnd()
	{
		m_quitEnd=true;
		Application.Quit();
	}

	//終了理由を設定する。
	public void SetQuit(eQuit q)
	{
		if(m_quit!=eQuit.None){
			return;
		}
		m_quit=q;
		switch(m_quit){
		case eQuit.Cheat:
		case eQuit.Pre:
		case eQuit.User:
		case eQuit.NetTime:
			if(m_msg!=null){
				string s=string.Empty;
				switch(m_quit){
				case eQuit.Cheat:
					s="アプリが改竄されています\nアプリを中断します";
					break;
				case eQuit.Pre:
					s="プレイヤーデータが壊れています";
					break;
				case eQuit.User:
					if(SystemTimer.Instance.IsReset()){
						m_quit=eQuit.None;
						return;
					}
					s="同じプレイヤーが別のデバイスでログインしています\nアプリを再起動してください";
					break;
				case eQuit.NetTime:
					s="サーバーとの通信ができません\nアプリを再起動してください";
					break;
				}
				ForceOn(s,false);
				m_quit=eQuit.Msg;
			}else{
				m_quit=eQuit.Quit;
				SetQuitEnd();
			}
			break;
		case eQuit.Quit:
			SetQuitEnd();
			break;
		case eQuit.NetworkError:
			if(m_msg!=null){
				ForceOn("サーバーとの通信ができません\n通信環境を整えてください",true);
				m_quit=eQuit.MsgRetry;
			}
			break;
		}
	}

	private bool IsAbort()
	{
		// Called from Update only after m_msg was checked as non-null.
		return m_msg.IsAbort();
	}

	//終了理由を取得する。
	public eQuit GetQuit()
	{
		return m_quit;
	}

	//フリーズの設定をする。
	public void SetFreeze(bool f)
	{
		m_freeze=f;
	}

	//フリーズしていたらtrueを返す。
	public bool IsFreeze(bool isMsg=false)
	{
		// Also true for any quit state other than None or Mainte, or while a URL is queued.
		if(m_freeze){
			return true;
		}
		if((m_quit!=eQuit.None && m_quit!=eQuit.Mainte) || !string.IsNullOrEmpty(m_url)){
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only queues the URL, which Update opens later through JumpURL.
	/// </summary>
	public void OpenURL(string url)
	{
		m_url=url;
		m_time=Time.time;
	}
}
