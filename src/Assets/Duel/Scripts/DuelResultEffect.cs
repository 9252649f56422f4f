/*
 * Counts m_Sec down each frame and sets the end flag once it reaches zero. SetRemainHp writes two
 * HP values into the first two texts, and Bye destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;

//	決着エフェクト
public class DuelResultEffect : MonoBehaviour {
	public Text[]		m_Damage;
	public float	m_Sec;
	private bool	m_End;

	private void Update() {
		m_Sec -= Time.deltaTime;
		if ( m_Sec <= 0 ) {
			m_End = true;
		}
	}
	public bool  IsEnd() {
		return m_End;
	}
	public void  Bye() {
		Destroy(gameObject);
	}
	public void  SetRemainHp(int hp0, int hp1) {
		m_Damage[0].text = hp0.ToString();
		m_Damage[1].text = hp1.ToString();
	}
}
