/*
 * Name entry panel that stays hidden until On is called. OK accepts the trimmed, non-empty text,
 * stores it and hides the panel. The caller polls IsInputEnd and then reads GetName.
 */
using UnityEngine;
using UnityEngine.UI;

//	ログイン画面の名前入力パネル
public class InputName : MonoBehaviour {
	private InputField	m_input;
	private Button		m_ok;
	private string		m_name = string.Empty;
	private bool		m_on = false;
	private bool		m_end = false;

	void Awake() {
		m_input = transform.Find("NameInputField").GetComponent<InputField>();
		m_ok = transform.Find("OkButton").GetComponent<Button>();
		m_ok.onClick.AddListener(() => {
			OnOkClick();
		});
	}

	void Start() {
		//	On()されるまでは表示しない
		if (!m_on) {
			gameObject.SetActive(false);
		}
	}

	//	入力開始
	public void On() {
		m_on = true;
		m_end = false;
		m_name = string.Empty;
		gameObject.SetActive(true);
		m_input.text = string.Empty;
		m_ok.interactable = true;
	}

	//	入力が終わったらtrue
	public bool IsInputEnd() {
		return m_end;
	}

	//	入力された名前
	public string GetName() {
		return m_name;
	}

	private void OnOkClick() {
		// Once a name is accepted, further clicks are ignored until On is called again.
		if (m_end) {
			return;
		}
		string name = m_input.text;
		if (name != null) {
			name = name.Trim();
		}
		// Text made only of spaces, such as "  ", trims to empty and is refused.
		if (string.IsNullOrEmpty(name)) {
			//	名前が空なら受け付けない
			SoundManager.SePlay(SoundId.SN_SYS_ButtonNG);
			return;
		}
		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
		m_name = name;
		m_end = true;
		m_on = false;
		m_ok.interactable = false;
		gameObject.SetActive(false);
	}
}
