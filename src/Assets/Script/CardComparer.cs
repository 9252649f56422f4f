/*
 * Orders cards for the card list. Cards with level above 0 come first, and among those, cards not
 * in the current book come before cards in it. After that the sort key decides: HP and ST by
 * ascending value, Mana and Rare by difference and then unit cards first. Every path ends with
 * block and then id. The current book is fetched from PlayerData on each compare, and m_key holds
 * the enum's default until SetKey is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardComparer : IComparer<Card>
{
  PlayerData.eSortKey m_key;

  public CardComparer()
  {
  }

  public void SetKey(PlayerData.eSortKey key)
  {
    m_key = key;
  }

  /// <summary>
  /// Level is checked before the key. Comparing a level-2 card with a level-0 card returns -1
  /// before any stat is compared.
  /// </summary>
  public int Compare(Card cx, Card cy)
  {
    Book book = PlayerData.Instance.GetCurrentBook();
    bool bx = book.IsInCard(cx);
    bool by = book.IsInCard(cy);
    bool ux = (cx.GetLevel() > 0);
    bool uy = (cy.GetLevel() > 0);

    if (ux && !uy)
    {
      return -1;
    }
    else if (!ux && uy)
    {
      return 1;
    }

    // Book membership matters only when both cards have a level; two level-0 cards go straight to
    // the key.
    if (ux && uy)
    {
      if (!bx && by)
      {
        return -1;
      }
      else if (bx && !by)
      {
        return 1;
      }
    }

    switch (m_key)
    {
    case PlayerData.eSortKey.HP:
      float hpx = cx.GetHp();
      float hpy = cy.GetHp();
      if (hpx < hpy)
      {
        return -1;
      }
      else if (hpx > hpy)
      {
        return 1;
      }
      else
      {
        return BlockSort(cx, cy);
      }
    case PlayerData.eSortKey.ST:
      float strx = cx.GetAttackRatio();
      float stry = cy.GetAttackRatio();
      if (strx < stry)
      {
        return -1;
      }
      else if (strx > stry)
      {
        return 1;
      }
      else
      {
        return BlockSort(cx, cy);
      }
    case PlayerData.eSortKey.Mana:
      // The difference carries the order: cost 3 against cost 5 returns -2, so cheaper cards come
      // first.
      int costRet = (cx.GetCost() - cy.GetCost());
      if (costRet != 0)
      {
        return costRet;
      }
      else
      {
        return UnitSort(cx, cy);
      }
    case PlayerData.eSortKey.Block:
      return BlockSort(cx, cy);
    case PlayerData.eSortKey.Rare:
      int rareRet = ((int)(cx.GetRarity()) - (int)(cy.GetRarity()));
      if (rareRet != 0)
      {
        return rareRet;
      }
      else
      {
        return UnitSort(cx, cy);
      }
    }

    // Reached only for a key outside the five handled values, which makes such cards compare
    // equal.
    return 0;
  }

  int UnitSort(Card cx, Card cy)
  {
    bool ux = cx.IsUnit();
    bool uy = cy.IsUnit();

    if (ux && !uy)
    {
      return -1;
    }
    else if (!ux && uy)
    {
      return 1;
    }
    else
    {
      return BlockSort(cx, cy);
    }
  }

  int BlockSort(Card cx, Card cy)
  {
    int blockRet = (cx.GetBlock() - cy.GetBlock());
    if (blockRet != 0)
    {
      return blockRet;
    }
    else
    {
      // Id is the last tie-breaker, so cards with distinct ids never compare equal.
      return (cx.GetId() - cy.GetId());
    }
  }
}
