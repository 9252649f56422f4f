/*
 * Runs the deck-editing screen. It switches between the edit view and a card info view, and within
 * the edit view between the card list and a change panel that puts a chosen card into a book slot.
 * Choosing a card enters change mode, and the next touch on a book card writes that card into the
 * current book and rebuilds the list. Each failed data check calls SetCheat, which stops input
 * handling and asks GameMode to quit. Books are saved on destroy and whenever the app pauses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Kender.uGUI;

public class EditBook : LanguageBehaviour
{
  BookPanel m_bookPanel;
  GameObject m_cardPanel;
  GameObject m_changePanel;
  bool m_change = false;
  CardInBook m_changeCard;
  CardScrollController m_sc;
  GameObject m_editPanel;
  GameObject m_infoPanel;
  bool m_info = false;
  InfoPanel m_infoPanelC;
  bool m_cheat;
  ComboBox m_comboBox;
  bool m_debug;
  Toggle m_debugTgl;
  MessagePanel m_msg;
  NetError m_net;
  bool m_first = true;
  /// <summary>
  /// Reused for every raycast so no new event data is made per touch.
  /// </summary>
  PointerEventData m_pointer = new PointerEventData(EventSystem.current);
  List<RaycastResult> m_raycastResult = new List<RaycastResult>();
  /// <summary>
  /// Labels must follow the order of the PlayerData.eSortKey values, because ChangeSort casts the
  /// selected index directly to that enum and FirstUpdate does the reverse.
  /// </summary>
  string[] m_sortList = new string[]{ "HP", "攻撃力(毎秒)", "マナ", "カードブロック", "レア度" };

  /// <summary>
  /// Registering in Awake means GameMode has the panels before any Start runs.
  /// </summary>
  void Awake()
  {
    m_msg = transform.Find("MessagePanel").GetComponent<MessagePanel>();
    GameMode.Instance.SetMessagePanel(m_msg);
    m_net = transform.Find("lost_wave").GetComponent<NetError>();
    GameMode.Instance.SetNetError(m_net);
  }

  void Start()
  {
    m_debugTgl = transform.Find("BookEdit/CardPanel/DebugToggle").GetComponent<Toggle>();
    m_debugTgl.gameObject.SetActive(false);

    m_info = false;
    m_change = false;
    m_editPanel = transform.Find("BookEdit").gameObject;
    m_infoPanel = transform.Find("InfoPanel").gameObject;
    m_infoPanelC = m_infoPanel.GetComponent<InfoPanel>();
    m_infoPanelC.SetMessagePanel(m_msg);
    m_sc = transform.Find("BookEdit/CardPanel/CardScrollBg").GetComponent<CardScrollController>();
    m_changeCard = transform.Find("BookEdit/ChangePanel/BookCardPanel").GetComponent<CardInBook>();
    m_bookPanel = transform.Find("BookEdit/BookPanel").GetComponent<BookPanel>();
    m_cardPanel = transform.Find("BookEdit/CardPanel").gameObject;
    m_changePanel = transform.Find("BookEdit/ChangePanel").gameObject;
    m_comboBox = transform.Find("BookEdit/CardPanel/ComboBox").GetComponent<ComboBox>();
    // Sort choices made in the combo box are routed to ChangeSort.
    m_comboBox.OnSelectionChanged += ChangeSort;
  }

  void Update()
  {
    if (m_first)
    {
      m_first = false;
      FirstUpdate();
    }

    // Once cheating is flagged, this screen ignores all input for the rest of its life.
    if (m_cheat)
    {
      return;
    }

    // The combo box is usable only while GameMode reports nothing on.
    m_comboBox.Interactable = !GameMode.Instance.IsOn();
    if (m_msg.IsOn())
    {
      return;
    }

    // While GameMode is frozen, neither card placement nor book switching happens.
    if (!GameMode.Instance.IsFreeze())
    {
      if (m_change)
      {
        Vector2 pos;
        // Only a touch in its Began phase counts, so a held finger acts once; mouse input is not
        // read.
        if (GetInputPosition(out pos))
        {
          m_pointer.position = pos;
          m_raycastResult.Clear();
          EventSystem.current.RaycastAll(m_pointer, m_raycastResult);
          for (int i = 0; i < m_raycastResult.Count; ++i)
          {
            RaycastResult res = m_raycastResult[i];
            if (res.isValid)
            {
              // The first valid hit tagged "Card" ends the loop, even when it has no CardInBook.
              if (res.gameObject.tag == "Card")
              {
                CardInBook card = res.gameObject.GetComponent<CardInBook>();
                if (card == null)
                {
                  break;
                }

                card.IgnoreInfo();

                SoundManager.SePlay(SoundId.SN_SYS_ButtonOKLite);

                // The slot shows the new card before the book is updated. If SetId fails, cheating
                // is flagged and change mode stays on.
                card.SetCard(m_changeCard.GetCard(), false, -1, false);
                Book book = PlayerData.Instance.GetCurrentBook();
                if (!book.SetId(card.GetIndex(), card.GetCard().GetId(), false))
                {
                  SetCheat();
                  return;
                }
                m_change = false;
                SelectPanel();
                m_sc.ResetCards();

                break;
              }
            }
          }
        }
      }
      else
      {
        // A negative value means no book tab is selected. A switch happens only when the selection
        // differs from the current book.
        int no = m_bookPanel.GetSelectedBook();
        if (no >= 0)
        {
          if (PlayerData.Instance.GetCurrentBookNo() != no)
          {
            SoundManager.SePlay(SoundId.SN_SYS_ChangeTab);
            if (PlayerData.Instance.SetCurrentBook(no))
            {
              SetupCardImage();
              RedrawBook();
              m_sc.ResetCards();
            }
            else
            {
              SetCheat();
            }
          }
        }
      }
    }
  }

  public void ChangeCancel()
  {
    m_change = false;
    SelectPanel();
  }

  /// <summary>
  /// Sets m_cheat, which blocks input in Update, and passes eQuit.Pre to GameMode.SetQuit.
  /// </summary>
  public void SetCheat()
  {
    m_cheat = true;
    GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
  }

  /// <summary>
  /// Unregisters the panels, saves, and then updates the new-card state.
  /// </summary>
  void OnDestroy()
  {
    GameMode.Instance.SetMessagePanel(null);
    GameMode.Instance.SetNetError(null);
    SaveBooks();
    PlayerData.Instance.UpdateNewCards();
  }

  /// <summary>
  /// Saves only on the transition into pause, not on resume.
  /// </summary>
  void OnApplicationPause(bool pause)
  {
    if (pause)
    {
      SaveBooks();
    }
  }

  void SaveBooks()
  {
    mBaaSAgent.Instance.Save();
  }

  /// <summary>
  /// Gives the position of the first touch that began this frame; when there is none, pos is zero
  /// and the result is false.
  /// </summary>
  bool GetInputPosition(out Vector2 pos)
  {
    for (int idx = 0; idx < Input.touchCount; ++idx)
    {
      Touch touch = Input.GetTouch(idx);

      if (touch.phase == TouchPhase.Began)
      {
        pos = touch.position;
        return true;
      }
    }

    pos = Vector2.zero;
    return false;
  }

  /// <summary>
  /// Exactly one of the info view and the edit view is active at a time.
  /// </summary>
  void SelectMode()
  {
    if (m_info)
    {
      m_infoPanel.SetActive(true);
      m_editPanel.SetActive(false);
    }
    else
    {
      m_infoPanel.SetActive(false);
      m_editPanel.SetActive(true);
    }
  }

  /// <summary>
  /// The card list and the change panel are mutually exclusive, and the book panel is active only
  /// outside change mode.
  /// </summary>
  void SelectPanel()
  {
    if (m_change)
    {
      m_cardPanel.SetActive(false);
      m_changePanel.SetActive(true);
    }
    else
    {
      m_cardPanel.SetActive(true);
      m_changePanel.SetActive(false);
    }

    m_bookPanel.SetActive(!m_change);
  }

  /// <summary>
  /// Returns false and changes nothing while the combo box overlay is open; otherwise enters change
  /// mode with c and returns true.
  /// </summary>
  public bool SelectedCard(Card c)
  {
    if (CheckCombo())
    {
      return false;
    }

    m_bookPanel.ResetBooks();

    m_change = true;
    SelectPanel();
    m_changeCard.SetCard(c, false, -1, false);
    return true;
  }

  public void UpdateLevel()
  {
    SetupCardImage();
    m_sc.ResetCards();
  }

  bool CheckCombo()
  {
    return m_comboBox.IsOverlay();
  }

  void FirstUpdate()
  {
    TabPanelController tc = transform.Find("TabPanel").GetComponent<TabPanelController>();
    tc.SetMode(TabPanelController.eMode.Book);

    SelectMode();
    SelectPanel();

    m_comboBox.ItemsToDisplay = m_sortList.Length;
    m_comboBox.ClearItems();
    m_comboBox.AddItems(m_sortList);
    // The saved sort key's numeric value selects the matching label.
    m_comboBox.SelectedIndex = (int)(PlayerData.Instance.GetCardSort());

    // 新規アカウント作成後の
    string mes = SceneChanger.Instance.GetMessage();
    // A message left by SceneChanger is shown once the screen is set up.
    if (!string.IsNullOrEmpty(mes))
    {
      m_msg.On(mes, true, false);
    }
  }

  /// <summary>
  /// If PlayerData rejects the key, cheating is flagged and the list is not rebuilt.
  /// </summary>
  void ChangeSort(int idx)
  {
    if (!PlayerData.Instance.SetCardSort((PlayerData.eSortKey)idx))
    {
      SetCheat();
      return;
    }

    m_sc.ResetCards();
    SoundManager.SePlay(SoundId.SN_SYS_ChangeTab);
  }

  void SetupCardImage()
  {
    m_bookPanel.SetupCardImage(PlayerData.Instance.GetCurrentBook());
  }

  void RedrawBook()
  {
    m_bookPanel.Redraw();
  }
  
  /// <summary>
  /// Returns false only when the combo overlay is open or the spec data is invalid. If
  /// InfoPanel.SetCard fails, cheating is flagged but the method still returns true, with the info
  /// view already shown.
  /// </summary>
  public bool CardInfo(Card c, bool useEnable)
  {
    if (CheckCombo())
    {
      return false;
    }

    if (!CardSpecParam.Instance.IsValid())
    {
      SetCheat();
      return false;
    }

    m_bookPanel.ResetBooks();

    m_info = true;
    SelectMode();
    if (!m_infoPanelC.SetCard(c, useEnable, m_debug))
    {
      m_cheat = true;
      GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
    }

    return true;
  }

  /// <summary>
  /// When change is true, the list is rebuilt, item enabled states are refreshed and book images
  /// are redrawn; otherwise only the view switches back.
  /// </summary>
  public void CloseInfo(bool change, Card c)
  {
    m_info = false;
    SelectMode();
    if (change)
    {
      m_sc.ResetCards();
      m_sc.UpdateCards();
      SetupCardImage();
    }
  }
}
