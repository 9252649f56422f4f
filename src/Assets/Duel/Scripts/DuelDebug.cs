/*
 * Exposes an item prefab slot and a menu click handler whose body does nothing.
 */
using UnityEngine;

public class DuelDebug : MonoBehaviour {

  public GameObject m_ItemPrefab ;
	
  // デバッグメニュー
  public void OnClick( int id ) {

  }
}
