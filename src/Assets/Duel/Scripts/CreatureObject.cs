/*
 * Drives the on-screen avatar of one duel creature from the per-frame creature and card data
 * passed in. StartCreature sets the motion, facing, shadow size, HP label offset and summon effect
 * when a card first appears or changes. UpdateCreature is meant to be called every frame: it
 * toggles visibility, re-runs StartCreature when the card id differs from the cached m_CardId,
 * then positions the avatar, advances its motion, and drives damage flashes, the support glow,
 * transparency, warp and status effects. The static shadow scales and HP display switch are shared
 * by all instances.
 */
using UnityEngine;


public class CreatureObject : MonoBehaviour {

  // パブリック変数:Inspector拡張が対応していないので
  // 変数にコメントを入れる

  // キャラクターアバターのオブジェクト
  public GameObject m_AvatarObj ;
  // HP表示させるためのオブジェクト
  public GameObject m_HpObj ;
  // 影を表示させるためのオブジェクト
  public GameObject m_ShadowObj ;
  // 召喚エフェクトのプレハブ
  public GameObject m_EffectSummonPrefab ;
  // 出現エフェクトのプレハブ
  public GameObject m_EffectAppearPrefab ;
  // 停止エフェクトのプレハブ
  public GameObject m_EffectParalyzePrefab ;
  // パワーアップエフェクトのプレハブ
  public GameObject m_EffectPowerUpPrefab ;
  // リジェネのプレハブ
  public GameObject m_EffectRegeneratePrefab ;
  // スキル発動時のカード色
  public Color32 m_EffectSupportColor ;
  // ワープエフェクトの種類分だけ用意しておくぞォ！
  public GameObject[] m_EffectWarpPrefab ;

  // 以下、プライベート変数
  int    m_MotionId ;          // モーションＩＤ
  float  m_Hp ;                // 体力
  float  m_Alpha ;             // 透明度の管理用
  float  m_FlashCount ;        // ヒットポイント減少後の点滅を行う時間管理
  float  m_SupportAnim ;       // スキル発動時のエフェクト

  GameObject  m_EffectSummon ;    // 召喚エフェクトのインスタンスを格納
  GameObject  m_EffectParalyze ;  // 停止エフェクトのインスタンスを格納
  Transform   m_PosTransform ;

  GameObject  m_EffectPowerUp;    // パワーアップエフェクトのインスタンスを格納
  GameObject  m_EffectRegenerate; // リジェネレートエフェクトのインスタンスを格納
  GameObject  m_EffectWarp ;      // ワープエフェクトのオブジェクト

  // private
  int   m_CardId = -1 ;         // キャッシュした値でカードが違うかを判定する
  /// <summary>
  /// Shadow multiplier chosen from s_ShadowScale by unit size in StartCreature and reused every
  /// frame for the shadow's X and Z.
  /// </summary>
  float m_ShadowScale = 1.0f ;
  /// <summary>
  /// Indexed by the card's unit size; SetShadowScale stores the large value at index 0 and the
  /// medium value at index 1.
  /// </summary>
  static float[] s_ShadowScale = {2.0f, 1.0f} ;
  static float[] s_SummonScale = {1.5f, 1.0f} ;
  static bool   s_HpValueDisplay = false ;
  // 敗北時の叫び声
  static SoundId[] s_DefeatCryList = new SoundId[]{
    SoundId.SN_cry_low,
    SoundId.SN_cry_high
  } ;



  //------------------------------------------------------
  // 定数値
  private abstract class Const {
    
    // 出現エフェクトのZ方向オフセット
    public const float AppearOffsetZ = -0.5f ;
  }
    
  //------------------------------------------------------
  // @brief 影の表示のスケール設定
  // @params mscale 中サイズでの拡大値
  // @params lscale 大サイズの拡大値
  // キャラクター召喚時に影の表示スケールを契約状態に合わせて変化させる
  // （元のままだと影が小さすぎるので）
  // 必ずStartの前に呼び出さないと正常に動かないかもしれない
  public static void
  SetShadowScale( float mscale, float lscale ) {

    // The large scale goes to index 0 and the medium scale to index 1, so unit size 0 gets lscale.
    s_ShadowScale[0] = lscale ;
    s_ShadowScale[1] = mscale ;
  }
    
