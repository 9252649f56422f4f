/*
 * Runs the settings screen. Awake binds the account panels found by scene object name. Start looks
 * up child controls by path, initialises the SE, BGM and AI ToggleMulti labels from the current
 * settings, wires every button and toggle to a handler, and then hides the screen with Off. Each
 * handler returns at once while GameMode is frozen; otherwise it plays a sound and either changes
 * a preference or switches panels. The kana button starts a message and sets m_kanaF, and Update
 * restores the buttons and tab jumping once GameMode.IsOn turns false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SettingPanelController : LanguageBehaviour
{
	[SerializeField] private Color	m_selectColor;
	[SerializeField] private Color	m_normalColor;

	//	言語用
	private Toggle[]	m_toggles = new Toggle[2];
	/// <summary>
	/// Child paths for the two language toggles; each index is compared with the int value of
	/// Language.GetLanguage() in Start.
	/// </summary>
	private string[]	m_toggleName = new string[] { "LanguageArea/JpToggle", "LanguageArea/EnToggle",};

	private PlayerInfo		m_playerInfo;
	private Button          m_returnBtn;
	private Button          m_home;
	private Button          m_help;
	private Button          m_account;
	private Button          m_kana;
	private Toggle          m_bgm;
	private Toggle          m_se;

	private AccountPanelController m_ac;
	private AccountInputPanelController m_aic;

	private Text			m_id;
	private Text			m_ver;
	/// <summary>
	/// Supplied from outside through SetMessagePanel; OnKanaClick calls it without a null check, so
	/// it must be set before the kana button is pressed.
	/// </summary>
	private MessagePanel	m_msg;		//カナスクロール用

	private TabPanelController m_tc;		//カナスクロール用
	private ToggleGroup m_toggle;
	private Toggle	m_aiToggle;
	private ToggleMulti		m_seTg;
	private ToggleMulti		m_bgmTg;
	private ToggleMulti		m_aiTg;
	/// <summary>
	/// Set by OnKanaClick and cleared by Update once the kana message has ended.
	/// </summary>
	private bool m_kanaF = false;

	void Awake()
	{
		// InitAC is also called from SetNetError, so the account panel is found whichever of the
		// two runs first.
		InitAC();
		m_ac.SetSetting( this);
		m_aic = GameObject.Find( "AccountInputPanel").GetComponent<AccountInputPanelController>();
		m_aic.SetSetting( this);
	}

	void Start()
	{
		//	言語設定
		m_toggle = transform.Find("LanguageArea").GetComponent<ToggleGroup>();
		for ( int i = 0; i < m_toggles.Length; i++) {
			m_toggles[i] = transform.Find(m_toggleName[i]).GetComponent<Toggle>();
			// Exactly one toggle starts on: the one whose index equals the current language value.
			m_toggles[i].isOn = i==(int)Language.GetLanguage();
		}
		m_toggles[0].onValueChanged.AddListener((a)=>{
			OnToggleChanged(0);
		});
		m_toggles[1].onValueChanged.AddListener((a)=>{
			OnToggleChanged(1);
		});
		//	言語設定 ここまで
		m_toggle.gameObject.SetActive( false);

		m_tc = GameObject.Find( "TabPanel").GetComponent<TabPanelController>();

		//	Toggle
		var rt = transform.Find("SeToggle");
		m_se = rt.GetComponent<Toggle>();
		m_seTg = rt.GetComponent<ToggleMulti>();
		rt = transform.Find("BgmToggle");
		m_bgm = rt.GetComponent<Toggle>();
		m_bgmTg = rt.GetComponent<ToggleMulti>();

		//	button
		m_home = transform.Find("HomeButton").GetComponent<Button>();
		m_home.onClick.AddListener(() => {
			OnHomeClick();
		});

		m_help = transform.Find("HelpButton").GetComponent<Button>();
		m_help.onClick.AddListener(() => {
			OnHelpClick();
		});

		m_account = transform.Find("AccountButton").GetComponent<Button>();
		m_account.onClick.AddListener(() => {
			OnAccountClick();
		});

		m_kana = transform.Find("KanaButton").GetComponent<Button>();
		m_kana.onClick.AddListener(() => {
			OnKanaClick();
		});

		m_returnBtn = transform.Find("ReturnButton").GetComponent<Button>();
		m_returnBtn.onClick.AddListener(() => {
			OnReturnClick();
		});

		m_id = transform.Find("ItemId2Text").GetComponent<Text>();
		// Shows the user ID, formatted by GetColorString using the text's current colour.
		m_id.text = PlayerData.Instance.GetColorString(
											mBaaSManager.Instance.GetUserID(), m_id.color);

		//	バージョン
		m_ver = transform.Find("VersionText").GetComponent<Text>();
		m_ver.text = "Version "+Application.version;


		//	Toggle
		m_aiToggle = transform.Find("AiToggle").GetComponent<Toggle>();
		m_aiTg = transform.Find("AiToggle").GetComponent<ToggleMulti>();
		m_seTg.Init( SoundManager.IsSeActive(), "SE     ON", "SE    OFF", m_selectColor, m_normalColor);
		m_bgmTg.Init( SoundManager.IsBgmActive(), "BGM    ON", "BGM   OFF", m_selectColor, m_normalColor);
		m_aiTg.Init( Preferences.Instance.IsEnableAi(), "アリーナAI  ON", "アリーナAI OFF", m_selectColor, m_normalColor);
		m_se.onValueChanged.AddListener((b) => {
			OnSe();
		});
		m_bgm.onValueChanged.AddListener((b) => {
			OnBgm();
		});
		m_aiToggle.onValueChanged.AddListener((b) => {
			OnAiChanged();
		});

		// Start runs only after the object is first activated, so the screen hides itself again
		// right after its first setup.
		Off();
	}

	//------------------------------------------------------------------------
	void Update()
	{
		//	かな変換アクティブ中はボタンを押せなくする
		bool b = !GameMode.Instance.IsOn();
		// Runs every frame, so while GameMode.IsOn returns true the buttons stay disabled even if
		// something else enables them.
		EnableButtons(b);
		if (m_kanaF	&& b) {				//メッセージが消えたら
			m_tc.EnableJump( true);
			m_kanaF = false;
			// The kana button is deactivated and then reactivated in the same frame after the
			// message ends.
			m_kana.gameObject.SetActive( false);
			m_kana.gameObject.SetActive( true);
		}
	}

	private void SetCheat()
	{
		GameMode.Instance.SetQuit( GameMode.eQuit.Pre);
	}

	private void OnToggleChanged( int n)
	{
	}

	private void OnAiChanged()
	{
		if ( GameMode.Instance.IsFreeze()) {	return;	}
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK);
		Preferences.Instance.SetEnableAi( m_aiToggle.isOn);
	}
	private void InitAC()
	{
		if ( m_ac == null) {
			var go = GameObject.Find( "AccountPanel");
			m_ac = go.GetComponent<AccountPanelController>();
		}
	}

	//------------------------------------------------------------------------
	public void SetNetError( NetError net)
	{
		InitAC();
		m_ac.SetNetError( net);
	}

	//------------------------------------------------------------------------
	public void SetMessagePanel(MessagePanel msg)
	{
		m_msg = msg;
	}

	//------------------------------------------------------------------------
	public void SetPlayerInfo( PlayerInfo pi)
	{
		m_playerInfo = pi;
	}
	//------------------------------------------------------------------------
	public void On()
	{
		gameObject.SetActive( true);
	}
	//------------------------------------------------------------------------
	public void Off()
	{
		gameObject.SetActive( false);
	}

	private void OnBgm()
	{
		if ( GameMode.Instance.IsFreeze()) {	return;	}
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK);
		SoundManager.SetBgmActive(m_bgm.isOn);
		// Unlike OnAiChanged, the sound handlers call Preferences.Save after changing the setting.
		Preferences.Instance.Save();
	}

	private void OnSe()
	{
		if ( GameMode.Instance.IsFreeze()) {	return;	}
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK);
		SoundManager.SetSeActive(m_se.isOn);
		Preferences.Instance.Save();
	}

	private void OnReturnClick()
	{
		if ( GameMode.Instance.IsFreeze()) {	return;	}
		SoundManager.SePlay( SoundId.SN_SYS_ButtonCancel);
		// Shows the player info panel before hiding this one; m_playerInfo must have been set
		// through SetPlayerInfo.
		m_playerInfo.On();
		Off();
	}

	//------------------------------------------------------------------------
	private void OnApplicationPause(bool isPause)
	{
		// On resume from pause, the home and help buttons, which were disabled when a page was
		// opened, are restored through GameMode.ResetButton.
		if (!isPause) {
			GameMode.ResetButton( m_home);
			GameMode.ResetButton( m_help);
		}
	}

	//------------------------------------------------------------------------
	private void OnHomeClick()
	{
		if ( GameMode.Instance.IsFreeze()) {	return;	}
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK);
		GameMode.Instance.OpenURL( "https://www.game.example/");
		// Both link buttons are disabled after a page is opened, so a second tap cannot open it
		// again before the app resumes.
		m_home.interactable = false;
		m_help.interactable = false;
	}

	//------------------------------------------------------------------------
	private void OnHelpClick()
	{
		if ( GameMode.Instance.IsFreeze()) {	return;	}
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK);
		GameMode.Instance.OpenURL( "https://www.game.example/help/");
		m_home.interactable = false;
		m_help.interactable = false;
	}

	//------------------------------------------------------------------------
	private void OnAccountClick()
	{
		if ( GameMode.Instance.IsFreeze()) {	return;	}
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK);
		m_ac.On();
		Off();
	}

	//------------------------------------------------------------------------
	private void OnKanaClick()
	{
		if ( GameMode.Instance.IsFreeze()) {	return;	}
		SoundManager.SePlay( SoundId.SN_SYS_ButtonOK);
		m_msg.Id();
		m_kanaF = true;
		// Disables the buttons and tab jumping at once instead of waiting for the next Update.
		EnableButtons( false);
		m_tc.EnableJump( false);
	}

	//------------------------------------------------------------------------
	private void EnableButtons( bool e)
	{
		m_returnBtn.interactable = e;
		m_account.interactable = e;
		m_kana.interactable = e;
		m_toggles[0].interactable = e;
		m_toggles[1].interactable = e;

		// Home and help are also kept disabled while GameMode is frozen, even when e is true.
		if ( GameMode.Instance.IsFreeze()) {
			e = false;
		}
		m_home.interactable = e;
		m_help.interactable = e;
	}
}
