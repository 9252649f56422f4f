/*
 * Holds one inspector integer and defines no behavior.
 */
using UnityEngine;
using System.Security.Cryptography;

public class DataLoadSave : MonoBehaviour
{
  [SerializeField]
  int m_no;
}
