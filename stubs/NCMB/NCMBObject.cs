// Stand-in for the NCMB (NIFCLOUD mobile backend) Unity SDK: data-store objects, users, files and
// access control lists, with the members src calls. Values read back from the stand-in server are
// typed as the SDK types them from JSON (Int64, double, string, bool, ArrayList, DateTime).
// GetDate() is the patched SDK's extra: the Date header of the last response (the server's clock).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using NCMB.Internal;

namespace NCMB
{
	public class NCMBObject
	{
		// サーバーが管理するキー (フィールドとしては見せない)
		private static readonly string[] s_reserved = { "objectId", "acl", "password", "sessionToken" };

		private readonly Dictionary<string, object> m_fields = new Dictionary<string, object>();
		private readonly HashSet<string> m_dirty = new HashSet<string>();	// 未送信の変更キー
		private readonly string m_className;
		private string[] m_date;

		public string ObjectId { get; set; }
		public NCMBACL ACL { get; set; }

		public NCMBObject(string className)
		{
			m_className = className;
		}

		public object this[string key]
		{
			get { return m_fields[key]; }
			set
			{
				m_fields[key] = value;
				m_dirty.Add(key);
			}
		}

		public bool ContainsKey(string key)
		{
			return m_fields.ContainsKey(key);
		}

		public void Add(string key, object value)
		{
			if (m_fields.ContainsKey(key))
				throw new ArgumentException("Key already exists: " + key);
			this[key] = value;
		}

		public void Remove(string key)
		{
			m_fields.Remove(key);
			m_dirty.Add(key);
		}

		public void AddToList(string key, object value)
		{
			// The item is appended to the local list, and the whole list is later sent as the
			// field's new value; the SDK instead sends an add operation that the server applies to
			// the list it already holds.
			object list;
			if (!m_fields.TryGetValue(key, out list) || list == null)
				list = new ArrayList();
			((IList)list).Add(value);
			this[key] = list;
		}

		public string[] GetDate()
		{
			return m_date;
		}

		// ObjectId が無ければ登録、あれば変更したキーだけを更新
		public virtual void SaveAsync(NCMBCallback callback)
		{
			string className = m_className, id = ObjectId;
			JsonNode acl = ACL != null ? ACL.ToJson() : null;
			var sent = new List<string>(m_dirty);
			JsonObject fields = TakeFields(id == null);
			NCMBServer.Send(NCMBUser.Session,
				(store, uid) => id == null ? store.Insert(className, fields, acl) : store.Update(className, id, fields, acl, uid),
				(result, e) => {
					if (e != null)
						m_dirty.UnionWith(sent);	// 送れなかった変更は次の保存で送る
					Done(result as JsonObject, false, e, callback);
				});
		}

		public virtual void FetchAsync(NCMBCallback callback)
		{
			string className = m_className, id = ObjectId;
			NCMBServer.Send(NCMBUser.Session,
				(store, uid) => store.Fetch(className, id, uid),
				(result, e) => Done(result as JsonObject, true, e, callback));
		}

		public virtual void DeleteAsync(NCMBCallback callback)
		{
			string className = m_className, id = ObjectId;
			NCMBServer.Send(NCMBUser.Session,
				(store, uid) => { store.Delete(className, id, uid); return null; },
				(result, e) => Done(null, false, e, callback));
		}

		// 送る値を JSON にする (この時点の写し); 削除したキーは Delete 操作
		internal virtual JsonObject TakeFields(bool all)
		{
			var fields = new JsonObject();
			foreach (string key in all ? new List<string>(m_fields.Keys) : new List<string>(m_dirty)) {
				object value;
				if (m_fields.TryGetValue(key, out value))
					fields[key] = NCMBServer.ToJson(value);
				else if (!all)
					fields[key] = new JsonObject { ["__op"] = "Delete" };
			}
			m_dirty.Clear();
			return fields;
		}

		// 応答: Date ヘッダを記録し、返った行で値を JSON の型に置き換える (応答待ちの間に変えたキーは残す)
		internal void Done(JsonObject row, bool replace, NCMBException e, NCMBCallback callback)
		{
			if (e == null && row != null)
				Loaded(row, replace);
			else
				m_date = NCMBServer.DateHeader();
			if (callback != null)
				callback(e);
		}

		internal void Loaded(JsonObject row, bool replace)
		{
			m_date = NCMBServer.DateHeader();
			if (replace)
				m_dirty.Clear();
			ObjectId = (string)row["objectId"];
			ACL = NCMBACL.FromJson(row["acl"]);
			foreach (string key in new List<string>(m_fields.Keys)) {
				if (!m_dirty.Contains(key) && !row.ContainsKey(key))
					m_fields.Remove(key);
			}
			foreach (KeyValuePair<string, JsonNode> kv in row) {
				if (Array.IndexOf(s_reserved, kv.Key) < 0 && !m_dirty.Contains(kv.Key))
					m_fields[kv.Key] = NCMBServer.ToValue(kv.Value);
			}
		}
	}

	// 会員: 登録・ログイン・ログアウト・ログイン中の会員 (セッションは新しいログインで古いものが無効になる)
	public class NCMBUser : NCMBObject
	{
		// 端末 (persistentDataPath) ごとのログイン中の会員
		private static readonly Dictionary<string, NCMBUser> s_current = new Dictionary<string, NCMBUser>();
		private string m_session;
		private string m_password;

		public NCMBUser() : base(NCMBStore.UserClass) {}

		public static NCMBUser CurrentUser
		{
			// The logged-in user is kept only in this static dictionary, so it is lost when the
			// process ends; the SDK writes the current user to a file and restores it on the next
			// start.
			get { return s_current.GetValueOrDefault(UnityEngine.Application.persistentDataPath); }
		}

