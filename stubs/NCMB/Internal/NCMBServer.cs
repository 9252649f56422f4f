// Stand-in for the NCMB backend (NIFCLOUD mobile backend): the in-process server behind the SDK
// stand-in. Its data store (objects by class, users with sessions, files) is a JSON file in a place of
// its own that every device started on this machine shares, <Folder>/NCMB.json, read at each request and
// written after a change; a new file starts from stubs/NCMB/seed.json, the server's admin data. Requests
// run and answer on a later frame (NCMBDispatcher). The server's clock is the wall clock at the device's
// start, advanced by the engine's unscaled time (Time.realtimeSinceStartup), plus TimeOffset.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace NCMB.Internal
{
	public static class NCMBServer
	{
		// サーバー時計のずれ (試験で別の日に移るとき)
		public static TimeSpan TimeOffset = TimeSpan.Zero;

		// 端末の起動時 (エンジンの時間 0) の実時刻: 起動後の最初の要求で決まる (NCMBDispatcher)
		internal static DateTime s_start = DateTime.UtcNow;

		public static DateTime Now
		{
			get { return s_start + TimeSpan.FromSeconds(Time.realtimeSinceStartup) + TimeOffset; }
		}

		// サーバーのデータの置き場所 (この機械の端末すべてが使う)。ホストや試験は自分のフォルダーを指せる
		public static string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "haniworld-ncmb");

		public static string DataFile
		{
			get { return Path.Combine(Folder, "NCMB.json"); }
		}

		// 管理画面: 行を追加 (objectId が無い・見つからない) または値を上書きし、objectId を返す。管理データは誰でも読める
		public static string PutAdminObject(string className, string objectId, IDictionary<string, object> fields)
		{
			NCMBStore store = NCMBStore.Open();
			string id = store.PutAdmin(className, objectId, (JsonObject)ToJson(fields));
			store.Save();
			return id;
		}

		internal static string[] DateHeader()
		{
			return new[] { Now.ToString("r", CultureInfo.InvariantCulture) };
		}

		// 要求: 次のフレーム以降にサーバーで op を実行し、done に結果かエラーを渡す
		internal static void Send(string session, Func<NCMBStore, string, object> op, Action<object, NCMBException> done)
		{
			NCMBDispatcher.Post(delegate {
				object result = null;
				NCMBException error = null;
				try {
					NCMBStore store = NCMBStore.Open();
					result = op(store, store.UserOf(session));
					store.Save();
				} catch (NCMBException e) {
					error = e;
				} catch (Exception e) {
					Debug.LogException(e);
					error = new NCMBException(NCMBException.SYSTEM_ERROR, e.Message);
				}
				if (done != null)
					done(result, error);
			});
		}

		// 値 → JSON (SDK が送る形; 日付は {"__type":"Date","iso":...})。読み直して JSON を通した値にする
		internal static JsonNode ToJson(object value)
		{
			JsonNode node = Build(value);
			return node == null ? null : JsonNode.Parse(node.ToJsonString());
		}

		private static JsonNode Build(object value)
		{
			switch (value) {
			case null:					return null;
			case JsonNode n:			return n.DeepClone();
			case string s:				return JsonValue.Create(s);
			case bool b:				return JsonValue.Create(b);
			case float f:				return JsonValue.Create(f);
			case double d:				return JsonValue.Create(d);
			case decimal m:				return JsonValue.Create(m);
			case DateTime t:
				if (t.Kind == DateTimeKind.Local)
					t = t.ToUniversalTime();
				return new JsonObject { ["__type"] = "Date", ["iso"] = t.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture) };
			case System.Collections.IDictionary dict:
				var obj = new JsonObject();
				foreach (System.Collections.DictionaryEntry e in dict)
					obj[Convert.ToString(e.Key, CultureInfo.InvariantCulture)] = Build(e.Value);
				return obj;
			case System.Collections.IEnumerable list:
				var array = new JsonArray();
				foreach (object v in list)
					array.Add(Build(v));
				return array;
			}
			if (value is Enum || value.GetType().IsPrimitive)	// 整数型
				return JsonValue.Create(Convert.ToDecimal(value, CultureInfo.InvariantCulture));
			throw new NCMBException("E400001", "Unsupported value type: " + value.GetType().FullName);
		}

		// JSON → 値 (SDK が返す型: 整数は Int64、小数は double、配列は ArrayList、日付は DateTime)
		internal static object ToValue(JsonNode node)
		{
			switch (node) {
			case null:
				return null;
			case JsonArray array:
				var list = new System.Collections.ArrayList();
				foreach (JsonNode n in array)
					list.Add(ToValue(n));
				return list;
			case JsonObject obj:
				if ((string)obj["__type"] == "Date")
					return DateTime.Parse((string)obj["iso"], CultureInfo.InvariantCulture,
										  DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
				var dict = new Dictionary<string, object>();
				foreach (KeyValuePair<string, JsonNode> kv in obj)
					dict[kv.Key] = ToValue(kv.Value);
				return dict;
			}
			JsonValue value = (JsonValue)node;
			switch (value.GetValueKind()) {
			case JsonValueKind.String:	return value.GetValue<string>();
			case JsonValueKind.True:	return true;
			case JsonValueKind.False:	return false;
			}
			long l;
			if (value.TryGetValue(out l))
				return l;
			return value.GetValue<double>();
		}
	}

	// 保存データ {"classes":{クラス名:[行...]}, "files":{名前:{"data":base64,"acl":...}}}。行は {"objectId","acl",フィールド...}
	internal sealed class NCMBStore
	{
		internal const string UserClass = "user";
		internal const string NotFound = "E404001";
		private const string NoAccess = "E403001";
		private const string IdChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

		internal sealed class Condition
		{
			public readonly string Key;
			public readonly bool Greater;
			public readonly JsonNode Value;
			public Condition(string key, bool greater, JsonNode value) { Key = key; Greater = greater; Value = value; }
		}

		private static readonly JsonSerializerOptions s_options = new JsonSerializerOptions {
			WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		private readonly string m_path;
		private readonly JsonObject m_root;
		private bool m_dirty;

		private NCMBStore(string path, JsonObject root, bool dirty)
		{
			m_path = path;
			m_root = root;
			m_dirty = dirty;
		}

		internal static NCMBStore Open()
		{
			string path = NCMBServer.DataFile;
			if (File.Exists(path))
				return new NCMBStore(path, (JsonObject)JsonNode.Parse(File.ReadAllText(path)), false);
			var root = (JsonObject)JsonNode.Parse(File.ReadAllText(FindSeed()));
			var store = new NCMBStore(path, root, true);
			if (!(root["classes"] is JsonObject))
				root["classes"] = new JsonObject();
			if (!(root["files"] is JsonObject))
				root["files"] = new JsonObject();
			// 管理データ: objectId が無ければ振り、ACL が無ければ誰でも読める (書けない)
			foreach (KeyValuePair<string, JsonNode> kv in (JsonObject)root["classes"]) {
				foreach (JsonObject row in ((JsonArray)kv.Value).OfType<JsonObject>()) {
					if (row["objectId"] == null)
						row["objectId"] = store.NewId(kv.Key);
					if (row["acl"] == null)
						row["acl"] = Acl("*", false);
				}
			}
			return store;
		}

		// 新しいデータは stubs/NCMB/seed.json から (リポジトリは dataPath・実行ファイル・作業フォルダから上へ探す)
		private static string FindSeed()
		{
			foreach (string start in new[] { Application.dataPath, AppContext.BaseDirectory, Environment.CurrentDirectory }) {
				for (string dir = start; !string.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir)) {
					string seed = Path.Combine(dir, "stubs", "NCMB", "seed.json");
					if (File.Exists(seed))
						return seed;
				}
			}
			throw new NCMBException(NCMBException.SYSTEM_ERROR, "stubs/NCMB/seed.json not found");
		}

		internal void Save()
		{
			if (!m_dirty)
				return;
			Directory.CreateDirectory(Path.GetDirectoryName(m_path));
			string tmp = m_path + ".tmp";
			File.WriteAllText(tmp, m_root.ToJsonString(s_options));
			File.Move(tmp, m_path, true);
			m_dirty = false;
		}

		private static NCMBException Error(string code, string message)
		{
			return new NCMBException(code, message);
		}

		private JsonArray Rows(string className, bool create)
		{
			var classes = (JsonObject)m_root["classes"];
			if (classes[className] is JsonArray rows)
				return rows;
			rows = new JsonArray();
			if (create)
				classes[className] = rows;
			return rows;
		}

		private JsonObject Row(string className, string objectId)
		{
			return Rows(className, false).OfType<JsonObject>().FirstOrDefault(r => (string)r["objectId"] == objectId);
		}

		private string NewId(string className)
		{
			string id;
			do {
				id = RandomString(16);
			} while (Row(className, id) != null);
			return id;
		}

		private static string RandomString(int length)
		{
			var sb = new StringBuilder(length);
			for (int i = 0; i < length; i++)
				sb.Append(IdChars[RandomNumberGenerator.GetInt32(IdChars.Length)]);
			return sb.ToString();
		}

		private static string Hash(string password)
		{
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
		}

		// ---- アクセス権 ----

		private static JsonObject Acl(string who, bool write)
		{
			var entry = new JsonObject { ["read"] = true };
			if (write)
				entry["write"] = true;
			return new JsonObject { [who] = entry };
		}

		internal static bool Grants(JsonNode entry, string right)
		{
			return entry is JsonObject e && e[right] is JsonValue v && v.GetValueKind() == JsonValueKind.True;
		}

		// ACL が無ければ誰でも読み書きできる。ロールに属する会員はいない
		private static bool Allowed(JsonObject row, string uid, string right)
		{
			if (!(row["acl"] is JsonObject acl))
				return true;
			// Entries keyed "role:" never grant anything here, because no user belongs to a role
			// in this stub; the NCMB backend gives a role's rights to the users in that role.
			return Grants(acl["*"], right) || (uid != null && Grants(acl[uid], right));
		}

		private JsonObject Readable(string className, string objectId, string uid)
		{
			JsonObject row = objectId == null ? null : Row(className, objectId);
			if (row == null || !Allowed(row, uid, "read"))
				throw Error(NotFound, "No such object: " + className + "/" + objectId);
			return row;
		}

		// ---- 会員とセッション ----

		// セッションの会員 objectId (セッション無しは null)。古い・無効なセッションは E401001
		internal string UserOf(string session)
		{
			if (session == null)
				return null;
			JsonObject user = Rows(UserClass, false).OfType<JsonObject>().FirstOrDefault(u => (string)u["sessionToken"] == session);
			if (user == null)
				throw Error(NCMBException.INCORRECT_HEADER, "Authentication error by header incorrect.");
			return (string)user["objectId"];
		}

		private JsonObject FindUser(string userName)
		{
			return Rows(UserClass, false).OfType<JsonObject>().FirstOrDefault(u => (string)u["userName"] == userName);
		}

		internal JsonObject SignUp(JsonObject fields)
		{
			string name = (string)fields["userName"];
			string password = (string)fields["password"];
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
				throw Error("E400003", "userName and password are required.");
			if (FindUser(name) != null)
				throw Error(NCMBException.DUPPLICATION_ERROR, "userName is duplicated.");
			fields["password"] = Hash(password);
			JsonObject row = Insert(UserClass, fields, null);
			row["acl"] = Acl("*", false);
			((JsonObject)row["acl"])[(string)row["objectId"]] = new JsonObject { ["read"] = true, ["write"] = true };
			row["sessionToken"] = RandomString(24);
			return row;
		}

		internal JsonObject LogIn(string userName, string password)
		{
			JsonObject user = FindUser(userName);
			if (user == null || password == null || (string)user["password"] != Hash(password))
				throw Error(NCMBException.INCORRECT_PASSWORD, "Authentication error with ID/PASS incorrect.");
			user["sessionToken"] = RandomString(24);	// 前のセッションは無効になる
			m_dirty = true;
			return user;
		}

		internal void LogOut(string session)
		{
			foreach (JsonObject user in Rows(UserClass, false).OfType<JsonObject>().Where(u => (string)u["sessionToken"] == session).ToList()) {
				user.Remove("sessionToken");
				m_dirty = true;
			}
		}

		// ---- データストア ----

		private static bool IsDelete(JsonNode value)
		{
			return value is JsonObject op && (string)op["__op"] == "Delete";
		}

		internal JsonObject Insert(string className, JsonObject fields, JsonNode acl)
		{
			// Rows made here get no createDate or updateDate, although the NCMB backend sets both
			// on every object it stores.
			var row = new JsonObject { ["objectId"] = NewId(className) };
			foreach (KeyValuePair<string, JsonNode> kv in fields) {
				if (!IsDelete(kv.Value) && kv.Key != "objectId" && kv.Key != "acl")
					row[kv.Key] = kv.Value == null ? null : kv.Value.DeepClone();
			}
			row["acl"] = acl != null ? acl.DeepClone() : Acl("*", true);
			Rows(className, true).Add(row);
			m_dirty = true;
			return row;
		}

		internal JsonObject Update(string className, string objectId, JsonObject fields, JsonNode acl, string uid)
		{
			JsonObject row = Readable(className, objectId, uid);
			if (!Allowed(row, uid, "write"))
				throw Error(NoAccess, "No access with ACL: " + className + "/" + objectId);
			if (className == UserClass) {
				JsonObject other = fields["userName"] == null ? null : FindUser((string)fields["userName"]);
				if (other != null && other != row)
					throw Error(NCMBException.DUPPLICATION_ERROR, "userName is duplicated.");
				if (fields["password"] != null)
					fields["password"] = Hash((string)fields["password"]);
			}
			foreach (KeyValuePair<string, JsonNode> kv in fields) {
				if (kv.Key == "objectId" || kv.Key == "acl" || kv.Key == "sessionToken")
					continue;
				if (IsDelete(kv.Value))
					row.Remove(kv.Key);
				else
					row[kv.Key] = kv.Value == null ? null : kv.Value.DeepClone();
			}
			if (acl != null)
				row["acl"] = acl.DeepClone();
			m_dirty = true;
			return row;
		}

		internal JsonObject Fetch(string className, string objectId, string uid)
		{
			return Readable(className, objectId, uid);
		}

		internal void Delete(string className, string objectId, string uid)
		{
			JsonObject row = Readable(className, objectId, uid);
			if (!Allowed(row, uid, "write"))
				throw Error(NoAccess, "No access with ACL: " + className + "/" + objectId);
			Rows(className, false).Remove(row);
			m_dirty = true;
		}

		// 読める行のうち条件に合うもの (order があればその降順、無ければ登録順) の skip 件目から limit 件 (最大 1000)
		internal List<JsonObject> Find(string className, List<Condition> where, string order, string uid, int skip, int limit)
		{
			IEnumerable<JsonObject> rows = Rows(className, false).OfType<JsonObject>()
				.Where(r => Allowed(r, uid, "read") && where.All(c => Matches(r[c.Key], c)));
			// Rows are sorted only in descending order of the key here, while the NCMB backend can
			// sort by a key either ascending or descending.
			if (order != null)
				rows = rows.OrderByDescending(r => r[order], Comparer<JsonNode>.Create(SortOrder));
			if (limit != int.MaxValue)
				limit = Math.Clamp(limit, 0, 1000);
			return rows.Skip(Math.Max(skip, 0)).Take(limit).ToList();
		}

		/// <summary>
		/// Each condition is either equality or greater-than here; the backend's other query
		/// operators, such as less-than, not-equal or in, have no counterpart in this stub.
		/// </summary>
		private static bool Matches(JsonNode value, Condition c)
		{
			int? cmp = Compare(value, c.Value);
			return c.Greater ? cmp > 0 : cmp == 0;
		}

		// 数は値で (int と Int64 も)、文字列・日付は序数順で比べる。比べられなければ null (等しいかだけ見る)
		private static int? Compare(JsonNode a, JsonNode b)
		{
			if (a is JsonValue x && b is JsonValue y) {
				JsonValueKind kx = x.GetValueKind(), ky = y.GetValueKind();
				if (kx == JsonValueKind.Number && ky == JsonValueKind.Number) {
					long lx, ly;
					if (x.TryGetValue(out lx) && y.TryGetValue(out ly))
						return lx.CompareTo(ly);
					return x.GetValue<double>().CompareTo(y.GetValue<double>());
				}
				if (kx == JsonValueKind.String && ky == JsonValueKind.String)
					return string.CompareOrdinal(x.GetValue<string>(), y.GetValue<string>());
			}
			if (a is JsonObject da && b is JsonObject db && (string)da["__type"] == "Date" && (string)db["__type"] == "Date")
				return string.CompareOrdinal((string)da["iso"], (string)db["iso"]);
			return JsonNode.DeepEquals(a, b) ? 0 : (int?)null;
		}

		private static int SortOrder(JsonNode a, JsonNode b)
		{
			if (a == null || b == null)
				return (a == null ? 0 : 1) - (b == null ? 0 : 1);	// 値の無い行は最後
			return Compare(a, b) ?? 0;
		}

		// ---- ファイルストア ----

		private JsonObject Files
		{
			get { return (JsonObject)m_root["files"]; }
		}

		internal void SaveFile(string name, string base64, JsonNode acl)
		{
			if (Files[name] != null)
				throw Error(NCMBException.DUPPLICATION_ERROR, "File already exists: " + name);
			Files[name] = new JsonObject { ["data"] = base64,
				["acl"] = acl != null ? acl.DeepClone() : Acl("*", true) };
			m_dirty = true;
		}

		private JsonObject ReadableFile(string name, string uid)
		{
			if (!(Files[name] is JsonObject file) || !Allowed(file, uid, "read"))
				throw Error(NotFound, "No such file: " + name);
			return file;
		}

		internal string FetchFile(string name, string uid)
		{
			return (string)ReadableFile(name, uid)["data"];
		}

		internal void DeleteFile(string name, string uid)
		{
			if (!Allowed(ReadableFile(name, uid), uid, "write"))
				throw Error(NoAccess, "No access with ACL: " + name);
			Files.Remove(name);
			m_dirty = true;
		}

		// ---- 管理 ----

		internal string PutAdmin(string className, string objectId, JsonObject fields)
		{
			JsonObject row = objectId == null ? null : Row(className, objectId);
			if (row == null) {
				row = new JsonObject { ["objectId"] = objectId ?? NewId(className), ["acl"] = Acl("*", false) };
				Rows(className, true).Add(row);
			}
			foreach (KeyValuePair<string, JsonNode> kv in fields)
				row[kv.Key] = kv.Value == null ? null : kv.Value.DeepClone();
			m_dirty = true;
			return (string)row["objectId"];
		}
	}
}
