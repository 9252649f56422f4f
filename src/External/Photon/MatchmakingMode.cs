/// <summary>
/// 空き部屋へのゲスト入室処理に関するモードです
/// JoinRandomRoomを呼び出した場合に使用されます
/// </summary>
public enum MatchmakingMode : byte
{
    /// <summary>
    /// ロード分散のためルーム人数の多い部屋へ参加
    /// </summary>
    FillRoom = 0,

    /// <summary>
    /// 直列検索
    /// カレント位置から対象ルームが見つかるまで検索
    /// </summary>
    SerialMatching = 1,

    /// <summary>
    /// サーバ側に存在している全てのルームを検索
    /// </summary>
    RandomMatching = 2
}
