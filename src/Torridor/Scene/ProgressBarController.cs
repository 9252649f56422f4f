/*
 * Shows a progress value of 0 to 100 as the bar's horizontal scale and as percent text.
 */
using UnityEngine;
using UnityEngine.UI;

//	ログイン画面の読み込み進捗バー
public class ProgressBarController : MonoBehaviour {
	private Transform	m_bar;
	private Text	m_text;
	/// <summary>
	/// Starting at -1 makes the first call draw even when the value is 0.
	/// </summary>
	private int		m_progress = -1;

	void Awake() {
		m_bar = transform.Find("ProgressBar");
		m_text = transform.Find("ProgressText").GetComponent<Text>();
	}

	//	進捗(0～100)を設定
	public void SetProgress(int per) {
		per = Mathf.Clamp(per, 0, 100);
		// For example, 150 is clamped to 100. Repeating the current value skips the redraw.
		if (per == m_progress) {
			return;
		}
		m_progress = per;
		m_bar.localScale = new Vector3(per / 100.0f, 1.0f, 1.0f);
		m_text.text = per.ToString() + "%";
	}
}
