/*
 * Shows several pack results at once in a fixed grid of 15 CardInBook slots. Setup fills the slots
 * from a list of CardPack2 entries. OK hides the view and calls EndCardPack on the Shop stored by
 * Off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardPackView : LanguageBehaviour
{
    CardInBook[] m_cards = new CardInBook[15];

    Shop m_shop;
    Button m_ok;

    void Init()
    {
        if (m_cards[0] == null)
        {
            for (int i = 0; i < m_cards.Length; i++)
            {
                // The two-digit format gives names such as "BookCardPanel3_07" for i = 7.
                string childName = string.Format("BookCardPanel3_{0:00}", i);
                m_cards[i] = this.transform.Find(childName).GetComponent<CardInBook>();
                m_cards[i].Off();
            }

            m_ok = this.transform.Find("OkButton").GetComponent<Button>();
            m_ok.onClick.AddListener(() => { this.OnOkClick(); });
        }
    }

    void Update()
    {
        if (m_ok != null)
        {
            m_ok.interactable = !GameMode.Instance.IsOn();
        }
    }

    public void Setup(List<PlayerData.CardPack2> cards)
    {
        this.gameObject.SetActive(true);
        this.Init();

        // Exactly three cards are placed in slots 6 to 8 after every slot is hidden. Lists of any
        // other size fill consecutive slots from 0 and must hold at most 15 entries.
        if (cards.Count == 3)
        {
            // 残りカードがあと3枚
            for (int i = 0; i < m_cards.Length; i++)
            {
                m_cards[i].Off();
            }
            for (int i = 0; i < 3; i++)
            {
                var p = cards[i];
                var card = PlayerData.Instance.GetCard(p.m_card);
                m_cards[i + 6].SetCard(card, true, p.m_exp, p.m_new);
            }
        }
        else
        {
            for (int i = 0; i < cards.Count; i++)
            {
                var p = cards[i];
                var card = PlayerData.Instance.GetCard(p.m_card);
                m_cards[i].SetCard(card, true, p.m_exp, p.m_new);
            }
        }
    }

    public void Off(Shop shop)
    {
        this.gameObject.SetActive(false);
        m_shop = shop;
    }

    void OnOkClick()
    {
        if (GameMode.Instance.IsFreeze(false))
        {
            return;
        }
        SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
        this.gameObject.SetActive(false);

        m_shop.EndCardPack();
    }
}
