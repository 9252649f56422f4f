using UnityEngine;

/// <summary>
/// プレハブの利用を行うクラスが使用するインタフェースです
/// </summary>
public interface IPunPrefabPool
{
    /// <summary>
    /// プレハブの生成を行います
    /// </summary>
    /// <param name="prefabId">プレハブID(ファイル名)</param>
    /// <param name="position">生成位置</param>
    /// <param name="rotation">生成角度</param>
    /// <returns>生成したゲームオブジェクト</returns>
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

    /// <summary>
    /// ゲームオブジェクトの削除を行います
    /// </summary>
    /// <param name="gameObject">削除対象のゲームオブジェクト</param>
    void Destroy(GameObject gameObject);
}
