/// <summary>
/// マッチング時に共有するためのデータ
/// </summary>
public class MatchingData
{
	/// <summary>
	/// 対戦者見つける範囲
	/// </summary>
	public int m_range;

	/// <summary>
	/// 時間
	/// </summary>
	public int m_time;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public MatchingData()
	{
	}

	/// <summary>
	/// 設定
	/// </summary>
	public void Set(int range, int time)
	{
		// Overwrites both values together with no range checks.
		m_range = range;
		m_time = time;
	}
}
