/*
 * Brings a player linked on another device onto this one. OnOkClick validates the entered player
 * ID and password. Search passes them to AccountInputPanelController.CallMCF to get a file name,
 * and Update then fetches that file. The downloaded bytes are stored as this device's sign-in
 * through Preferences. After the confirmation closes, preferences are re-read, mBaaSAgent is
 * frozen, and the scene changes to Login. Network failures go through NetworkError, and storage or
 * login-conflict failures end in Quit.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccountInputPanelController2 : LanguageBehaviour
{
	private Button m_returnBtn;
	private Button m_ok;
	private InputField m_id;
	private InputField m_pass;
	private MessagePanel m_msg;
	private AccountPanelController m_ac;

	private ePhase m_phase = ePhase.None;
	private ePhase m_rphase;
	private mBaaSManager m_mbaas;
	private TabPanelController m_tc;
	/// <summary>
	/// Entered ID and converted password are kept from validation until Search derives the file
	/// name from them.
	/// </summary>
	private string m_playerId;
	private string m_password;
	private string m_signIn;
	/// <summary>
	/// Holds the derived file name in m_s; ExecSearchUser reads it on each attempt.
	/// </summary>
	private Cryptograph.MStringSet m_ss = new Cryptograph.MStringSet();
	private bool m_enable = true;

	private NetError m_net;

	private enum ePhase
	{
		None,
		WaitQuit,
		StartSearchUser,
		SearchUser,
		End,
		Wait,
		Freeze,
		ToLogin,
		StorageError,
		NetworkError
	};

	private void Awake()
	{
		m_msg = GameObject.Find("MessagePanel").GetComponent<MessagePanel>();
		m_ac = GameObject.Find("AccountPanel").GetComponent<AccountPanelController>();
	}

	private void Start()
	{
		m_tc = GameObject.Find("TabPanel").GetComponent<TabPanelController>();
		m_id = transform.Find("IdInputField").GetComponent<InputField>();
		m_pass = transform.Find("PassInputField").GetComponent<InputField>();
		m_pass.onValidateInput += delegate(string input, int charIndex, char addedChar) { return AccountInputPanelController.MyValidate(addedChar); };

		m_ok = transform.Find("OkButton").GetComponent<Button>();
		m_ok.onClick.AddListener(
			() => {
				OnOkClick();
			}
		);

		m_returnBtn = transform.Find("ReturnButton").GetComponent<Button>();
		m_returnBtn.onClick.AddListener(
			() => {
				OnReturnClick();
			}
		);

		m_mbaas = mBaaSManager.Instance;

		Off();
		Init();
	}

	private void Init()
	{
		m_phase = ePhase.None;
		m_id.text = string.Empty;
		m_pass.text = string.Empty;
		// Unlike the first panel, Init also resets m_enable, so reopening the panel starts with
		// buttons treated as enabled.
		m_enable = true;
	}

	private void Update()
	{
		switch(m_phase)
		{
		case ePhase.None:
			if(!m_enable)
			{
				if(!m_msg.IsOn())
				{
					ButtonEnable(true);
				}
			}
			break;

		case ePhase.WaitQuit:
			break;

		case ePhase.StartSearchUser:
			if(mBaaSManager.Reachable())
			{
				// A false return leaves the phase unchanged, so the fetch is issued again next
				// frame.
				if(ExecSearchUser())
				{
					m_phase = ePhase.SearchUser;
				}
			}
			else
			{
				NotReachable();
			}
			break;

		case ePhase.SearchUser:
			if(!m_mbaas.IsExec(-1))
			{
				if(m_mbaas.IsSuccess(true))
				{
					m_net.Off();

					// サインインをファイルに保存
					byte[] data = m_mbaas.GetFileData();
					// The file content is decoded as ASCII, the same encoding the first panel used
					// when uploading the sign-in string.
					m_signIn = System.Text.Encoding.ASCII.GetString(data);
					if(Preferences.Instance.SetSignIn(m_signIn))
					{
						m_msg.On("別のデバイスとの連携が完了しました\nサーバーに再接続します", true, false, string.Empty);
						m_phase = ePhase.End;
					}
					else
					{
						m_msg.WOn("ストレージが不足しています\n空き容量を確保してからお試しください", true, false, string.Empty);
						// A failed SetSignIn is treated as lack of storage, and the flow quits
						// once the message closes.
						m_phase = ePhase.StorageError;
					}
				}
				else if(m_mbaas.IsInvalidFile())
				{
					// ファイルがなかった
					m_net.Off();
					m_msg.WOn("データが見つかりません", true, false, string.Empty);
					m_phase = ePhase.Wait;
				}
				else if(!m_mbaas.IsValidUser())
				{
					// アンインストール後の復旧処理中に見つかると失敗するかも
					m_net.Off();
					// While a SystemTimer reset is pending the panel just parks in ToLogin, which
					// does nothing.
					if(SystemTimer.Instance.IsReset())
					{
						// リトライ
						m_phase = ePhase.ToLogin;
					}
					else
					{
						// ログイン状態になる
						m_msg.WOn("同じプレイヤーが別のデバイスでログインしています\nアプリを再起動してください", true, false, string.Empty);
						m_phase = ePhase.StorageError;
					}
				}
				else
				{
					// No retry count is kept here; each other failure shows the network error and
					// reissues the fetch.
					m_net.On(m_mbaas.GetResult());
					m_phase = ePhase.StartSearchUser;
				}
			}
			break;

		case ePhase.End:
			if(!m_msg.IsOn())
			{
				// Preferences are re-read so the newly stored sign-in takes effect before the
				// login scene.
				Preferences.Instance.Read();
				m_phase = ePhase.Freeze;
			}
			break;

		case ePhase.Freeze:
			// Freeze(true) is polled every frame until it returns true; only then is the Login
			// transition started.
			if(mBaaSAgent.Instance.Freeze(true))
			{
				m_phase = ePhase.ToLogin;
				SceneChanger.Instance.TransitOut(SceneChanger.eScene.Login, 0.0f, true);
			}
			break;

		case ePhase.ToLogin:
			break;

		case ePhase.Wait:
			if(!m_msg.IsOn())
			{
				m_phase = ePhase.None;
				ButtonEnable(true);
			}
			break;

		case ePhase.StorageError:
			if(!m_msg.IsOn())
			{
				Quit();
			}
			break;

		case ePhase.NetworkError:
			if(!m_msg.IsOn())
			{
				if(IsAbort())
				{
					// エラー終了
					Quit();
				}
				else
				{
					m_phase = m_rphase;
				}
			}
			break;
		}

		_ButtonEnable(!GameMode.Instance.IsOn());
	}

	/// <summary>
	/// Only the retry prompt leads to NetworkError, so the panel's answer alone decides abort.
	/// </summary>
	private bool IsAbort()
	{
		return m_msg.IsAbort();
	}

	private void NotReachable()
	{
		m_rphase = m_phase;
		m_phase = ePhase.NetworkError;
		m_msg.RetryOn("サーバーとの通信ができません\n通信環境を整えてください");
	}

	private void SetCheat()
	{
		GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
	}

	public void SetNetError( NetError net )
	{
		m_net = net;
	}

	public void On()
	{
		gameObject.SetActive(true);
		Init();
	}

	public void Off()
	{
		gameObject.SetActive(false);
	}

	private bool ExecSearchUser()
	{
		return m_mbaas.GetFile(m_ss.m_s);
	}

	private void OnOkClick()
	{
		if(m_msg.IsOn() == true)
		{
			return;
		}

		if(GameMode.Instance.IsFreeze() == true)
		{
			return;
		}

		ButtonEnable(false);
		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);

		// 入力チェック
		if(string.IsNullOrEmpty(m_id.text))
		{
			m_msg.WOn("プレイヤーIDが入力されていません", true, false, string.Empty);
			return;
		}

		// The player ID must be 1 to 16 characters of raw text; this field has no character
		// filter.
		if(m_id.text.Length > 16)
		{
			m_msg.WOn("プレイヤーIDが長すぎます", true, false, string.Empty);
			return;
		}

		if(string.IsNullOrEmpty(m_pass.text))
		{
			m_msg.WOn("パスワードが入力されていません", true, false, string.Empty);
			return;
		}

		// 半角で入力されていたら、全角に変換する
		m_password = ZenHan.HanToZen(m_pass.text);

		// The password must be 8 to 16 characters after full-width conversion.
		if(m_password.Length < 8)
		{
			m_msg.WOn("パスワードが短すぎます", true, false, string.Empty);
			return;
		}

		if(m_password.Length > 16)
		{
			m_msg.WOn("パスワードが長すぎます", true, false, string.Empty);
			return;
		}

		m_playerId = m_id.text;
		Search();
    }

	private void ButtonEnable( bool e )
	{
		m_enable = e;
		m_tc.EnableJump(e);
		_ButtonEnable(e);
	}

	private void _ButtonEnable( bool e )
	{
		m_returnBtn.interactable = e;
		m_ok.interactable = e;
	}

	/// <summary>
	/// Unlike registration, the name is derived from the typed player ID rather than this device's
	/// user ID.
	/// </summary>
	private void Search()
	{
		m_msg.On("連携の準備をしています", false, false, string.Empty);
		AccountInputPanelController.CallMCF(ref m_ss, m_playerId, m_password);
		m_phase = ePhase.StartSearchUser;
	}

	private void OnReturnClick()
	{
		if(m_msg.IsOn() == true)
		{
			return;
		}

		if(GameMode.Instance.IsFreeze() == true)
		{
			return;
		}

		SoundManager.SePlay(SoundId.SN_SYS_ButtonCancel);

		m_ac.On();
		Off();
	}

	private void Quit()
	{
		m_phase = ePhase.WaitQuit;
		GameMode.Instance.SetQuitEnd();
	}
}
