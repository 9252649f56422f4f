/*
 * Ranking screen for one block and season. Start records the player's block and calls Init with -1
 * so that the selector starts on the player's current block. It then clears the header texts and
 * hides the panel. The first Update calls SetupSeason, which loads the selected block's data,
 * fills the header with its name, the season dates and the rating range, refreshes the rank label
 * and asks the scroll controller to load the list; block clicks and the season toggle run it
 * again. Each Update enables the return, season and block buttons only while the scroll isn't
 * reading. InitSC finds the scroll controller on demand, so SetNetError also works before Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class RankingPanelController : RankingBasePanelController {
    private Text m_blockTxt;
    private Text m_start;
    private Text m_end;
    private Text m_startR;
    private Text m_endR;
    private Text m_rankTxt;
    private Text m_rank;
    private Button m_season;
    private Text m_seasonTxt;
    private bool m_isLast = false;
    private RankingScrollController m_sc;
    /// <summary>
    /// The block highlighted as the player's: the current or the last season's, following m_isLast.
    /// </summary>
    private int m_myBlock = -1;
    private Arena m_arena;

    void Start() {
        m_isLast = false;
        m_myBlock = PlayerData.Instance.GetRankBlock();
        Init(-1);
        m_blockTxt = transform.Find("RankHeaderPanel/BlockText").GetComponent<Text>();
        m_start = transform.Find("RankHeaderPanel/StartDateText").GetComponent<Text>();
        m_end = transform.Find("RankHeaderPanel/EndDateText").GetComponent<Text>();
        m_rankTxt = transform.Find("RankHeaderPanel/ranktitle").GetComponent<Text>();
        m_rank = transform.Find("RankHeaderPanel/RankText").GetComponent<Text>();
        m_startR = transform.Find("RankHeaderPanel/StartRate").GetComponent<Text>();
        m_endR = transform.Find("RankHeaderPanel/EndRate").GetComponent<Text>();
        m_season = transform.Find("RankHeaderPanel/MonthChangeButton").GetComponent<Button>();
        m_season.onClick.AddListener(() => {
            OnSeasonClick();
        });
        m_seasonTxt = m_season.transform.Find("Text").GetComponent<Text>();
        m_blockTxt.text = string.Empty;
        m_start.text = string.Empty;
        m_end.text = string.Empty;
        m_startR.text = string.Empty;
        m_endR.text = string.Empty;
        m_seasonTxt.text = string.Empty;
        m_rank.gameObject.SetActive(false);
        m_rankTxt.gameObject.SetActive(false);
        InitSC();
        Off();
    }

    void Update() {
        if (m_first) {
            m_first = false;
            FirstUpdate();
        }
        bool on = !m_sc.IsReading();
        m_rc.SetReturn(on);
        // The season toggle is also off while GameMode is on.
        m_season.interactable = on && !GameMode.Instance.IsOn();
        m_rc.UpdateRank(on,m_myBlock);
        if (m_cheat) {
            return;
        }
    }

    private void FirstUpdate() {
        SetupSeason();
    }

    private void InitSC() {
        if (m_sc == null) {
            m_sc = transform.Find("RankingScrollBg").GetComponent<RankingScrollController>();
        }
    }

    public void SetNetError(NetError net) {
        InitSC();
        m_sc.SetNetError(net);
    }

    public void SetArena(Arena a) {
        m_arena = a;
    }

    /// <summary>
    /// Shows the arena again, so SetArena must have been called before Return.
    /// </summary>
    protected override void _Return() {
        m_arena.On();
    }
    protected override void _OnRank() {
        SetupSeason();
    }

    private void OnSeasonClick() {
        if (GameMode.Instance.IsFreeze()) {
            return;
        }
        SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
        // Each click flips between current and last season and reloads with the matching player
        // block.
        m_isLast = !m_isLast;
        if (m_isLast) {
            m_myBlock = PlayerData.Instance.GetLastRankBlock();
        }
        else {
            m_myBlock = PlayerData.Instance.GetRankBlock();
        }
        SetupSeason();
    }

    public void UpdateRank() {
        int n = m_rc.GetBlock();
        int rank = m_isLast ? PlayerData.Instance.GetLastRank() : PlayerData.Instance.GetRank();
        m_rank.text = rank.ToString() + "位";
        bool on = true;
        // The rank label and its title show only when the viewed block is the one the player
        // belongs to in that season.
        if (m_isLast) {
            on = (PlayerData.Instance.GetLastRankBlock() == n);
        }
        else {
            on = (PlayerData.Instance.GetRankBlock() == n);
        }
        m_rank.gameObject.SetActive(on);
        m_rankTxt.gameObject.SetActive(on);
    }

    private void SetupSeason() {
        int n = m_rc.GetBlock();
        // m_cheat is filled straight from the lookup; when true, the panel enters the cheat state
        // and nothing is shown.
        RankingBlockData rd = ResourceManager.Instance.GetRankingData(n, out m_cheat);
        if (m_cheat) {
            SetCheat();
            return;
        }
        m_blockTxt.text = rd.GetName() + "ランキング";
        var year = PlayerData.Instance.GetYear();
        var month = PlayerData.Instance.GetMonth();
        if (m_isLast) {
            // The last season is the previous calendar month, wrapping month 1 to month 12 of the
            // year before.
            month--;
            if(month < 1) {
                month = 12;
                year--;
            }
        }
        var nyear = year;
        var nmonth = month + 1;
        if(nmonth > 12) {
            nmonth = 1;
            nyear++;
        }
        // A season runs from 04:00 UTC on the first of its month to one second before 04:00 UTC on
        // the first of the next, shown in local time; month 12 ends in month 1 of the next year.
        var dt = new System.DateTime(year, month, 1, 4, 0, 0, 0, System.DateTimeKind.Utc);
        var dte = new System.DateTime(nyear, nmonth, 1, 4, 0, 0, 0, System.DateTimeKind.Utc) - new System.TimeSpan(0, 0, 1);
        m_start.text = SystemTimer.GetDateLongString(SystemTimer.Instance.GetLocalTime(dt));
        m_end.text = SystemTimer.GetDateLongString(SystemTimer.Instance.GetLocalTime(dte));
        m_startR.text = rd.GetRatingLow().ToString();
        int high = rd.GetRatingHigh();
        // A negative upper rating means no upper bound, so the field stays blank.
        if (high >= 0) {
            m_endR.text = high.ToString();
        }
        else {
            m_endR.text = string.Empty;
        }
        UpdateRank();
        // The toggle's label names the season it will switch to.
        m_seasonTxt.text = m_isLast ? "今シーズンへ" : "前シーズンへ";
        m_sc.ReadRanking(n, m_isLast, this);
    }
}
