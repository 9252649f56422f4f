using UnityEngine;

/// <summary>
/// iPadやAndroidタブレット向け調整部
/// </summary>
public class CameraFitter : MonoBehaviour {
  // Use this for initialization
  void Awake () {
    // 16:9
    float targetRatio = 16 / 9.0f;
    // 画面の解像度比率
    float windowaspect = (float)Screen.width / (float)Screen.height;

    // 外枠余白を計算
    if (windowaspect > targetRatio)
    {
      // 左右に黒い幕が発生する
      float h = Screen.height * targetRatio;
      // 左右の黒帯の幅
      h = ( Screen.width - h ) / 2.0f;
      // 元の幅に対する割合にする
      h /= Screen.width;
      // Only screens wider than 16:9 get side bars. For example, 2400x1080 shows 1920 wide,
      // leaving 240 per side, so the rect is x 0.1 and width 0.8.
      Camera c = gameObject.GetComponent<Camera>();
      c.rect = new Rect(h, 0, 1 - h - h, 1.0f);
    }
  }
}
