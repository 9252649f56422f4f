/*
 * Runs the arena lobby screen. Awake and Start look up the child panels, buttons and labels,
 * register the message panel and NetError with GameMode, and try a Photon connection when one is
 * possible. Update runs FirstUpdate once, then each frame it refreshes the power, ticket-timer and
 * button states and steps a small state machine held in m_phase. The click handlers and the
 * message-panel results move that machine into Retry, CheckTicket, Reward or NotNet, or leave it
 * parked in Duel, Replay, Ranking or Quit. On() sets the phase back to None.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// 対戦メイン画面の全体制御
/// </summary>
public class Arena : LanguageBehaviour
{
    [SerializeField]
    Sprite[] m_imageList;

    UnityEngine.UI.Button m_normal;
    UnityEngine.UI.Button m_ranking;
    UnityEngine.UI.Button m_replay;
    UnityEngine.UI.Button m_rankingBtn;

    /// <summary>
    /// Update has handling only for None, Retry, Reward, CheckTicket and NotNet. Quit, Duel, Replay
    /// and Ranking park the machine until On() or a scene change moves it on.
    /// </summary>
    enum ePhase
    {
        None,
        Retry,
        Reward,
        CheckTicket,
        Quit,
        Duel,
        Replay,
        Ranking,
        NotNet,
    }
    ePhase m_phase = ePhase.None;

    MessagePanel m_msg;
    /// <summary>
    /// This is an out flag filled by GetRankingData and by the ticket-time getters. Once it is
    /// true, Update returns right after FirstUpdate on every later frame.
    /// </summary>
    bool m_cheat = false;
    // 報酬表示用
    RewardController m_reward;
    // パワー表示用
    UnityEngine.UI.Text m_power, m_normalPower;
    // チケット表示用
    UnityEngine.UI.Text m_ticket;
    // 時間表示用
    UnityEngine.UI.Text m_time, m_timeNormal;
    // ランキング表示用
    UnityEngine.UI.Text m_rankName, m_rank, m_rankPt;
    // メインパネル表示切り替え用
    UnityEngine.GameObject m_main;

    // リプレイ選択パネル
    ReplayPanelController m_replayPanel;

    // ランキング経験値表示用
    UnityEngine.UI.Text m_exp;
    // デバッグ用
    UnityEngine.UI.Button m_debugW, m_debugL;

    // ランキングパネル
    RankingPanelController m_rankingPanel;
    // タブパネル
    TabPanelController m_tc;
    // 参照用
    NetError m_net = null;

    // マッチング先選択
    UnityEngine.UI.InputField m_input;
    GameObject m_debugT;

    /// <summary>
    /// Stays true until the first Update has run FirstUpdate, so IsReady reports false before that.
    /// </summary>
    bool m_first = true;

    // 同時接続数メッセージ表示済み
    bool m_ccuMsg;



    /// <summary>
    /// Runs before Start, so the replay panel and GameMode already hold the message panel and
    /// NetError before any Start or Update logic uses them. OnDestroy clears both GameMode
    /// references.
    /// </summary>
    void Awake()
    {
        m_msg = base.transform.Find("MessagePanel").GetComponent<MessagePanel>();
        m_reward = base.transform.Find("RewardPanel").GetComponent<RewardController>();

        m_net = base.transform.Find("lost_wave").GetComponent<NetError>();
        GameMode.Instance.SetNetError(m_net);

        m_replayPanel = base.transform.Find("ReplayPanel").GetComponent<ReplayPanelController>();
        m_replayPanel.SetArena(this, m_msg, m_net);

        GameMode.Instance.SetMessagePanel( m_msg );
    }

    void Start()
    {
        // Puts the default sleep behaviour back; Replay switches it to NeverSleep for playback.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        m_main = base.transform.Find("MainPanel").gameObject;

        m_normal = base.transform.Find( "MainPanel/panel_l_gide/panel_l/NormalButton" ).GetComponent<UnityEngine.UI.Button>();
        m_ranking = base.transform.Find( "MainPanel/panel_r_gide/panel_r/RankingButton" ).GetComponent<UnityEngine.UI.Button>();
        m_replay = base.transform.Find( "MainPanel/arena_footer/ReplayButton" ).GetComponent<UnityEngine.UI.Button>();
        m_normal.onClick.AddListener( () => OnNormalClick() );
        m_ranking.onClick.AddListener( () => OnRankingClick() );
        m_replay.onClick.AddListener( () => _OnReplayClick() );

        m_power = base.transform.Find( "MainPanel/panel_r_gide/panel_r/PowerText" ).GetComponent<UnityEngine.UI.Text>();
        m_normalPower = base.transform.Find( "MainPanel/panel_l_gide/panel_l/PowerText_n" ).GetComponent<UnityEngine.UI.Text>();
        m_ticket = base.transform.Find( "MainPanel/panel_r_gide/panel_r/TicketTitleText/TicketText" ).GetComponent<UnityEngine.UI.Text>();
        m_time = base.transform.Find( "MainPanel/panel_r_gide/panel_r/time" ).GetComponent<UnityEngine.UI.Text>();
        m_timeNormal = base.transform.Find( "MainPanel/panel_l_gide/panel_l/time_n" ).GetComponent<UnityEngine.UI.Text>();
        m_exp = base.transform.Find( "MainPanel/panel_r_gide/panel_r/boost" ).GetComponent<UnityEngine.UI.Text>();
        m_rankName = base.transform.Find( "MainPanel/panel_r_gide/panel_r/rank_text" ).GetComponent<UnityEngine.UI.Text>();
        m_rank = base.transform.Find( "MainPanel/panel_r_gide/panel_r/order_txt" ).GetComponent<UnityEngine.UI.Text>();
        m_rankPt = base.transform.Find( "MainPanel/panel_r_gide/panel_r/RankingPoint" ).GetComponent<UnityEngine.UI.Text>();

        // Also fills m_cheat, which is checked at the end of Start.
        RankingBlockData data = ResourceManager.Instance.GetRankingData( PlayerData.Instance.GetRankBlock(), out m_cheat );

        m_rankName.text = data.GetShortName();

        UpdateRank();

        m_rankingPanel = base.transform.Find("RankingPanel").GetComponent<RankingPanelController>();
        m_rankingPanel.SetArena( this );
        m_rankingPanel.SetNetError( m_net );

        m_rankingBtn = base.transform.Find("MainPanel/arena_footer/ranking_Button").GetComponent<UnityEngine.UI.Button>();
        m_rankingBtn.onClick.AddListener( () => OnRankingListClick() );



        // Connects only when this is not a replay, the network is reachable, Photon is not already
        // connected and the server is not at its concurrent-user limit.
        if ( GameMode.Instance.IsReplay() == false && mBaaSManager.Reachable() && PhotonManager.Instance.IsConnected() == false && PhotonManager.Instance.IsMaxCcu() == false )
        {
            // 前回の接続エラークリア
            PhotonManager.Instance.ClearConnectError();

            // リプレイ以外は接続しにいく
            PhotonManager.Instance.Connect( CloudRegionCode.jp );
        }

        m_phase = ePhase.None;

        m_debugW = base.transform.Find("MainPanel/DebugWinButton").GetComponent<UnityEngine.UI.Button>();
        m_debugL = base.transform.Find("MainPanel/DebugLoseButton").GetComponent<UnityEngine.UI.Button>();

        m_debugT = base.transform.Find("MainPanel/panel_r_gide/DebugText").gameObject;
        m_input = base.transform.Find("MainPanel/panel_r_gide/DebugMatchInputField").GetComponent<UnityEngine.UI.InputField>();

        // The debug buttons, text and input field are found but are always hidden here.
        m_debugW.gameObject.SetActive( false );
        m_debugL.gameObject.SetActive( false );

        m_debugT.SetActive( false );
        m_input.gameObject.SetActive( false );

        // ランキング経験値
        int exp = PlayerData.Instance.GetRankingExp();
        // A multiplier of 1 hides the banner. Any other value shows it: for example, exp 2 fills
        // the format as "プレイヤーEXP 2倍 期間中！".
        if ( exp == 1 )
        {
            m_exp.gameObject.SetActive( false );
        }
        else
        {
            m_exp.gameObject.SetActive( true );

            string fmt = "プレイヤーEXP {0}倍 期間中！";
            m_exp.text = string.Format( fmt, exp );
        }

        if ( m_cheat )
        {
            SetCheat();
        }

    }

    void UpdateRank()
    {
        // For example, rank 12 shows "12位".
        m_rank.text = PlayerData.Instance.GetRank().ToString() + "位";
        m_rankPt.text = PlayerData.Instance.GetRankPoint().ToString();
    }

    public bool IsReady()
    {
        return ( m_first == false );
    }

    /// <summary>
    /// These hold the last countdown written to m_time. They start at -1 so the first frame always
    /// writes the text.
    /// </summary>
    int m_hour = -1;
    int m_minute = -1;
    int m_second = -1;

    /// <summary>
    /// The same cache for the normal-power countdown in m_timeNormal.
    /// </summary>
    int m_nHour = -1;
    int m_nMinute = -1;
    int m_nSecond = -1;

    /// <summary>
    /// The order matters. FirstUpdate assigns m_tc, which SetButtons dereferences, so it must run
    /// first. A set m_cheat stops everything after that point.
    /// </summary>
    void Update()
    {
        if ( m_first )
        {
            m_first = false;

            FirstUpdate( false );
        }

        if ( m_cheat )
        {
            // 弄られてるときは処理しない
            return;
        }

        // m_ccuMsg makes the "server full" message appear only once for this screen instance.
        if ( m_ccuMsg == false )
        {
            if ( PhotonManager.Instance.IsMaxCcu() )
            {
                m_ccuMsg = true;
                m_msg.WOn( "ゲームサーバーが満員のため対戦できません\n申し訳ありませんが、しばらく時間をおいてから\nもう一度お試しください", true, false, string.Empty, true );
            }
        }


        SetButtons();


        int hour, minute, second;

        int power = UpdatePower();
        // At full power the countdown shows 0:00:00. Otherwise it shows the remaining ticket time:
        // a span of 1h 5m 9s becomes "1:05:09".
        if ( power >= Const.PowerMax )
        {
            hour = minute = second = 0;
        }
        else
        {
            // GetTicketTime can set m_cheat. In that case the frame stops before the label or the
            // phase machine is touched.
            System.TimeSpan span = PlayerData.Instance.GetTicketTime( out m_cheat );
            if ( m_cheat )
            {
                SetCheat();
                return;
            }

            hour = span.Hours;
            minute = span.Minutes;
            second = span.Seconds;
        }
        // The text is rebuilt only when a component of the time changes, not on every frame.
        if ( m_hour != hour || m_minute != minute || m_second != second )
        {
            m_hour = hour;
            m_minute = minute;
            m_second = second;
            m_time.text = string.Format( "{0}:{1:00}:{2:00}", m_hour, m_minute, m_second );
        }


        // The same countdown logic, for normal power against NormalPowerMax.
        power = UpdateNormalPower();
        if ( power >= Const.NormalPowerMax )
        {
            hour = minute = second = 0;
        }
        else
        {
            System.TimeSpan span = PlayerData.Instance.GetNormalTicketTime( out m_cheat );
            if ( m_cheat )
            {
                SetCheat();
                return;
            }

            hour = span.Hours;
            minute = span.Minutes;
            second = span.Seconds;
        }
        if ( m_nHour != hour || m_nMinute != minute || m_nSecond != second )
        {
            m_nHour = hour;
            m_nMinute = minute;
            m_nSecond = second;
            m_timeNormal.text = string.Format( "{0}:{1:00}:{2:00}", m_nHour, m_nMinute, m_nSecond );
        }




        switch( m_phase )
        {
            case ePhase.None:
                // In None, a lost connection that was not caused by the user limit is either
                // reconnected or, if the last attempt failed, turned into a retry dialog. An
                // unreachable network goes to NotNet.
                if ( mBaaSManager.Reachable() )
                {
                    if ( PhotonManager.Instance.IsConnectedOrTry() == false && PhotonManager.Instance.IsMaxCcu() == false )
                    {
                        if ( PhotonManager.Instance.IsConnectError() )
                        {
                            // 接続に失敗しているときは、再接続の確認  前回の接続エラークリア
                            PhotonManager.Instance.ClearConnectError();

                            m_msg.RetryOn( "ゲームサーバーと通信できません" );
                            m_phase = ePhase.Retry;
                        }
                        else
                        {
                            // 何かで切れたりしたら再接続する
                            // ただし同時接続数オーバー状態の場合除く
                            PhotonManager.Instance.Connect( CloudRegionCode.jp );
                        }
                    }
                }
                else
                {
                    NotNet();
                }
                break;

            // Waits for the retry dialog to close. Abort quits; otherwise the phase goes back to
            // None, and the connection is checked again on the next frame.
            case ePhase.Retry:
                if ( m_msg.IsOn() == false )
                {
                    if ( IsAbort() )
                    {
                        Quit();
                    }
                    else
                    {
                        m_phase = ePhase.None;
                    }
                }
                break;

            case ePhase.Reward:
                string err;
                // Stays in Reward until the reward panel reports that it has ended, then returns
                // to None.
                if ( m_reward.IsEnd( out err ) )
                {
                    m_phase = ePhase.None;
                }
                break;

            // Handles the answer to the dialog opened by OnRankingClick. Cancel returns to None.
            // Accept spends a ticket and starts a ranking duel; if UseTicket fails, GameMode is
            // asked to quit instead.
            case ePhase.CheckTicket:
                if ( m_msg.IsOn() == false )
                {
                    if ( m_msg.IsCancel() )
                    {
                        m_phase = ePhase.None;
                    }
                    else
                    {
                        if ( PlayerData.Instance.UseTicket() )
                        {
                            // チケット消費
                            UpdateTicket();
                            ToDuel();
                        }
                        else
                        {
                            GameMode.Instance.SetQuit( GameMode.eQuit.Pre );
                            m_phase = ePhase.Quit;
                        }
                    }
                }
                break;

            // Behaves the same as Retry, but for the network-unreachable dialog opened by
            // NotNet().
            case ePhase.NotNet:
                if ( m_msg.IsOn() == false )
                {
                    if ( IsAbort() )
                    {
                        Quit();
                    }
                    else
                    {
                        m_phase = ePhase.None;
                    }
                }
                break;
        }
    }

    bool IsAbort()
    {
        return m_msg.IsAbort();
    }

    /// <summary>
    /// Returns without changing the phase when the message panel is missing.
    /// </summary>
    void NotNet()
    {
        if ( m_msg == null )
        {
            return;
        }

        m_phase = ePhase.NotNet;
        m_msg.RetryOn( "サーバーとの通信ができません\n通信環境を整えてください" );
    }

    /// <summary>
    /// Parks the machine in Quit and tells GameMode that the quit sequence has finished.
    /// </summary>
    void Quit()
    {
        m_phase = ePhase.Quit;
        GameMode.Instance.SetQuitEnd();
    }

    void OnDestroy()
    {
        GameMode.Instance.SetMessagePanel( null );
        GameMode.Instance.SetNetError( null );
    }

    /// <summary>
    /// Conditions are checked in priority order: reward shown, message shown, user limit,
    /// connected, disconnected. The Reward branch leaves the tab panel's jump state as it was.
    /// </summary>
    void SetButtons()
    {
        if ( m_phase == ePhase.Reward )
        {
            // 報酬メッセージ中
            m_normal.interactable = false;
            m_ranking.interactable = false;
            m_replay.interactable = false;
            m_rankingBtn.interactable = false;
        }
        else if ( m_msg.IsOn() )
        {
            // メッセージ中
            m_normal.interactable = false;
            m_ranking.interactable = false;
            m_replay.interactable = false;
            m_rankingBtn.interactable = false;
            // メッセージ中はページ切り替え禁止
            m_tc.EnableJump( false );
        }
        else if ( PhotonManager.Instance.IsMaxCcu() )
        {
            // 同時接続数オーバー
            m_normal.interactable = false;
            m_ranking.interactable = false;
            m_replay.interactable = true;
            m_rankingBtn.interactable = true;
            m_tc.EnableJump( true );
        }
        else if ( PhotonManager.Instance.IsConnected() )
        {
            // The ranking button needs power or tickets. For example, power 0 with ticket 1
            // enables it, and the click then leads to CheckTicket.
            int power = PlayerData.Instance.GetPower() + PlayerData.Instance.GetTicket();
            m_ranking.interactable = ( power > 0 );
            m_normal.interactable = true;
            m_replay.interactable = true;
            m_rankingBtn.interactable = true;
            m_tc.EnableJump( true );
        }
        else
        {
            // 接続エラー
            m_normal.interactable = false;
            m_ranking.interactable = false;
            m_replay.interactable = false;
            m_rankingBtn.interactable = false;
            m_tc.EnableJump( true );
        }
    }

    void OnNormalClick()
    {
        // Ignores the click while GameMode reports a freeze.
        if ( GameMode.Instance.IsFreeze( false ) )
        {
            return;
        }

        // SE
        SoundManager.SePlay( SoundId.SN_SYS_ButtonOK );

        // パワーを減らす
        PlayerData.Instance.SetNormalPower();
        // Normal power is reduced by SetNormalPower before the duel scene is requested.
        ToNormalDuel();
    }

    /// <summary>
    /// Clears the previous result data, passes the player's rate to Photon, selects Duel mode and
    /// fades out to the Main scene. Setting the Duel phase stops the state machine.
    /// </summary>
    void ToNormalDuel()
    {
        // 古いデータはクリア
        PlayerData.Instance.ClearOldNewData();

        PhotonManager.Instance.SetPlayerRank( PlayerData.Instance.GetRate() );

        // 写す
        GameMode.Instance.SetMode( GameMode.eMode.Duel );
        SceneChanger.Instance.TransitOut( SceneChanger.eScene.Main, 0f, true );
        m_phase = ePhase.Duel;
    }

    void OnRankingClick()
    {
        if ( GameMode.Instance.IsFreeze( false ) )
        {
            return;
        }

        // With power left, the duel starts at once. With no power and no tickets, the click does
        // nothing. With no power but tickets, a confirmation dialog opens and CheckTicket waits
        // for the answer.
        if ( PlayerData.Instance.GetPower() <= 0 )
        {
            if ( PlayerData.Instance.GetTicket() <= 0 )
            {
                return;
            }
            else
            {
                // SE
                SoundManager.SePlay( SoundId.SN_SYS_ButtonOK );

                // チケットがある場合は確認する
                m_phase = ePhase.CheckTicket;
                m_msg.On( "回復薬を使用してパワーを回復しますか？", true, true, string.Empty, true );
                return;
            }
        }

        // SE
        SoundManager.SePlay( SoundId.SN_SYS_ButtonOK );

        ToDuel();
    }

    /// <summary>
    /// The same as ToNormalDuel but with RankingDuel mode. CheckTicket also calls it after a ticket
    /// is spent.
    /// </summary>
    void ToDuel()
    {
        // 古いデータはクリア
        PlayerData.Instance.ClearOldNewData();

        PhotonManager.Instance.SetPlayerRank( PlayerData.Instance.GetRate() );

        // 写す
        GameMode.Instance.SetMode( GameMode.eMode.RankingDuel );
        SceneChanger.Instance.TransitOut( SceneChanger.eScene.Main, 0f, true );
        m_phase = ePhase.Duel;
    }

    /// <summary>
    /// Off hides the main panel and disconnects Photon while the ranking list is open. The Ranking
    /// phase keeps the state machine idle until On() is called.
    /// </summary>
    void OnRankingListClick()
    {
        if ( GameMode.Instance.IsFreeze( false ) )
        {
            return;
        }

        // SE
        SoundManager.SePlay( SoundId.SN_SYS_ButtonOK );

        // ランキングパネル表示
        Off();
        m_rankingPanel.On();

        m_phase = ePhase.Ranking;
    }

    void _OnReplayClick()
    {
        OnReplayClick( true );
    }

    /// <summary>
    /// The se flag lets FirstUpdate reopen the replay list silently after a replay, while the
    /// button click plays the sound.
    /// </summary>
    void OnReplayClick( bool se )
    {
        if ( GameMode.Instance.IsFreeze( false ) )
        {
            return;
        }

        if ( se )
        {
            // SE
            SoundManager.SePlay( SoundId.SN_SYS_ButtonOK );
        }

        // リプレイパネル表示
        Off();
        m_replayPanel.On();

        m_phase = ePhase.Replay;
    }

    /// <summary>
    /// Keeps the screen awake during playback, stores the replay data in GameMode and switches to
    /// the Main scene in Replay mode.
    /// </summary>
    public void Replay( ReplayData rd )
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // 写す
        GameMode.Instance.SetReplay( rd );
        GameMode.Instance.SetMode( GameMode.eMode.Replay );
        SceneChanger.Instance.TransitOut( SceneChanger.eScene.Main, 0f, true );
        m_phase = ePhase.Duel;
    }

    /// <summary>
    /// Runs on the first Update rather than in Start. Coming back from the Main scene (or with
    /// debug set), a replay reopens the replay list, and a recorded duel result starts the Reward
    /// phase with the reward panel.
    /// </summary>
    void FirstUpdate( bool debug )
    {
        // 変数取得
        m_tc = base.transform.Find("TabPanel").GetComponent<TabPanelController>();
        m_tc.SetMode( TabPanelController.eMode.Arena );

        UpdateTicket();

        // 対戦後
        SceneChanger.eScene scene = SceneChanger.Instance.LastScene();
        if ( scene == SceneChanger.eScene.Main || debug )
        {
            if ( GameMode.Instance.IsReplay() )
            {
                // リプレイ済み
                OnReplayClick( false );
            }
            else
            {
                // 結果確認
                OldNewData od = PlayerData.Instance.GetOldNewData();
                if ( od.m_result != PlayerData.eResult.None )
                {
                    m_phase = ePhase.Reward;
                    m_reward.Setup( od, this );
                }

            }
        }


        // Menuへ通知
        GameMode.Instance.SetMode( GameMode.eMode.None );

    }

    /// <summary>
    /// Shows the main panel again, resets the phase to None and refreshes the rank labels.
    /// </summary>
    public void On()
    {
        m_main.SetActive( true );
        m_phase = ePhase.None;

        UpdateRank();
    }

    public void Off()
    {
        m_main.SetActive( false );
        PhotonManager.Instance.Disconnect();
    }

    int UpdatePower()
    {
        int power = PlayerData.Instance.GetPower();
        m_power.text = power.ToString();
        return power;
    }

    int UpdateNormalPower()
    {
        int power = PlayerData.Instance.GetNormalPower();
        m_normalPower.text = power.ToString();
        return power;
    }

    /// <summary>
    /// The shown count is clamped to TicketMax: a stored count above the maximum displays as
    /// TicketMax.
    /// </summary>
    public void UpdateTicket()
    {
        int ticket = PlayerData.Instance.GetTicket();
        if ( ticket >= Const.TicketMax )
        {
            ticket = Const.TicketMax;
        }
        m_ticket.text = ticket.ToString();
    }

    /// <summary>
    /// Sets the flag that makes Update return early and asks GameMode to start quitting
    /// (eQuit.Pre).
    /// </summary>
    public void SetCheat()
    {
        m_cheat = true;
        GameMode.Instance.SetQuit( GameMode.eQuit.Pre );
    }
}
