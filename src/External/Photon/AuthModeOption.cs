/// <summary>
/// Photon認証を行うタイミングを示す列挙型
/// </summary>
public enum AuthModeOption
{
    /// <summary>
    /// マスターサーバーへの接続の都度、認証を行います
    /// </summary>
    Auth = 0,

    /// <summary>
    /// 初回の認証時に取得したトークンを再利用します
    /// </summary>
    AuthOnce = 1,

    /// <summary>
    /// WebSocket Security (wss://) を利用し、マスターサーバーへの接続の都度、認証を行います
    /// </summary>
    AuthOnceWss = 2
}
