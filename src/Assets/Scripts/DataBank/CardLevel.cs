/*
 * Stores one row of the card level table (level, required exp, required GP) and freezes it in the
 * constructor. Sum folds the three values and two cross products into the checker. For example,
 * lvl 2, exp 10 and gp 5 add 2, 10, 5, (2-10)*5 = -40 and (2+5)*10 = 70.
 */
using UnityEngine;

// カードレベル仕様クラス
public class CardLevel : IValidater
{
	private int			m_lvl;
	private int 		m_exp;
	private int 		m_gp;

	// データチェック
	private DataChecker		m_checker;
	public DataChecker Checker {
		get { return m_checker; }
	}

	// コンストラクタ
	public CardLevel(int lvl,int exp,int gp)
	{
		InitChecker();

		m_lvl=lvl;
		m_exp=exp;
		m_gp=gp;

		Freeze();
	}

	// データチェック用参照を初期化
	public void InitChecker()
	{
		m_checker=new DataChecker(this,true);
	}

	// データチェック
	public bool IsValid()
	{
		return(Checker.IsValid());
	}

	// データ可変不可
	public void Freeze()
	{
		Checker.Freeze();
	}

	public uint Sum()
	{
		Checker.Reset();

		Checker.Sum(m_lvl);
		Checker.Sum(m_exp);
		Checker.Sum(m_gp);

		Checker.Sum((m_lvl-m_exp)*m_gp);
		Checker.Sum((m_lvl+m_gp)*m_exp);

		return(Checker.Total());
	}


	// システム：レベル
	public int GetLevel()
	{
		return(m_lvl);
	}

	// 城：次の必要ＥＸＰ
	public int GetExp()
	{
		return(m_exp);
	}

	// 城：次の必要ＧＰ
	public int GetGp()
	{
		return(m_gp);
	}
}