  //------------------------------------------------------
  // @brief HP表示のON/OFF切り替え
  public static void 
  ToggleHpValueDisplay() {

    // Static, so one toggle switches the HP number on or off for every creature at its next
    // UpdateCreature.
    s_HpValueDisplay = ! s_HpValueDisplay ;
  }
    
  //------------------------------------------------------
  // @brief 生成のエフェクトと、影の表示に必要な情報をやる
  public bool
  StartCreature( ref EvviTor.Creature creature, int owner, ref EvviTor.CardData cardData,
      float reverse ) {

    // モーション情報
    m_MotionId  = creature.m_MotionId ;
    // Hands the sprite component both the card id and the motion id, so a card change reloads the
    // avatar's graphics.
    m_AvatarObj.GetComponent<SpriteMesh>().Load( creature.m_CardId ,m_MotionId ) ;

    // 左右を切り替える
    Vector3 v = new Vector3(
        ( owner == 0 ) ? reverse : -reverse , 1.0f , 1.0f ) ;
    // X carries the facing: owner 0 gets reverse and the other owner gets -reverse, mirroring the
    // two sides.
    m_AvatarObj.transform.localScale = v ;

    // 影
    // カードの大きさによって影の表示倍率を変える
    m_ShadowScale = s_ShadowScale[(int)cardData.m_UnitSize] ;
    // Reuses v, so the shadow is scaled only in X and Z (for example 2.0 for unit size 0 with the
    // default table) and stays flat in Y.
    v.x = v.z = m_ShadowScale ;
    v.y = 1.0f ;
    m_ShadowObj.transform.localScale = v ;

    // カードＩＤ
    if( m_CardId < 0 ) {
      // ＨＰ表示をカードの位置に合わせてずらしている
      float posY = creature.m_PositionY+DuelDisplay.GetCreatureOffsetY() ;
      // Translate is relative, so it runs only while m_CardId is still -1 (the first start); later
      // card changes would otherwise push the HP label further each time.
      m_HpObj.transform.Translate(0.0f , posY ,0.0f) ;
    }

    // HP
    m_Hp = creature.m_Hp ;

    // 透明度
    m_Alpha = 0.0f ;

    // 残り表示時間
    m_FlashCount = 0.0f ;

    // スキルエフェクトのアニメーション
    m_SupportAnim = 0.0f ;

    // カードＩＤの更新
    m_CardId = creature.m_CardId ;

    // 表示フラグ
    bool visible = ( creature.m_EffectBit & ((uint)EvviTor.DisplayEffectBit.NoDisplay) ) == 0 ;

    // 召喚エフェクト
    if( visible ) {

      // 座標
      Vector3 pos ;
      // Summon position is lifted one unit above the creature and moved one unit further toward
      // negative Z than its body.
      pos.x = creature.m_PositionX * reverse ;
      pos.y = creature.m_PositionY + 1.0f ;
      pos.z = -creature.m_PositionZ - 1.0f ;

      // インスタンス 
      m_EffectSummon =
        GameObject.Instantiate(m_EffectSummonPrefab , pos , Quaternion.identity) 
        as GameObject ;

      // カードサイズによってエフェクトの表示倍率を変える
      v.x = v.y = v.z = s_SummonScale[(int)cardData.m_UnitSize] ;
      // Summon effect size follows the unit size, for example 1.5 for index 0 of s_SummonScale.
      m_EffectSummon.transform.localScale = v ;

      // 透明度の初期値
      float alpha = 1.0f ;
      if( (creature.m_EffectBit & ((uint)EvviTor.DisplayEffectBit.Invisible)) != 0 ) {
        // ボス専用効果で半透明表示
        alpha = 0.5f ;
      }
      // m_Alpha stays 0 when the creature starts hidden, so a later visible update sees a change
      // to 1.0 and plays the appear effect.
      m_Alpha = alpha ;
    }
    // Returns false for a NoDisplay creature, and then no summon effect is created.
    return visible ;
  }

