/*
 * Fires a particle burst toward a star object found by name, then shows that star when the
 * particles should have arrived. Start finds the star's on-screen center and projects it onto the
 * Z = 0 plane. It then sets the particle speed so the distance is covered in one start lifetime
 * and turns the emitter to face that point. Update counts elapsed time and activates the star once
 * that lifetime has passed.
 */
using UnityEngine;

public class DuelAchievementEffect : MonoBehaviour {

  private GameObject    m_StarObject ;
  private bool          m_AnimStart ;

  private float         m_Time ;
  private float         m_AnimStartTime ;

  // Use this for initialization
  void Start () {
    // object取得
    m_StarObject = GameObject.Find(DuelDisplay.s_StarObjectName) ;

    // RectTransform取得
    RectTransform rt = m_StarObject.transform as RectTransform ;

    // 四隅座標取得
    Vector3[] corners = new Vector3[4] ;
    rt.GetWorldCorners(corners) ;
    // Corners 0 and 2 are opposite corners of the rect, so their average is its center, converted
    // to viewport coordinates.
    Vector3 position = Camera.main.WorldToViewportPoint((corners[0] + corners[2])/2.0f) ;
    position.z = 0.0f ;

    // XY平面の法線
    Vector3 normal ;
    normal.x = 0 ;
    normal.y = 0 ;
    normal.z = -1 ;

    // XY平面に投射した座標のビューポート座標を計算
    Plane xyPlane = new Plane( normal, 0.0f ) ;
    Ray  ray = Camera.main.ViewportPointToRay(position) ;
    float enter ;
    // A normal of (0,0,-1) with distance 0 is the Z = 0 plane; the hit point is where the camera
    // ray through the star's center crosses it.
    xyPlane.Raycast( ray, out enter ) ;
    Vector3 targetPos = ray.GetPoint(enter) ;

    ParticleSystem ps = this.GetComponent<ParticleSystem>() ;
    ParticleSystem.MainModule psMain = ps.main ;

    Vector3 dist = targetPos - this.transform.position ;

    // 開始時間に等速で届くような速度をセットする
    m_AnimStartTime = psMain.startLifetime.constant ;
    // The speed covers the distance in exactly one lifetime, for example 6 units with a 1.5 second
    // lifetime gives a speed of 4.
    float speed = dist.magnitude / psMain.startLifetime.constant ;

    psMain.startSpeed = speed ;

    // 目標の方向へ向けて打ち出すように回転を調整
    float rotateZ =
      -Mathf.Atan2(dist.y , dist.x) * Mathf.Rad2Deg ;
    // The angle from atan2 points the emitter toward the target within the XY plane.
    this.transform.localEulerAngles =new Vector3(
        rotateZ, 90.0f, 0.0f) ;
  }


  //----------------------------------------------------------
  // @brief 到着時間が経過したらスターを表示する。
  void
    Update () {
    m_Time += Time.deltaTime ;

    // スター展開条件
    if(!m_AnimStart && m_Time >= m_AnimStartTime) {

      // スター表示
      m_StarObject.SetActive(true) ;

      m_AnimStart = true ;
    }
  }

}
