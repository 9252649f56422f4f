//	対象OS（サーバーデータの "os"）
//	ビットで持ち、両OS共通は Android | iOS
public enum eOS
{
	Android	= 1,				//	Android
	iOS		= 2,				//	iOS
	Common	= Android | iOS,	//	共通
	All		= Common,			//	全OS
}
