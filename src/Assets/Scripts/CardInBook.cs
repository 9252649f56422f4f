/*
 * Displays a single card cell, with its art, level, mana, experience, reward badge, rarity tint
 * and NEW marker, in whichever layout its prefab provides. SetCard is the entry point: it
 * activates the object, binds child widgets through Init on the first call, and fills them from
 * the Card. Children such as LevelPanel, ExpPanel, NewImage, rare, new and cancel are optional, so
 * the same component serves prefabs that lack some of them. Update plays the grow-in animation
 * started by Redraw and locks the buttons each frame while GameMode.Instance.IsOn() is true. Info
 * and cancel clicks go to the EditBook found in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardInBook : LanguageBehaviour
{
    /// <summary>
    /// SetCard picks this colour for the experience panel when GetExp() is at least GetNextExp();
    /// otherwise it uses m_normalColor.
    /// </summary>
    [SerializeField] private Color m_upColor;           // 合成時に強化できる
    [SerializeField] private Color m_normalColor;       // 強化できない
    [SerializeField] private Sprite m_newCard;          // 新規
    [SerializeField] private Sprite m_expUp;            // 強化
    [SerializeField] private Sprite m_expLvlUp;         // 強化＆レベルアップ
    /// <summary>
    /// Indexed by (int)GetRarity(), so it needs one entry for each rarity value a shown card can
    /// have.
    /// </summary>
    [SerializeField] private Color[] m_rare;

    Image m_img;
    Image m_rareImg;
    Image m_lvlImg;
    Image m_manaImg;
    Image m_expImg;
    GameObject m_new;
    Text m_exp;
    Image m_newImg;
    Text m_upExp;

    int m_idx;
    Card m_card;
    bool m_redraw;
    RectTransform m_rt;
    Vector3 m_scale = Vector3.one;
    /// <summary>
    /// Time.time at the last Redraw call; Update measures the animation's progress from it.
    /// </summary>
    float m_redrawTime;
    /// <summary>
    /// Multiplies the animated scale, so the cell settles at 0.78125 on every axis, not at 1.
    /// </summary>
    float m_originalScale = 0.78125f;
    Button m_infoButton;
    Button m_cancel;
    /// <summary>
    /// Whether the info button may be clickable. Update ANDs it with the game-mode check every
    /// frame.
    /// </summary>
    bool m_info = true;
    EditBook m_edit;
    /// <summary>
    /// When set, the next info click that reaches the EditBook check is swallowed and the flag is
    /// cleared.
    /// </summary>
    bool m_ignore;

    void Start()
    {
        m_rt = this.transform as RectTransform;
        // Both click handlers do nothing when m_edit is null.
        m_edit = GameObject.Find("Canvas/GameArea").GetComponent<EditBook>();
    }

    void Update()
    {
        if (m_redraw)
        {
            // The scale grows at 0.5 per second from the Redraw call. For example, 1 s after
            // Redraw s is 0.5 and localScale is 0.5 × 0.78125 = 0.390625; at 2 s it snaps to full
            // size and the animation stops.
            var s = 0.5f * (Time.time - m_redrawTime);
            m_scale.x = s;
            if (m_scale.x >= 1.0f)
            {
                m_scale = Vector3.one;
                m_redraw = false;
            }
            else
            {
                m_scale.y = m_scale.x;
                m_scale.z = m_scale.x;
            }
            m_rt.localScale = m_scale * m_originalScale;
        }

        // m_img is null until Init has run, so the buttons have not been looked up yet.
        if (m_img != null)
        {
            // This is re-applied every frame, so the buttons unlock as soon as IsOn() turns false.
            // The info button also needs m_info.
            bool interactable = !GameMode.Instance.IsOn();
            if (m_infoButton != null)
            {
                m_infoButton.interactable = m_info && interactable;
            }
            if (m_cancel != null)
            {
                m_cancel.interactable = interactable;
            }
        }
    }

    /// <summary>
    /// 初期化処理
    /// </summary>
    void Init()
    {
        // The null check makes the lookups and AddListener calls run once, so repeated SetCard or
        // InfoActive calls do not stack listeners.
        if (m_img == null)
        {
            m_img = this.gameObject.GetComponent<Image>();

            Transform t = this.transform.Find("LevelPanel");
            if (t != null)
            {
                m_lvlImg = t.GetComponent<Image>();
                // ManaPanel is assumed to exist whenever LevelPanel does; its Find result is used
                // without a check.
                m_manaImg = this.transform.Find("ManaPanel").GetComponent<Image>();

                t = this.transform.Find("ExpPanel");
                if (t != null)
                {
                    m_expImg = t.GetComponent<Image>();
                    m_exp = this.transform.Find("ExpPanel/ExpText").GetComponent<Text>();
                }
            }
            m_infoButton = this.gameObject.GetComponent<Button>();
            if (m_infoButton != null)
            {
                m_infoButton.onClick.AddListener(() => { this.OnInfoClick(); });
            }

            t = this.transform.Find("NewImage");
            if (t != null)
            {
                m_newImg = t.GetComponent<Image>();
                m_upExp = this.transform.Find("NewImage/Text").GetComponent<Text>();
            }

            t = this.transform.Find("rare");
            if (t != null)
            {
                m_rareImg = t.GetComponent<Image>();
            }

            t = this.transform.Find("new");
            if (t != null)
            {
                m_new = t.gameObject;
            }

            t = this.transform.Find("cancel");
            if (t != null)
            {
                m_cancel = t.GetComponent<Button>();
                m_cancel.onClick.AddListener(() => { this.OnCancelClick(); });
            }
        }
    }

    /// <summary>
    /// カードの設定
    /// </summary>
    public void SetCard(Card card, bool reward, int cexp, bool isNew)
    {
        // Activating here lets SetCard revive a cell hidden by Off.
        this.gameObject.SetActive(true);
        this.Init();

        m_card = card;
        int id = m_card.GetId();

        // カード絵
        m_img.sprite = ResourceManager.Instance.GetCardImage(id);

        // Whether LevelPanel exists selects the layout: the full card layout, or the
        // defeated-enemy layout in the else branch, which only sets the info button.
        if (m_lvlImg != null)
        {
            // An id of 0 or less is an empty slot: every overlay is hidden and the info button is
            // disabled.
            if (id <= 0)
            {
                // 空カード
                m_lvlImg.gameObject.SetActive(false);
                m_manaImg.gameObject.SetActive(false);
                if (m_expImg != null)
                {
                    m_expImg.gameObject.SetActive(false);
                    m_exp.gameObject.SetActive(false);
                }
                if (m_infoButton != null)
                {
                    m_info = false;
                    m_infoButton.interactable = m_info;
                }
                if (m_newImg != null)
                {
                    m_newImg.gameObject.SetActive(false);
                }
            }
            else
            {
                m_lvlImg.gameObject.SetActive(true);
                m_manaImg.gameObject.SetActive(true);

                if (m_infoButton != null)
                {
                    m_info = true;
                    m_infoButton.interactable = m_info;
                }
                int lv = m_card.GetLevel();
                // Level 0 hides the level badge while mana is still shown.
                if (lv > 0)
                {
                    m_lvlImg.sprite = ResourceManager.Instance.GetLevelImage(lv);
                }
                else
                {
                    m_lvlImg.gameObject.SetActive(false);
                }
                m_manaImg.sprite = ResourceManager.Instance.GetManaImage(m_card.GetCost());
                if (m_expImg != null)
                {
                    m_expImg.gameObject.SetActive(true);
                    m_exp.gameObject.SetActive(true);
                    int expNow = m_card.GetExp();
                    int expNext = m_card.GetNextExp();
                    // For example, 5/5 uses m_upColor and 4/5 uses m_normalColor; the text reads
                    // "4/5".
                    m_expImg.color = expNow >= expNext ? m_upColor : m_normalColor;
                    m_exp.text = expNow.ToString() + "/" + expNext.ToString();

                }
                if (m_newImg != null)
                {
                    if (reward)
                    {
                        m_newImg.gameObject.SetActive(true);

                        // A negative cexp (CardPanelController passes -1) overrides the caller's
                        // isNew with "level below 1".
                        if (cexp < 0)
                        {
                            isNew = m_card.GetLevel() < 1;
                        }
                        if (isNew)
                        {
                            m_newImg.sprite = m_newCard;
                        }
                        else
                        {
                            bool cheat, maxLvl, enough;
                            // Only the returned bool is read here; it selects the level-up badge
                            // over the plain experience badge.
                            bool lvlUp = PlayerData.Instance.CanLevelUp(m_card, out cheat, out maxLvl, true, cexp, out enough);
                            m_newImg.sprite = lvlUp ? m_expLvlUp : m_expUp;
                        }
                        // lup is cexp, or the card's own experience when cexp is negative. Only
                        // its sign matters here: a positive value is replaced by
                        // CardSpec.GetMergeExp(player level, 1). For example, cexp 0 hides the "+"
                        // text, and cexp 3 shows "+" followed by that merge value.
                        int lup = cexp;
                        if (lup < 0)
                        {
                            lup = m_card.GetExp();
                        }
                        if (lup > 0)
                        {
                            // lv is reused here and now holds the player's level, not the card's.
                            lv = PlayerData.Instance.GetLevel();
                            lup = CardSpec.GetMergeExp(lv, 1);
                            m_upExp.text = "+" + lup.ToString();
                            m_upExp.gameObject.SetActive(true);
                        }
                        else
                        {
                            m_upExp.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        m_newImg.gameObject.SetActive(false);
                    }
                }
            }
        }
        else
        {
            // 撃破した敵
            if (m_infoButton != null)
            {
                m_info = id > 0;
                m_infoButton.interactable = m_info;
            }
        }

        // Empty slots keep their existing tint.
        if (m_rareImg != null && id > 0)
        {
            // レア度
            m_rareImg.color = m_rare[(int)m_card.GetRarity()];
        }

        // NEW表示
        if (m_new != null)
        {
            // The NEW marker follows the card's own flag, independent of the reward argument.
            m_new.SetActive(m_card.IsNew());
        }
    }

    /// <summary>
    /// OFF
    /// </summary>
    public void Off()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// ON
    /// </summary>
    public void On()
    {
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// カード取得
    /// </summary>
    public Card GetCard()
    {
        return m_card;
    }

    /// <summary>
    /// 色を変更
    /// </summary>
    public void ChangeColor()
    {
        Button b = this.gameObject.GetComponent<Button>();
        if (b == null)
        {
            return;
        }
        var colors = b.colors;
        // The disabled colour is copied from the normal colour, so the cell does not dim when its
        // button is set non-interactable.
        colors.disabledColor = colors.normalColor;
        b.colors = colors;
    }

    /// <summary>
    /// インデックス設定
    /// </summary>
    public void SetIndex(int idx)
    {
        m_idx = idx;
    }

    /// <summary>
    /// インデックス取得
    /// </summary>
    public int GetIndex()
    {
        return m_idx;
    }

    /// <summary>
    /// 再表示
    /// </summary>
    public void Redraw()
    {
        m_redraw = true;
        // Zero scale is applied on the next Update, which then grows it back over two seconds.
        m_scale.x = m_scale.y = m_scale.z = 0.0f;
        m_redrawTime = Time.time;
    }

    /// <summary>
    /// 情報表示を無視
    /// </summary>
    public void IgnoreInfo()
    {
        m_ignore = true;
    }

    /// <summary>
    /// 情報表示を押した
    /// </summary>
    void OnInfoClick()
    {
        // Clicks are ignored while GameMode reports a freeze.
        if (GameMode.Instance.IsFreeze(false))
        {
            return;
        }
        if (m_edit != null)
        {
            if (m_ignore)
            {
                m_ignore = false;
                return;
            }

            // The sound plays only when CardInfo reports success.
            if (m_edit.CardInfo(m_card, false))
            {
                SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
            }
        }
    }

    void OnCancelClick()
    {
        if (GameMode.Instance.IsFreeze(false))
        {
            return;
        }
        // Mirrors Update, which already locks this button while IsOn() is true.
        if (GameMode.Instance.IsOn())
        {
            return;
        }

        if (m_edit != null)
        {
            SoundManager.SePlay(SoundId.SN_SYS_ButtonCancel);
            m_edit.ChangeCancel();
        }
    }

    /// <summary>
    /// 情報表示アクティブ変更
    /// </summary>
    public void InfoActive(bool act)
    {
        // Init runs first so the info button is bound even if SetCard has not been called.
        Init();
        if (m_infoButton != null)
        {
            // Empty cards stay non-clickable whatever act is passed.
            if (m_card.GetId() <= 0)
            {
                act = false;
            }
            m_info = act;
            m_infoButton.interactable = m_info;
        }
    }
}
