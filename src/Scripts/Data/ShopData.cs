/*
 * Defines a repeating shop cycle, shop items read from server records, and a list of items that
 * are still available. ShopCycle and ShopData each own a DataChecker, set their fields in the
 * constructor and call Freeze last; their Sum methods reset the checker, feed it fields and
 * products of fields, and return its total, which IsValid() relies on. ShopData also keeps its own
 * m_valid flag from field checks, combined with a UTC date window in IsValid(bool) and with the
 * cycle's active days in IsValid(ShopCycle).
 */
using System;

using NCMB;

public class ShopCycle : IValidater
{
	private DataChecker		m_checker;
	// サイクルの開始　[2017.1.1 → 2017.1.1 0:00:00 UTC]
	private DateTime		m_start;
	// サイクルの終了　[2024.12.31 → 2024.12.31 23:59:59 UTC]
	private DateTime		m_end;
	// サイクル内の活動日数
	private int				m_active;
	// サイクル内の休止日数
	private int				m_nonActive;

	// サイクル管理タイプ
	private int				m_type;


	// constructor
	public ShopCycle(int type, string start, string end, int act, int nact)
	{
		InitChecker();

		m_type = type;
		m_start = ParseTime(start);
		// Moving the end to 23:59:59 makes the last day inclusive when compared with a midnight
		// date.
		m_end = ParseTime(end) + new TimeSpan(23, 59, 59);
		m_active = act;
		m_nonActive = nact;

		Freeze();
	}

	// IValidater:interface

	// property
	public DataChecker		Checker
	{
		get { return m_checker; }
	}

	public void				InitChecker()
	{
		m_checker = new DataChecker(this, true);
	}

	public bool				IsValid()
	{
		return Checker.IsValid();
	}

	public void				Freeze()
	{
		Checker.Freeze();
	}

	public uint				Sum()
	{
		Checker.Reset();

		Checker.Sum(m_type);
		Checker.Sum(m_active);
		Checker.Sum(m_nonActive);
		// Every field read here feeds the total, so a field added to the class must be added here
		// to be covered.
		Checker.Sum((m_type - m_active) * m_nonActive);
		Checker.Sum((m_type + m_nonActive) * m_active);


		int		tmpD;
		int		tmpM;
		int		tmpY;

		tmpY = m_start.Year;
		tmpM = m_start.Month;
		tmpD = m_start.Day;

		Checker.Sum(tmpY);
		Checker.Sum(tmpM);
		Checker.Sum(tmpD);
		Checker.Sum((tmpY - tmpM) * tmpD);
		Checker.Sum((tmpY + tmpD) * tmpM);

		tmpY = m_end.Year;
		tmpM = m_end.Month;
		tmpD = m_end.Day;

		Checker.Sum(tmpY);
		Checker.Sum(tmpM);
		Checker.Sum(tmpD);
		Checker.Sum((tmpY - tmpM) * tmpD);
		Checker.Sum((tmpY + tmpD) * tmpM);

		return Checker.Total();
	}

	// もし　"2023.3.1"　なら 2023年3月1日0時0分0秒 (UTC)の
	// DateTime型データ

	private static DateTime		ParseTime(string s)
	{
		// Parts missing from the dotted string take the defaults given below, so a string with
		// only year and month becomes day 1; out-of-range numbers make the DateTime constructor
		// throw.
		char[]		sep  = {'.'};
		string[]	data = s.Split(sep);
		int			y = StringConverter.GetInt(data, 0, 2017);
		int			m = StringConverter.GetInt(data, 1, 1);
		int			d = StringConverter.GetInt(data, 2, 1);

		return new DateTime(y, m, d, 0, 0, 0, 0, DateTimeKind.Utc);
	}

	// property
	public int				GetCycleType()
	{
		return m_type;
	}

	public int				GetActive()
	{
		return m_active;
	}

	public int				GetNonActive()
	{
		return m_nonActive;
	}

