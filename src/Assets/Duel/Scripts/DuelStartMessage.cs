/*
 * Shows a paged start message that slides up from y -500 to 0, waits, and after Bye slides past
 * 500 and destroys itself. A click shows the next "<page/>" section, and on the last page it sets
 * the end flag.
 */
using UnityEngine;
using UnityEngine.UI;

//	対戦開始メッセージ
public class DuelStartMessage : MonoBehaviour {
	public Text			m_Text;
	public Text			m_ButtonText;

	private string		m_RemainMessage;
	
	private enum Phase {
		Come,
		Idle,
		Bye,
	}
	private Phase		m_Phase = Phase.Come;
	private bool		m_End;
	
	void  Start() {
		m_ButtonText.text = Language.GetText("DuelStartMessage_ButtonText");
		Vector3		pos = transform.localPosition;
		pos.y = -500.0f;
		transform.localPosition = pos;
	}

	private void Update() {
		switch ( m_Phase ) {
		case Phase.Come:
			{
				Vector3		pos = transform.localPosition;
				// 30 units per 60th of a second is 1800 units per second, so the slide-in from
				// -500 takes about 0.28 seconds.
				pos.y += 30.0f * (Time.deltaTime * 60);
				if ( pos.y > 0 ) {
					pos.y = 0;
					m_Phase = Phase.Idle;
				}
				transform.localPosition = pos;
			}
			break;
		case Phase.Idle:
			break;
		case Phase.Bye:
			{
				Vector3		pos = transform.localPosition;
				pos.y += 30.0f * (Time.deltaTime * 60);
				transform.localPosition = pos;
				if ( pos.y > 500.0f ) {
					Destroy(gameObject);
				}
			}
			break;
		}
	}

	//	メッセージをセット
	public void  SetMessage(string message) {
		m_RemainMessage = message;
		UpdateMessage();
	}
	void  UpdateMessage() {
		string		remain = m_RemainMessage;
		// Example: "A<page/>B" shows "A" and keeps "B". The next click shows "B" and sets null,
		// and the click after that ends. A trailing marker leaves "", which adds one empty page.
		int			index = remain.IndexOf("<page/>");
		if ( index >= 0 ) {
			m_Text.text = remain.Substring(0, index);
			// Skips the 7 characters of "<page/>".
			m_RemainMessage = remain.Substring(index + 7);
		}
		else {
			m_Text.text = remain;
			m_RemainMessage = null;
		}
	}

	public bool  IsEnd() {
		return m_End;
	}
	public void  Bye() {
		m_Phase = Phase.Bye;
	}

	//	ボタンを押した
	public void  OnClick() {
		if ( m_RemainMessage == null ) {
			SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
			m_End = true;
		}
		else {
			SoundManager.SePlay(SoundId.SN_SYS_ButtonOKLite);
			UpdateMessage();
		}
	}
}