		internal static string Session
		{
			get { return CurrentUser != null ? CurrentUser.m_session : null; }
		}

		public string UserName
		{
			get { return ContainsKey("userName") ? (string)this["userName"] : null; }
			set { this["userName"] = value; }
		}

		public string Password
		{
			set { m_password = value; }
		}

		public void SignUpAsync(NCMBCallback callback)
		{
			JsonObject fields = TakeFields(true);
			NCMBServer.Send(null,
				(store, uid) => store.SignUp(fields),
				(result, e) => {
					if (e == null) {
						m_session = (string)((JsonObject)result)["sessionToken"];
						s_current[UnityEngine.Application.persistentDataPath] = this;
					}
					Done(result as JsonObject, true, e, callback);
				});
		}

		public override void SaveAsync(NCMBCallback callback)
		{
			if (ObjectId == null)
				SignUpAsync(callback);
			else
				base.SaveAsync(callback);
		}

		public static void LogInAsync(string userName, string password, NCMBCallback callback)
		{
			NCMBServer.Send(null,
				(store, uid) => store.LogIn(userName, password),
				(result, e) => {
					NCMBUser user = new NCMBUser();
					if (e == null) {
						user.m_session = (string)((JsonObject)result)["sessionToken"];
						s_current[UnityEngine.Application.persistentDataPath] = user;
					}
					user.Done(result as JsonObject, true, e, callback);
				});
		}

		public static void LogOutAsync()
		{
			string session = Session;
			s_current.Remove(UnityEngine.Application.persistentDataPath);
			if (session != null)
				NCMBServer.Send(null, (store, uid) => { store.LogOut(session); return null; }, null);
		}

		internal override JsonObject TakeFields(bool all)
		{
			JsonObject fields = base.TakeFields(all);
			if (m_password != null)
				fields["password"] = m_password;
			m_password = null;
			return fields;
		}
	}

	// ファイルストア: 名前で引くバイト列と ACL
	public class NCMBFile : NCMBObject
	{
		private readonly string m_fileName;
		private byte[] m_fileData;

		public NCMBFile(string fileName) : base("file")
		{
			m_fileName = fileName;
		}

		public NCMBFile(string fileName, byte[] fileData) : this(fileName)
		{
			m_fileData = fileData;
		}

		public override void SaveAsync(NCMBCallback callback)
		{
			string name = m_fileName;
			string data = Convert.ToBase64String(m_fileData ?? new byte[0]);
			JsonNode acl = ACL != null ? ACL.ToJson() : null;
			NCMBServer.Send(NCMBUser.Session,
				(store, uid) => { store.SaveFile(name, data, acl); return null; },
				(result, e) => Done(null, false, e, callback));
		}

		public void FetchAsync(NCMBGetFileCallback callback)
		{
			string name = m_fileName;
			NCMBServer.Send(NCMBUser.Session,
				(store, uid) => store.FetchFile(name, uid),
				(result, e) => {
					if (e == null)
						m_fileData = Convert.FromBase64String((string)result);
					Done(null, false, e, null);
					if (callback != null)
						callback(e == null ? m_fileData : null, e);
				});
		}

		public override void FetchAsync(NCMBCallback callback)
		{
			FetchAsync((byte[] data, NCMBException e) => {
				if (callback != null)
					callback(e);
			});
		}

		public override void DeleteAsync(NCMBCallback callback)
		{
			string name = m_fileName;
			NCMBServer.Send(NCMBUser.Session,
				(store, uid) => { store.DeleteFile(name, uid); return null; },
				(result, e) => Done(null, false, e, callback));
		}
	}

	// アクセス権: "*" (全員)、会員の objectId、"role:名前" ごとの read/write
	public class NCMBACL
	{
		private readonly SortedDictionary<string, bool[]> m_grants = new SortedDictionary<string, bool[]>(StringComparer.Ordinal);

		public bool PublicReadAccess
		{
			get { return Get("*", 0); }
			set { Set("*", 0, value); }
		}

		public bool PublicWriteAccess
		{
			get { return Get("*", 1); }
			set { Set("*", 1, value); }
		}

		public void SetReadAccess(string objectId, bool allowed)		{ Set(objectId, 0, allowed); }
		public void SetWriteAccess(string objectId, bool allowed)		{ Set(objectId, 1, allowed); }
		public void SetRoleReadAccess(string roleName, bool allowed)	{ Set("role:" + roleName, 0, allowed); }
		public void SetRoleWriteAccess(string roleName, bool allowed)	{ Set("role:" + roleName, 1, allowed); }

		private bool Get(string key, int right)
		{
			bool[] g;
			return m_grants.TryGetValue(key, out g) && g[right];
		}

		private void Set(string key, int right, bool allowed)
		{
			bool[] g;
			if (!m_grants.TryGetValue(key, out g))
				m_grants[key] = g = new bool[2];
			g[right] = allowed;
		}

		internal JsonObject ToJson()
		{
			var acl = new JsonObject();
			foreach (KeyValuePair<string, bool[]> kv in m_grants) {
				var entry = new JsonObject();
				if (kv.Value[0])
					entry["read"] = true;
				if (kv.Value[1])
					entry["write"] = true;
				if (entry.Count > 0)
					acl[kv.Key] = entry;
			}
			return acl;
		}

		internal static NCMBACL FromJson(JsonNode node)
		{
			if (!(node is JsonObject obj))
				return null;
			var acl = new NCMBACL();
			foreach (KeyValuePair<string, JsonNode> kv in obj) {
				acl.Set(kv.Key, 0, NCMBStore.Grants(kv.Value, "read"));
				acl.Set(kv.Key, 1, NCMBStore.Grants(kv.Value, "write"));
			}
			return acl;
		}
	}
}
