/*
 * Shows the details of one card in the deck editor and lets the player level it up, trade its exp
 * for Gp, close the panel or pick the card for use. Start finds every child widget by path and
 * wires the four buttons, so it must run before SetCard fills the panel. SetCard chooses the unit
 * or spell layout and calls UpdateLevelUp before UpdateLevel, because the next-level previews
 * depend on the m_lvlUpExp flag. The level-up and Gp buttons change PlayerData, save, and redraw
 * the same views. Each frame, Update locks every button while a message is open or the max-level
 * flare is still playing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class InfoPanel : LanguageBehaviour {
	/// <summary>
	/// Indexed by the card's rarity cast to int, so it needs one color for each rarity value the
	/// cards can return.
	/// </summary>
	[SerializeField	] private Color[]			m_rare;	// レアリティで変更する色
	/// <summary>
	/// Tints the exp gauge when the card's exp has reached the exp needed for the next level;
	/// otherwise m_normalColor is used.
	/// </summary>
	[SerializeField	] private Color				m_upColor;	// level up
	[SerializeField	] private Color				m_normalColor;	// 通常色
	private Image					m_img;					// 絵
	private Image					m_rareImg;				// レアリティ枠
	private Image					m_manaImg;				// マナ画像
	private Image					m_lvlImg;				// レベル画像
	private Image					m_expImg;				// 経験値画像
	private EditBook				m_edit;					// メインクラス
	private Button					m_closeButton;			// 閉じるボタン
	private Button					m_lvlUpButton;			// レベルアップボタン
	private Button					m_useButton;			// 使用するボタン
	private Button					m_gpButton;				// gpボタン

	private Text					m_nameText;				// カード名
	private Text					m_rarityText;			// レアリティ
	private Text					m_cardTypeText;			// カードタイプ
	private Text					m_stText;				// 攻撃力
	private Text					m_hpText;				// 体力
	/// <summary>
	/// Four rows of spell parameters: this array holds the string that GetParam returns,
	/// m_cParamText holds its out value, and m_newParamText holds the next-level value.
	/// </summary>
	private Text[]					m_paramText = new Text[4];		// 魔法群用変数
	private Text[]					m_cParamText = new Text[4];		// 魔法群用変数(現在値)
	private Text[]					m_newParamText = new Text[4];	// 魔法群用変数(次レベル)
	private Text					m_newStText;			// 次レベル攻撃力
	private Text					m_newHpText;			// 次レベル体力
	private Text					m_unitTypeText;			// ユニットタイプ
	private Text					m_unitTypeItemText;		// ユニットタイプ
	private Text					m_speedText;			// 移動速度
	private Text					m_radiusText;			// 攻撃範囲
	private Text					m_targetText;			// 攻撃対象
	private Text					m_aSpeedText;			// 攻撃頻度
	private Text					m_attackRatioText;		// 攻撃倍率
	private Text					m_newAttackRatioText;	// 次レベル攻撃倍率
	private Text					m_text;					// 詳細テキスト
	private Text					m_expText;				// 経験値テキスト
	private Text					m_nextExpText;			// 次レベル経験値テキスト
	private Text					m_lvlUpGpText;			// 次レベルgpテキスト
	private Text					m_timingText;			// 発動タイミング
	private Text					m_aTargetText;			// 発動対象
	private GameObject				m_exp0;					// Exp: 
	private GameObject				m_exp1;					// 経験値文字
	private GameObject				m_exp2;					// 経験値ゲージ
	private GameObject				m_exp3;					// 次レベルGP

	private GameObject				m_unitPanel;			// ユニットパネル
	private GameObject				m_spellPanel;			// 魔法パネル

	/// <summary>
	/// Filled in Start from m_newImageObj by matching index, so that array must be at least as long
	/// as this one; the same holds for the spell arrows below.
	/// </summary>
	private GameObject[]			m_newImage = new GameObject[3];			// 矢印画像
	private GameObject[]			m_newSpellImage = new GameObject[4];	// 魔法矢印
	private string[]				m_newImageObj = new string[] {
		"UnitPanel/ArrowImage", "UnitPanel/ArrowImage2", "UnitPanel/ArrowImage3"
	};
	private string[]				m_newSpellImageObj = new string[] {
		"SpellPanel/ArrowImage", "SpellPanel/ArrowImage2", "SpellPanel/ArrowImage3", "SpellPanel/ArrowImage4"
	};

	private Card					m_card;					// カードの中身(チェック用)
	private CardSpec				m_cardSpec;				// カードスペック

	private bool					m_edited;				// カード情報が書き換えられた
	private HeaderPanelController	m_header;				// ヘッダーコンポーネント

	private bool					m_isUnit;				// ユニットフラグ
	/// <summary>
	/// Update overwrites the buttons' interactable state every frame, so these flags store the
	/// value to restore once no message is open.
	/// </summary>
	private bool					m_lvlUp		= true;		// レベルアップボタン
	/// <summary>
	/// True when the card has enough exp for the next level; it controls whether the next-level
	/// preview arrows and values are shown.
	/// </summary>
	private bool					m_lvlUpExp	= true;		// レベルアップできる
	private bool					m_useEnable	= true;		// 使用ボタン
	private bool					m_gpEnable	= true;		// gpボタン
	/// <summary>
	/// Set when a level-up reaches the maximum level; Update waits for the flare animation to end
	/// before showing the max-level message.
	/// </summary>
	private bool					m_maxLevel;				// 最大レベルイベント発動

	private GameObject				m_debug;				// デバッグ用
	private GameObject				m_flare;				// レベルアップ演出
	private Animator				m_anim;					// キャラA

	private TabPanelController		m_tc;					// カード一覧のコンポーネント:バトル用カードの変更が来るため

	private GpPlusController		m_gp;					// gp表示
	private MessagePanel			m_msg;					// message表示


	// start: ------------------------------------------------
	private void Start() {
		// Scene lookups by name and path; if one is missing, the chained GetComponent call throws
		// a NullReferenceException.
		m_tc = GameObject.Find ("TabPanel").GetComponent<TabPanelController> ();
		m_header =GameObject.Find ("HeaderPanel").GetComponent<HeaderPanelController> ();
		m_img			= transform.Find ("CardImage"					 ).GetComponent<Image>();
		m_rareImg		= transform.Find ("CardImage/rare"				 ).GetComponent<Image>();
		m_gp			= transform.Find ("CardImage/GpplusText"		 ).GetComponent<GpPlusController>();
		// The Gp popup and the level-up flare stay hidden until a Gp exchange or a level-up turns
		// them on.
		m_gp.Off();
		m_flare			= transform.Find ("CardImage/card_flare").gameObject;
		m_anim			= m_flare.GetComponent<Animator>();
		m_flare.SetActive(false);
		m_edit			= GameObject.Find ("Canvas/GameArea").GetComponent<EditBook>();
		m_closeButton	= transform.Find ("CloseButton"					 ).GetComponent<Button>();
		// Each listener calls a handler that first checks GameMode.IsFreeze, so clicks during a
		// freeze do nothing.
		m_closeButton.onClick.AddListener(() => { OnCloseClick(); } );
		m_lvlUpButton	= transform.Find ("LevelUpButton"				 ).GetComponent<Button>();
		m_lvlUpButton.onClick.AddListener(() => { OnLvlUpClick(); } );
		m_gpButton		= transform.Find ("GpplusButton"					 ).GetComponent<Button>();
		m_gpButton.onClick.AddListener(() => { OnGpClick(); } );
		m_useButton		= transform.Find ("UseButton"					 ).GetComponent<Button>();
		m_useButton.onClick.AddListener(() => { OnUseClick(); } );
		m_manaImg		= transform.Find ("CardImage/ManaPanel"			 ).GetComponent<Image>();
		m_lvlImg		= transform.Find ("CardImage/LevelPanel"		 ).GetComponent<Image>();
		m_expImg		= transform.Find ("exp_panel"					 ).GetComponent<Image>();
		m_nameText		= transform.Find ("NameText"					 ).GetComponent<Text>();
		m_rarityText	= transform.Find ("RarityText"					 ).GetComponent<Text>();
		m_cardTypeText	= transform.Find ("CardTypeText"				 ).GetComponent<Text>();
		m_stText		= transform.Find ("UnitPanel/AttackPowerText"	 ).GetComponent<Text>();
		m_hpText		= transform.Find ("UnitPanel/HpText"			 ).GetComponent<Text>();
		m_newStText		= transform.Find ("UnitPanel/NewAttackPowerText" ).GetComponent<Text>();
		m_newHpText		= transform.Find ("UnitPanel/NewHpText"			 ).GetComponent<Text>();
		m_unitTypeText	= transform.Find ("MoveTypeText"				 ).GetComponent<Text>();
		m_unitTypeItemText	= transform.Find ("MoveType"				 ).GetComponent<Text>();
		m_speedText		= transform.Find ("UnitPanel/MoveSpeedText"		 ).GetComponent<Text>();
		m_radiusText	= transform.Find ("UnitPanel/RangeText"			 ).GetComponent<Text>();
		m_targetText	= transform.Find ("UnitPanel/TargetText"		 ).GetComponent<Text>();
		m_aSpeedText	= transform.Find ("UnitPanel/AttackSpeedText"	 ).GetComponent<Text>();
		m_text			= transform.Find ("CardText"					 ).GetComponent<Text>();
		m_attackRatioText	= transform.Find ("UnitPanel/AttackRatioText"		 ).GetComponent<Text>();
		m_newAttackRatioText = transform.Find ("UnitPanel/NewAttackRatioText").GetComponent<Text>();
		for (int i = 0; i < m_newImage.Length; ++i ) {
			m_newImage[i] = transform.Find ( m_newImageObj[i] ).gameObject;
		}
		for ( int i = 0; i < m_newSpellImage.Length; ++i ) {
			m_newSpellImage[i] = transform.Find ( m_newSpellImageObj[i] ).gameObject;
		}
		m_expText		= transform.Find ("ExpText"						 ).GetComponent<Text>();
		m_nextExpText	= transform.Find ("NextExpText"					 ).GetComponent<Text>();
		m_exp0			= transform.Find ("ItemExpText"					 ).gameObject;
		m_exp1			= transform.Find ("exp_title"					 ).gameObject;
		m_exp2			= transform.Find ("exp_panel"					 ).gameObject;
		m_exp3			= transform.Find ("GpImage"						 ).gameObject;
		m_lvlUpGpText	= transform.Find ("LvlUpGpText"					 ).GetComponent<Text>();
		m_timingText	= transform.Find ("SpellPanel/TimingText"		 ).GetComponent<Text>();
		m_aTargetText	= transform.Find ("SpellPanel/TargetText"		 ).GetComponent<Text>();
		m_paramText[0]	= transform.Find ("SpellPanel/Param0Text"		 ).GetComponent<Text>();
		m_paramText[1]	= transform.Find ("SpellPanel/Param1Text"		 ).GetComponent<Text>();
		m_paramText[2]	= transform.Find ("SpellPanel/Param2Text"		 ).GetComponent<Text>();
		m_paramText[3]	= transform.Find ("SpellPanel/Param3Text"		 ).GetComponent<Text>();
		m_cParamText[0]	= transform.Find ("SpellPanel/oldParam0Text"	 ).GetComponent<Text>();
		m_cParamText[1]	= transform.Find ("SpellPanel/oldParam1Text"	 ).GetComponent<Text>();
		m_cParamText[2]	= transform.Find ("SpellPanel/oldParam2Text"	 ).GetComponent<Text>();
		m_cParamText[3]	= transform.Find ("SpellPanel/oldParam3Text"	 ).GetComponent<Text>();
		m_newParamText[0] = transform.Find ("SpellPanel/NewParam0Text"	 ).GetComponent<Text>();
		m_newParamText[1] = transform.Find ("SpellPanel/NewParam1Text"	 ).GetComponent<Text>();
		m_newParamText[2] = transform.Find ("SpellPanel/NewParam2Text"	 ).GetComponent<Text>();
		m_newParamText[3] = transform.Find ("SpellPanel/NewParam3Text"	 ).GetComponent<Text>();
		m_unitPanel		= transform.Find ("UnitPanel"					 ).gameObject;
		m_spellPanel	= transform.Find ("SpellPanel"					 ).gameObject;
		m_debug			= transform.Find ("DebugPanel"					 ).gameObject;
		// The debug panel starts hidden; SetCard sets its visibility and its sibling order.
		m_debug.SetActive ( false );
	}

	/// <summary>
	/// Must be called before the first Update, because Update calls m_msg.IsOn without a null
	/// check.
	/// </summary>
	public void SetMessagePanel ( MessagePanel msg ) {
		m_msg = msg;
	}

	private void Update () {
		if ( m_maxLevel ) {
			// normalizedTime on layer 0 reaches 1.0 when the first loop of the "card_levelup" clip
			// started in OnLvlUpClick finishes.
			float frame = m_anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
			if ( frame >= 1.0f ) {
				m_msg.On ( "カードが最高レベルになりました\nあまったEXPは「Gp交換」で\nGpに交換できます", true, false, string.Empty, true );
				// Clearing the flag makes the message appear once per max-level event.
				m_maxLevel = false;
			}
		}
		// While a message is open or the max-level flare is pending, every button is locked,
		// including Close.
		if ( m_msg.IsOn() || m_maxLevel ) {
			m_closeButton.interactable		= false;
			m_lvlUpButton.interactable		= false;
			m_useButton.interactable		= false;
			m_gpButton.interactable			= false;
		} else {
			m_closeButton.interactable		= true;
			// Level-up, use and Gp follow their stored flags, so a disabled state set elsewhere
			// survives this per-frame refresh.
			m_lvlUpButton.interactable		= m_lvlUp;
			m_useButton.interactable		= m_useEnable;
			m_gpButton.interactable			= m_gpEnable;
		}
	}

	private void OnDestroy() {
		MessagePanel.Clear();
	}

	/// <summary>
	/// Returns false for an invalid card, after m_card, the use flag and m_edited have already been
	/// reset but before any visuals change. Resetting m_maxLevel and the flare first keeps a
	/// pending max-level message from a previous card from appearing.
	/// </summary>
	public bool SetCard ( Card c, bool useEnable, bool debug ) {
		m_maxLevel = false;
		m_flare.SetActive ( false );
		m_card		= c;
		m_cardSpec	= m_card.GetCardSpec();
		m_useEnable	= useEnable;
		m_useButton.interactable = m_useEnable;
		m_edited	= false;
		if ( !m_card.IsValid() ) {
			return false;
		}
		m_img.sprite		= ResourceManager.Instance.GetCardImage( m_card.GetId() );
		m_rareImg.color		= m_rare[ (int)m_card.GetRarity() ];
		m_manaImg.sprite	= ResourceManager.Instance.GetManaImage( m_card.GetCost() );
		m_nameText.text		= m_card.GetName();
		m_isUnit			= m_card.IsUnit();
		
		// Must come before UpdateLevel, which reads m_lvlUpExp to decide whether to fill the
		// next-level values.
		UpdateLevelUp();

		SetupDisplay();

		// In debug mode the debug panel becomes the last child, so it draws over the others, and
		// the descriptive texts are not refilled; otherwise it moves behind them and the texts are
		// refreshed.
		if ( debug ) {
			m_debug.transform.SetSiblingIndex ( base.transform.childCount - 1 );
		} else {
			m_debug.transform.SetSiblingIndex ( 0 );
			if ( m_isUnit ) {
				m_unitTypeText.text		= m_card.GetUnitTypeStr();
				m_speedText.text		= m_card.GetSpeed();
				m_radiusText.text		= m_card.GetSearchRadius();
				m_targetText.text		= m_card.GetSearchTargetStr();
				// Attack speed is shown inverted, as seconds per attack; for example, an attack
				// speed of 2 gives 0.5 before PlayerInfo.Round1 formats it with the seconds
				// suffix.
				float atSpeed			= 1.0f / m_card.GetAttackSpeed();
				m_aSpeedText.text		= PlayerInfo.Round1(atSpeed) + "秒";
			} else {
				string id				= m_card.GetAbility();
				Ability ab				= ResourceManager.Instance.GetAbility ( id );
				// A spell whose ability id has no entry in ResourceManager shows empty timing and
				// target texts instead of failing.
				if ( ab == null ) {
					m_timingText.text	= string.Empty;
					m_aTargetText.text	= string.Empty;
				} else {
					m_timingText.text	= ab.GetTiming();
					m_aTargetText.text	= ab.GetTarget();
				}
			}
			m_rarityText.text = m_card.GetRarityStr();
			m_cardTypeText.text = m_card.GetCardTypeStr();
			m_text.text = m_card.GetCardText();
		}
		m_debug.SetActive ( debug );
		UpdateLevel();

		return true;
	}

	/// <summary>
	/// Asks PlayerData whether the card can level up: the return value drives the button, and the
	/// out flag m_lvlUpExp drives the previews.
	/// </summary>
	private void UpdateLevelUp() {
		bool			isError;
		bool			isMax;
		m_lvlUp	= PlayerData.Instance.CanLevelUp ( m_card, out isError, out isMax, false, -1, out m_lvlUpExp );
		if ( isError ) {
			// On an error, a quit is requested and the button and preview state are left as they
			// were.
			GameMode.Instance.SetQuit ( GameMode.eQuit.Pre );
			return;
		}
		m_lvlUpButton.interactable		= m_lvlUp;
		// Only the unit previews are toggled here; the spell preview rows are switched in
		// UpdateLevel.
		if ( m_isUnit ) {
			if ( m_lvlUpExp ) {
				for ( int i = 0; i < m_newImage.Length; ++i ) {
					m_newImage[i].SetActive(true);
				}
				m_newStText.gameObject.SetActive(true);
				m_newHpText.gameObject.SetActive(true);
				m_newAttackRatioText.gameObject.SetActive(true);
			} else {
				for ( int i = 0; i < m_newImage.Length; ++i ) {
					m_newImage[i].SetActive(false);
				}
				m_newStText.gameObject.SetActive(false);
				m_newHpText.gameObject.SetActive(false);
				m_newAttackRatioText.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Unit cards show the move-type labels and the unit panel; spell cards show only the spell
	/// panel.
	/// </summary>
	private void SetupDisplay() {
		m_unitTypeText.gameObject.SetActive ( m_isUnit );
		m_unitTypeItemText.gameObject.SetActive ( m_isUnit );
		m_unitPanel.SetActive ( m_isUnit );
		m_spellPanel.SetActive ( !m_isUnit );
	}

	/// <summary>
	/// Redraws level, exp, Gp and stats, then tells EditBook. A level of 0 or below hides the whole
	/// exp, Gp and button area, and the level image is drawn as level 1.
	/// </summary>
	private void UpdateLevel() {
		int				lv		= m_card.GetLevel();
		if ( lv <= 0 ) {
			lv = 1;
			m_expText.gameObject.SetActive(false);
			m_nextExpText.gameObject.SetActive(false);
			m_lvlUpGpText.gameObject.SetActive(false);
			m_exp0.SetActive(false);
			m_exp1.SetActive(false);
			m_exp2.SetActive(false);
			m_exp3.SetActive(false);
			m_gpButton.gameObject.SetActive(false);
			m_lvlUpButton.gameObject.SetActive(false);
			m_useButton.gameObject.SetActive(false);
		} else {
			m_expText.gameObject.SetActive(true);
			m_nextExpText.gameObject.SetActive(true);
			m_exp0.SetActive(true);
			m_exp1.SetActive(true);
			m_exp2.SetActive(true);
			m_useButton.gameObject.SetActive(true);
			// At max level the level-up button gives way to the Gp exchange button, which CheckExp
			// enables only when exp is left over.
			if ( lv >= m_card.GetMaxLevel() ) {
				m_lvlUpGpText.gameObject.SetActive(false);
				m_exp3.SetActive(false);
				m_lvlUpButton.gameObject.SetActive(false);
				m_gpButton.gameObject.SetActive(true);
				CheckExp();
			} else {
				m_lvlUpGpText.gameObject.SetActive(true);
				m_exp3.SetActive(true);
				m_lvlUpButton.gameObject.SetActive(true);
				m_gpButton.gameObject.SetActive(false);
			}
		}
		int				exp		= m_card.GetExp();
		int				nextExp	= m_card.GetNextExp();
		// For example, exp 120 with 100 needed for the next level gives the level-up tint.
		m_expImg.color			= (exp >= nextExp) ? m_upColor : m_normalColor;

		m_lvlImg.sprite			= ResourceManager.Instance.GetLevelImage ( lv );
		m_expText.text			= m_card.GetExp().ToString();
		m_nextExpText.text		= m_card.GetNextExp().ToString();
		m_lvlUpGpText.text		= m_card.GetNextGp().ToString();

		if ( m_isUnit ) {
			float			at		= m_card.GetSt();
			m_stText.text			= Mathf.Round(at).ToString();
			m_hpText.text			= Mathf.Round(m_card.GetHp()).ToString();
			float			atSpeed	= m_card.GetAttackSpeed();
			// The displayed attack ratio is attack speed times attack; for example, speed 0.5 and
			// attack 40 show 20. The next-level value reuses the current speed with the spec's
			// next-level attack.
			m_attackRatioText.text	= Mathf.Round(atSpeed*at).ToString();
			if ( m_lvlUpExp ) {
				at						= m_cardSpec.GetSt( lv + 1 );
				m_newStText.text		= Mathf.Round(at).ToString();
				m_newHpText.text		= Mathf.Round(m_cardSpec.GetHp( lv + 1 )).ToString();
				m_newAttackRatioText.text	= Mathf.Round(atSpeed*at).ToString();
			}
		} else {
			// Only the row at the card's parameter index gets an arrow and a next-level value, and
			// none does when the exp is not enough.
			int			index			= m_card.GetParamIdx();
			for ( int i = 0; i < m_paramText.Length; ++i ) {
				bool	param			= (i == index);
				if ( !m_lvlUpExp ) {
					param				= false;
				}
				m_newSpellImage[i].SetActive ( param );
				m_newParamText[i].gameObject.SetActive ( param );
			}
			// c packs non-empty parameters into the top rows; for example, if only parameters 0
			// and 2 are non-empty, they fill rows 0 and 1, and the loop below hides rows 2 and 3.
			int				c				= 0;
			for (int i = 0; i < 4; ++i) {
				string		par;
				string		curPar			= m_card.GetParam( i, false, out par );
				if ( !string.IsNullOrEmpty ( curPar ) ) {
					m_paramText[c].gameObject.SetActive ( true );
					m_paramText[c].text			= curPar;
					m_cParamText[c].gameObject.SetActive ( true );
					m_cParamText[c++].text		= par;
				}
			}
			if ( m_lvlUpExp ) {
				string			curPar;
				// The next-level value comes from the card spec at level lv + 1 and goes into the
				// row at the raw parameter index.
				m_newParamText[index].text	= m_cardSpec.GetParam( lv + 1, index, true, out curPar );
			}
			for (int i = c; i < m_paramText.Length; ++i) {
				m_paramText[i].gameObject.SetActive ( false );
				m_cParamText[i].gameObject.SetActive ( false );
			}
		}

		m_edit.UpdateLevel();
	}

	/// <summary>
	/// Refreshes the header's Gp total and re-checks whether the Gp exchange button can be used.
	/// </summary>
	private void UpdateGp() {
		m_header.UpdateGp();
		CheckExp();
	}

	private void CheckExp() {
		int exp			= m_card.GetExp();
		// Exp of 0 leaves nothing to exchange, so the Gp button is disabled.
		m_gpEnable		= (exp > 0);
		m_gpButton.interactable = m_gpEnable;
	}

	private void OnCloseClick() {
		if ( GameMode.Instance.IsFreeze(false) ) {
			return;
		}
		SoundManager.SePlay ( SoundId.SN_SYS_ButtonCancel );
		// Hands the edited flag and the card back to EditBook, which closes the panel.
		m_edit.CloseInfo( m_edited, m_card );
		m_maxLevel = false;
	}

	private void OnLvlUpClick() {
		if ( GameMode.Instance.IsFreeze(false) ) {
			return;
		}

		// A failed level-up is treated as fatal and requests a quit. On success the order matters:
		// save, recompute the flags, redraw, refresh Gp, then rebuild the card tabs.
		if ( PlayerData.Instance.CardLevelUp ( m_card ) ) {
			SoundManager.SePlay(SoundId.SN_card_levelup);
			m_flare.SetActive ( true );
			m_anim.Play ( "card_levelup", 0, 0.0f );
			mBaaSAgent.Instance.Save ();
			UpdateLevelUp();
			UpdateLevel();
			UpdateGp();
			// If the tab list fails to update, a quit is requested, but the max-level check below
			// still runs.
			if ( !m_tc.UpdateCards() ) {
				GameMode.Instance.SetQuit ( GameMode.eQuit.Pre );
			}
			// Reaching max level starts the wait in Update, which shows the message once the flare
			// finishes.
			if ( m_card.GetMaxLevel() <= m_card.GetLevel() ) {
				m_maxLevel = true;
			}
		} else {
			GameMode.Instance.SetQuit ( GameMode.eQuit.Pre );
		}
	}

	private void OnGpClick() {
		if ( GameMode.Instance.IsFreeze(false) ) {
			return;
		}
		int					gp;
		// On success, gp holds the amount gained, which the popup shows; on failure a quit is
		// requested.
		if ( PlayerData.Instance.ChangeGp ( m_card, out gp ) ) {
			SoundManager.SePlay(SoundId.SN_card_levelup);
			m_gp.On ( gp );
			mBaaSAgent.Instance.Save ();
			UpdateLevel();
			UpdateGp();
		} else {
			GameMode.Instance.SetQuit ( GameMode.eQuit.Pre );
		}
	}

	private void OnUseClick() {
		if ( GameMode.Instance.IsFreeze(false) ) {
			return;
		}
		SoundManager.SePlay ( SoundId.SN_SYS_ButtonOK );
		// Closes the panel first, then reports the card to EditBook as the selected card.
		m_edit.CloseInfo( m_edited, m_card );
		m_edit.SelectedCard( m_card );
	}
}
