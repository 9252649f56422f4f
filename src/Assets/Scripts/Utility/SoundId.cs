//	サウンドID
//	SoundManager の m_AudioClipList の添字（インスペクタのクリップ配列と同じ並び）
public enum SoundId
{
	Silence = 0,			//	無音（BGM停止）

	//	BGM
	M_menu,					//	メニュー

	//	システムSE
	SN_SYS_ButtonOK,		//	決定
	SN_SYS_ButtonOKLite,	//	決定（軽）
	SN_SYS_ButtonCancel,	//	キャンセル
	SN_SYS_ButtonNG,		//	不可
	SN_SYS_ChangeTab,		//	タブ切替
	SN_SYS_Cancel,			//	キャンセル（リトライの中止）

	//	ショップ・カード
	SN_cardpack_open,		//	カードパック開封
	SN_card_levelup,		//	カードレベルアップ
	SN_player_levelup,		//	プレイヤーレベルアップ

	//	バトル
	SN_cry_low,				//	撃破台詞（低）
	SN_cry_high,			//	撃破台詞（高）
	SN_border_get,			//	ボーダー獲得
	SN_Button_Push,			//	手札選択
	SN_Button_CardCansel,	//	手札選択解除
}
