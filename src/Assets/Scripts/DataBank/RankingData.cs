/*
 * Reads ranking entries from NCMB objects through mBaaSManager, with defaults of score 0, level 1
 * and rate 0. RankingData orders entries by descending score. RankingDataList collects them, and
 * SetRank numbers them in list order, so the list must already be sorted. Ties share a rank and
 * the next score skips ahead.
 */
using UnityEngine;
using System.Collections.Generic;

// シリアライズ用
[System.Serializable]
public class SerializableRankingData
{
	public int			score;
	public int			lvl;
	public int			rate;
	public string		name;
}

// ランキング情報
public class RankingData : System.IComparable<RankingData>
{
	private int 	m_score;
	private int 	m_lvl;
	private int		m_rate;
	private string	m_name;
	private int		m_rank;
	private string 	m_id;

	public RankingData(NCMB.NCMBObject obj)
	{
		m_score=mBaaSManager.GetInt(obj,"score",0);
		m_lvl=mBaaSManager.GetInt(obj,"lvl",1);
		m_rate=mBaaSManager.GetInt(obj,"rate",0);
		m_name=mBaaSManager.GetString(obj,"name");
		m_id=mBaaSManager.GetString(obj,"id");
		m_rank=0;
	}

	// ソート用
	public int CompareTo(RankingData dobj)
	{
		if(dobj==null)	return(-1);

		// Higher scores compare as smaller, so a sort puts the best score first. Equal scores
		// compare as 0.
		if(m_score>dobj.m_score)	return(-1);
		if(m_score<dobj.m_score)	return(+1);

		return(0);
	}

	// ポイント
	public int GetScore()
	{
		return(m_score);
	}

	// プレイレベル
	public int GetLevel()
	{
		return(m_lvl);
	}

	// プレイレート
	public int GetRate()
	{
		return(m_rate);
	}

	// プレイヤー名
	public string GetName()
	{
		return(m_name);
	}

	// プレイヤーID
	public string GetId()
	{
		return(m_id);
	}

	// ランキング順位
	public int GetRank()
	{
		return(m_rank);
	}

	// ランク設定
	public void SetRank(int rank)
	{
		m_rank=rank;
	}
}


// ランキングデータのリスト
public class RankingDataList
{
	/// <summary>
	/// Tracks whether any result has been received; IsValid reports this flag, not a data check.
	/// </summary>
	private bool	m_read=false;	// 入力済み
	private List<RankingData> m_list=new List<RankingData>();

	public List<RankingData> GetList()
	{
		return(m_list);
	}

	public bool IsValid()
	{
		return(m_read);
	}

	public void Clear()
	{
		m_read=false;
		m_list.Clear();
	}

	public void Add(NCMB.NCMBObject obj)
	{
		// The read flag is set before the null check, so a null object still marks the list as
		// read without adding an entry.
		m_read=true;

		if(obj==null)	return;

		RankingData rd=new RankingData(obj);
		m_list.Add(rd);
	}

	/// <summary>
	/// Uses competition ranking: scores 90, 80, 80, 70 get ranks 1, 2, 2, 4. The lastRank&lt;1 test
	/// makes the first entry rank 1 even if its score equals the -1 starting value.
	/// </summary>
	public void SetRank()
	{
		m_read=true;

		int lastValue = -1;	// 前回のスコア
		int lastRank = 0;	// 前回の順位

		int cnt=m_list.Count;
		for(int i=0;i<cnt;++i)
		{
			RankingData rd=m_list[i];

			// 前回のスコアと異なる場合は現在の順位に更新
			if(lastRank<1 || (rd.GetScore()!=lastValue))
			{
				lastRank=i+1;
				lastValue=rd.GetScore();
			}
			rd.SetRank(lastRank);
		}
	}
}
