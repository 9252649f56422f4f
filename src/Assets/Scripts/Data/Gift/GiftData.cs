/// <summary>
/// Immutable gift record whose description is converted once through ResourceManager at
/// construction, and whose negative present id marks a bonus.
/// </summary>
public class GiftData
{
	public GiftData(int id, int cnt, string desc, int presentId)
	{
		m_id = id;
		m_cnt = cnt;
		m_desc = ResourceManager.Instance.ConvertString(desc);
		m_presentId = presentId;
	}

	public int GetId()
	{
		return m_id;
	}

	public int Count()
	{
		return m_cnt;
	}

	public string GetDesc()
	{
		return m_desc;
	}

	public bool IsBonus()
	{
		// Zero counts as a regular present; -1 returns true.
		return m_presentId < 0;
	}

	public int GetPresentId()
	{
		return m_presentId;
	}

	private int m_id;
	private int m_cnt;
	private string m_desc;
	private int m_presentId;
}
