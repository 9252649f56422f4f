/*
 * Fills one purchase-history row: the record's UTC date converted to local time and formatted, the
 * product name, and an OS marker that is hidden for Android records.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RecordItemController : ScrollItem {
	private Text m_date;
	private Text m_name;

	public void Setup( RecordData rd ) {
		m_date = transform.Find( "DateText" ).GetComponent<Text>();
		m_name = transform.Find( "NameText" ).GetComponent<Text>();
		Transform t = transform.Find( "OS" );

		DateTime gt = rd.GetDate();
		DateTime dt = SystemTimer.Instance.GetLocalTime( gt );
		m_date.text = SystemTimer.GetDateString( dt );
		m_name.text = rd.GetName();
		if( rd.IsAndroid() ) {
			t.gameObject.SetActive( false );
		}
	}
}
