/*
 * Fills one ranking row from a RankingData. The player's own row, found by comparing its id with
 * the backend user id, gets the alternate sprite. The text children are looked up again on each
 * Setup call.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankingItemController : ScrollItem {
    [SerializeField]
    private Sprite m_img;
    [SerializeField]
    private Sprite m_myImg;

    private Text m_rank;
    private Text m_name;
    private Text m_lvl;
    private Text m_rate;
    private Text m_score;

    public void Setup(RankingData rd) {
        bool my = (rd.GetId() == mBaaSManager.Instance.GetUserID());
        Image img = gameObject.GetComponent<Image>();
        img.sprite = my ? m_myImg : m_img;
        m_rank =     transform.Find("RankText").GetComponent<Text>();
        m_name =     transform.Find("NameText").GetComponent<Text>();
        m_lvl =      transform.Find("LvlText").GetComponent<Text>();
        m_rate =     transform.Find("RateText").GetComponent<Text>();
        m_score =    transform.Find("ScoreText").GetComponent<Text>();
        m_rank.text = rd.GetRank().ToString();
        m_name.text = rd.GetName();
        m_lvl.text = "レベル" + rd.GetLevel().ToString();
        int n = rd.GetRate();
        // Only the display is capped: a rate or score above Const.RateMax or Const.RankPtMax shows
        // as the cap itself.
        if(n > Const.RateMax) {
            n = Const.RateMax;
        }
        m_rate.text = n.ToString();
        n = rd.GetScore();
        if(n > Const.RankPtMax) {
            n = Const.RankPtMax;
        }
        m_score.text = n.ToString();
    }
}
