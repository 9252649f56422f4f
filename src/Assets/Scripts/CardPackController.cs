/*
 * Plays the opening of one card pack. Off must be called first to store the Shop and
 * TabPanelController used later. Setup loads pack idx from PlayerData, fills three CardInBook
 * slots and restarts the box animation with normal or rare sprites. Update follows the animation's
 * normalized time to play the opening sound at three points. When the animation finishes, Update
 * unlocks OK, and on the last pack it locks Skip. OK and Skip hide the panel and hand control back
 * to the Shop.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardPackController : LanguageBehaviour
{
    [SerializeField] private Sprite[] m_packImageList;
    [SerializeField] private Sprite[] m_bonnetImageList;

    /// <summary>
    /// The slots pair by index with the child paths in m_names.
    /// </summary>
    CardInBook[] m_cards = new CardInBook[3];
    string[] m_names = new string[] { "CardPack/box_anime/BookCardPanel31", "CardPack/box_anime/BookCardPanel32", "CardPack/box_anime/BookCardPanel33" };

    PlayerData.CardPack m_cardPack;
    int m_cnt;
    bool m_last;

    /// <summary>
    /// CardPack lasts while the box animation plays; None is idle.
    /// </summary>
    public enum ePhase
    {
        None,
        CardPack,
    }
    ePhase m_phase;

    Button m_ok;
    Button m_skip;
    Shop m_shop;
    Animator m_anim;
    Image m_pack;
    Image m_bonnet;

    TabPanelController m_tc;

    void Init()
    {
        // The lookups and listeners are set up once, guarded by the first slot.
        if (m_cards[0] == null)
        {
            for (int i = 0; i < m_cards.Length; i++)
            {
                m_cards[i] = this.transform.Find(m_names[i]).GetComponent<CardInBook>();
                m_cards[i].Off();
            }

            m_ok = this.transform.Find("OkButton").GetComponent<Button>();
            m_ok.onClick.AddListener(() => { this.OnOkClick(); });
            m_skip = this.transform.Find("skipButton").GetComponent<Button>();
            m_skip.onClick.AddListener(() => { this.OnSkipClick(); });

            m_anim = this.transform.Find("CardPack/box_anime").GetComponent<Animator>();
            m_pack = this.transform.Find("CardPack/box_anime/box").GetComponent<Image>();
            m_bonnet = this.transform.Find("CardPack/box_anime/box/lid").GetComponent<Image>();
        }
        // Every Setup resets the panel: OK is locked until the animation ends, Skip is open, and
        // all sound flags are cleared.
        m_okS = false;
        m_skipS = true;
        m_ok.interactable = false;
        m_skip.interactable = true;

        for (int i = 0; i < m_se.Length; i++)
        {
            m_se[i] = false;
        }
    }

    /// <summary>
    /// These are the desired button states; Update applies them only while IsOn() is false.
    /// </summary>
    bool m_okS;
    bool m_skipS = true;
    /// <summary>
    /// Each threshold is in normalized animation time; the m_se entry at the same index marks that
    /// its sound has played.
    /// </summary>
    float[] m_seTime = new float[] { 0.21428572f, 0.53571427f, 0.85714287f };
    bool[] m_se = new bool[]{ false, false, false };
    void Update()
    {
        switch(m_phase)
        {
            case ePhase.None:
                break;

            case ePhase.CardPack:
                // カードパック
                float a = m_anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
                // A normalized time of 1 or more means the first play of the state has finished.
                if (a >= 1.0f)
                {
                    m_okS = true;

                    // 終了
                    m_phase = ePhase.None;
                    if (m_last)
                    {
                        m_skipS = false;

                        // A count of one or fewer packs lets the tab controller jump again.
                        if (m_cnt <= 1)
                        {
                            m_tc.EnableJump(true);
                        }
                    }
                }
                else
                {
                    // The loop scans from the last threshold down and plays one sound for the
                    // highest reached, unplayed threshold, marking it and all earlier ones as
                    // played. For example, if a frame jumps from 0.1 to 0.6, only index 1 fires,
                    // index 0 is marked without sounding, and index 2 is still pending.
                    for (int i = m_se.Length - 1; i >= 0; i--)
                    {
                        if (m_se[i])
                        {
                            continue;
                        }
                        if (a >= m_seTime[i])
                        {
                            SoundManager.SePlay(SoundId.SN_cardpack_open);
                            for (int j = i; j >= 0; j--)
                            {
                                m_se[j] = true;
                            }
                            break;
                        }
                    }
                }
                break;
        }

        bool interactable = !GameMode.Instance.IsOn();
        if (interactable)
        {
            m_ok.interactable = m_okS;
            m_skip.interactable = m_skipS;
        }
        else
        {
            m_ok.interactable = false;
            m_skip.interactable = false;
        }
    }

    public void Setup(int idx)
    {
        this.gameObject.SetActive(true);
        this.Init();

        m_cardPack = PlayerData.Instance.GetCardPack(idx);
        m_cnt = PlayerData.Instance.CardPacksCount();
        // For example, with 3 packs, idx 2 is the last one.
        m_last = idx >= m_cnt - 1;

        // The pack's m_cards, m_exp and m_new are parallel arrays that need at least three
        // entries.
        m_cards[0].SetCard(PlayerData.Instance.GetCard(m_cardPack.m_cards[0]), true, m_cardPack.m_exp[0], m_cardPack.m_new[0]);
        m_cards[1].SetCard(PlayerData.Instance.GetCard(m_cardPack.m_cards[1]), true, m_cardPack.m_exp[1], m_cardPack.m_new[1]);
        m_cards[2].SetCard(PlayerData.Instance.GetCard(m_cardPack.m_cards[2]), true, m_cardPack.m_exp[2], m_cardPack.m_new[2]);
        
        // Playing from time 0 restarts the animation even if it is already at its end.
        m_anim.Play("box_anime", 0, 0.0f);
        m_phase = ePhase.CardPack;

        // A rare pack uses sprite index 1 and a normal pack uses index 0, so each list needs two
        // entries.
        int id = m_cardPack.m_rare ? 1 : 0;
        m_pack.sprite = m_packImageList[id];
        m_bonnet.sprite = m_bonnetImageList[id];
    }

    /// <summary>
    /// This stores the Shop used by the button handlers and the tab controller used by Update on
    /// the last pack.
    /// </summary>
    public void Off(Shop shop, TabPanelController tc)
    {
        this.gameObject.SetActive(false);
        m_shop = shop;
        m_tc = tc;
    }

    void OnOkClick()
    {
        if (GameMode.Instance.IsFreeze(false))
        {
            return;
        }
        SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
        this.gameObject.SetActive(false);

        // For example, with 1 pack, idx 0 is last but the count is not above 1, so NextCardPack
        // runs. With 3 packs, the last one goes to SkipCardPack.
        if (m_last && m_cnt > 1)
        {
            m_shop.SkipCardPack();
        }
        else
        {
            // 次へ
            m_shop.NextCardPack();
        }
    }

    void OnSkipClick()
    {
        if (GameMode.Instance.IsFreeze(false))
        {
            return;
        }
        SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
        this.gameObject.SetActive(false);

        // Skip is available at any time and always goes to SkipCardPack.
        m_shop.SkipCardPack();
    }
}
