/// <summary>
/// 自動同期するべき座標情報(transform)を示します
/// </summary>
public enum OnSerializeTransform
{
    /// <summary>
    /// 座標位置のみを転送します
    /// </summary>
    OnlyPosition = 0,

    /// <summary>
    /// 角度のみを転送します
    /// </summary>
    OnlyRotation = 1,

    /// <summary>
    /// スケールのみを転送します
    /// </summary>
    OnlyScale = 2,

    /// <summary>
    /// 座標と角度を転送します
    /// </summary>
    PositionAndRotation = 3,

    /// <summary>
    /// すべてを転送します
    /// </summary>
    All = 4
}
