/*
 * Builds and drives the scrollable quest list. Start sets up the scroll view and the Layout phase,
 * so the first Update calls SetupQuest. SetupQuest creates one row for each stage whose unlock
 * level the player has reached and scrolls to a target stage. Play stores the chosen stage and
 * transitions to Main. Retry shows a confirmation, freezes the list and disables tab jumps, and
 * the Retry phase waits for the panel to close before it counts the retry and plays. The freeze
 * flag blocks Play and row clicks.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestScrollController : ScrollViewController<QuestItemController>{
    private enum ePhase {
        None,
        Layout,
        Retry,
    }
     
    [SerializeField]
    private GameObject m_prefab;

    private ePhase m_phase = ePhase.None;
    private Quest m_quest;
    private bool m_freeze;
    private MessagePanel m_msg;
    private int m_id;
    private TabPanelController m_tc;

    void Start() {
        InitScrollController("QuestScrollPanel");
        m_phase = ePhase.Layout;
        UpdateLayout();
        m_quest = GameObject.Find("Canvas/GameArea").GetComponent<Quest>();
        RectTransform rtp = transform.parent as RectTransform;
        SetImageSize(true, rtp.rect.height);
    }
	
	// Update is called once per frame
	void Update () {
        switch (m_phase) {
        case ePhase.None:
            break;

        case ePhase.Layout:
            SetupQuest();
            m_phase = ePhase.None;
            break;
        
        case ePhase.Retry:
            // Waits each frame until the message panel closes; then the list unfreezes and tab
            // jumps come back, whether the player confirmed or cancelled.
            if (!m_msg.IsOn()) {
                m_phase = ePhase.None;
                m_freeze = false;
                m_tc.EnableJump(true);
                // Only a confirmation counts the retry; Play runs without sound because Retry
                // already played it.
                if (!m_msg.IsCancel()) {
                    if (PlayerData.Instance.IncQuestRetry()) {
                        Play(m_id, false);
                    }
                    else {
                        Cheat();
                    }
                }
            }
            break;
        }
	}

    void OnDestroy() {
        CleanUpScrollController();
    }

    public void SetMessagePanel(MessagePanel msg, TabPanelController tc) {
        m_msg = msg;
        m_tc = tc;
    }

    public void SetupQuest() {
        ClearItems();
        int level = PlayerData.Instance.GetLevel();
        int num = ResourceManager.Instance.GetStageCount();
        bool cheat;
        bool unlock = true;
        for (int i = 0; i < num; i++) {
            var data = ResourceManager.Instance.GetQuestData(i + 1, out cheat);
            // A cheat flag from the quest data ends the build at once, leaving only the rows
            // created so far.
            if (cheat) {
                m_quest.SetCheat();
                return;
            }
            // Skipped stages leave the unlock chain untouched, so the next listed stage depends on
            // the last listed one.
            if (data.GetUnlock() > level) {
                continue;
            }
            var item = CreateItem(m_prefab,this);
            // A row is unlocked when the previously listed stage is cleared, and the first is
            // always unlocked; unlock then takes this stage's clear state, which is also the row's
            // clear flag. Example: stage 0 cleared, stage 1 not, so row 0 is unlocked and cleared,
            // row 1 is unlocked and not cleared, and row 2 is locked.
            bool itemUnlock = unlock;
            unlock = PlayerData.Instance.IsClearStage(i);
            item.Setup(data.GetId(), data.GetName(), itemUnlock, unlock, m_tc, data.IsDaily());
        }
        UpdateLayout();
        // 遊んだ次のステージをゲージの目安にする
        int cur = PlayerData.Instance.GetCurrentStageIdx();
        // Example: if current stage 3 is cleared and stage 4 exists uncleared, the list centres on
        // 4; otherwise it stays on 3.
        if (PlayerData.Instance.IsClearStage(cur)) {
            int n = cur + 1;
            if (PlayerData.Instance.GetStageCount() > n && !PlayerData.Instance.IsClearStage(n)) {
                cur = n;
            }
        }
        SetScrollPos(cur,0.5f,false);
    }

    public void Play(int id,bool se) {
        if(m_freeze) {
            return;
        }
        if (se) {
            SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
        }
        // Quest ids are one-based and stage indices zero-based; a false return is treated as the
        // cheat state.
        if(PlayerData.Instance.SetCurrentStageIdx(id - 1)) {
            GameMode.Instance.SetMode(GameMode.eMode.Single);
            SceneChanger.Instance.TransitOut(SceneChanger.eScene.Main, 0.0f, true);
        }
        else {
            m_quest.SetCheat();
        }
    }

    public void Retry(int id) {
        m_id = id;
        SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
        m_freeze = true;
        m_tc.EnableJump(false);
        // The confirmation says that winning a cleared quest gives no match reward, because such
        // rewards are limited per day.
        m_msg.On("勝利しても対戦報酬はもらえません。対戦しますか？\nクリア済みクエストで対戦報酬がもらえるのは\n1日10戦までです",true,true,string.Empty,true);
        m_phase = ePhase.Retry;
    }

    public void Cheat() {
        m_quest.SetCheat();
    }

    public void Freeze() {
        m_freeze = true;
    }

    public bool IsFreeze() {
        return m_freeze;
    }
}
