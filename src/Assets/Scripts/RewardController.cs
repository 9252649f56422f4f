/*
 * Runs a post-battle reward screen in stages and decides when the player may leave it. Setup fills
 * the exp panel from an OldNewData snapshot of before and after values, and records whether a card
 * stage follows. Each press of a Next button then moves on: first the card panel, which grants the
 * card, then a level-up panel when PlayerData reports one, then OpenPanelController for new cards,
 * quests or the arena, and finally End. The tab panel's jump is turned off in Setup and turned
 * back on early only when no stage remains and no message is pending; End always turns it back on.
 * Whenever a PlayerData check sets the cheat flag, SetCheat passes it to the parent Arena or
 * Quest. IsEnd lets the caller poll for completion and collect the pending message.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Before-and-after snapshot handed to Setup; most old/new pairs are shown as the difference
/// between new and old.
/// </summary>
public class OldNewData { // old new
	public bool m_arena;
	public int m_oldExp;
	public int m_newExp;
	public int m_oldGp;
	public int m_newGp;
	public int m_cardExp;
	public int m_oldRanking;
	public int m_newRanking;
	public int m_oldRating;
	public int m_newRating;
	public int m_card;
	public bool m_new;
	public PlayerData.eResult m_result;
	public string m_msg;
	public string m_title;
	public string m_win;
	public bool m_aiBattle;
	public bool m_reward;
}
public class RewardController : LanguageBehaviour {
	/// <summary>
	/// True only when Setup received no message; it gates turning the jump back on early and is
	/// passed to OpenPanelController.
	/// </summary>
	private bool m_enable = true;
	/// <summary>
	/// Holds the rewarded card id; it is set only on a win outside the arena that carries a card id
	/// of 0 or more.
	/// </summary>
	private int m_cardId = -1;

	private bool m_end;
	private Text m_title;
	private Text m_win;
	private Text m_newExp;
	private Text m_newGp;
	private Text m_newRanking;
	private Text m_newRating;
	private Text m_ranking;
	private Text m_rating;
	private Text m_cardName;
	private Text m_expUp;
	private Button m_nextButton;
	private Button m_nextButton3;
	private GameObject m_cardPanel;
	private GameObject m_arenaPanel;
	private CardInBook m_cardInBook;
	private MonoBehaviour m_parent;
	private bool m_arena;
	private GameObject m_expPanel;
	private GameObject m_lvlUpPanel;
	private HeaderPanelController m_header;
	private Text m_lvl;
	private Button m_nextButton2;
	private OpenPanelController m_open;
	private TabPanelController m_tc;
	private Text m_hp;
	private Text m_atk;
	private Text m_newHp;
	private Text m_newAtk;
	private Text m_aiBattle;
	private	Animator m_anim;
	private string m_msg;
	/// <summary>
	/// Set by Setup and cleared by the first OnNextClick, so the card panel shows at most once per
	/// Setup.
	/// </summary>
	private bool m_cardPhase;
	private bool m_newCard;
	/// <summary>
	/// Once a level-up has been shown, _OnNext2Click also checks for new cards and quests instead
	/// of only the arena.
	/// </summary>
	private bool m_lvlUp;
	private GameObject m_goodFight;

	void Awake() {
		SetupClass();
	}
	/// <summary>
	/// Runs from Awake, so the arena text is filled before Start deactivates the object; the {0}
	/// placeholder takes the short name of the player's ranking block, and the cheat flag from that
	/// lookup is ignored.
	/// </summary>
	void SetupClass() {
		Text arenaText = transform.Find("OpenPanel/ArenaText/ArenaMessage").GetComponent<Text>();
		string s = "今月のランキングアリーナ\nあなたは{0}クラスになりました\n上位入賞して、Gp報酬をゲットしましょう！";
		bool cheat;
		s = string.Format(s, ResourceManager.Instance.GetRankingData(PlayerData.Instance.GetRankBlock(), out cheat).GetShortName());
		arenaText.text = s;
	}
	// Use this for initialization
	void Start () {
		// Caches the UI parts and wires the buttons: the exp and card Next buttons both go to
		// OnNextClick, and the level-up Next button goes to OnNext2Click. Deactivating the object
		// at the end keeps the screen hidden until Setup shows it.
		m_header = GameObject.Find("HeaderPanel").GetComponent<HeaderPanelController>();

		m_title = transform.Find("ExpPanel/RewardExpPanel/QuestLevelPanel/Questtitle").GetComponent<Text>();
		m_win = transform.Find("ExpPanel/RewardExpPanel/QuestLevelPanel/QuestWin").GetComponent<Text>();
		m_newExp = transform.Find("ExpPanel/RewardExpPanel/PlayerPanel/NewExpText").GetComponent<Text>();
		m_newGp = transform.Find("ExpPanel/RewardExpPanel/GpPanel/NewGpText").GetComponent<Text>();
		m_expUp = transform.Find("ExpPanel/RewardExpPanel/CardPanel/expupText").GetComponent<Text>();
		m_newRanking = transform.Find("ExpPanel/RewardExpPanel/ArenaPanel/RankingPanel/NewRankingText").GetComponent<Text>();
		m_newRating = transform.Find("ExpPanel/RewardExpPanel/ArenaPanel/MagaPanel/NewRatingText").GetComponent<Text>();
		m_ranking = transform.Find("ExpPanel/RewardExpPanel/ArenaPanel/RankingPanel/rank_panel/rank_total_point").GetComponent<Text>();
		m_rating = transform.Find("ExpPanel/RewardExpPanel/ArenaPanel/MagaPanel/maga_panel/maga_total_point").GetComponent<Text>();
		m_aiBattle = transform.Find("ExpPanel/RewardExpPanel/ArenaPanel/AI_meesage").GetComponent<Text>();

		m_nextButton = transform.Find("ExpPanel/NextButton").GetComponent<Button>();
		m_nextButton.onClick.AddListener(()=>{OnNextClick();});

		m_cardPanel = transform.Find("CardPanel").gameObject;
		m_cardName = transform.Find("CardPanel/RewardCardPanel/CardNameText").GetComponent<Text>();
		m_arenaPanel = transform.Find("ExpPanel/RewardExpPanel/ArenaPanel").gameObject;
		m_cardInBook = transform.Find("CardPanel/RewardCardPanel/BookCardPanel3").GetComponent<CardInBook>();
		m_nextButton3 = transform.Find("CardPanel/NextButton").GetComponent<Button>();
		m_nextButton3.onClick.AddListener(()=>{OnNextClick();});

		m_expPanel = transform.Find("ExpPanel").gameObject;
		m_lvlUpPanel = transform.Find("LevelUpPanel").gameObject;
		m_lvl = transform.Find("LevelUpPanel/LevelText").GetComponent<Text>();
		m_nextButton2 = transform.Find("LevelUpPanel/NextButton").GetComponent<Button>();
		m_nextButton2.onClick.AddListener(()=>{OnNext2Click();});

		m_open = transform.Find("OpenPanel").GetComponent<OpenPanelController>();
		m_tc = GameObject.Find("TabPanel").GetComponent<TabPanelController>();
		m_hp = transform.Find("LevelUpPanel/HpText").GetComponent<Text>();
		m_atk = transform.Find("LevelUpPanel/AtkText").GetComponent<Text>();
		m_newHp = transform.Find("LevelUpPanel/HpNewText").GetComponent<Text>();
		m_newAtk = transform.Find("LevelUpPanel/AtkNewText").GetComponent<Text>();
		m_anim = transform.Find("LevelUpPanel").GetComponent<Animator>();

		m_goodFight = transform.Find("ExpPanel/RewardExpPanel/GpPanel/goodfight").gameObject;

		gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
		// Checked every frame, so all three Next buttons stay disabled for as long as
		// GameMode.IsOn returns true.
		bool enable = (! GameMode.Instance.IsOn());
		m_nextButton.interactable = enable;
		m_nextButton2.interactable = enable;
		m_nextButton3.interactable = enable;
	}

	public void Setup(OldNewData d, MonoBehaviour parent) {
		m_goodFight.SetActive(d.m_reward);

		// Progress is saved first, and the jump is turned off until this screen decides nothing
		// more follows.
		mBaaSAgent.Instance.Save();
		m_end = false;
		m_tc.EnableJump(false);
		m_cardPhase = false;
		m_parent = parent;
		m_arena = d.m_arena;
		m_msg = d.m_msg;
		m_newCard = d.m_new;
		m_enable = string.IsNullOrEmpty(m_msg);

		gameObject.SetActive(true);
		m_lvlUpPanel.SetActive(false);
		m_expPanel.SetActive(true);
		m_title.text = d.m_title;
		m_win.text = d.m_win;
		// Example: old exp 120 and new exp 150 display as "+ 30".
		m_newExp.text = "+ " + (d.m_newExp - d.m_oldExp).ToString();
		m_newGp.text = "+ " + (d.m_newGp - d.m_oldGp).ToString();
		m_expUp.text = "+ " + d.m_cardExp.ToString();

		m_cardPanel.SetActive(false);
		if (d.m_arena) {
			m_arenaPanel.SetActive(true);
			m_cardPanel.SetActive(false);
			// Ranking and rating print the sign themselves; for example, old 12 and new 9 give
			// move -3, shown as "- 3".
			int move = d.m_newRanking - d.m_oldRanking;
			if (move >= 0) {
				m_newRanking.text = "+ " + move.ToString();		
			} else {
				m_newRanking.text = "- " + (- move).ToString();		
			}
			move = d.m_newRating - d.m_oldRating;
			if (move >= 0) {
				m_newRating.text = "+ " + move.ToString();		
			} else {
				m_newRating.text = "- " + (- move).ToString();		
			}
			m_ranking.text = d.m_newRanking.ToString();
			m_rating.text = d.m_newRating.ToString();
		} else {
			m_arenaPanel.SetActive(false);
			// The card stage exists only outside the arena, and only for a win with a valid card
			// id.
			if (d.m_card >=0 && d.m_result == PlayerData.eResult.Win) {
				m_cardPhase = true;
				m_cardId = d.m_card;
			}
		}
		m_aiBattle.gameObject.SetActive(d.m_aiBattle);
		bool cheat = false;
		// Turns the jump on at once only when nothing follows: no card stage, no level-up, no
		// arena unlock and no message. Short-circuiting skips CheckLevelUp during a card stage, so
		// cheat stays false then.
		if (!m_cardPhase && !PlayerData.Instance.CheckLevelUp(out cheat) && !PlayerData.Instance.CheckArena() && m_enable) {
			m_tc.EnableJump(true);
		}
		if (cheat) {
			SetCheat();
		}
	}

	public bool IsEnd(out string msg) {
		msg = m_msg;
		return m_end;
	}

	/// <summary>
	/// The parent must be an Arena when m_arena is set and a Quest otherwise; for any other type
	/// the as-cast gives null and the call throws.
	/// </summary>
	public void SetCheat() {
		if (m_arena) {
			Arena a = m_parent as Arena;
			a.SetCheat();
		} else {
			Quest q = m_parent as Quest;
			q.SetCheat();
		}
	}
	private void OnNextClick() {
		// Clicks are ignored while GameMode reports a freeze.
		if (GameMode.Instance.IsFreeze(false)) {
			return;
		}

		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);

		bool cheat = false;
		if (m_cardPhase) {
			m_cardPhase = false;
			// Card stage: the card is shown with its current exp before AddCard runs. A false
			// result from AddCard is treated as cheating and ends the screen.
			m_expPanel.SetActive(false);
			m_cardPanel.SetActive(true);
			Card crd = PlayerData.Instance.GetCard(m_cardId);
			m_cardInBook.SetCard(crd, true, crd.GetExp(), m_newCard);
			m_cardName.text = ResourceManager.Instance.GetCardSpec(m_cardId).GetName();
			if (PlayerData.Instance.AddCard(m_cardId)) {
				mBaaSAgent.Instance.Save();
			} else {
				SetCheat();
				End();
			}
			if (!PlayerData.Instance.CheckLevelUp(out cheat) && !PlayerData.Instance.CheckArena() && m_enable) {
				m_tc.EnableJump(true);
			}
			if (cheat) {
				SetCheat();
				End();
			}
			// Returning here leaves the level-up check for the next press.
			return;
		} 
		m_cardPanel.SetActive(false);
		if (PlayerData.Instance.CheckLevelUp(out cheat)) {
			// A level-up that CheckLevelUp reports but LevelUp refuses sets cheat and falls
			// through to SetCheat and End.
			if (PlayerData.Instance.LevelUp()) {
				m_lvlUp = true;
				SoundManager.SePlay(SoundId.SN_player_levelup);
				m_expPanel.SetActive(false);
				m_lvlUpPanel.SetActive(true);
				m_anim.Play("player_levelup", 0, 0.0f);
				int lvl = PlayerData.Instance.GetLevel();
				// Shows the previous and new stats. For example, reaching level 5 shows the
				// rounded HP and attack for level 4 next to those for level 5.
				int prv = lvl -1;
				float newAtk = ResourceManager.Instance.GetCepterSt(lvl);
				float atk = ResourceManager.Instance.GetCepterSt(prv);
				m_lvl.text ="レベル" + lvl.ToString();
				m_hp.text = Mathf.Round(ResourceManager.Instance.GetCepterHp(prv)).ToString();
				m_atk.text = Mathf.Round(atk).ToString();
				m_newHp.text = Mathf.Round(ResourceManager.Instance.GetCepterHp(lvl)).ToString();
				m_newAtk.text = Mathf.Round(newAtk).ToString();
				mBaaSAgent.Instance.Save();
				m_header.UpdateLevel();
				m_tc.UpdateQuest();
				bool card = PlayerData.Instance.CheckNewCard(out cheat);
				// CheckNewQuest is skipped once CheckNewCard reports cheating, so that flag is not
				// overwritten.
				bool quest = !cheat && PlayerData.Instance.CheckNewQuest(out cheat);
				bool isArena = PlayerData.Instance.CheckArena();
				if (cheat) {
					SetCheat();
					End();
				} else if (!card && !quest && !isArena && m_enable) {
					m_tc.EnableJump(true);
				}
				return;
			} else {
				cheat = true;
			}
		} else if (PlayerData.Instance.CheckArena()) {
			m_expPanel.SetActive(false);
			// With no level-up but an arena unlock, the open panel is reached directly, without a
			// second button sound.
			_OnNext2Click(false);
			return;
		}
		// Reached when there is nothing left to show or when LevelUp failed.
		if (cheat) {
			SetCheat();
		}
		End();
	}

	private void OnNext2Click() {
		_OnNext2Click(true);
	}
	/// <summary>
	/// New cards and quests are checked only after a level-up; the arena unlock is always checked.
	/// If any of these applies, OpenPanelController takes over, and it receives the Quest parent
	/// only outside the arena.
	/// </summary>
	private void _OnNext2Click(bool se) {
		if (GameMode.Instance.IsFreeze(false)) {
			return;
		}
		if (se) {
			SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
		}
		bool cheat = false;
		bool card = false;
		bool quest = false;
		if (m_lvlUp) {
			card = PlayerData.Instance.CheckNewCard(out cheat);
			quest = !cheat && PlayerData.Instance.CheckNewQuest(out cheat);
		}
		bool isArena = PlayerData.Instance.CheckArena();
		if (cheat) {
			SetCheat();
			End();
		} else if (card || quest || isArena) {
			mBaaSAgent.Instance.Save();
			m_lvlUpPanel.SetActive(false);
			Quest quest0 = null;
			if (! m_arena) {
				quest0 = m_parent as Quest;
			}
			m_open.Open(card, quest, isArena, this, quest0, m_tc, m_enable, !string.IsNullOrEmpty(m_msg));
		} else {
			End();
		}
	}

	/// <summary>
	/// The object is hidden only when there is no pending message, so the screen stays active while
	/// a caller reads the message through IsEnd. The reward state in GameMode is cleared every
	/// time.
	/// </summary>
	public void End() {
		m_tc.EnableJump(true);

		m_end = true;
		if (string.IsNullOrEmpty(m_msg)) {
			gameObject.SetActive(false);
		}
		GameMode.Instance.SetReward(false);
	}
}
