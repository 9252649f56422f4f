/*
 * One entry in the news list. Setup fills the texts and wires the optional link button.
 * UpdateTransform sizes the entry from where its description ends, and Update keeps the link
 * button enabled only while GameMode is not on and not frozen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

//==============================================================================
/**
@brief	リストのアイテム
*/
//==============================================================================
public class NewsItemController : ScrollItem {
	[SerializeField]
	float m_bottomSpace = 0;

	[SerializeField]
	float m_midSpace = 0;

	Text m_title;
	Text m_date;
	Text m_desc;
	Image m_newImg;
	Button m_btn;
	string m_link;

	void Update () {
		if(!string.IsNullOrEmpty(m_link)) {
			bool f = !GameMode.Instance.IsOn();
			if(GameMode.Instance.IsFreeze(false)) f = false;
			m_btn.interactable = f;
		}
	}

	public void Setup(string title, string date, string desc, string link, bool isNew, bool isNewComer){
		m_link = link;

		m_title = transform.Find ("TitleText").GetComponent<Text> ();
		m_date = transform.Find ("DateText").GetComponent<Text> ();
		m_desc = transform.Find ("DescText").GetComponent<Text> ();
		m_newImg = transform.Find ("NewImage").GetComponent<Image> ();

		m_title.text = title;
		m_date.text = date;
		m_desc.text = desc;
		m_newImg.gameObject.SetActive (isNew);
		if (isNewComer) {
			m_date.gameObject.SetActive (false);
		}

		m_btn = transform.Find("Button").GetComponent<Button>();
		if(string.IsNullOrEmpty(m_link)) {
			m_btn.gameObject.SetActive(false);
		} else {
			m_btn.onClick.AddListener(()=>{ OnWebClick(); });
			SetCamera("Main Camera");
			// Taps passed on by the scroll rect reach OnDragScroll, which opens the link only if
			// IsActive accepts the button for those points.
			m_scrollRect.onClicked.AddListener(OnDragScroll);
		}
	}

	/// <summary>
	/// Height is the distance from the item top to the bottom of the description plus spacing. For
	/// a description at y -100 with height 60 and no link, with m_bottomSpace 20, y is 180. With a
	/// link, m_midSpace 10, and a 40-high button at y 30, h1 is 50 and y is 220.
	/// </summary>
	public float UpdateTransform() {
		RectTransform rt = m_desc.transform as RectTransform;
		float h0 = rt.rect.height;
		float y = -rt.anchoredPosition.y;
		if(string.IsNullOrEmpty(m_link)) {
			y += h0+m_bottomSpace;

		} else {
			RectTransform rt1 = m_btn.transform as RectTransform;
			float h1 = rt1.rect.height*0.5f+rt1.anchoredPosition.y;
			y += h0+m_midSpace+h1;
		}
		SetSize(y);
		return y;
	}


	void OnWebClick() {
		if(GameMode.Instance.IsFreeze(false)) return;
		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
		Application.OpenURL(m_link);
		// Stays off only until the next Update sets interactable again.
		m_btn.interactable = false;
	}

	void OnDragScroll(Vector2 sp, Vector2 ep) {
		if(!IsActive(m_btn, sp, ep)) {
			return;
		}
		OnWebClick();
	}

}
