/// <summary>
/// Photonサーバーとの接続種類を列挙します
/// </summary>
public enum ServerConnection
{
    /// <summary>
    /// 接続先がマスターサーバーです
    /// </summary>
    MasterServer = 0,

    /// <summary>
    /// 接続先がゲームサーバーです
    /// </summary>
    GameServer = 1,

    /// <summary>
    /// 接続先がネームサーバーです
    /// </summary>
    NameServer = 2
}