	public DateTime			GetStart()
	{
		return m_start;
	}

	public DateTime			GetEnd()
	{
		return m_end;
	}
}

/// <summary>
/// ショップデータ
/// </summary>
public class ShopData : System.IComparable<ShopData>, IValidater
{
	// 各メンバ変数の整合性データ（チョっとした改造防止）
	private DataChecker	m_checker;
	// 商品テーブルで使うID
	private int		m_id;
	// 商品画像
	private int		m_image;
	// 商品名
	private string	m_name;
	public string GetName()
	{
		return m_name;
	}
	// 商品キャプション
	private string	m_caption;
	// 値段
	private int		m_price;
	// GooglePlayの値段ID
	private string	m_google;
	// AppStoreの値段ID
	private string	m_apple;
	// アイテムの数
	private int		m_cnt;
	// アイテムのID
	private int		m_itemId;

	// 購入回数制限
	private bool	m_1time;
	private bool	m_1timeDay;

	private int		m_cycleType;
	private int		m_cycleOffset;

	// 商品の開始日
	private DateTime	m_start;
	// 商品の終了日
	private DateTime	m_end;

	// 有効
	private bool		m_valid;

	// constructor
	public ShopData(NCMBObject obj)
	{
		// Validaterの初期化
		InitChecker();


		// 値取得と検証
		{

			// m_valid starts true and each check can only clear it, so one bad field invalidates
			// the item while the remaining fields are still read.
			m_valid	= true;

			// 取得中に例外が出たら無効にする
			try
			{
				m_id		= mBaaSManager.GetInt(obj, "id", -1);
				if (m_id < 0) 
				{
					m_valid = false;
				}

				m_image		= mBaaSManager.GetInt(obj, "image", 0);		
				m_name		= mBaaSManager.GetString(obj, "name");
				// resマネージャーを呼んで文章変換
				m_caption	= ResourceManager.Instance.ConvertString(mBaaSManager.GetString(obj, "caption"));

				m_price		= mBaaSManager.GetInt(obj, "price", -1);
				if (m_price < 0) 
				{
					m_valid = false;
				}
				
				// nullOK
				m_google	= mBaaSManager.GetString(obj, "google");
				m_apple		= mBaaSManager.GetString(obj, "apple");

				m_cnt = mBaaSManager.GetInt(obj, "cnt", 0);
				// Only a count of exactly 0 is rejected; negative counts pass.
				if (m_cnt == 0)
				{
					m_valid = false;
				}
				
				m_itemId = mBaaSManager.GetInt(obj, "item", -1);
				if (m_itemId < 0) 
				{
					m_valid = false;
				}
				
				// falseOKの想定
				m_1time = mBaaSManager.GetBool(obj, "onetime", false);
				m_1timeDay = mBaaSManager.GetBool(obj, "1day1time", false);

				m_cycleType = mBaaSManager.GetInt(obj, "cycleType", 0);


				m_cycleOffset = mBaaSManager.GetInt(obj, "cycleOffset", 0);



				// 開始日
				int		y;
				int		m;
				int		d;

				y = mBaaSManager.GetInt(obj, "year", 2000);
				m = mBaaSManager.GetInt(obj, "month", 1);
				d = mBaaSManager.GetInt(obj, "day", 1);
				// A year of 0 takes the start from the player's creation date and ignores month
				// and day.
				if (y == 0)
				{
					// 0ならプレイヤーの作成日から
					m_start = PlayerData.Instance.GetCreateDate();
				}
				else
				{
					m_start = new DateTime(y, m, d, 0, 0, 0, 0, DateTimeKind.Utc);
				}

				
				// 終了日
				y = mBaaSManager.GetInt(obj, "eyear", 2500);
				m = mBaaSManager.GetInt(obj, "emonth", 1);
				d = mBaaSManager.GetInt(obj, "eday", 1);
				// With eyear 0, emonth is reused as a day count: emonth 7 ends the item seven days
				// (168 hours) after m_start.
				if (y == 0)
				{
					// 0なら開始日からemonth日間
					m_end = m_start.ToUniversalTime() + new TimeSpan(m * 24, 0,0);
				}
				else
				{
					m_end = new DateTime(y, m, d, 23, 59, 59, 0, DateTimeKind.Utc);
				}

				// The OS check runs only on an item that is still valid, so it can never make an
				// invalid one valid.
				if (m_valid)
				{
					eOS		os = (eOS)mBaaSManager.GetInt(obj, "os", 3);
					m_valid = ResourceManager.IsValidOS(os);
				}
			}
			catch
			{
				// Any exception while reading, such as a month of 13 in the date, leaves the item
				// invalid instead of reaching the caller.
				m_valid = false;
			}
		}
		Freeze();
	}

