/*
 * Keeps one persistent clock that asks the server for its time through mBaaSManager, shifts the
 * reply by a nine-hour offset and then answers Now() as that stored time plus the real time
 * elapsed since it arrived. Go() starts the phase machine that Update advances each frame: GetTime
 * sends the request, WaitTime polls it and retries on failure, and an unreachable network moves to
 * NetworkError until the message panel is closed. When the app resumes after a finished fetch, the
 * time is fetched again and a pending reset is reported through IsReset and IsResetX. Static
 * helpers turn a date into text in the order the language setting asks for.
 */
using System;
using UnityEngine;

public class SystemTimer : MonoBehaviour {
	[SerializeField]
	private int   m_year;
	[SerializeField]
	private int   m_month;
	[SerializeField]
	private int   m_day;

	enum ePhase {
		None = 0,
		GetTime,
		WaitTime,
		Ready,
		Error,
		NetworkError,
	}
	
	/// <summary>
	/// Update switches on m_phase; m_rphase records the phase to go back to when the network
	/// message is closed without abort.
	/// </summary>
	private ePhase  m_phase;
	private ePhase  m_rphase;
	/// <summary>
	/// Zeroed by Go(); each failed reply adds one, and the sixth failure ends in Error.
	/// </summary>
	private int     m_retryCnt;

	/// <summary>
	/// Added to the parsed server time in WaitTime and subtracted again in GetUtcTime, so the two
	/// steps cancel out.
	/// </summary>
	private TimeSpan m_jst = new TimeSpan(9, 0, 0);
	private DateTimeHolder m_serverDate = new DateTimeHolder();
	/// <summary>
	/// Value of Time.realtimeSinceStartup when the server time was stored; Now() adds the seconds
	/// since then.
	/// </summary>
	private float   m_rcvAppDate;
	private bool    m_resume = false;
	private NetError m_net;
	private MessagePanel m_msg;
	/// <summary>
	/// Set on resume and cleared when fresh time arrives, so IsReset can report true only while
	/// that refetch is pending.
	/// </summary>
	private bool    m_resetTimer = false;
	private bool    m_inShop = false;
	private bool    m_disableReset = false;
	
	private static SystemTimer s_instance;

	public static SystemTimer Instance {
		get {
			return s_instance;
		}
	}

	void Awake()
	{
		// The first instance survives scene loads and any later copy destroys its own object, so
		// Instance keeps pointing at the first one.
		if (s_instance == null) {
        	s_instance = this;
        	DontDestroyOnLoad(gameObject);
        } else {
        	Destroy(gameObject);
        }
	}

