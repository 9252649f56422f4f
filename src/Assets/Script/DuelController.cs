/*
 * Finds the MessagePanel and DuelPanel children on Awake and registers them with GameMode and
 * PhotonManager. Both registrations are cleared on destroy so the singletons stop referring to
 * these panels.
 */
using UnityEngine;

public class DuelController : MonoBehaviour
{
  MessagePanel m_msg;
  DuelPanel m_duel;

  void Awake()
  {
    m_msg = transform.Find("MessagePanel").GetComponent<MessagePanel>();
    GameMode.Instance.SetMessagePanel(m_msg);

    m_duel = transform.Find("DuelPanel").GetComponent<DuelPanel>();
    PhotonManager.Instance.SetDuelPanel(m_duel);
  }

  void OnDestroy()
  {
    GameMode.Instance.SetMessagePanel(null);
    PhotonManager.Instance.SetDuelPanel(null);
  }
}
