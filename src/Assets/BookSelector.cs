/*
 * Keeps three book toggles in a ToggleGroup in step with the player's current book number. Update
 * locks them while GameMode is on or after Enable(false), and GetSelectedBook maps the active
 * toggle back to its index.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class BookSelector : MonoBehaviour
{
  ToggleGroup m_toggle;
  bool m_enable;

  Toggle[] m_toggles = new Toggle[Const.BookMax];
  // トグル色変更用
  ToggleColor[] m_toggleColors = new ToggleColor[Const.BookMax];
  /// <summary>
  /// These must match child object names. Start indexes this array up to Const.BookMax.
  /// </summary>
  string[] m_toggleName = new string[]
  {
    "Book1Toggle", "Book2Toggle", "Book3Toggle"
  };



  void Start()
  {
    m_toggle = gameObject.GetComponent<ToggleGroup>();
    for (int i = 0; i < m_toggles.Length; ++i)
    {
      Transform tr = transform.Find(m_toggleName[i]);
      m_toggles[i] = tr.GetComponent<Toggle>();
      m_toggleColors[i] = tr.GetComponent<ToggleColor>();
    }

    Init();
  }

  /// <summary>
  /// GetCurrentBookNo must be a valid toggle index. The chosen toggle is switched on before the
  /// others are switched off, and every ToggleColor is then refreshed.
  /// </summary>
  public void Init()
  {
    int sn = PlayerData.Instance.GetCurrentBookNo();
    m_toggles[sn].isOn = true;
    for (int i = 0; i < m_toggles.Length; ++i)
    {
      if (i != sn)
      {
        m_toggles[i].isOn = false;
      }
      m_toggleColors[i].OnToggle();
    }
  }

  void Update()
  {
    // Toggles are interactable only while GameMode is not on and Enable(true) has been called.
    bool act = !GameMode.Instance.IsOn();
    if (act == true)
    {
      act = m_enable;
    }

    for (int i = 0; i < m_toggles.Length; ++i)
    {
      m_toggles[i].interactable = act;
    }
  }

  public int GetSelectedBook()
  {
    Toggle toggle = m_toggle.ActiveToggles().FirstOrDefault();

    for (int i = 0; i < m_toggles.Length; ++i)
    {
      if (toggle == m_toggles[i])
      {
        return i;
      }
    }
    // Returns -1 when no toggle in the group is active.
    return -1;
  }

  public void Enable(bool enable)
  {
    m_enable = enable;
    for (int i = 0; i < m_toggles.Length; ++i)
    {
      m_toggles[i].interactable = enable;
    }
  }
}
