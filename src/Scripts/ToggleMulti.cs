/*
 * Swaps a Toggle's label text and colour between on and off values supplied by Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleMulti : MonoBehaviour {
	Toggle m_tgl;
	Text m_txt;

	string	m_on;
	string	m_off;
	Color	m_onC;
	Color	m_offC;
	
	void Awake
	(
	) {
		m_tgl = base.gameObject.GetComponent<Toggle>();
		m_tgl.onValueChanged.AddListener(( a) => OnToggle());
		m_txt = base.transform.Find( "Label").GetComponent<Text>();
	}


	public void Init( bool on, string onMsg, string offMsg, Color onColor, Color offColor) {
		m_on = onMsg;
		m_off = offMsg;
		m_onC = onColor;
		m_offC = offColor;
		// Setting isOn to its current value raises no onValueChanged, so flipping it first forces
		// OnToggle to refresh the label.
		if( m_tgl.isOn == on) {
			// 値が入れ替わっていたら強制的にトグルさせる
			m_tgl.isOn = !on;
		}
		m_tgl.isOn = on;
	}

	public void OnToggle() {
		if( m_tgl.isOn == true) {
			m_txt.text = m_on;
			m_txt.color = m_onC;
		} else {
			m_txt.text = m_off;
			m_txt.color = m_offC;
		}
	}
}
