using UnityEngine;

/// <summary>
/// C#で作成した基盤環境
/// </summary>
public class CDEnvironment : MonoBehaviour
{
  //
  // Singletonパターンを適用、複数起動でも唯一のインスタンスだけにするようにした
  //

  // The singleton instance.
  private static CDEnvironment s_instance;

  // Must be the first code ran in the game when the game starts.
  
  void Awake()
  {
    // The first instance survives scene loads. Later copies, such as one from reloading the scene,
    // destroy themselves.
    if (s_instance == null)
    {
      // initialize the static instance to this instance.
      s_instance = this;

      // Do not destroy this instance in the new scenes.
      // This will detach this gameObject from the scene heirarchy and
      // put it into the DontDestroyOnLoad scene.
      Object.DontDestroyOnLoad(this.gameObject);

      // Add code that should occur ONLY on the first instance defined.
      // 垂直同期を60fps固定にしたら端末スペックが低いやつは処理が重くてマズい
      QualitySettings.vSyncCount = 0;
      // vSyncCount must be 0, or Unity ignores targetFrameRate.
      Application.targetFrameRate = 60;
    }
    else
    {
      // If an instance of this class already exists and it isn't this one - destroy this instance.
      Object.Destroy(this.gameObject);
    }
  }

  /// <summary>
  /// Null until the first instance's Awake has run.
  /// </summary>
  public static CDEnvironment Instance
  {
    get
    {
      return s_instance;
    }
  }
}
