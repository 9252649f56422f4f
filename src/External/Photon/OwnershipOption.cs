/// <summary>
/// PhotonViewの所有権の取り扱い方法を提供します
/// Inspectorで設定できます
/// </summary>
public enum OwnershipOption
{
    /// <summary>
    /// 固定設定
    /// </summary>
    Fixed = 0,

    /// <summary>
    /// 奪取可能
    /// </summary>
    Takeover = 1,

    /// <summary>
    /// 所有権リクエスト運用
    /// </summary>
    /// <remarks>
    /// 所持権操作する場合の対応が改修中に付き
    /// 使用はお控え下さいヾ(*´∀｀*)ﾉ♪
    /// </remarks>
    Request = 2
}
