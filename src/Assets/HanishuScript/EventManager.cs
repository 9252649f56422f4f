/*
 * Holds two inspector flags and three inspector strings; nothing in this class reads them.
 */
using UnityEngine;

public class EventManager : MonoBehaviour
{
  [SerializeField]
  bool m_enable;
  [SerializeField]
  bool m_rec;

  [SerializeField]
  string m_9;
  
  [SerializeField]
  string m_10;
  
  [SerializeField]
  string m_12;
}
