/*
 * Root panel of the player screen. Awake finds the child panels and texts by name and registers
 * the message panel and the network error view with GameMode. Start hands the same objects to the
 * settings panel, wires up the settings button and shows the player data. OnDestroy clears those
 * registrations again. Disp fills the texts from PlayerData; if the rank lookup reports cheating,
 * it asks GameMode to quit and does not show the rank.
 */
using UnityEngine;
using UnityEngine.UI;

//	プレイヤー画面のルートパネル
//	プレイヤー情報を表示し、設定パネルと切り替える
public class PlayerInfo : MonoBehaviour
{
	private MessagePanel	m_msg;
	private NetError		m_net;
	private SettingPanelController	m_setting;
	private GameObject		m_panel;
	private Button			m_settingBtn;
	private Text			m_name;
	private Text			m_level;
	private Text			m_rate;
	private Text			m_bestRate;
	private Text			m_win;
	private Text			m_rank;
	private bool			m_first = true;

	void Awake()
	{
		// The child names must match the scene hierarchy. If a name is missing, Find returns null
		// and the GetComponent call throws.
		m_msg = transform.Find("MessagePanel").GetComponent<MessagePanel>();
		GameMode.Instance.SetMessagePanel(m_msg);
		m_net = transform.Find("lost_wave").GetComponent<NetError>();
		GameMode.Instance.SetNetError(m_net);

		m_setting = transform.Find("SettingPanel").GetComponent<SettingPanelController>();
		m_panel = transform.Find("PlayerPanel").gameObject;
		m_name = m_panel.transform.Find("NameText").GetComponent<Text>();
		m_level = m_panel.transform.Find("LevelText").GetComponent<Text>();
		m_rate = m_panel.transform.Find("RateText").GetComponent<Text>();
		m_bestRate = m_panel.transform.Find("BestRateText").GetComponent<Text>();
		m_win = m_panel.transform.Find("WinText").GetComponent<Text>();
		m_rank = m_panel.transform.Find("RankText").GetComponent<Text>();
		m_settingBtn = m_panel.transform.Find("SettingButton").GetComponent<Button>();
	}

	void Start()
	{
		//	設定パネルへ渡す（設定パネル側のAwake後）
		m_setting.SetPlayerInfo(this);
		m_setting.SetMessagePanel(m_msg);
		m_setting.SetNetError(m_net);

		m_settingBtn.onClick.AddListener(() => {
			OnSettingClick();
		});

		On();
	}

	void Update()
	{
		// FirstUpdate runs only once, on the first Update, which comes after Start.
		if (m_first) {
			m_first = false;
			FirstUpdate();
		}
		// Checked every frame: the button stays disabled for as long as GameMode.IsOn() is true.
		m_settingBtn.interactable = !GameMode.Instance.IsOn();
	}

	void OnDestroy()
	{
		// Stops GameMode from keeping panels that belong to this destroyed screen.
		GameMode.Instance.SetMessagePanel(null);
		GameMode.Instance.SetNetError(null);
	}

	// アップデートの初めに呼ばれる
	void FirstUpdate()
	{
		TabPanelController tc = transform.Find("TabPanel").GetComponent<TabPanelController>();
		tc.SetMode(TabPanelController.eMode.Player);
	}

	//	プレイヤー情報を表示する
	public void On()
	{
		m_panel.SetActive(true);
		Disp();
	}

	//	小数第１位までの文字列
	public static string Round1(float v)
	{
		// For example, 3.14 becomes 31.4, rounds to 31 and gives "3.1". A value of 2.0 gives "2",
		// not "2.0".
		return (Mathf.Round(v * 10.0f) / 10.0f).ToString();
	}

	private void Disp()
	{
		PlayerData pd = PlayerData.Instance;
		m_name.text = pd.GetDisplayName();
		m_level.text = "Lv." + pd.GetLevel().ToString();
		m_rate.text = pd.GetRate().ToString();
		m_bestRate.text = pd.GetBestRate().ToString();
		m_win.text = pd.GetWin().ToString();

		bool cheat;
		string rank = pd.GetRankBlockName(false, out cheat);
		// The name, level, rate and win texts are already updated by this point. Only the rank
		// text keeps its old value.
		if (cheat) {
			GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
			return;
		}
		m_rank.text = rank;
	}

	private void OnSettingClick()
	{
		// While GameMode is frozen, a click does nothing and plays no sound.
		if (GameMode.Instance.IsFreeze()) {	return;	}
		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
		m_panel.SetActive(false);
		m_setting.On();
	}
}