	// IValidater:interface

	// property
	public DataChecker		Checker
	{
		get { return m_checker; }
	}

	public void				InitChecker()
	{
		m_checker = new DataChecker(this, true);
	}

	public bool				IsValid()
	{
		return Checker.IsValid();
	}

	public void				Freeze()
	{
		Checker.Freeze();
	}

	public uint				Sum()
	{
		Checker.Reset();

		// An invalid item feeds no fields to the checker.
		if (m_valid)
		{
			Checker.Sum(m_id);
			Checker.Sum(m_image);
			Checker.Sum(m_price);
			Checker.Sum(m_cnt);
			Checker.Sum(m_itemId);
		
			Checker.Sum((m_id - m_price) * m_cnt);
			Checker.Sum((m_id + m_cnt) * m_price);
		
			Checker.Sum((m_itemId - m_id) * m_image);
			Checker.Sum((m_itemId + m_image) * m_id);


			int		tmp1;
			int		tmp2;
			
			tmp1 = m_1time ? 21 : 47;
			tmp2 = m_cycleType;
			Checker.Sum(tmp1);
			Checker.Sum(tmp2);
			Checker.Sum(m_cycleOffset);
			Checker.Sum((m_cycleOffset - tmp2) * tmp1);
			Checker.Sum((m_cycleOffset + tmp1) * tmp2);

			tmp1 = m_1timeDay ? 29 : 33;
			Checker.Sum((m_cycleOffset - tmp2) * tmp1);
			Checker.Sum((m_cycleOffset + tmp1) * tmp2);


			int		tmpD;
			int		tmpM;
			int		tmpY;

			tmpY = m_start.Year;
			tmpM = m_start.Month;
			tmpD = m_start.Day;

			Checker.Sum((tmpY - tmpD) * tmpM);
			Checker.Sum((tmpY + tmpM) * tmpD);

			tmpY = m_end.Year;
			tmpM = m_end.Month;
			tmpD = m_end.Day;

			Checker.Sum((tmpY - tmpD) * tmpM);
			Checker.Sum((tmpY + tmpM) * tmpD);
		}

		return Checker.Total();
	}

	// IDの昇順
	public int CompareTo(ShopData dobj)
	{
		if (dobj == null)
		{
			return -1;
		}

		return m_id.CompareTo(dobj.m_id);
	}

	public bool IsValid(bool closed)
	{
		if (m_valid == false)
		{
			return false;
		}

		// closed = true skips only the start check, so items not yet started pass while expired
		// ones never do.
		DateTime	now = SystemTimer.Instance.Now().ToUniversalTime();	// UTCで比較

		if (now > m_end) 
		{
			// 期限切れ
			return false;
		}

		if (closed == false && now < m_start)
		{
			// まだ開始前
			return false;			
		}

		return true;
	}

