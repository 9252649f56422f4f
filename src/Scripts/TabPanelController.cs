/*
 * Runs a column of six navigation tabs. Each tab is backed by a button, a disabled image and a
 * selected image, and SetInteractable leaves exactly one of the three active. Start finds the
 * children by name, shrinks the column if it is too tall, sets the badges from PlayerData and
 * fades the scene in. SetMode and EnableJump decide which tabs are usable. Update locks every tab
 * while GameMode.IsOn reports true. Click handlers pass three guards before changing scene.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class TabPanelController : LanguageBehaviour {
	/// <summary>
	/// The first six values index the per-tab arrays and Count sizes them. None lies past Count, so
	/// it never matches a tab index.
	/// </summary>
	public enum eMode {
		Arena, Quest, Book, Shop, Player, Announce, Count, None
	}

	eMode m_mode;
	bool m_enable = false;
	bool m_selfEnable = false;

	/// <summary>
	/// The three name arrays must follow eMode order, because Start pairs entry i of each array
	/// with index i.
	/// </summary>
	Button[] m_buttons = new Button[(int)eMode.Count];
	string[] m_names = { "DuelButton", "SingleButton", "BookButton", "ShopButton", "PlayerButton", "AnnounceButton" };
	GameObject[] m_disables = new GameObject[(int)eMode.Count];
	string[] m_dNames = { "duel_disable", "single_disable", "book_disable", "shop_disable", "player_disable", "announce_disable" };
	GameObject[] m_current = new GameObject[(int)eMode.Count];
	string[] m_cNames = { "duel_select", "single_select", "book_select", "shop_select", "player_select", "announce_select" };
	/// <summary>
	/// Each badge exists in three copies, one under the button, one under the disabled image and
	/// one under the selected image, and every update sets all three alike.
	/// </summary>
	GameObject m_newImg;
	GameObject m_newImg2;
	GameObject m_newImg3;
	GameObject m_newCards;
	GameObject m_newCards2;
	GameObject m_newCards3;
	GameObject m_lvlCards;
	GameObject m_lvlCards2;
	GameObject m_lvlCards3;
	Vector2 m_ancPos = Vector2.zero;
	Vector2 m_mAncPos = Vector2.zero;
	GameObject m_exp;
	GameObject m_exp2;
	GameObject m_exp3;
	GameObject m_quest;
	GameObject m_quest2;
	GameObject m_quest3;

	/// <summary>
	/// Set by the first accepted click or IsEventDisable call and cleared in each Update, so at
	/// most one tab action runs per frame.
	/// </summary>
	bool m_event;

	void Start() {
		m_mode = eMode.None;

		for( int i = 0; i < m_buttons.Length; i++) {
			// Transform.Find returns null for a missing child, so a renamed scene object makes
			// these lines throw.
			m_buttons[i] = base.transform.Find( m_names[i]).GetComponent<Button>();
			m_disables[i] = base.transform.Find( m_dNames[i]).gameObject;
			m_current[i] = base.transform.Find( m_cNames[i]).gameObject;
		}

		m_newCards = base.transform.Find( "BookButton/deck_new_a").gameObject;
		m_newCards2 = base.transform.Find( "book_disable/deck_new_a").gameObject;
		m_newCards3 = base.transform.Find( "book_select/deck_new_a").gameObject;
		
		m_lvlCards = base.transform.Find( "BookButton/deck_new_b").gameObject;
		m_lvlCards2 = base.transform.Find( "book_disable/deck_new_b").gameObject;
		m_lvlCards3 = base.transform.Find( "book_select/deck_new_b").gameObject;

		m_newImg = base.transform.Find( "AnnounceButton/NewImage").gameObject;
		m_newImg2 = base.transform.Find( "announce_disable/NewImage").gameObject;
		m_newImg3 = base.transform.Find( "announce_select/NewImage").gameObject;

		m_exp = base.transform.Find( "DuelButton/boost").gameObject;
		m_exp2 = base.transform.Find( "duel_disable/boost").gameObject;
		m_exp3 = base.transform.Find( "duel_select/boost").gameObject;

		m_quest = base.transform.Find( "SingleButton/boost").gameObject;
		m_quest2 = base.transform.Find( "single_disable/boost").gameObject;
		m_quest3 = base.transform.Find( "single_select/boost").gameObject;
		
		m_buttons[(int)eMode.Arena].onClick.AddListener(() => OnNetDuel());
		m_buttons[(int)eMode.Quest].onClick.AddListener(() => OnQuest());
		m_buttons[(int)eMode.Book].onClick.AddListener(() => OnBook());
		m_buttons[(int)eMode.Shop].onClick.AddListener(() => OnShop());
		m_buttons[(int)eMode.Player].onClick.AddListener(() => OnPlayer());
		m_buttons[(int)eMode.Announce].onClick.AddListener(() => OnAnnounce());

		RectTransform rtns = base.transform as RectTransform;
		float hh = rtns.rect.height;

		RectTransform rt = m_buttons[0].transform as RectTransform;
		float bh = rt.rect.height;

		// The column needs a 10-unit margin plus six buttons. Example: a panel 610 high with
		// buttons 120 high needs 730, so eh = 600 / 6 = 100, eds ≈ 0.833 and the tops fall at -5,
		// -105, …, -505.
		float wh = 10 + bh * m_buttons.Length;
		if( wh > hh) {
			float eh = (hh - 10) / m_buttons.Length;
			float eds = eh / bh;
			// Integer division gives -5; m_ancPos.x is never written, so every tab sits at x = 0.
			float ed = -10 / 2;
			
			for( int i = 0; i < m_buttons.Length; i++) {
				rt = m_buttons[i].transform as RectTransform;
				m_ancPos.y = ed;
				ed -= eh;

				rt.anchoredPosition = m_ancPos;
				// The Image child is scaled uniformly by eds to match the reduced height.
				rt.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, eh);

				var img = rt.transform.Find( "Image").transform as RectTransform;
				img.localScale *= eds;

				var buttonD = m_disables[i].transform as RectTransform;
				buttonD.anchoredPosition = m_ancPos;
				buttonD.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, eh);
				// The disabled and selected copies take the button's position, height and width so
				// that all three overlap exactly.
				buttonD.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, rt.rect.width);

				img = buttonD.transform.Find( "Image").transform as RectTransform;
				img.localScale *= eds;

				var buttonC = m_current[i].transform as RectTransform;
				buttonC.anchoredPosition = m_ancPos;
				buttonC.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, eh);
				buttonC.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, rt.rect.width);

				img = buttonC.transform.Find( "Image").transform as RectTransform;
				img.localScale *= eds;
			}

			// Badge offsets shrink vertically by the same factor, and their x stays unchanged.
			RectTransform rtc = m_newCards.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_newCards2.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_newCards3.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_lvlCards.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_lvlCards2.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_lvlCards3.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_newImg.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_newImg2.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_newImg3.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_exp.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_exp2.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_exp3.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_quest.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_quest2.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;

			rtc = m_quest3.transform as RectTransform;
			m_mAncPos = rtc.anchoredPosition;
			m_mAncPos.y *= eds;
			rtc.anchoredPosition = m_mAncPos;
		}
		
		// GetRankingExp returning 1 hides the boost badge on all three Arena copies; any other
		// value shows it.
		if( PlayerData.Instance.GetRankingExp() == 1) {
			m_exp.SetActive( false);
			m_exp2.SetActive( false);
			m_exp3.SetActive( false);
		} else {
			m_exp.SetActive( true);
			m_exp2.SetActive( true);
			m_exp3.SetActive( true);
		}

		UpdateQuest();

		if( PlayerData.Instance.GetArena() == false) {
			SetInteractable( (int)eMode.Arena, false);
			SetInteractable( (int)eMode.Shop, false);
		}

		SetAnnounceNew();
		// Returns false only when the level-up check ran and set its flag, which triggers SetQuit
		// with Pre.
		if( UpdateCards() == false) {
			GameMode.Instance.SetQuit( GameMode.eQuit.Pre);
		}
		
		SceneChanger.Instance.TransitIn();
		// m_enable is set without calling _EnableJump, so tabs keep their current state until
		// SetMode or EnableJump runs.
		m_enable	= true;
		m_selfEnable= false;

		// Screens wider than 3:2 hide DecoGide. For example, 1920x1080 gives 1.78 and hides it,
		// while 1024x768 gives 1.33 and keeps it.
		var aspect = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
		var border = 3f / 2f;
		if( aspect > border)
		{
			var go = base.transform.Find( "DecoGide");
			if( go != null)
			{
				go.gameObject.SetActive( false);
			}
		}
	}

	/// <summary>
	/// While GameMode.IsOn is true and the bar is enabled, all tabs are disabled every frame and
	/// m_selfEnable records this. Once IsOn turns false, the tabs are re-enabled only if m_enable
	/// is still true.
	/// </summary>
	void Update() {
		m_event = false;
		if( GameMode.Instance.IsOn() == true) {
			if( m_enable == true) {
				m_selfEnable = true;
				
				_EnableJump( false);
			}
		} else if( m_selfEnable == true) {
			m_selfEnable = false;
			if( m_enable == true) {
				_EnableJump( true);
			}
		}
	}
	
	/// <summary>
	/// The current mode is never interactable, and Arena and Shop stay locked unless GetArena is
	/// true. A locked tab shows its selected image if it is the current mode, otherwise its
	/// disabled image.
	/// </summary>
	void SetInteractable( int idx, bool intr) {
		if( idx == (int)m_mode) {
			intr = false;
		}
		if( intr == true) {
			if( idx == (int)eMode.Arena || idx == (int)eMode.Shop) {
				intr = PlayerData.Instance.GetArena();
			}
		}
		if( intr == true) {
			m_buttons[ idx].gameObject.SetActive( true);
			m_current[ idx].SetActive( false);
			m_disables[ idx].SetActive( false);
		} else {
			m_buttons[ idx].gameObject.SetActive( false);
			if( (int)m_mode == idx) {
				m_current[ idx].SetActive( true);
				m_disables[ idx].SetActive( false);
			} else {
				m_current[ idx].SetActive( false);
				m_disables[ idx].SetActive( true);
			}
		}
	}
	
	public void UpdateQuest() {
		bool newF;
		
		if( PlayerData.Instance.NoClearQuest( out newF) == true) {
			m_quest.SetActive( true);
			m_quest2.SetActive( true);
			m_quest3.SetActive( true);
		} else {
			m_quest.SetActive( false);
			m_quest2.SetActive( false);
			m_quest3.SetActive( false);
		}
	}

	/// <summary>
	/// New cards take priority. When HasNewCards is true, HasLvlUpCards is not called, so levelF
	/// stays false and the method returns true.
	/// </summary>
	public bool UpdateCards() {
		bool levelF = false;
		if( PlayerData.Instance.HasNewCards() == true) {
			m_newCards.SetActive( true);
			m_newCards2.SetActive( true);
			m_newCards3.SetActive( true);
			
			m_lvlCards.SetActive( false);
			m_lvlCards2.SetActive( false);
			m_lvlCards3.SetActive( false);
		} else if( PlayerData.Instance.HasLvlUpCards( out levelF) == true) {
			m_newCards.SetActive( false);
			m_newCards2.SetActive( false);
			m_newCards3.SetActive( false);
			
			m_lvlCards.SetActive( true);
			m_lvlCards2.SetActive( true);
			m_lvlCards3.SetActive( true);
		} else {
			m_newCards.SetActive( false);
			m_newCards2.SetActive( false);
			m_newCards3.SetActive( false);
			
			m_lvlCards.SetActive( false);
			m_lvlCards2.SetActive( false);
			m_lvlCards3.SetActive( false);
		}

		return !levelF;
	}

	public void SetAnnounceNew() {
		var bNew = PlayerData.Instance.HasNewAnnounce();
		
		m_newImg.SetActive( bNew);
		m_newImg2.SetActive( bNew);
		m_newImg3.SetActive( bNew);
	}
	
	/// <summary>
	/// Records the active tab and then enables the rest; None leaves every tab eligible, subject to
	/// the Arena and Shop check.
	/// </summary>
	public void SetMode( eMode m) {
		m_mode = m;
		if( m_mode != eMode.None) {
			SetInteractable( (int)m_mode, false);
		}
		EnableJump( true);
	}
	
	/// <summary>
	/// m_enable holds the requested state, which Update restores after GameMode's temporary
	/// lockout.
	/// </summary>
	public void EnableJump( bool e) {
		m_enable = e;
		_EnableJump( e);
	}

	void _EnableJump( bool e) {
		for( int i = 0; i < (int)eMode.Count; i++) {
			SetInteractable( i, e);
		}
	}

	/// <summary>
	/// Returns false and claims the frame the first time it is called in a frame, and true after
	/// that, which also blocks tab clicks until the next Update.
	/// </summary>
	public bool IsEventDisable() {
		if( m_event == true) {
			return true;
		}
		m_event = true;
		return false;
	}

	/// <summary>
	/// A frozen GameMode, a disabled bar or an already used frame each drop the click without
	/// sound. Only then is m_event set and the transition started.
	/// </summary>
	void OnNetDuel() {
		if( GameMode.Instance.IsFreeze( false) == true) {
			return;
		}
		if( m_enable == false) {
			return;
		}
		if( m_event == true) {
			return;
		}
		m_event = true;
		
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK);
		SceneChanger.Instance.TransitOut( SceneChanger.eScene.Arena, 0.0f, true);
	}

	void OnBook() {
		if( GameMode.Instance.IsFreeze( false) == true) {
			return;
		}
		if( m_enable == false) {
			return;
		}
		if( m_event == true) {
			return;
		}
		m_event = true;

		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK);
		SceneChanger.Instance.TransitOut( SceneChanger.eScene.Book, 0.0f, true);
	}
	
	void OnQuest() {
		if( GameMode.Instance.IsFreeze( false) == true) {
			return;
		}
		if( m_enable == false) {
			return;
		}
		if( m_event == true) {
			return;
		}
		m_event = true;
		
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK);
		SceneChanger.Instance.TransitOut( SceneChanger.eScene.Quest, 0.0f, true);
	}

	void OnAnnounce() {
		if( GameMode.Instance.IsFreeze( false) == true) {
			return;
		}
		if( m_enable == false) {
			return;
		}
		if( m_event == true) {
			return;
		}
		m_event = true;

		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK);
		SceneChanger.Instance.TransitOut( SceneChanger.eScene.Announce, 0.0f, true);
	}

	void OnPlayer() {
		if( GameMode.Instance.IsFreeze( false) == true) {
			return;
		}
		if( m_enable == false) {
			return;
		}
		if( m_event == true) {
			return;
		}
		m_event = true;

		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK);
		SceneChanger.Instance.TransitOut( SceneChanger.eScene.Player, 0.0f, true);
	}
	
	void OnShop() {
		if( GameMode.Instance.IsFreeze( false) == true) {
			return;
		}
		if( m_enable == false) {
			return;
		}
		if( m_event == true) {
			return;
		}
		m_event = true;

		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK);
		SceneChanger.Instance.TransitOut( SceneChanger.eScene.Shop, 0.0f, true);
	}
}
