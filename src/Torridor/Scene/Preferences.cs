/*
 * Single kept instance that stores the login name, password, enable flag and AI switch in
 * PlayerPrefs. It also stores a SHA-256 check value over the name, password and flag, so Read can
 * tell when those values were edited. Read runs in the kept instance's Start and also loads the
 * sound settings; Save writes everything, including the sound settings, and then flushes
 * PlayerPrefs. SetSignIn writes straight to PlayerPrefs, so the fields in memory change only at
 * the next Read.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

//	端末に保存する設定
//	ログイン名・パスワード、引き継ぎ用サインイン、アリーナAIの切替を PlayerPrefs に保存する
//	サウンド設定の保存・読み込みもここから行う
public class Preferences : MonoBehaviour {
	private const string c_keyName = "PrefsName";
	private const string c_keyPass = "PrefsPass";
	private const string c_keyEnable = "PrefsEnable";
	private const string c_keyAi = "PrefsAi";
	private const string c_keyCheck = "PrefsCheck";
	private const char c_separator = ':';

	private string	m_name = string.Empty;
	private string	m_password = string.Empty;
	private bool	m_enable = false;		//	ゲーム開始まで進んだ記録か
	private bool	m_ai = true;			//	アリーナAI
	private bool	m_exist = false;		//	保存データあり
	private bool	m_tamper = false;		//	保存データが書き換えられている

	private static Preferences s_instance = null;

	public static Preferences Instance {
		get {
			return s_instance;
		}
	}

	void Awake() {
		if (s_instance == null) {
			s_instance = this;
			DontDestroyOnLoad(gameObject);
		} else {
			Destroy(gameObject);
		}
	}

	void Start() {
		if (s_instance == this) {
			Read();
		}
	}

	//	保存データを読み込む
	public void Read() {
		// Any one of the name, password or check keys counts as saved data. The enable and AI keys
		// alone do not.
		m_exist = PlayerPrefs.HasKey(c_keyName) || PlayerPrefs.HasKey(c_keyPass) || PlayerPrefs.HasKey(c_keyCheck);
		string name = PlayerPrefs.GetString(c_keyName, string.Empty);
		string pass = PlayerPrefs.GetString(c_keyPass, string.Empty);
		bool enable = PlayerPrefs.GetInt(c_keyEnable, 0) != 0;
		// The AI switch defaults to on when its key is missing.
		m_ai = PlayerPrefs.GetInt(c_keyAi, 1) != 0;

		// For example, changing PrefsEnable from 0 to 1 without updating PrefsCheck makes the hash
		// differ. The credentials are then dropped, but the AI setting is kept.
		m_tamper = m_exist && (PlayerPrefs.GetString(c_keyCheck, string.Empty) != MakeCheck(name, pass, enable));
		if (m_tamper) {
			m_name = string.Empty;
			m_password = string.Empty;
			m_enable = false;
		} else {
			m_name = name;
			m_password = pass;
			m_enable = enable;
		}

		SoundManager.LoadPrefs();
	}

	//	保存する（失敗したらfalse）
	public bool Save() {
		try {
			// If both the name and the password are empty, Write deletes the stored keys instead
			// of writing them.
			Write(m_name, m_password, m_enable);
			PlayerPrefs.SetInt(c_keyAi, m_ai ? 1 : 0);
			SoundManager.SavePrefs();
			PlayerPrefs.Save();
		} catch (Exception e) {
			Debug.LogWarning("Preferences.Save: " + e.Message);
			return false;
		}
		return true;
	}

	public string GetName() {
		return m_name;
	}

	public string GetPassword() {
		return m_password;
	}

	//	名前がない時の状態
	//	true:初回起動、false:保存データ異常（first=trueは改竄、falseは破損）
	public bool IsOK(out bool first) {
		// Tampered data returns false with first set to true. An enable flag, or a stored password
		// without a name, returns false with first set to false. Anything else counts as a first
		// launch and returns true.
		first = false;
		if (m_tamper) {
			first = true;
			return false;
		}
		if (m_enable || (m_exist && !string.IsNullOrEmpty(m_password))) {
			//	ゲームまで進んだ記録があるのに名前がない
			return false;
		}
		return true;
	}

	//	ログイン名とパスワードを設定して保存する（失敗したらfalse）
	public bool Set(string name, string pass) {
		m_name = name;
		m_password = pass;
		m_enable = false;
		m_exist = true;
		// Clears the tamper flag, so IsOK stops reporting the old edit.
		m_tamper = false;
		return Save();
	}

	//	ログイン情報を初期化する
	public void Reset(bool save) {
		m_name = string.Empty;
		m_password = string.Empty;
		m_enable = false;
		m_tamper = false;
		m_exist = false;
		if (save) {
			// With save set to false, only memory is cleared; the stored keys stay, and the next
			// Read restores them.
			Write(string.Empty, string.Empty, false);
			PlayerPrefs.Save();
		}
	}

	//	ゲーム開始まで進んだログイン情報を有効にする
	public void Enable() {
		// Runs at most once per login, and only when a name is set.
		if (!m_enable && !string.IsNullOrEmpty(m_name)) {
			m_enable = true;
			m_exist = true;
			Save();
		}
	}

	//	引き継ぎ用サインイン（ログイン名とパスワード）
	public string GetSignIn() {
		if (string.IsNullOrEmpty(m_name) || string.IsNullOrEmpty(m_password)) {
			return string.Empty;
		}
		// For example, name "abc" and password "xyz" give "abc:xyz".
		return m_name + c_separator + m_password;
	}

	//	引き継いだサインインを保存する（Read()で反映、失敗したらfalse）
	public bool SetSignIn(string s) {
		if (string.IsNullOrEmpty(s)) {
			return false;
		}
		int idx = s.IndexOf(c_separator);
		// There must be at least one character on each side of the separator, so ":x" and "x:" are
		// refused. The split is at the first colon, so "a:b:c" gives the name "a" and the password
		// "b:c".
		if (idx <= 0 || idx >= s.Length - 1) {
			return false;
		}
		try {
			// The enable flag is stored as true.
			Write(s.Substring(0, idx), s.Substring(idx + 1), true);
			PlayerPrefs.Save();
		} catch (Exception e) {
			Debug.LogWarning("Preferences.SetSignIn: " + e.Message);
			return false;
		}
		return true;
	}

	public bool IsEnableAi() {
		return m_ai;
	}

	public void SetEnableAi(bool e) {
		m_ai = e;
		Save();
	}

	private void Write(string name, string pass, bool enable) {
		// Deletes four keys. The AI key is left untouched.
		if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(pass)) {
			PlayerPrefs.DeleteKey(c_keyName);
			PlayerPrefs.DeleteKey(c_keyPass);
			PlayerPrefs.DeleteKey(c_keyEnable);
			PlayerPrefs.DeleteKey(c_keyCheck);
			return;
		}
		PlayerPrefs.SetString(c_keyName, name);
		PlayerPrefs.SetString(c_keyPass, pass);
		PlayerPrefs.SetInt(c_keyEnable, enable ? 1 : 0);
		PlayerPrefs.SetString(c_keyCheck, MakeCheck(name, pass, enable));
	}

	//	改竄チェック用の値
	private static string MakeCheck(string name, string pass, bool enable) {
		// For example, name "a", password "b" and enable true are hashed as the UTF-8 bytes of
		// "Prefs/a/b/1".
		string s = "Prefs/" + name + "/" + pass + "/" + (enable ? "1" : "0");
		SHA256 sha = SHA256.Create();
		byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(s));
		return Convert.ToBase64String(h);
	}
}
