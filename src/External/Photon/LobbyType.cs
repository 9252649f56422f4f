/// <summary>
/// ロビーモードの種類を示す列挙型です
/// </summary>
public enum LobbyType : byte
{
    /// <summary>
    /// 標準ロビーモードです
    /// </summary>
    Default = 0,

    /// <summary>
    /// SQLロビーです
    /// </summary>
    SqlLobby = 2,

    /// <summary>
    /// 非同期ランダムロビーモードです
    /// </summary>
    AsyncRandomLobby = 3
}
