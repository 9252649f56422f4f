/*
 * Stores one row of the player-level table: level, exp needed for the next level, accessible card
 * block, and a card level for each rarity from N to UR. The record is frozen in the constructor,
 * and sorting orders rows by level.
 */
using UnityEngine;

// 拠点仕様クラス
public class CepterData : System.IComparable<CepterData>,IValidater
{
	private int			m_lvl;  
	private int			m_exp;
	private int			m_block;
	/// <summary>
	/// Indexed by eRarity N..UR. GetCardLevel(Unknown) would index 4 and throw
	/// IndexOutOfRangeException.
	/// </summary>
	private int[]		m_cardLvl=new int[4];

	// データチェック
	private DataChecker		m_checker;
	public DataChecker Checker {
		get { return m_checker; }
	}

	// コンストラクタ
	public CepterData(int lvl,int exp,int block,int n,int r,int sr,int ur)
	{
		InitChecker();

		m_lvl=lvl;
		m_exp=exp;
		m_block=block;
		m_cardLvl[0]=n;
		m_cardLvl[1]=r;
		m_cardLvl[2]=sr;
		m_cardLvl[3]=ur;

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
		Checker.Sum(m_block);
		for(int i=0;i<m_cardLvl.Length;++i)	Checker.Sum(m_cardLvl[i]);

		int n=m_cardLvl[(int)CardSpec.eRarity.N];
		int r=m_cardLvl[(int)CardSpec.eRarity.R];
		int sr=m_cardLvl[(int)CardSpec.eRarity.SR];
		int ur=m_cardLvl[(int)CardSpec.eRarity.UR];

		// The cross terms pair fields so that the total changes when any one of them changes. n
		// and r each take part in two products.
		Checker.Sum((m_lvl-m_exp)*m_block);
		Checker.Sum((m_lvl+m_block)*m_exp);
		Checker.Sum((n-r)*sr);
		Checker.Sum((n+sr)*r);
		Checker.Sum((n-r)*ur);
		Checker.Sum((n+ur)*r);

		return(Checker.Total());
	}


	// システム：ソート
	public int CompareTo(CepterData dobj)
	{
		// Returns -1 for a null argument, so a non-null record compares as preceding null.
		if(dobj==null)	return(-1);
		return(m_lvl.CompareTo(dobj.m_lvl));
	}

	// システム：レベル
	public int GetLevel()
	{
		return(m_lvl);
	}

	// 城：次の必要ＥＸＰ
	public int GetNextExp()
	{
		return(m_exp);
	}

	// 城：ブロックアクセスレベル
	public int GetCardBlock()
	{
		return(m_block);
	}

	// 城：レアリティ別カードレベル
	public int GetCardLevel(CardSpec.eRarity r)
	{
		return(m_cardLvl[(int)r]);
	}
}
