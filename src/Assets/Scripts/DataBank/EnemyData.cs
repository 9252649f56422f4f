/*
 * Holds an enemy entry: a level, a name, an AI value and a book name, frozen on construction.
 * GetLevel returns the plvl constructor argument. Only plvl and ai go into Sum; with plvl 3 and ai
 * 2, it adds 3, 2, (3-2)*3 = 3 and (3+3)*2 = 12.
 */
using UnityEngine;

// 敵仕様クラス
public class EnemyData : IValidater
{
	private int 	m_plvl;
	private string	m_name;	// 対戦名
	private int		m_lvl;	// レベル
	private int		m_ai;	// 知性

	private string	m_book;	// 名前リスト


	// データチェック
	private DataChecker		m_checker;
	public DataChecker Checker {
		get { return m_checker; }
	}

	// コンストラクタ
	public EnemyData(int plvl,string name,int ai,string book)
	{
		InitChecker();

		m_plvl=plvl;
		m_name=name;
		m_ai=ai;
		m_book=book;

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

		Checker.Sum(m_plvl);
		Checker.Sum(m_ai);

		Checker.Sum((m_plvl-m_ai)*m_plvl);
		Checker.Sum((m_plvl+m_plvl)*m_ai);

		return(Checker.Total());
	}

	// 名称
	public string GetName()
	{
		return(m_name);
	}

	// Ｌｖ
	public int GetLevel()
	{
		return(m_plvl);
	}
	
	// ＡＩノ
	public int GetAi()
	{
		return(m_ai);
	}
	
	// ブックノ名前
	public string GetBook()
	{
		return(m_book);
	}
}
