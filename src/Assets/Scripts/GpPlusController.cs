/*
 * Shows a "Gp+" amount with the "gpplus" animation restarted from its start. Update hides the
 * object once the animation's normalized time reaches 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class GpPlusController : MonoBehaviour
{
	private Animator m_anim=null;
	private Text m_txt=null;

	private void Awake()
	{
		m_anim=gameObject.GetComponent<Animator>();
		m_txt=gameObject.GetComponent<Text>();
	}

	// Update is called once per frame
	void Update ()
	{
		//再生終了判定処理
		float nt=m_anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
		if(nt>=1.0f){
			Off();
		}
	}

	public void On(int gp)
	{
		gameObject.SetActive(true);
		m_anim.Play("gpplus",0,0);
		m_txt.text="Gp+"+gp.ToString();
	}

	public void Off()
	{
		gameObject.SetActive(false);
	}
}
