/*
 * Holds an enemy deck as a name plus eight card slots of id and level, filled in order by SetCard,
 * with Count tracking how many are filled. AdjustBook builds a new book from the filled slots,
 * drawing each card's level at random near a target level according to its rarity. Sum folds every
 * slot, filled or not, into the DataChecker total. Unlike the other records, the constructor does
 * not call Freeze.
 */
using UnityEngine;

// デッキブック(クエスト敵)クラス
public class BookData : IValidater
{
	public class BookCard
	{
		public int			m_id;
		public int			m_lvl;

		public BookCard(int id,int lvl)
		{
			m_id=id;
			m_lvl=lvl;
		}
	}

	private string 		m_name;
	/// <summary>
	/// Capacity is fixed at eight, so a ninth SetCard call indexes past the end and throws
	/// IndexOutOfRangeException.
	/// </summary>
	private BookCard[]	m_cards=new BookCard[8];
	private int			m_cnt;

	// データチェック
	private DataChecker		m_checker;
	public DataChecker Checker {
		get { return m_checker; }
	}

	// コンストラクタ
	public BookData(string name)
	{
		InitChecker();

		m_name=name;
		for(int i=0;i<m_cards.Length;++i)
		{
			// Unfilled slots hold -1/-1 so that Sum has values for all eight slots.
			m_cards[i]=new BookCard(-1,-1);
		}
		m_cnt=0;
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

	/// <summary>
	/// Each slot adds its id, its level and two mixed terms. An unfilled -1/-1 slot adds -1, -1,
	/// (-1-(-1))*7 = 0 and (-1+7)*-1 = -6.
	/// </summary>
	public uint Sum()
	{
		Checker.Reset();

		for(int i=0;i<m_cards.Length;++i)
		{
			BookCard c=m_cards[i];
			Checker.Sum(c.m_id);
			Checker.Sum(c.m_lvl);

			Checker.Sum((c.m_id-c.m_lvl)*7);
			Checker.Sum((c.m_id+7)*c.m_lvl);
		}

		return(Checker.Total());
	}

	// 敵デッキ名
	public string GetName()
	{
		return(m_name);
	}


	// 保有数
	public int Count()
	{
		return(m_cnt);
	}

	// 保有内容
	public BookCard GetCard(int idx)
	{
		// Any index 0..7 is accepted; slots at or beyond Count return the -1/-1 placeholder.
		return(m_cards[idx]);
	}


	// カード設定
	public void SetCard(int id,int lvl)
	{
		// Post-increment writes slot m_cnt and then advances the count.
		BookCard c=m_cards[m_cnt++];
		c.m_id=id;
		c.m_lvl=lvl;
	}

	// 敵用ブック取得
	public BookData AdjustBook(int lvl)
	{
		BookData book=new BookData(m_name);

		for(int i=0;i<m_cnt;++i)
		{
			int l=lvl;
			
			BookCard bc=m_cards[i];
			// The rarity used to pick the range comes from the player's card lookup by id.
			Card card=PlayerData.Instance.GetCard(bc.m_id);

			switch(card.GetRarity())
			{
			case CardSpec.eRarity.N:
				int maxN = lvl;             // N:-1
				int minN = lvl - 1;         // N:-1
				if (minN < 1) minN = 1;
				int disN = maxN - minN + 1;
				int rndN = Random.Range(0, disN);
				l = minN + rndN;
				break;
			case CardSpec.eRarity.R:
				int maxR = lvl;             // R:-2
				if (maxR < 1) maxR = 1;
				int minR = lvl - 2;         // R:-2
				if (minR < 1) minR = 1;
				int disR = maxR - minR + 1;
				int rndR = Random.Range(0, disR);
				l = minR + rndR;
				break;
			case CardSpec.eRarity.SR:
				int maxSR = lvl - 1;        // SR:-2
				if (maxSR < 1) maxSR = 1;
				int minSR = lvl - 2;        // SR:-2
				if (minSR < 1) minSR = 1;
				int disSR = maxSR - minSR + 1;
				int rndSR = Random.Range(0, disSR);
				l = minSR + rndSR;
				break;
			default:
				break;
			}

			book.SetCard(bc.m_id,l);
		}

		return(book);
	}
}
