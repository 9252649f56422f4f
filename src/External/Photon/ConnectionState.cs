/// <summary>
/// サーバー接続状態を示す列挙型です
/// </summary>
public enum ConnectionState
{
    /// <summary>
    /// サーバーとの接続がない状態です
    /// </summary>
    Disconnected = 0,

    /// <summary>
    /// サーバーに接続中です
    /// サーバーとのハンドシェイクを実行している状態です。接続が完了するかタイムアウトするまでこの状態は解除されません。
    /// </summary>
    Connecting = 1,

    /// <summary>
    /// サーバーへの接続が完了した状態です
    /// </summary>
    Connected = 2,

    /// <summary>
    /// サーバーから切断中です
    /// タイムアウトやサーバー から切断されたなど、接続が解除された状態です。
    /// Disconnectを呼び出した事により発生した切断の場合、
    /// PUNにはこの状態への変更通知は送られず 、直接Disconnectedに遷移します
    /// </summary>
    Disconnecting = 3,

    /// <summary>
    /// 初期化
    /// </summary>
    InitializingApplication = 4
}
