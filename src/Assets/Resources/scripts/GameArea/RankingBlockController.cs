/*
 * Block selector for a ranking panel. SetParent stores the parent and runs Init. Init finds the
 * optional replay button, the return button and one Rank button per ranking block, labels them and
 * records their default colors. Buttons map to blocks in reverse, so button i stands for block
 * count minus i. UpdateRank, called every frame by the parent, sets each button's interactability
 * and colors, marks the player's block and updates the replay button. A click stores the new block
 * and calls the parent's OnRank, which reads it back through GetBlock.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class RankingBlockController : LanguageBehaviour {
	[SerializeField]
	private Color m_imgColor;
	[SerializeField]
	private Color m_textColor;
	[SerializeField]
    private Color m_myColor;
	[SerializeField]
	private Color m_myTxtColor;
    [SerializeField]
    private int[] m_fontSize;

    private Button m_returnBtn;
    private Button[] m_rankBtn;
    private Text[] m_rankTxt;
    private GameObject[] m_myBlock;
    private Text m_myTxt;
    private RankingBasePanelController m_parent;
    private int m_block;
    private Color m_normalImgColor;
    private Color m_disableImgColor;
    private Color m_disableTxtColor;
    private Color m_myDisableImgColor;
    private Color m_myTxtNormalColor;
    private Button m_replay;
    private ReplayPanelController m_replayC;
    private TabPanelController m_tc;

    /// <summary>
    /// Needs m_parent already set, because it calls IsReplay and may cast the parent.
    /// </summary>
    private void Init(int block) {
        // リプレイ
        var replayT = transform.Find("GameObject/ReplayButton");
        if (replayT != null) {
            m_replay = replayT.GetComponent<Button>();
            if (m_parent.IsReplay()) {
                // Only a parent reporting IsReplay is cast to ReplayPanelController; any other
                // parent hides the button, and m_replayC stays null.
                m_replayC = (ReplayPanelController)m_parent;
                m_replay.onClick.AddListener(() => {
                    OnReplayClick();
                });
                m_myTxt = m_replay.transform.Find("Text").GetComponent<Text>();
                m_myTxt.text = "対戦ログ";
                var cs = m_replay.colors;
                m_myDisableImgColor = cs.disabledColor;
                m_myTxtNormalColor = m_myTxt.color;
            }
            else {
                m_replay.gameObject.SetActive(false);
            }
        }
        // ブロック用
        m_returnBtn = transform.Find("ReturnButton").GetComponent<Button>();
        m_returnBtn.onClick.AddListener(() => {
            OnReturnClick();
        });
        int num = ResourceManager.Instance.GetRankBlockCount();
        m_rankBtn = new Button[num];
        m_rankTxt = new Text[num];
        m_myBlock = new GameObject[num];
        int lang = (int)Language.GetLanguage();
        // Button i is labeled with block (count minus i): with nine blocks, Rank1 shows block 9
        // and Rank9 shows block 1. Font size is chosen by the current language index.
        for (int i = 0; i < m_rankBtn.Length; i++) {
            string s = "Rank" + (i + 1).ToString();
            m_rankBtn[i] = transform.Find(s + "/" + s + "Button").GetComponent<Button>();
            m_rankTxt[i] = m_rankBtn[i].transform.Find("Text").GetComponent<Text>();
            m_myBlock[i] = transform.Find(s + "/My" + s).gameObject;
            bool cheat;
            m_rankTxt[i].text = ResourceManager.Instance.GetRankingData(m_rankBtn.Length - i, out cheat).GetShortName();
            m_rankTxt[i].fontSize = m_fontSize[lang];
            // After SetCheat, the labeling loop stops at the flagged entry.
            if (cheat) {
                m_parent.SetCheat();
                break;
            }
        }
        // 色関係
        var cols = m_rankBtn[0].colors;
        m_normalImgColor = cols.normalColor;
        m_disableImgColor = cols.disabledColor;
        m_disableTxtColor = m_rankTxt[0].color;
        // These nine listeners give button i block 9 minus i, the same reverse order as the labels
        // when there are nine blocks; they index buttons 0 to 8, so at least nine buttons are
        // needed.
        m_rankBtn[0].onClick.AddListener(() => {
            OnRankClick(9);
        });
        m_rankBtn[1].onClick.AddListener(() => {
            OnRankClick(8);
        });
        m_rankBtn[2].onClick.AddListener(() => {
            OnRankClick(7);
        });
        m_rankBtn[3].onClick.AddListener(() => {
            OnRankClick(6);
        });
        m_rankBtn[4].onClick.AddListener(() => {
            OnRankClick(5);
        });
        m_rankBtn[5].onClick.AddListener(() => {
            OnRankClick(4);
        });
        m_rankBtn[6].onClick.AddListener(() => {
            OnRankClick(3);
        });
        m_rankBtn[7].onClick.AddListener(() => {
            OnRankClick(2);
        });
        m_rankBtn[8].onClick.AddListener(() => {
            OnRankClick(1);
        });
        // デフォルトシーズンブロック
        m_block = block;
        // A negative block means default to the player's current rank block.
        if (m_block < 0) {
            m_block = PlayerData.Instance.GetRankBlock();
        }
    }

    public void SetParent(RankingBasePanelController p,int block, TabPanelController tc) {
        m_tc = tc;
        m_parent = p;
        Init(block);
    }

    public void SetReturn(bool inter) {
        // The return button stays disabled whenever GameMode is on, whatever the caller asks.
        if (inter && GameMode.Instance.IsOn()) {
            inter = false;
        }
        m_returnBtn.interactable = inter;
    }

    /// <summary>
    /// The parent passes noRead as true when its scroll isn't reading; GameMode being on forces it
    /// false, which disables every button.
    /// </summary>
    public void UpdateRank(bool noRead, int myBlock) {
        if (GameMode.Instance.IsOn()) {
            noRead = false;
        }
        // Converts blocks to button indices: with nine buttons, myBlock 7 gives index 2 and
        // selected block 9 gives index 0. The replay view, block 0, gives index 9, which matches
        // no button.
        int my = m_rankBtn.Length - myBlock;
        int disable = m_rankBtn.Length - m_block;
        for (int i = 0; i < m_rankBtn.Length; i++) {
            // The selected block's button is always disabled; the others follow noRead.
            bool inter = i == disable ? false : noRead;
            m_rankBtn[i].interactable = inter;
            if (i == my) {
                m_myBlock[i].SetActive(true);
            }
            else {
                m_myBlock[i].SetActive(false);
            }
            // The selected button, and every button while enabled, gets the defaults captured in
            // Init. While loading, the unselected buttons switch to m_imgColor and m_textColor so
            // that the selected one stands out.
            if(i == disable || noRead) {
                ColorBlock cs = m_rankBtn[i].colors;
                cs.normalColor = m_normalImgColor;
                cs.disabledColor = m_disableImgColor;
                m_rankBtn[i].colors = cs;
                m_rankTxt[i].color = m_disableTxtColor;
            }
            else {
                ColorBlock cs = m_rankBtn[i].colors;
                cs.normalColor = m_normalImgColor;
                cs.disabledColor = m_imgColor;
                m_rankBtn[i].colors = cs;
                m_rankTxt[i].color = m_textColor;
            }
            // Deactivating and reactivating the object makes the button apply its new color block
            // at once.
            m_rankBtn[i].gameObject.SetActive(false);
            m_rankBtn[i].gameObject.SetActive(true);
        }
        if (m_replayC != null) {
            ReplayDataList list = ResourceManager.Instance.GetMyReplayList();
            // Replay stays enabled only when not reading, when the player has at least one replay,
            // and when the replay view isn't already selected.
            bool replay = noRead;
            if (list.Count() <= 0) {
                replay = false;
            }
            if (disable == m_rankBtn.Length) {
                replay = false;
            }
                                                                                    
            m_replay.interactable = replay;
            // With the replay view selected, the disabled replay button takes m_myColor and normal
            // text as its selected look.
            if (disable == m_rankBtn.Length) {
                ColorBlock cs = m_replay.colors;
                cs.disabledColor = m_myColor;
                m_replay.colors = cs;
                m_myTxt.color = m_myTxtNormalColor;
            }
            else {
                ColorBlock cs = m_replay.colors;
                cs.disabledColor = m_myDisableImgColor;
                m_replay.colors = cs;
                // Otherwise the text turns m_myTxtColor when there are no replays.
                m_myTxt.color = list.Count() > 0 ? m_myTxtNormalColor : m_myTxtColor;
            }
            m_replay.gameObject.SetActive(false);
            m_replay.gameObject.SetActive(true);
        }
    }

    public int GetBlock() {
        return m_block;
    }

    private void OnReturnClick() {
        if (GameMode.Instance.IsFreeze()) {
            return;
        }
        if (m_tc.IsEventDisable()) {
            return;
        }
        SoundManager.SePlay(SoundId.SN_SYS_ButtonCancel);
        m_parent.Return();
    }

    private void OnRankClick(int n) {
        if (GameMode.Instance.IsFreeze()) {
            return;
        }
        if (m_tc.IsEventDisable()) {
            return;
        }
        SoundManager.SePlay(SoundId.SN_SYS_ChangeTab);
        // m_block is set before OnRank so the parent's GetBlock sees the new block.
        m_block = n;
        m_parent.OnRank();
    }

    private void OnReplayClick() {
        if (GameMode.Instance.IsFreeze()) {
            return;
        }
        if (m_tc.IsEventDisable()) {
            return;
        }
        if (m_replayC != null) {
            SoundManager.SePlay(SoundId.SN_SYS_ButtonCancel);
            // Block 0 stands for the replay view, and the parent reads it back through GetBlock in
            // OnRank.
            m_block = 0;
            m_parent.OnRank();
        }
    }
}
