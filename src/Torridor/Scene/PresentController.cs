/*
 * Shows received gifts one at a time. Setup copies the list and shows the first entry, or hides
 * the panel at once if the list is empty. Each OK moves to the next entry and hides the panel
 * after the last one; callers poll IsOff.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//	ログイン画面のプレゼント表示パネル
//	受け取ったプレゼント・ボーナスを１件ずつ表示し、OKで次へ進む
public class PresentController : MonoBehaviour {
	private Text	m_desc;
	private Image	m_item;
	private Text	m_count;
	private Button	m_ok;

	private List<GiftData>	m_gifts = new List<GiftData>();
	private int		m_idx;
	private bool	m_off = true;

	void Awake() {
		m_desc = transform.Find("DescText").GetComponent<Text>();
		m_item = transform.Find("ItemImage").GetComponent<Image>();
		m_count = transform.Find("CountText").GetComponent<Text>();
		m_ok = transform.Find("OkButton").GetComponent<Button>();
		m_ok.onClick.AddListener(() => {
			OnOkClick();
		});
	}

	//	プレゼントを表示する
	public void Setup(List<GiftData> gifts) {
		m_gifts.Clear();
		if (gifts != null) {
			// The list is copied, so later changes to the caller's list do not affect what is
			// shown.
			m_gifts.AddRange(gifts);
		}
		m_idx = 0;
		if (m_gifts.Count <= 0) {
			Off();
			return;
		}
		m_off = false;
		gameObject.SetActive(true);
		Disp();
	}

	public void Off() {
		m_off = true;
		gameObject.SetActive(false);
	}

	//	全て確認したらtrue
	public bool IsOff() {
		return m_off;
	}

	private void Disp() {
		GiftData gift = m_gifts[m_idx];
		m_desc.text = gift.GetDesc();
		m_item.sprite = ResourceManager.Instance.GetItemImage(gift.GetId());
		m_count.text = "×" + gift.Count().ToString();
	}

	private void OnOkClick() {
		// Clicks after the panel is hidden are ignored.
		if (m_off) {
			return;
		}
		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
		// For example, with 3 gifts, the first two clicks show entries 1 and 2, and the third
		// click hides the panel.
		m_idx++;
		if (m_idx < m_gifts.Count) {
			Disp();
		} else {
			Off();
		}
	}
}
