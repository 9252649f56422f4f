/*
 * Start reads the length of the current layer-0 animator state. IsEnd turns true once more time
 * than that has passed, and Bye destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;

//	ラッシュエフェクト
public class DuelRushEffect : MonoBehaviour {
	private float	m_Time;
	private float	m_Length;

	private void Start() {
		m_Time = 0;
		m_Length = gameObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length;
	}
	private void Update() {
		m_Time += Time.deltaTime;
	}
	public bool  IsEnd() {
		return m_Time > m_Length;
	}
	public void  Bye() {
		Destroy(gameObject);
	}
}
