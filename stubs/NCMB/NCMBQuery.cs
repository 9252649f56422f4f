// Stand-in for the NCMB (NIFCLOUD mobile backend) Unity SDK: queries, cloud scripts, the exception
// and the callback delegates, as src calls them. Requests go to the in-process stand-in server
// (NCMB.Internal.NCMBServer) and are answered on a later frame.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using NCMB.Internal;

namespace NCMB
{
	public delegate void NCMBCallback(NCMBException e);
	public delegate void NCMBQueryCallback<T>(List<T> objects, NCMBException e);
	public delegate void NCMBCountCallback(int count, NCMBException e);
	public delegate void NCMBGetFileCallback(byte[] data, NCMBException e);
	public delegate void NCMBExecuteScriptCallback(byte[] data, NCMBException e);

	// 通信・サーバーのエラー (ErrorCode は NCMB の "E" + HTTP ステータス + 連番)
	public class NCMBException : Exception
	{
		public static readonly string DUPPLICATION_ERROR = "E409001";
		public static readonly string INCORRECT_HEADER = "E401001";
		public static readonly string INCORRECT_PASSWORD = "E401002";
		public static readonly string REQUEST_LIMIT_ERROR = "E413003";
		public static readonly string REQUEST_OVERLOAD = "E429001";
		public static readonly string SYSTEM_ERROR = "E500001";
		public static readonly string STORAGE_ERROR = "E502001";

		public string ErrorCode { get; set; }

		public NCMBException(string errorCode, string message) : base(message)
		{
			ErrorCode = errorCode;
		}
	}

	// 検索条件: 一致・より大きい・降順・skip/limit
	public class NCMBQuery<T> where T : NCMBObject
	{
		private readonly string m_className;
		private readonly List<NCMBStore.Condition> m_where = new List<NCMBStore.Condition>();
		private string m_order;

		public int Limit { get; set; } = 100;
		public int Skip { get; set; }

		public NCMBQuery(string className)
		{
			m_className = className;
		}

		public NCMBQuery<T> WhereEqualTo(string key, object value)
		{
			m_where.Add(new NCMBStore.Condition(key, false, NCMBServer.ToJson(value)));
			return this;
		}

		public NCMBQuery<T> WhereGreaterThan(string key, object value)
		{
			m_where.Add(new NCMBStore.Condition(key, true, NCMBServer.ToJson(value)));
			return this;
		}

		public NCMBQuery<T> OrderByDescending(string key)
		{
			m_order = key;
			return this;
		}

		public void FindAsync(NCMBQueryCallback<T> callback)
		{
			string className = m_className, order = m_order;
			var where = new List<NCMBStore.Condition>(m_where);
			int skip = Skip, limit = Limit;
			NCMBServer.Send(NCMBUser.Session,
				(store, uid) => store.Find(className, where, order, uid, skip, limit),
				(result, e) => {
					List<T> list = null;
					if (e == null) {
						list = new List<T>();
						foreach (JsonObject row in (List<JsonObject>)result) {
							var obj = (T)new NCMBObject(className);
							obj.Loaded(row, false);
							list.Add(obj);
						}
					}
					if (callback != null)
						callback(list, e);
				});
		}

		public void CountAsync(NCMBCountCallback callback)
		{
			string className = m_className;
			var where = new List<NCMBStore.Condition>(m_where);
			NCMBServer.Send(NCMBUser.Session,
				(store, uid) => store.Find(className, where, null, uid, 0, int.MaxValue).Count,
				(result, e) => {
					if (callback != null)
						callback(e == null ? (int)result : 0, e);
				});
		}
	}

	// クラウドスクリプト: このサーバーにはスクリプトが置かれていないので、実行は「見つからない」で返る
	public class NCMBScript
	{
		public enum MethodType { }

		private readonly string m_name;

		public NCMBScript(string scriptName, MethodType method)
		{
			m_name = scriptName;
		}

		/// <summary>
		/// In this stub, header, body, query and the method type are ignored, and every call ends
		/// with a not-found error. The NCMB SDK instead sends the request to the named cloud
		/// script.
		/// </summary>
		public void ExecuteAsync(IDictionary<string, object> header, IDictionary<string, object> body,
								 IDictionary<string, object> query, NCMBExecuteScriptCallback callback)
		{
			string name = m_name;
			NCMBServer.Send(NCMBUser.Session,
				(store, uid) => { throw new NCMBException(NCMBStore.NotFound, "No such script: " + name); },
				(result, e) => {
					if (callback != null)
						callback(null, e);
				});
		}
	}
}
