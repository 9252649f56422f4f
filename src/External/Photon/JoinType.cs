/// <summary>
/// 部屋参加方法を内部管理するための制御用です
/// </summary>
internal enum JoinType
{
    /// <summary>
    /// 部屋作成
    /// </summary>
    CreateRoom = 0,

    /// <summary>
    /// 名前指定入室
    /// </summary>
    JoinRoom = 1,

    /// <summary>
    /// ランダム入室
    /// </summary>
    JoinRandomRoom = 2,

    /// <summary>
    /// 部屋が無かったら作って入る
    /// </summary>
    JoinOrCreateRoom = 3
}
