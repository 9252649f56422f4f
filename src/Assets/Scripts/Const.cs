/*
 * Holds the game's tuning constants and the player's card, deck and time data, each kept in two
 * forms. The Serializable classes carry plain values for saving. Card and Book hold the same
 * values passed through DataProtector.Mask, and each is paired with a DataChecker. A load goes
 * through Set(SerializableX) and then Freeze, and a save goes through SerializableX.Set(live
 * object). Mutators that change checked fields test IsValid first (unless an ini flag skips it)
 * and call Freeze last. DateTimeHolder stores a DateTime's fields the same masked way and
 * round-trips them through a space-separated string, while GameInfoData is an unmasked record of a
 * match.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//=============================================================================
// 定数
//=============================================================================
public abstract class Const
{
    // いじれない
    public const int CardMaxInBook      = 8;
    public const int BookMax            = 3;
    public const int InitRate           = 0;
    public const int PowerMax           = 3;

    // いじれる
    public const int NormalPowerMax     = 6; // 通常体力回復枠
    public const int PowerCntMax        = 180;
    /// <summary>
    /// Both products are fixed at compile time: 120.0 * 60.0 is 7200.0 and 30.0 * 60.0 is 1800.0,
    /// kept as doubles.
    /// </summary>
    public const double PowerGetTime    = 120.0 * 60.0;
    public const double NormalPowerGetTime = 30.0 * 60.0;
    public const int RetryMax           = 3;
    public const int CurrentUserError   = -300;
    public const int GpMax              = 999999999;
    public const int GpDispMax          = 9999999;
    public const int CepterMaxLevel     = 10;
    public const int CepterMaxExp       = 999999;
    /// <summary>
    /// Upper bound applied by Card.SetExp and Card.AddExp; any larger value is clamped down to
    /// 99999.
    /// </summary>
    public const int CardMaxExp         = 99999;
    public const int DateChange         = 4;        // 深夜帯に挑戦できないように
    /// <summary>
    /// 10 * 60 evaluates to 600.
    /// </summary>
    public const int MainteCheckTime    = 10 * 60;
    public const int PlayerMagic        = 242598766;
    public const int RankMax            = 10000;
    public const int TipsTime           = 5;
    public const int TipsType           = 3;
    /// <summary>
    /// Card.GetSt, GetHp and GetAttackRatio return this in place of level-based stats whenever the
    /// card is not a unit.
    /// </summary>
    public const float SpellStHp        = 900000f; // 死ぬ
    public const int NewsMax            = 999999;
    public const int TicketMax          = 999;
    /// <summary>
    /// int.MaxValue - 2 is 2147483645.
    /// </summary>
    public const int TicketLMax         = int.MaxValue - 2;
    public const int QueryLimit         = 1000;
    public const int ReplayLimit        = 15;
    public const int RankingFixDay      = 99;
    public const int RateMax            = 999999;
    public const int RankPtMax          = 999999;
    public const float CancelTime       = 3.0f;
    public const int ChangeGpMax        = 999999;
    public const float mBaaSTimeOut     = 120f;
    public const int QuestRetryMax      = 10;
    public const float CcuTime          = 180.0f; // 3分ごとにCCU更新
    public const float BuyTime          = 90.0f;

    public const int MyReplayMax        = 5;

    public const int AiRate             = 200;

    public const float FreezeTime       = 2.5f; // 試合終了時の停止スパン
};

//=============================================================================
// カード
//=============================================================================
[System.Serializable]
public class SerializableCard
{
    /// <summary>
    /// Plain, unmasked copies of Card's values laid out for Unity serialization;
    /// Card.Set(SerializableCard) masks them again on load. Card's index field has no counterpart
    /// here.
    /// </summary>
    [UnityEngine.SerializeField] private bool m_unlock;
    [UnityEngine.SerializeField] private int m_id;
    [UnityEngine.SerializeField] private int m_lvl;
    [UnityEngine.SerializeField] private int m_exp;
    [UnityEngine.SerializeField] private bool m_new;

    //-------------------------------------------------------------------------
    // コンストラクタ
    //-------------------------------------------------------------------------
    public SerializableCard()
    {
    }

    // リスト保存用
    public void Set(Card c)
    {
        // Reads through Card's getters, which unmask, so the saved fields hold plain values.
        m_unlock = c.Unlocked();
        m_id = c.GetId();
        m_lvl = c.GetLevel();
        m_exp = c.GetExp();
        m_new = c.IsNew();
    }

    public bool        Unlocked(){ return m_unlock;    }
    public int         GetId()   { return m_id;        }
    public int         GetLevel(){ return m_lvl;       }
    public int         GetExp()  { return m_exp;       }
    public bool        IsNew()   { return m_new;       }
};

/// <summary>
/// １枚のカードパラメータ.
/// </summary>
public class Card : IValidater
{
    /// <summary>
    /// Every field except m_checker and m_cardSpec is stored in the form returned by
    /// DataProtector.Mask. Each getter applies Mask again to recover the plain value, the same
    /// round trip SetCardSpec relies on.
    /// </summary>
    private DataChecker     m_checker = null;
    private int             m_id;
    private int             m_idx;
    private bool            m_unlock;
    private int             m_lvl;
    private int             m_exp;
    private bool            m_dirty;
    private bool            m_new;
    /// <summary>
    /// Filled by SetCardSpec. Until then, every method that reads it (name, rarity, stats, IsUnit
    /// and the like) throws NullReferenceException, while IsValid just skips it when null.
    /// </summary>
    private CardSpec        m_cardSpec;

    //-------------------------------------------------------------------------
    // コンストラクタ
    //-------------------------------------------------------------------------
    public Card(int no, int idx)
    {
        // The checker has to exist before Freeze runs at the end of the constructor.
        InitChecker();

        DataProtector dp = DataProtector.Instance;
        m_id      = dp.Mask(  no );
        m_idx     = dp.Mask(  idx );
        m_unlock  = dp.Mask(  false );
        m_lvl     = dp.Mask(  0 );
        m_exp     = dp.Mask(  0 );
        m_dirty   = dp.Mask(  true );
        m_new     = dp.Mask(  false );

        Freeze();
    }

    // コピーコンストラクタ
    public Card(Card c)
    {
        InitChecker();

        DataProtector dp = DataProtector.Instance;
        // Fields are copied in their stored masked form, so no Mask round trip is needed.
        // m_cardSpec is not copied and must be resolved again with SetCardSpec, and the copy
        // always starts dirty.
        m_id        = c.m_id;
        m_idx       = c.m_idx;
        m_unlock    = c.m_unlock;
        m_lvl       = c.m_lvl;
        m_exp       = c.m_exp;
        m_dirty     = dp.Mask(  true );
        m_new       = c.m_new;

        Freeze();
    }

    //-------------------------------------------------------------------------
    // バリデーター
    //-------------------------------------------------------------------------
    public DataChecker Checker { get { return m_checker; } }

    public void InitChecker()
    {
        m_checker = new DataChecker(this, false);
    }

    public bool IsValid()
    {
        // A spec that fails its own check makes the card invalid; a null spec does not.
        if (m_cardSpec != null && !m_cardSpec.IsValid()) {
            return false;
        }
        return Checker.IsValid();
    }

    public void Freeze()
    {
        Checker.Freeze();
    }

    public uint Sum()
    {
        // Reset first so the total covers only the values added in this call.
        Checker.Reset();
        Checker.Sum(m_id);
        Checker.Sum(m_idx);
        Checker.Sum(m_unlock);
        Checker.Sum(m_lvl);
        Checker.Sum(m_exp);
        Checker.Sum(m_new);
        // The cross terms use the stored masked values, so changing one field shifts several
        // terms. With stored id 5, level 2 and exp 10, s0 is (5-2)*10 = 30 and s1 is (5+10)*2 =
        // 30. The products can wrap around in unchecked int arithmetic.
        int s0 = ((m_id - m_lvl) * m_exp);
        int s1 = ((m_id + m_exp) * m_lvl);
        Checker.Sum(s0);
        Checker.Sum(s1);
        return Checker.Total();
    }

    //-------------------------------------------------------------------------
    // リスト読み込み用
    //-------------------------------------------------------------------------
    public void Set(SerializableCard card)
    {
        // m_idx is left as it was. The dirty flag is cleared, so a freshly loaded card does not
        // count as changed.
        DataProtector dp = DataProtector.Instance;
        m_id     = dp.Mask( card.GetId() );
        m_unlock = dp.Mask( card.Unlocked() );
        m_lvl    = dp.Mask( card.GetLevel() );
        m_exp    = dp.Mask( card.GetExp() );
        m_dirty  = dp.Mask( false );
        m_new    = dp.Mask( card.IsNew() );

        Freeze();
    }

    public void SetCardSpec()
    {
        DataProtector dp = DataProtector.Instance;
        // Mask turns the stored id back into the plain id before the lookup.
        m_cardSpec = ResourceManager.Instance.GetCardSpec(dp.Mask(m_id));
    }

    /// <summary>
    /// カードのIDを返します.
    /// </summary>
    /// <returns>カードのID</returns>
    public int GetId()
    {
        DataProtector dp = DataProtector.Instance;
        return  dp.Mask( m_id );
    }

    /// <summary>
    /// カードのIDxを返します.
    /// </summary>
    /// <returns>カードのIDx</returns>
    public int GetIdx()
    {
        DataProtector dp = DataProtector.Instance;
        return  dp.Mask( m_idx );
    }

    /// <summary>
    /// 保持しているかをセットします.
    /// </summary>
    /// <param name="ini">初期化時は無視する</param>
    public bool Unlock(bool ini)
    {
        // With ini false, an invalid card is left unchanged and false is returned; with ini true
        // the check is skipped.
        if (!ini && !IsValid()) {
            return false;
        }

        DataProtector dp = DataProtector.Instance;
        m_unlock = dp.Mask( true );
        m_dirty  = dp.Mask( true );

        Freeze();

        return true;
    }

    /// <summary>
    /// カードを保持しているかどうかを返します.
    /// </summary>
    /// <returns>true:保持している false:保持していない</returns>
    public bool Unlocked()
    {
        DataProtector dp = DataProtector.Instance;
        return  dp.Mask( m_unlock );
    }

    /// <summary>
    /// レベルを返します.
    /// </summary>
    public int GetLevel()
    {
        DataProtector dp = DataProtector.Instance;
        return ( dp.Mask( m_lvl ) );
    }

    /// <summary>
    /// レベルをセットし、箱を見たかどうかの設定も行います.
    /// </summary>
    /// <param name="lvl">レベル</param>
    /// <param name="ini">初期化時は無視する</param>
    /// <param name="newC">新規取得時はtrue</param>
    public bool SetLevel(int lvl, bool ini, bool newC)
    {
        if (!ini && !IsValid()) {
            return false;
        }

        DataProtector dp = DataProtector.Instance;
        m_lvl   = dp.Mask( lvl );
        // newC can only set the new flag; passing false leaves an existing true flag alone.
        if (newC)
        {
            m_new = dp.Mask( true );
        }

        m_dirty = dp.Mask( true );

        Freeze();

        return true;
    }

    /// <summary>
    /// リミットブレイクする際に経験値を消費します.
    /// </summary>
    /// <param name="exp">消費する経験値</param>
    public bool LevelUp(int exp)
    {
        if (!IsValid()) {
            return false;
        }

        DataProtector dp = DataProtector.Instance;
        // The stored exp is unmasked, reduced by the cost and masked again, with no clamp at zero;
        // CanLevelUp is where the cost is compared with exp. With exp 500 and a cost of 300, exp
        // becomes 200 and the level rises by one.
        m_exp = dp.Mask( dp.Mask( m_exp ) - exp );
        m_lvl = dp.Mask( dp.Mask( m_lvl ) + 1 );

        m_dirty = dp.Mask( true );

        Freeze();

        return true;
    }

    /// <summary>
    /// 経験値を返します.
    /// </summary>
    /// <returns>経験値</returns>
    public int GetExp()
    {
        DataProtector dp = DataProtector.Instance;
        return ( dp.Mask( m_exp ) );
    }

    /// <summary>
    /// 経験値を登録すします。
    /// </summary>
    /// <param name="exp">経験値</param>
    public bool SetExp(int exp)
    {
        if (!IsValid()) {
            return false;
        }

        DataProtector dp = DataProtector.Instance;
        // Only the upper bound is clamped; a negative exp is stored as given.
        if (exp > Const.CardMaxExp)
        {
            exp = Const.CardMaxExp;
        }

        m_exp   = dp.Mask( exp );
        m_dirty = dp.Mask( true );

        Freeze();

        return true;
    }

    /// <summary>
    /// 経験値を加算します.
    /// </summary>
    /// <param name="exp">経験値</param>
    public bool AddExp(int exp)
    {
        if (!IsValid()) {
            return false;
        }

        DataProtector dp = DataProtector.Instance;
        // The new total is the plain stored exp plus the argument, then clamped: 99990 + 20 =
        // 100010 becomes 99999.
        exp += dp.Mask( m_exp );
        if (exp > Const.CardMaxExp)
        {
            exp = Const.CardMaxExp;
        }

        m_exp   = dp.Mask( exp );
        m_dirty = dp.Mask( true );

        Freeze();

        return true;
    }

    /// <summary>
    /// カードの合成を行い計算移行の経験値を自身に加算します.
    /// merge use.
    /// </summary>
    /// <param name="lvl">合成する側のレベル</param>
    /// <param name="n">n回処理したか</param>
    /// <param name="isNew">新規か</param>
    public bool Merge(int lvl, int n, out bool isNew)
    {
        // isNew stays true only on the branch for a card still at level 0.
        isNew = true;
        // A card above level 0 takes the merge as experience from CardSpec.GetMergeExp; a card at
        // level 0 is unlocked and given a starting level instead.
        if (GetLevel() > 0)
        {
            isNew = false;
            // Returns false without adding exp when the shared CardSpecParam data fails its check.
            if (!CardSpecParam.Instance.IsValid()) {
                return false;
            }

            int exp = CardSpec.GetMergeExp(lvl, n);
            return AddExp(exp);     
        }
        else
        {
            // 新規ならレベルを取得
            if (!Unlock(false)) {
                return false;
            }

            // The starting level comes from the CepterData looked up by lvl together with this
            // card's rarity, so m_cardSpec must already be set. SetLevel is called with newC true
            // so the card is flagged as new.
            bool cheat;
            CepterData cd = ResourceManager.Instance.GetCepterData(lvl, out cheat);
            // A cheat flag from the lookup or an invalid CepterData stops the merge with false.
            if (cheat || !cd.IsValid()) {
                return false;
            }

            if ( ! SetLevel(cd.GetCardLevel(GetRarity()),false,true) ) {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// セーブファイルが古いかどうかをチェックできるようにダーティフラグを使用する.
    /// </summary>
    /// <param name="d">true:古い false:更新済み</param>
    public void Dirty(bool d)
    {
        // Only the dirty flag changes and Freeze is not called; m_dirty is not part of Sum, so the
        // checksum is unaffected.
        DataProtector dp = DataProtector.Instance;
        m_dirty = dp.Mask( d );
    }

    /// <summary>
    /// セーブファイルが古いかどうかをチェック.
    /// </summary>
    /// <returns>true:古い false:更新済み</returns>
    public bool IsDirty()
    {
        DataProtector dp = DataProtector.Instance;
        return ( dp.Mask( m_dirty ) );
    }

    /// <summary>
    /// 箱を初見にセットす.
    /// </summary>
    /// <param name="d">true:初見</param>
    public bool SetNew(bool d)
    {
        if (!IsValid()) {
            return false;
        }

        DataProtector dp = DataProtector.Instance;
        m_new   = dp.Mask( d );
        m_dirty = dp.Mask( true );

        Freeze();

        return true;
    }

    /// <summary>
    /// 箱が初見かどうかを調べます.
    /// </summary>
    /// <returns>true:初見 false:初見ではない</returns>
    public bool IsNew()
    {
        DataProtector dp = DataProtector.Instance;
        return ( dp.Mask( m_new ) );
    }

    /// <summary>
    /// カードの仕様をゲッタ.
    /// </summary>
    /// <returns>カードの仕様</returns>
    public CardSpec GetCardSpec()
    {
        return ( m_cardSpec );
    }

    /// <summary>
    /// カード名を返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>カード名</returns>
    public string GetName()
    {
        return ( m_cardSpec.GetName() );
    }

    /// <summary>
    /// カードのブロック番号を返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>カードのブロック番号</returns>
    public int GetBlock()
    {
        return ( m_cardSpec.GetBlock() );
    }

    /// <summary>
    /// レアリティを返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>レアリティ</returns>
    public CardSpec.eRarity GetRarity()
    {
        return ( m_cardSpec.GetRarity() );
    }

    /// <summary>
    /// レアリティを文字列で返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>レアリティの文字列</returns>
    public string GetRarityStr()
    {
        return ( m_cardSpec.GetRarityStr() );
    }

    /// <summary>
    /// 最大レベルを返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>最大レベル</returns>
    public int GetMaxLevel()
    {
        return ( m_cardSpec.GetMaxLevel() );
    }

    /// <summary>
    ///コストを返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>コスト</returns>
    public int GetCost()
    {
        return ( m_cardSpec.GetCost() );
    }

    /// <summary>
    ///カードの種別を返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>カードの種別</returns>
    public CardSpec.eCardType GetCardType()
    {
        return ( m_cardSpec.GetCardType() );
    }

    /// <summary>
    /// カードの種別を文字列で返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>カードの種別の文字列</returns>
    public string GetCardTypeStr()
    {
        return ( m_cardSpec.GetCardTypeStr() );
    }

    /// <summary>
    /// 攻撃力を返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>攻撃力</returns>
    public float GetSt()
    {
        // Non-unit cards report Const.SpellStHp instead of a level-based value.
        if (IsUnit())
        {
            return ( m_cardSpec.GetSt( GetLevel() ) );
        }
        return Const.SpellStHp;
    }

    /// <summary>
    /// HPを返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>HP</returns>
    public float GetHp()
    {
        if (IsUnit())
        {
            return ( m_cardSpec.GetHp( GetLevel() ) );
        }
        return Const.SpellStHp;
    }

    ///<summary>
    /// 次のレベルに上がるための経験値を返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>経験値</returns>
    public int GetNextExp()
    {
        // Uses the static CardSpec table with only the level, unlike GetNextGp, which asks this
        // card's own spec.
        return ( CardSpec.GetNextExpCard( GetLevel() ) );
    }

    ///<summary>
    /// 次のレベルにあがるためのG数を返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>G数</returns>
    public int GetNextGp()
    {
        return ( m_cardSpec.GetNextGpCard( GetLevel() ) );
    }

    /// <summary>
    /// リミットブレイクが可能かどうかを返します。
    /// </summary>
    /// <returns>true:可能 false:不可</returns>
    public bool CanLevelUp(out bool cheat, out bool maxLvl, int cexp)
    {
        // Both out values are assigned before any return, so every path leaves them defined.
        maxLvl = false;

        cheat = false;
        // A failed integrity check is reported through cheat rather than as a plain false.
        if (!IsValid()) {
            cheat = true;
            return false;
        }

        int lvl = GetLevel();
        // Checks run in order. Reaching the max level sets maxLvl, a level below 1 returns false
        // with no flag, and only then is exp compared.
        if (lvl >= GetMaxLevel())
        {
            maxLvl = true;
            return ( false );
        }

        if (lvl < 1)
        {
            return ( false );
        }

        int lvlup = CardSpec.GetNextExpCard( lvl );
        // A negative cexp means the card's stored exp is used; any other value is tested instead.
        // Needing 300 with cexp -1 and stored exp 250 gives false, while cexp 300 gives true.
        if (cexp < 0)
        {
            cexp = GetExp();
        }
        return ( lvlup <= cexp );
    }

    /// <summary>
    /// カードのユニットタイプをstringで返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>カードのユニットタイプ</returns>
    public string GetUnitTypeStr()
    {
        return ( m_cardSpec.GetUnitTypeStr() );
    }

    /// <summary>
    /// カードのスピードをstringで返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>カードのスピード</returns>
    public string GetSpeed()
    {
        return ( m_cardSpec.GetSpeed() );
    }

    /// <summary>
    /// カードの索敵範囲をstringで返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>カードの索敵範囲</returns>
    public string GetSearchRadius()
    {
        return ( m_cardSpec.GetSearchRadius() );
    }

    /// <summary>
    /// カードの攻撃対象をstringで返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>カードの攻撃対象</returns>
    public string GetSearchTargetStr()
    {
        return ( m_cardSpec.GetSearchTargetStr() );
    }

    /// <summary>
    /// カードの攻撃速度を返します.
    /// カードのキャストを行っていることに注意
    /// </summary>
    /// <returns>カードの攻撃速度</returns>
    public float GetAttackSpeed()
    {
        return ( m_cardSpec.GetAttackSpeed() );
    }

    public float GetAttackRatio()
    {
        if (IsUnit())
        {
            // Strength times attack speed for units; non-units get SpellStHp.
            return ( GetSt() * GetAttackSpeed() );
        }
        return Const.SpellStHp;
    }

    /// <summary>
    /// カードの説文を返します.
    /// </summary>
    public string GetCardText()
    {
        return ( m_cardSpec.GetCardText() );
    }

    /// <summary>
    /// カードの能力文を返します.
    /// </summary>
    public string GetAbility()
    {
        return ( m_cardSpec.GetAbility() );
    }
    
    /// <summary>
    /// カードのパラメータを返します。
    /// </summary>
    public string GetParam(int idx, bool newLvl, out string s)
    {
        return (m_cardSpec.GetParam(GetLevel(), idx, newLvl, out s));
    }

    public int GetParamIdx()
    {
        return (m_cardSpec.GetParamIdx());
    }

    public bool IsUnit()
    {
        // Reads m_cardSpec, so GetSt, GetHp and GetAttackRatio also need SetCardSpec to have run.
        return (m_cardSpec.GetCardType() == CardSpec.eCardType.Unit);
    }
};

/// <summary>
/// リストごとのカードリストクラス.
/// </summary>
[System.Serializable]
public class SerializableBook
{
    /// <summary>
    /// Plain card ids copied from a Book, -1 included for empty slots; Book.Set masks them again on
    /// load.
    /// </summary>
    [UnityEngine.SerializeField]
    private int[]           m_cards = new int[Const.CardMaxInBook];

    //-------------------------------------------------------------------------
    // コンストラクタ
    //-------------------------------------------------------------------------
    public SerializableBook()
    {
    }

    public void Set(Book b)
    {
        // Copies every slot, empty ones too, so the saved array mirrors the whole book.
        for (int i=0; i<m_cards.Length; i++)
        {
            m_cards[i] = b.GetId(i);
        }
    }

    public int GetId(int idx)
    {
        // Throws IndexOutOfRangeException when idx is outside the array.
        return(m_cards[idx]);
    }
};

/// <summary>
/// リストごとのカードリストクラス.
/// </summary>
public class Book : IValidater
{
    private DataChecker     m_checker = null;
    /// <summary>
    /// Sized by Const.CardMaxInBook, with -1 marking an empty slot. Filled slots are expected at
    /// the front, since CountEx and AddExp stop at the first empty one.
    /// </summary>
    private int[]           m_cards = new int[Const.CardMaxInBook];
    /// <summary>
    /// Unlike Card's, this dirty flag is neither masked nor part of Sum.
    /// </summary>
    private bool            m_dirty = true;

    //-------------------------------------------------------------------------
    // コンストラクタ
    //-------------------------------------------------------------------------
    public Book()
    {
        InitChecker();

        DataProtector dp = DataProtector.Instance;
        // -1で初期化
        for (int i = 0; i < m_cards.Length; ++i)
        {
            m_cards[i] = dp.Mask( -1 );
        }
        m_dirty = true;

        Freeze();
    }

    // コピーコンストラクタ
    public Book(Book b)
    {
        InitChecker();

        for (int i = 0; i < m_cards.Length; i++)
        {
            // Copies the masked values exactly as stored.
            m_cards[ i ] = b.m_cards[ i ];
        }
        m_dirty = true;

        Freeze();
    }

    //-------------------------------------------------------------------------
    // バリデーター
    //-------------------------------------------------------------------------
    public DataChecker Checker { get { return m_checker; } }

    public void InitChecker()
    {
        m_checker = new DataChecker(this, false);
    }

    public bool IsValid()
    {
        return Checker.IsValid();
    }

    public void Freeze()
    {
        Checker.Freeze();
    }

    public uint Sum()
    {
        Checker.Reset();
        // Only the slot values are checked; the dirty flag is left out.
        for (int i=0; i<m_cards.Length; ++i)
        {
            Checker.Sum(m_cards[i]);
        }
        return Checker.Total();
    }
    
    //-------------------------------------------------------------------------
    // リスト読み込み用
    //-------------------------------------------------------------------------
    public void Set(SerializableBook book)
    {
        DataProtector dp = DataProtector.Instance;
        for (int i = 0; i < m_cards.Length; ++i)
        {
            m_cards[i] = dp.Mask( book.GetId( i ) );
        }
        // Loaded data counts as unchanged.
        m_dirty = false;

        Freeze();
    }

    /// <summary>
    /// カードIDを返します。
    /// </summary>
    /// <param name="idx">リスト上の位置</param>
    /// <returns>カードのID</returns>
    public int GetId(int idx)
    {
        DataProtector dp = DataProtector.Instance;
        return  dp.Mask( m_cards[idx] );
    }

    /// <summary>
    /// カードIDをセットします。
    /// </summary>
    /// <param name="idx">リスト上の位置</param>
    /// <param name="id">カードのID</param>
    /// <param name="ini">初期化時は無視する</param>
    public bool SetId(int idx, int id, bool ini)
    {
        // With ini false, an invalid book is left unchanged and false is returned.
        if (!ini && !IsValid()) {
            return false;
        }

        DataProtector dp = DataProtector.Instance;

        // 登録済みしちゃだめよ
        for (int j = 0; j < idx; j++)
        {
            // Only slots before idx are scanned. If the id is already there, the call returns true
            // without writing, so a duplicate is dropped silently. With slots 3, 7, -1 and
            // SetId(2, 7, false), slot 2 stays -1.
            int reged = dp.Mask( m_cards[ j ] );
            if (reged == id)
            {
                return true;
            }
        }

        m_cards[idx] = dp.Mask( id );
        m_dirty      = true;

        Freeze();

        return true;
    }

    /// <summary>
    /// 保持しているIDの件数を返します.
    /// </summary>
    /// <returns>保持している件数</returns>
    public int Count()
    {
        // Returns the capacity, which is CardMaxInBook for every Book since the array is never
        // replaced, not the number of filled slots.
        return(m_cards.Length);
    }

    /// <summary>
    /// 空じゃないIDの件数を返します.
    /// </summary>
    /// <returns>空じゃない件数</returns>
    public int CountEx()
    {
        // Counts up to the first negative id. With ids 4, 9, -1, 6 the result is 2, and a book
        // with no empty slot returns the array length.
        for (int i=0; i<m_cards.Length; ++i)
        {
            int id = GetId(i);
            if (id < 0)
            {
                return(i);
            }
        }
        return(m_cards.Length);
    }

    /// <summary>
    /// 引数のカードを登録しているかどうか.
    /// </summary>
    /// <param name="card">確認するカード</param>
    /// <returns>true:そのカードを含む false:含まない</returns>
    public bool IsInCard(Card c)
    {
        int id = c.GetId();
        for (int i = 0; i < m_cards.Length; ++i)
        {
            // Compares against every slot, empty ones included.
            if (GetId( i ) == id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// リストにセットしたかどうかをチェックできるようにダーティフラグを使用する.
    /// </summary>
    /// <param name="d">true:リストにセットしている false:デッキにセットしている</param>
    public void Dirty(bool d)
    {
        m_dirty = d;
    }

    /// <summary>
    /// リストにセットしたかどうか.
    /// </summary>
    public bool IsDirty()
    {
        return ( m_dirty );
    }

    /// <summary>
    /// リストにあるカードに経験値を加算します。
    /// </summary>
    public bool AddExp(int exp, SortedList<int, Card> cards)
    {
        if (!IsValid()) {
            return false;
        }

        // Slot values are card ids used as keys into cards; the SortedList indexer throws
        // KeyNotFoundException for an id that is not present.
        for (int i = 0; i < m_cards.Length; ++i)
        {
            int idx = GetId( i );
            if (idx < 0)
            {
                // Stops at the first empty slot, matching CountEx.
                break;
            }

            Card card = cards[idx];
            // Returns false at the first card that refuses the exp; cards earlier in the list keep
            // what they were given.
            if ( ! card.AddExp(exp) ) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// カートIDを追加します．
    /// </summary>
    /// <param name="id">カードのID</param>
    public bool AddCard(int id)
    {
        // Appends at the first empty slot. A full book returns true without adding anything, and
        // so does a duplicate id, which SetId ignores.
        int cnt = CountEx();
        if (cnt < Const.CardMaxInBook)
        {
            return ( SetId(cnt, id, false) );
        }
        return (true);
    }

    /// <summary>
    /// リストが埋まっているかどうか.
    /// </summary>
    /// <returns>満杯か</returns>
    public bool IsFull()
    {
        int cnt = CountEx();
        return (cnt >= Const.CardMaxInBook);
    }
};

/// <summary>
/// Datetimeのクラスが暗号化可能なクラスでなかったので代替.
/// </summary>
public class DateTimeHolder
{
    /// <summary>
    /// Each field holds one DateTime component in masked form, with the kind stored as the
    /// DateTimeKind value as an int.
    /// </summary>
    private int m_year;
    private int m_month;
    private int m_day;
    private int m_hour;
    private int m_minute;
    private int m_second;
    private int m_millisecond;
    private int m_kind;

    //-------------------------------------------------------------------------
    // コンストラクタ
    //-------------------------------------------------------------------------
    public DateTimeHolder()
    {
    }

    public DateTimeHolder Clone()
    {
        // All fields are ints, so the memberwise copy shares nothing with the original.
        return ( (DateTimeHolder)this.MemberwiseClone() );
    }

    /// <summary>
    /// DateTime型から代用クラスのデータをセットします.
    /// </summary>
    /// <param name="dt">日付</param>
    public void Set(System.DateTime dt)
    {
        DataProtector dp = DataProtector.Instance;
        m_year        = dp.Mask( dt.Year );
        m_month       = dp.Mask( dt.Month );
        m_day         = dp.Mask( dt.Day );
        m_hour        = dp.Mask( dt.Hour );
        m_minute      = dp.Mask( dt.Minute );
        m_second      = dp.Mask( dt.Second );
        m_millisecond = dp.Mask( dt.Millisecond );

        int kind;
        // Unspecified is stored as Utc, so Get never returns an Unspecified kind for values set
        // through this method.
        if (dt.Kind == System.DateTimeKind.Unspecified)
        {
            kind = (int)System.DateTimeKind.Utc;
        }
        else
        {
            kind = (int)dt.Kind;
        }
        m_kind = dp.Mask( kind );
    }
    public void Set(string dt, System.DateTime def)
    {
        // Falls back to def when the text has fewer than eight fields or a field does not convert.
        if (!Parse(dt))
        {
            Set(def);
        }
    }

    /// <summary>
    /// セットした値でDateTime型を作って返す.
    /// </summary>
    /// <returns>代用した日付</returns>
    public System.DateTime Get()
    {
        DataProtector dp = DataProtector.Instance;
        // The DateTime constructor throws ArgumentOutOfRangeException if the unmasked fields do
        // not form a valid date and time.
        return ( new System.DateTime( 
            dp.Mask( m_year ), 
            dp.Mask( m_month ), 
            dp.Mask( m_day ),
            dp.Mask( m_hour ),
            dp.Mask( m_minute ),
            dp.Mask( m_second ),
            dp.Mask( m_millisecond ), 
            (System.DateTimeKind)dp.Mask( m_kind ) ) );
    }

    /// <summary>
    /// Adds raw masked values to a checker owned by the caller, without Reset or Total, so they
    /// become part of whatever total the caller computes. The cross terms follow Card.Sum: with
    /// stored hour 3, minute 4 and second 5, s2 is (3-4)*5 = -5 and s3 is (3+5)*4 = 32.
    /// </summary>
    public void Sum(DataChecker checker)
    {
        checker.Sum( m_year );
        checker.Sum( m_month );
        checker.Sum( m_day );
        checker.Sum( m_hour );
        checker.Sum( m_minute );
        checker.Sum( m_second );
        checker.Sum( m_millisecond );
        checker.Sum( m_kind );

        int s0 = (m_year - m_month) * m_day;
        int s1 = (m_year + m_day)  * m_month;
        int s2 = (m_hour - m_minute) * m_second;
        int s3 = (m_hour + m_second) * m_minute;

        checker.Sum(s0); 
        checker.Sum(s1); 
        checker.Sum(s2); 
        checker.Sum(s3); 
    }

    public override string ToString()
    {
        DataProtector dp = DataProtector.Instance;
        // Produces the eight space-separated plain values that Parse reads back, in the same
        // order, with the kind written as its integer value.
        return ( string.Format( "{0} {1} {2} {3} {4} {5} {6} {7}", 
            dp.Mask( m_year ), 
            dp.Mask( m_month ), 
            dp.Mask( m_day ),
            dp.Mask( m_hour ),
            dp.Mask( m_minute ),
            dp.Mask( m_second ),
            dp.Mask( m_millisecond ), 
            dp.Mask( m_kind ).ToString() ) );
    }

    public bool Parse(string s)
    {
        char[] split = {' '};
        // Splits on single spaces, so repeated spaces produce empty fields that make ToInt32 fail.
        // Fields beyond the eighth are ignored.
        string[] spl = s.Split(split);
        if (spl.Length < 8)
        {
            return false;
        }

        DataProtector dp = DataProtector.Instance;
        // Fields are written one at a time, so a failure partway through leaves the earlier fields
        // already replaced before false is returned.
        try{
            m_year         = dp.Mask( System.Convert.ToInt32( spl[0] ) );
            m_month        = dp.Mask( System.Convert.ToInt32( spl[1] ) );
            m_day          = dp.Mask( System.Convert.ToInt32( spl[2] ) );
            m_hour         = dp.Mask( System.Convert.ToInt32( spl[3] ) );
            m_minute       = dp.Mask( System.Convert.ToInt32( spl[4] ) );
            m_second       = dp.Mask( System.Convert.ToInt32( spl[5] ) );
            m_millisecond  = dp.Mask( System.Convert.ToInt32( spl[6] ) );
            m_kind         = dp.Mask( System.Convert.ToInt32( spl[7] ) );
        }catch {
            return false;
        }

        return true;
    }
};

/// <summary>
/// Unmasked record of one match's mode, enemy rate and reward flag, with m_valid telling whether it
/// has been filled in.
/// </summary>
public class GameInfoData
{
    public bool         m_valid;
    public GameMode.eMode      m_mode;
    public int          m_enemyRate;
    public bool         m_reward;

    public GameInfoData()
    {
        m_valid       = false;
        m_mode        = GameMode.eMode.Single;
        m_enemyRate   = 0;
        m_reward      = false;
    }

    public GameInfoData(GameMode.eMode mode, int rate, bool rew)
    {
        // This constructor always marks the data valid.
        Set(mode, rate, true, rew);
    }

    public void Set(GameMode.eMode mode, int rate, bool valid, bool rew)
    {
        m_valid       = valid;
        m_mode        = mode;
        m_enemyRate   = rate;
        m_reward      = rew;
    }

    /// <summary>
    /// Only the valid flag is cleared; mode, rate and reward keep their values.
    /// </summary>
    public void Clear()
    {
        m_valid = false;
    }

    public bool IsValid()
    {
        return (m_valid);
    }

    public bool IsReward()
    {
        return (m_reward);
    }

    public GameMode.eMode GetMode()
    {
        return (m_mode);
    }

    public int GetRate()
    {
        return (m_enemyRate);
    }

    public GameInfoData Clone()
    {
        // Memberwise copy of the four fields.
        return ( (GameInfoData)this.MemberwiseClone() );
    }
}
