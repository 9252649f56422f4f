/*
 * Runs online duels over Photon as one persistent singleton. It connects to a region, then
 * searches for a room through widening rank buckets. If the search fails it creates its own room
 * and waits, and it can fall back to an AI duel. Update steps a phase machine once per frame, and
 * Photon callbacks move that phase between frames. After two players meet, they swap seed, info
 * and book, agree through wishes, and start from a shared network time. Inputs are then released
 * by a 60-per-second frame count, and both sides exchange game-over reports until they agree on
 * the result.
 */
using System.Collections.Generic;

using ExitGames.Client.Photon;

using UnityEngine;
using UnityEngine.UI;

public class PhotonManager : Photon.MonoBehaviour {

	/// <summary>
	/// Tracks how far the exchange of game-over reports has got. MyResult and EnemyResult mean only
	/// one side's result is known. RcvAllResult means the peer's full report arrived before ours
	/// was sent. SndAllResult means ours was sent after the peer's was already in.
	/// </summary>
	private enum eGameOverPhase {
		None,
		MyResult,
		EnemyResult,
		RcvAllResult,
		SndAllResult,
	}

	private enum eMMPhase {
		Start,
		Room,
	}

	/// <summary>
	/// Update switches on this value once per frame, and the Photon callbacks below also reassign
	/// it.
	/// </summary>
	private enum ePhase {
		None,
		Connect,
		WaitQuit,
		MatchMake,
		MatchMakeWait,
		WaitLeave,
		WaitLobby,
		Ready,
		Wish,
		Start,
		Play,
		LeaveMyself,
		ToArena,
		ConnectError,
		LeftRoom,
		LeaveOther,
		IllegalMatch,
		SameMatch,
		StartAiMatch,
	}

	/// <summary>
	/// Each side's answer after reading the other's info: Ready to play, or Abort when the pairing
	/// is refused.
	/// </summary>
	private enum eWish {
		None,
		Ready,
		Abort,
	}

	//特殊な対戦モード
	public enum eMMMode {
		Simple,
	}
	
	/// <summary>
	/// Room property keys. "r" carries the rank bucket string that random joins filter on, and "st"
	/// carries the owner's network start time.
	/// </summary>
	private const string c_rankKey = "r";
	private const string c_startTimeKey = "st";

	/// <summary>
	/// Card books in the fixed-size layout that m_clib.SetupDuel takes. Start sizes them through
	/// AllocateBook before anything fills them.
	/// </summary>
	private EvviTor.PlayerBook m_myBook = default(EvviTor.PlayerBook);
	private EvviTor.PlayerBook m_othersBook = default(EvviTor.PlayerBook);

	private MessagePanel m_msg = null;
	private DuelPanel m_duel = null;

	private bool m_roomOwner = false;

	/// <summary>
	/// m_lastPhase is only written in Update, never read here.
	/// </summary>
	private ePhase m_phase = ePhase.None;
	private ePhase m_lastPhase = ePhase.None;

	private int m_mmCnt = 0;
	private int m_createCnt = 0;
	private int m_roomRank = 0;
	private CloudRegionCode m_region = CloudRegionCode.none;

	//-----

	private DuelInfo m_myInfo = new DuelInfo();
	/// <summary>
	/// Fields in both infos are stored through DataProtector.Mask and read back through Mask as
	/// well, as GetEnemyRate and GetEnemyLevel do.
	/// </summary>
	private DuelInfo m_enemyInfo = new DuelInfo();

	/// <summary>
	/// m_input holds received inputs waiting for their frame and must stay ordered by m_time,
	/// because Play removes from the front. m_uinput holds the inputs released for the current
	/// frame.
	/// </summary>
	private List<DuelInput> m_input = new List<DuelInput>();
	private List<DuelInput> m_uinput = new List<DuelInput>();
	
	private eMMMode m_mode = eMMMode.Simple;
	private eMMPhase m_mmPhase = eMMPhase.Start;

	private GameInfoData m_gameInfo = new GameInfoData();
	/// <summary>
	/// One MatchingData per timed search pass. m_matchTurn indexes this array, and once it reaches
	/// the length, matching becomes serial.
	/// </summary>
	private MatchingData[] m_matching = new MatchingData[ 2 ];
	/// <summary>
	/// The player's rate rounded to a multiple of 10 by SetPlayerRank and kept masked.
	/// </summary>
	private int m_rank = -1;

	/// <summary>
	/// Rank buckets to try in order. CreateList fills it, and GetRank turns an entry into a room
	/// key.
	/// </summary>
	private List<int> m_rankList = new List<int>();

	//カスタムマッチ用
	private int m_weak = 170;
	private int m_top = 400;

	private bool m_ready = false;
	private bool m_illegalMatch = false;
	private bool m_sameMatch = false;
	/// <summary>
	/// The id of the last opponent a duel started against. A second pairing with the same id is
	/// refused through an Abort wish.
	/// </summary>
	private string m_lastMatch = null;
	private eWish m_myWish = eWish.None;
	private eWish m_enemyWish = eWish.None;

	/// <summary>
	/// m_gameTime is the realtime origin that GetFrameNo counts from; it stays -1 until the start
	/// time is reached. m_startTime is the shared PhotonNetwork.time for the start, or -1 while it
	/// is unknown.
	/// </summary>
	private float m_gameTime = -1f;
	private bool m_startRoundWhenTimeIsSynced = false;
	private double m_startTime = -1;

	private EvviTor m_clib = null;
	private uint  m_seed = 0u;

	//復帰できないエラー
	private PMAgent m_agent = null;
	/// <summary>
	/// Once m_cheat is set, Update returns at once. Every failed PlayerData or ResourceManager
	/// check sets it.
	/// </summary>
	private bool m_cancelGame = false;
	private bool m_cheat = false;
	private bool m_quit = false;

	//AI戦用
	private int m_aiTime = 15;
	private bool m_aiFight = false;
	private int m_matchTurn = 0;
	private float m_createTime = 0f;

	/// <summary>
	/// m_myResult is our own result. m_enemyResult is the peer's own result. m_dmyResult is the
	/// peer's copy of our result.
	/// </summary>
	private DuelResult m_myResult = new DuelResult();
	private DuelResult m_enemyResult = new DuelResult();
	private DuelResult m_dmyResult = new DuelResult();

	private eGameOverPhase m_gameOverPhase = eGameOverPhase.None;

	/// <summary>
	/// m_gameEndTime is the frame limit (game seconds × 60). m_gameEndTime2 is the frame at which
	/// game over was first seen, or -1.
	/// </summary>
	private int m_gameEndTime = 0;
	private int m_gameEndTime2 = 0;

	//-----

	private bool m_startGame = false;
	private bool m_gameEnd = false;
	
