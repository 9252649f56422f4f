/*
 * Duel message panel that also shows rotating tips. XOn opens it, unless the shared MessagePanel
 * is already on, and starts a timer. Update then shows a new tip every 5 seconds of real time. The
 * first tip is always entry 0 of list 0; later tips are drawn at random from lists 1 to 3.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DuelPanel : MessagePanel
{
  Text m_tips;
  MessagePanel m_msgPanel;

  List<string>[] m_tipsList;
  Text m_debug;
  /// <summary>
  /// -1 means the tip timer is off; XOn starts it.
  /// </summary>
  float m_time = -1;
  int m_listIdx = -1;
  int m_listIdx2 = -1;
  bool m_first = true;

  void Awake()
  {
    Init();
    m_msgPanel = GameObject.Find("MessagePanel").GetComponent<MessagePanel>();
    m_tips = transform.Find("MessageArea/TipsText").GetComponent<Text>();
    m_debug = transform.Find("MessageArea/DebugText").GetComponent<Text>();
    m_first = true;
    GameMode.Instance.SetMessagePanel(m_msgPanel);
  }

  void Start()
  {
    m_debug.gameObject.SetActive(false);
    m_time = -1;
  }

  void OnDestroy()
  {
    GameMode.Instance.SetMessagePanel(null);
  }

  protected override void FirstUpdate()
  {
    _FirstUpdate();

    m_tipsList = ResourceManager.Instance.GetTips();

    if (!HasMessage())
    {
      Off();
    }
  }

  void Update()
  {
    _Update();

    if (m_time >= 0)
    {
      // realtimeSinceStartup ignores Time.timeScale, so tips keep changing even when game time is
      // scaled.
      float timePass = Time.realtimeSinceStartup - m_time;
      if (timePass >= 5.0f)
      {
        m_time = Time.realtimeSinceStartup;
        SetupTips();
      }
    }
  }

  void SetupTips()
  {
    if (m_tipsList == null)
    {
      m_tipsList = ResourceManager.Instance.GetTips();
    }

    if (m_first)
    {
      m_first = false;
      List<string> tips = m_tipsList[0];
      m_tips.text = tips[0];

      return;
    }

    // Weighted pick: 0–49 selects list 1 (50%), 50–79 list 2 (30%) and 80–99 list 3 (20%).
    int num = Random.Range(0, 100);
    int idx = 3;
    if (num < 50)
    {
      idx = 1;
    }
    else if (num < 80)
    {
      idx = 2;
    }

    List<string> tips2 = m_tipsList[idx];
    int idx2 = -1;
    
    // Redraws while the pick equals the previous tip, so the same tip is not shown twice in a row.
    do
    {
      idx2 = Random.Range(0, tips2.Count);
    } while (idx == m_listIdx && idx2 == m_listIdx2);

    m_listIdx = idx;
    m_listIdx2 = idx2;

    m_tips.text = tips2[idx2];
  }

  public void XOn(string s, bool cancel)
  {
    if (m_msgPanel.IsOn())
    {
      return;
    }

    // The second and third flags are always opposite, both following cancel.
    _On(s, !cancel, cancel, false, string.Empty, true);

    m_time = Time.realtimeSinceStartup;
    SetupTips();
  }
}
