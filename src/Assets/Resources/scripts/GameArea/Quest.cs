/*
 * Runs the quest screen. Awake wires up the reward panel, the message panel, the quest list and
 * the network-error indicator, and registers the message panel and net error with GameMode;
 * OnDestroy clears both. On the first Update, if the previous scene was Main, it hands the
 * player's old and new data to the reward panel and enters the Reward phase. Update then polls the
 * reward panel until it ends, and a non-empty message from it freezes the list and transitions to
 * the Book scene. SetCheat stops all phase handling, and NewQuest rebuilds the list.
 */
using UnityEngine;
using UnityEngine.UI;

public class Quest : MonoBehaviour {
    private enum ePhase {
        None,
        Reward,
    }

    private ePhase m_phase;
    private MessagePanel m_msg;
    private RewardController m_reward;
    private bool m_first = true;
    /// <summary>
    /// Once SetCheat sets this, Update skips phase handling for the rest of this component's life.
    /// </summary>
    private bool m_cheat;
    private QuestScrollController m_quest;
    private NetError m_net;
    private TabPanelController m_tc;

    void Awake() {
        m_reward = transform.Find("RewardPanel").GetComponent<RewardController>();
        m_msg = transform.Find("MessagePanel").GetComponent<MessagePanel>();
        m_quest = transform.Find("QuestPanel/QuestScrollBg").GetComponent<QuestScrollController>();
        m_tc = GameObject.Find("TabPanel").GetComponent<TabPanelController>();
        m_quest.SetMessagePanel(m_msg,m_tc);
        GameMode.Instance.SetMessagePanel(m_msg);
        m_net = transform.Find("lost_wave").GetComponent<NetError>();
        GameMode.Instance.SetNetError(m_net);
    }

	// Use this for initialization
	void Start () {
        m_phase = ePhase.None;
	}
	
	// Update is called once per frame
	void Update () {
        if (m_first) {
            m_first = false;
            FirstUpdate();
        }
        if (m_cheat) {
            return;
        }
        switch (m_phase) {
        case ePhase.None:     
            break;

        case ePhase.Reward:
            {
                string mes;
                // IsEnd hands back a message through mes; when it is null or empty, the screen
                // simply returns to the None phase and stays here.
                if (m_reward.IsEnd(out mes)) {
                    m_phase = ePhase.None;
                    if (!string.IsNullOrEmpty(mes)) {
                        // Freezing the list blocks further Play requests while the scene
                        // transition runs.
                        m_quest.Freeze();
                        SceneChanger.Instance.SetMessage(mes);
                        SceneChanger.Instance.TransitOut(SceneChanger.eScene.Book, 0.0f, true);
                    }
                }
            }
            break;
        }
	}
    
    void OnDestroy() {
        // Both are reset to null so that GameMode keeps no reference to this screen's panels after
        // it is destroyed.
        GameMode.Instance.SetMessagePanel(null); 
        GameMode.Instance.SetNetError(null);
    }

    private void FirstUpdate() {
        TabPanelController tc = transform.Find("TabPanel").GetComponent<TabPanelController>();
        tc.SetMode(TabPanelController.eMode.Quest);
        var last = SceneChanger.Instance.LastScene();
        if (last == SceneChanger.eScene.Main) {
            m_phase = ePhase.Reward;
            m_reward.Setup(PlayerData.Instance.GetOldNewData(),this);
        }
        GameMode.Instance.SetMode(GameMode.eMode.None);
    }

    public void SetCheat() {
        m_cheat = true;
        GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
    }

    public void NewQuest() {
        m_quest.SetupQuest();
    }
}
