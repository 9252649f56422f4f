/*
 * sec is 3 minus whole elapsed seconds. The end flag turns true at 3 seconds, and the object is
 * destroyed from 4 seconds on.
 */
using UnityEngine;
using UnityEngine.UI;

//	対戦レディエフェクト
public class EffectDuelReady : MonoBehaviour {
	private bool	m_End;
	private float	m_Time;

	private void Update() {
		m_Time += Time.deltaTime;
		int		sec = 3 - (int)m_Time;
		if ( sec >= 0 ) {
			if ( sec == 0 ) {
				m_End = true;
			}
		}
		else {
			Destroy(gameObject);
		}
	}
	public bool  IsEnd() {
		return m_End;
	}
	public void  Bye() {
	}
}
