/// <summary>
/// 参加モードの詳細です
/// </summary>
/// <remarks>
/// 今後、JoinType部屋参加に一緒に設定する方向に変更する
/// 予定のために暫定対応しています
/// JoinType側は非公開にヾ(*´∀｀*)ﾉ♪
/// </remarks>
public enum JoinMode : byte
{
    /// <summary>
    /// 通常
    /// </summary>
    Default = 0,

    /// <summary>
    /// 部屋がないとき部屋を作る
    /// </summary>
    CreateIfNotExists = 1,

    /// <summary>
    /// 参加部屋リストに入れる
    /// </summary>
    JoinOrRejoin = 2,

    /// <summary>
    /// 参加部屋リストに入っていたら参加
    /// </summary>
    RejoinOnly = 3
}
