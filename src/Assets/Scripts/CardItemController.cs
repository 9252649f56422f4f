/*
 * Represents one row of a scrolling card list for book editing. On the first call, Setup binds
 * child widgets, registers the button listeners and the scroll rect's click callback, then fills
 * the visuals from a Card. Enabled decides whether the card can be added to the current book: it
 * must be owned (level above 0) and not already in the book. Unusable cards are dimmed. Update
 * keeps both buttons locked while GameMode.Instance.IsOn() is true. Taps reported by the scroll
 * rect go through OnDragScroll, which hit-tests the two buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CardItemController : ScrollItem
{
    [SerializeField] private Color m_upColor;           // 合成時に強化できる
    [SerializeField] private Color m_normalColor;       // 強化できない
    [SerializeField] private Color[] m_rare;
    /// <summary>
    /// m_enableColor and m_disableColor tint the row background by ownership only. The static
    /// colours below tint the card art instead.
    /// </summary>
    [SerializeField] private Color m_enableColor;
    [SerializeField] private Color m_disableColor;

    static private Color s_enableColor = Color.white;
    /// <summary>
    /// These are shared by all rows: opaque white, or white at 30% alpha for cards that cannot be
    /// used.
    /// </summary>
    static private Color s_disableColor = new Color(1.0f, 1.0f, 1.0f, 0.3f);

    private Card m_card;
    private EditBook m_edit;

    private Image m_img;
    private Image m_rareImg;
    private Image m_lvlImg;
    private Image m_manaImg;
    private Image m_expImg;
    private Image m_bgImg;
    private GameObject m_new;
    private Text m_exp;

    // 選択
    private Button m_useButton;                         // このカードを使用する

    // 情報
    private Button m_infoButton;                        // 選択したカードの情報を参照する


    /// <summary>
    /// Set by Enabled; Update ANDs it with the game-mode check every frame.
    /// </summary>
    bool m_bUse;

    void Update()
    {
        // No widgets are bound before the first Setup.
        if (m_img == null)
        {
            return;
        }

        bool interactable = !GameMode.Instance.IsOn();
        m_useButton.interactable = m_bUse && interactable;
        m_infoButton.interactable = interactable;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public bool Setup(Card c)
    {
        // The bindings and listeners are created once; later Setup calls reuse them.
        if (m_img == null)
        {
            SetCamera("Main Camera");

            m_bgImg = this.gameObject.GetComponent<Image>();
            m_img = this.transform.Find("CardImage").GetComponent<Image>();
            m_rareImg = this.transform.Find("CardImage/rare").GetComponent<Image>();
            m_lvlImg = this.transform.Find("CardImage/LevelPanel").GetComponent<Image>();
            m_manaImg = this.transform.Find("CardImage/ManaPanel").GetComponent<Image>();
            m_expImg = this.transform.Find("CardImage/ExpPanel").GetComponent<Image>();
            m_exp = this.transform.Find("CardImage/ExpPanel/ExpText").GetComponent<Text>();
            m_useButton = this.transform.Find("UseButton").GetComponent<Button>();
            m_useButton.onClick.AddListener(() => { this.OnUseClick(); });
            m_infoButton = this.transform.Find("CardImage").GetComponent<Button>();
            m_infoButton.onClick.AddListener(() => { this.OnInfoClick(); });
            m_edit = GameObject.Find("Canvas/GameArea").GetComponent<EditBook>();
            m_new = this.transform.Find("CardImage/new").gameObject;

            // m_scrollRect comes from ScrollItem. Its click passes start and end positions to
            // OnDragScroll.
            m_scrollRect.onClicked.AddListener(this.OnDragScroll);
        }

        m_card = c;
        // An invalid card is stored, but the visuals and Enabled are left untouched and false is
        // returned.
        if (!c.IsValid())
        {
            return false;
        }

        // カード絵
        m_img.sprite = ResourceManager.Instance.GetCardImage(m_card.GetId());

        // レベル
        int lv = m_card.GetLevel();
        // A level below 1 means the card is not owned, so the level and experience panels are
        // hidden.
        if (lv < 1)
        {
            m_lvlImg.gameObject.SetActive(false);
            m_expImg.gameObject.SetActive(false);
            m_exp.gameObject.SetActive(false);
        }
        else
        {
            m_lvlImg.gameObject.SetActive(true);
            m_lvlImg.sprite = ResourceManager.Instance.GetLevelImage(lv);

            m_expImg.gameObject.SetActive(true);
            m_exp.gameObject.SetActive(true);
            int expNow = m_card.GetExp();
            int expNext = m_card.GetNextExp();
            // For example, an experience of 5/5 uses m_upColor and 4/5 uses m_normalColor.
            m_expImg.color = expNow >= expNext ? m_upColor : m_normalColor;
            m_exp.text = expNow.ToString() + "/" + expNext.ToString();
        }

        // コスト
        m_manaImg.sprite = ResourceManager.Instance.GetManaImage(m_card.GetCost());

        // レア度
        m_rareImg.color = m_rare[(int)m_card.GetRarity()];

        // NEW表示
        m_new.SetActive(m_card.IsNew());

        Enabled();
        return true;
    }

    /// <summary>
    /// ドラック中のコールバック
    /// </summary>
    void OnDragScroll(Vector2 sp, Vector2 ep)
    {
        // The use button is tested before the info button, so each tap triggers at most one
        // action.
        if (IsActive(m_useButton, sp, ep))
        {
            this.OnUseClick();
            return;
        }

        if (IsActive(m_infoButton, sp, ep))
        {
            this.OnInfoClick();
            return;
        }
    }

    public void Enabled()
    {
        Book CurrentBook = PlayerData.Instance.GetCurrentBook();
        // For example, a level-2 card already in the current book is dimmed and its use button is
        // disabled.
        if (m_card.GetLevel() > 0 && !CurrentBook.IsInCard(m_card))
        {
            m_bUse = true;
            m_useButton.interactable = true;
            m_img.color = s_enableColor;
            m_lvlImg.color = s_enableColor;
            m_manaImg.color = s_enableColor;
        }
        else
        {
            m_bUse = false;
            m_useButton.interactable = false;
            m_img.color = s_disableColor;
            m_lvlImg.color = s_disableColor;
            m_manaImg.color = s_disableColor;
        }

		// Deactivating and reactivating the button re-runs its disable and enable handling right
		// after interactable changes.
		var btn = m_useButton.gameObject;
		btn.SetActive(false);
		btn.SetActive(true);

		// 背景色
        m_bgImg.color = (m_card.GetLevel() > 0) ? m_enableColor : m_disableColor;
    }

    /// <summary>
    /// カード取得
    /// </summary>
    public Card GetCard()
    {
        return m_card;
    }

    /// <summary>
    /// カードを使用する
    /// </summary>
    void OnUseClick()
    {
        if (GameMode.Instance.IsFreeze(false))
        {
            return;
        }
        // The sound plays only when EditBook accepts the card.
        if (m_edit.SelectedCard(m_card))
        {
            SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
        }
    }

    /// <summary>
    /// カードの情報表示
    /// </summary>
    void OnInfoClick()
    {
        if (GameMode.Instance.IsFreeze(false))
        {
            return;
        }

        Book CurrentBook = PlayerData.Instance.GetCurrentBook();
        // This is the same usability test as in Enabled; the result is passed as CardInfo's second
        // argument.
        bool ds = m_card.GetLevel() > 0 && !CurrentBook.IsInCard(m_card);
        if (m_edit.CardInfo(m_card, ds))
        {
            SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
        }
    }
}
