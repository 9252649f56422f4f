/*
 * Base class for a scroll view built on the ScrollRect on the same object. A subclass must call
 * InitScrollController first; it picks the axis, the scrollbar, the view rect and the content
 * panel that every later helper uses. The helpers read and write positions and sizes along that
 * one axis. Vertical positions are flipped so that 0 means the start (top) for both directions.
 * The scrollbar may be null, and the bar helpers then do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ScrollController
/// <para>拡大に対応できなかったので汎用化しない</para>
/// <para>子の位置は子供が制御する</para>
/// </summary>
public class BlockScrollController : MonoBehaviour
{
  // スクロールバーがNullの場合は単なるスクロール項目になる
  // スクロール方向
  protected ScrollRect m_scrollRect;
  /// <summary>
  /// Set from ScrollRect.horizontal. If both directions are enabled, horizontal wins.
  /// </summary>
  protected RectTransform.Axis m_direction;
  protected Scrollbar m_scrollbar;
  protected RectTransform m_panel;

  // 表示部
  RectTransform m_viewRT;
  /// <summary>
  /// A reused vector for writing the view's anchoredPosition.
  /// </summary>
  Vector2 m_viewPos = Vector2.zero;

  /// <summary>
  /// スクロールコントローラー用初期化
  /// スクロールバーがnullの場合はスクロールバー無しになり普通のスクロールとして使用される
  /// </summary>
  /// <param name="panelName">ViewRT以下の子オブジェクト名</param>
  protected virtual void InitScrollController(string panelName)
  {
    m_scrollRect = gameObject.GetComponent<ScrollRect>();
    if (m_scrollRect.horizontal)
    {
      // 横
      m_direction = RectTransform.Axis.Horizontal;
      m_scrollbar = m_scrollRect.horizontalScrollbar;
    }
    else
    {
      // 縦
      m_direction = RectTransform.Axis.Vertical;
      m_scrollbar = m_scrollRect.verticalScrollbar;
    }

    m_viewRT = this.transform as RectTransform;
    // panelName must be a path under this object; otherwise Find returns null and the .transform
    // access throws.
    m_panel = this.transform.Find(panelName).transform as RectTransform;
  }

  protected virtual void CleanUpScrollController()
  {
  }

  /// <summary>
  /// スクロールバー取得
  /// </summary>
  /// <returns></returns>
  public ScrollRect GetScrollRect()
  {
    return m_scrollRect;
  }

  /// <summary>
  /// 表示部の矩形取得
  /// </summary>
  /// <returns></returns>
  public RectTransform GetViewRT()
  {
    return m_viewRT;
  }

  /// <summary>
  /// パネルの矩形取得
  /// </summary>
  /// <returns></returns>
  public RectTransform GetPanelRT()
  {
    return m_panel;
  }

  /// <summary>
  /// 縦横が分かる版
  /// </summary>
  /// <returns></returns>
  public RectTransform.Axis GetDirection()
  {
    return m_direction;
  }

  /// <summary>
  /// バー制御
  /// </summary>
  /// <param name="b"></param>
  protected void ActiveBar(bool b)
  {
    // Does nothing when the ScrollRect has no scrollbar for the chosen axis.
    if (m_scrollbar != null)
    {
      m_scrollbar.gameObject.SetActive(b);
    }
  }

  /// <summary>
  /// （複数行版）
  /// スクロールバーの現在値を縦横無視で取得する
  /// </summary>
  /// <returns></returns>
  protected float GetScrollPosition()
  {
    if (m_direction == RectTransform.Axis.Vertical)
    {
      // Unity's vertical value is 1 at the top, so it is inverted: 0.75 becomes 0.25.
      return 1.0f - m_scrollRect.verticalNormalizedPosition;
    }
    else
    {
      return m_scrollRect.horizontalNormalizedPosition;
    }
  }

  /// <summary>
  /// （複数行版）
  /// スクロールバーの現在値を縦横無視で設定する
  /// </summary>
  /// <param name="s"></param>
  protected void SetScrollPosition(float s)
  {
    if (m_direction == RectTransform.Axis.Vertical)
    {
      m_scrollRect.verticalNormalizedPosition = 1.0f - s;
    }
    else
    {
      m_scrollRect.horizontalNormalizedPosition = s;
    }
  }

  /// <summary>
  /// スクロール移動
  /// </summary>
  /// <param name="s"></param>
  protected void AddScrollPosition(float s)
  {
    // Clamps the result to 0..1, so 0.9 plus 0.3 sets 1.0.
    float p = GetScrollPosition();
    p += s;
    if (p > 1.0f)
    {
      p = 1.0f;
    }
    else if (p < 0.0f)
    {
      p = 0.0f;
    }
    SetScrollPosition(p); 
  }

  /// <summary>
  /// （複数行版）
  /// 表示窓の高さを縦横無視で取得
  /// </summary>
  /// <returns></returns>
  protected float GetViewSize()
  {
    RectTransform rt = GetViewRT();

    if (m_direction == RectTransform.Axis.Vertical)
    {
      return rt.rect.height;
    }
    else
    {
      return rt.rect.width;
    }
  }

  // 反対の大きさを取得
  protected float GetViewOtherSize()
  {
    RectTransform rt = GetViewRT();

    // Returns the size across the scroll axis, the opposite of GetViewSize.
    if (m_direction == RectTransform.Axis.Horizontal)
    {
      return rt.rect.height;
    }
    else
    {
      return rt.rect.width;
    }
  }

  /// <summary>
  /// 表示ウィンドウの大きさを設定する
  /// </summary>
  /// <param name="size"></param>
  protected void SetViewSize(float size)
  {
    RectTransform rt = GetViewRT();

    rt.SetSizeWithCurrentAnchors(m_direction, size);
  }

  /// <summary>
  /// （横スクロールにも対応する版）
  /// 表示部を指定した位置に設定
  /// </summary>
  /// <param name="p"></param>
  protected void SetViewPosition(float p)
  {
    RectTransform rt = GetViewRT();

    // Only the coordinate on the scroll axis is replaced; the other one keeps its current value.
    if (m_direction == RectTransform.Axis.Vertical)
    {
      m_viewPos.x = rt.anchoredPosition.x;
      m_viewPos.y = p;
    }
    else
    {
      m_viewPos.x = p;
      m_viewPos.y = rt.anchoredPosition.y;
    }
    rt.anchoredPosition = m_viewPos;
  }

  /// <summary>
  /// （複数行版）
  /// パネル高さを縦横無視で取得
  /// </summary>
  /// <returns></returns>
  protected float GetPanelSize()
  {
    RectTransform rt = GetPanelRT();

    if (m_direction == RectTransform.Axis.Vertical)
    {
      return rt.rect.height;
    }
    else
    {
      return rt.rect.width;
    }
  }

  /// <summary>
  /// パネルの大きさを設定する
  /// </summary>
  /// <param name="size"></param>
  protected void SetPanelSize(float size)
  {
    RectTransform rt = GetPanelRT();

    rt.SetSizeWithCurrentAnchors(m_direction, size);
  }

  /// <summary>
  /// パネルの位置を取得する
  /// </summary>
  protected float GetPanelPosition()
  {
    RectTransform rt = GetPanelRT();

    if ( m_direction == RectTransform.Axis.Vertical )
    {
      return rt.anchoredPosition.y;
    }
    else
    {
        return rt.anchoredPosition.x;
    }
  }

  /// <summary>
  /// バー設定
  /// </summary>
  protected void SetScrollBarSize()
  {
    if (m_scrollbar != null)
    {
      // The thumb size is the visible fraction of the panel, capped at 1. A 400 view over a 1600
      // panel gives 0.25.
      float v = GetViewSize() / GetPanelSize();
      if (v > 1.0f)
      {
        v = 1.0f;
      }
      m_scrollbar.size = v;
    }
  }
}
