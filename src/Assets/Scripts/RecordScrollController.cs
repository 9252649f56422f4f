/*
 * Scroll view for one month's purchase records. Init must run before Setup, which rebuilds one row
 * per record in sorted order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NCMB;

public class RecordScrollController : ScrollViewController<RecordItemController> {
	[SerializeField]
	private GameObject		m_prefab;

	private SortedList<RecordData,RecordData> m_objs;

	public void Init() {
		InitScrollController( "RecordScrollPanel" );
		SetBottomText( "読み込み中です" );
		UpdateLayout();
	}

	private void OnDestroy() {
		CleanUpScrollController();
	}

	public void Setup( SortedList<RecordData,RecordData> objs, bool read ) {
		m_objs = objs;
		ClearItems();
		IList<RecordData> values = m_objs.Values;
		if( values.Count >0 ) {
			for( int i=0;i<values.Count;i++ ) {
				RecordData rd = values[i];
				RecordItemController item = CreateItem( m_prefab, this );
				item.Setup( rd );
			}
			EraseBottomText();
		}
		else {
			// read selects the loading text while records are still being fetched, otherwise the
			// empty-history text.
			SetBottomText( read ? "読み込み中です" : "購入履歴はありません" );
		}
		UpdateLayout();
		SetScrollPosition( 0.0f );
	}
}
