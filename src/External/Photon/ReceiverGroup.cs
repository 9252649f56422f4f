/// <summary>
/// RPCの受け手を指定します
/// </summary>
public enum ReceiverGroup : byte
{
    /// <summary>
    /// RPCを呼んだクライアント以外
    /// </summary>
    Others = 0,

    /// <summary>
    /// 自分も含めた全員
    /// </summary>
    All = 1,

    /// <summary>
    /// サーバ側に存在しているマスタークライアント
    /// </summary>
    MasterClient = 2
}
