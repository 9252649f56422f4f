/*
 * Wraps one purchase record from the backend. The constructor extracts the product id, the Android
 * flag and a UTC timestamp, and resolves a display name from the shop list. CompareTo orders
 * records so they can serve as SortedList keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NCMB;

public class RecordData : IComparable<RecordData> {
	private DateTime m_date;
	private string m_def;
	private string m_name;
	private NCMBObject m_obj;
	private int m_idx;
	private bool m_android;

	public RecordData( NCMBObject obj, ShopDataList shop, int idx ) {
		m_idx = idx;
		m_obj = obj;
		m_def = mBaaSManager.GetString( obj, "defid" );
		m_name = GetName( shop, m_def );
		m_android = mBaaSManager.GetBool( obj, "android", true );

		// Missing fields fall back to defaults, so a record with no date parts becomes 1 January
		// 2000, 01:01 UTC.
		int ye = mBaaSManager.GetInt( obj, "year", 2000 );
		int mo = mBaaSManager.GetInt( obj, "month", 1 );
		int da = mBaaSManager.GetInt( obj, "day", 1 );
		int ho = mBaaSManager.GetInt( obj, "hour", 1 );
		int mi = mBaaSManager.GetInt( obj, "minute", 1 );
		m_date = new DateTime( ye, mo, da, ho, mi, 0, 0, DateTimeKind.Utc );
	}

	/// <summary>
	/// Returns the name of the first shop entry whose GetGoogle value equals the id, or an empty
	/// string when the shop list is null or nothing matches.
	/// </summary>
	private string GetName( ShopDataList shop, string id ) {
		if( shop == null ) return string.Empty;
		SortedList<int,ShopData> vlist = shop.GetList();
		if( vlist != null ) {
			IList<ShopData> sl = vlist.Values;
			for( int j=0;j<sl.Count;j++ ) {
				ShopData v = sl[j];
				if( id == v.GetGoogle() ) {
					return v.GetName();
				}
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Orders by date, then product id, then index. When callers pass distinct indexes, two records
	/// never compare equal, so SortedList.Add accepts records with the same date and product. A
	/// null argument sorts after this one.
	/// </summary>
	public int CompareTo( RecordData dobj ) {
		if( dobj == null ) { return -1; }
		if( m_date < dobj.m_date ) { return -1; } else
		if( m_date > dobj.m_date ) { return 1; }
		int sn = m_def.CompareTo(dobj.m_def);
		if( sn != 0 ) return sn;
		return m_idx.CompareTo( dobj.m_idx );
	}

	public string GetName() { return m_name; }
	public DateTime GetDate() { return m_date; }
	public int GetYear() { return m_date.Year; }
	public int GetMonth() { return m_date.Month; }
	public bool IsAndroid() { return m_android; }
	public NCMBObject GetObject() { return m_obj; }
}
