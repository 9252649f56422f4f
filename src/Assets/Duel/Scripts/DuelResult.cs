using UnityEngine;

/// <summary>
/// 決着の勝ち負け
/// </summary>
public class DuelResult{
	/// <summary>
	/// 決着時間
	/// </summary>
	public int m_time;
	/// <summary>
	/// 勝敗結果
	/// </summary>
	public PlayerData.eResult m_result;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public DuelResult(){
		Reset();
	}

	/// <summary>
	/// リセット
	/// </summary>
	public void Reset(){
		// A negative time means no result yet; IsOver and CheckTime both rely on this.
		m_time = -1;
		m_result = PlayerData.eResult.None;
	}

	/// <summary>
	/// 結果を設定
	/// </summary>
	public bool Set(int time, PlayerData.eResult re){
		// Setting the same result again returns false and keeps the earlier time.
		bool ret = !(m_result == re);
		if(ret){
			m_time = time;
			m_result = re;
		}

		return ret;
	}

	/// <summary>
	/// 時間オーバー
	/// </summary>
	public void CheckTime(int time){
		if(m_time >= 0){
			// A result whose time has been reached is cleared back to None.
			if(m_time <= time) Reset();
		}
	}

	/// <summary>
	/// 結果が出ているか
	/// </summary>
	public bool IsOver(){
		return(m_time >= 0);
	}

	/// <summary>
	/// 自分と指定した決着の結果を比べる
	/// </summary>
	public bool Check(DuelResult r){
		switch(m_result){
		case PlayerData.eResult.Win:	return(r.m_result == PlayerData.eResult.Lose);
		case PlayerData.eResult.Lose:	return(r.m_result == PlayerData.eResult.Win);
		case PlayerData.eResult.Draw:	return(r.m_result == PlayerData.eResult.Draw);
		case PlayerData.eResult.None:	return(r.m_result == PlayerData.eResult.None);
		}

		// Any result value not listed above counts as a match.
		return(true);
	}
}
