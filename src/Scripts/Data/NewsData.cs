/*
 * Builds one news entry from a server record and decides whether it counts as unread, where it
 * sorts and when it is shown. Non-negative ids are new when above the read marker; negative ids,
 * for newcomers, are new when their magnitude is above nread. CompareTo puts new entries first,
 * then orders by a remapped id, largest first. Calling AlreadyRead clears the new flag, which also
 * moves the entry in any later sort.
 */
using System;
using UnityEngine;

using NCMB;

public class NewsData : IComparable<NewsData>
{
	private string				m_title;
	private string				m_desc;
	private string				m_link;
	private DateTime			m_date;
	private DateTime			m_edate;
	private int				m_id;
	private bool				m_force;
	private bool				m_new;

	private bool				m_valid;

	/// <summary>
	/// Fallback for a missing date or edate; a missing edate makes IsDisp false for any now after
	/// this time.
	/// </summary>
	private DateTime			m_time = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

	// constructor
	public NewsData(NCMBObject obj, int read, int nread)
	{
		m_title		= mBaaSManager.GetString(obj, "title");
		// resマネージャーを呼んで文章変換
		m_desc		= ResourceManager.Instance.ConvertString(mBaaSManager.GetString(obj, "description"));
		m_link 		= mBaaSManager.GetString(obj, "link");
		m_date		= mBaaSManager.GetTime(obj, "date", m_time);
		m_edate		= mBaaSManager.GetTime(obj, "edate", m_time);



		eOS		os	= (eOS)mBaaSManager.GetInt(obj, "os", (int)eOS.All);
		// 対象外のos用通知を排除する
		m_valid		= ResourceManager.IsValidOS(os);

		m_id		= mBaaSManager.GetInt(obj, "id", 0);
		// 強制表示するか
		m_force		= mBaaSManager.GetBool(obj, "force", false);

		m_new = false;

		// Example: with read = 10, id 12 is new and id 10 is not; with nread = 3, id -5 is new
		// because 5 > 3.
		if (m_id >= 0)
		{
			// 通常
			if (m_id > read)
			{
				m_new = true;
			}
		}
		else
		{
			// 新規ユーザー向け
			if (-m_id > nread)
			{
				m_new = true;
			}
		}
	}


	public int CompareTo(NewsData dobj)
	{
		if (dobj == null)
		{
			return -1;
		}

		// newはリストの一番上にする
		if (m_new)
		{
			if (dobj.m_new == false)
			{
				return -1;
			}
		}
		else
		{
			if (dobj.m_new)
			{
				return 1;
			}
		}

		int		idAb = m_id;

		// Negative ids are shifted so a new one ranks above ids below 999999 and an old one below
		// every non-negative id: id -5 becomes 1000004 if new, -999994 if not.
		if (m_id < 0)
		{
			if (m_new)
			{
				idAb = 999999 - m_id;
			}
			else
			{
				idAb = -999999 - m_id;
			}
		}

		int		pid = dobj.m_id;

		if (dobj.m_id < 0)
		{
			if (dobj.m_new)
			{
				pid = 999999 - dobj.m_id;
			}
			else
			{
				pid = -999999 - dobj.m_id;
			}
		}


		return pid.CompareTo(idAb);		// IDの降順
	}

	// --
	// accessor

	public bool		IsValid() { return m_valid; }
	public string	GetTitle() { return m_title; }
	public string	GetDesc() { return m_desc; }
	public string	GetLink() { return m_link; }

	public string GetDate()
	{
		DateTime date = SystemTimer.Instance.GetLocalTime(m_date);
		return SystemTimer.GetDateString(date);
	}

	public bool		IsForce() { return m_force; }
	// 表示条件
	public bool IsDisp(DateTime now)
	{
		// Shown strictly after the start, up to and including the end; id 0 is never shown, and
		// IsDebugDisp drops only the start check.
		return m_date < now && now <= m_edate && m_id != 0;
	}
	public bool IsDebugDisp(DateTime now)
	{
		return now <= m_edate && m_id != 0;
	}

	public bool IsNew() { return m_new; }
	public void AlreadyRead() { m_new = false; }		// 既読

	public bool IsNewComer() { return m_id < 0; }

	public int		GetId() { return m_id; }
}
