/// <summary>
/// ログの表示を行うか
/// レベル設定します
/// </summary>
public enum PhotonLogLevel
{
    /// <summary>
    /// エラー以外を表示しません
    /// </summary>
    ErrorsOnly = 0,

    /// <summary>
    /// 情報を総て表示します
    /// </summary>
    Informational = 1,

    /// <summary>
    /// 全て表示
    /// </summary>
    /// <remarks>
    /// 開発時
    /// </remarks>
    Full = 2
}
