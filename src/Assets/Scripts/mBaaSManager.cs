/*
 * Runs NCMB cloud requests one at a time from a persistent singleton and reports each outcome
 * through polling. Every request method refuses to start while a call runs or the lock is held.
 * Otherwise it stamps the start time, sets the status to Exec, starts an asynchronous NCMB call
 * and takes the lock. The callback maps the exception to an eError, clears the timer and stores
 * any result in a shared field. Callers poll IsExec until it is false, then call IsSuccess to read
 * the status and release the lock. InitUser must follow login so that CreateData and CreateFile
 * have their access lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

#pragma warning disable IDE1006 // 命名スタイル
#pragma warning disable IDE0044 // readonly 修飾子を追加する

using NCMB;

// MNMB管理
public class mBaaSManager:MonoBehaviour
{
	[System.Runtime.InteropServices.DllImport("cd")]
	static extern bool IsCheat();


	/// <summary>
	/// エラーステータス
	/// </summary>
	public enum eError
	{
		None =	0,  // 正常に処理できた
		Exec,       //	実行中
		Invalid,	//	無効状態
		Other,
		Network,
		Conflict,   // 同一デバイスのユーザ
		Cloud,      // クラウドエラー
		Id,         // IDが違う
		NoFile,     // ファイルが無い
		Cheat,      // チートモード
	};

	/// <summary>
	/// Target for JsonUtility when parsing script responses; the JSON keys must match the field
	/// names code and s.
	/// </summary>
	[Serializable]
	public class SerializableResult 
	{
		[SerializeField] public int code;
		[SerializeField] public string s;
	}

	/// <summary>
	/// Starts as Exec, so IsExec reports busy and every request is refused until Reset sets it to
	/// None.
	/// </summary>
	private eError m_error = eError.Exec;
	/// <summary>
	/// Set by each request after it starts and cleared only by IsSuccess(true), ExecX's callback or
	/// Reset, so a finished call still blocks new ones until the caller reads its result.
	/// </summary>
	private bool m_lock;
	private NCMBACL m_userAcl = null;
	private NCMBACL m_allAcl = null;

	private List<NCMBObject>		m_objs = null;
	private NCMBObject				m_obj = null;
	private NCMBObject				m_userObj = null;
	private int m_result = -1;
	private string m_resultS;
	private int m_cnt;

	private string					m_id = string.Empty;
	private string					m_displayNameKey = "displayname";
	private string					m_dataKey = "playerData";

	private string					m_userId = string.Empty;
	private string					m_displayName = string.Empty;

	/// <summary>
	/// Realtime stamp of the request in flight, or -1 when idle; IsExec measures the timeout from
	/// it.
	/// </summary>
	private float					m_time = -1;
	private byte[]					m_data;

	public static mBaaSManager		Instance
	{
		get	{	return s_instance;	}
	}

	// シングルトンのインスタンスです
	private static mBaaSManager	s_instance = null;

	private bool					m_debug;
	/// <summary>
	/// Keeps the first instance across scene loads and destroys any later duplicate, so Instance
	/// always points at the survivor.
	/// </summary>
	private void Awake()
	{
		// 無ければ自身をインスタンスとする
		if	(s_instance == null)
		{
			s_instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			// 既にインスタンスがあるので自身を削除する
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Static and sticky: once set, ConvertError reports Conflict for every later call, even a
	/// successful one, until ClearUser or Reset clears it.
	/// </summary>
	private static bool				m_illegalUser = false;

	public static void ClearUser()
	{
		m_illegalUser = false;
	}
	/// <summary>
	/// A null exception means success, unless the sticky illegal-user flag is set. Codes not listed
	/// below, including every transport failure, fall through to Network.
	/// </summary>
	private static eError ConvertError( NCMBException e)
	{
		if	(m_illegalUser)
			return eError.Conflict;
		
		if ( e == null)
			return eError.None;

		if ( e.ErrorCode == NCMBException.DUPPLICATION_ERROR)
			return eError.Conflict;   // 同一デバイスのユーザ

		// An incorrect-header error also sets the sticky flag, so this call and all later ones map
		// to Conflict.
		if ( e.ErrorCode == NCMBException.INCORRECT_HEADER)
			{	m_illegalUser = true; return eError.Conflict;	}   // 同一デバイスのユーザ

		if ( e.ErrorCode == NCMBException.REQUEST_LIMIT_ERROR
		  || e.ErrorCode == NCMBException.REQUEST_OVERLOAD
		  || e.ErrorCode == NCMBException.STORAGE_ERROR
		  || e.ErrorCode == NCMBException.SYSTEM_ERROR) 
			return eError.Cloud;	// クラウドエラー

		if ( e.ErrorCode == NCMBException.INCORRECT_PASSWORD) 
			return eError.Id;

		// These two codes are compared as literal strings and map to NoFile, which IsInvalidFile
		// checks.
		if ( e.ErrorCode == "E404001"
		  || e.ErrorCode == "E404002") 
			return eError.NoFile;

		return eError.Network;
	}

	/// <summary>
	/// ユーザ登録
	/// </summary>
	public bool RegistUser(string userName,string password,string displayName)
	{
		if	(IsExecOrLock())
			return false;

		// Each async request follows this sequence, and the lock is taken after the call starts. A
		// callback that fires at once still leaves the lock held until the caller reads the
		// result.
		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		NCMBUser user = new NCMBUser();
		
		// ユーザー名をセット
		user.UserName = userName;
		user.Password = password;
		user.Add(m_displayNameKey, displayName);

		// データストアへの登録
		user.SignUpAsync((NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		});
		m_lock = true;
		return true;
	}

	/// <summary>
	/// クラウドデータからStringを取り出す
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="key"></param>
	/// <returns></returns>
	public static string GetString(NCMBObject obj,string key)
	{
		// キーがないのは次の場合
		// ・値がセットされていない
		// ・新規作成
		if (obj.ContainsKey(key))
		{
			// Cast directly, so a non-string value stored under the key throws rather than falling
			// back to empty.
			return (string)obj[key] ;
		}
		return string.Empty;
	}
	/// <summary>
	/// クラウドデータからboolを取り出す
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="key"></param>
	/// <param name="defv"></param>
	/// <returns></returns>
	public static bool GetBool(NCMBObject obj,string key,bool defv)
	{
		// キーがないのは次の場合
		// ・値がセットされていない
		// ・新規作成
		if (obj.ContainsKey(key))
		{
			var v = obj[key];
			// Only a real bool or the exact strings "true" and "false" are accepted. "True" or the
			// number 1 both return defv.
			if	(v.GetType() == typeof(bool))
			{
				return (bool)v;
			}
			else
			if	(v.GetType() == typeof(string))
			{
				var s = (string)v;
				if	(s == "true")
					return true;
				else
				if  (s == "false")
					return false;
			}
			return defv;
		}
		return defv;
	}
	/// <summary>
	/// クラウドデータからintを取り出す
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="key"></param>
	/// <param name="defv"></param>
	/// <returns></returns>
	public static int GetInt(NCMBObject obj,string key,int defv)
	{
		// キーがないのは次の場合
		// ・値がセットされていない
		// ・新規作成
		if (obj.ContainsKey(key))
		{
			var v = obj[key];

			// Numbers arrive as double or Int64. A double is truncated toward zero, so 3.9 gives
			// 3.
			if	(v.GetType() == typeof(double))
			{
				return (int)((double)v);
			}
			else
			if	(v.GetType() == typeof(Int64))
			{
				return (int)((Int64)v);
			}
			else
			if	(v.GetType() == typeof(string))
			{
				try
				{
					// An unparsable string such as "12a" makes Convert throw, and the catch
					// returns defv.
					return System.Convert.ToInt32((string)v);
				}
				catch	{}
				return defv;
			}
			else
			{
				Debug.Log("v:"+v.GetType().FullName);
				// Any other type goes through Convert.ToInt32 without a try, so a conversion
				// failure throws to the caller.
				return System.Convert.ToInt32(v);
			}
		}
		return defv;
	}
	/// <summary>
	/// クラウドデータからdoubleを取り出す
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="key"></param>
	/// <param name="defv"></param>
	/// <returns></returns>
	public static double GetDouble(NCMBObject obj,string key,double defv)
	{
		// キーがないのは次の場合
		// ・値がセットされていない
		// ・新規作成
		if (obj.ContainsKey(key))
		{
			var v = obj[key];

			if	(v.GetType() == typeof(Int64))
			{
				return (Int64)v;
			}
			else
			{
				Debug.Log("v:"+v.GetType().FullName);
				return System.Convert.ToDouble(v);
			}
		}
		return defv;
	}
	/// <summary>
	/// クラウドデータからDateTimeを取り出す
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="key"></param>
	/// <param name="defv"></param>
	/// <returns></returns>
	public static DateTime GetTime(NCMBObject obj,string key,DateTime defv)
	{
		// キーがないのは次の場合
		// ・値がセットされていない
		// ・新規作成
		if (obj.ContainsKey(key))
		{
			var v = obj[key];

			if	(v.GetType() == typeof(DateTime))
			{
				var time = (DateTime)v;
				// Rebuilds the value with Kind set to Utc, keeping fields down to milliseconds;
				// sub-millisecond ticks are dropped. Values that are not DateTime return defv.
				return new DateTime(time.Year,time.Month,time.Day,
									time.Hour,time.Minute,time.Second,time.Millisecond,
									DateTimeKind.Utc);
			}
			return defv;
		}
		return defv;
	}
	/// <summary>
	/// ユーザーの表示名を取得
	/// </summary>
	/// <returns></returns>
	public string GetDisplayName()
	{
		return m_displayName;
	}
	/// <summary>
	/// ユーザＩＤを取得
	/// </summary>
	/// <returns></returns>
	public string GetUserID()
	{
		return m_userId;
	}
	/// <summary>
	/// ユーザＩＤを設定
	/// </summary>
	private void SetupUserID()
	{
		// Requires a logged-in user, since it reads NCMBUser.CurrentUser directly.
		m_userId = NCMBUser.CurrentUser.ObjectId;
		m_displayName = GetString(NCMBUser.CurrentUser,m_displayNameKey);
	}

	/// <summary>
	/// 結果を取得
	/// </summary>
	/// <returns></returns>
	public eError GetResult()
	{
		return m_error;
	}
	/// <summary>
	/// 通信中か
	/// </summary>
	/// <returns></returns>
	public bool IsExec(int cnt = -1)
	{
		float time = -1;
		// Once a request has run for Const.mBaaSTimeOut seconds or more, it asks GameMode to quit
		// with the NetTime reason. The timer is then cleared, so that request triggers this only
		// once.
		if	(m_time >= 0)
		{
			time = Time.realtimeSinceStartup - m_time;
			if	(time >= Const.mBaaSTimeOut)
			{
				// ２分間通信中ならクライアント再起動
				GameMode.Instance.SetQuit( GameMode.eQuit.NetTime );
				m_time = -1;
			}
		}
		bool ret = m_error == eError.Exec;
		// Any finished status also clears the timer, so a stale stamp cannot trigger a timeout
		// later.
		if	(!ret)
			m_time = -1;
		return ret;
	}
	/// <summary>
	/// 通信中やロックをかけているか
	/// </summary>
	/// <returns></returns>
	public bool IsLock()
	{
		return m_lock;
	}
	/// <summary>
	/// 通信中）やロックをかけている、
	/// </summary>
	/// <returns></returns>
	public bool IsExecOrLock()
	{
		// The lock is checked first, so a finished but unread request still counts as busy.
		if	(m_lock)
			return true;
		return IsExec(-1);
	}

	/// <summary>
	/// デバッグモードにしたか設定
	/// </summary>
	/// <param name="d"></param>
	public void SetDebug(bool d)
	{
		m_debug = d;
	}

	/// <summary>
	/// 状態を初期化
	/// </summary>
	public void	Reset()
	{
		m_lock = false;
		m_error = eError.None;
		m_illegalUser = false;
		m_time = -1;
	}

	/// <summary>
	/// 成功かどうか
	/// </summary>
	/// <returns></returns>
	public bool IsSuccess(bool unlock = true)
	{
		// Only the releasing call applies debug mode, forcing Network so every read that releases
		// the lock reports failure. Callbacks pass false, so stored results still follow the real
		// outcome.
		if	(unlock)
		{
			m_lock = false;
			if	(m_debug)
				m_error = eError.Network;
		}
		return m_error == eError.None;
	}

	public bool IsInvalidFile()
	{
		return m_error == eError.NoFile;
	}
	/// <summary>
	/// ユーザが正しくログインしているか
	/// </summary>
	/// <returns></returns>
	public bool IsValidUser()
	{
		// False only for Conflict, which covers duplicate and incorrect-header errors and the
		// sticky flag.
		return m_error != eError.Conflict;
	}
	/// <summary>
	/// 無効なユーザであるか
	/// </summary>
	/// <returns></returns>
	public bool IsInvalidUser()
	{
		// Id comes only from an incorrect-password error.
		return m_error == eError.Id;
	}
	/// <summary>
	/// ユーザ情報を初期化
	/// </summary>
	public void InitUser()
	{
		// Run after a successful login: m_id and both access lists are built from the current user
		// and stay null or empty until then.
		SetupUserID();

		m_id = m_userId;

		// ユーザデータ使用ならACLは
		// 自分とAdmin以外アクセスさせない
		m_userAcl = new NCMBACL();
		// Private data: no public access, the Admin role may read but not write, and only the
		// owner reads and writes.
		m_userAcl.PublicReadAccess = false;
		m_userAcl.PublicWriteAccess = false;
		m_userAcl.SetRoleWriteAccess("Admin", false);
		m_userAcl.SetRoleReadAccess("Admin", true);
		m_userAcl.SetReadAccess(m_userId, true);
		m_userAcl.SetWriteAccess(m_userId, true);

		// 共通データ使用のACLは
		// Adminは全て有効で、他は自分しかwriteできない
		m_allAcl = new NCMBACL();
		// Shared data: anyone may read, while only the Admin role and the owner may write.
		m_allAcl.PublicWriteAccess = false;
		m_allAcl.PublicReadAccess = true;
		m_allAcl.SetRoleWriteAccess("Admin", true);
		m_allAcl.SetRoleReadAccess("Admin", true);
		m_allAcl.SetReadAccess(m_userId, true);
		m_allAcl.SetWriteAccess(m_userId, true);
	}
	/// <summary>
	/// ユーザのログイン
	/// </summary>
	/// <param name="userName"></param>
	/// <param name="password"></param>
	/// <returns></returns>
	public bool LogIn(string userName,string password)
	{
		if	(IsExecOrLock())
			return false;

		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		// ログイン処理
		NCMBUser.LogInAsync(userName, password,(NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		});
		m_lock = true;
		return true;
	}
	/// <summary>
	/// ログアウト（キャッシュから削除）
	/// </summary>
	public bool LogOut()
	{
		// Unlike the other requests, this neither takes the lock nor waits for the async result;
		// the status is None immediately.
		if	(IsExecOrLock())
			return false;
		m_error = eError.None;
		m_time = -1;
		// ログアウト（キャッシュから削除）
		NCMBUser.LogOutAsync();
		return true;
	}

	/// <summary>
	/// データ作成
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public NCMBObject CreateData(string name,bool all)
	{
		// データのインスタンスを作る
	    NCMBObject	data = new NCMBObject(name);

		// Stamps the owner id under PlayerData's id key, so FindDataWithId can later find the row
		// by m_id.
		data.ACL = all ? m_allAcl : m_userAcl;

		// ユーザＩＤの項目はつくる
		data[PlayerData.Instance.GetIdKey()] = m_id;
		return data;
	}
	/// <summary>
	/// データ作成
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public NCMBObject CreateData(string name)
	{
		// データのインスタンスを作る
	    NCMBObject	data = new NCMBObject(name);
		data.ACL = m_userAcl;
		return data;
	}

	/// <summary>
	/// データを保存する
	/// </summary>
	/// <param name="obj"></param>
	/// <returns></returns>
	public bool SaveData(NCMBObject obj)
	{
		if	(IsExecOrLock())
			return false;

		// When the native check reports true, nothing is sent. The status becomes Cheat without a
		// lock, so IsExec is false at once and IsSuccess returns false.
		if	(IsCheat())
		{
			m_error = eError.Cheat;
			m_time = -1;
			return true;
		}

		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		// DBに保存
	    obj.SaveAsync((NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		    // The saved object is kept on success for GetData(); on failure m_obj becomes null.
		    if	(IsSuccess(false))
				m_obj = obj;
			else
				m_obj = null;
		});
		m_lock = true;
		return true;
	}
	/// <summary>
	/// データを消す
	/// </summary>
	/// <param name="obj"></param>
	/// <returns></returns>
	public bool DeleteData(NCMBObject obj)
	{
		if	(IsExecOrLock())
			return false;
		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		// DBから削除
	    obj.DeleteAsync((NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		});
		m_lock = true;
		return true;
	}
	public bool CountData(string name,string key,int v)
	{
		if	(IsExecOrLock())
			return false;
		m_time = Time.realtimeSinceStartup;

		m_error = eError.Exec;
		NCMBQuery<NCMBObject> query = new NCMBQuery<NCMBObject>(name);
		
		// 指定したフィールドの値がvより大きいものを取得する条件を指定
		if	(!string.IsNullOrEmpty(key))
			query.WhereGreaterThan(key, v);
		
		// データストアの検索
	    query.CountAsync((int count,NCMBException e) =>{
			m_error = ConvertError(e);
			m_time = -1;
		    if	(IsSuccess(false))
			{
				// On failure m_cnt keeps the previous count, so callers must check IsSuccess
				// before GetCount.
				m_cnt = count;
			}
	    });
		m_lock = true;
		return true;
	}

	public int GetCount() { return m_cnt; }

	/// <summary>
	/// ユーザＩＤに対応するデータを探す
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public bool FindDataWithId(string name)
	{
		if	(IsExecOrLock())
			return false;
		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		NCMBQuery<NCMBObject>	query = new NCMBQuery<NCMBObject>(name);
		// Matches rows stamped by CreateData with this user's id, capped at Const.QueryLimit
		// results.
		query.WhereEqualTo( PlayerData.Instance.GetIdKey(), m_id);
		query.Limit = Const.QueryLimit;
	    query.FindAsync ((List<NCMBObject> objList ,NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		    if	(IsSuccess(false))
			    m_objs = objList;
		    else
				m_objs = null;
	    });
		m_lock = true;
		return true;
	} 
	/// <summary>
	/// 指定フィールドと対応するデータを探す
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public bool FindData(string name,string key,int v)
	{
		if	(IsExecOrLock())
			return false;
		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		NCMBQuery<NCMBObject>	query = new NCMBQuery<NCMBObject>(name);
		// An empty key applies no filter, so the first Const.QueryLimit rows of the class are
		// returned.
		if	(!string.IsNullOrEmpty(key))
			query.WhereEqualTo( key, v);
		query.Limit = Const.QueryLimit;
	    query.FindAsync ((List<NCMBObject> objList ,NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		    if	(IsSuccess(false))
			    m_objs = objList;
		    else
				m_objs = null;
	    });
		m_lock = true;
		return true;
	} 
	/// <summary>
	/// 指定フィールドと対応するデータを探す
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public bool FindData(string name,string key,string v)
	{
		if	(IsExecOrLock())
			return false;
		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		NCMBQuery<NCMBObject>	query = new NCMBQuery<NCMBObject>(name);
		if	(!string.IsNullOrEmpty(key))
			query.WhereEqualTo( key, v);
		query.Limit = Const.QueryLimit;
	    query.FindAsync ((List<NCMBObject> objList ,NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		    if	(IsSuccess(false))
			    m_objs = objList;
		    else
				m_objs = null;
	    });
		m_lock = true;
		return true;
	}

	/// <summary>
	/// データを取得する
	/// </summary>
	/// <param name="name"></param>
	/// <param name="key"></param>
	/// <returns></returns>
	public bool GetData(string name,string key)
	{
		if	(IsExecOrLock())
			return false;
		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		NCMBObject obj = new NCMBObject(name);
		// Fetches a single row by its objectId; the name key refers to an objectId, not a field.
		obj.ObjectId = key;
		// DBにアクセス
		obj.FetchAsync((NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		    if	(IsSuccess(false))
				m_obj = obj;
			else
				m_obj = null;
		});
		m_lock = true;
		return true;
	}
	/// <summary>
	/// ユーザデータを取得する
	/// </summary>
	/// <returns></returns>
	public NCMBObject GetUserObject()
	{
		return m_userObj;
	}
	/// <summary>
	/// ユーザデータを設定する
	/// </summary>
	/// <param name="obj"></param>
	/// <returns></returns>
	public void SetUserObject(NCMBObject obj)
	{
		m_userObj = obj;
		// Also hands the objectId to PlayerData, so obj must not be null.
		PlayerData.Instance.SetUserObject( m_userObj.ObjectId );
	}
	/// <summary>
	/// プレイヤヤの情報が入っていいるデータのＩＤを入れる
	/// </summary>
	/// <param name="obj"></param>
	public bool SetPlayerData( NCMBObject obj)
	{
		if	(IsExecOrLock())
			return false;

		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		NCMBUser	user = NCMBUser.CurrentUser;
		// Links the current user to the player-data row by its objectId; GetLinkKey reads it back,
		// or returns empty if it is unset.
		user[m_dataKey] = obj.ObjectId;

		// ユーザー情報を更新
		user.SaveAsync((NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		});
		m_lock = true;
		return true;
	}
	/// <summary>
	/// プレイヤヤの情報が入っていいるデータのＩＤを取得する
	/// </summary>
	public string GetLinkKey()
	{
		return GetString(NCMBUser.CurrentUser,m_dataKey);
	}

	/// <summary>
	/// データを取得する
	/// </summary>
	/// <returns></returns>
	public NCMBObject GetData()
	{
		return m_obj;
	}
	/// <summary>
	/// データ群を取得する
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public bool GetObjects(string name,int lim = Const.QueryLimit,int skip = 0)
	{
		if	(IsExecOrLock())
			return false;
		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		NCMBQuery<NCMBObject>	query = new NCMBQuery<NCMBObject>(name);
		// Paging: skip 100 with lim 50 returns the 101st to 150th matching rows.
		query.Skip = skip;
		query.Limit = lim;
	    query.FindAsync ((List<NCMBObject> objList ,NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		    if	(IsSuccess(false))
			    m_objs = objList;
		    else
				m_objs = null;
	    });
		m_lock = true;
		return true;
	}
	/// <summary>
	/// 降順で得る
	/// </summary>
	/// <param name="name"></param>
	/// <param name="lim"></param>
	/// <returns></returns>
	public bool GetObjectsDescending(string name,int lim,string field)
	{
		if	(IsExecOrLock())
			return false;
		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		NCMBQuery<NCMBObject>	query = new NCMBQuery<NCMBObject>(name);
		// Sorted by field from high to low and cut to lim rows, which gives the top entries.
		query.OrderByDescending(field);
		query.Limit = lim;
	    query.FindAsync ((List<NCMBObject> objList ,NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		    if	(IsSuccess(false))
			    m_objs = objList;
		    else
				m_objs = null;
	    });
		m_lock = true;
		return true;
	}

	/// <summary>
	/// データ群を取得
	/// </summary>
	/// <returns></returns>
	public List<NCMBObject> GetObjects()
	{
		return m_objs;
	}

	/// <summary>
	/// 最初のデータを取得
	/// </summary>
	/// <returns></returns>
	public NCMBObject GetFirstObject()
	{
		// Returns null both before any successful query and when the query matched nothing.
		if	(m_objs == null)
			return null;
		
		if	(m_objs.Count > 0)
			return m_objs[0];
		return null;
	}

	/// <summary>
	/// スクリプト実行
	/// </summary>
	/// <param name="en"></param>
	/// <param name="ty"></param>
	/// <param name="query"></param>
	/// <returns></returns>
	public bool Exec(string en,NCMBScript.MethodType ty,Dictionary<string,object>query)
	{
		if	(IsExecOrLock())
			return false;
		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		var script = new NCMBScript(en,ty);
		script.ExecuteAsync(null, null,query,(byte[] result, NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		    if	(IsSuccess(false))
			{
				// The response bytes are decoded as ASCII and parsed as JSON into a code and a
				// string. On failure the result becomes -1 and empty.
				var s = System.Text.Encoding.ASCII.GetString(result);
				var serializedObj = JsonUtility.FromJson<SerializableResult>(s);
				m_result = serializedObj.code;
				m_resultS = serializedObj.s;
			}
			else
			{
				m_result = -1;
				m_resultS = string.Empty;
			}
		});
		m_lock = true;
		return true;
	}

	/// <summary>
	/// スクリプト実行
	/// </summary>
	/// <param name="en"></param>
	/// <param name="ty"></param>
	/// <param name="query"></param>
	/// <returns></returns>
	public bool ExecX(string en,NCMBScript.MethodType ty,Dictionary<string,object>query)
	{
		if	(IsExecOrLock())
			return false;
		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		var script = new NCMBScript(en,ty);
		script.ExecuteAsync(null, null,query,(byte[] result, NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		    // Unlike Exec, this releases the lock inside the callback itself, so the caller only
		    // needs to poll IsExec. Debug mode here forces the failure branch.
		    if	(IsSuccess(true))
			{
				var s = System.Text.Encoding.ASCII.GetString(result);
				var serializedObj = JsonUtility.FromJson<SerializableResult>(s);
				m_result = serializedObj.code;
				m_resultS = serializedObj.s;
			}
			else
			{
				m_result = -1;
				m_resultS = string.Empty;
			}
		});
		m_lock = true;
		return true;
	}

	/// <summary>
	/// Returns -1 with an empty or null string until a script call succeeds.
	/// </summary>
	public int GetExecResult(out string s)
	{
		s = m_resultS;
		return m_result;
	}

	private static System.Text.StringBuilder	s_sb = new System.Text.StringBuilder(128);
	private static string s_allCode = "0123456789abcdefghijklmnopqrstuvwxABCDEFGHJKLMNOPQRSTUVWXYZ";
	private static System.Security.Cryptography.RandomNumberGenerator s_rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
	private static byte[] s_rngBuf = new byte[4];

	/// <summary>
	/// パスワード発行
	/// </summary>
	/// <returns></returns>
	public static string GeneratePass(int cnt)
	{
		// Shares static buffers across calls, so the builder is cleared first and each call
		// returns a fresh string.
		s_sb.Length = 0;
		for	(int i = 0;i < cnt;i++)
		{
			int max = s_allCode.Length;
			s_rng.GetBytes(s_rngBuf);
			// Each character index is a random 32-bit value modulo the alphabet length. With the
			// 59-character alphabet, a draw of 125 picks index 7.
			int ii = (int)(BitConverter.ToUInt32(s_rngBuf,0) % (uint)max);
			s_sb.Append( s_allCode.Substring(ii,1));
		}

		return s_sb.ToString();
	}
	/// <summary>
	/// 通信の可否
	/// </summary>
	/// <returns></returns>
	public static bool Reachable()
	{
		return Application.internetReachability != NetworkReachability.NotReachable;
	}


	public bool CreateFile(string name,byte[] data)
	{
		if	(IsExecOrLock())
			return false;
		
		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		NCMBFile file = new NCMBFile(name,data);
		// 共有用アクセス権を付与
		file.ACL = m_allAcl;
		// 保存を実行
		file.SaveAsync((NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
	    });
		m_lock = true;
		return true;
	}


	public bool GetFile(string name)
	{
		if	(IsExecOrLock())
			return false;
		
		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		var file = new NCMBFile(name);
		file.FetchAsync((byte[] fileData, NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
		    if	(IsSuccess(false))
			    m_data = fileData;
		    else
				m_data = null;
		});
		m_lock = true;
		return true;
	}
	public byte[] GetFileData()
	{
		return m_data;
	}
	public bool DeleteFile(string name)
	{
		if	(IsExecOrLock())
			return false;
		
		m_time = Time.realtimeSinceStartup;
		m_error = eError.Exec;
		var file = new NCMBFile(name);
		file.DeleteAsync((NCMBException e) => {
			m_error = ConvertError(e);
			m_time = -1;
	    });
		m_lock = true;
		return true;
	}
}
