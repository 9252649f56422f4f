//	勝敗別の報酬配列の添字
//	PlayerData.eResult（Win, Lose, Draw）と同じ並び
public enum eIdx
{
	WIN		= 0,	//	勝ち
	LOSE	= 1,	//	負け
	DRAW	= 2,	//	引き分け
}
