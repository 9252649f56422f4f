/*
 * Shared base for the ranking panels. Init links the block selector child and the tab panel and
 * passes it the starting block. Return hides the panel and then runs the _Return hook, and OnRank
 * runs _OnRank. IsReplay, false here, tells the selector whether to enable its replay button.
 */
using UnityEngine;

public class RankingBasePanelController : LanguageBehaviour {
    protected bool m_cheat;
    protected RankingBlockController m_rc;
    protected TabPanelController m_tc;
    protected bool m_first = true;

    protected void Init(int block) {
        m_rc = transform.Find("BlockPanel").GetComponent<RankingBlockController>();
        m_tc = GameObject.Find("TabPanel").GetComponent<TabPanelController>();
        m_rc.SetParent(this,block,m_tc);
    }

    public void SetCheat() {
        m_cheat = true;
        GameMode.Instance.SetQuit(GameMode.eQuit.Pre);
    }

    public void On() {
        gameObject.SetActive(true);
    }

    public void Off() {
        gameObject.SetActive(false);
    }

    public void Return() {
        Off();
        _Return();
    }
    protected virtual void _Return() {
    }

    public void OnRank() {
        _OnRank();
    }

    protected virtual void _OnRank() {
    }

    public virtual bool IsReplay() {
        return false;
    }
}
