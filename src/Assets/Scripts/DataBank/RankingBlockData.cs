/*
 * Describes one ranking block: number, names, a rating range, points for wins and losses against
 * players and AI, first and second prizes, and a point cap. It is frozen on construction. Sum adds
 * each numeric field plus paired products, and CompareTo orders blocks by number. IsInRange
 * decides whether a rating belongs to the block.
 */
using UnityEngine;

// ランキングブロック仕様
public class RankingBlockData : System.IComparable<RankingBlockData>,IValidater
{
	private int			m_no;
	private string		m_name;
	private string		m_sname;
	private int			m_low;
	private int			m_high;
	private int			m_win;
	private int			m_lose;
	private int			m_aiWin;
	private int			m_aiLose;
	private int			m_first;
	private int			m_second;
	private int			m_maxPt;

	// データチェック
	private DataChecker		m_checker;
	public DataChecker Checker {
		get { return m_checker; }
	}

	// コンストラクタ
	public RankingBlockData(int no,string name,string sname,int low,int high,int win,int lose,int aiWin,int aiLose,int first,int prize2nd,int maxPt)
	{
		InitChecker();

		m_no=no;
		m_name=name;
		m_sname=sname;
		m_low=low;
		m_high=high;
		m_win=win;
		m_lose=lose;
		m_aiWin=aiWin;
		m_aiLose=aiLose;
		m_first=first;
		// The constructor's prize2nd argument fills m_second.
		m_second=prize2nd;
		m_maxPt=maxPt;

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

		Checker.Sum(m_no);
		Checker.Sum(m_low);
		Checker.Sum(m_high);
		Checker.Sum(m_win);
		Checker.Sum(m_lose);
		Checker.Sum(m_aiWin);
		Checker.Sum(m_aiLose);
		Checker.Sum(m_first);
		Checker.Sum(m_second);
		Checker.Sum(m_maxPt);

		// Each product pairs three fields, so a change to any of them alters the total. For
		// example, no 1, low 0 and high 999 add (1-0)*999 = 999 and (1+999)*0 = 0.
		Checker.Sum((m_no-m_low)*m_high);
		Checker.Sum((m_no+m_high)*m_low);
		Checker.Sum((m_win-m_lose)*m_first);
		Checker.Sum((m_win+m_first)*m_lose);
		Checker.Sum((m_aiWin-m_aiLose)*m_first);
		Checker.Sum((m_aiWin+m_first)*m_aiLose);
		Checker.Sum((m_maxPt-m_lose)*m_second);
		Checker.Sum((m_maxPt+m_second)*m_lose);

		return(Checker.Total());
	}

	// ソート
	public int CompareTo(RankingBlockData dobj)
	{
		if(dobj==null)	return(-1);
		return(m_no.CompareTo(dobj.m_no));
	}

	// ブロック番号
	public int GetNo()
	{
		return(m_no);
	}

	// ブロック名
	public string GetName()
	{
		return(m_name);
	}

	// ブロック名・短縮
	public string GetShortName()
	{
		return(m_sname);
	}

	// レート下限
	public int GetRatingLow()
	{
		return(m_low);
	}

	// レート上限
	public int GetRatingHigh()
	{
		return(m_high);
	}
	
	// 給与勝利
	public int GetWinPoint()
	{
		return(m_win);
	}
	
	// 給与敗北
	public int GetLosePoint()
	{
		return(m_lose);
	}
	
	// 給与AI戦勝利
	public int GetAiWinPoint()
	{
		return(m_aiWin);
	}
	
	// 給与AI戦敗北
	public int GetAiLosePoint()
	{
		return(m_aiLose);
	}
	
	// 給与１位
	public int Get1stPrize()
	{
		return(m_first);
	}
	
	// 給与２位
	public int Get2ndPrize()
	{
		return(m_second);
	}
	
	// 最大ポイント
	public int GetMaxPoint()
	{
		return(m_maxPt);
	}
	
	// 指定のレートがレンジ内か
	public bool IsInRange(int rate)
	{
		// The lower bound is inclusive. When low >= high, the block has no upper limit; otherwise
		// high is also inclusive. With a range of 1000-1499, 1499 is in and 1500 is out. With low
		// 2000 and high 0, any rating from 2000 up is in.
		if(rate<m_low)	return(false);
		if(m_low>=m_high)	return(true);
		return(rate<=m_high);
	}
}
