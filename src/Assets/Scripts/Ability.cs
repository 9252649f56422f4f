/// <summary>
/// Holds an ability's name, timing and target as strings that never change after construction.
/// </summary>
public class Ability {
	private string m_name;
	private string m_timing;
	private string m_target;

	public Ability( string n, string tm, string tr ) {
		m_name = n;
		m_timing = tm;
		m_target = tr;
	}

	public string GetName() { return m_name; }
	public string GetTiming() { return m_timing; }
	public string GetTarget() { return m_target; }
}
