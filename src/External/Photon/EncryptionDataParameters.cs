/// <summary>
/// 通信データの暗号化について設定を行います
/// </summary>
public static class EncryptionDataParameters
{
    /// <summary>
    /// マスター・ゲームサーバーとの通信の暗号化モードを変更します
    /// SetPropertyメソッドで変更します
    /// </summary>
    public const byte Mode = 0;

    /// <summary>
    /// 暗号化に使われるクライアントでキーを生成するパラメータ1
    /// SetPropertyメソッドで変更します
    /// </summary>
    public const byte Secret1 = 1;

    /// <summary>
    /// 暗号化に使われるクライアントでキーを生成するパラメータ2
    /// SetPropertyメソッドで変更します
    /// </summary>
    public const byte Secret2 = 2;
}

/// <summary>
/// 暗号化に利用される暗号アルゴリズムの種類
/// </summary>
public enum EncryptionMode
{
    /// <summary>
    /// ペイロードの暗号化を行います
    /// </summary>
    PayloadEncryption,

    /// <summary>
    /// UDPのデータの暗号化を行います
    /// </summary>
    DatagramEncryption = 10
}
