/// <summary>
/// 同期可能なクラスが使用するインタフェースです
/// </summary>
public interface IPunObservable
{
    /// <summary>
    /// PhotonViewにより分類されたゲームオブジェクトを同期させます
    /// </summary>
    /// <remarks>
    /// 何を転送して何を受け取るかは自由ですが、送信と受信は同一の順序で各値を処理する必要があります
    /// 設定できる値: int, byte, float, Vector3, Quaternion
    /// </remarks>
    /// <param name="stream">データストリーム</param>
    /// <param name="info">基本的情報</param>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