	/// <summary>
	/// m_toRoom is true while a join or create request is outstanding. m_inRoom is true from the
	/// request until we leave.
	/// </summary>
	private bool m_toRoom = false;
	private bool m_inRoom = false;

	private bool m_disconnect = false;
	private bool m_disconnectCall = false;
	private bool m_connect = false;

	private string m_ver = null;

	private WhitePanel m_white = null;

	/// <summary>
	/// Frames added to the local clock when the peer is found to be ahead; EnemyTime adjusts it.
	/// </summary>
	private int m_offset = 0;

	private bool m_wait = false;
	private bool m_enemyOut = false;

	/// <summary>
	/// State for retrying a join that could not be sent: Update calls Join again with the same rank
	/// and mode after one second.
	/// </summary>
	private bool m_joinError = false;
	private int m_joinRank = 0;
	private bool m_joinSerial = false;
	private float m_joinTime = 0f;

	private string m_debugMatch = string.Empty;

	//-----

	private static PhotonManager s_instance = null;
	
	/// <summary>
	/// The instance kept by Awake. It stays null until the first Awake runs.
	/// </summary>
	public static PhotonManager Instance {
		get {
			return s_instance;
		}
	}

	// Use this for initialization
	void Awake() {
		// The first instance survives scene loads. Any later copy destroys itself, so one manager
		// owns the connection.
		if( s_instance == null ) {
			s_instance = this;
			DontDestroyOnLoad( gameObject );
		} else {
			Destroy( gameObject );
		}
	}

	// Use this for initialization
	private void Start () {
        // Lets Photon keep the connection for 15 seconds while the app is in the background.
        PhotonNetwork.BackgroundTimeout = 15;

		AllocateBook( ref m_myBook );
		AllocateBook( ref m_othersBook );

		m_matching[ 0 ] = new MatchingData();
		m_matching[ 1 ] = new MatchingData();

        DisconnectStatus();
    }

	private bool m_maxCcu = false;
	private float m_ccuTime = 0f;
	
	private int m_lowRate = Const.InitRate;

