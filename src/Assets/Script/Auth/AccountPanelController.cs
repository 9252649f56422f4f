/*
 * Switches between the two account-linking panels and the settings panel. From opens
 * AccountInputPanelController to set a password for this player, and To opens
 * AccountInputPanelController2 to pull in a player from another device. Either choice, like
 * returning to settings, hides this panel. It also forwards the shared NetError to both input
 * panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccountPanelController : LanguageBehaviour
{
	private SettingPanelController m_setting;
	private Button m_returnBtn;
	private Button m_from;
	private Button m_to;
	private AccountInputPanelController m_aic;
	private AccountInputPanelController2 m_aic2;

	private void Awake()
	{
		m_aic = GameObject.Find("AccountInputPanel").GetComponent<AccountInputPanelController>();
		m_aic2 = GameObject.Find("AccountInputPanel2").GetComponent<AccountInputPanelController2>();
		// The description text is set only if that child exists.
		Transform ts = transform.Find("ItemDesc3Text");
		if(ts != null)
		{
			Text txt = ts.GetComponent<Text>();
			txt.text = "異なるOSのデバイスと連携する場合、有償Gpは引き継げません";
		}
	}

	private void Start()
	{
		m_from = transform.Find("FromButton").GetComponent<Button>();
		m_from.onClick.AddListener(
			() => {
				OnFromClick();
			}
		);

		m_to = transform.Find("ToButton").GetComponent<Button>();
		m_to.onClick.AddListener(
			() => {
				OnToClick();
			}
		);

		m_returnBtn = transform.Find("ReturnButton").GetComponent<Button>();
		m_returnBtn.onClick.AddListener(
			() => {
				OnReturnClick();
			}
		);

		Off();
	}

	private void Update()
	{
		EnableButtons();
	}

	/// <summary>
	/// Buttons are turned off while GameMode.IsOn() is true and are recomputed every frame.
	/// </summary>
	private void EnableButtons()
	{
		bool e = !GameMode.Instance.IsOn();
		m_from.interactable = e;
		m_to.interactable = e;
		m_returnBtn.interactable = e;
	}

	public void SetSetting( SettingPanelController sc )
	{
		m_setting = sc;
	}

	/// <summary>
	/// Relies on Awake having found both input panels first.
	/// </summary>
	public void SetNetError( NetError net )
	{
		m_aic.SetNetError(net);
		m_aic2.SetNetError(net);
	}

	public void On()
	{
		gameObject.SetActive(true);
	}

	public void Off()
	{
		gameObject.SetActive(false);
	}

	private void OnFromClick()
	{
		if(GameMode.Instance.IsFreeze() == true)
		{
			return;
		}

		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);

		m_aic.On();
		Off();
	}

	private void OnToClick()
	{
		if(GameMode.Instance.IsFreeze() == true)
		{
			return;
		}

		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);

		m_aic2.On();
		Off();
	}

	private void OnReturnClick()
	{
		if(GameMode.Instance.IsFreeze() == true)
		{
			return;
		}

		SoundManager.SePlay(SoundId.SN_SYS_ButtonCancel);

		// SetSetting has to be called first, or m_setting is unset here.
		m_setting.On();
		Off();
	}
}