	// サイクル中の活動日かどうか
	public bool IsValid(ShopCycle sc)
	{
		// The date comes from the player's stored year, month and day at midnight UTC, not from
		// the system clock.
		DateTime datenow =
			new DateTime(PlayerData.Instance.GetYear(),
			PlayerData.Instance.GetMonth(),
			PlayerData.Instance.GetDay(),
			0,
			0,
			0, 0, DateTimeKind.Utc);

		datenow = new DateTime(datenow.Year, datenow.Month, datenow.Day, 0, 0, 0, 0, DateTimeKind.Utc);
		// UTC0時に戻す


		if (sc.GetEnd() < datenow)
		{
			// cycle終了
			return false;
		}

		// Because sc.GetEnd() is at 23:59:59, the check above still accepts the cycle's last day.
		if (datenow < sc.GetStart())
		{
			// cycle開始まで
			return false;
		}

		// Example: active 5, non-active 2, offset 1, nine days after the start gives 9 % 7 = 2,
		// and 1 <= 2 < 6 is true. Both counts 0 make the modulo throw DivideByZeroException.
		TimeSpan		             td = datenow - sc.GetStart();
		int	cycleSumDays = sc.GetActive() + sc.GetNonActive();
		int	cyclePassDay = td.Days % cycleSumDays;

		// 1サイクルの中のどの位置に？
		int	category   = m_cycleOffset;
		int	categoryEx = category + sc.GetActive();
		
		// 活動日と同期する条件
		return category <= cyclePassDay && cyclePassDay < categoryEx;
	}

	// === プロパティ ===

	public int GetId() { return m_id; }
	public int GetImage() { return m_image; }

	public string GetCaption() { return m_caption; }

	public int GetPrice() { return m_price; }
	public string GetGoogle() { return m_google; }
	public string GetApple() { return m_apple; }

	public bool IsStore()
	{
		// Only the Google Play id counts, so an item with just an Apple id is not a store item.
		return string.IsNullOrEmpty(m_google) == false;
	}

	public int GetCard()
	{
		// Item ids 100 to 149 map to card numbers 1 to 50; any other id gives -1.
		if (100 <= m_itemId && m_itemId <= 149)
		{
			return m_itemId - 99;
		}
		return -1;
	}

	public bool IsCard()
	{
		if (GetCard() > 0)
		{
			return true;
		}
		return IsCardPack();
	}

	public bool IsCardPack()
	{
		switch (m_itemId)
		{
		case 3:	// pack
		case 4:	// rarepack
			{
				return true;
			}
		}
		return false;
	}

	public bool IsRareCardPack()
	{
		return m_itemId == 4;
	}

	public int GetCardId()
	{
		if (100 <= m_itemId && m_itemId <= 149)
		{
			return m_itemId - 99;
		}
		return -1;
	}

	public int GetCount() { return m_cnt; }
	public int GetItemId() { return m_itemId; }

	/// <summary>
	/// True for either limit, so callers need Is1time1day to tell the daily limit apart.
	/// </summary>
	public bool Is1time() { return m_1time || m_1timeDay; }
	public bool Is1time1day() { return m_1timeDay; }

	public int GetCycleType() { return m_cycleType; }
	public int GetCycleOffset() { return m_cycleOffset; }


}
/// <summary>
/// ショップのデータリスト
/// </summary>
public class ShopDataList
{
	private bool											m_read;

	// キー：商品テーブル内のID
	private System.Collections.Generic.SortedList<int, ShopData>	m_list = new System.Collections.Generic.SortedList<int, ShopData>();

	public ShopDataList() { }


	public System.Collections.Generic.SortedList<int, ShopData> GetList()
	{
		return m_list;
	}

	public bool	IsValid()
	{
		return m_read;
	}



	public void Clear()
	{
		m_read = false;
		m_list.Clear();
	}

	// 登録
	public void Add(ShopData sd)
	{
		// m_read is set even if the item is rejected below, so any Add marks the list as loaded.
		m_read = true;

		// 期限切れ：× 未到達：○
		if (sd.IsValid(true))
		{
			// SortedList.Add throws ArgumentException on a duplicate id.
			m_list.Add(sd.GetId(), sd);
		}
	}
}