  //------------------------------------------------------
  // 下画面のキャラクター更新
  // @return  表示状態ならｔｒｕｅ
  public bool
  UpdateCreature( ref EvviTor.Creature creature,
      int owner, ref EvviTor.CardData cardData, float reverse ) {

      //------------------------------------------------------
      // 非表示なら処理終了
      if( (creature.m_EffectBit & ((uint)EvviTor.DisplayEffectBit.NoDisplay)) != 0 ) {

        // 非アクティブ化
        if( gameObject.activeSelf ) {
          // A NoDisplay creature is deactivated and the call stops here, so none of the position,
          // HP or effect updates below run for it.
          gameObject.SetActive(false) ;
        }
        return false ;
      }
      else
      {
        // ActiveになってなかったらActive化
        if( gameObject.activeSelf == false ) {
          // Reactivated before anything else so the rest of the update acts on a live object.
          gameObject.SetActive(true) ;
        }
      }

      // カードＩＤ変更でStartCreatureを行う
      if( m_CardId != creature.m_CardId ){
        // A different card id means a new card took this slot, so motion, shadow, HP cache and
        // summon effect are reset before drawing.
        StartCreature( ref creature , owner, ref cardData , reverse ) ;
      }

      // 自身の座標
      Vector3 pos ;
      pos.x = creature.m_PositionX * reverse ;
      pos.y = 0 ;
      pos.z = -creature.m_PositionZ ;
      // Root position is rewritten every frame with Y fixed at 0; height is applied to the avatar
      // child instead.
      transform.localPosition = pos ;

      // モーションチェック
      pos = m_AvatarObj.transform.localPosition ;
      // Height goes on the avatar child, so the shadow on the root stays at ground level.
      pos.y = creature.m_PositionY + DuelDisplay.GetCreatureOffsetY() ; // 上画面の場合は高さ補正する
      pos.z = DuelDisplay.GetCreatureOffsetZ() ;//相手の場合は変更する
      m_AvatarObj.transform.localPosition = pos ;

      SpriteMesh	mesh = m_AvatarObj.GetComponent<SpriteMesh>() ;

      // モーションが変更されているかチェック
      if( m_MotionId != creature.m_MotionId ) {
        // モーション変更
        m_MotionId = creature.m_MotionId ;
        // The animation is switched only when the motion id changes; the time below is still set
        // every frame.
        mesh.SetAnim(m_MotionId) ;
      }
      // モーションの時間設定
      mesh.SetTime( creature.m_MotionTime ) ;

      //------------------------------------------------------
      // ＨＰの情報
      // HP表示
      // 有効、無効の条件分岐
      if( s_HpValueDisplay ) {

        if(! m_HpObj.activeSelf) {
          // The HP text shows the HP truncated to an int, for example 12.7 shows as 12.
          m_HpObj.SetActive(true) ;
        }
        // テキストの入力
        m_HpObj.GetComponent<TextMesh>().text =((int)creature.m_Hp).ToString()
          ;
      }
      else {
        // 非アクティブ化
        if( m_HpObj.activeSelf ) {
          m_HpObj.SetActive(false) ;
        }
      }

      // エフェクト更新
      bool supported = (creature.m_EffectBit & ((uint)EvviTor.DisplayEffectBit.Support)) != 0 ;
      // The flash timer is copied to a local and written back once after the branch chain.
      float flashCount = m_FlashCount ; 
      // ダメージを受けたら点滅
      if( m_Hp > creature.m_Hp ) {
        // 白色で点滅
        mesh.SetFilterColor(Color.white) ;
        // A drop in HP since the last call starts a 0.1 second white flash; the branches below run
        // in order, so a flash takes priority over the support glow.
        flashCount = 0.1f ;

        //----------------------------------------------------------
        // 敗北時の叫び
        if ( (int)creature.m_Hp == 0 ) {
          // The cry plays only when the truncated HP reaches 0, and only if the card's cry index
          // falls within s_DefeatCryList.
          uint cryType = (uint)cardData.m_DefeatCry ;
          if( cryType < s_DefeatCryList.Length ) {
            // 敗北時のセリフ再生
            SoundManager.SePlay( s_DefeatCryList[cryType] ) ;
          }
        }
      }
      else if( flashCount > 0.0f ) {
        //----------------------------------------------------------
        // 点滅中の処理
        flashCount -= Time.deltaTime ;
        // When the timer runs out the filter is cleared and the timer is clamped to 0, so the next
        // frame can reach the support branches.
        if( flashCount <= 0.0f ) {
          flashCount = 0.0f ;
          mesh.SetFilterColor(Color.clear) ;
        }
      }
      // スキル効果エフェクト
      else if( supported ) {
        Color32 color = m_EffectSupportColor ;
        // Glow alpha is the positive half of a sine, scaled to at most 128; at 90 degrees it is
        // 128, and from 180 to 360 degrees it is 0.
        color.a = (byte)(Mathf.Max(0.0f , Mathf.Sin( m_SupportAnim*Mathf.Deg2Rad )) *128) ;
        mesh.SetFilterColor(color) ;

        // At 600 degrees per second, one 360 degree cycle takes 0.6 seconds, half of it glowing.
        m_SupportAnim += 600.0f * Time.deltaTime ;
      }
      else {
        Color32 color = m_EffectSupportColor ;
        color.a = 0 ;
        mesh.SetFilterColor(color) ;
        // The phase is reset so the next support glow starts from zero alpha.
        m_SupportAnim = 0.0f ;
      }
      m_FlashCount = flashCount ;
      // The HP is cached after the comparison above, so the next frame detects only new damage.
      m_Hp = creature.m_Hp ;

      // 透明度は50%に（ボスバトル） or 通常は100%
      float alpha ;
      // ボスバトル用エフェクトは50％
      if( (creature.m_EffectBit & ((uint)EvviTor.DisplayEffectBit.Invisible)) != 0 ){
        alpha = 0.5f ;
      }
      else {
        alpha = 1.0f ;
      }

      // 透明度更新
      mesh.SetAlpha(alpha) ;

      //------------------------------------------------------
      // 透明状態から通常表示になった場合のエフェクト再生処理
      if( m_Alpha != alpha ) {
        // The appear effect plays only on the frame the alpha changes to 1.0, not while the
        // creature stays opaque.
        m_Alpha = alpha ;
        if( alpha == 1.0f ) {

          // エフェクトのインスタンス化
          pos.x = creature.m_PositionX * reverse ;
          pos.y = creature.m_PositionY + DuelDisplay.GetCreatureOffsetY() ; // 上画面の場合は高さ補正する
          // Same X, height and Z offsets as the avatar, plus AppearOffsetZ to draw the effect in
          // front of the creature.
          pos.z = -creature.m_PositionZ + DuelDisplay.GetCreatureOffsetZ() + Const.AppearOffsetZ;//相手の場合は変更する
          GameObject.Instantiate(m_EffectAppearPrefab , pos , Quaternion.identity) ;
        }
      }

      // ローカル座標のAvatarObjのスケール
      Vector3 scale ;
      // Stays at 1 unless a warp or summon effect supplies an "_avatar" scale.
      scale.x = scale.y = scale.z = 1.0f ;

      bool useShadow = true ;
      if( creature.m_WarpTime > 0 ) {

        // インスタンス化して無いならインスタンス化してアニメ再生
        if( m_EffectWarp == null ) {
          // The warp effect is created once per warp and chosen by the warp type as an index into
          // m_EffectWarpPrefab.
          m_EffectWarp = GameObject.Instantiate(
            m_EffectWarpPrefab[(int)creature.m_WarpType]
            ) as GameObject ;
        }
        // 逆再生したいけど、時間に従ってセットなので
        // ローカルで逆再生処理を行っている
        m_EffectWarp.GetComponent<Animator>().Play(0 , -1 ,
          ((float)(60 - creature.m_WarpTime))/60.0f) ;

        // 「_avatar」オブジェクトのスケールを見る
        Transform warpAvatarT = m_EffectWarp.transform.FindChild("_avatar") ;
        pos = m_AvatarObj.transform.localPosition ;
        // The avatar's height follows the effect's "_avatar" child, and that child's scale becomes
        // the avatar scale.
        pos.y += warpAvatarT.localPosition.y ;
        m_AvatarObj.transform.localPosition = pos ;

        scale = warpAvatarT.localScale ;

        // 影はエフェクトの「下」に来るように表示位置を調節
        useShadow = (pos.y >= 0.0f) ;
      }
      else if( m_EffectWarp != null ) {
        // The warp effect is destroyed once the warp time reaches 0, so the next warp creates a
        // new one.
        GameObject.Destroy(m_EffectWarp) ;
        m_EffectWarp = null ;
      }
      // 影の有効状態の切り替え
      if( m_ShadowObj.activeSelf != useShadow ) {
        m_ShadowObj.SetActive( useShadow ) ;
      }

      // 召喚エフェクト
      if( m_EffectSummon == null ) {
        m_EffectSummon = null ;
      }
      else {

        // 「_avatar」オブジェクトのスケールを見る
        Transform avatarT = m_EffectSummon.transform.FindChild("_avatar") ;
        // When a summon effect exists, its "_avatar" scale replaces any warp scale taken above.
        scale = avatarT.localScale ;
      }

      //------------------------------------------------------
      // 影の様子をセットする
      Vector3 v ;
      // Shadow width and depth follow the avatar scale times the unit-size multiplier; Y stays
      // flat.
      v.x = scale.x * m_ShadowScale ;
      v.y = 1.0f ;
      v.z = scale.z * m_ShadowScale ;
      m_ShadowObj.transform.localScale = v ;

      // 適用
      scale.x *= ( owner == 0 ) ? reverse : -reverse ;
      // Z is forced to 1 after the shadow has used it, and X carries the owner's facing as in
      // StartCreature.
      scale.z = 1 ;
      m_AvatarObj.transform.localScale = scale ;

      //------------------------------------------------------
      // スキルエフェクトの描画更新
      UpdateEffect(
          (creature.m_EffectBit & (uint)EvviTor.DisplayEffectBit.Paralyze) != 0, 
          ref m_EffectParalyze, m_EffectParalyzePrefab, true) ;
      // Only the paralyze effect passes avatar = true, so only it moves the creature by its
      // "_avatar" offset.
      UpdateEffect(
          (creature.m_EffectBit & (uint)EvviTor.DisplayEffectBit.PowerUp) != 0,
          ref m_EffectPowerUp, m_EffectPowerUpPrefab) ;
      UpdateEffect((creature.m_EffectBit & (uint)EvviTor.DisplayEffectBit.Regenerate) != 0,  
          ref m_EffectRegenerate, m_EffectRegeneratePrefab ) ;

      return true ;
  }

  //------------------------------------------------------
  // スキルエフェクトの更新処理
  void UpdateEffect( bool on, ref GameObject obj, GameObject prefab, 
      bool avatar = false ) {

    // 表示状態
    if(on) {
      // インスタンスを作成する
      if( obj == null ) {
        obj = GameObject.Instantiate( prefab ) as GameObject ;
        // Passing false keeps the prefab's local transform, placing the effect relative to this
        // creature.
        obj.transform.SetParent( transform, false ) ;
        if( avatar ) {
          m_PosTransform = obj.transform.FindChild("_avatar") ;
        }
      }
      if( avatar ) {
        // The root's localPosition is reassigned earlier in UpdateCreature every call, so this
        // offset does not build up from frame to frame.
        transform.Translate(m_PosTransform.localPosition) ;
      }
    }
    // 非表示処理
    else if( obj != null ) {
      Destroy(obj) ;
      obj = null ;
    }
  }
}
