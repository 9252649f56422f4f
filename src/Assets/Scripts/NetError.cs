/*
 * Controls the network error window. Static fields keep it showing, and keep its animation
 * position, when a new instance starts, so Start either resumes the "lost_wave" animation at the
 * saved normalized time or hides the window. Update and On both hide it while SystemTimer reports
 * a reset.
 */
using UnityEngine;
using UnityEngine.UI;

//==============================================================================
/**
@note	系エラーのウインドウの表示コントローラ
*/
//==============================================================================
public class NetError : MonoBehaviour {
	static bool s_on = false;

	RectTransform m_canvas;
	RectTransform m_rt;
	Animator m_anim;

	void Start() {
		m_rt = (RectTransform)transform;
		m_canvas = GameObject.Find("Canvas").transform as RectTransform;
		Transform t = m_canvas.Find("GameArea");
		if(t != null) m_canvas = t as RectTransform;
		m_anim = gameObject.GetComponent<Animator>();
		if(s_on) {
			m_anim.Play("lost_wave", 0, s_time);
			On(s_err);
		} else {
			Off();
		}
	}

	void Update() {
		if(SystemTimer.Instance.IsResetX()) {
			Off();
		}
	}

	static float s_time;
	static mBaaSManager.eError s_err;

	void OnDestroy() {
		// Saved so that the next instance's Start can continue the animation from this point.
		s_time = m_anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
	}


	public void On(mBaaSManager.eError err) {
		if(SystemTimer.Instance.IsResetX()) {
			Off();
			return;
		}
		// Shows the window for a network error, a None error, or any error while reachable; other
		// errors while unreachable hide it.
		if(err == mBaaSManager.eError.Network || mBaaSManager.Reachable() || err == mBaaSManager.eError.None) {
			s_err = err;
			s_on = true;
			gameObject.SetActive(true);
			m_rt.SetSiblingIndex(m_canvas.childCount-1);
		} else {
			Off();
		}
	}

	public void Off() {
		s_on = false;
		gameObject.SetActive(false);
	}
}
