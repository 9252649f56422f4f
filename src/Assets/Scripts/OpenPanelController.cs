/*
 * Plays up to three reveal steps in order: card unlock, new quest and arena. Open starts at the
 * first flagged step, and each Next click moves to the next flagged step or ends. End hides the
 * panel unless msg was set, then calls the reward's End. The tab jump is enabled at whichever step
 * is last, when enable is true.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenPanelController : MonoBehaviour {

	enum ePhase {
		Card,
		Quest,
		Arena,
	}

	Text m_unlockCard;
	Text m_newQuest;
	Text m_arena;
	Button m_nextButton;
	RewardController m_reward;
	CardPanelController m_card;
	ePhase m_phase;
	bool m_openQuest;
	bool m_newArena;
	Quest m_quest;
	TabPanelController m_tc;
	bool m_msg;


	bool m_enable = true;

	// Use this for initialization
	void Start () {
		m_unlockCard = transform.Find("UnlockCardText").GetComponent<Text>();
		m_newQuest = transform.Find("NewQuestText").GetComponent<Text>();
		m_arena = transform.Find("ArenaText").GetComponent<Text>();
		m_card = transform.Find("CardPanel").GetComponent<CardPanelController>();
		m_nextButton = transform.Find("NextButton").GetComponent<Button>();
		m_nextButton.onClick.AddListener(()=>{ OnNextClick(); });
		gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update () {
		m_nextButton.interactable = !GameMode.Instance.IsOn();
	}

	public void Open(bool newCard, bool newQuest, bool arena, RewardController rew, Quest q, TabPanelController tc, bool enable, bool msg) {
		m_msg = msg;

		m_enable = enable;
		m_tc = tc;
		m_quest = q;
		m_openQuest = newQuest;
		m_newArena = arena;
		m_reward = rew;
		gameObject.SetActive(true);

		if(newCard) {
			//カード開放演出
			m_phase = ePhase.Card;
			m_unlockCard.gameObject.SetActive(true);
			m_card.On(m_reward);
			m_newQuest.gameObject.SetActive(false);
			m_arena.gameObject.SetActive(false);

			// The jump opens here only if no quest or arena step follows.
			if(!(m_openQuest || m_newArena) && m_enable) m_tc.EnableJump(true);

		} else if(newQuest) {
			//対戦相手演出
			SetupQuest();

		} else {
			//闘技場演出
			SetupArena();
		}
	}


	void SetupQuest() {
		m_phase = ePhase.Quest;
		m_unlockCard.gameObject.SetActive(false);
		m_card.Off();
		m_newQuest.gameObject.SetActive(true);
		m_arena.gameObject.SetActive(false);
		if(!PlayerData.Instance.SetDailyQuest()) {
			m_quest.SetCheat();
		}

		if(m_quest != null) {
			m_quest.NewQuest();
		}
		if(!m_newArena && m_enable) m_tc.EnableJump(true);
	}

	void SetupArena() {
		m_phase = ePhase.Arena;
		m_unlockCard.gameObject.SetActive(false);
		m_card.Off();
		m_newQuest.gameObject.SetActive(false);
		m_arena.gameObject.SetActive(true);

		// The arena state is set and saved when this step is shown.
		PlayerData.Instance.SetArena();
		mBaaSAgent.Instance.Save();
		if(m_enable) m_tc.EnableJump(true);
	}


	void OnNextClick() {
		if(GameMode.Instance.IsFreeze(false)) return;

		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);

		switch(m_phase) {
		case ePhase.Card:
			if(m_openQuest) {
				SetupQuest();
			} else if(m_newArena) {
				SetupArena();
			} else {
				End();
			}
			break;
		case ePhase.Quest:
			if(m_newArena) {
				SetupArena();
			} else {
				End();
			}
			break;
		case ePhase.Arena:
			End();
			break;
		}
	}

	void End() {
		// With msg set, the panel stays visible after the reward ends.
		if(!m_msg) gameObject.SetActive(false);
		m_reward.End();
	}
}
