/// <summary>
/// デュエル中の、対戦者情報
/// </summary>
public class DuelInfo
{
	/// <summary>
	/// 名前
	/// </summary>
	public string m_name;

	/// <summary>
	/// 何勝何敗
	/// </summary>
	public int m_rate;

	/// <summary>
	/// ランク
	/// </summary>
	public int m_rank;

	/// <summary>
	/// レベル
	/// </summary>
	public int m_lvl;

	/// <summary>
	/// ID
	/// </summary>
	public string m_id;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public DuelInfo()
	{
	}

	/// <summary>
	/// クローン作る
	/// </summary>
	public DuelInfo Clone()
	{
		// Shallow copy; every field is an int or an immutable string, so changing the copy leaves
		// the original as it was.
		return((DuelInfo)MemberwiseClone());
	}
}
