/*
 * Fills one player's name, level, rating and rank texts for a replay row and shows the win image
 * only when a sprite is given.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReplayPlayerController : MonoBehaviour {
	private Text	m_name;
	private Text	m_lvl;
	private Text	m_rate;
	private Text	m_rank;
	private Image	m_win;

	public void Setup( DuelInfo di, Sprite sprite ) {
		m_name = transform.Find("Name").GetComponent<Text>();
		m_lvl = transform.Find("Lvl").GetComponent<Text>();
		m_rate = transform.Find("Rating").GetComponent<Text>();
		m_rank = transform.Find("Ranking").GetComponent<Text>();
		m_win = transform.Find("WinLoseImage").GetComponent<Image>();

		m_name.text = di.m_name;
		m_lvl.text = "レベル" + di.m_lvl.ToString();
		int r = di.m_rate;
		// Negative ratings display as 0, for example -20 shows "0".
		if( r < 0 ) r = 0;
		m_rate.text = r.ToString();
		m_rank.text = di.m_rank.ToString();
		if( sprite == null ) {
			m_win.gameObject.SetActive( false );
		}
		else {
			m_win.sprite = sprite;
		}
	}
}