	// Update is called once per frame
	private void Update() {
		// Quitting or a failed check stops the whole phase machine.
		if( m_quit ) {
			return;
		}
		if (m_cheat) {
			return;
		}

		if (m_phase != m_lastPhase) {
			m_lastPhase = m_phase;
		}

		// After the CCU limit is hit, Connect keeps refusing until Const.CcuTime seconds have
		// passed.
		if (m_maxCcu) {
			float wait = Time.realtimeSinceStartup - m_ccuTime;
			if (wait >= Const.CcuTime) {
				m_maxCcu = false;
			}
		}

		switch (m_phase) {
		case ePhase.Connect:
			break;
		case ePhase.ConnectError:
			if (SceneChanger.Instance.CurrentScene() != SceneChanger.eScene.Arena) {
                DisconnectStatus();
				m_phase = ePhase.None;
			}
			break;
		case ePhase.WaitQuit:
			break;
		// A cancel blanks the screen and starts the cancel timer on the first frame only. A room
		// reached in the meantime clears m_toRoom so that it gets left. Once Const.CancelTime has
		// passed, the code stops waiting for the room and disconnects outright.
		case ePhase.MatchMake:
			if (m_duel != null) {
				if (m_duel.IsCancel()) {
					m_white.On();
					m_cancelGame = true;
					if (m_cancelTime < 0f) {
						m_cancelTime = Time.realtimeSinceStartup;
					}
					if (IsInRoom()) {
						m_toRoom = false;
					}
					if (CheckCancel()) {
						Disconnect();
						SceneChanger.Instance.TransitOut(SceneChanger.eScene.Arena, 0f, true);
					}
					else if (!m_toRoom) {
						LeaveRoom();
						m_phase = ePhase.LeaveMyself;
					}
				}
				else {
					if (!m_duel.IsOn()) {
						m_duel.XOn("対戦相手を探しています", true);
					}
					// The retry runs only after a second has passed since m_joinTime. When the
					// join is sent, m_joinError is cleared inside Join.
					if (m_joinError) {
						float wait = Time.realtimeSinceStartup - m_joinTime;
						if (wait > 1f) {
							if (Join(m_joinRank, m_joinSerial) == false) {
								m_joinError = true;
							}
							else {
								break;
							}
						}
					}
				}
			}
			break;
		case ePhase.MatchMakeWait:
			if (m_duel == null || m_duel.IsCancel()) {
				m_white.On();
				m_cancelGame = true;
				if (m_cancelTime < 0f) {
					m_cancelTime = Time.realtimeSinceStartup;
				}
				if (IsInRoom()) {
					m_toRoom = false;
				}
				if (CheckCancel()) {
					Disconnect();
					SceneChanger.Instance.TransitOut(SceneChanger.eScene.Arena, 0f, true);
				}
				else if (!m_toRoom) {
					LeaveRoom();
					m_phase = ePhase.LeaveMyself;
				}
			}
			else {
				bool duelXOn = true;
				// While timed passes remain, our own room is kept for m_matching[turn].m_time
				// seconds. After that the room is left, and OnLeftRoom and OnJoinedLobby move on
				// to the next turn.
				if (m_matchTurn < m_matching.Length) {
					float wait = Time.realtimeSinceStartup - m_createTime;
					if (wait >= m_matching[m_matchTurn].m_time) {
						LeaveRoom();
						m_phase = ePhase.WaitLeave;
					}
				}
				else if (Preferences.Instance.IsEnableAi()) {
					float wait = Time.realtimeSinceStartup - m_createTime;
					if (wait >= m_aiTime) {
						m_aiFight = true;
						LeaveRoom();
						m_phase = ePhase.WaitLeave;
						duelXOn = false;
					}
				}
				if (duelXOn && !m_duel.IsOnX()) {
					m_duel.XOn("対戦相手を探しています", true);
				}
			}
			break;
		case ePhase.LeaveMyself:
			SceneChanger.Instance.TransitOut(SceneChanger.eScene.Arena, 0f, true);
			m_phase = ePhase.ToArena;
			break;
		case ePhase.WaitLeave:
		case ePhase.WaitLobby:
			break;
		case ePhase.ToArena:
			break;
		case ePhase.IllegalMatch:
			break;
		// Clearing m_lastMatch lets the next online pairing accept any opponent.
		case ePhase.StartAiMatch:
			{
				m_lastMatch = string.Empty;
				if (m_duel != null) {
					m_duel.Off();
				}
				GameMode.Instance.SetAiMode();

				string enemyName = m_clib.SetupAiDuel();
				PlayerData.Instance.SetupAiReplay(enemyName);

                // The reward is level × 100; for example, level 7 gives 700. Outside AI ranking
                // duels, it drops to 0 when normal power is short, and the power is still spent.
                int bonus = PlayerData.Instance.GetLevel() * 100;

                if (GameMode.Instance.GetMode() == GameMode.eMode.AiRankingDuel) {
                    if (!PlayerData.Instance.UsePower()) {
                        m_cheat = true;
                        GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
                    }
                } else {
                    if (PlayerData.Instance.NormalPowerIsNotEnough()) {
                        bonus = 0;
                    }
                    if (!PlayerData.Instance.UseNormalPower()) {
                        m_cheat = true;
                        GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
                    }
                }
				m_clib.SetBravelyReward(bonus);

                m_gameInfo.Set(GameMode.Instance.GetMode(), PlayerData.Instance.GetRate(), true, false);
                if (!PlayerData.Instance.SetGameInfo(m_gameInfo)) {
                    m_cheat = true;
                    GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
                    return;
                }
                mBaaSAgent.Instance.SaveRequest(false);
                m_phase = ePhase.ToArena;
			}
			break;
		// Waits for Ready(). Matching our own user id marks the match illegal. Matching the last
		// opponent sends Abort. Any other id sends Ready.
		case ePhase.Ready:
			if (m_ready) {
				if (m_myInfo.m_id == m_enemyInfo.m_id) {
					m_illegalMatch = true;
					if (LeaveRoom()) {
						m_phase = ePhase.IllegalMatch;
					}
					else {
						RestartMatch();
					}
				}
				else if (!string.IsNullOrEmpty(m_lastMatch) && m_enemyInfo.m_id == m_lastMatch) {
					m_sameMatch = true;
					m_myWish = eWish.Abort;
					SendWish();
					m_phase = ePhase.Wish;
				}
				else {
					m_myWish = eWish.Ready;
					SendWish();
					m_phase = ePhase.Wish;
				}
			}
			break;
		// The duel starts only when both wishes are Ready. Any Abort from either side leaves the
		// room under SameMatch. If leaving fails, matching restarts from the first pass.
		case ePhase.Wish:
			switch (m_enemyWish) {
			case eWish.Ready:
				if (m_myWish == eWish.Ready) {
					StartGame();
				}
				else {
					m_sameMatch = true;
					if (LeaveRoom()) {
						m_phase = ePhase.SameMatch;
					}
					else {
						RestartMatch();
					}
				}
				break;
			case eWish.Abort:
				m_sameMatch = true;
				if (LeaveRoom()) {
					m_phase = ePhase.SameMatch;
				}
				else {
					RestartMatch();
				}
				break;
			}
			break;
		// The owner retries publishing the start time until network time is synced.
		case ePhase.Start:
			if (m_roomOwner && m_startRoundWhenTimeIsSynced) {
				StartRoundNow();
			}
			// Both sides begin one second after the shared start time. m_gameTime is set back by
			// any lateness, so the frame counts line up. For example, being 0.2 s late moves the
			// origin 0.2 s earlier.
			if (m_startTime >= 0d && m_gameTime < 0) {
				double currentTime = PhotonNetwork.time - m_startTime;
				currentTime -= 1d;
				if (currentTime >= 0) {
					m_lastMatch = m_enemyInfo.m_id;
					m_gameTime = (float)(Time.realtimeSinceStartup - currentTime);
					if (m_duel != null) {
						m_duel.Off();
					}
					int lvl = PlayerData.Instance.GetLevel();
					int enemyLvl = GetEnemyLevel();
                    int enemyRate = GetEnemyRate();
                    int bonus = lvl * 100;

					// The owner's level and book always go in the first slots, so both clients set
					// up the same duel with the same seed.
					if (m_roomOwner) {
						m_clib.SetupDuel(lvl, ref m_myBook, enemyLvl, ref m_othersBook, m_seed, true, enemyLvl, enemyRate, m_enemyInfo.m_name);
					} else {
						m_clib.SetupDuel(enemyLvl, ref m_othersBook, lvl, ref m_myBook, m_seed, false, enemyLvl, enemyRate, m_enemyInfo.m_name);
					}
					m_phase = ePhase.Play;
					m_startGame = true;
                    if (GameMode.Instance.GetMode() == GameMode.eMode.RankingDuel) {
                        if (!PlayerData.Instance.UsePower()) {
                            m_cheat = true;
                            GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
                        }
                    } else {
                        if (PlayerData.Instance.NormalPowerIsNotEnough()) {
                            bonus = 0;
                        }
                        if (!PlayerData.Instance.UseNormalPower()) {
                            m_cheat = true;
                            GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
                        }
                    }

					m_clib.SetBravelyReward(bonus);
                    m_gameInfo.Set(GameMode.Instance.GetMode(), GetEnemyRate(), true, false);
                    if (!PlayerData.Instance.SetGameInfo(m_gameInfo)) {
                        m_cheat = true;
                        GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
                        return;
                    }
                    mBaaSAgent.Instance.SaveRequest(false);
                }
			}
			break;
		// Inputs whose frame has come are moved to m_uinput for m_clib.UpdateEx. RemoveRange(0,
		// count) is correct only because m_input is ordered by time.
		case ePhase.Play:
			{
				int time = GetFrameNo();
				for (int i = 0; i < m_input.Count; ++i) {
					DuelInput di = m_input[i];
					if (di.m_time <= time) {
						m_uinput.Add(di);
					}
				}
				if (m_uinput.Count > 0) {
					m_input.RemoveRange(0, m_uinput.Count);
				}
				m_clib.UpdateEx(time);
				m_uinput.Clear();

				CheckGameOver(time);
			}
			break;
		// The disconnect message must be closed before the duel is ended and the scene leaves.
		case ePhase.LeftRoom:
			if (m_msg == null || !m_msg.IsOn()) {
				if (m_duel != null) {
					m_duel.Off();
				}
				GameEnd();
			}
			break;
		case ePhase.LeaveOther:
			if (m_msg == null || !m_msg.IsOn()) {
				if (m_duel != null) {
					m_duel.Off();
				}
				GameEnd();
			}
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// On resume during a duel, the current frame is sent so the clocks can be compared again.
	/// </summary>
	private void OnApplicationPause( bool isPause ) {
		if( isPause == false ) {
			if( m_startGame ) {
				int time = GetFrameNo();
				SendTime( time );
			}
		}
	}

	//-----

	public void SetWhitePanel( WhitePanel w ) {
		m_white = w;
	}
	
	/// <summary>
	/// The list is filled just before m_clib.UpdateEx and cleared right after, so it is empty
	/// outside that call.
	/// </summary>
	public List<DuelInput> GetInput() {
		return m_uinput;
	}

	//-----

	private float m_cancelTime = -1f;

	/// <summary>
	/// Measured from the first cancel frame; m_cancelTime is reset to -1 by StartMatchMake.
	/// </summary>
	private bool CheckCancel() {
		float wait = Time.realtimeSinceStartup - m_cancelTime;
		return( wait >= Const.CancelTime );
	}

	/// <summary>
	/// Game over counts only once no inputs are pending. It comes either from the engine or from
	/// reaching m_gameEndTime. A game at the time limit without an engine result counts as a Draw.
	/// </summary>
	private void CheckGameOver(int time) {
		bool gameOver = m_clib.IsGameOver();
		if (time >= m_gameEndTime) {
			gameOver = true;
		}
		if (m_input.Count <= 0 && gameOver) {
			bool tout = false;
			// The first game-over frame is recorded. 60 frames later (3600/60), tout is set and
			// the waiting message appears.
			if (m_gameEndTime2 >= 0) {
				tout = time >= (m_gameEndTime2 + (3600 / 60));
			}
			else {
				m_gameEndTime2 = time;
			}

			PlayerData.eResult result = PlayerData.eResult.Draw;
			if (m_clib.IsGameOver()) {
				result = GetGameResult(m_clib.GetResult());
			}

			bool setGameOver = m_myResult.Set(time, result);

			// With the peer's result in: if all of theirs already arrived, send ours and finish.
			// If ours was already sent, keep waiting. Otherwise send ours and mark SndAllResult so
			// SetGameOver can finish.
			if (m_enemyResult.IsOver()) {
				switch (m_gameOverPhase) {
				case eGameOverPhase.RcvAllResult:
					SendGameOver();
					DuelEnd();
					break;
				case eGameOverPhase.SndAllResult:
					UpdateWait(tout);
					break;
				default:
					SendGameOver();
					m_gameOverPhase = eGameOverPhase.SndAllResult;
					break;
				}
			}
			else {
				// Our result is sent only when m_myResult.Set returns true.
				if (setGameOver) {
					SendGameOver();
				}
				m_gameOverPhase = eGameOverPhase.MyResult;
				UpdateWait(tout);
			}
		}
		else {
			// Not over, or a late input is still pending: our result is withdrawn, and if it had
			// been set, a fresh report goes out in its place.
			gameOver = m_myResult.IsOver();
			m_myResult.Reset();
			m_enemyResult.CheckTime(time);

			if (gameOver) {
				SendGameOver();
			}
			m_gameOverPhase = m_enemyResult.IsOver() ? eGameOverPhase.EnemyResult : eGameOverPhase.None;
			UpdateWait(false);
			m_gameEndTime2 = -1;
		}
	}

	/// <summary>
	/// The waiting message is shown when tout turns true and hidden when it turns false.
	/// </summary>
	private void UpdateWait(bool tout) {
		if (m_msg == null) {
			return;
		}
		if (m_wait) {
			if (!tout) {
				m_msg.Off();
				m_wait = false;
			}
		} else if (tout) {
			m_wait = true;
			m_msg.On("対戦相手を待っています", false, false, string.Empty, true);
		}
	}

	private void SendGameOver() {
		m_agent.SendGameOver(m_myResult, m_enemyResult);
	}

	/// <summary>
	/// Handles the peer's report: its copy of our result and its own result. The duel ends only
	/// when all three results are over and ours has already been sent. It waits while an unrelated
	/// message is showing.
	/// </summary>
	public void SetGameOver(int myTime, PlayerData.eResult myResult, int enemyTime, PlayerData.eResult enemyResult) {
		m_dmyResult.Set(myTime, myResult);
		m_enemyResult.Set(enemyTime, enemyResult);
		if (m_enemyResult.IsOver()) {
			if (m_myResult.IsOver() && m_dmyResult.IsOver()) {
				if (m_gameOverPhase == eGameOverPhase.SndAllResult) {
					if (!m_wait && m_msg != null && m_msg.IsOn()) {
						return;
					}
					DuelEnd();
				}
				else {
					m_gameOverPhase = eGameOverPhase.RcvAllResult;
				}
			}
		}
		else {
			m_gameOverPhase = m_myResult.IsOver()
				? eGameOverPhase.MyResult
				: eGameOverPhase.None;
		}
	}

	/// <summary>
	/// A result is recorded and the replay kept only if our result matches the engine's and agrees
	/// with the peer's through Check. Otherwise the result becomes None.
	/// </summary>
	private void DuelEnd() {
		bool enableReplay = true;
		if (m_myResult.m_result != GetGameResult(m_clib.GetResult())) {
			enableReplay = false;
		}
 		if (enableReplay) {
			enableReplay = m_myResult.Check(m_enemyResult);
		}

		if (enableReplay) {
			if (!PlayerData.Instance.SetGameResult(m_myResult.m_result, GetEnemyRate(), GameMode.Instance.GetMode(), m_clib.IsBravelyReward())) {
				GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
				return;
			}
			byte[] replayData = null;
			// Only an online win uploads the replay, and only when UpReplay allows it.
			if (m_myResult.m_result == PlayerData.eResult.Win && GameMode.Instance.IsNet()) {
				if (PlayerData.Instance.UpReplay()) {
					replayData = m_clib.TakeReplayData();
					mBaaSAgent.Instance.UploadReplay(m_myInfo, m_enemyInfo, replayData, m_roomOwner);
				}
			}
			// The replay always stores the owner's info first, matching the slot order in
			// SetupDuel.
			if (m_roomOwner) {
				PlayerData.Instance.SetMyReplay(m_myInfo, m_enemyInfo, m_roomOwner);
			}
			else {
				PlayerData.Instance.SetMyReplay(m_enemyInfo, m_myInfo, m_roomOwner);
			}
		}
		else {
			m_myResult.m_result = PlayerData.eResult.None;
			if (!PlayerData.Instance.SetGameResult(m_myResult.m_result, GetEnemyRate(), GameMode.Instance.GetMode(), m_clib.IsBravelyReward())) {
				GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
				return;
			}
		}
		GameEnd();
	}

	/// <summary>
	/// Clears m_startGame, so Update and OnApplicationPause stop duel work. The enemy rate goes
	/// back to -1, which OnPhotonPlayerDisconnected reads as "unknown".
	/// </summary>
	private void GameEnd() {
		if (m_startGame) {
			if (m_wait) {
				m_wait = false;
				if (m_msg != null) {
					m_msg.Off();
				}
			}
			m_clib.DuelEnd(m_myResult.m_result, m_enemyOut);
		}
		else {
			if (SceneChanger.Instance.CurrentSceneX() != SceneChanger.eScene.Arena) {
				SceneChanger.Instance.TransitOut(SceneChanger.eScene.Arena, 0f, true);
			}
		}
		m_gameEnd = true;
		m_startGame = false;
		m_phase = ePhase.ToArena;

		SetEnemyRate(-1);
	}

	//-----

	private void StartRoundNow() {
		// A network time near zero is treated as not yet synced, so publishing waits for a later
		// Start frame.
		if (PhotonNetwork.time < 1e-4f) {
			m_startRoundWhenTimeIsSynced = true;
			return;
		}
		m_startRoundWhenTimeIsSynced = false;
		Hashtable customProp = new Hashtable();
		m_startTime = PhotonNetwork.time;
		customProp[c_startTimeKey] = m_startTime;
		PhotonNetwork.room.SetCustomProperties(customProp, null, false);
	}

	private int GetFrameNo() {
		// The frame number is 60 per second after a 3-second lead, plus m_offset frames. For
		// example, 5.5 s after m_gameTime with an offset of 0 gives 2.5 s, which is frame 150.
		// Anything under one second returns 1.
		float gt = Time.realtimeSinceStartup - m_gameTime - 3f;
		gt += m_offset / 60f;
		if (gt < 1f) {
			return 1;
		}
		return (int)Mathf.Round(gt / (1f / 60f));
	}

	//-----

	private void ReadyGame() {
		// Only the owner generates the seed. Both sides send their info and book, then flush at
		// once.
		m_phase = ePhase.Ready;
		if (m_roomOwner) {
			SendSeed();
		}
		SendDuelInfo();
		SendBook();
		SendCommands();
	}

	private void StartGame() {
		m_enemyOut = false;
		m_gameTime = -1f;
		// The frame limit is game seconds × 60. For example, 180 s gives 10800.
		m_gameEndTime = ResourceManager.Instance.GetGameTime() * 60;
		m_gameEndTime2 = -1;
		m_wait = false;
		m_phase = ePhase.Start;
		m_gameOverPhase = eGameOverPhase.None;
		m_startRoundWhenTimeIsSynced = false;
		if (m_roomOwner) {
			StartRoundNow();
		}
		if (m_duel != null) {
			m_duel.Off();
		}
	}

	//-----

	private void SendSeed() {
		// The seed is kept locally too, so the owner and guest call SetupDuel with the same value.
		m_seed = EvviTor.GetDuelSeed();
		m_agent.SendSeed(m_seed);
	}

	public void SetSeed(uint seed) {
		m_seed = seed;
	}

	//-----

	private void SendDuelInfo() {
		// Rate, rank and level are masked before sending. The peer's SetDuelInfo masks what it
		// receives again.
		DataProtector dp = DataProtector.Instance;
		m_myInfo.m_name = PlayerData.Instance.GetDisplayName();
        m_myInfo.m_rate = dp.Mask( PlayerData.Instance.GetRate() );
        m_myInfo.m_rank = dp.Mask( PlayerData.Instance.GetRankPoint() );
		m_myInfo.m_lvl = dp.Mask( PlayerData.Instance.GetLevel() );
		m_myInfo.m_id = mBaaSManager.Instance.GetUserID();
		m_agent.SendDuelInfo(m_myInfo);
	}

    public void SetDuelInfo(string name, int rate, int rank, int lvl, string id) {
        DataProtector dp = DataProtector.Instance;
        m_enemyInfo.m_name = name;
        m_enemyInfo.m_rate = dp.Mask( rate );
        m_enemyInfo.m_rank = dp.Mask( rank );
        m_enemyInfo.m_lvl = dp.Mask( lvl );
        m_enemyInfo.m_id = id;
    }

	//-----

	private void SendTime(int time) {
		m_agent.SendTime(time);
	}

	/// <summary>
	/// If we are more than 15 frames ahead, our time is sent back. If we are more than 15 behind,
	/// the gap is added to the offset. For example, our 100 against their 130 gives df = -30, so
	/// m_offset rises by 30 (half a second).
	/// </summary>
	public void EnemyTime(int etime) {
		int myTime = GetFrameNo();
		int df = myTime - etime;

		int duration = 15;
		if (df > duration) {
			SendTime(myTime);
		}
		else if (df < -duration) {
			m_offset -= df;
		}
	}

	//-----

	private void SendBook() {
		Book bk = PlayerData.Instance.GetCurrentBook();
		SetupBook(ref m_myBook, bk);
		m_agent.SendBook(ref m_myBook);
	}

	/// <summary>
	/// A 32-byte zeroed name, and a card array sized to BookCardMax. SetupBook writes into this
	/// array without growing it.
	/// </summary>
	public static void AllocateBook(ref EvviTor.PlayerBook book) {
		book.m_Name = new byte[ 32 ];
		for (int i = 0; i < 32; ++i) {
			book.m_Name[ i ] = 0;
		}
		book.m_CardNum = EvviTor.Base.BookCardMax;
		book.m_Flag = 0;
		book.m_CardList = new EvviTor.DuelCard[ EvviTor.Base.BookCardMax ];
	}

	public static void SetupBook(ref EvviTor.PlayerBook book, Book bk) {
		// The first id below 1 ends the book, and the count becomes that index. Levels are stored
		// minus one, so card level 1 becomes 0.
		book.m_CardNum = bk.Count();
		for (int i = 0; i < bk.Count(); ++i) {
			int id = bk.GetId( i );
			if (id < 1) {
				book.m_CardNum = i;
				break;
			}
			Card card = PlayerData.Instance.GetCard( id );
			book.m_CardList[ i ].m_BaseId = (short)card.GetIdx();
			book.m_CardList[ i ].m_Level = (short)( card.GetLevel() - 1 );
		}
	}

	public static void SetupBook(ref EvviTor.PlayerBook book, BookData bk) {
		// The BookData version has no end marker: every entry is copied, and each level is shifted
		// down by one.
		book.m_CardNum = bk.Count();
		for (int i = 0; i < bk.Count(); ++i) {
			BookData.BookCard card = bk.GetCard( i );
			Card c = PlayerData.Instance.GetCard( card.m_id );
			book.m_CardList[ i ].m_BaseId = (short)c.GetIdx();
			book.m_CardList[ i ].m_Level = (short)( card.m_lvl - 1 );
		}
	}
	
	public void SetBook(ref EvviTor.PlayerBook book) {
		m_othersBook = book;
	}

	//-----

	public void Ready() {
		m_ready = true;
	}

	//-----

	public void Send(int time, int handPos, int route, int position) {
		// Each local command is flushed at once rather than waiting for the send rate.
		m_agent.Send( time, handPos, route, position );
		SendCommands();
	}
	
	private void SendWish() {
		m_agent.SendWish( (m_myWish==eWish.Ready) );
	}

	public void ReceiveWish(bool b) {
		m_enemyWish = ( b ? eWish.Ready : eWish.Abort );
	}

	public void AddInput( DuelInput di ) {
		// A new input can change the outcome. Any result we already reported is cleared and a
		// fresh report sent, and the exchange starts over.
		m_input.Add( di );
		bool gameOver = m_myResult.IsOver();
		m_myResult.Reset();
		if (gameOver) {
			SendGameOver();
		}
		m_gameOverPhase = eGameOverPhase.None;
	}
	
	//-----

	private void RestartMatch() {
		// Starts again from the first pass. m_matchTurn returns to 0 and the matching settings are
		// reloaded.
		StartMatchMake(true);
	}

	public void StartMatchMake(bool first) {
		// Only a first start reads the pass settings and the rank block's low rate used for serial
		// matching. A failed lookup sets m_cheat and quits.
		if( first == true ) {
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			int range1 = 0;
			int range2 = 0;
			int offset1 = 0;
			int offset2 = 0;
			PlayerData.Instance.GetMatch( out range1, out range2, out offset1, out offset2, out m_aiTime, out m_weak, out m_top );
			m_matching[ 0 ].Set( range1, offset1 );
			m_matching[ 1 ].Set( range2, offset2 );

			m_matchTurn = 0;
			int id = ResourceManager.Instance.GetRankBlock(PlayerData.Instance.GetRate(), out m_cheat);
			if (m_cheat) {
				GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
				return;
			}
			RankingBlockData rankingData = ResourceManager.Instance.GetRankingData(id, out m_cheat);
			if (m_cheat) {
				GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
				return;
			}
			m_lowRate = rankingData.GetRatingLow();
		}
		
		// Every start, including each new pass, clears the per-match flags, wishes and cancel
		// state.
		m_aiFight = false;

		m_toRoom = false;
		m_inRoom = false;

		m_illegalMatch = false;
		m_sameMatch = false;

		m_ready = false;
		m_myWish = eWish.None;
		m_enemyWish = eWish.None;

		SetEnemyRate( -1 );
		
		m_startGame = false;
		m_gameEnd = false;

		m_cancelGame = false;
		m_cancelTime = -1f;

		m_phase = ePhase.MatchMake;
		m_mmPhase = eMMPhase.Start;
		m_mmCnt = 0;

		MatchMake ();
	}
	
	private void MatchMake() {
		switch( m_mode ) {
		case eMMMode.Simple:
			MatchMakeSimple();
			break;
		default:
			MatchMakeSimple();
			break;
		}
	}
	
	/// <summary>
	/// Each call tries the next bucket. Join failures raise m_mmCnt and call back in. When the list
	/// runs out, we create a room in the first bucket and wait as owner.
	/// </summary>
	private void MatchMakeSimple() {
		switch( m_mmPhase ) {
			case eMMPhase.Start:
				{
					// Serial matching begins once both timed passes are used up. An AI duel is
					// offered only when the rate is at most m_weak and AI is enabled.
					bool serial = ( m_matchTurn >= m_matching.Length );
					bool enableAi = ( serial && PlayerData.Instance.GetRate() <= m_weak );
					enableAi = ( enableAi && Preferences.Instance.IsEnableAi() == true );
					if( m_mmCnt <= 0 ) {
						if (enableAi) {
							m_aiFight = true;
							m_phase = ePhase.StartAiMatch;
						}
						else {
							CreateList();
							if( Join( GetRank( m_mmCnt ), serial ) == false ) {
								m_joinError = true;
								m_joinTime = Time.realtimeSinceStartup;
							}
						}
					}
					else {
                        if (enableAi) {
							m_aiFight = true;
							m_phase = ePhase.StartAiMatch;
                        }
						else {
							// GetRank returns -1 past the end of the list, and that starts room
							// creation.
							int room = GetRank( m_mmCnt );
							if( room >= 0 ) {
								if( Join( room, serial ) == false ) {
									m_joinError = true;
									m_joinTime = Time.realtimeSinceStartup;
								}
							}
							else {
								m_phase = ePhase.MatchMakeWait;
								m_mmPhase = eMMPhase.Room;
								m_createCnt = 0;
								CreateRoom( GetRank( 0 ) );
								m_createTime = Time.realtimeSinceStartup;
							}
						}
					}
				}
				break;
			case eMMPhase.Room:
				break;
		}
	}
	
	/// <summary>
	/// The key is the bucket plus w × 10000, with w = 1 for turns 0 and 1 and 3 for serial. For
	/// example, bucket 1230 on turn 1 gives 11230.
	/// </summary>
	private int GetRank( int idx ) {
		if( m_rankList.Count <= idx ) {
			return -1;
		}
		int rank = m_rankList[ idx ];
		int w = m_matchTurn + 1;
		if (w == 2) {
			w = 1;
		}
		return ( rank + w * 10000 );
	}

	/// <summary>
	/// A timed pass lists our bucket first, then steps outward by 10 up to the range, staying
	/// within 0–9999. For example, 1230 with a range of 20 gives 1230, 1220, 1240, 1210, 1250.
	/// </summary>
	private void CreateList() {
		m_rankList.Clear();
		if (m_matchTurn < m_matching.Length) {
			MatchingData md = m_matching[m_matchTurn];
			int range = md.m_range;
			DataProtector dp = DataProtector.Instance;
			int pr = dp.Mask( m_rank );
			if( pr >= 10000 ) {
				pr = 9990;
			}
			m_rankList.Add( pr );
			for( int i = 10 ; i <= range ; i += 10 ) {
				int t = pr - i;
				if( t >= 0 ) {
					m_rankList.Add( t );
				}
				t = pr + i;
				if( t < 10000 ) {
					m_rankList.Add( t );
				}
			}
		}
		else {
			// Serial matching uses a single bucket: m_top for rates at or above it, otherwise the
			// rank block's low rate.
			int target = 0;
			int rate = PlayerData.Instance.GetRate();
			if (rate >= m_top) {
				target = m_top;
			}
			else {
				target = m_lowRate;
			}
			m_rankList.Add(target);
		}
	}

	public void SetMatchMakeMode(eMMMode mode) {
		m_mode = mode;
	}

	public void SetPlayerRank(int rate) {
		// Rounds to the nearest 10 with halves going up: 1234 becomes 1230 and 1235 becomes 1240.
		// The result is capped at 9990 and then masked.
		int r = rate % 10;
		rate -= r;
		if (r >= 5) {
			rate += 10;
		}
		m_rank = rate;
		if( m_rank >= 10000 ) {
			m_rank = 9990;//念のため
		}
		DataProtector dp = DataProtector.Instance;
		m_rank = dp.Mask( m_rank );
	}

	public void SetCuldLib(EvviTor lib) {
		m_clib = lib;
	}

	public void SetMessagePanel( MessagePanel msg ) {
		m_msg = msg;
	}

	public void SetDuelPanel( DuelPanel msg ) {
		m_duel = msg;
	}

	public void Quit() {
		m_quit = true;
	}

	public void SetAgent(PMAgent agent) {
		m_agent = agent;
	}

	public void SetVersion(int ver) {
		m_ver = GameMode.Instance.GetVersion() + "_" + ver;
	}

	public string GetVersion() {
		return m_ver;
	}

	public string GetReplayVersion() {
		return "3";
	}

	//-----

	public bool Connect(CloudRegionCode region)
	{
		// Refuses while the CCU wait runs, while a disconnect is pending, or before SetVersion.
		// Returns true at once when already connected. Region none picks the best cloud server.
		if (m_maxCcu) {
			return false;
		}
	    if (m_disconnect) {
			return false;
		}
		if (string.IsNullOrEmpty(m_ver)) {
			return false;
		}
		if (IsConnected()) {
			return true;
		}
	    m_disconnectCall = false;
		m_disconnect = false;
		m_roomOwner = false;
		m_region = region;

		m_phase = ePhase.Connect;
		PhotonNetwork.autoJoinLobby = true;
		if (m_region == CloudRegionCode.none)
		{
			return PhotonNetwork.ConnectToBestCloudServer( m_ver );
		}
		else
		{
			return PhotonNetwork.ConnectToRegion(m_region, m_ver);
		}
	}
    private bool m_connectError = false;

	private void OnConnectedToMaster() {
		m_connect = true;
	}

    private void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        // A failure we caused by calling Disconnect is not reported as an error.
        if (m_disconnectCall) {
            m_phase = ePhase.None;
        } else {
            m_phase = ePhase.ConnectError;
            m_connectError = true;
        }
    }

    public void Disconnect() {
		// m_disconnectCall is set even when not connected, so a later failure callback is treated
		// as intended.
		m_disconnectCall = true;
		if (!IsConnectedOrTry()) {
			return;
		}
		m_phase = ePhase.None;
		m_disconnect = true;

		PhotonNetwork.Disconnect();
	}

	private void OnDisconnectedFromPhoton() {
		// A drop we did not ask for goes through LeftRoom, which records a loss if a duel had
		// started.
		if (m_phase != ePhase.LeftRoom && m_phase != ePhase.ToArena) {
			if (m_disconnect || m_disconnectCall) {
				m_phase = ePhase.None;
			}
			else {
				LeftRoom();
			}
		}
        DisconnectStatus();
	}
    
	public bool IsConnected() {
		return m_connect;
	}

	public bool IsConnectedOrTry() {
		return (IsConnected() || m_phase == ePhase.Connect);
	}

	public void SetSendRate( int rate, int rateSerialize ) {
		PhotonNetwork.sendRate = rate;
		PhotonNetwork.sendRateOnSerialize = rateSerialize;
	}

	public void SetResends( int qcnt, int cnt ) {
		PhotonNetwork.QuickResends = qcnt;
		PhotonNetwork.MaxResendsBeforeDisconnect = cnt;
	}

    // occurs when the CCU limit is reached (on connecting to Photon)
    // Clients should not simply retry to connect. It makes sense to inform the user and stop trying to connect.
    private void OnPhotonMaxCccuReached() {
        // m_maxCcu blocks Connect until Update clears it after Const.CcuTime.
        DisconnectStatus();
		m_maxCcu = true;
		m_ccuTime = Time.realtimeSinceStartup;
    }

	public bool IsMaxCcu() {
		return m_maxCcu;
	}
    
    /// <summary>
    /// Resets connection and room flags. Start calls it, and so does each disconnect path.
    /// </summary>
    private void DisconnectStatus() {
	    m_connect = false;
	    m_disconnect = false;
		m_toRoom = false;
		m_inRoom = false;
		m_roomOwner = false;
        m_connectError = false;
		m_disconnectCall = false;
    }

    public bool IsConnectError() {
	                                                             return( m_connectError );
    }
    
    public void ClearConnectError() {
                                                                         m_connectError = false;
    }
    
	/// <summary>
	/// The lobby is rejoined after every room leave, so the next step depends on why we left.
	/// </summary>
	private void OnJoinedLobby() {
		m_connect = true;
		switch( m_phase ) {
			case ePhase.WaitLobby:
				if( m_aiFight ) {
					m_phase = ePhase.StartAiMatch;
				}
				else {
						++m_matchTurn;
						StartMatchMake( false );
				}
				break;
			case ePhase.IllegalMatch:
				RestartMatch();
				break;
			case ePhase.SameMatch:
				// After a refused pairing, the owner moves to the next pass, while a guest
				// restarts from the first.
				if( Preferences.Instance.IsEnableAi() ) {
					m_phase = ePhase.StartAiMatch;
				}
				else {
					if (m_roomOwner) {
						if (m_matchTurn < m_matching.Length) {
							++m_matchTurn;
						}
						StartMatchMake(false);
					}
					else {
						RestartMatch();
					}
				}
				break;
		}
	}

	private void OnLeftLobby() {
		Debug.Log( "LeftLobby" );
	}
	
	//-----

	public RoomInfo[] GetRoomList() {
		return PhotonNetwork.GetRoomList();
	}

	public bool Join(string name) {
		if( m_cancelGame ) {
			return false;
		}
		m_toRoom = true;
		m_inRoom = true;
		m_roomOwner = false;
		return PhotonNetwork.JoinRoom(name);
	}
	
	public bool Join(int rank, bool serial) {
		// The rank key plus m_debugMatch must equal the "r" value set in CreateRoom for a join to
		// match. The rank and mode are kept for the one-second retry in Update.
		if( m_cancelGame ) {
			return false;
		}
		m_toRoom = true;
		m_inRoom = true;
		m_roomOwner = false;
		Hashtable custom = new Hashtable {
			{ c_rankKey, (rank.ToString()+m_debugMatch) }
		};
		MatchmakingMode mode = serial ? MatchmakingMode.SerialMatching : MatchmakingMode.RandomMatching;
		
		m_joinRank = rank;
		m_joinSerial = serial;
		m_joinError = false;

		return PhotonNetwork.JoinRandomRoom( custom, 0, mode, null, null, null );
	}
	
	public bool CreateRoom(int rank) {
		// A visible two-player room that lists "r" in the lobby so random joins can filter on it.
		if( m_cancelGame ) {
			return false;
		}
		m_toRoom = true;
		m_inRoom = true;
		m_roomOwner = true;
		m_roomRank = rank;
		RoomOptions rom = new RoomOptions() {
                IsVisible = true,
                IsOpen = true,
                MaxPlayers = 2,
				CustomRoomProperties = new Hashtable { { c_rankKey, (rank.ToString()+m_debugMatch) } },
				CustomRoomPropertiesForLobby = new string[] { c_rankKey },
		};

		return PhotonNetwork.CreateRoom( null, rom, null );
	} 
	
	public bool CloseRoom() {
		if( !IsInRoom() ) {
			return false;
		}
		Room room = PhotonNetwork.room;
		if( room == null ) {
			return false;
		}
		room.IsOpen = false;
		return true;
	}
	
	public bool LeaveRoom() {
		// When not in a room, returns false, and callers then restart matching instead of waiting
		// for OnLeftRoom.
		if( IsInRoom() ) {
			return PhotonNetwork.LeaveRoom();
		}
		m_inRoom = false;
		return false;
	}

	private void OnPhotonCreateRoomFailed() {
		m_toRoom = false;
		m_inRoom = false;
		m_roomOwner = false;
		if( m_cancelGame )	{
			return;
		}
		// Keeps retrying the same rank until the player cancels.
		m_createCnt++;
		CreateRoom( m_roomRank );
	}

	private void OnJoinedRoom() {
		// Every room entry resets start time, offset and inputs. The owner waits for a player,
		// while a guest starts the exchange at once.
		m_toRoom = false;
		m_startTime = -1;
		m_offset = 0;
		m_input.Clear();
		m_uinput.Clear();
		if( m_inRoom && !m_cancelGame ) {
			if( m_roomOwner ) {
				if( m_duel != null && !m_duel.IsOn() ) {
					m_duel.XOn("対戦相手を探しています", true);
				}
			}
			else {
				ReadyGame();
			}
		}
	}
	
	private void LeftRoom() {
		// Records a loss if a duel had started, and shows the message unless this was an AI duel.
		m_inRoom = false;
		if (SceneChanger.Instance.CurrentSceneX() != SceneChanger.eScene.Arena && m_msg != null) {
			if (!m_aiFight) {
				m_msg.WOn("対戦サーバーとの通信が切れました", true, false, string.Empty, true);
			}
			m_wait = false;
		}
		m_phase = ePhase.LeftRoom;
		if (m_startGame) {
			if (!PlayerData.Instance.SetGameResult(PlayerData.eResult.Lose, GetEnemyRate(), GameMode.Instance.GetMode(), m_clib.IsBravelyReward())) {
				GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
				return;
			}
			m_myResult.m_result = PlayerData.eResult.Lose;
			m_gameEnd = true;
		}
	}

	private void OnLeftRoom() {
		// The first flag that matches decides the next phase. m_inRoom is cleared in every case.
		if (m_illegalMatch) {
			m_phase = ePhase.IllegalMatch;
		}
		else if (m_sameMatch) {
			m_phase = ePhase.SameMatch;
		}
		else if (m_cancelGame) {
			if (m_phase != ePhase.ToArena) {
				m_phase = ePhase.LeaveMyself;
			}
		}
		else if (m_phase == ePhase.WaitLeave) {
			m_phase = ePhase.WaitLobby;
		}
		else if (m_gameEnd) {
			m_phase = ePhase.ToArena;
		}
		else if (m_inRoom) {
			LeftRoom();
		}
		m_inRoom = false;
	}

	/// <summary>
	/// Only the owner gets this: the room closes to others and the exchange begins.
	/// </summary>
	private void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		CloseRoom();
		ReadyGame();
	}

