/*
 * One row of the quest list. Setup fills in the name, the clear mark and the daily tint, and wires
 * the play button. Update keeps an unlocked row's button enabled only while GameMode is off and
 * the backend is reachable. A play request can come from the button or from a scroll-rect click
 * that lands on it. It must pass the list's freeze check, the GameMode freeze check and the tab
 * panel's event check. For cleared quests it then checks the daily retry counter before the parent
 * QuestScrollController plays the quest or asks for confirmation.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestItemController : ScrollItem {
    [SerializeField]
    private Sprite m_clear;
    [SerializeField]
    private Sprite[] m_imageList;
    [SerializeField]
    private Color m_color;

    private int m_id;
    private Text m_name;
    private Image m_clearImg;
    private Button m_play;
    private bool m_clearF;
    private bool m_unlock;
    private bool m_daily;
    private TabPanelController m_tc;

    void Update() {
        if (m_unlock) {
            m_play.interactable = !GameMode.Instance.IsOn() && mBaaSManager.Reachable();
        }
    }

    public void Setup(int id, string name, bool unlock, bool clear, TabPanelController tc, bool daily) {
        m_tc = tc;
        // Daily quests count as unlocked even when the stage order would lock them; the button's
        // initial interactable uses the raw unlock flag, but Update overrides it from the next
        // frame.
        m_unlock = unlock || daily;
        m_id = id;
        m_daily = daily;
        m_clearF = clear;
        m_name = transform.Find("NameText").GetComponent<Text>();
        m_clearImg = transform.Find("clearImage").GetComponent<Image>();
        m_play = transform.Find("PlayButton").GetComponent<Button>();
        m_play.onClick.AddListener(()=> {
            OnPlayClick();
        });
        m_play.interactable = unlock;
        if (m_unlock) {
            SetCamera("Main Camera");
            // Only unlocked rows listen to the scroll rect; OnDragScroll forwards the click only
            // when it lands on the play button.
            m_scrollRect.onClicked.AddListener(OnDragScroll);
        }
        m_name.text = name;
        if (m_clearF) {
            m_clearImg.sprite = m_clear;
        }
        if (m_daily) {
            Image img = gameObject.GetComponent<Image>();
            if (img != null) {
                img.color = m_color;
            }
        }
    }

    public void Unlock() {
        m_unlock = true;
        m_play.interactable = true;
    }

    private void OnPlayClick() {
        var scroll = m_parent as QuestScrollController;
        if(scroll.IsFreeze()) {
            return;
        }
        if (GameMode.Instance.IsFreeze()) {
            return;
        }
        if (m_tc.IsEventDisable()) {
            return;
        }
        // Replaying a cleared quest: once the retry count n is at or above Const.QuestRetryMax,
        // the list shows a confirmation through Retry instead of playing directly.
        if (m_clearF) {
            int n = PlayerData.Instance.GetQuestRetry();
            if (Const.QuestRetryMax <= n) {
                scroll.Retry(m_id);
                return;
            }
            // A false return from IncQuestRetry is treated as the cheat state and routed through
            // the list.
            if (!PlayerData.Instance.IncQuestRetry()) {
                scroll.Cheat();
                return;
            }
        }
        // Passing true makes Play sound the OK effect.
        scroll.Play(m_id,true);
    }

    private void OnDragScroll(Vector2 sp, Vector2 ep) {
        if (IsActive(m_play, sp, ep)) {
            OnPlayClick();
        }
    }
}
