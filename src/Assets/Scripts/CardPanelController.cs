/*
 * Builds the unlocked-card panel for a reward screen. On asks PlayerData for the unlockable cards
 * and unlocks each one. It creates a prefab with a CardInBook for each card and then lays them out
 * in two rows scaled to fit the panel. A cheat flag or a failed unlock reports to the
 * RewardController and stops early. OnDestroy destroys every created object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CardPanelController : MonoBehaviour
{
    [SerializeField] private GameObject m_prefab;

    private List<Card> m_cards;
    private List<GameObject> m_objs = new List<GameObject>();
    private List<CardInBook> m_cardsInBook = new List<CardInBook>();
    private Vector2 m_anchor = new Vector2(0.0f, 1.0f);
    private Vector2 m_pos = Vector2.zero;

    public void On(RewardController rc)
    {
        this.gameObject.SetActive(true);

        // ブック情報の登録(とりあえず)
        bool isCheat;
        // A reported cheat aborts before anything is created.
        m_cards = PlayerData.Instance.GetUnlockCards(out isCheat);
        if (isCheat)
        {
            rc.SetCheat();
            return;
        }

        for (int i = 0; i < m_cards.Count; i++)
        {
            // 解放
            Card card = m_cards[i];
            // Processing stops at the first card whose Unlock fails.
            if (!card.Unlock(false))
            {
                rc.SetCheat();
                return;
            }

            GameObject obj = GameObject.Instantiate(m_prefab);
            m_objs.Add(obj);

            var b = obj.GetComponent<CardInBook>();
            m_cardsInBook.Add(b);
            // Passing reward false with cexp -1 shows the card without a reward badge.
            b.SetCard(card, false, -1, false);
        }

        this.SetupLayout();
    }

    /// <summary>
    /// レイアウト作成
    /// </summary>
    void SetupLayout()
    {
        if (m_objs.Count <= 0)
        {
            return;
        }
        RectTransform rt = m_objs[0].transform as RectTransform;
        float w = rt.rect.width * rt.localScale.x;
        float h = rt.rect.height * rt.localScale.y;

        RectTransform par = this.gameObject.transform as RectTransform;
        float pw = par.rect.width;
        float ph = par.rect.height;

        // カードの数に依存する
        int num = m_cards.Count / 2;
        if ((m_cards.Count % 2) != 0)
        {
            num += 1;
        }

        // 横並びの設定
        float bw = pw - w * num;
        float s1 = bw / (num + 1);
        float scale = 1.0f;
        if (s1 < 2.0f)
        {
            s1 = 2.0f;
            bw = s1 * (num + 1);
            float t1 = (pw - bw) / num;
            scale = t1 / w;
        }

        // 縦並びの設定
        float bh = ph - h * 2;
        float s2 = bh / 3;
        float scale1 = 1.0f;
        if (s2 < 2.0f)
        {
            s2 = 2.0f;
            bh = s2 * 3;
            float t2 = (ph - bh) / 2;
            scale1 = t2 / h;
        }

        // The smaller scale wins so the cards fit in both directions.
        if (scale1 < scale)
        {
            scale = scale1;
        }

        // The gaps are recomputed with the scaled size, so the less constrained direction gets
        // gaps wider than 2.
        w *= scale;
        h *= scale;
        bw = pw - w * num;
        s1 = bw / (num + 1);
        bh = ph - h * 2;
        s2 = bh / 3;

        // The anchors and pivots are top-left, so y runs negative going down.
        float y = -s2;
        float next = w + s1;
        int idx = 0;
        for (int i = 0; i < 2; i++)
        {
            float x = s1;
            for (int j = 0; j < num; j++)
            {
                rt = m_objs[idx].transform as RectTransform;
                rt.SetParent(par, false);
                rt.anchorMin = m_anchor;
                rt.anchorMax = m_anchor;
                rt.pivot = m_anchor;
                m_pos.x = x;
                m_pos.y = y;
                rt.anchoredPosition = m_pos;
                // The existing localScale is multiplied, matching w and h, which already included
                // it.
                rt.localScale *= scale;
                x += next;
                // The method stops after the last card, so the second row can be shorter.
                if (++idx >= m_cards.Count)
                {
                    return;
                }
            }
            y -= h + s2;
        }
    }

    /// <summary>
    /// 廃棄時の処理
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0; i < m_objs.Count; i++)
        {
            UnityEngine.GameObject.Destroy(m_objs[i]);
        }
    }

    /// <summary>
    /// OFF
    /// </summary>
    public void Off()
    {
        this.gameObject.SetActive(false);
    }
}