	private void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
		if (m_illegalMatch) {
			return;
		}
		if (m_sameMatch) {
			return;
		}
		// A drop before the end, while readying, starting or playing, counts as our win. The win
		// is stored only if the enemy rate is known (0 or more).
		if (!m_gameEnd && !m_aiFight) {
			if (m_phase == ePhase.Play || m_phase == ePhase.Ready || m_phase == ePhase.Start) {
				if (m_msg != null) {
					m_msg.WOn("対戦相手の通信が切れました", true, false, string.Empty, true);
					m_wait = false;
					m_enemyOut = true;
				}
				int enemyRate = GetEnemyRate();
				if (enemyRate >= 0) {
					if (!PlayerData.Instance.SetGameResult(PlayerData.eResult.Win, GetEnemyRate(), GameMode.Instance.GetMode(), true)) {
						GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
						return;
					}
				}
				m_myResult.m_result = PlayerData.eResult.Win;
				m_phase = ePhase.LeaveOther;
				m_gameEnd = true;
			}
		}
	}

	private void OnPhotonJoinRoomFailed(object[] codeAndMsg) {
		// A failed join moves on to the next bucket unless the player cancelled.
		m_toRoom = false;
		m_inRoom = false;
		if( m_cancelGame )	{
			return;
		}
		m_mmCnt++;
		MatchMake();
	}

	private void OnPhotonRandomJoinFailed() {
		m_toRoom = false;
		m_inRoom = false;
		if( m_cancelGame )	{
			return;
		}
		m_mmCnt++;
		MatchMake();
	}

	public bool IsInRoom() {
		return PhotonNetwork.inRoom;
	}

	public bool IsRoomOwner() {
		return m_roomOwner;
	}

	private void OnPhotonCustomRoomPropertiesChanged( Hashtable propertiesThatChanged ) {
		// The owner's published start time, read by the Start phase.
		if( propertiesThatChanged.ContainsKey( c_startTimeKey ) ) {
			m_startTime = (double)propertiesThatChanged[ c_startTimeKey ];
		}
	}
	
	//-----

	public void SendCommands() {
		PhotonNetwork.SendOutgoingCommands();
	}

	public PlayerData.eResult GetGameResult( EvviTor.GameResult result ) {
        // Online, the left side is the room owner, so LeftWon is a win only for the owner.
        // Offline, left is always the player. Any other value is a Draw.
        bool isNet = GameMode.Instance.IsNet();
        switch( result ) {
            case EvviTor.GameResult.LeftWon:
                return( isNet == true ) ? ( ( m_roomOwner == true ) ? PlayerData.eResult.Win : PlayerData.eResult.Lose ) : PlayerData.eResult.Win;
            case EvviTor.GameResult.RightWon:
                return( isNet == true ) ? ( ( m_roomOwner == true ) ? PlayerData.eResult.Lose : PlayerData.eResult.Win ) : PlayerData.eResult.Lose;
            case EvviTor.GameResult.Drawn:
                break;
        }
		return PlayerData.eResult.Draw;
	}

	public int GetEnemyRate() {
        DataProtector dp = DataProtector.Instance;
        return dp.Mask( m_enemyInfo.m_rate );
	}

	private void SetEnemyRate(int rate) {
        DataProtector dp = DataProtector.Instance;
        m_enemyInfo.m_rate = dp.Mask( rate );
	}
	
	private int GetEnemyLevel() {
        DataProtector dp = DataProtector.Instance;
        return dp.Mask( m_enemyInfo.m_lvl );
	}
}
