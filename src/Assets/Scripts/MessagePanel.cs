/*
 * Shows a modal message dialog with OK, cancel and link buttons, or a retry pair, and stores the
 * last request in static fields so that a new instance can show it again on its first Update. Init
 * caches child parts by path and works out the two-button offset. The first _Update then either
 * shows the stored request or hides the dialog. A call to _On within DELAY_TIME of Off is held
 * back with m_delay and tried again each frame. Button clicks close the dialog and set m_cancel or
 * m_abort, which callers read through IsCancel and IsAbort.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Text;

public class MessagePanel : MonoBehaviour {

	[SerializeField]
	Sprite[] m_bg = null;
	[SerializeField]
	Color[] m_colors = null;

	const float DELAY_TIME = 0.1f;


	Image m_panel;
	Text m_msg;
	RectTransform m_canvas;
	Vector2 m_pos = Vector2.zero;
	RectTransform m_rt;
	RectTransform m_msgRT;
	Vector2 m_ancPos = Vector2.zero;
	Button m_okButton;
	Button m_cancelButton;
	Button m_linkButton;
	Text m_okText;
	Text m_cancelText;
	Text m_linkText;
	bool m_cancel;
	float m_buttonX;
	float m_height;

	bool m_first = true;

	float m_offTime;
	bool m_delay;
	bool m_abort;

	void Awake() {
		Init();
	}

	protected void Init() {
		// Places the last Off just under DELAY_TIME in the past, so a request made at once waits
		// about 0.01s: with Time.time 5, m_offTime is 4.91 and t is 0.09, which is below 0.1.
		m_offTime = Time.time-DELAY_TIME+0.01f;
		m_rt = transform as RectTransform;
		m_panel = transform.Find("MessageArea").GetComponent<Image>();

		// A GameArea child of Canvas, if present, becomes the parent whose child count ToTop uses.
		m_canvas = GameObject.Find("Canvas").transform as RectTransform;
		Transform t = m_canvas.Find("GameArea");
		if(t != null) m_canvas = t as RectTransform;

		m_msgRT = transform.Find("MessageArea/MessagePanelText") as RectTransform;
		m_ancPos = m_msgRT.anchoredPosition;
		m_msg = m_msgRT.GetComponent<Text>();

		m_okButton = transform.Find("MessageArea/OkButton").GetComponent<Button>();
		m_cancelButton = transform.Find("MessageArea/CancelButton").GetComponent<Button>();
		m_okText = m_okButton.transform.Find("Text").GetComponent<Text>();
		m_cancelText = m_cancelButton.transform.Find("Text").GetComponent<Text>();

		m_okButton.onClick.AddListener(()=>{ OnOkClick(); });
		m_cancelButton.onClick.AddListener(()=>{ OnCancelClick(); });

		t = transform.Find("MessageArea/LinkButton");
		if(t != null) {
			m_linkButton = t.GetComponent<Button>();
			m_linkText = m_linkButton.transform.Find("Text").GetComponent<Text>();
			m_linkButton.onClick.AddListener(()=>{ OnLinkClick(); });
		}


		RectTransform rt = m_okButton.transform as RectTransform;
		// Splits the space left by two buttons into three equal gaps; with a 600 panel and 200
		// buttons, w is 66.67 and m_buttonX is 133.33, so the outer and middle gaps are all 66.67.
		float w = (m_rt.rect.width-rt.rect.width*2)/3f;
		m_buttonX = w/2f+rt.rect.width/2f;

		InitKana();
	}

	/// <summary>
	/// Shared by all instances and filled only once; maps single characters, in either case, to
	/// their katakana reading for Id.
	/// </summary>
	static Dictionary<string,string> s_kana = new Dictionary<string,string>();
	static StringBuilder s_sb = new StringBuilder(128);
	void InitKana() {
		if(s_kana.Count > 0) return;	//2回目は初期化しない
		s_kana.Add("0", "ゼロ");
		s_kana.Add("1", "イチ");
		s_kana.Add("2", "ニ");
		s_kana.Add("3", "サン");
		s_kana.Add("4", "ヨン");
		s_kana.Add("5", "ゴ");
		s_kana.Add("6", "ロク");
		s_kana.Add("7", "ナナ");
		s_kana.Add("8", "ハチ");
		s_kana.Add("9", "キュウ");

		s_kana.Add("A", "エイ");
		s_kana.Add("B", "ビー");
		s_kana.Add("C", "シー");
		s_kana.Add("D", "ディー");
		s_kana.Add("E", "イー");
		s_kana.Add("F", "エフ");
		s_kana.Add("G", "ジー");
		s_kana.Add("H", "エイチ");
		s_kana.Add("I", "アイ");
		s_kana.Add("J", "ジェイ");
		s_kana.Add("K", "ケイ");
		s_kana.Add("L", "エル");
		s_kana.Add("M", "エム");
		s_kana.Add("N", "エヌ");
		s_kana.Add("O", "オー");
		s_kana.Add("P", "ピー");
		s_kana.Add("Q", "キュー");
		s_kana.Add("R", "アール");
		s_kana.Add("S", "エス");
		s_kana.Add("T", "ティー");
		s_kana.Add("U", "ユー");
		s_kana.Add("V", "ブイ");
		s_kana.Add("W", "ダブリュー");
		s_kana.Add("X", "エックス");
		s_kana.Add("Y", "ワイ");
		s_kana.Add("Z", "ゼット");

		s_kana.Add("a", "エイ");
		s_kana.Add("b", "ビー");
		s_kana.Add("c", "シー");
		s_kana.Add("d", "ディー");
		s_kana.Add("e", "イー");
		s_kana.Add("f", "エフ");
		s_kana.Add("g", "ジー");
		s_kana.Add("h", "エイチ");
		s_kana.Add("i", "アイ");
		s_kana.Add("j", "ジェイ");
		s_kana.Add("k", "ケイ");
		s_kana.Add("l", "エル");
		s_kana.Add("m", "エム");
		s_kana.Add("n", "エヌ");
		s_kana.Add("o", "オー");
		s_kana.Add("p", "ピー");
		s_kana.Add("q", "キュー");
		s_kana.Add("r", "アール");
		s_kana.Add("s", "エス");
		s_kana.Add("t", "ティー");
		s_kana.Add("u", "ユー");
		s_kana.Add("v", "ブイ");
		s_kana.Add("w", "ダブリュー");
		s_kana.Add("x", "エックス");
		s_kana.Add("y", "ワイ");
		s_kana.Add("z", "ゼット");
	}

	/// <summary>
	/// Reads the panel height once layout has run.
	/// </summary>
	protected void _FirstUpdate() {
		m_height = m_rt.rect.height;
	}

	/// <summary>
	/// Static copy of the last request, kept across instances so that FirstUpdate and deferred
	/// calls can replay it.
	/// </summary>
	static string s_lastMsg;
	static string s_link;
	static bool s_home;
	static bool s_normal;
	static bool s_lastOk;
	static bool s_lastCancel;
	static bool s_lastRetry;

	protected bool HasMessage() { return !string.IsNullOrEmpty(s_lastMsg); }

	protected virtual void FirstUpdate() {
		_FirstUpdate();
		// Replaces the measured height with a fixed 320; an override of FirstUpdate that calls
		// only _FirstUpdate keeps the measured value.
		m_height = 320;
		if(HasMessage()) {
			_On(s_lastMsg, s_lastOk, s_lastCancel, s_lastRetry, s_link, s_home, s_normal);

		} else {
			Off();
		}
	}

	public static void Clear() {
		// Makes HasMessage false, so the next FirstUpdate hides the dialog instead of replaying
		// it.
		s_lastMsg = string.Empty;
	}

	protected void _Update() {
		if(m_first) {
			m_first = false;
			FirstUpdate();
		} else {
			if(m_delay) {
				// Replays the held-back request each frame until _On gets past the delay window.
				_On(s_lastMsg, s_lastOk, s_lastCancel, s_lastRetry, s_link, s_home, s_normal);
			}
		}
		// Turns the link button back on after OnLinkClick turned it off, once GameMode is no
		// longer frozen.
		if(m_linkButton != null && !GameMode.Instance.IsFreeze(true)) {
			m_linkButton.interactable = true;
		}
	}

	void Update() {
		_Update();
	}


	protected void ToTop() {
		// The last sibling is drawn above the others.
		m_rt.SetSiblingIndex(m_canvas.childCount-1);
	}


	/// <summary>
	/// The OK button becomes abort and the cancel button becomes retry; see OnOkClick and
	/// OnCancelClick for the flags they set.
	/// </summary>
	public void RetryOn(string s) {
		_On(s, false, false, true, string.Empty, true, false);
	}

	public void On(string s, bool ok = true, bool cancel = false, string link = "", bool home = true) {
		_On(s, ok, cancel, false, link, home);
	}

	/// <summary>
	/// Uses the second background and colour entry instead of the first.
	/// </summary>
	public void WOn(string s, bool ok = true, bool cancel = false, string link = "", bool home = true) {
		_On(s, ok, cancel, false, link, home, false);
	}

	/// <summary>
	/// Shows the user ID, a blank line, and then the ID spelled out in katakana with "・" between
	/// characters. Characters not in the table are skipped. cnt counts the characters written since
	/// the last break, dots included, and a break follows a dot once cnt reaches 16. For "A1", cnt
	/// goes to 2 after エイ and to 3 after the dot, then イチ ends the text.
	/// </summary>
	public void Id() {
		string s = mBaaSManager.Instance.GetUserID();
		s_sb.Length = 0;

		s_sb.Append(PlayerData.Instance.GetColorString(s, m_msg.color));
		s_sb.Append("\n");
		s_sb.Append("\n");

		int cnt = 0;
		for(int i=0; i<s.Length; i++) {
			string t;
			if(!s_kana.TryGetValue(s.Substring(i,1), out t)) continue;
			cnt += t.Length;
			s_sb.Append(t);
			if(i < s.Length-1) {
				s_sb.Append("・");
				cnt++;
				if(cnt >= 16) {
					cnt = 0;
					s_sb.Append("\n");
				}
			}
		}
		_On(s_sb.ToString(), true, false, false, string.Empty, true, true);
	}

	protected void _On(string s, bool ok, bool cancel, bool retry, string link, bool home, bool normal = true) {
		gameObject.SetActive(true);
		if(string.IsNullOrEmpty(s)) s = string.Empty;
		s_lastOk = ok;
		s_lastCancel = cancel;
		s_lastRetry = retry;
		s_link = link;
		s_home = home;
		s_normal = normal;
		// The request is stored before the delay check, so a held-back call can be replayed from
		// these fields.
		s_lastMsg = s;

		float t = Time.time-m_offTime;
		if(t < DELAY_TIME) {
			m_delay = true;
			return;
		}

		// 0 selects the normal background and colour, 1 the alternate; m_bg and m_colors need two
		// entries for the alternate style.
		int no = normal ? 0 : 1;

		m_delay = false;
		m_panel.gameObject.SetActive(true);
		m_panel.sprite = m_bg[no];
		m_cancel = false;
		m_msg.text = s;
		m_msg.color = m_colors[no];
		ToTop();

		bool linkOn = false;
		Button b = null;
		int cnt = 0;
		m_abort = false;
		if(retry) {
			// Retry always shows both buttons and no link, so b is not needed.
			cnt = 2;
			m_okButton.gameObject.SetActive(true);
			m_cancelButton.gameObject.SetActive(true);
			if(m_linkButton != null) m_linkButton.gameObject.SetActive(false);
			m_okText.text = "中断";
			m_cancelText.text = "リトライ";
			
		} else {
			if(ok) {
				cnt ++;
				m_okButton.gameObject.SetActive(true);
				m_okText.text = "OK";
				// b ends up as the last enabled button and is only used when exactly one button is
				// showing.
				b = m_okButton;
			} else {
				m_okButton.gameObject.SetActive(false);
			}
			if(cancel) {
				cnt ++;
				m_cancelButton.gameObject.SetActive(true);
				m_cancelText.text = "キャンセル";
				b = m_cancelButton;
			} else {
				m_cancelButton.gameObject.SetActive(false);
			}

			if(string.IsNullOrEmpty(link)) {
				if(m_linkButton != null) m_linkButton.gameObject.SetActive(false);
			} else {
				linkOn = true;
				cnt ++;
				if(m_linkButton != null) {
					m_linkButton.gameObject.SetActive(true);
					string p = home ? "公式サイト" : "ストア";
					m_linkText.text = p;
					b = m_linkButton;
				}
			}
		}

		if(cnt > 0) {
			m_rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_height);
			m_msgRT.anchoredPosition = m_ancPos;
		} else {
			// With no buttons the panel is 40 units shorter and the text is centred.
			m_rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_height-40);
			m_msgRT.anchoredPosition = Vector2.zero;
		}

		switch(cnt) {
		// A single button is centred horizontally and keeps its own y.
		case 1:
			RectTransform rt = b.transform as RectTransform;
			m_pos.x = 0; m_pos.y = rt.anchoredPosition.y;
			rt.anchoredPosition = m_pos;
			break;

		case 2:
			// Left slot: OK if it is active, otherwise cancel. Right slot: link if shown,
			// otherwise cancel. For cancel plus link, cancel goes to -m_buttonX and link to
			// +m_buttonX. With three buttons no positions are changed.
			RectTransform rt1 = (m_okButton.gameObject.activeSelf ? m_okButton : m_cancelButton).transform as RectTransform;
			m_pos.x = -m_buttonX; m_pos.y = rt1.anchoredPosition.y;
			rt1.anchoredPosition = m_pos;

			RectTransform rt2 = rt1;
			if(linkOn) {
				if(m_linkButton != null) rt2 = m_linkButton.transform as RectTransform;
			} else {
				rt2 = m_cancelButton.transform as RectTransform;
			}
			m_pos.x = m_buttonX; m_pos.y = rt2.anchoredPosition.y;
			rt2.anchoredPosition = m_pos;
			break;
		}
	}

	public void Off() {
		// A null message stops FirstUpdate from replaying the dialog, and m_offTime starts the
		// delay window for the next _On.
		s_lastMsg = null;
		m_cancel = false;
		m_panel.gameObject.SetActive(false);
		gameObject.SetActive(false);
		m_offTime = Time.time;
		m_abort = false;
	}

	/// <summary>
	/// IsOn is already true while a request is held back; IsOnX becomes true only once the message
	/// area is shown.
	/// </summary>
	public bool IsOn() { return gameObject.activeSelf; }
	public bool IsOnX() { return m_panel.gameObject.activeSelf; }


	private void OnOkClick() {
		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
		Off();
		// Set after Off, because Off clears m_abort.
		if(s_lastRetry) m_abort = true;
	}

	private void OnCancelClick() {
		// The cancel sound plays only in retry mode, where this button means retry.
		SoundManager.SePlay(s_lastRetry ? SoundId.SN_SYS_Cancel : SoundId.SN_SYS_ButtonOK);
		Off();
		// Set after Off, because Off clears m_cancel.
		m_cancel = true;
	}

	void OnLinkClick() {
		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
		GameMode.Instance.OpenURL(s_link);
		// Leaves the dialog open; _Update turns the button back on.
		if(m_linkButton != null) m_linkButton.interactable = false;
	}

	public bool IsCancel() { return m_cancel; }
	public bool IsAbort() { return m_abort; }
}
