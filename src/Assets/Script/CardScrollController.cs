/*
 * Fills a scroll view with one item per unlocked card, sorted by the player's chosen key. Items
 * are first built in the first Update, after Start has found EditBook. ResetCards rebuilds them
 * and keeps the scroll position. An invalid spec check or an item whose Setup fails flags EditBook
 * as cheating and stops the build.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardScrollController : ScrollViewController<CardItemController>
{
  [SerializeField]
  GameObject m_prefab;
  EditBook m_edit;
  bool m_first = true;
  CardComparer m_comp = new CardComparer();
  List<Card> m_scards = new List<Card>();

  void Start()
  {
    InitScrollController("CardScrollPanel");
    m_edit = GameObject.Find("Canvas/GameArea").GetComponent<EditBook>();
  }
  
  void Update()
  {
    // Deferring the build to the first Update means Start has already located m_edit.
    if (m_first)
    {
      m_first = false;
      FirstUpdate();
    }
  }

  void OnDestroy()
  {
    CleanUpScrollController();
  }

  /// <summary>
  /// Scales the view and divides its size by the same factor. Scaling by 2 with size 100 sets size
  /// 50, so the on-screen extent stays 100.
  /// </summary>
  public void SetScale(float scale)
  {
    RectTransform rt = GetViewRT();

    float size = GetViewSize();

    rt.localScale *= scale;
    SetViewSize(size / scale);
  }
  
  void FirstUpdate()
  {
    SetupCard();
  }
  
  void SetupCard()
  {
    // Items are cleared first, so an early return leaves no items or only the ones built so far.
    ClearItems();

    if (!CardSpecParam.Instance.IsValid())
    {
      m_edit.SetCheat();
      return;
    }

    IList<Card> cards = PlayerData.Instance.GetCards();
    m_scards.Clear();
    for (int i = 0; i < cards.Count; ++i)
    {
      Card c = cards[i];
      if (c.Unlocked())
      {
        m_scards.Add(c);
      }
    }

    m_comp.SetKey(PlayerData.Instance.GetCardSort());
    m_scards.Sort(m_comp);

    for (int i = 0; i < m_scards.Count; ++i)
    {
      Card card = m_scards[i];
      CardItemController item = CreateItem(m_prefab, this);
      // On failure the remaining cards get no items, and the layout and scroll position are not
      // updated.
      if (!item.Setup(card))
      {
        m_edit.SetCheat();
        return;
      }
    }

    UpdateLayout();
    SetScrollPosition(0);
  }
  
  public void Rebuild()
  {
  }

  public void UpdateCards()
  {
    for (int i = 0; i < Count(); ++i)
    {
      CardItemController ctrl = GetItem(i);
      ctrl.Enabled();
    }
  }

  public void ResetCards()
  {
    // The position is saved first because SetupCard scrolls back to 0.
    float pos = GetScrollPosition();
    SetupCard();
    SetScrollPosition(pos);
  }
}
