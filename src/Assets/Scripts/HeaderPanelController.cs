/*
 * Fills the header texts from PlayerData. Start finds the child Text components by name and sets
 * the name, then UpdateAll refreshes the level, exp, next-exp and GP values, which callers can
 * refresh again later.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeaderPanelController : MonoBehaviour
{
	private Text m_name=null;
	private Text m_level=null;
	private Text m_exp=null;
	private Text m_next=null;
	private Text m_gp=null;
	private bool m_cheat=false;

	private void Start()
	{
		//直接検索。
		m_name=transform.Find("PlayerNameText").GetComponent<Text>();
		m_level=transform.Find("LevelText").GetComponent<Text>();
		m_exp=transform.Find("ExpText").GetComponent<Text>();
		m_next=transform.Find("NextExpText").GetComponent<Text>();
		m_gp=transform.Find("GpText").GetComponent<Text>();

		//表示を更新。
		m_name.text=PlayerData.Instance.GetDisplayName();
		UpdateAll();
	}

	public void SetupLanguage()
	{
		SetupLanguage(PlayerData.Instance.GetLevel());
	}

	private void SetupLanguage(int lvl)
	{
		m_level.text="レベル"+lvl.ToString();
	}

	public void UpdateLevel()
	{
		int lvl=PlayerData.Instance.GetLevel();
		SetupLanguage(lvl);
		int exp=PlayerData.Instance.GetExp();
		m_exp.text=exp.ToString();
		// If the lookup flags the level data, a Pre quit is reported and the remaining texts are
		// left unchanged.
		CepterData item=ResourceManager.Instance.GetCepterData(lvl,out m_cheat);
		if(m_cheat){
			GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
			return;
		}
		int next=0;
		if(item!=null){
			next=item.GetNextExp();
		}
		// Shows dashes when there is no data for the level or the level is at
		// Const.CepterMaxLevel.
		if(item==null || lvl>=Const.CepterMaxLevel){
			m_next.text="-----";
		}else{
			m_next.text=next.ToString();
		}
	}

	public void UpdateGp()
	{
		int g=PlayerData.Instance.GetGp();
		// Values above Const.GpDispMax are shown as Const.GpDispMax.
		if(g>Const.GpDispMax){
			g=Const.GpDispMax;
		}
		m_gp.text=g.ToString();
	}

	public void UpdateAll()
	{
		UpdateLevel();
		UpdateGp();
	}
}
