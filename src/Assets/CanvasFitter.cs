using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// メインロジック内でCanvasの大きさスケール方向を調整
/// </summary>
public class CanvasFitter : MonoBehaviour
{
  // Use this for initialization
  void Awake()
  {
    // 16:9
    float targetRatio = 16 / 9.0f;
    // 画面の解像度比率
    float windowaspect = (float)Screen.width / (float)Screen.height;

    int direction = 0; // 幅基準
    // 外枠余白を計算
    if (windowaspect > targetRatio)
    {
      // 左右に余白が発生する
      direction = 1; // 高さ基準
    }
        
    // 0 scales by width and 1 by height. Screens wider than 16:9 scale by height, so the UI fits
    // vertically.
    CanvasScaler cs = gameObject.GetComponent<CanvasScaler>();
    cs.matchWidthOrHeight = direction;
  }
}
