/// <summary>
/// 物理挙動の同期方向を示します
/// </summary>
public enum OnSerializeRigidBody
{
    /// <summary>
    /// 速度のみ転送します
    /// </summary>
    OnlyVelocity = 0,

    /// <summary>
    /// 角速度のみ転送します
    /// </summary>
    OnlyAngularVelocity =  1,

    /// <summary>
    /// 両方を転送します
    /// </summary>
    All = 2
}
