/*
 * Runs the announcement scene. Awake registers this scene's message panel and NetError with
 * GameMode. On the first frame the tab panel is switched to announce mode. On destroy the
 * registrations are cleared, the new-announcement state is erased, and a save request is made.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnnounceController : MonoBehaviour
{
	private MessagePanel m_msg;
	private NetError m_net;
	private bool m_first = true;

	void Awake()
	{
		m_msg = transform.Find("MessagePanel").GetComponent<MessagePanel>();
		GameMode.Instance.SetMessagePanel(m_msg);
		m_net = transform.Find("lost_wave").GetComponent<NetError>();
		GameMode.Instance.SetNetError(m_net);
	}

	void Update()
	{
		// Runs FirstUpdate exactly once, on the first frame after Awake and Start.
		if(m_first)
		{
			m_first = false;
			FirstUpdate();
		}
	}

	void OnDestroy()
	{
		// Clears the references registered in Awake so GameMode stops pointing at this scene's
		// components.
		GameMode.Instance.SetMessagePanel(null);
		GameMode.Instance.SetNetError(null);
		PlayerData.Instance.EraseNewAnnounce();
		mBaaSAgent.Instance.SaveRequest(false);
	}

	// アップデートの初めに呼ばれる
	void FirstUpdate()
	{
		TabPanelController tc = transform.Find("TabPanel").GetComponent<TabPanelController>();
		tc.SetMode(TabPanelController.eMode.Announce);
	}
}
