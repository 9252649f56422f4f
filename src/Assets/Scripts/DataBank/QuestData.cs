/*
 * Describes one quest: id, unlock condition, names, enemy level, HP, AI, book and reward, messages
 * and a daily flag. It is frozen in the constructor and sorted by id. Sum covers only the numeric
 * and boolean fields; the strings take no part in it.
 */
using UnityEngine;

// クエスト仕様クラス
public class QuestData : System.IComparable<QuestData>,IValidater
{
	private int			m_id;		// ＩＤ
	private int			m_unlock;	// 解除条件
	private string		m_name;		// 名前
	private string		m_shortName;// タグ名
	private string		m_enemyName;// 敵名
	private int			m_enemyLvl;	// 敵レベル
	private int			m_enemyMhp;	// 仮想ＨＰ
	private int			m_enemyAi;	// 知性
	private string		m_enemyBook;// 敵ブック
	private int			m_prize;	// 報酬
	private string		m_msg;		// 開始メッセージ
	private string		m_bookMsg;	// クリアブック内容
	private bool		m_daily;	// デイリーか

	// データチェック
	private DataChecker		m_checker;
	public DataChecker Checker {
		get { return m_checker; }
	}

	// コンストラクタ
	public QuestData(int id,int unlock,string name,string sname,string ename,int lvl,int mhp,int ai,
				string book,int card,string msg,string bmsg,bool daily)
	{
		InitChecker();

		m_id=id;
		m_unlock=unlock;
		m_name=name;
		m_shortName=sname;
		m_enemyName=ename;
		m_enemyLvl=lvl;
		m_enemyMhp=mhp;
		m_enemyAi=ai;
		m_enemyBook=book;
		// The constructor's card argument is stored as the prize.
		m_prize=card;
		m_msg=msg;
		m_bookMsg=bmsg;
		m_daily=daily;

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

		Checker.Sum(m_id);
		Checker.Sum(m_unlock);
		Checker.Sum(m_enemyLvl);
		Checker.Sum(m_enemyMhp);
		Checker.Sum(m_enemyAi);
		Checker.Sum(m_prize);
		Checker.Sum(m_daily);

		Checker.Sum((m_id-m_unlock)*m_prize);
		Checker.Sum((m_id+m_prize)*m_unlock);
		Checker.Sum((m_id-m_enemyLvl)*m_enemyAi);
		Checker.Sum((m_id+m_enemyAi)*m_enemyLvl);
		// The daily flag picks the constant in the last two terms. For a daily quest with enemy
		// level 5 and HP 100, they add (3-5)*100 = -200 and (3+100)*5 = 515.
		int i=m_daily? 3 : 7;
		Checker.Sum((i-m_enemyLvl)*m_enemyMhp);
		Checker.Sum((i+m_enemyMhp)*m_enemyLvl);

		return(Checker.Total());
	}

	// ソート
	public int CompareTo(QuestData dobj)
	{
		// A null argument gives -1, so non-null quests come before it. Otherwise the order is
		// ascending id.
		if(dobj==null)	return(-1);
		return(m_id.CompareTo(dobj.m_id));
	}

	// クエストID
	public int GetId()
	{
		return(m_id);
	}

	// 解除条件
	public int GetUnlock()
	{
		return(m_unlock);
	}

	// クエスト名
	public string GetName()
	{
		return(m_name);
	}

	// クエスト略称
	public string GetShortName()
	{
		return(m_shortName);
	}

	// 名前
	public string GetEnemyName()
	{
		return(m_enemyName);
	}

	// 敵レベル
	public int GetEnemyLevel()
	{
		return(m_enemyLvl);
	}

	// 敵仮想ＨＰ
	public int GetEnemyMhp()
	{
		return(m_enemyMhp);
	}

	// 敵知能
	public int GetEnemyAi()
	{
		return(m_enemyAi);
	}

	// 敵ブック
	public string GetEnemyBook()
	{
		return(m_enemyBook);
	}

	// 報酬
	public int GetPrize()
	{
		return(m_prize);
	}

	// デイリーか
	public bool IsDaily()
	{
		return(m_daily);
	}

	public string GetMessage()
	{
		return(m_msg);
	}

	public string GetBookMessage()
	{
		return(m_bookMsg);
	}
}
