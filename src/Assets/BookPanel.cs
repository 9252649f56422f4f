/*
 * Shows the current book as a row of cards. Start makes Const.CardMaxInBook instances from
 * m_cardPrefab. The first Update lays them out, because rect sizes are read there: it shrinks them
 * if the gaps would drop below 2 units, applies the same scale to the card scroll view, and loads
 * the images from the player's current book. The other public methods pass activation, redraw and
 * selection through to the cards and to the optional BookSelector.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// デッキビルダー制御全体
/// </summary>
public class BookPanel : MonoBehaviour
{
  // コントロールが必要なパーツ
  [SerializeField]
  GameObject m_cardPrefab;
  // パネル位置調整用
  [SerializeField]
  float m_offsetY;

  BookSelector m_bookSelector;

  RectTransform m_bookPanel;

  /// <summary>
  /// Two parallel arrays: slot i holds the card object and its CardInBook component.
  /// </summary>
  GameObject[] m_cards = new GameObject[Const.CardMaxInBook];
  CardInBook[] m_cardsInBook = new CardInBook[Const.CardMaxInBook];

  CardScrollController m_sc; // 拡大が必要なのでここで調整する

  bool m_first = true;

  Vector2 m_pos = Vector2.zero; // 位置を変更する際に使用する


  void Start()
  {
    m_bookPanel = this.transform as RectTransform;

    // ブック選択スイッチ
    Transform t = transform.Find("BookSelector");
    if (t != null)
    {
      m_bookSelector = t.GetComponent<BookSelector>();
    }

    // 自動配置
    for (int i = 0; i < m_cards.Length; ++i)
    {
      // Instances start without a parent; FirstUpdate moves them under this panel.
      GameObject go = GameObject.Instantiate<GameObject>(m_cardPrefab);
      m_cards[i] = go;

      m_cardsInBook[i] = go.GetComponent<CardInBook>();
      m_cardsInBook[i].SetIndex( i );
      m_cardsInBook[i].ChangeColor();
    }

    // カード拡大に合わせて移動
    GameObject cardscroll = GameObject.Find("CardScrollBg");
    if (cardscroll != null)
    {
      // スクロールバーカードの位置取得
      m_sc = cardscroll.GetComponent<CardScrollController>();
    }
  }

  void Update()
  {
    if (m_first == true)
    {
      m_first = false;
      FirstUpdate();
    }
  }

  /// <summary>
  /// The layout assumes 8 cards in one row with 9 gaps. For example, a panel 800 wide with cards
  /// 100 wide leaves a gap of 0, which is below 2. The gap is set to 2, the total gap to 18, the
  /// card width to (800-18)/8 = 97.75, and the scale to 0.9775.
  /// </summary>
  void FirstUpdate()
  {
    RectTransform rt = this.m_cards[0].transform as RectTransform;
    float cardWidth = rt.rect.width * rt.localScale.x;
    float cardHeight = rt.rect.height * rt.localScale.y;

    float panelWidth = m_bookPanel.rect.width;
    float panelHeight = m_bookPanel.rect.height;


    // 最低スペースを2ドットとして何段階拡大できるか確認
    float freespace = panelWidth - (cardWidth * 8);
    float border = freespace / (8 + 1); // 8枚あるので9つ
    float sc = 1.0f;
    if (border < 2)
    {
      // 2ドット以下になるようなら調整
      border = 2;
      freespace = border * (8 + 1);
      float wk = (panelWidth - freespace) / 8;
      sc = wk / cardWidth;
      cardWidth *= sc;
      cardHeight *= sc;
    }

    // 幅が決まったので位置決め
    float posX = border;
    // Centres the cards vertically within the panel, then shifts them by m_offsetY.
    float posY = -((panelHeight - cardHeight) / 2) - m_offsetY;
    float stp = cardWidth + border;
    for (int i = 0; i < this.m_cards.Length; ++i)
    {
      rt = this.m_cards[i].transform as RectTransform;
      // 親を変えないとアンチエイリアスが効かなくなった
      // PortaritPanelがあって、その直親に持ち直したらアンチエイリアスが効いた
      // いまは位置も戻さなければならないかも
      rt.SetParent(m_bookPanel, false);
      m_pos.x = posX;
      m_pos.y = posY;
      rt.anchoredPosition = m_pos;
      // The card's own scale is multiplied, so the shrink found above applies on top of the prefab
      // scale.
      rt.localScale *= sc;
      posX += stp;
    }

    // イメージ表示
    SetupCardImage(PlayerData.Instance.GetCurrentBook());

    if (m_sc != null) {
      // Passes the same shrink factor to the card scroll view.
      m_sc.SetScale(sc); // スクロールバーの調整
    }
  }

  public void SetupCardImage( Book b )
  {
    for (int i = 0; i < m_cardsInBook.Length; ++i)
    {
      // OnClick=falseで呼ぶときはデッキ画面なのでレベルにボーナス無しで呼ぶ
      m_cardsInBook[i].SetCard(PlayerData.Instance.GetCard(b.GetId(i)), false, -1, false);
    }
  }

  public void ResetBooks()
  {
    // デッキビルダーで一時的な情報が残っているので初期化
    if (m_bookSelector)
    {
      m_bookSelector.Init();
    }
  }

  void OnDestroy()
  {
    for (int i = 0; i < m_cards.Length; ++i)
    {
      GameObject.Destroy(m_cards[i]);
    }
  }

  /// <summary>
  /// コントロール
  /// </summary>
  /// <param name="act"></param>
  public void SetActive(bool act)
  {
    if (m_bookSelector)
    {
      // ブックスイッチ
      m_bookSelector.Enable(act);
    }

    for (int i = 0; i < m_cardsInBook.Length; ++i)
    {
      // 3Dカード
      m_cardsInBook[i].InfoActive(act);
    }

    ResetBooks();
  }

  /// <summary>
  /// 再描画
  /// </summary>
  public void Redraw()
  {
    for (int i = 0; i < m_cardsInBook.Length; ++i)
    {
      m_cardsInBook[i].Redraw();
    }
  }

  /// <summary>
  /// Returns -1 when there is no BookSelector child.
  /// </summary>
  public int GetSelectedBook()
  {
    if (m_bookSelector == null)
    {
      return -1;
    }
    else
    {
      return m_bookSelector.GetSelectedBook();
    }
  }
}