	void Update()
	{
		switch (m_phase) {
		case ePhase.None:
			break;
		case ePhase.GetTime:
			// In the Main scene outside duel modes NotReachable leaves the phase at GetTime, so
			// the check repeats every frame until the network is back.
			if (mBaaSManager.Reachable()) {
				// The phase moves on only when the request is accepted; otherwise GetTime simply
				// tries again next frame.
				if (mBaaSManager.Instance.GetData(PlayerData.Instance.GetMaintenanceBucketName(), "MtMvgqNDNbn7dL0N")) {
					m_phase = ePhase.WaitTime;
				}
			} else {
				NotReachable();
			}
			break;
		case ePhase.WaitTime:
			if (! mBaaSManager.Instance.IsExec()) {
				if (mBaaSManager.Instance.IsSuccess()) {
					if (m_net != null) {
						m_net.Off();
					}
					string[] dts = mBaaSManager.Instance.GetData().GetDate();
					if (dts != null && dts.Length > 0) {
						// The reply is made UTC and then moved forward nine hours, so a UTC time
						// of 15:30 becomes 00:30 of the next day.
						DateTime dt = DateTime.Parse(dts[0]).ToUniversalTime() + m_jst;
						int year = dt.Year;
						int month = dt.Month;
						int day = dt.Day;
						// The shifted value is marked Utc; GetUtcTime and GetLocalTime treat it as
						// shifted by the offset and undo that.
						m_serverDate.Set(new DateTime(year, month, day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond, DateTimeKind.Utc));
						m_rcvAppDate = Time.realtimeSinceStartup;
						m_phase = ePhase.Ready;
						m_resetTimer = false;
						// A refetch started by OnApplicationPause lets the game resume once the
						// new time is in place.
						if (m_resume) {
							m_resume = false;
							GameMode.Instance.Resume(false);
						}
					} else {
						m_phase = ePhase.Error;
					}
				} else { // サーバー起動時にオブジェクトがなくデータを取れなかった場合
					// Only during a refetch after resume does an invalid user end the wait and
					// resume the game with true, without retrying.
					if (m_resetTimer && ! mBaaSManager.Instance.IsValidUser()) {
						// 不正ユーザー
						if (m_net != null) {
							m_net.Off();
						}
						m_resume = false;
						m_resetTimer = false;
						GameMode.Instance.Resume(true);
					} else {
						// With m_retryCnt starting at 0, failures one to five go back to GetTime
						// and the sixth sets Error.
						if (++m_retryCnt >= 6) {
							// The network error panel is shown with the request result only for a
							// valid user.
							if (mBaaSManager.Instance.IsValidUser() && m_net != null) {
								m_net.On(mBaaSManager.Instance.GetResult());
							}
							m_phase = ePhase.Error;
						} else {
							if (m_net != null) {
								m_net.Off();
							}
							m_phase = ePhase.GetTime;
						}
					}
				}
			}
			break;
		case ePhase.NetworkError:
			// With no panel to wait for, the only way out is Error; if the user aborts the retry
			// the phase also ends in Error.
			if (m_msg == null) {
				m_phase = ePhase.Error;
			} else if (! m_msg.IsOn()) {
				if (m_msg.IsAbort()) {
					m_phase = ePhase.Error;
				} else {
					m_phase = m_rphase;
				}
			}
			break;
		case ePhase.Ready:
		case ePhase.Error:
			break;
		}
	}

	bool IsNet()
	{
		GameMode.eMode mode = GameMode.Instance.GetMode();
		return ((mode == GameMode.eMode.Duel) || (mode == GameMode.eMode.RankingDuel));
	}

	void OnApplicationPause(bool isPause) {
		// Refetches only on resume, only after a fetch has completed and not while the shop has
		// set m_inShop.
		if (! isPause && (m_phase == ePhase.Ready)) {
			if (! m_inShop) {
				m_resetTimer = true;
				m_resume = true;
				Go();
			}
		}
	}
	
	public void SetInShop(bool isp)
	{
		m_disableReset = isp;
		m_inShop = isp;
	}
	
	public void SetNetError(NetError net)
	{
		m_net = net;
	}
	
	public void SetMessagePanel(MessagePanel msg)
	{
		m_msg = msg;
	}
	
	void NotReachable()
	{
		// These conditions match those in the GetTime branch: no message and no phase change in
		// the Main scene outside duel modes.
		if ((SceneChanger.Instance.CurrentScene() == SceneChanger.eScene.Main) && ! IsNet()) {
			return;
		}
		m_rphase = m_phase;
		if (m_msg == null) {
			m_phase = ePhase.Error;
		} else {
			m_phase = ePhase.NetworkError;
			// The retry message is opened only if the panel isn't already showing, so repeated
			// frames don't reopen it.
			if (! m_msg.IsOn()) {
				m_msg.RetryOn("サーバーとの通信ができません\n通信環境を整えてください");
			}
		}
	}
	
	public void Go()
	{
		m_phase = ePhase.GetTime;
		m_retryCnt = 0;
	}
	
	public void DisableReset(bool d)
	{
		m_disableReset = d;
	}

	public bool IsReset()
	{
		// Every blocking check returns false first; only then does a resume reported by GameMode,
		// or a pending refetch, give true.
		if ((m_msg != null) && m_msg.IsOn()) {
			return false;
		}
		if (m_disableReset) {
			return false;
		}
		if (! mBaaSManager.Reachable()) {
			return false;
		}
		if (SceneChanger.Instance.CurrentScene() == SceneChanger.eScene.Main) {
			return false;
		}
		if (GameMode.Instance.IsResume()) {
			return true;
		}
		return m_resetTimer;
	}

