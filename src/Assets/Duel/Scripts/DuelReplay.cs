/*
 * Controls replay speed and pause. Speed and pause both go through UpdateText, which sets
 * Time.timeScale and the BGM pitch together, so game time and music follow the chosen speed.
 * UpdateTime keeps a replay clock from the scaled deltaTime and returns it in 60ths of a second.
 * End and OnDestroy set time scale and pitch back to 1.
 */
using UnityEngine;
using UnityEngine.UI;

//	対戦リプレイ
public class DuelReplay : MonoBehaviour {
	public Text				m_Text;
	public Button			m_SlowButton;
	public Button			m_FastButton;
	public GameObject		m_PauseObject;

	void  Start() {
		UpdateText();
	}

	void  OnDestroy() {
		Time.timeScale = 1.0f;
		SoundManager.SetBgmPitch(1.0f);
	}

	/// <summary>
	/// m_Speed indexes this list; its start value 1 means 1x.
	/// </summary>
	static float[]	s_SpeedList = new float[]{ 0.5f, 1, 2, 4, 8 };

	//	リプレイ時間を更新
	public int  UpdateTime() {
		if ( !m_Pause ) {
			m_Time += Time.deltaTime;
		}
		// Example: 1.5 seconds on the clock returns 90.
		return (int)(m_Time * 60);
	}
	void  UpdateText() {
		float	scale;
		if ( m_Pause ) {
			m_Text.text = Language.GetText("DuelReplay_Pause");
			m_SlowButton.enabled = false;
			m_FastButton.enabled = false;
			scale = 0.0f;
			m_PauseObject.SetActive(true);
		}
		else {
			m_Text.text = string.Format(Language.GetText("DuelReplay_Speed"), s_SpeedList[ m_Speed ].ToString() );
			m_SlowButton.enabled = m_Speed != 0;
			m_FastButton.enabled = m_Speed != s_SpeedList.Length - 1;
			scale = s_SpeedList[ m_Speed ];
			m_PauseObject.SetActive(false);
		}
		// A scale of 0 while paused stops deltaTime, and the BGM pitch uses the same value.
		Time.timeScale = scale;
		SoundManager.SetBgmPitch(scale);
	}

	public void  End() {
		gameObject.SetActive(false);
		Time.timeScale = 1.0f;
		SoundManager.SetBgmPitch(1.0f);
	}

	int  m_Speed = 1;

	float	m_Time;
	bool	m_Pause;

	/// <summary>
	/// Clamps to the list's ends, so +1 at 8x stays at 8x.
	/// </summary>
	public void  OnReplaySpeed(int delta) {
		int		speed = m_Speed + delta;
		if ( speed < 0 ) {
			speed = 0;
		}
		else if ( speed > s_SpeedList.Length - 1 ) {
			speed = s_SpeedList.Length - 1;
		}
		m_Speed = speed;
		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
		UpdateText();
	}
	public void  OnPause() {
		SoundManager.SePlay(SoundId.SN_SYS_ButtonOK);
		m_Pause = !m_Pause;
		UpdateText();
	}
}
