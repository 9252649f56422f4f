/*
 * Lets the current player set a password so the same player can be used on another device.
 * OnOkClick checks that the two password fields match and are long enough, stores the result as
 * the secret, and starts a state machine that Update advances one phase per frame. The chain is:
 * delete any existing id file, get a new file name from the user ID and secret through the native
 * MCF call, upload the sign-in string as that file, load the user object into PlayerData, then
 * save it. Each remote stage retries up to Const.RetryMax times. An unreachable server parks the
 * machine in NetworkError until the user chooses retry or quit.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Runtime.InteropServices;
using NCMB;

public class AccountInputPanelController : LanguageBehaviour
{
	/// <summary>
	/// Native entry point in the "cd" library, reached only through CallMCF; callers read the file
	/// name from the set's m_s field afterwards.
	/// </summary>
	[DllImport ("cd")] private static extern void MCF ( ref Cryptograph.MStringSet ss );
	/// <summary>
	/// Scratch set reused for every file-name derivation; GetFileName reads m_s from it right after
	/// CallMCF.
	/// </summary>
	private Cryptograph.MStringSet m_ss = new Cryptograph.MStringSet();

	private SettingPanelController m_setting;
	private Text	m_id;
	private Button m_returnBtn;
	private Button m_ok;
	private Button m_kana;
	private InputField m_pass;
	private InputField m_pass2;
	private MessagePanel m_msg;
	private AccountPanelController m_ac;

	/// <summary>
	/// Current step of the registration flow; None is idle, and On/Init return it there.
	/// </summary>
	private ePhase m_phase = ePhase.None;
	/// <summary>
	/// Phase that was running when the server proved unreachable; NetworkError resumes it on retry.
	/// </summary>
	private ePhase m_rphase;
	private mBaaSManager m_mbaas;
	/// <summary>
	/// Consecutive failures in the current remote stage; every stage entry and every error-phase
	/// retry reset it to zero.
	/// </summary>
	private int m_retryCnt;
	private TabPanelController m_tc;
	/// <summary>
	/// False after a click disables the buttons; the None phase calls ButtonEnable(true) again once
	/// the message panel has closed.
	/// </summary>
	private bool m_enable = true;
	/// <summary>
	/// Once true, Update returns at once for good, because Init does not clear it.
	/// </summary>
	private bool m_cheat;

	private NCMBObject m_obj;

	/// <summary>
	/// Must be supplied through SetNetError before Regist runs, since the wait phases call Off/On
	/// on it directly.
	/// </summary>
	private NetError m_net;
	/// <summary>
	/// True when the last error shown was a retry prompt; IsAbort then asks the panel instead of
	/// always aborting.
	/// </summary>
	private bool m_retry;

	private enum ePhase
	{
		None,
		WaitQuit,
		StartRegistUser,
		WaitDeleteFile,
		GetFileName,
		StartSaveFile,
		WaitCreateFile,
		StartSaveData,
		ExecRegistUser,
		RegistUser,
		RegistUserError,
		DeleteFileError,
		CreateFileError,
		End,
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
		m_id = transform.Find("ItemId2Text").GetComponent<Text>();
		m_id.text = PlayerData.Instance.GetColorString(mBaaSManager.Instance.GetUserID(), m_id.color);
		m_pass = transform.Find("PassInputField").GetComponent<InputField>();
		m_pass2 = transform.Find("Pass2InputField").GetComponent<InputField>();
		// Each typed character passes through MyValidate; a returned '\0' makes the InputField
		// drop that character.
		m_pass.onValidateInput += delegate(string input, int charIndex, char addedChar) { return MyValidate(addedChar); };
		m_pass2.onValidateInput += delegate(string input, int charIndex, char addedChar) { return MyValidate(addedChar); };

		m_ok = transform.Find("OkButton").GetComponent<Button>();
		m_ok.onClick.AddListener(
			() => {
				OnOkClick();
			}
		);

		m_kana = transform.Find("KanaButton").GetComponent<Button>();
		m_kana.onClick.AddListener(
			() => {
				OnKanaClick();
			}
		);

		m_returnBtn = transform.Find("ReturnButton").GetComponent<Button>();
		m_returnBtn.onClick.AddListener(
			() => {
				OnReturnClick();
			}
		);

		m_mbaas = mBaaSManager.Instance;

		// The panel hides itself at startup and stays hidden until On is called, for example from
		// AccountPanelController.
		Off();
		Init();
	}

	private void Init()
	{
		m_phase = ePhase.None;
		m_pass.text = string.Empty;
		m_pass2.text = string.Empty;
	}

	private void Update()
	{
		// 不正が見つかっている
		if(m_cheat)
		{
			return;
		}

		// Start* phases issue a request and move on only when the call returns true; wait phases
		// poll IsExec(-1) until the request finishes.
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

		case ePhase.StartRegistUser:
			if(mBaaSManager.Reachable())
			{
				// An empty name means no file is known, so deletion is skipped.
				string name = PlayerData.Instance.GetIdFile();
				if(string.IsNullOrEmpty(name))
				{
					// 再復旧はファイル名がない。抜ける
					m_phase = ePhase.GetFileName;
				}
				else
				{
					// 端末依存のファイル名があるので、削除する
					if(m_mbaas.DeleteFile(name))
					{
						// If DeleteFile returns false the phase is unchanged and the request is
						// issued again next frame.
						m_phase = ePhase.WaitDeleteFile;
					}
				}
			}
			else
			{
				NotReachable();
			}
			break;

		case ePhase.WaitDeleteFile:
			// A false IsExec(-1) means the pending request has finished and its result can be
			// read.
			if(!m_mbaas.IsExec(-1))
			{
				if(m_mbaas.IsSuccess(true))
				{
					m_net.Off();
					m_phase = ePhase.GetFileName;
				}
				else if(m_mbaas.IsInvalidFile())
				{
					// 削除対象がない
					m_net.Off();
					m_phase = ePhase.GetFileName;
				}
				else
				{
					m_net.On(m_mbaas.GetResult());
					// With Const.RetryMax of 3, failures one and two loop back to StartRegistUser,
					// and the third moves to DeleteFileError and shows the error.
					if(++m_retryCnt >= Const.RetryMax)
					{
						m_phase = ePhase.DeleteFileError;
						Error(m_mbaas.GetResult());
					}
					else
					{
						m_phase = ePhase.StartRegistUser;
					}
				}
			}
			break;

		case ePhase.GetFileName:
			// Derives the new file name from the device's user ID and the secret set in OnOkClick,
			// then stores it so later uploads and deletes use it.
			CallMCF(ref m_ss, mBaaSManager.Instance.GetUserID(), PlayerData.Instance.GetSecret());
			PlayerData.Instance.SetIdFile(m_ss.m_s);
			m_phase = ePhase.StartSaveFile;
			m_retryCnt = 0;
			break;

		case ePhase.StartSaveFile:
			if(mBaaSManager.Reachable())
			{
				string name = PlayerData.Instance.GetIdFile();
				// The sign-in string is sent as ASCII bytes; any character outside ASCII would be
				// encoded as '?'.
				byte[] data = System.Text.Encoding.ASCII.GetBytes(PlayerData.Instance.GetSignIn());
				Debug.Log("data:" + data.Length);
				if(m_mbaas.CreateFile(name, data))
				{
					m_phase = ePhase.WaitCreateFile;
				}
			}
			else
			{
				NotReachable();
			}
			break;

		case ePhase.WaitCreateFile:
			if(!m_mbaas.IsExec(-1))
			{
				if(m_mbaas.IsSuccess(true))
				{
					m_net.Off();
					m_phase = ePhase.StartSaveData;
				}
				else
				{
					m_net.On(m_mbaas.GetResult());
					if(++m_retryCnt >= Const.RetryMax)
					{
						m_phase = ePhase.CreateFileError;
						Error(m_mbaas.GetResult());
					}
					else
					{
						m_phase = ePhase.StartSaveFile;
					}
				}
			}
			break;

		case ePhase.StartSaveData:
			if(mBaaSManager.Reachable())
			{
				m_obj = m_mbaas.GetUserObject();
				// Get fills m_obj and writes the cheat flag through the out parameter; a false
				// return stops the flow through SetCheat.
				if(PlayerData.Instance.Get(m_obj, out m_cheat))
				{
					m_retryCnt = 0;
					m_phase = ePhase.ExecRegistUser;
				}
				else
				{
					// 不正が見つかった
					SetCheat();
				}
			}
			else
			{
				NotReachable();
			}
			break;

		case ePhase.ExecRegistUser:
			if(mBaaSManager.Reachable())
			{
				if(m_mbaas.SaveData(m_obj))
				{
					m_phase = ePhase.RegistUser;
				}
			}
			else
			{
				NotReachable();
			}
			break;

		case ePhase.RegistUser:
			if(!m_mbaas.IsExec(-1))
			{
				if(m_mbaas.IsSuccess(true))
				{
					m_net.Off();
					// PlayerData.Saved runs only after the server confirms the save.
					PlayerData.Instance.Saved();
					m_msg.On("別デバイスでも\nこのプレイヤーを使えるようになりました\nプレイヤーIDとパスワードを忘れないでください", true, false, string.Empty);
					m_phase = ePhase.End;
				}
				else if(m_mbaas.GetResult() == mBaaSManager.eError.Cheat)
				{
					// 不正が見つかった
					GameMode.Instance.SetQuit(GameMode.eQuit.Cheat);
					// A cheat result from the server ends the flow with no retry.
					m_phase = ePhase.WaitQuit;
				}
				else
				{
					m_net.On(m_mbaas.GetResult());
					if(++m_retryCnt >= Const.RetryMax)
					{
						m_phase = ePhase.RegistUserError;
						Error(m_mbaas.GetResult());
					}
					else
					{
						m_phase = ePhase.ExecRegistUser;
					}
				}
			}
			break;

		case ePhase.RegistUserError:
			// Error phases wait until no SystemTimer reset is pending and the error message is
			// closed, then IsAbort chooses between quitting and retrying.
			if(!SystemTimer.Instance.IsReset() && !m_msg.IsOn())
			{
				if(IsAbort())
				{
					// エラー終了
					Quit();
				}
				else
				{
					// 再試行
					Regist();
				}
			}
			break;

		case ePhase.DeleteFileError:
			if(!SystemTimer.Instance.IsReset() && !m_msg.IsOn())
			{
				if(IsAbort())
				{
					// エラー終了
					Quit();
				}
				else
				{
					// 再試行
					m_phase = ePhase.StartRegistUser;
					m_retryCnt = 0;
				}
			}
			break;

		case ePhase.CreateFileError:
			if(!SystemTimer.Instance.IsReset() && !m_msg.IsOn())
			{
				if(IsAbort())
				{
					// エラー終了
					Quit();
				}
				else
				{
					// 再試行
					m_phase = ePhase.StartSaveFile;
					m_retryCnt = 0;
				}
			}
			break;

		case ePhase.End:
			// After the success message is closed, control returns to the settings panel; the
			// panel is deactivated, so Update stops until On resets the phase.
			if(!m_msg.IsOn())
			{
				m_setting.On();
				Off();
				ButtonEnable(true);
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

		// Interactable state is set from GameMode.IsOn() every frame, so it follows GameMode
		// rather than m_enable; m_enable only decides when ButtonEnable(true) runs.
		_ButtonEnable(!GameMode.Instance.IsOn());
	}

	/// <summary>
	/// Printable ASCII from space to tilde, the only characters allowed in password fields.
	/// </summary>
	private static string s_chars = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~";
	/// <summary>
	/// Returns the character if it is in s_chars, otherwise '\0'; for example 'a' passes and a
	/// full-width character is rejected.
	/// </summary>
	public static char MyValidate(char charToValidate)
	{
		if(s_chars.IndexOf(charToValidate) >= 0)
		{
			return charToValidate;
		}
		else
		{
			return '\0';
		}
	}

	/// <summary>
	/// Public and static so AccountInputPanelController2 can derive the same file name from an
	/// entered ID and password.
	/// </summary>
	public static void CallMCF(ref Cryptograph.MStringSet ss, string id, string pass)
	{
		ss.m_f = id;
		ss.m_i = pass;
		MCF(ref ss);
	}

	/// <summary>
	/// Saves the running phase so retry can resume it, and sets m_retry so IsAbort consults the
	/// retry prompt.
	/// </summary>
	private void NotReachable()
	{
		m_rphase = m_phase;
		m_phase = ePhase.NetworkError;
		m_msg.RetryOn("サーバーとの通信ができません\n通信環境を整えてください");
		m_retry = true;
	}

	private void SetCheat()
	{
		m_cheat = true;
		GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
	}

	public void SetNetError( NetError net )
	{
		m_net = net;
	}

	public void SetSetting( SettingPanelController sc )
	{
		m_setting = sc;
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

	/// <summary>
	/// Also enables or disables tab jumping along with the buttons.
	/// </summary>
	private void ButtonEnable( bool e )
	{
		m_enable = e;
		m_tc.EnableJump(e);
		_ButtonEnable(e);

		if(e)
		{
			// カナボタンのテキスト消えるバグへの対策
			m_kana.gameObject.SetActive(false);
			m_kana.gameObject.SetActive(true);
		}
	}

	private void _ButtonEnable( bool e )
	{
		m_returnBtn.interactable = e;
		m_ok.interactable = e;
		m_kana.interactable = e;
	}

	/// <summary>
	/// Buttons are disabled before validation, so every early return leaves them off until the
	/// warning closes and the None phase turns them back on.
	/// </summary>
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
		if(string.IsNullOrEmpty(m_pass.text) || string.IsNullOrEmpty(m_pass2.text))
		{
			m_msg.WOn("パスワードが入力されていません", true, false, string.Empty);
			return;
		}

		// 半角で入力されていたら、全角に変換する
		string str = ZenHan.HanToZen(m_pass.text);

		// The length is checked on the converted string; at least 8 characters are required, with
		// no upper limit in this panel.
		if(str.Length < 8)
		{
			m_msg.WOn("パスワードが短すぎます", true, false, string.Empty);
			return;
		}

		string str2 = ZenHan.HanToZen(m_pass2.text);

		if(str != str2)
		{
			m_msg.WOn("パスワードが一致しません", true, false, string.Empty);
			return;
		}

		// The secret has to be stored before Regist, because the GetFileName phase reads it.
		PlayerData.Instance.SetSecret(str);
		Regist();
    }

	/// <summary>
	/// Starts or restarts registration from the first stage with a zero retry count.
	/// </summary>
	private void Regist()
	{
		m_msg.On("関連付けの準備をしています", false, false, string.Empty);
		m_phase = ePhase.StartRegistUser;
		m_retryCnt = 0;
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

	private void OnKanaClick()
	{
		if(GameMode.Instance.IsFreeze() == true)
		{
			return;
		}

		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
		// The buttons stay disabled until the panel opened here closes and the None phase
		// re-enables them.
		m_msg.Id();
		ButtonEnable(false);
	}

	/// <summary>
	/// Errors not shown as retry prompts always count as abort, so conflict and system errors lead
	/// to Quit.
	/// </summary>
	private bool IsAbort()
	{
		if(m_retry)
		{
			return m_msg.IsAbort();
		}
		return true;
	}

	/// <summary>
	/// A network error shows a retry prompt; a conflict shows nothing while a SystemTimer reset is
	/// pending; anything else shows a warning and later aborts.
	/// </summary>
	private void Error( mBaaSManager.eError err )
	{
		string str = string.Empty;

		if(err == mBaaSManager.eError.Network)
		{
			m_msg.RetryOn("サーバーと通信できません");
			m_retry = true;
			return;
		}
		else
		{
			m_retry = false;
		}

		if(err == mBaaSManager.eError.Conflict)
		{
			if(SystemTimer.Instance.IsReset())
			{
				return;
			}
			str = "同じプレイヤーが別のデバイスでログインしています\nアプリを再起動してください";
		}
		else
		{
			str = "システムエラーが発生しました";
		}

		m_msg.WOn(str, true, false, string.Empty);
	}

	/// <summary>
	/// WaitQuit is terminal, since Update does nothing in that phase.
	/// </summary>
	private void Quit()
	{
		m_phase = ePhase.WaitQuit;
		GameMode.Instance.SetQuitEnd();
	}
}