	public bool IsResetX()
	{
		if (! mBaaSManager.Reachable()) {
			return false;
		}
		if (GameMode.Instance.IsResumeX()) {
			return true;
		}
		return m_resetTimer;
	}

	public bool IsReady()
	{
		return m_phase == ePhase.Ready;
	}

	public bool IsError()
	{
		return m_phase == ePhase.Error;
	}

	/// <summary>
	/// If the time was stored at realtime 100.0 as 12:00:00, a call at 160.5 returns 12:01:00.5.
	/// </summary>
	public DateTime Now()
	{
		DateTime dt = m_serverDate.Get();
		float elapsed = Time.realtimeSinceStartup - m_rcvAppDate;
		return dt.AddSeconds(elapsed);
	}

	public DateTime GetUtcTime(DateTime tm)
	{
		DateTime jst = tm - m_jst;
		// Rebuilt field by field so the result is marked Utc for the conversion in GetLocalTime.
		return new DateTime(jst.Year, jst.Month, jst.Day, jst.Hour, jst.Minute, jst.Second, jst.Millisecond, DateTimeKind.Utc);
	}

	public DateTime GetLocalTime(DateTime jstUtc)
	{
		TimeZone localZone = TimeZone.CurrentTimeZone;
		return localZone.ToLocalTime(GetUtcTime(jstUtc));
	}
	
	public DateTime GetLocalNow()
	{
		return GetLocalTime(Now());
	}

	public static string GetDateString(DateTime lt)
	{
		switch (Language.GetDateFormatOrder()) {
		case Language.DateFormatOrder.YMD:
		default:
			// Any order other than MDY and DMY uses this year-first form.
			return String.Format("{0:0000}/{1:00}/{2:00}", lt.Year, lt.Month, lt.Day);
		case Language.DateFormatOrder.MDY:
			return String.Format("{0:00}/{1:00}/{2:0000}", lt.Month, lt.Day, lt.Year);
		case Language.DateFormatOrder.DMY:
			return String.Format("{0:00}/{1:00}/{2:0000}", lt.Day, lt.Month, lt.Year);
		}
	}

	public static string GetDateShortString(DateTime lt)
	{
		switch (Language.GetDateFormatOrder()) {
		case Language.DateFormatOrder.YMD:
		default:
			// The year-first order and any unknown order give month/day without the year, the same
			// as MDY.
			return String.Format("{0:00}/{1:00}", lt.Month, lt.Day);
		case Language.DateFormatOrder.MDY:
			return String.Format("{0:00}/{1:00}", lt.Month, lt.Day);
		case Language.DateFormatOrder.DMY:
			// Day first: month 3, day 7 gives "07/03".
			return String.Format("{0:00}/{1:00}", lt.Day, lt.Month);
		}
	}

	public static string GetDateLongString(DateTime lt)
	{
		switch (Language.GetDateFormatOrder()) {
		case Language.DateFormatOrder.YMD:
		default:
			return String.Format("{0:0000}/{1:00}/{2:00} {3:00}:{4:00}", lt.Year, lt.Month, lt.Day, lt.Hour, lt.Minute);
		case Language.DateFormatOrder.MDY:
			return String.Format("{0:00}/{1:00}/{2:0000} {3:00}:{4:00}", lt.Month, lt.Day, lt.Year, lt.Hour, lt.Minute);
		case Language.DateFormatOrder.DMY:
			return String.Format("{0:00}/{1:00}/{2:0000} {3:00}:{4:00}", lt.Day, lt.Month, lt.Year, lt.Hour, lt.Minute);
		}
	}

	public static string GetDateLongShortString(DateTime lt)
	{
		switch (Language.GetDateFormatOrder()) {
		case Language.DateFormatOrder.YMD:
		default:
			return String.Format("{0:00}/{1:00} {2:00}:{3:00}", lt.Month, lt.Day, lt.Hour, lt.Minute);
		case Language.DateFormatOrder.MDY:
			return String.Format("{0:00}/{1:00} {2:00}:{3:00}", lt.Month, lt.Day, lt.Hour, lt.Minute);
		case Language.DateFormatOrder.DMY:
			return String.Format("{0:00}/{1:00} {2:00}:{3:00}", lt.Day, lt.Month, lt.Hour, lt.Minute);
		}
	}
}
